/*
 * Decides when to queue a rate-the-app popup and handles the player's answer. Three level
 * triggers, a first-purchase trigger and a version-change trigger each end in ShowPopup, which
 * fills Description with the player's nickname and adds this context to PopupQueue. The answer
 * methods remove it again. Display attempts and the per-trigger flags are kept in PlayerPrefs, so
 * the limits hold across sessions. FuseboxxManager supplies the on/off switches, the trigger
 * levels, the attempt cap, the text and the store URL. Initialize hooks the purchase event and
 * Dispose unhooks it; ads are switched off when a trigger fires and back on after any answer.
 */
using Assets.Scripts.Contexts.MenuContext.Popup;
using EZData;
using QuaneRel.FuseboxxAds;
using Ninject;
using Ninject.Activation;
using System;
using UI.Menu;
using UnityClient;
using UnityClient.Store;
using UnityClient.Store.IAP.Classes;
using UnityEngine;
using QuaneRel.Client;

public class RateAppContext : EZData.Context, IInitializable, IDisposable, IQueablePopup, IVisible
{
	private readonly INetworkManager _networkManager;
	private readonly IInAppPurchaser _purchaser;

	/// <summary>
	/// _iapCompleted marks a purchase still waiting for its popup; _hasIap makes only the first
	/// purchase seen by this instance count.
	/// </summary>
	private bool _iapCompleted;
	private bool _hasIap;

	private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
	private readonly Property<bool> _privateNeverRemindVisibleProperty = new Property<bool>();
	private readonly Property<string> _privateDescriptionProperty = new Property<string>();

	public RateAppContext(INetworkManager networkManager, IInAppPurchaser purchaser, ShadowPopup shadowPopup)
	{
		_networkManager = networkManager;
		_purchaser = purchaser;
		shadowPopup.Register(this);
	}

    /// <summary>
    /// Context <paramref name="Visible"/> property wrapper.
    /// </summary>
    public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }
    /// <summary>
    /// Represents whether this model should be visible or hidden.
    /// </summary>
    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set { VisibleProperty.SetValue(value); }
    }
    /// <summary>
    /// Context <paramref name="NeverRemindVisible"/> property wrapper.
    /// </summary>
    public Property<bool> NeverRemindVisibleProperty { get { return _privateNeverRemindVisibleProperty; } }
    /// <summary>
    /// Represents whether the "never remind" option should be visible or hidden.
    /// </summary>
    public bool NeverRemindVisible
    {
        get { return NeverRemindVisibleProperty.GetValue(); }
        set { NeverRemindVisibleProperty.SetValue(value); }
    }

    /// <summary>
    /// Context <paramref name="Description"/> property wrapper.
    /// </summary>
    public Property<string> DescriptionProperty { get { return _privateDescriptionProperty; } }
    /// <summary>
    /// Popup description text.
    /// </summary>
    public string Description
    {
        get { return DescriptionProperty.GetValue(); }
        set { DescriptionProperty.SetValue(value); }
    }

    public void Initialize()
	{
		_purchaser.PurchaseSuccessfulEvent += purchaser_PurchaseSuccessfulEvent;
        // Read once at initialization; the remote value must be exactly 1 to show the "never
        // remind" option.
        NeverRemindVisible = FuseboxxManager.Instance.GetNeverRemindVisible() == 1;
	}

	private void purchaser_PurchaseSuccessfulEvent(IStoreKitTransaction tr)
	{
		// Later purchases are ignored even when the first one produced no popup because the cap
		// was reached.
		if(!_hasIap)
		{
			_iapCompleted = true;
			_hasIap = true;
			TryCoreIapRateApp();
		}
	}

	/// <summary>
	/// Returns true only when a popup was queued: the feature must be enabled and stored attempts
	/// below the remote cap before any level trigger is checked.
	/// </summary>
	public bool TryCoreRateApp()
	{
		if (!FuseboxxManager.Instance.GetRateAppEnabled())
			return false;

		if (DisplayAttempts >= FuseboxxManager.Instance.GetCoreRateAppMaxAttempts())
			return false;

		var triggerSatisfied = false;
		Debug.Log("TryCoreRateApp, DisplayAttempts = " + DisplayAttempts);
		if (!triggerSatisfied)
			triggerSatisfied = DisplayTrigger1_ConditionsSatisfied;
		if (!triggerSatisfied)
			triggerSatisfied = DisplayTrigger2_ConditionsSatisfied;
		if (!triggerSatisfied)
			triggerSatisfied = DisplayTrigger3_ConditionsSatisfied;

		// Several triggers can fire at once: if triggers 1 and 2 are both set to level 5 and
		// neither was shown, a level-5 player gets both flags set, but DisplayAttempts rises by
		// one only.
		if (DisplayTrigger1_ConditionsSatisfied || DisplayTrigger2_ConditionsSatisfied || DisplayTrigger3_ConditionsSatisfied)
		{
			AdManager.Enabled = false;
			// The attempt is counted when the popup is queued, not when the player answers it.
			DisplayAttempts++;
			SimpleLogger.Logger.Log<RateAppContext>("DisplayAttempts " + DisplayAttempts);
			if (DisplayTrigger1_ConditionsSatisfied)
				Trigger1_Diplayed = true;
			if (DisplayTrigger2_ConditionsSatisfied)
				Trigger2_Diplayed = true;
			if (DisplayTrigger3_ConditionsSatisfied)
				Trigger3_Diplayed = true;
			ShowPopup();
			return true;
		}
		return false;
	}

	private bool TryCoreIapRateApp()
	{
		// Runs only while a purchase is pending and the feature is enabled.
		if(!_iapCompleted || !FuseboxxManager.Instance.GetRateAppEnabled())
			return false;
		
		if (DisplayAttempts >= FuseboxxManager.Instance.GetCoreRateAppMaxAttempts())
			return false;

		// Once all three level triggers have been shown, a purchase no longer brings up the popup.
		if (Trigger1_Diplayed && Trigger2_Diplayed && Trigger3_Diplayed)
			return false;

		// Clearing the pending flag lets one purchase yield at most one popup.
		_iapCompleted = false;
		AdManager.Enabled = false;
		DisplayAttempts++;
		ShowPopup();
		return true;
	}

	public bool TryUpdateRateApp()
	{
		if (!FuseboxxManager.Instance.GetRateAppEnabled() || !FuseboxxManager.Instance.GetUpdateRateAppTrigger())
			return false;
		// "none" is the default on first run, so a fresh install also counts as an update.
		var version = PlayerPrefs.GetString("Version", "none");
		SimpleLogger.Logger.Log<RateAppContext>("HandleUpdateRateApp,  " + DisplayAttempts);
		// The popup appears once per new Application.version, which is stored straight away; this
		// path neither checks nor raises DisplayAttempts.
		if (version.Equals("none") || !version.Equals(Application.version))
		{
			PlayerPrefs.SetString("Version", Application.version);
			PlayerPrefs.Save();
			AdManager.Enabled = false;
			ShowPopup();
			return true;
		}
		return false;
	}

	public void RateLater()
	{
		AdManager.Enabled = true;
		ClosePopup();
		SimpleLogger.Logger.Log<RateAppContext>("OnRateLater");
	}

	public void NeverRemind()
	{
        AdManager.Enabled = true;
        ClosePopup();
		SimpleLogger.Logger.Log<RateAppContext>("NeverRemind");
		// Cap + 1 makes the ">=" checks in both core paths fail; with a cap of 3, attempts become
		// 4.
		DisplayAttempts = FuseboxxManager.Instance.GetCoreRateAppMaxAttempts() + 1;
		PlayerPrefs.Save();
	}

	public void RateNow()
	{
        AdManager.Enabled = true;
        ClosePopup();
		// Same lock as NeverRemind, then the store page is opened from the remote URL.
		DisplayAttempts = FuseboxxManager.Instance.GetCoreRateAppMaxAttempts()+1;
		SimpleLogger.Logger.Log<RateAppContext>("OnRateNow");
		Application.OpenURL(FuseboxxManager.Instance.GetAppIosUrl());
	}

    [Inject]
    public PopupQueue PopupQueue { get; set; }

    public void ShowPopup()
    {
        // The remote text is a format string whose {0} receives the nickname wrapped in
        // DialogPopup colour markers.
        Description = string.Format(FuseboxxManager.Instance.GetRateAppText(), DialogPopup.YELLOW + _networkManager.Client.User.DbEntity.Nickname + DialogPopup.ENDCLR);
        PopupQueue.AddToQueue(this);
    }

    private bool DisplayTrigger1_ConditionsSatisfied
	{
		get
		{
			var levelTrigger = FuseboxxManager.Instance.GetTrigger1_Rating();
			// The level must match exactly, so a player who passes the configured level between
			// checks never meets this trigger.
			return _networkManager.Client.User.DbEntity.Level == levelTrigger && !Trigger1_Diplayed;
		}
	}

	private bool DisplayTrigger2_ConditionsSatisfied
	{
		get
		{
			var levelTrigger = FuseboxxManager.Instance.GetTrigger2_Rating();
			return _networkManager.Client.User.DbEntity.Level == levelTrigger && !Trigger2_Diplayed;
		}
	}

	private bool DisplayTrigger3_ConditionsSatisfied
	{
		get
		{
			var levelTrigger = FuseboxxManager.Instance.GetTrigger3_Rating();
			return _networkManager.Client.User.DbEntity.Level == levelTrigger && !Trigger3_Diplayed;
		}
	}

	/// <summary>
	/// Each flag is stored as 0 or 1 with a default of 0 (false); the setter saves at once.
	/// </summary>
	private bool Trigger1_Diplayed
	{
		get { return PlayerPrefs.GetInt("RATEAPP_TRIGGER1_DISPLAYED", 0) == 1; }
		set { PlayerPrefs.SetInt("RATEAPP_TRIGGER1_DISPLAYED", value ? 1 : 0);PlayerPrefs.Save(); }
	}

	private bool Trigger2_Diplayed
	{
		get { return PlayerPrefs.GetInt("RATEAPP_TRIGGER2_DISPLAYED", 0) == 1; }
		set { PlayerPrefs.SetInt("RATEAPP_TRIGGER2_DISPLAYED", value ? 1 : 0); PlayerPrefs.Save(); }
	}

	private bool Trigger3_Diplayed
	{
		get { return PlayerPrefs.GetInt("RATEAPP_TRIGGER3_DISPLAYED", 0) == 1; }
		set { PlayerPrefs.SetInt("RATEAPP_TRIGGER3_DISPLAYED", value ? 1 : 0); PlayerPrefs.Save(); }
	}

	/// <summary>
	/// One counter shared by the level and purchase paths; the update path leaves it alone.
	/// </summary>
	private int DisplayAttempts
	{
		get { return PlayerPrefs.GetInt("RATEAPP_DISPLAY_ATTEMPTS", 0); }
		set { PlayerPrefs.SetInt("RATEAPP_DISPLAY_ATTEMPTS", value); PlayerPrefs.Save(); }
	}

    public void ClosePopup()
    {
        PopupQueue.RemoveFromQueue(this);
    }

    public void Dispose()
	{
		_purchaser.PurchaseSuccessfulEvent -= purchaser_PurchaseSuccessfulEvent;
	}
}
