/*
 * Age prompt shown on first start. It stores a first-start flag in PlayerPrefs, opens Helpshift
 * FAQ sections for privacy and terms, and on Accept writes age-derived settings. Those settings
 * include the UnderAge flag that SocialPlatformUserController reads through IsAdult. Visibility
 * and age are EZData properties bound to the view.
 */
using System;
using EZData;
using QuaneRel.Client.Serialization;
using UnityClient;
using UnityEngine;

public class UnderageContext : Context {
    public Action OnAccept;

    public bool IsFirstStart
    {
        get
        {
            // A missing key counts as a first start, because the default is 1.
            return PlayerPrefs.GetInt("firststart", 1) == 1;
        }
        set
        {
            // The setter does not call PlayerPrefs.Save, so the flag is written to disk whenever
            // Unity next saves PlayerPrefs.
            PlayerPrefs.SetInt("firststart", value ? 1 : 0);
        }
    }

    public void OpenPrivacy()
    {
        Debug.Log(("OpenPrivacy"));
        // Opens a fixed Helpshift FAQ section by its id string.
        Helpshift.HelpshiftSdk.getInstance().showFAQSection("19");
    }

    public void OpenTOS()
    {
        Debug.Log(("OpenTOS"));
        Helpshift.HelpshiftSdk.getInstance().showFAQSection("17");
    }

    /// <summary>
    /// Derives the settings from Age. Example: Age 12 gives UnderAge true and ShowOnlineStatusOn
    /// false, while Age 13 gives false and true. The settings are saved before the prompt hides and
    /// OnAccept runs, so listeners read the updated values.
    /// </summary>
    public void Accept()
    {
        Debug.Log(("Accept, Age = " + Age));
        SettingsDataSerializer.Instance.SettingsData.UnderAge = Age < 13;
        SettingsDataSerializer.Instance.SettingsData.ShowOnlineStatusOn = (Age >= 13);
        SettingsDataSerializer.Instance.SettingsData.NotificationsEnabled = -1;
        SettingsDataSerializer.Instance.Save();
        Visible = false;

        if (OnAccept != null)
            OnAccept();
    }

    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
    public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }

    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set { VisibleProperty.SetValue(value); }
    }

    private readonly Property<int> _privateAgeProperty = new Property<int>();
    public Property<int> AgeProperty { get { return _privateAgeProperty; } }

    public int Age
    {
        get { return AgeProperty.GetValue(); }
        set { AgeProperty.SetValue(value); }
    }

}
