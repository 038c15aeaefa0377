/*
 * Drives the bottom-left side button, which offers one extra reward at a time: joining a clan,
 * connecting Facebook, or liking the game's Facebook page. Configure and Init build the same offer
 * flags from server static data, the user's database entity and PlayerPrefs. Init does nothing
 * until Configure has set _inited, and it only makes the button visible after LaunchOffers has set
 * _canShow. Guild events, Facebook login and logout events, and reward events call Init again to
 * refresh the flags. Pressed starts the chosen offer. The like offer goes through a confirmation
 * dialog, a visit to the external page, a poll after the app resumes, and a server reward request.
 */
using System;

using UnityEngine;

using EZData;

using Ninject;

using UniRx;

using static QuaneRel.Db.Model.Entities.Guild;
using QuaneRel.Shared;
using QuaneRel.Client;

using UnityClient.UI;
using UnityClient;
using UnityClient.Messaging;
using QuaneRel.Socials;

/// <summary>
/// Смеси для показа слева снизу (боковая кнопка)
/// </summary>
public class ExtraBlockContext : Context, IDisposable
{
    /// <summary>
    /// Subscribes to Facebook service events and to the class's own reward-response delegate;
    /// Dispose removes all of these. Guild events are attached later, in Configure and Init,
    /// through the network client.
    /// </summary>
    public ExtraBlockContext(INetworkManager networkManager, IWindowsHandler windowsHandler, FacebookService facebookService)
    {
        _networkManager = networkManager;
        _windowsHandler = windowsHandler;
        _facebookService = facebookService;

        _facebookService.OnLikeCheckedAfterLogin += facebookService_OnLikeCheckedAfterLogin;
        _facebookService.OnLogoutFinished += Init;
        // Every reward-collect response, success or failure, resets the saved like-start marker
        // through ForbidToCheckLikeAtStartup. After that, a TryCollectFBLikeReward call with a
        // real Facebook id is cancelled until DoFBLike saves the id again.
        OnLikeRewardCollectResponse += ForbidToCheckLikeAtStartup;

        _inited = false;
    }

    /// <summary>
    /// This property is not marked for injection, unlike the two below. Pressed dereferences it, so
    /// it must be assigned before the clan offer is pressed.
    /// </summary>
    public WindowEventManager WindowEventManager { get; set; }
    [Inject]
    public FacebookHandler FacebookHandler { get; set; }
    [Inject]
    public DialogPopup DialogPopup { get; set; }

    /// <summary>
    /// Computes the offer flags once the network client and user data exist, then marks the context
    /// ready for Init. Unlike Init, it sets Visible from the offer flags alone, without waiting for
    /// LaunchOffers.
    /// </summary>
    public void Configure()
    {
        // Adult is set only here, as the inverse of the saved UnderAge setting.
        Adult = !SettingsDataSerializer.Instance.SettingsData.UnderAge;

        // Removing each handler before adding it keeps exactly one subscription per handler when
        // Configure or Init runs more than once. Removing a handler that is absent does nothing
        // for C# events.
        _networkManager.Client.MasterService.GuildService.OnEnteredGuild -= OnGuildEntered;
        _networkManager.Client.MasterService.GuildService.OnLeavedGuild -= OnGuildLeft;
        _networkManager.Client.MasterService.GuildService.OnEnteredGuild += OnGuildEntered;
        _networkManager.Client.MasterService.GuildService.OnLeavedGuild += OnGuildLeft;

        JoinClanVisible = !_networkManager.Client.MasterService.GuildService.InGuild;
        JoinClanReward = _networkManager.Client.StaticData.GuildFirstJoinRewardGold;
        // The first-join reward can only be collected when it has not been received and the
        // configured gold is positive. For example, a configured reward of 0 leaves this false
        // even for a new player.
        CanCollectFirstJoinReward = !_networkManager.Client.User.DbEntity.GuildFirstJoinRewardReceived && JoinClanReward > 0;

        FBSignInReward = _networkManager.Client.StaticData.FacebookConnectionGoldBonus.ToString();
        FBSignInVisible = !_networkManager.Client.User.DbEntity.FbConnectionRewardReceived;
        FBLikeReward = _networkManager.Client.StaticData.FacebookLikePageGoldReward;
        // The like offer needs an unclaimed bonus, a positive reward, a logged-in Facebook session
        // and no '_like_offer_corrupted' marker for this Facebook user. Because && short-circuits,
        // UserId.Value is read only once IsLoggedIn is true.
        FBLikeVisible = !_networkManager.Client.User.DbEntity.FbLikeBonusReceived && FBLikeReward > 0 && _facebookService.IsLoggedIn && !PlayerPrefs.HasKey(_facebookService.UserId.Value.ToString() + "_like_offer_corrupted");

        // The sign-in offer takes precedence: while it is visible, the like offer is hidden, so at
        // most one Facebook offer is active.
        FBLikeVisible = FBLikeVisible && !FBSignInVisible;

        // When the clan offer competes with a Facebook offer, only one stays, and players below
        // level 5 lose the clan offer. Example: a level 3 player with no guild and no Facebook
        // connection ends up with only the sign-in offer.
        if (JoinClanVisible && (FBSignInVisible || FBLikeVisible))
        {
            if (_networkManager.Client.User.DbEntity.Level < 5)
            {
                JoinClanVisible = false;
            }
            else
            {
                string lastOffer = PlayerPrefs.GetString(_networkManager.Client.User.DbEntity.Id + "_next_extra_offer", "facebook");
                lastOffer = "facebook"; // on rare testing
                if (lastOffer.Equals("facebook"))
                {
                    JoinClanVisible = false;
                }
                else
                {
                    FBSignInVisible = FBLikeVisible = false;

                    FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("join_clan_message");
                }
            }
        }

        // Saves the other offer type under the user's '_next_extra_offer' key. Showing the clan
        // offer writes 'facebook', and showing a Facebook offer writes 'join'. When no offer is
        // shown, the saved value is left unchanged.
        if (JoinClanVisible)
        {
            PlayerPrefs.SetString(_networkManager.Client.User.DbEntity.Id + "_next_extra_offer", "facebook");
            SimpleLogger.Logger.Log<ExtraBlockContext>("show clan offer");
        }
        else if (FBSignInVisible || FBLikeVisible)
        {
            PlayerPrefs.SetString(_networkManager.Client.User.DbEntity.Id + "_next_extra_offer", "join");
            SimpleLogger.Logger.Log<ExtraBlockContext>(FBSignInVisible ? "show signin offer" : "show like offer");
        }
        else
        {
            SimpleLogger.Logger.Log<ExtraBlockContext>("no offer to show");
        }

        PlayerPrefs.Save();

        // Visible here ignores _canShow, so the button can appear before LaunchOffers is called.
        // Inited and _inited are set last, once all flags are final.
        Visible = JoinClanVisible || FBSignInVisible || FBLikeVisible;
        Inited = true;

        SimpleLogger.Logger.Log("ExtraBlockContext IS CONFIGURED!");
        _inited = true;
    }

    /// <summary>
    /// Allows the button to be shown and recomputes the offers. Until this runs, every Init call
    /// leaves Visible false.
    /// </summary>
    public void LaunchOffers()
    {
        _canShow = true;
        Init();
    }

    /// <summary>
    /// Recomputes the offers with the same rules as Configure and serves as the shared refresh
    /// after guild changes, Facebook logout, like checks, the connection bonus and a collected like
    /// reward. It returns without changing anything before Configure has run or while the network
    /// client is null.
    /// </summary>
    private void Init()
    {
        SimpleLogger.Logger.Log("ExtraBlockContext IS INITED");
        if (!_inited || _networkManager.Client == null)
        {
            return;
        }
        _networkManager.Client.MasterService.GuildService.OnEnteredGuild -= OnGuildEntered;
        _networkManager.Client.MasterService.GuildService.OnLeavedGuild -= OnGuildLeft;
        _networkManager.Client.MasterService.GuildService.OnEnteredGuild += OnGuildEntered;
        _networkManager.Client.MasterService.GuildService.OnLeavedGuild += OnGuildLeft;

        JoinClanVisible = !_networkManager.Client.MasterService.GuildService.InGuild;
        JoinClanReward = _networkManager.Client.StaticData.GuildFirstJoinRewardGold;
        CanCollectFirstJoinReward = !_networkManager.Client.User.DbEntity.GuildFirstJoinRewardReceived && JoinClanReward > 0;

        FBSignInReward = _networkManager.Client.StaticData.FacebookConnectionGoldBonus.ToString();
        FBSignInVisible = !_networkManager.Client.User.DbEntity.FbConnectionRewardReceived;
        FBLikeReward = _networkManager.Client.StaticData.FacebookLikePageGoldReward;
        FBLikeVisible = !_networkManager.Client.User.DbEntity.FbLikeBonusReceived && FBLikeReward > 0 && _facebookService.IsLoggedIn && !PlayerPrefs.HasKey(_facebookService.UserId.Value.ToString() + "_like_offer_corrupted");
        FBLikeVisible = FBLikeVisible && !FBSignInVisible;

        if (JoinClanVisible && (FBSignInVisible || FBLikeVisible))
        {
            if (_networkManager.Client.User.DbEntity.Level < 5)
            {
                JoinClanVisible = false;
            }
            else
            {
                string lastOffer = PlayerPrefs.GetString(_networkManager.Client.User.DbEntity.Id + "_next_extra_offer", "facebook");
                lastOffer = "facebook"; // on rare testing
                if (lastOffer.Equals("facebook"))
                {
                    JoinClanVisible = false;
                }
                else
                {
                    FBSignInVisible = FBLikeVisible = false;

                    FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("join_clan_message");
                }
            }
        }

        if (JoinClanVisible)
        {
            PlayerPrefs.SetString(_networkManager.Client.User.DbEntity.Id + "_next_extra_offer", "facebook");
            SimpleLogger.Logger.Log<ExtraBlockContext>("show clan offer");
        }
        else if (FBSignInVisible || FBLikeVisible)
        {
            PlayerPrefs.SetString(_networkManager.Client.User.DbEntity.Id + "_next_extra_offer", "join");
            SimpleLogger.Logger.Log<ExtraBlockContext>(FBSignInVisible ? "show signin offer" : "show like offer");
        }
        else
        {
            SimpleLogger.Logger.Log<ExtraBlockContext>("no offer to show");
        }

        PlayerPrefs.Save();

        // Visible needs both LaunchOffers and at least one offer. For example, before LaunchOffers
        // a visible sign-in offer still leaves the button hidden.
        Visible = _canShow && (JoinClanVisible || FBSignInVisible || FBLikeVisible);
        Inited = true;
    }

    /// <summary>
    /// Acts on the single visible offer, in the same priority as the flags: clan first, then
    /// Facebook sign-in, then like. With no offer it only plays the click sound.
    /// </summary>
    public void Pressed()
    {
        AudioManager.Instance.PlayUISound(MenuSound.UI.Click,
                                          SoundPriority.Low);

        if (JoinClanVisible)
        {
            // Unless the current window type is Unknown, the StatPanel window is opened first. The
            // guild search request is then pushed through WindowEventManager.
            if (_windowsHandler.Current.Type != WindowType.Unknown)
            {
                _windowsHandler.ShowWindowByName(WindowType.StatPanel);
            }
            WindowEventManager.ShowSearchOrdenQuery.OnNext(true);
        }
        else if (FBSignInVisible)
        {
            InvokeFBSignIn();
        }
        else if (FBLikeVisible)
        {
            InvokeFBLike();
        }
    }

    /// <summary>
    /// Joining or leaving a guild changes InGuild, so the clan offer is recomputed.
    /// </summary>
    private void OnGuildEntered(PublishedInfo info)
    {
        Init();
    }

    private void OnGuildLeft(PublishedInfo info)
    {
        Init();
    }

    private void InvokeFBSignIn()
    {
        FacebookHandler.Login(true, false);
    }

    /// <summary>
    /// Runs after the Facebook service has checked the like following a login. When the network
    /// client is null, Init only logs and returns.
    /// </summary>
    private void facebookService_OnLikeCheckedAfterLogin()
    {
        if (_networkManager.Client == null)
        {
            Init();
            return;
        }

        // Unless the current Facebook user is marked '_like_offer_corrupted', the next preferred
        // offer is set to 'facebook'.
        if (!PlayerPrefs.HasKey(_facebookService.UserId.Value.ToString() + "_like_offer_corrupted"))
        {
            PlayerPrefs.SetString(_networkManager.Client.User.DbEntity.Id + "_next_extra_offer", "facebook");
            PlayerPrefs.Save();
        }

        // If the connection bonus has not been received yet, the refresh waits for the server's
        // connection-bonus event; otherwise the offers are refreshed at once.
        if (!_networkManager.Client.User.DbEntity.FbConnectionRewardReceived)
        {
            _networkManager.Client.MasterService.OnReceivedFacebookConnectionBonus += _Init;
        }
        else
        {
            Init();
        }
    }

    /// <summary>
    /// Adapter that matches the bonus event's signature; it ignores both arguments.
    /// </summary>
    private void _Init(QuaneRelClient sender, EventArgs args)
    {
        Init();
    }

    /// <summary>
    /// Likes the page directly when the Facebook session can like. Otherwise it logs in first and
    /// continues through ContinueLikeAfterLogin, which runs DoFBLike once the login bonus event
    /// fires.
    /// </summary>
    public void InvokeFBLike()
    {
        if (!_facebookService.IsLoggedIn || !_facebookService.CanLike)
        {
            SimpleLogger.Logger.Log<ExtraBlockContext>("Login to FB to like");
            FacebookHandler.OnBonusAfterLogin += ContinueLikeAfterLogin;
            FacebookHandler.OnLoginCancelled += facebookHandler_onLoginCancelled;
            FacebookHandler.Login(true, true);
        }
        else
        {
            DoFBLike();
        }
    }

    /// <summary>
    /// A cancelled login drops the pending continuation, so a later, unrelated login bonus does not
    /// open the like dialog.
    /// </summary>
    private void facebookHandler_onLoginCancelled()
    {
        FacebookHandler.OnBonusAfterLogin -= ContinueLikeAfterLogin;
    }

    /// <summary>
    /// Unsubscribes itself first, so the continuation runs once per InvokeFBLike. The bonus
    /// argument is not used.
    /// </summary>
    private void ContinueLikeAfterLogin(bool bonus)
    {
        FacebookHandler.OnBonusAfterLogin -= ContinueLikeAfterLogin;
        DoFBLike();
    }

    /// <summary>
    /// Shows a confirmation dialog; only its confirm action starts the like flow.
    /// </summary>
    private void DoFBLike()
    {
        SimpleLogger.Logger.Log<ExtraBlockContext>("Start FB like");
        DialogPopup.Init(() =>
            {
                // Network updates are paused and CheckLikeAfterPause is hooked before the app is
                // left, so returning to the game triggers the check. The Facebook id saved here (0
                // when UserId is null) is the value TryCollectFBLikeReward compares against.
                _fbLikeInvoked = true;
                NetworkManager.Instance.EnableUpdate = false;
                _networkManager.OnGamePause += CheckLikeAfterPause;
                PlayerPrefs.SetString(_networkManager.Client.User.DbEntity.Id + "_started_to_like_with_fb", (_facebookService.UserId ?? 0L) + "");
                PlayerPrefs.Save();

                SimpleLogger.Logger.Log<ExtraBlockContext>("Show FB page");
                Application.OpenURL("https://facebook.com/" + FuseboxxManager.Instance.GetAppFBPageID());
                return true;
            }, null, DialogPopup.ButtonColor.GREEN);

        DialogPopup.Show("Visit Facebook?", Language.Get("FB_LIKE_PROMT", "localization"));
    }

    /// <summary>
    /// A pause (true) is ignored, and nothing happens unless DoFBLike's confirm action set
    /// _fbLikeInvoked. On the first resume after that, this method unhooks itself, resumes network
    /// updates and clears the flag, so the check runs once per like attempt.
    /// </summary>
    private void CheckLikeAfterPause(bool pause)
    {
        if (pause || !_fbLikeInvoked)
        {
            return;
        }
        SimpleLogger.Logger.Log<ExtraBlockContext>("Check like after pause, but check server connection firstly...");

        _networkManager.OnGamePause -= CheckLikeAfterPause;
        NetworkManager.Instance.EnableUpdate = true;
        _fbLikeInvoked = false;

        // Any earlier poll is disposed before being replaced, so two polls never run at once. The
        // field starts as Disposable.Empty, so this also works on the first call.
        _checkConnectDisposable.Dispose();
        // Polls every 20 frames until the client is back in the Authenticated state, then stops and
        // tries to collect the reward.
        _checkConnectDisposable = Observable.IntervalFrame(20, FrameCountType.Update)
            .Where(ok => _networkManager.Client.State == ClientState.Authenticated)
            .Subscribe(_ =>
                {
                    SimpleLogger.Logger.Log<ExtraBlockContext>("Server connection checked");
                    // Disposing inside the callback stops further ticks, so the reward collection
                    // is requested only once.
                    _checkConnectDisposable.Dispose();
                    TryCollectFBLikeReward();
                });
    }

    /// <summary>
    /// Claims the like reward in three steps: local guards, a client-side like check through the
    /// Facebook service, then a server request with the access token. Each failure path, including
    /// a negative server result, raises OnLikeRewardCollectResponse(false). Success raises true
    /// only after the player confirms the congratulation dialog.
    /// </summary>
    public void TryCollectFBLikeReward()
    {
        var id = _networkManager.Client.User.DbEntity.Id.ToString();
        // The claim is cancelled when the bonus was already received, Facebook is logged out, or
        // the current Facebook id differs from the id saved by DoFBLike (default '0'). Example:
        // the saved value was reset to '0' by an earlier response and UserId is 123, so '123' ≠
        // '0' and the claim is cancelled.
        if (_networkManager.Client.User.DbEntity.FbLikeBonusReceived
            || !_facebookService.IsLoggedIn
            || !(_facebookService.UserId ?? 0L).ToString().Equals(PlayerPrefs.GetString(id + "_started_to_like_with_fb", "0")))
        {
            SimpleLogger.Logger.Log<ExtraBlockContext>("Query to receive fb like reward: cancelled - " + (_networkManager.Client.User.DbEntity.FbLikeBonusReceived ? "already received" : (_facebookService.IsLoggedIn ? "button wasn't pressed" : "not logged in fb")));

            if (OnLikeRewardCollectResponse != null)
            {
                OnLikeRewardCollectResponse(false);
            }
            return;
        }

        SimpleLogger.Logger.Log<ExtraBlockContext>("Do check like");
        _facebookService.HasFBLike(FuseboxxManager.Instance.GetAppFBPageID(), res =>
            {
                SimpleLogger.Logger.Log<ExtraBlockContext>("FB-like found by client: " + res);
                if (res)
                {
                    SimpleLogger.Logger.Log<ExtraBlockContext>("Try collect fb-like reward");
                    // The server response counts as success only when it has a result and that
                    // result is true.
                    _networkManager.Client.MasterService.ReceivePageLikeReward(_facebookService.AccessToken)
                             .OnReceived += (resp) =>
                             {
                                 SimpleLogger.Logger.Log<ExtraBlockContext>("FB-like reward collected: " + resp.HasResult + "/" + resp.Result);
                                 if (resp.HasResult && resp.Result)
                                 {
                                     DialogPopup.Init(() =>
                                         {
                                             OnFBLikeRewardCollected();
                                             return true;
                                         }, DialogPopup.ButtonColor.GREEN);
                                     DialogPopup.Show("Congratulations!", Language.Get("FB_LIKE_SUCCESS", "localization"), true, "REWARD_COLLECT", null);
                                 }
                                 else
                                 {
                                     if (OnLikeRewardCollectResponse != null)
                                     {
                                         OnLikeRewardCollectResponse(false);
                                     }
                                 }
                             };
                }
                else if (OnLikeRewardCollectResponse != null)
                {
                    OnLikeRewardCollectResponse(false);
                }
            });
    }

    /// <summary>
    /// Refreshes the offers before reporting success to the listeners of
    /// OnLikeRewardCollectResponse.
    /// </summary>
    private void OnFBLikeRewardCollected()
    {
        Init();
        if (OnLikeRewardCollectResponse != null)
        {
            OnLikeRewardCollectResponse(true);
        }
    }

    /// <summary>
    /// Resets the saved like-start id to '0' after every collect response, whatever res is. A new
    /// check can then only pass after DoFBLike saves the id again.
    /// </summary>
    private void ForbidToCheckLikeAtStartup(bool res)
    {
        PlayerPrefs.SetString(_networkManager.Client.User.DbEntity.Id + "_started_to_like_with_fb", "0");
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Detaches every handler this class may have added, even ones that were never attached. It
    /// dereferences _networkManager.Client, so the client must still exist when this runs.
    /// </summary>
    public void Dispose()
    {
        _checkConnectDisposable.Dispose();

        _networkManager.Client.MasterService.GuildService.OnEnteredGuild -= OnGuildEntered;
        _networkManager.Client.MasterService.GuildService.OnLeavedGuild -= OnGuildLeft;
        _networkManager.Client.MasterService.OnReceivedFacebookConnectionBonus -= _Init;

        _facebookService.OnLikeCheckedAfterLogin -= facebookService_OnLikeCheckedAfterLogin;
        _facebookService.OnLogoutFinished -= Init;

        FacebookHandler.OnBonusAfterLogin -= ContinueLikeAfterLogin;
        FacebookHandler.OnLoginCancelled -= facebookHandler_onLoginCancelled;
        OnLikeRewardCollectResponse -= ForbidToCheckLikeAtStartup;
        _networkManager.OnGamePause -= CheckLikeAfterPause;
    }

    #region Properties


    /// <summary>
    /// EZData bindable property behind Visible. Each pair below follows the same pattern: a
    /// readonly Property field, an accessor for binding, and a typed wrapper.
    /// </summary>
    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

    public Property<bool> VisibleProperty
    {
        get
        {
            return this._privateVisibleProperty;
        }
    }

    public bool Visible
    {
        get
        {
            return this.VisibleProperty.GetValue();
        }

        set
        {
            this.VisibleProperty.SetValue(value, false);
        }
    }

    private readonly Property<bool> _privateInitedProperty = new Property<bool>();

    public Property<bool> InitedProperty
    {
        get
        {
            return this._privateInitedProperty;
        }
    }

    public bool Inited
    {
        get
        {
            return this.InitedProperty.GetValue();
        }

        set
        {
            this.InitedProperty.SetValue(value, false);
        }
    }

    private readonly Property<int> _privateJoinClanRewardProperty = new Property<int>();

    public Property<int> JoinClanRewardProperty
    {
        get
        {
            return this._privateJoinClanRewardProperty;
        }
    }

    public int JoinClanReward
    {
        get
        {
            return this.JoinClanRewardProperty.GetValue();
        }

        set
        {
            this.JoinClanRewardProperty.SetValue(value, false);
        }
    }

    private readonly Property<bool> _privateJoinClanVisibleProperty = new Property<bool>();

    public Property<bool> JoinClanVisibleProperty
    {
        get
        {
            return this._privateJoinClanVisibleProperty;
        }
    }

    public bool JoinClanVisible
    {
        get
        {
            return this.JoinClanVisibleProperty.GetValue();
        }

        set
        {
            this.JoinClanVisibleProperty.SetValue(value, false);
        }
    }

    private readonly Property<bool> _privateCanCollectFirstJoinRewardProperty = new Property<bool>();

    public Property<bool> CanCollectFirstJoinRewardProperty
    {
        get
        {
            return this._privateCanCollectFirstJoinRewardProperty;
        }
    }

    public bool CanCollectFirstJoinReward
    {
        get
        {
            return this.CanCollectFirstJoinRewardProperty.GetValue();
        }

        set
        {
            this.CanCollectFirstJoinRewardProperty.SetValue(value, false);
        }
    }

    private readonly Property<int> _privateFBLikeRewardProperty = new Property<int>();

    public Property<int> FBLikeRewardProperty
    {
        get
        {
            return this._privateFBLikeRewardProperty;
        }
    }

    public int FBLikeReward
    {
        get
        {
            return this.FBLikeRewardProperty.GetValue();
        }

        set
        {
            this.FBLikeRewardProperty.SetValue(value, false);
        }
    }

    private readonly Property<bool> _privateFBLikeVisibleProperty = new Property<bool>();

    public Property<bool> FBLikeVisibleProperty
    {
        get
        {
            return this._privateFBLikeVisibleProperty;
        }
    }

    public bool FBLikeVisible
    {
        get
        {
            return this.FBLikeVisibleProperty.GetValue();
        }

        set
        {
            this.FBLikeVisibleProperty.SetValue(value, false);
        }
    }

    private readonly Property<string> _privateFBSignInRewardProperty = new Property<string>();

    public Property<string> FBSignInRewardProperty
    {
        get
        {
            return this._privateFBSignInRewardProperty;
        }
    }

    public string FBSignInReward
    {
        get
        {
            return this.FBSignInRewardProperty.GetValue();
        }

        set
        {
            this.FBSignInRewardProperty.SetValue(value, false);
        }
    }

    private readonly Property<bool> _privateFBSignInVisibleProperty = new Property<bool>();

    public Property<bool> FBSignInVisibleProperty
    {
        get
        {
            return this._privateFBSignInVisibleProperty;
        }
    }

    public bool FBSignInVisible
    {
        get
        {
            return this.FBSignInVisibleProperty.GetValue();
        }

        set
        {
            this.FBSignInVisibleProperty.SetValue(value, false);
        }
    }

    private readonly Property<bool> _privateAdultProperty = new Property<bool>();

    public Property<bool> AdultProperty
    {
        get
        {
            return this._privateAdultProperty;
        }
    }

    public bool Adult
    {
        get
        {
            return this.AdultProperty.GetValue();
        }

        set
        {
            this.AdultProperty.SetValue(value, false);
        }
    }


    /// <summary>
    /// отправляется после попытки получить FBL-reward, если было подтверждение колбэком (true/false)
    /// </summary>
    public Action<bool> OnLikeRewardCollectResponse;

    #endregion

    private readonly INetworkManager _networkManager;
    private readonly IWindowsHandler _windowsHandler;
    private readonly FacebookService _facebookService;
    /// <summary>
    /// _inited is set only by Configure and _canShow only by LaunchOffers; Init checks both.
    /// </summary>
    private bool _inited;
    private bool _canShow;

    /// <summary>
    /// True from the confirmation of the like dialog until the next resume.
    /// </summary>
    private bool _fbLikeInvoked;
    /// <summary>
    /// Starts as Disposable.Empty, so Dispose and CheckLikeAfterPause can dispose it before any
    /// poll exists.
    /// </summary>
    private IDisposable _checkConnectDisposable = Disposable.Empty;
}
