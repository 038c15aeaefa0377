/*
 * Backs a data-bound friends board that shows a sortable, filterable table of friends and
 * refreshes it on friend events. Configure must run once after injection: it subscribes to the
 * friend service, the invite manager, the friends loader and the Facebook events, then sets the
 * default filter and sort. Every reload goes through ShowSelectedTab, which clears the table,
 * waits briefly and asks GameFriendsLoader to load; the loader's OnLoadingOver result comes back
 * through OnTabDataLoaded. The Facebook tab first needs a list of Facebook friend ids, which may
 * require a login and a wait for the client to re-authenticate. Dispose removes most of these
 * subscriptions.
 */
using EZData;
using Facebook.Unity;
using JetBrains.Annotations;
using QuaneRel.Client.Friends;
using static QuaneRel.Db.Model.Entities.User;
using QuaneRel.Shared;
using QuaneRel.Socials;
using QuaneRel.UI.Menu.Tables;
using Ninject;
using System;
using System.Collections.Generic;
using UniRx;
using UnityClient;

namespace QuaneRel.UI.Menu.Friends
{
    /// <summary>
    /// Context whose public properties are bound by the UI; each bindable value pairs a Property
    /// with a plain getter and setter that read and write it.
    /// </summary>
    public class FriendsBoardContext : EZData.Context, IDisposable
    {
        private readonly INetworkManager _networkManager;

        /// <summary>
        /// Guards Configure so that a second call does not subscribe every handler twice.
        /// </summary>
        public bool _isConfigured;
        /// <summary>
        /// True only while a Facebook login started by the Facebook tab is pending, so OnFBLogin
        /// ignores logins started elsewhere.
        /// </summary>
        private bool _fbFilterAfterLogin;
        /// <summary>
        /// Facebook friend ids; null means they have not been fetched yet, or were dropped on
        /// logout, which makes the Facebook tab log in or fetch again.
        /// </summary>
        private List<Int64> _fbFriends;
        /// <summary>
        /// Wraps the table context in a VariableContext so that the binding layer can follow
        /// replacement of the TableContext instance.
        /// </summary>
        public readonly VariableContext<LineListTableContext> TableContextEzVariableContext =
            new VariableContext<LineListTableContext>(null);

        [Inject]
        [UsedImplicitly]
        public FriendRequestPopup FriendsRequestPopup { get; set; }

        [Inject]
        [UsedImplicitly]
        public GameFriendsLoader GameFriendsLoader { get; set; }

        [Inject]
        [UsedImplicitly]
        public FriendInviteManager FriendInviteManager { get; set; }

        [Inject]
        [UsedImplicitly]
        public FacebookHandler FacebookHandler { get; set; }

        [Inject]
        [UsedImplicitly]
        public FacebookService FacebookService { get; set; }

        [Inject]
        [UsedImplicitly]
        public LoadingBarContext LoadingBar { get; set; }

        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        /// <summary>
        /// Starts as Disposable.Empty so it can be disposed before any polling subscription exists.
        /// </summary>
        private IDisposable _checkConnectDisposable = Disposable.Empty;
        /// <summary>
        /// The starting value matters: Configure calls SetSortType with ByRating, and because it
        /// equals this value that call flips the direction instead of changing the type.
        /// </summary>
        private SortType _sortType = QuaneRel.UI.Menu.Friends.SortType.ByRating;
        private SortDirection _sortDirection = SortDirection.Ascending;

        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
        private readonly Property<string> _privateFilterTypeAsStringProperty = new Property<string>();
        private readonly Property<string> _privateNoResultMessageProperty = new Property<string>();
        private readonly Property<string> _privateSortTypeProperty = new Property<string>();
        private readonly Property<bool> _privateAscendingProperty = new Property<bool>();
        private readonly Property<string> _privateMyFlagProperty = new Property<string>();
        private readonly Property<int> _privateOnlineCounterProperty = new Property<int>();
        private readonly Property<bool> _privateJustOpenedProperty = new Property<bool>();

        [Inject]
        [UsedImplicitly]
        public LineListTableContext TableContext
        {
            get => TableContextEzVariableContext.Value;
            set => TableContextEzVariableContext.Value = value;
        }

        /// <summary>
        /// The visibility handler is attached here rather than in Configure, so becoming visible
        /// triggers a reload even before Configure has run.
        /// </summary>
        public FriendsBoardContext(INetworkManager networkManager)
        {
            _networkManager = networkManager;
            VisibleProperty.OnChange += visibleProperty_OnChange;
        }

        /// <summary>
        /// Must be called after property injection, since it uses the injected services; the guard
        /// makes repeated calls no-ops.
        /// </summary>
        public void Configure()
        {
            if (_isConfigured)
            {
                return;
            }

            _networkManager.Client.MasterService.FriendService.UserAcceptedMyInvite +=
                UpdateSelectedTab;
            _networkManager.Client.MasterService.FriendService.UserDeclinedMyInvite +=
                UpdateSelectedTab;
            _networkManager.Client.MasterService.FriendService.UserInvitedMe +=
                UpdateSelectedTab;
            _networkManager.Client.MasterService.FriendService.UserUnfriendedMe += UpdateSelectedTab;
            
            FriendInviteManager.Configure();

            FriendInviteManager.RequestSent.Subscribe(UpdateSelectedTab).AddTo(_disposables);
            FriendInviteManager.RequestCancelled.Subscribe(UpdateSelectedTab).AddTo(_disposables);
            FriendInviteManager.YouUnfriendedUser.Subscribe(UpdateSelectedTab).AddTo(_disposables);
            FriendInviteManager.YouAcceptedRequest.Subscribe(UpdateSelectedTab).AddTo(_disposables);

            GameFriendsLoader.OnLoadingOver += OnTabDataLoaded;

            FacebookHandler.OnBonusAfterLogin += OnFBLogin;
            FacebookHandler.OnLoginCancelled += facebookHandler_onLoginCancelled;
            FacebookService.OnLogoutFinished += facebookService_OnLogOut;
            // FilterType is assigned directly rather than through SetFilterType, so no load starts
            // here; the first load happens when the board becomes visible.
            FilterType= FriendFilter.InGame;
            FilterTypeAsString = FilterType.ToString();
            // With the initial ByRating type, this toggles the direction from Ascending to
            // Descending and shows "..." as the sort label, because ByRating falls to the default
            // branch.
            SetSortType(QuaneRel.UI.Menu.Friends.SortType.ByRating);
            _isConfigured = true;
        }

        /// <summary>
        /// Runs on every change of Visible but only acts when it turns true; hiding the board does
        /// nothing.
        /// </summary>
        private void visibleProperty_OnChange()
        {
            if (Visible)
            {
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("friends board");
                MyFlag = _networkManager.Client.User.DbEntity.Country.ToLower();
                // Marks the first load after opening, which uses the longer delay in
                // ShowSelectedTab and lets OnTabDataLoaded try the friend request popup.
                JustOpened = true;
                // The Facebook tab cannot load without fetched ids, so it falls back to the
                // in-game tab; that differs from the current filter, so SetFilterType reloads.
                if (FilterType == FriendFilter.Facebook && _fbFriends == null)
                {
                    SetFilterType(FriendFilter.InGame, true, false);
                }
                else
                {
                    ShowSelectedTab();
                }
            }
        }

        /// <summary>
        /// Receives the loader result; the message is shown when the table is empty, and the online
        /// count is recomputed from the same list.
        /// </summary>
        private void OnTabDataLoaded(string message, List<UserCellContext> result)
        {
            NoResultMessage = message;
            TableContext.FillTable(result.ToArray());
            OnlineCounter = result.FindAll(x => x.Online).Count;
            // Only the first result after opening tries the popup, and clearing the flag here
            // keeps later reloads from showing it again.
            if (JustOpened)
            {
                JustOpened = false;
                FriendsRequestPopup.TryShow();
            }
        }

        /// <summary>
        /// Shows the loading bar and empties the table at once, then starts the load after 0.85 s
        /// on first opening or 0.4 s otherwise, reading the filter and sort as they are when the
        /// timer fires.
        /// </summary>
        private void ShowSelectedTab()
        {
            LoadingBar.SetLoading(true);
            TableContext.Clear();
            NoResultMessage = string.Empty;
            Observable.Timer(TimeSpan.FromSeconds(JustOpened ? 0.85f : 0.4f)).Subscribe(_ =>
            {
                GameFriendsLoader.Load(FilterType, _sortType, _sortDirection);
            });
        }

        /// <summary>
        /// Three overloads of the same handler match the shapes of the friend-service events and
        /// the invite manager's observables; each reloads only when the board is visible.
        /// </summary>
        private void UpdateSelectedTab(object sender, FriendInfoValue args)
        {
            if (Visible)
            {
                ShowSelectedTab();
            }
        }

        private void UpdateSelectedTab(object sender, PublishedInfo args)
        {

            if (Visible)
            {
                ShowSelectedTab();
            }
        }

        private void UpdateSelectedTab(PublishedInfo args)
        {

            if (Visible)
            {
                ShowSelectedTab();
            }
        }

        /// <summary>
        /// Does nothing when the filter is unchanged unless forceReload is set. With loadTable
        /// false the filter label changes but the table is only emptied, which the Facebook tab
        /// uses while ids are still missing.
        /// </summary>
        private void SetFilterType(FriendFilter filterType, bool loadTable = true, bool forceReload = false)
        {
            if (FilterType != filterType || forceReload)
            {
                FilterType = filterType;
                FilterTypeAsString = filterType.ToString();
                if (loadTable)
                {
                    ShowSelectedTab();
                }
                else
                {
                    TableContext.Clear();
                    NoResultMessage = string.Empty;
                }
            }
        }

        public void OnOnlineFilter()
        {
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("friends_filter_online");
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click);
            SetFilterType(FriendFilter.Online);
        }

        public void OnInGameFilter()
        {
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("friends_filter_ingame");
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click);
            SetFilterType(FriendFilter.InGame);
        }
        public void OnClanFilter()
        {
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("friends_filter_clan");
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click);
            SetFilterType(FriendFilter.Clan);
        }
        public void OnFacebookFilter()
        {
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("facebook");
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click);
            _OnFacebookFilter();
        }

        /// <summary>
        /// Without ids, switches to the Facebook tab with an empty table and either logs in first
        /// or fetches at once; with ids already held, switching to the tab loads it normally.
        /// </summary>
        private void _OnFacebookFilter()
        {

            if (_fbFriends == null)
            {
                SetFilterType(FriendFilter.Facebook, false);

                if (!FacebookService.IsLoggedIn)
                {
                    SimpleLogger.Logger.Log<FriendsBoardContext>("Login to FB to get friends", false);
                    _fbFilterAfterLogin = true;
                    // Network updates stay off during the login and are turned back on in
                    // OnFBLogin when the pending flag is handled.
                    NetworkManager.Instance.EnableUpdate = false;
                    FacebookHandler.Login(true, false);
                }
                else
                {
                    RetrieveFriendsAndLoadTable();
                }
            }
            else
            {
                SetFilterType(FriendFilter.Facebook);
            }
        }

        /// <summary>
        /// Dropping the ids makes the next Facebook tab click go through login and fetch again.
        /// </summary>
        private void facebookService_OnLogOut()
        {
            _fbFriends?.Clear();
            _fbFriends = null;
        }

        /// <summary>
        /// A cancelled login goes through the same path as a finished one; OnFBLogin reads the real
        /// login state, so it logs a failure and leaves the table empty.
        /// </summary>
        private void facebookHandler_onLoginCancelled()
        {
            OnFBLogin(false);
        }

        /// <summary>
        /// On success, the fetch is deferred until the client reports Authenticated, because it
        /// relies on the server connection.
        /// </summary>
        private void OnFBLogin(bool wasBonus)
        {
            bool success = FacebookService.IsLoggedIn;
            if (_fbFilterAfterLogin)
            {
                _fbFilterAfterLogin = false;
                _networkManager.EnableUpdate = true;
                
                SimpleLogger.Logger.Log<FriendsBoardContext>("FB Login for friends: " + success, false);

                if (success)
                {
                    _checkConnectDisposable.Dispose();
                    // Polls the client state every 20 frames and fetches friends at the first
                    // frame the client is Authenticated. The subscription disposes itself so the fetch
                    // runs once.
                    _checkConnectDisposable = Observable
                        .IntervalFrame(20)
                        .Where(ok => _networkManager.Client.State == QuaneRel.Client.ClientState.Authenticated)
                        .Subscribe(_ =>
                        {
                            SimpleLogger.Logger.Log<FriendsBoardContext>("Server connection checked", false);
                            _checkConnectDisposable.Dispose();
                            RetrieveFriendsAndLoadTable();
                        });
                }
            }
        }

        /// <summary>
        /// On error or cancel, only the loading bar is reset and _fbFriends stays null, so the next
        /// click tries again.
        /// </summary>
        private void RetrieveFriendsAndLoadTable()
        {
            LoadingBar.SetLoading(true);
            Util.GetCurrentGameFacebookFriends((resp) =>
            {
                if (!string.IsNullOrEmpty(resp.Error))
                {
                    SimpleLogger.Logger.Log<FriendsBoardContext>("Error in retrieve friends", false);
                    LoadingBar.SetLoading(false);
                }
                else if (resp.Cancelled)
                {
                    SimpleLogger.Logger.Log<FriendsBoardContext>("Retrieve friends cancelled", false);
                    LoadingBar.SetLoading(false);
                }
                else
                {
                    // Each entry is expected to be a dictionary whose "id" value is a numeric
                    // string; Int64.Parse throws on any other text, and a non-string value fails
                    // the cast.
                    List<object> respListOfObj = Util.DeserializeJSONFriends(resp.RawResult);
                    SimpleLogger.Logger.Log<FriendsBoardContext>("Friends retrieved: " + respListOfObj.Count, false);
                    _fbFriends = new List<Int64>();
                    foreach (var friendData in respListOfObj)
                    {
                        Dictionary<string, object> dictionaryData = (Dictionary<string, object>)friendData;
                        _fbFriends.Add(Int64.Parse((string)dictionaryData["id"]));
                    }
                    // The loader receives the ids before the load. Forcing the reload is needed
                    // because the filter is already Facebook, set without loading in
                    // _OnFacebookFilter.
                    GameFriendsLoader.Configure(_fbFriends);
                    SetFilterType(FriendFilter.Facebook, true, true);
                }
            });
        }

        /// <summary>
        /// Picking the active sort again reverses its direction, and picking a new type keeps the
        /// current direction; either way the tab reloads.
        /// </summary>
        public void ChangeSort(SortType sortType)
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click);
            SetSortType(sortType);
            ShowSelectedTab();
        }

        /// <summary>
        /// Example: with ByDate active and Ascending, choosing ByDate gives Descending, while
        /// choosing AZOrder keeps Descending or Ascending as it was and only changes the type.
        /// </summary>
        private void SetSortType(SortType type)
        {
            if (_sortType == type)
            {
                _sortDirection = _sortDirection == SortDirection.Ascending ?
                    SortDirection.Descending :
                    SortDirection.Ascending;
            }
            else
            {
                _sortType = type;
            }

            // The label follows the requested type; ByRating and any other unlisted type show
            // "...".
            switch (type)
            {
                case QuaneRel.UI.Menu.Friends.SortType.AZOrder:
                    SortType = "AZ Order";
                    break;

                case QuaneRel.UI.Menu.Friends.SortType.ByDate:
                    SortType = "By Date";
                    break;

                case QuaneRel.UI.Menu.Friends.SortType.ByOnline:
                    SortType = "Online Status";
                    break;

                default:
                    SortType = "...";
                    break;
            }

            // Updated on every call, because either branch above can leave the direction different
            // from the previous label.
            Ascending = _sortDirection == SortDirection.Ascending;
        }

        public void InviteFBFriends()
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click);
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("facebook_invite");
            FB.Mobile.AppInvite(new Uri("https://fb.me/YOUR_APP_LINK_ID"));
        }

        /// <summary>
        /// Clearing the composite disposes the invite manager subscriptions; the polling
        /// subscription is disposed separately, because it is replaced rather than added to the
        /// composite.
        /// </summary>
        public void Dispose()
        {
            VisibleProperty.OnChange -= visibleProperty_OnChange;
            _disposables.Clear();
            _checkConnectDisposable.Dispose();

            _networkManager.Client.MasterService.FriendService.UserAcceptedMyInvite -=
                UpdateSelectedTab;
            _networkManager.Client.MasterService.FriendService.UserDeclinedMyInvite -=
                UpdateSelectedTab;
            _networkManager.Client.MasterService.FriendService.UserInvitedMe -=
                UpdateSelectedTab;
            _networkManager.Client.MasterService.FriendService.UserUnfriendedMe -= UpdateSelectedTab;

            FacebookHandler.OnBonusAfterLogin -= OnFBLogin;
            FacebookHandler.OnLoginCancelled -= facebookHandler_onLoginCancelled;
            FacebookService.OnLogoutFinished -= facebookService_OnLogOut;
        }

        public Property<bool> VisibleProperty => _privateVisibleProperty;

        public bool Visible
        {
            get => VisibleProperty.GetValue();
            // Writing this fires VisibleProperty.OnChange, which drives visibleProperty_OnChange.
            set => VisibleProperty.SetValue(value, false);
        }

        /// <summary>
        /// Plain property, not bound; FilterTypeAsString carries its text to the UI and is kept in
        /// step wherever the filter changes.
        /// </summary>
        public FriendFilter FilterType { get; private set; }

        public Property<string> FilterTypeAsStringProperty => _privateFilterTypeAsStringProperty;

        public string FilterTypeAsString
        {
            get => FilterTypeAsStringProperty.GetValue();
            set => FilterTypeAsStringProperty.SetValue(value, false);
        }

        public Property<string> NoResultMessageProperty => _privateNoResultMessageProperty;

        public string NoResultMessage
        {
            get => NoResultMessageProperty.GetValue();
            set => NoResultMessageProperty.SetValue(value, false);
        }

        public Property<string> SortTypeProperty => _privateSortTypeProperty;

        public string SortType
        {
            get => SortTypeProperty.GetValue();
            set => SortTypeProperty.SetValue(value, false);
        }

        public Property<bool> AscendingProperty => _privateAscendingProperty;

        public bool Ascending
        {
            get => AscendingProperty.GetValue();
            set => AscendingProperty.SetValue(value, false);
        }

        public Property<string> MyFlagProperty => _privateMyFlagProperty;

        public string MyFlag
        {
            get => MyFlagProperty.GetValue();
            set => MyFlagProperty.SetValue(value, false);
        }

        public Property<int> OnlineCounterProperty => _privateOnlineCounterProperty;

        public int OnlineCounter
        {
            get => OnlineCounterProperty.GetValue();
            set => OnlineCounterProperty.SetValue(value, false);
        }

        public Property<bool> JustOpenedProperty => _privateJustOpenedProperty;

        /// <summary>
        /// Read by ShowSelectedTab for the delay and by OnTabDataLoaded for the popup; set on
        /// opening and cleared after the first result.
        /// </summary>
        public bool JustOpened
        {
            get => JustOpenedProperty.GetValue();
            set => JustOpenedProperty.SetValue(value, false);
        }
    }
}
