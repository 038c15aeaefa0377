using System;
using UnityEngine;

/// <summary>
/// Opens the device mail client with a message to support.
/// </summary>
public static class MailController
{
    private const string SUPPORT_EMAIL = "support@publisher.example";

    /// <summary>
    /// The player's id and nickname go first in the body so support can find the account.
    /// </summary>
    public static void MailToSupport(string id, string nickname, string subject, string body)
    {
        string text = "ID: " + id + "\nNickname: " + nickname + "\nVersion: " + Application.version + "\n\n" + body;
        Application.OpenURL("mailto:" + SUPPORT_EMAIL + "?subject=" + Uri.EscapeDataString(subject) +
                            "&body=" + Uri.EscapeDataString(text));
    }
}
