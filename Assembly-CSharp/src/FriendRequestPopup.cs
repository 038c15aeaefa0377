/*
 * Shows incoming friend invites one at a time in a queued popup, but only while the main menu, the
 * stat panel or the friends board is visible. Configure hooks the friend service's invite event to
 * TryShow. TryShow either shows the popup at once through DoShow or defers DoShow onto the
 * visibility changes of those three screens. DoShow copies all incoming invites into _requests,
 * and ShowNextRequest takes them from the front, fills the user fields via Init and queues the
 * popup. Accept, Block and Deny each end in ClosePopup. Its exit timer moves on to the next invite
 * or, when none are left, leaves the queue, clears _showing and raises OnClose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Contexts.MenuContext.Popup;
using EZData;
using static QuaneRel.Db.Model.Entities.User;
using QuaneRel.Shared;
using Ninject;
using UniRx;
using UnityClient;
using UnityEngine;
using QuaneRel.Client.Serialization;
using QuaneRel.Client;

/// <summary>
/// Пояавление попа с запросами в друзья
/// </summary>
public class FriendRequestPopup : Context,
                                  IQueablePopup,
                                  IInitializable,
                                  IVisible
{
    private readonly INetworkManager _networkManager;
    private readonly EZData.Property<bool> _privateVisibleProperty = new EZData.Property<bool>();
    /// <summary>
    /// Set by DoShow and cleared only when ClosePopup runs out of requests. While it is set,
    /// TryShow reports true without doing anything, so invites arriving mid-session wait for a
    /// later TryShow.
    /// </summary>
    bool _showing;

    [Inject]
    public FriendInviteManager FriendInviteManager { get; set; }
    
    [Inject]
    public LoadingBarContext LoadingBar { get; set; }

    [Inject]
    public MenuContext MenuContext { get; set; }

    public void Initialize()
    {
    }

    /// <summary>
    /// Registers with the shadow popup and starts with Adult true, so Facebook photos are
    /// requested. The sound handler runs on every change of VisibleProperty. New invites are not
    /// noticed until Configure runs.
    /// </summary>
    public FriendRequestPopup(ShadowPopup shadowPopup, INetworkManager networkManager)
    {
        _networkManager = networkManager;
        shadowPopup.Register(this);
        Adult = true;
        VisibleProperty.OnChange += PlaySound;
    }

    public void Configure()
    {
        _networkManager.Client.MasterService.FriendService.UserInvitedMe += OnRequestReceived;
    }

    private void PlaySound()
    {
        // OnChange fires on hiding as well as showing, so this check limits the sound to the
        // moment the popup becomes visible.
        if (Visible)
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.LeagueCategoriesPopUp, SoundPriority.High);
        }
    }

    void OnRequestReceived(object sender, PublishedInfo user)
    {
        SimpleLogger.Logger.Log<FriendRequestPopup>("Request received: " + user.Nickname + " / " + user.Id);

        TryShow();
    }

    /// <summary>
    /// Попытаться показать попап с запросом
    /// </summary>
    /// <returns>Показан ли попап сейчас или уже стоит в очереди</returns>
    public bool TryShow()
    {
        // The checks run in order: an underage setting or an empty invite list refuses outright,
        // and an active session counts as success. Only after that does the current screen decide
        // between showing now and deferring.
        if (SettingsDataSerializer.Instance.SettingsData.UnderAge)
        {
            SimpleLogger.Logger.Log<FriendRequestPopup>("Try show: false (underage)");
            return false;
        }

        if (_networkManager.Client.MasterService.FriendService.IncomingInvites.Count <= 0)
        {
            SimpleLogger.Logger.Log<FriendRequestPopup>("Try show: false (no requests)");
            return false;
        }

        if (_showing)
        {
            SimpleLogger.Logger.Log<FriendRequestPopup>("Try show: true (already showing or waiting in queue)");
            return true;
        }

        if (!MenuContext.MainVisible && !MenuContext.StatPanel.Visible && !MenuContext.FriendsBoard.Visible)
        {
            SimpleLogger.Logger.Log<FriendRequestPopup>("Try show: false (but scheduled till main menu, friend board or profile screen)");

            // DoShow is removed before it is added to each of the three visibility events, so
            // repeated deferred calls leave exactly one handler per event.
            MenuContext.MainVisibleProperty.OnChange -= DoShow;
            MenuContext.StatPanel.VisibleProperty.OnChange -= DoShow;
            MenuContext.FriendsBoard.VisibleProperty.OnChange -= DoShow;

            MenuContext.MainVisibleProperty.OnChange += DoShow;
            MenuContext.StatPanel.VisibleProperty.OnChange += DoShow;
            MenuContext.FriendsBoard.VisibleProperty.OnChange += DoShow;
            return false;
        }

        SimpleLogger.Logger.Log<FriendRequestPopup>("Try show: true");
        DoShow();
        return true;
    }
    
    void DoShow()
    {
        // Visibility events also fire when a screen hides, so the screens are checked again, and
        // the handlers stay attached until one of the screens is actually visible.
        if (!MenuContext.MainVisible && !MenuContext.StatPanel.Visible && !MenuContext.FriendsBoard.Visible)
        {
            return;
        }

        // Detached before showing, so later screen changes cannot start a second session.
        MenuContext.MainVisibleProperty.OnChange -= DoShow;
        MenuContext.StatPanel.VisibleProperty.OnChange -= DoShow;
        MenuContext.FriendsBoard.VisibleProperty.OnChange -= DoShow;

        _showing = true;

        // Takes a copy of the invites; ones that arrive after this point are not part of the
        // current session.
        _requests = _networkManager.Client.MasterService.FriendService.IncomingInvites.ToList();

        // With an empty copy the popup is still closed, which runs the exit timer and is where
        // _showing gets reset.
        if (!ShowNextRequest())
        {
            ClosePopup();
        }
    }

    List<PublishedInfo> _requests = new List<PublishedInfo>();

    bool ShowNextRequest()
    {
        // Consumes the copy from the front, so invites appear in IncomingInvites order. For three
        // invites this succeeds three times, then returns false.
        if (_requests.Count > 0)
        {
            var req = _requests[0];
            
            SimpleLogger.Logger.Log<FriendRequestPopup>("ShowNextRequest: " + req.Nickname + " / " + req.Id);
            _requests.RemoveAt(0);

            Init(req);
            ShowPopup();
            return true;
        }

        SimpleLogger.Logger.Log<FriendRequestPopup>("ShowNextRequest: cancelled, no more requests");
        return false;
    }

    private PublishedInfo _curRequest;

    private readonly EZData.Property<Boolean> _privateHasFbIconProperty = new EZData.Property<Boolean>();
    private int id = UnityEngine.Random.Range(9999, 99999);

    void Init(PublishedInfo user)
    {
        _curRequest = user;
        UserName = user.Nickname;
        UserRating = user.Rating;
        // Joins the localized LEVEL word and the level number with a space. The country is
        // lowercased, so "DE" becomes "de".
        UserLevel = Language.Get("LEVEL", "localization") + " " + user.Level;
        UserFlag = user.Country.ToLower();

        ResolveFBPhoto();
    }

    void ResolveFBPhoto()
    {
        // Cleared first, so the previous invite's photo flag does not linger while the new lookup
        // is pending or when Adult is false.
        HasFbIcon = false;
        if (Adult)
        {
            // The callback sets HasFbIcon from whether a texture came back and replaces FBIcon
            // only when one did. A null result keeps the old texture but hides it through the
            // flag.
            FacebookPhotosRepository.Instance.TryGetPhoto(_curRequest.FacebookId, tex1 =>
            {
                var tex = tex1;
                var isTexNull = tex != null;
                HasFbIcon = isTexNull;

                if (isTexNull)
                {
                    FBIcon = tex;
                }
            });
        }
    }


    /// <summary>
    /// Accept, Block and Deny each send _curRequest to FriendInviteManager with the loading bar on.
    /// Each turns the bar off and closes in the completion callback, ignoring the callback's
    /// argument, and closing advances to the next invite.
    /// </summary>
    public void Accept()
    {
        LoadingBar.SetLoading(true);
        FriendInviteManager.AcceptRequest(_curRequest, false, _ =>
        {
            LoadingBar.SetLoading(false);
            ClosePopup();
        });
    }

    public void Block()
    {
        LoadingBar.SetLoading(true);
        // Rejects first and only calls Block from the rejection's callback, then closes without
        // waiting on Block itself.
        FriendInviteManager.RejectRequest(_curRequest, false, _ =>
        {
            FriendInviteManager.Block(_curRequest, false);
            LoadingBar.SetLoading(false);
            ClosePopup();
        });
    }

    public void Deny()
    {
        LoadingBar.SetLoading(true);
        FriendInviteManager.RejectRequest(_curRequest, false, _ =>
        {
            LoadingBar.SetLoading(false);
            ClosePopup();
        });
    }

    #region IQueablePopup implementation

    [Inject]
    public Assets.Scripts.Contexts.MenuContext.Popup.PopupQueue PopupQueue { get; set; }

    private readonly EZData.Property<Texture2D> _privateFBIconProperty = new EZData.Property<Texture2D>();
    public void ShowPopup()
    {
        SimpleLogger.Logger.Log<FriendRequestPopup>("ShowPopup: " + _curRequest.Nickname + " / " + _curRequest.Id);

        // While another FriendRequestPopup is current, this one is added with AddFirst instead of
        // AddToQueue.
        if (PopupQueue.CurrentPopup is FriendRequestPopup)
        {
            PopupQueue.AddFirst(this);
        }
        else
        {
            PopupQueue.AddToQueue(this);
        }
    }

    IDisposable _closeTimerDisposable = Disposable.Empty;

    public void ClosePopup()
    {
        SimpleLogger.Logger.Log<FriendRequestPopup>("ClosePopup");

        // The "out" flag plays the exit animation; after 300 ms it is reset before the same
        // instance is refilled with the next invite or removed from the queue.
        Animator.SetBool("out", true);

        _closeTimerDisposable = Observable.Timer(TimeSpan.FromMilliseconds(300)).Subscribe(_ =>
        {
            Animator.SetBool("out", false);
            _closeTimerDisposable.Dispose();

            if (!ShowNextRequest())
            {
                PopupQueue.RemoveFromQueue(this);
                _showing = false;
                if (OnClose != null)
                {
                    OnClose();
                }
            }
        });
    }

    public event Action OnClose;

    #endregion

    #region Properties

    public Property<Boolean> VisibleProperty
    {
        get { return _privateVisibleProperty; }
    }

    public Boolean Visible
    {
        get { return VisibleProperty.GetValue(); }
        set
        {
            // Setting Visible also drives the animator's "in" flag, so Animator must be assigned
            // before the popup is shown or hidden.
            VisibleProperty.SetValue(value);
            Animator.SetBool("in", value);
        }
    }

    public Property<bool> HasFbIconProperty
    {
        get { return _privateHasFbIconProperty; }
    }

    public bool HasFbIcon
    {
        get { return HasFbIconProperty.GetValue(); }
        set { HasFbIconProperty.SetValue(value); }
    }

    public Property<Texture2D> FBIconProperty
    {
        get { return _privateFBIconProperty; }
    }

    public Texture2D FBIcon
    {
        get { return FBIconProperty.GetValue(); }
        set { FBIconProperty.SetValue(value); }
    }

    private readonly EZData.Property<String> _privateUserNameProperty = new EZData.Property<String>();
    public Property<String> UserNameProperty
    {
        get { return _privateUserNameProperty; }
    }

    public String UserName
    {
        get { return UserNameProperty.GetValue(); }
        set { UserNameProperty.SetValue(value); }
    }

    private readonly EZData.Property<String> _privateUserLevelProperty = new EZData.Property<String>();
    public Property<String> UserLevelProperty
    {
        get { return _privateUserLevelProperty; }
    }

    public String UserLevel
    {
        get { return UserLevelProperty.GetValue(); }
        set { UserLevelProperty.SetValue(value); }
    }

    private readonly EZData.Property<Int32> _privateUserRatingProperty = new EZData.Property<Int32>();
    public Property<Int32> UserRatingProperty
    {
        get { return _privateUserRatingProperty; }
    }

    public Int32 UserRating
    {
        get { return UserRatingProperty.GetValue(); }
        set { UserRatingProperty.SetValue(value); }
    }

    private readonly EZData.Property<String> _privateUserFlagProperty = new EZData.Property<String>();
    public Property<String> UserFlagProperty
    {
        get { return _privateUserFlagProperty; }
    }

    public String UserFlag
    {
        get { return UserFlagProperty.GetValue(); }
        set { UserFlagProperty.SetValue(value); }
    }

    private readonly EZData.Property<Animator> _privateAnimatorProperty = new EZData.Property<Animator>();
    public Property<Animator> AnimatorProperty
    {
        get { return _privateAnimatorProperty; }
    }

    public Animator Animator
    {
        get { return AnimatorProperty.GetValue(); }
        set { AnimatorProperty.SetValue(value); }
    }

    IDisposable _animDisposable = Disposable.Empty;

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

    #endregion

    #region IDisposable implementation

    /// <summary>
    /// Removes the sound and invite handlers and cancels a pending close timer, so no further
    /// invite is shown after disposal.
    /// </summary>
    public void Dispose()
    {
        VisibleProperty.OnChange -= PlaySound;
        _networkManager.Client.MasterService.FriendService.UserInvitedMe -= OnRequestReceived;
        _closeTimerDisposable.Dispose();
    }

    #endregion
}
