using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Checks and masks obscene words from the "profanity" word list in Resources, one word a line.
/// </summary>
public class ProfanityScript
{
    private static ProfanityScript _instance;
    private readonly string[] _words;

    public ProfanityScript()
    {
        var list = Resources.Load("profanity") as TextAsset;
        _words = list == null
            ? new string[0]
            : list.text.Split(new[] {'\n', '\r', ','}, StringSplitOptions.RemoveEmptyEntries)
                .Select(w => w.Trim().ToLowerInvariant()).Where(w => w.Length > 0).ToArray();
    }

    public static ProfanityScript Instance
    {
        get { return _instance ?? (_instance = new ProfanityScript()); }
    }

    /// <summary>
    /// True when the text holds none of the listed words.
    /// </summary>
    public bool Check(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return true;
        }
        var lower = text.ToLowerInvariant();
        return !_words.Any(w => lower.Contains(w));
    }

    /// <summary>
    /// Replaces every listed word in the text with asterisks; returns whether the text was clean.
    /// </summary>
    public bool Check(ref string text)
    {
        if (Check(text))
        {
            return true;
        }
        foreach (var word in _words)
        {
            int index;
            while ((index = text.IndexOf(word, StringComparison.OrdinalIgnoreCase)) >= 0)
            {
                text = text.Substring(0, index) + new string('*', word.Length) + text.Substring(index + word.Length);
            }
        }
        return false;
    }
}
