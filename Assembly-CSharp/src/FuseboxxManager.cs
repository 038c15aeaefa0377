/*
 * Wraps the FuseSDK session and reads remote key/value game settings, turning them into typed
 * values with built-in defaults. StartSession attaches the SDK callbacks. A login error schedules
 * another start one second later. A successful start sets the shared flag that gates purchase
 * registration and notifies the event handler. Most setting getters read through Configurations,
 * which on first use caches the SDK's game configuration, or a comma-separated text resource when
 * the SDK returns null. The IAP getter fills the currency and VIP point maps together, so the VIP
 * lookups return 0 or an empty map until it has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using UnityClient.Store;
using System.IO;
using System.Globalization;
using QuaneRel.Configuration;
using QuaneRel.Shared;

public class FuseboxxManager
{
    /// <summary>
    /// Created lazily by Instance on first access and kept for the life of the process.
    /// </summary>
    static FuseboxxManager _instance;
    /// <summary>
    /// Set only by the session-start callback; RegisterIOSInAppPurchase and StartSession read it.
    /// </summary>
    private bool _sessionStarted;
    readonly FuseboxxEventHandler _eventHandler = new FuseboxxEventHandler();
    /// <summary>
    /// Cached on first read of Configurations and not refreshed afterwards, so later remote changes
    /// are not picked up.
    /// </summary>
    Dictionary<string, string> _configurations;
    Dictionary<string, string> _defaultConfiguration;
    /// <summary>
    /// Maps a full IAP id (bundle identifier, a dot, then the key suffix) to its currency amount;
    /// filled by GetCurrencyAmountForIaps together with _vippoints.
    /// </summary>
    private readonly Dictionary<string, int> _currencies = new Dictionary<string, int>();
    /// <summary>
    /// Maps the same IAP ids as _currencies to VIP points, read by GetVipPointsForIap and
    /// GetVipPointsForIaps.
    /// </summary>
    private readonly Dictionary<string, int> _vippoints = new Dictionary<string, int>();

    private FuseboxxManager() { }

    public static FuseboxxManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new FuseboxxManager();
            }
            return _instance;
        }
    }

    public bool SessionStarted
    {
        get
        {
            return _sessionStarted;
        }
    }

    public void StartSession()
    {
        SimpleLogger.Logger.Log("StartSession");
        // A start is skipped only when both the local flag is set and the SDK reports a
        // connection; if either is false, the start is requested again.
        if (_sessionStarted && FuseSDK.Connected())
        {
            SimpleLogger.Logger.Log("StartSession cancelled: already connected");
            return;
        }
        // Removing the handlers before adding them keeps exactly one subscription each, even when
        // StartSession runs many times.
        FuseSDK.SessionStartReceived -= fuse_SessionStarted;
        FuseSDK.SessionLoginError -= fuse_SessionLoginError;
        FuseSDK.SessionStartReceived += fuse_SessionStarted;
        FuseSDK.SessionLoginError += fuse_SessionLoginError;
        FuseSDK.StartSession();
    }

    void fuse_SessionLoginError(FuseMisc.FuseError error)
    {
        SimpleLogger.Logger.Log("Session error");
        Debug.LogError(error);
        // The lambda captures this variable, and the timer fires one second later, after Subscribe
        // has returned and the real subscription is stored here. Disposing it then ends the
        // one-shot timer.
        IDisposable subscription = Disposable.Empty;
        // Each failure schedules one retry, and a failing retry raises this handler again, so
        // retries continue every second until a session starts.
        subscription = Observable.Timer(TimeSpan.FromSeconds(1)).Do(_ => FuseSDK.StartSession()).Subscribe(_ => subscription.Dispose());
    }

    void fuse_SessionStarted()
    {
        // This flag is set here and never cleared in this class, so StartSession's skip also
        // depends on the SDK's connection state.
        _sessionStarted = true;
        _eventHandler.SetSessionStarted();
        SimpleLogger.Logger.Log("Session started");
    }



    public void RegisterIOSInAppPurchase(IStoreKitTransaction tr, FuseMisc.IAPState state)
    {
        // Purchases made before a session has started are dropped without being queued.
        if (!_sessionStarted)
        {
            return;
        }
        // The receipt arrives as Base64 text and is decoded to bytes for the SDK; text that is not
        // valid Base64 makes Convert.FromBase64String throw.
        FuseSDK.RegisterIOSInAppPurchase(tr.ProductID, tr.TransactionId, Convert.FromBase64String(tr.Receipt), state);
        SimpleLogger.Logger.Log("Register IAP, product id = " + tr.ProductID);
    }

    public FuseboxxEventHandler EventHadnler
    {
        get
        {
            return _eventHandler;
        }
    }

    public Dictionary<string, string> Configurations
    {
        get
        {
            if (_configurations == null)
            {
                // The SDK's configuration is preferred; the bundled defaults are used only when it
                // returns null, and whichever is chosen is cached.
                _configurations = FuseSDK.GetGameConfiguration() ?? DefaultConfiguration;
            }
            return _configurations;
        }
    }

    private Dictionary<string, string> DefaultConfiguration
    {
        get
        {
            if (_defaultConfiguration == null)
            {
                // Loads a text asset from Resources; when it is missing, the field stays null and
                // the load is tried again on the next read.
                TextAsset config = Resources.Load("fuseconfig") as TextAsset;
                if (config != null)
                {
                    _defaultConfiguration = new Dictionary<string, string>();
                    StringReader reader = new StringReader(config.text);
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Each line is expected as "key,value"; only the text before a second
                        // comma is kept, so "a,b,c" stores "b" under "a".
                        string[] pair = line.Split(',');
                        // Dictionary.Add throws on a repeated key, so each key may appear on only
                        // one line of the resource.
                        _defaultConfiguration.Add(pair[0], pair[1]);
                    }
                }
            }
            return _defaultConfiguration;
        }
    }

    public List<ConfigurationPair> GetConfigurationPairs()
    {
        SimpleLogger.Logger.Log();
        List<ConfigurationPair> list = new List<ConfigurationPair>();
        foreach (KeyValuePair<string, string> pair in Configurations)
        {
            // Only keys carrying the six-character "patch_" prefix become pairs, and the prefix is
            // stripped, so "patch_heroes" gives Name "heroes".
            if (pair.Key.StartsWith("patch_"))
            {
                ConfigurationPair m = new ConfigurationPair();
                m.Name = pair.Key.Remove(0, 6);
                m.Patch = pair.Value;
                SimpleLogger.Logger.Log("Add pair. Name = " + m.Name + ", patch = " + m.Patch);
                list.Add(m);
            }
        }
        return list;
    }

    public Dictionary<string, int> GetCurrencyAmountForIaps()
    {
        // Once any entry is loaded, the cached map is returned as is, without reparsing the
        // configuration.
        if (_currencies.Count > 0)
        {
            return _currencies;
        }
        SimpleLogger.Logger.Log();
        foreach (KeyValuePair<string, string> pair in Configurations)
        {
            // For a key such as "iap_gems_3", Remove(0, 4) gives "gems_3", the id becomes
            // bundleIdentifier + ".gems_3", and the third underscore-separated part "3" selects
            // the "vippts_3" entry.
            if (pair.Key.StartsWith("iap"))
            {
                string suffix = pair.Key.Remove(0, 4);
                string iapName = Application.bundleIdentifier + "." + suffix;
                string priceIndex = pair.Key.Split('_')[2];
                // The matching VIP entry must exist and be an integer, otherwise the indexer or
                // int.Parse throws.
                int vipPoints = int.Parse(Configurations["vippts_" + priceIndex]);

                _vippoints.Add(iapName, vipPoints);
                SimpleLogger.Logger.Log("Load IAP. Id = " + iapName + ", value = " + pair.Value);
                SimpleLogger.Logger.Log("Load VIP PTS for IAP. Id = " + iapName + ", value = " + vipPoints);
                // The key's value must be an integer amount; both maps are keyed by the same id.
                _currencies.Add(iapName, int.Parse(pair.Value));
            }
        }
        return _currencies;
    }

    public int GetVipPointsForBuyNickname()
    {
        // Reads the cached field directly, so it relies on Configurations having been read at
        // least once before.
        if (!_configurations.ContainsKey("vippts_nickname"))
        {
            return 0;
        }
        return int.Parse(_configurations["vippts_nickname"]);
    }

    public int GetVipPointsForIap(string iapName)
    {
        // Returns 0 both for unknown ids and before GetCurrencyAmountForIaps has filled the map.
        if (!_vippoints.ContainsKey(iapName))
        {
            return 0;
        }
        return _vippoints[iapName];
    }

    public Dictionary<string, int> GetVipPointsForIaps()
    {
        // Returns the live internal map, so callers see later additions and can also change it.
        return _vippoints;
    }

    public List<int> GetUserIdsForLogs()
    {
        List<int> list = new List<int>();
        if (Configurations.ContainsKey("ids_for_logs"))
        {
            string str = Configurations["ids_for_logs"];
            // Each comma-separated part is trimmed and parsed; parts that are not integers are
            // skipped, so "12, x, 40" yields 12 and 40.
            string[] arrayIds = str.Split(',');
            if (arrayIds.Length > 0)
            {
                foreach (var id in arrayIds)
                {
                    int num = -1;
                    if (int.TryParse(id.Trim(), out num))
                    {
                        list.Add(num);
                    }
                }
            }
            else
            {
                int num = -1;
                if (int.TryParse(str.Trim(), out num))
                {
                    list.Add(num);
                }
            }
        }
        return list;
    }

    public List<string> GetClassesForLogger()
    {
        SimpleLogger.Logger.Log();
        List<string> list = new List<string>();
        string classesStr = string.Empty;
        foreach (KeyValuePair<string, string> pair in Configurations)
        {
            // A linear scan that stops at the first exact "loggerclasses" key; a missing key
            // leaves an empty list.
            if (pair.Key.Equals("loggerclasses"))
            {
                classesStr = pair.Value;
                SimpleLogger.Logger.Log("classesStr = " + pair.Value);
                break;
            }
        }
        if (!string.IsNullOrEmpty(classesStr))
        {
            string[] classes = classesStr.Split(',');
            foreach (string cl in classes)
            {
                // Names are trimmed, so "A, B" gives "A" and "B"; an empty part between commas
                // becomes an empty string entry.
                list.Add(cl.Trim());
            }
        }
        return list;
    }

    public int GetHeroAttackDelay()
    {
        // Like the integer getters below, int.TryParse writes 0 into result when the text fails to
        // parse, so a present but malformed value gives 0, not this default.
        int result = 13;
        if (Configurations.ContainsKey("attack_threshold_frames"))
        {
            int.TryParse(Configurations["attack_threshold_frames"], out result);
        }
        return result;
    }

    public int GetHeroAttackAnimationSpeedFastAttackAnimSpeedMultiplier(string className)
    {
        int result = 1;
        // The key is built per class name, so each class can have its own multiplier and falls
        // back to 1 when its key is missing.
        if (Configurations.ContainsKey("attack_anim_speed_multiplier_" + className))
        {
            int.TryParse(Configurations["attack_anim_speed_multiplier_" + className], out result);
        }
        return result;
    }

    public int GetUpdateTargetFrequency()
    {
        int result = 8;
        if (Configurations.ContainsKey("update_target_frequency"))
        {
            int.TryParse(Configurations["update_target_frequency"], out result);
        }
        return result;
    }

    public int GetAnglePerFrameInRotation180Deg()
    {
        int result = 6;
        if (Configurations.ContainsKey("angle_per_frame_rot_180"))
        {
            int.TryParse(Configurations["angle_per_frame_rot_180"], out result);
        }
        return result;
    }

    public int GetFocusOnLastOffenderSpeed()
    {
        int result = 10;
        if (Configurations.ContainsKey("focus_on_last_offender_speed"))
        {
            int.TryParse(Configurations["focus_on_last_offender_speed"], out result);
        }
        return result;
    }

    public float GetFocusOnLastOffenderHeroSpeedThreshold()
    {
        float result = 0.1f;
        if (Configurations.ContainsKey("focus_on_last_offender_hero_speed_threshold"))
        {
            // Float settings parse with the invariant culture, so "0.25" reads the same on every
            // device locale; a failed parse yields 0.
            float.TryParse(Configurations["focus_on_last_offender_hero_speed_threshold"], NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }
        return result;
    }

    public float GetFocusOnLastOffenderLeftAngleThreshold()
    {
        float result = -5f;
        if (Configurations.ContainsKey("focus_on_last_offender_left_angle_threshold"))
        {
            float.TryParse(Configurations["focus_on_last_offender_left_angle_threshold"], NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }
        return result;
    }

    public float GetFocusOnLastOffenderRightAngleThreshold()
    {
        float result = 5f;
        if (Configurations.ContainsKey("focus_on_last_offender_right_angle_threshold"))
        {
            float.TryParse(Configurations["focus_on_last_offender_right_angle_threshold"], NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }
        return result;
    }

    public float GetNearestTargetHeroTopSpeedThreshold()
    {
        float result = 0.1f;
        if (Configurations.ContainsKey("nearest_target_offender_hero_top_speed_threshold"))
        {
            float.TryParse(Configurations["nearest_target_offender_hero_top_speed_threshold"], NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }
        return result;
    }

    public float GetNearestTargetHeroButtomSpeedThreshold()
    {
        float result = -0.1f;
        if (Configurations.ContainsKey("nearest_target_offender_hero_buttom_speed_threshold"))
        {
            float.TryParse(Configurations["nearest_target_offender_hero_buttom_speed_threshold"], NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }
        return result;
    }

    public float GetNearestTargetLeftAngleThreshold()
    {
        float result = -5f;
        if (Configurations.ContainsKey("nearest_target_left_angle_threshold"))
        {
            float.TryParse(Configurations["nearest_target_left_angle_threshold"], NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }
        return result;
    }

    public float GetNearestTargetRightAngleThreshold()
    {
        float result = 5f;
        if (Configurations.ContainsKey("nearest_target_right_angle_threshold"))
        {
            float.TryParse(Configurations["nearest_target_right_angle_threshold"], NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }
        return result;
    }

    public float GetFirstComeBackNotificationTimeMinutes()
    {
        // The defaults are in minutes: 4320 is three days, 7200 is five days and 10800 is seven
        // and a half days.
        float result = 4320f;
        if (Configurations.ContainsKey("first_comeback_notif_min"))
        {
            float.TryParse(Configurations["first_comeback_notif_min"], NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }
        return result;
    }

    public float GetSecondComeBackNotificationTimeMinutes()
    {
        float result = 7200f;
        if (Configurations.ContainsKey("second_comeback_notif_min"))
        {
            float.TryParse(Configurations["second_comeback_notif_min"], NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }
        return result;
    }

    public float GetThirdComeBackNotificationTimeMinutes()
    {
        float result = 10800f;
        if (Configurations.ContainsKey("third_comeback_notif_min"))
        {
            float.TryParse(Configurations["third_comeback_notif_min"], NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }
        return result;
    }

    public int GetSoundDefault()
    {
        int result = 1;
        if (Configurations.ContainsKey("sound_default"))
        {
            int.TryParse(Configurations["sound_default"], out result);
        }
        return result;
    }

    public int GetMusicDefault()
    {
        int result = 1;
        if (Configurations.ContainsKey("music_default"))
        {
            int.TryParse(Configurations["music_default"], out result);
        }
        return result;
    }

    public int GetNotificationsDefault()
    {
        int result = 0;
        if (Configurations.ContainsKey("notifications_default"))
        {
            int.TryParse(Configurations["notifications_default"], out result);
        }
        return result;
    }

    public int GetJoystickTypeDefault()
    {
        // Parsed as a float and then clamped to 0..2 and rounded, so "1.6" gives 2 and "7" gives
        // 2; Mathf.RoundToInt sends halves to the even number, so "0.5" gives 0.
        float result = 1;
        if (Configurations.ContainsKey("joystick_type_default"))
        {
            float.TryParse(Configurations["joystick_type_default"], NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }
        return Mathf.RoundToInt(Mathf.Clamp(result, 0, 2));
    }

    public int GetJoystickFloatDefault()
    {
        int result = 0;
        if (Configurations.ContainsKey("joystick_float_default"))
        {
            int.TryParse(Configurations["joystick_float_default"], out result);
        }
        return result;
    }

    public int GetJoystickInversionDefault()
    {
        int result = 0;
        if (Configurations.ContainsKey("joystick_inversion_default"))
        {
            int.TryParse(Configurations["joystick_inversion_default"], out result);
        }
        return result;
    }

    public int GetJoystickAssistDefault()
    {
        int result = 0;
        if (Configurations.ContainsKey("joystick_assist_default"))
        {
            int.TryParse(Configurations["joystick_assist_default"], out result);
        }
        return result;
    }

    public float GetSwipeMinDistance()
    {
        float result = 60;
        if (Configurations.ContainsKey("swipe_min_distance"))
        {
            float.TryParse(Configurations["swipe_min_distance"], NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }
        // Rounds to a whole number but returns it as a float, so "60.7" gives 61.
        return Mathf.RoundToInt(result);
    }

    public int GetCameraDefaultAngle()
    {
        float result = 18;
        if (Configurations.ContainsKey("camera_default_angle"))
        {
            float.TryParse(Configurations["camera_default_angle"], NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }
        // Clamped to 0..25 before rounding, so "30" gives 25 and "-3" gives 0.
        return Mathf.RoundToInt(Mathf.Clamp(result, 0, 25));
    }

    public int GetControlTurnSpeed()
    {
        float result = 25;
        // Devices whose model string contains the tested text read a separate key; both branches
        // share the default 25 and the clamp to 5..50.
        if (SystemInfo.deviceModel.Contains("iPad"))
        {
            if (Configurations.ContainsKey("control_turn_speed_ipads"))
            {
                float.TryParse(Configurations["control_turn_speed_ipads"], NumberStyles.Float, CultureInfo.InvariantCulture, out result);
            }
        }
        else
        {
            if (Configurations.ContainsKey("control_turn_speed"))
            {
                float.TryParse(Configurations["control_turn_speed"], NumberStyles.Float, CultureInfo.InvariantCulture, out result);
            }
        }
        return Mathf.RoundToInt(Mathf.Clamp(result, 5, 50));
    }

    public float GetTurnSpeedMultiplier()
    {
        float result = 1;
        if (Configurations.ContainsKey("control_turn_speed_multiplier"))
        {
            float.TryParse(Configurations["control_turn_speed_multiplier"], NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }
        // Floors the multiplier at 0.01, so "0", a negative value or text that fails to parse all
        // give 0.01.
        return result > 0.01f ? result : 0.01f;
    }

    public int GetControlSensitivity()
    {
        float result = 3;
        if (SystemInfo.deviceModel.Contains("iPad"))
        {
            if (Configurations.ContainsKey("control_sensitivity_ipads"))
            {
                float.TryParse(Configurations["control_sensitivity_ipads"], NumberStyles.Float, CultureInfo.InvariantCulture, out result);
            }
        }
        else
        {
            if (Configurations.ContainsKey("control_sensitivity"))
            {
                float.TryParse(Configurations["control_sensitivity"], NumberStyles.Float, CultureInfo.InvariantCulture, out result);
            }
        }
        // Clamped to 1..10 and rounded, so "0" gives 1 and "3.4" gives 3.
        return Mathf.RoundToInt(Mathf.Clamp(result, 1, 10));
    }

    public float GetSensitivityMultiplier()
    {
        float result = 1;
        if (Configurations.ContainsKey("control_sensitivity_multiplier"))
        {
            float.TryParse(Configurations["control_sensitivity_multiplier"], NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }
        // Same 0.01 floor as the turn speed multiplier.
        return result > 0.01f ? result : 0.01f;
    }

    public float GetJoystickMoveXThresholdMin()
    {
        float result = 3;
        if (Configurations.ContainsKey("joystick_moveX_threshold_min"))
        {
            float.TryParse(Configurations["joystick_moveX_threshold_min"], NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }
        return result;
    }

    public float GetJoystickMoveXThresholdMax()
    {
        float result = 10;
        if (Configurations.ContainsKey("joystick_moveX_threshold_max"))
        {
            float.TryParse(Configurations["joystick_moveX_threshold_max"], NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }
        return result;
    }

    public float GetJoystickMoveYThresholdMin()
    {
        float result = 3;
        if (Configurations.ContainsKey("joystick_moveY_threshold_min"))
        {
            float.TryParse(Configurations["joystick_moveY_threshold_min"], NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }
        return result;
    }

    public float GetJoystickMoveYThresholdMax()
    {
        float result = 10;
        if (Configurations.ContainsKey("joystick_moveY_threshold_max"))
        {
            float.TryParse(Configurations["joystick_moveY_threshold_max"], NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }
        return result;
    }

    public bool GetJoystickHyperbolicThresholdForHidden()
    {
        int result = 0;
        if (Configurations.ContainsKey("joystick_hyperbolic_threshold_for_hidden"))
        {
            int.TryParse(Configurations["joystick_hyperbolic_threshold_for_hidden"], out result);
        }
        // Only the exact integer 1 counts as true; other numbers and text that fails to parse give
        // false.
        return result == 1;
    }

    public int GetPrivacyMode()
    {
        int result = 0;
        if (Configurations.ContainsKey("privacy_mode_default"))
        {
            int.TryParse(Configurations["privacy_mode_default"], out result);
        }
        return result;
    }

    public int GetInterstitialAdFloodcontrol()
    {
        int result = 300;
        if (Configurations.ContainsKey("interstitial_ad_floodcontrol"))
        {
            int.TryParse(Configurations["interstitial_ad_floodcontrol"], out result);
        }
        return result;
    }

    public int GetPotionDialogMaxShownSinceLastSpendToRefill()
    {
        int result = 2; 
        if (Configurations.ContainsKey("potiondialog_max_shown_since_last_spend_to_refill"))
        {
            int.TryParse(Configurations["potiondialog_max_shown_since_last_spend_to_refill"], out result);
        }
        return result;
    }

    public int GetPotionDialogMaxShownSinceLastWatchAdd()
    {
        int result = 2;
        if (Configurations.ContainsKey("potiondialog_max_shown_since_last_watch_ad"))
        {
            int.TryParse(Configurations["potiondialog_max_shown_since_last_watch_ad"], out result);
        }
        return result;
    }

    public string GetAppIosUrl()
    {
        string result;
        // Returns null when the key is absent.
        Configurations.TryGetValue("app_ios_url", out result);
        return result;
    }

    public string GetAppFBPageID()
    {
        string result = "YOUR_FB_PAGE_ID";
        if (Configurations.ContainsKey("app_fb_page"))
        {
            // The key is known to exist, so TryGetValue replaces the default with the configured
            // text.
            Configurations.TryGetValue("app_fb_page", out result);
        }
        return result;
    }

    public string GetAnswersQA_URL()
    {
        string result = "http://answers.forum.example/t5/General-Discussion/bd-p/heroes-rage-general-discussion-en";
        if (Configurations.ContainsKey("answers_qa_url"))
        {
            Configurations.TryGetValue("answers_qa_url", out result);
        }
        return result;
    }

    public bool CrashlyticsEnabledOnProd
    {
        get
        {
            int result = 0;
            if (Configurations.ContainsKey("crashlytics_enabled_on_prod"))
            {
                int.TryParse(Configurations["crashlytics_enabled_on_prod"], out result);
            }
            // Like the other flags, enabled only when the value parses to exactly 1.
            return result == 1;
        }
    }

    /// <summary>
    /// Detaches both session callbacks, so later SDK session events no longer set _sessionStarted;
    /// StartSession attaches them again.
    /// </summary>
    public void Dispose()
    {
        FuseSDK.SessionStartReceived -= fuse_SessionStarted;
        FuseSDK.SessionLoginError -= fuse_SessionLoginError;
    }

    public bool GetRateAppEnabled()
    {
        string result;
        Configurations.TryGetValue("feature_rateapp_enabled", out result);
        // The value is compared after lowercasing, so "TRUE" or "True" enable the feature, while
        // "1" or a missing key do not.
        return !string.IsNullOrEmpty(result) && result.ToLower().Equals("true");
    }

    public bool GetRateAppTriggers_1_2_3()
    {
        string resul1;
        Configurations.TryGetValue("feature_rateapp_core_displaytrigger_1", out resul1);
        string resul2;
        Configurations.TryGetValue("feature_rateapp_core_displaytrigger_2", out resul2);
        string resul3;
        Configurations.TryGetValue("feature_rateapp_core_displaytrigger_3", out resul3);

        // True when any one of the three trigger keys is "true", compared case-insensitively.
        return (!string.IsNullOrEmpty(resul1) && resul1.ToLower().Equals("true")) ||
               (!string.IsNullOrEmpty(resul2) && resul2.ToLower().Equals("true")) ||
               (!string.IsNullOrEmpty(resul3) && resul3.ToLower().Equals("true"));
    }

    public bool GetRateAppIapTrigger()
    {
        string result;
        Configurations.TryGetValue("feature_rateapp_displaytrigger_iap_enabled", out result);
        return !string.IsNullOrEmpty(result) && result.ToLower().Equals("true");
    }

    public int GetCoreRateAppMaxAttempts()
    {
        int result = 3;
        if (Configurations.ContainsKey("feature_rateapp_core_max_display_attempts"))
        {
            int.TryParse(Configurations["feature_rateapp_core_max_display_attempts"], out result);
        }
        return result;
    }

    public int GetNeverRemindVisible()
    {
        int result = 0;
        if (Configurations.ContainsKey("rateapp_neverremind_visible"))
        {
            int.TryParse(Configurations["rateapp_neverremind_visible"], out result);
        }
        return result;
    }

    public bool GetUpdateRateAppTrigger()
    {
        string result;
        // The key includes the running app version, so version "1.4" reads
        // "feature_rateapp_displaytrigger_update_1.4" and each release needs its own entry.
        Configurations.TryGetValue("feature_rateapp_displaytrigger_update_" + Application.version, out result);
        return !string.IsNullOrEmpty(result) && result.ToLower().Equals("true");
    }

    public string GetRateAppText()
    {
        string result;
        Configurations.TryGetValue("feature_rateapp_text_to_be_displayed_en", out result);
        // Returns null when the key is absent.
        return result;
    }

    public int GetTrigger1_Rating()
    {
        int triggerRating = 3; // Default:3
        if (Configurations.ContainsKey("feature_rateapp_core_displaytrigger_1_rating"))
        {
            // A value that fails to parse yields 0 rather than the default rating.
            int.TryParse(Configurations["feature_rateapp_core_displaytrigger_1_rating"], out triggerRating);
        }
        return triggerRating;
    }

    public int GetTrigger2_Rating()
    {
        int triggerRating = 5; // Default:5
        if (Configurations.ContainsKey("feature_rateapp_core_displaytrigger_2_rating"))
        {
            int.TryParse(Configurations["feature_rateapp_core_displaytrigger_2_rating"], out triggerRating);
        }
        return triggerRating;
    }

    public int GetTrigger3_Rating()
    {
        int triggerRating = 7; // Default:7
        if (Configurations.ContainsKey("feature_rateapp_core_displaytrigger_3_rating"))
        {
            int.TryParse(Configurations["feature_rateapp_core_displaytrigger_3_rating"], out triggerRating);
        }
        return triggerRating;
    }
}
