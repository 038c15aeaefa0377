/*
 * Backs the account tab of the settings screen: bindable flags and names for Facebook and for the
 * platform social service (Google Play or Game Center), plus the button handlers that change them.
 * Facebook link and restore first make sure the user is logged in, then search for a player
 * already tied to that Facebook id and confirm with DialogPopup before acting. The shared
 * _fbContinue string carries the pending action ("link" or "restore") across the login callback
 * and the search callback. Initialize wires the service events and Dispose removes them, so the
 * pair must bracket the panel's life.
 */
using System;
using EZData;
using Ninject;
using UnityClient;
using UnityClient.Connection.Interfaces;
using UnityEngine;
using UniRx;
using QuaneRel.Socials;
using QuaneRel.Operations.Master;
using Analytics;
using Analytics.Events;
using SimpleLogger;
using Logger = SimpleLogger.Logger;

public class AccountManagement : Context, IInitializable, IDisposable {

	[Inject]
	public DialogPopup DialogPopup { get; set; }
	[Inject]
	public FacebookHandler FacebookHandler { get; set; }
	[Inject]
	public LoadingBarContext LoadingBar { get; set; }

	/// <summary>
	/// Each Property&lt;T&gt; field is the bindable backing store and the plain property beside it
	/// reads or writes through it, so setting e.g. LinkFBVisible raises the property's OnChange for
	/// any bound UI.
	/// </summary>
	private readonly Property<bool> _privateLinkFBVisibleProperty = new Property<bool>();
	public Property<bool> LinkFBVisibleProperty {
		get { return _privateLinkFBVisibleProperty; }
	}
	public bool LinkFBVisible {
		get { return LinkFBVisibleProperty.GetValue(); }
		set { LinkFBVisibleProperty.SetValue(value); }
	}

	private readonly Property<bool> _privateFBSignOutVisibleProperty = new Property<bool>();
	public Property<bool> FBSignOutVisibleProperty {
		get { return _privateFBSignOutVisibleProperty; }
	}
	public bool FBSignOutVisible {
		get { return FBSignOutVisibleProperty.GetValue(); }
		set { FBSignOutVisibleProperty.SetValue(value); }
	}

	private readonly Property<bool> _privateOpenGameCenterVisibleProperty = new Property<bool>();
	public Property<bool> OpenGameCenterVisibleProperty {
		get { return _privateOpenGameCenterVisibleProperty; }
	}
	public bool OpenGameCenterVisible {
		get { return OpenGameCenterVisibleProperty.GetValue(); }
		set { OpenGameCenterVisibleProperty.SetValue(value); }
	}

	private readonly Property<bool> _privateSocialPlatformAuthenticatedProperty = new Property<bool>();
	public Property<bool> SocialPlatformAuthenticatedProperty {
		get { return _privateSocialPlatformAuthenticatedProperty; }
	}
	public bool SocialPlatformAuthenticated {
		get { return SocialPlatformAuthenticatedProperty.GetValue(); }
		set { SocialPlatformAuthenticatedProperty.SetValue(value); }
	}

	private readonly Property<bool> _privateSocialPlatformLinkedProperty = new Property<bool>();
	public Property<bool> SocialPlatformLinkedProperty {
		get { return _privateSocialPlatformLinkedProperty; }
	}
	public bool SocialPlatformLinked {
		get { return SocialPlatformLinkedProperty.GetValue(); }
		set { SocialPlatformLinkedProperty.SetValue(value); }
	}

	private readonly Property<bool> _privateSocialPlatformAvailableProperty = new Property<bool>();
	public Property<bool> SocialPlatformAvailableProperty {
		get { return _privateSocialPlatformAvailableProperty; }
	}
	public bool SocialPlatformAvailable {
		get { return SocialPlatformAvailableProperty.GetValue(); }
		set { SocialPlatformAvailableProperty.SetValue(value); }
	}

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

	private readonly Property<string> _privateFBNameProperty = new Property<string>();
	public Property<string> FBNameProperty
	{
		get { return _privateFBNameProperty; }
	}
	public string FBName
	{
		get { return FBNameProperty.GetValue(); }
		set { FBNameProperty.SetValue(value); }
	}

	private readonly Property<string> _privateSocialPlatformNameProperty = new Property<string>();
	public Property<string> SocialPlatformNameProperty
	{
		get { return _privateSocialPlatformNameProperty; }
	}
	public string SocialPlatformName
	{
		get { return SocialPlatformNameProperty.GetValue(); }
		set { SocialPlatformNameProperty.SetValue(value); }
	}

	private readonly Property<bool> _privateResetAchievementsVisibleProperty = new Property<bool>();
	public Property<bool> ResetAchievementsVisibleProperty
	{
		get { return _privateResetAchievementsVisibleProperty; }
	}
	public bool ResetAchievementsVisible
	{
		get { return ResetAchievementsVisibleProperty.GetValue(); }
		set { ResetAchievementsVisibleProperty.SetValue(value); }
	}

	private readonly Property<bool> _privateAdultProperty = new Property<bool>();
	public Property<bool> AdultProperty
	{
		get { return _privateAdultProperty; }
	}
	public bool Adult
	{
		get { return AdultProperty.GetValue(); }
		set { AdultProperty.SetValue(value); }
	}

	private readonly INetworkManager _networkManager;
	private readonly IConnectionManager _connectionManager;
	private readonly GameCenterAccountSearcher _gcSearcher;
	private readonly FacebookAccountSearcher _fbSearcher;
	private readonly FacebookService _facebookService;
	private readonly GCManager _gcManager;
	private readonly ISocialManager _socialManager;
	/// <summary>
	/// Starts as Disposable.Empty so fbAccSearchOver and Dispose can dispose it even when no search
	/// has run.
	/// </summary>
	private IDisposable _searcherDisposable = Disposable.Empty;
	private bool _linkingConfirmed;
	/// <summary>
	/// Holds "link" or "restore" while a Facebook flow is pending; it starts empty rather than null
	/// so the Equals calls below cannot throw, and any other value matches neither branch.
	/// </summary>
	private string _fbContinue = String.Empty;

	private readonly ISocialEvent _socialEvent;

	public AccountManagement(INetworkManager networkManager,
			IConnectionManager connectionManager, 
			GameCenterAccountSearcher gcSearcher, 
			FacebookAccountSearcher fbSearcher,
			AnalyticsManager analyticsManager,
			FacebookService facebookSevice,
			GCManager gcManager,
			ISocialManager socialManager)
	{
		_networkManager = networkManager;
		// Only the social analytics event object is kept; the analytics manager itself is not
		// stored.
		_socialEvent = analyticsManager.SocialEvent;
		_connectionManager = connectionManager;
		_gcSearcher = gcSearcher;
		_fbSearcher = fbSearcher;
		_facebookService = facebookSevice;
		_gcManager = gcManager;
		_socialManager = socialManager;
	}

	public void Initialize()
	{
		// Adult is the inverse of the saved UnderAge setting and is read only here, at
		// initialization.
		Adult = !SettingsDataSerializer.Instance.SettingsData.UnderAge;
        _facebookService.OnLoginFinished += OnFBLogin;
		_facebookService.OnLogoutFinished += OnFBLogout;
		
		VisibleProperty.OnChange += visible_onChange;
		ResetAchievementsVisible = true;

		Subscribe();
	}

	private void Subscribe()
	{
		// OnAuthenticate delivers the authentication status, which ConfigureSocialPlatform uses to
		// decide whether to show the user name.
		_socialManager.OnAuthenticate += ConfigureSocialPlatform;
	}

	private void visible_onChange() {
		// Only the switch to visible refreshes the tab; hiding it leaves every flag as it was.
		if (Visible) {
			Logger.Log<AccountManagement>("Init account management on opening");
			FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("tab_account");
			FuseboxxManager.Instance.EventHadnler.SetCurrentParameter(UIParameter.Settings_tab_account);

			// The link button shows only while the server has no verified Facebook id (null or 0
			// both count as none); otherwise LinkFBPressed treats the same button as unlink.
			LinkFBVisible = _networkManager.Client.User.DbEntity.FacebookIdVerified.GetValueOrDefault(0) == 0;
			FBSignOutVisible = _facebookService.IsLoggedIn;
			// QueryName answers through a callback, so FBName may still hold the old name until
			// the query returns.
			_facebookService.QueryName(name => FBName = name);
			OpenGameCenterVisible = true;

			SocialPlatformName = string.Empty;
			// Passing true lets the user name appear if the social manager is authenticated and
			// has permissions.
			ConfigureSocialPlatform(true);
		}
	}

	public void FBLogin() {
		FacebookHandler.Login(true);
	}

	private void OnFBLogin(bool success)
	{
		// The sign-out button follows the login result, but the name is queried whether or not the
		// login succeeded.
		FBSignOutVisible = success;
		_facebookService.QueryName(name => FBName = name);
	}

	private void OnFBLogout()
	{
		FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("facebook_logout");
		FBSignOutVisible = false;
		FBName = String.Empty;
	}

	/// <summary>
	/// Remembers the action, then resumes it from ContinueFBAfterLogin once FacebookHandler reports
	/// the login through OnBonusAfterLogin; a cancelled login removes that continuation so a later
	/// login does not resume a stale action.
	/// </summary>
	private void FBLoginAndContinue(string action)
	{
		_fbContinue = action;
        FacebookHandler.OnBonusAfterLogin += ContinueFBAfterLogin;
		FacebookHandler.OnLoginCancelled += facebookHandler_onLoginCancelled;
		FacebookHandler.Login(true);
    }

	public void LinkFBPressed() {
		AudioManager.Instance.PlayUISound(MenuSound.UI.Click);
		// LinkFBVisible doubles as the mode switch: true means link (logging in first if needed)
		// and false means unlink.
		if (LinkFBVisible) {
			FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("facebook_link");
			if (_facebookService.IsLoggedIn) {
				LinkFBAccount();
			}
			else {
				FBLoginAndContinue("link");
			}
		}
		else {
			FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("facebook_unlink");
			UnlinkFBAccount();
		}
	}

	public void FBRestorePressed() {
		AudioManager.Instance.PlayUISound(MenuSound.UI.Click);
		FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("facebook_restore");
		if (_facebookService.IsLoggedIn) {
			RestoreFBAccount();
        }
        else {
            FBLoginAndContinue("restore");
        }
    }

	private void facebookHandler_onLoginCancelled()
	{
        FacebookHandler.OnBonusAfterLogin -= ContinueFBAfterLogin;
	}

    private void ContinueFBAfterLogin(bool bonus) {
        // Unsubscribes before dispatching so each login resumes the pending action at most once;
        // the bonus argument is not used.
        FacebookHandler.OnBonusAfterLogin -= ContinueFBAfterLogin;
		if (_fbContinue.Equals("link")) {
			LinkFBAccount();
		}
		else if (_fbContinue.Equals("restore")) {
			RestoreFBAccount();
		}
    }

	private void LinkFBAccount()
	{
		// Linking needs a logged-in Facebook session; without one this returns silently.
		if(!_facebookService.IsLoggedIn)
			return;

		Logger.Log("Link FB: current FB / verified FB: " + _networkManager.Client.User.DbEntity.FacebookId.GetValueOrDefault(-1).ToString() + "/" + _networkManager.Client.User.DbEntity.FacebookIdVerified.GetValueOrDefault(-1).ToString());

		// The checks run in order. A missing or 0 Facebook id shows an error. An id equal to the
		// verified one means already linked. A different non-zero verified id asks to reset the
		// linkage first. With no verified id, the search runs directly. E.g. a session id of 5
		// with verified 5 gives "already linked", with verified 7 gives the reset dialog, and with
		// verified null goes straight to the search.
		if (_facebookService.UserId.GetValueOrDefault(0) == 0) {
			Logger.Log<AccountManagement>(Logger.Level.Error, "LinkFBAccount -> _facebookService.UserId = 0 (E1406)");
			DialogPopup.Init(null, DialogPopup.ButtonColor.RED);
			DialogPopup.Show(Language.Get("ERROR", "localization"), Language.Get("ACCOUNT_CANT_USE_FB_BROKEN", "localization"), true);
		} else
		if (_facebookService.UserId.Value == _networkManager.Client.User.DbEntity.FacebookIdVerified.GetValueOrDefault(0)) {
			DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);
			DialogPopup.Show("Attention!", "You are already linked to Facebook.", true);
		} else
		if (_networkManager.Client.User.DbEntity.FacebookIdVerified.GetValueOrDefault(0) != 0) {
			DialogPopup.Init(() => {
				InvokeFBSearch("link", false);
				return true;
			}, null, DialogPopup.ButtonColor.GREEN);
			DialogPopup.Show("Reset linkage?", "This user is already linked to another facebook account. If you reset the linkage, you cannot use the previous facebook account to login", false);
		} else {
			InvokeFBSearch("link");
		}
	}

	private void RestoreFBAccount() {

		// Restore skips the checks made before linking and goes straight to the search.
		InvokeFBSearch("restore");
	}

	private void UnlinkFBAccount()
	{
		Logger.Log("Unlink FB: current FB / verified FB: " + _networkManager.Client.User.DbEntity.FacebookId.GetValueOrDefault(-1).ToString() + "/" + _networkManager.Client.User.DbEntity.FacebookIdVerified.GetValueOrDefault(-1).ToString());

		// The unlink only runs from the confirm button; cancelling the dialog leaves the linkage
		// untouched.
		DialogPopup.Init(() => {
			DoUnlinkFB();
			return true;
		}, null, DialogPopup.ButtonColor.RED);
		DialogPopup.Show(Language.Get("ACCOUNT_UNLINK_FB", "localization"),
				Language.Get("ACCOUNT_SURE_TO_UNLINK_FB", "localization"),
				false, "NAME_CHAN_182", "BTN_CANCEL");
	}

	/// <summary>
	/// Records the action for fbAccSearchOver, shows the loading bar and pumps the searcher's
	/// Update once per frame through UniRx until the result handler disposes the subscription.
	/// </summary>
	private void InvokeFBSearch(string action, bool needConfirm = true)
	{
		Logger.Log("InvokeFBSearch: Search for linked FB accounts");
		_fbContinue = action;

		LoadingBar.SetLoading(true);
		_searcherDisposable = Observable.EveryUpdate().Subscribe(_ => _fbSearcher.Update());

		// The handler is attached before the search starts so a result raised during
		// FindAccountWithThisFB is still handled.
		_fbSearcher.OnFBAccFound += fbAccSearchOver;
		_fbSearcher.FindAccountWithThisFB();
	}
		
	private void fbAccSearchOver(bool found, bool error)
	{
		// Tears down the loading bar, the per-frame pump and the handler before branching, so each
		// search reports once and leaves nothing running; an error wins over found/not found.
		LoadingBar.SetLoading(false);
		_searcherDisposable.Dispose();
		_fbSearcher.OnFBAccFound -= fbAccSearchOver;
		if (error) {
			Logger.Log<AccountManagement>(Logger.Level.Error, "fbAccSearchOver -> Search for linked FB accounts: Error (E1407)");
			DialogPopup.Init(null, DialogPopup.ButtonColor.RED);
			DialogPopup.Show(Language.Get("ERROR", "localization"), Language.Get("ACCOUNT_SRV_ERR_CANT_CHECK_FB", "localization"), true);
		}
		else if (_fbContinue.Equals("link")) {
			if (found) {
				Logger.Log("Search for linked FB accounts: Found: Ask to relink or cancel linking");
				// Empty nicknames become null so the ?? below falls back to the localized "you"
				// words, e.g. an unnamed found player is shown as the lowercased YOU_TUTORIAL
				// text.
				string searchedNickname = !string.IsNullOrEmpty(_fbSearcher.Nickname)? _fbSearcher.Nickname : null;
				string currentNickname = !string.IsNullOrEmpty(_networkManager.Client.User.DbEntity.Nickname)? _networkManager.Client.User.DbEntity.Nickname : null;
				string searchedNicknameYOU = Language.Get("YOU_TUTORIAL", "localization").ToLower();
				string currentNicknameYOU = Language.Get("YOU_CURRENT", "localization").ToLower();
				
				// Confirming links this Facebook id to the current player even though another
				// player already holds it.
				DialogPopup.Init(() => {
					DoLinkFB();
					return true;
				}, DialogPopup.ButtonColor.BLUE);
				DialogPopup.Show("Attention!",
						String.Format(Language.Get("ACCOUNT_FB_ACC_TAKEN_ASK_RELINK", "localization"), DialogPopup.GREEN + (searchedNickname?? searchedNicknameYOU) + DialogPopup.ENDCLR,
						DialogPopup.GREEN + (currentNickname?? currentNicknameYOU) + DialogPopup.ENDCLR),
						false, String.Format(Language.Get("BTN_LINK_USER", "localization"), currentNickname?? currentNicknameYOU), String.Format(Language.Get("BTN_KEEP_USER", "localization"), searchedNickname?? searchedNicknameYOU), true
				);
			}
			else {
				Logger.Log("No linked FB accounts: Сontinue linking");
				// No other player holds this Facebook id, so linking proceeds with no dialog.
				DoLinkFB();
			}
		} else if (_fbContinue.Equals("restore")) {
			if (found) {
				// The found player is the one already in use, so there is nothing to restore.
				if (_fbSearcher.UserID == _networkManager.Client.User.DbEntity.Id) {
					Logger.Log("Search for linked FB accounts: Found the current user: Restoration stopped");
					DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);
					DialogPopup.Show("Attention!", "You are already use this player.", true);
				}
				else {
					Logger.Log("Search for linked FB accounts: Found: Ask to restore");
					// A rating of 0 is shown as "?" rather than as a number.
					string searchedBattleRating = (_fbSearcher.BattleRating == 0)? "?" : _fbSearcher.BattleRating.ToString();
					string searchedNickname = !string.IsNullOrEmpty(_fbSearcher.Nickname)? _fbSearcher.Nickname : null;
					string currentNickname = !string.IsNullOrEmpty(_networkManager.Client.User.DbEntity.Nickname)? _networkManager.Client.User.DbEntity.Nickname : null;
					string searchedNicknameYOU = Language.Get("YOU_TUTORIAL", "localization").ToLower();
					string currentNicknameYOU = Language.Get("YOU_CURRENT", "localization").ToLower();

					DialogPopup.Init(() => {
						DoRestoreFB();
						return true;
					}, null, DialogPopup.ButtonColor.BLUE);
					DialogPopup.Show(String.Format(Language.Get("BTN_RESTORE_USER", "localization"), "?"),
							String.Format(Language.Get("PLAYER_ACC_FOUND_ASK_DISCARD", "localization"),
									DialogPopup.GREEN + (searchedNickname?? searchedNicknameYOU) + DialogPopup.ENDCLR,
									DialogPopup.YELLOW + searchedBattleRating + DialogPopup.ENDCLR,
									DialogPopup.GREEN + (currentNickname?? currentNicknameYOU) + DialogPopup.ENDCLR,
									DialogPopup.YELLOW + _networkManager.Client.User.DbEntity.Level + DialogPopup.ENDCLR
							),
							false, String.Format(Language.Get("BTN_RESTORE_USER", "localization"), searchedNickname?? searchedNicknameYOU), String.Format(Language.Get("BTN_KEEP_USER", "localization"), currentNickname?? currentNicknameYOU), true
					);
				}
			}
			else {
				Logger.Log("No linked FB accounts: Restoration stopped");
				DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);
				DialogPopup.Show(Language.Get("FB_PLAYER_NOT_FOUND", "localization"), true);
			}
		}
	}

	private void DoLinkFB() {
		_facebookService.DoLinkFB(res => {
			if (res) {
				// On success the button state is re-read from the user entity rather than forced,
				// so it reflects the server's verified id.
				LinkFBVisible = _networkManager.Client.User.DbEntity.FacebookIdVerified.GetValueOrDefault(0) == 0;
				DialogPopup.Init(null, null, DialogPopup.ButtonColor.GREEN);
				DialogPopup.Show(Language.Get("ACCOUNT_FB_SUCCESS_LINK", "localization"), Language.Get("ACCOUNT_CONGRATS_LINK_FB", "localization"), true);
			}
			else {
				DialogPopup.Init(null, DialogPopup.ButtonColor.RED);
				DialogPopup.Show(Language.Get("ACCOUNT_FB_LINK_ERROR_TITLE", "localization"), Language.Get("ACCOUNT_LINK_ERR_FB_CANT_SAVE", "localization"), true);
			}
		}, true);
	}

	private void DoRestoreFB() {
		// Writes the found player's token (Base64), the current Game Center id (empty if not
		// authenticated) and the found user id to PlayerPrefs. They are saved before Restart so
		// they are on disk when the app starts again.
		Logger.Log<AccountManagement>("Start to restore user " + _fbSearcher.UserID);

		PlayerPrefs.SetString("authToken", Convert.ToBase64String(_fbSearcher.Token));
		PlayerPrefs.SetString("lastGCatLogin", _gcManager.Authenticated ? _gcManager.GameCenterID : string.Empty);
		PlayerPrefs.SetInt("lastFBuserFoundToRestore", _fbSearcher.UserID);
		PlayerPrefs.Save();

		MainEntryPoint.Instance.Restart();
	}

	private void DoUnlinkFB()
	{
		Logger.Log("Unlinking Facebook...");
		// ResetFacebook answers asynchronously; only a response that has a result and whose result
		// is true counts as success.
		_networkManager.Client.MasterService.ResetFacebook().OnReceived += res => {
			if (res.HasResult && res.Result) {
				Logger.Log("Facebook unlink: success");
				LinkFBVisible = _networkManager.Client.User.DbEntity.FacebookIdVerified.GetValueOrDefault(0) == 0;
				// If a Facebook session is still present, FacebookHandler.SetFacebook is called
				// after the unlink.
				if (_facebookService.UserId.HasValue) {
					FacebookHandler.SetFacebook();
				}
				_socialEvent.AccountUnlink(true);
				DialogPopup.Init(null, DialogPopup.ButtonColor.GREEN);
				DialogPopup.Show(Language.Get("SUCCESS", "localization"), Language.Get("ACCOUNT_DONE_UNLINK_FB", "localization"), true);
			}
			else {
				Logger.Log(Logger.Level.Error, "Facebook unlink: failed (1403)");
				DialogPopup.Init(null, DialogPopup.ButtonColor.RED);
				DialogPopup.Show(Language.Get("ERROR", "localization"), Language.Get("ACCOUNT_SRV_ERR_UNLINK_FB", "localization"), true);
			}
		};
	}

	public void FBSignOut()
	{
		AudioManager.Instance.PlayUISound(MenuSound.UI.Click);
		// Confirmed_FBSignOut runs only from the red confirm button and returns true to the popup.
		DialogPopup.Init(Confirmed_FBSignOut, null, DialogPopup.ButtonColor.RED);
		DialogPopup.Show(Language.Get("ACCOUNT_LEAVING_FB", "localization"),
				Language.Get("ACCOUNT_SIGN_OUT_FB", "localization"),
                false, "NAME_CHAN_182", "BTN_CANCEL");
    }

	private bool Confirmed_FBSignOut() {
		Logger.Log("FB logout");
		_facebookService.Logout();
		// Logging out of Facebook does not change the server linkage, so the link button is
		// re-read from the verified id instead of being set.
		LinkFBVisible = _networkManager.Client.User.DbEntity.FacebookIdVerified.GetValueOrDefault(0) == 0;
		FBSignOutVisible = false;
		return true;
	}

	public void FBInviteFriends() {
		AudioManager.Instance.PlayUISound(MenuSound.UI.Click);
		// Opens the Facebook app-invite dialog on mobile for the fb.me link on the next line.
		FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("facebook_invite");
		// Facebook .me link
		Facebook.Unity.FB.Mobile.AppInvite(new Uri("https://fb.me/YOUR_APP_LINK_ID"));
	}

	// --------------------------
	// Google Play & Game Center
	// --------------------------

	private void ConfigureSocialPlatform(bool status)
	{
		// Copies the manager's three status flags. The user name is shown only when the manager is
		// authenticated, permissions are granted and status is true; e.g. SignOutSocialPlatform
		// passes false, so the name clears even if the manager still reports authenticated.
		SocialPlatformAuthenticated = _socialManager.Authenticated;
		SocialPlatformLinked = _socialManager.IsLinked;
		SocialPlatformAvailable = _socialManager.SocialPlatformAvailable;

		if(_socialManager.Authenticated && _socialManager.PermissionsGranted)
		{
			SocialPlatformName = !status ? string.Empty : _socialManager.UserName;
		}
		else
		{
			SocialPlatformName = string.Empty;
		}
	}

	public void SignInSocialPlatform()
	{
		// Authentication is enabled before it is requested; the outcome comes back through
		// OnAuthenticate into ConfigureSocialPlatform.
		_socialManager.EnableAuthentication();
		_socialManager.Authenticate();
	}

	public void LinkSocialPlatform()
	{
		// One-shot subscription: the handler removes itself on the first reply and then refreshes
		// the tab; unlinking below follows the same pattern.
		_socialManager.OnLinkToServer += _socialManager_OnLinkToServer;
		_socialManager.LinkUserToServer(true);
	}

	void _socialManager_OnLinkToServer (SetAuthenticationFactorResponse obj)
	{
		_socialManager.OnLinkToServer -= _socialManager_OnLinkToServer;
		ConfigureSocialPlatform(true);
	}

	public void UnlinkSocialPlatform()
	{
		_socialManager.OnUnlinkToServer += _socialManager_OnUnlinkToServer;
		_socialManager.UnlinkUserToServer();
	}

	void _socialManager_OnUnlinkToServer ()
	{
		_socialManager.OnUnlinkToServer -= _socialManager_OnUnlinkToServer;
		ConfigureSocialPlatform(true);
	}

	public void ShowAchievements()
	{
		_socialManager.ShowAchievementsUI();
	}

	public void SignOutSocialPlatform()
	{
		_socialManager.SignOut();
		ConfigureSocialPlatform(false);
	}


	public void Dispose()
	{
		// Removes the handlers added in Initialize and by FBLoginAndContinue and stops any
		// per-frame search pump still running.
		VisibleProperty.OnChange -= visible_onChange;
		FacebookHandler.OnLoginCancelled -= facebookHandler_onLoginCancelled;
		_facebookService.OnLoginFinished -= OnFBLogin;
		_facebookService.OnLogoutFinished -= OnFBLogout;
		_socialManager.OnAuthenticate -= ConfigureSocialPlatform;
		_searcherDisposable.Dispose();
	}
}
