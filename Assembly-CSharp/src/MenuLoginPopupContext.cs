/*
 * Backs a nickname-entry popup. Each edit to the nickname sets LoginVisible when the name has at
 * least three characters and clears the NicknameExists error. Login checks that a user exists and
 * that the name uses only ASCII letters, digits and underscores. It then asks the master service
 * to reserve the name, closing the popup on success or flagging the name as taken. Later closes
 * without registering. The popup registers with ShadowPopup and is queued through the injected
 * PopupQueue, and Dispose detaches the nickname change handler.
 */
using System;
using System.Text.RegularExpressions;
using Assets.Scripts.Contexts.MenuContext.Popup;
using EZData;
using QuaneRel;
using QuaneRel.InGame;
using QuaneRel.Shared;
using Ninject;
using SimpleLogger;
using UniRx;
using UnityClient;
using UnityClient.Connection.Interfaces;
using UnityEngine;
using UnityEngine.UI;
using QuaneRel.Socials;
using Logger = SimpleLogger.Logger;


public class MenuLoginPopupContext : Context, ILoginPopup, IQueablePopup, IDisposable, IVisible
{
    readonly INetworkManager _networkManager;
    readonly IConnectionManager _connectionManager;

    public MenuLoginPopupContext(INetworkManager networkManager,
        IConnectionManager connectionManager, ShadowPopup shadowPopup)
    {
        _networkManager = networkManager;
        _connectionManager = connectionManager;

        // Subscribed here and removed in Dispose. Without Dispose, the property keeps a reference
        // to this context.
        NicknameProperty.OnChange += nicknameProperty_OnChange;

        LoginVisible = false;
        NicknameExists = false;

        shadowPopup.Register(this);
    }

    void nicknameProperty_OnChange()
    {
        // Length is checked on Nickname, so a name like "ab" hides the login control and "abc"
        // shows it.
        if (Nickname.Length < 3)
        {
            LoginVisible = false;
        }
        else
        {
            LoginVisible = true;
        }
        // Any edit clears an earlier "name taken or invalid" error, so the user can retry.
        NicknameExists = false;
    }

    public Property<bool> LoginVisibleProperty { get; } = new Property<bool>();

    public bool LoginVisible
    {
        get { return LoginVisibleProperty.GetValue(); }
        set { LoginVisibleProperty.SetValue(value); }
    }

    public Property<bool> VisibleProperty { get; } = new Property<bool>();

    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set { VisibleProperty.SetValue(value); }
    }



    public Property<bool> NicknameExistsProperty { get; } = new Property<bool>();

    public bool NicknameExists
    {
        get { return NicknameExistsProperty.GetValue(); }
        set { NicknameExistsProperty.SetValue(value); }
    }



    public Property<string> NicknameProperty { get; } = new Property<string>();

    public string Nickname
    {
        get { return NicknameProperty.GetValue(); }
        set { NicknameProperty.SetValue(value); }
    }



    public void MakeThisForChanginName()
    {
    }


    public void Login()
    {
        // Returns silently when no user exists, with no error shown.
        if (!_connectionManager.IsUserExists)
        {
            return;
        }

        // Requires one or more ASCII letters, digits or underscores. "Player_1" passes, but "a b"
        // or a name with non-Latin letters fails, and that failure sets the same NicknameExists
        // flag used for a taken name.
        const string stringPattern = @"^[a-zA-Z0-9_]+$";
        if (Regex.IsMatch(Nickname, stringPattern)) {
            // The reply arrives asynchronously through OnReceived. A result of 0 closes the popup,
            // -2 marks the name as taken, and any other code changes nothing.
            _networkManager.Client.MasterService.ReserveChangeNickname(Nickname, "ua")
                           .OnReceived += (IOperationResult<short> result) =>
            {
                if (result.Result == 0)
                {
                    Logger.Log("User has been registered");
                    ClosePopup();
                }
                else if (result.Result == -2)
                {
                    Logger.Log("User already exists");
                    NicknameExists = true;
                }
            };
        } else
        {
            NicknameExists = true;
        }
    }

    /// <summary>
    /// Closes without reserving a nickname.
    /// </summary>
    public void Later()
    {
        Logger.Log("Continue with guest");
        ClosePopup();
    }

    #region Queue Popup

    [Inject]
    public PopupQueue PopupQueue { get; set; }

    public void ShowPopup()
    {
        PopupQueue.AddToQueue(this);
    }

    public void ClosePopup()
    {
        PopupQueue.RemoveFromQueue(this);
    }

    #endregion

    /// <summary>
    /// Only detaches the nickname handler. The queue and ShadowPopup registrations are left as they
    /// are.
    /// </summary>
    public void Dispose()
    {
        NicknameProperty.OnChange -= nicknameProperty_OnChange;
    }
}
