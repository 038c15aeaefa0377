/*
 * Backs the About tab of the settings screen with a bindable Visible flag and click handlers. Each
 * handler plays a click sound, logs a UI event, and then opens a legal page in the browser or
 * shows the credits panel. Initialize caches the user's lowercased country code. Each legal-page
 * handler matches that code against its own language list to pick the language segment of the URL,
 * so Initialize has to run before them.
 */
using System;
using EZData;
using Ninject;
using UnityEngine;
using UnityClient;

public class AboutContext : Context, IInitializable, IDisposable {
	[Inject]
	public CreditsContext Credits { get; set; }

	private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
	public Property<bool> VisibleProperty
	{
		get { return _privateVisibleProperty; }
	}
	public bool Visible
	{
		get { return VisibleProperty.GetValue(); }
		set { VisibleProperty.SetValue(value); }
	}

	private readonly INetworkManager _networkManager;
	private string userLanguage;

	public AboutContext(INetworkManager networkManager)
	{
		_networkManager = networkManager;
	}

	public void Initialize()
	{
		// Read only once, so a later change of the user's country is not seen by this instance;
		// Country must be non-null here or ToLower throws.
		userLanguage = _networkManager.Client.User.DbEntity.Country.ToLower();
		VisibleProperty.OnChange += visibleProperty_OnChange;
	}


	/// <summary>
	/// Closing About also closes Credits, so the credits panel does not stay open after its parent
	/// tab is hidden.
	/// </summary>
	void visibleProperty_OnChange()
	{
		if (!Visible) {
			Credits.Visible = false;
		}
		else {
			FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("tab_about");
			FuseboxxManager.Instance.EventHadnler.SetCurrentParameter(UIParameter.Settings_tab_about);
		}
	}

	public void OnPP() {
		AudioManager.Instance.PlayUISound(MenuSound.UI.Click);
		FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("ea_privacy");
		// Privacy
	    string[] supportedWebPrivacyLanguages = { "br", "de", "de", "en", "es", "fr", "it", "ja", "ko", "sc", "nl", "pl", "ru", "tc", "th" };
	    string finalLanguage = null;
	    // The loop keeps the matching entry. finalLanguage stays null when the code is absent or
	    // userLanguage is null, so "ru" yields ".../ru/PC/" while "xx" falls back to "en".
	    foreach (string lang in supportedWebPrivacyLanguages) {
	        if (userLanguage == lang) {
	            finalLanguage = lang;
	        }
	    }
	    OpenURL("http://legal.publisher.example/legalapp/WEBPRIVACY/US/" + ((!String.IsNullOrEmpty(finalLanguage)) ? finalLanguage : "en") + "/PC/");
	}

	public void OnEULA() {
		AudioManager.Instance.PlayUISound(MenuSound.UI.Click);
		FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("ea_eula");
		// EULA
	    string[] supportedWebPrivacyLanguages = { "br", "de", "de", "en", "es", "fr", "it", "ja", "ko", "sc" };
	    string finalLanguage = null;
	    foreach (string lang in supportedWebPrivacyLanguages) {
	        if (userLanguage == lang) {
	            finalLanguage = lang;
	        }
	    }
	    // The EULA list is shorter than the privacy list, so a "ru" user gets the "en" EULA page
	    // even though the privacy page above is served in "ru".
	    OpenURL("http://legal.publisher.example/legalapp/mobileeula/US/" + ((!String.IsNullOrEmpty(finalLanguage)) ? finalLanguage : "en") + "/OTHER/");
	}

	public void OnTOS() {
		AudioManager.Instance.PlayUISound(MenuSound.UI.Click);
		FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("ea_terms");
		// TOS web-link
	    string[] supportedWebPrivacyLanguages = { "ja", "ko", "nl", "pl", "ru", "sc", "tc", "th" };
	    string finalLanguage = null;
	    foreach (string lang in supportedWebPrivacyLanguages) {
	        if (userLanguage == lang) {
	            finalLanguage = lang;
	        }
	    }
	    // This list holds no "en", "de" or "fr", so users with those codes, like any unmatched
	    // code, land on the "en" path through the fallback.
	    OpenURL("http://legal.publisher.example/legalapp/WEBTERMS/US/" + ((!String.IsNullOrEmpty(finalLanguage)) ? finalLanguage : "en") + "/PC/");
	}

	public void OnCredits() {
		AudioManager.Instance.PlayUISound(MenuSound.UI.Click);
		FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("credits");
		Credits.Show();
	}

	void OpenURL(string url)
	{
		Debug.Log("Opening URL " + url);
		Application.OpenURL(url);
	}


	public void Dispose()
	{
		VisibleProperty.OnChange -= visibleProperty_OnChange;
	}
}
