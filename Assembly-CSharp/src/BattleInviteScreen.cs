/*
 * Drives a battle-invite screen that lists the player's friends by rating and lets the player
 * invite them into a lobby, cancel invites or kick teammates. Showing the screen syncs the invite
 * and teammate state from the current lobby, subscribes to its slot and invite events, and
 * rebuilds the friend table a few frames later. Hiding the screen or disposing it unsubscribes
 * those events. The pending-invite count and the list of placed user IDs feed both the "n/2"
 * counter label and the invite limit, and the lobby event handlers keep them and the cells'
 * statuses in step with the server.
 */
using Analytics;
using EZData;
using Facebook.Unity;
using QuaneRel.Client;
using QuaneRel.Client.Friends;
using QuaneRel.Client.LobbyMatchmaking;
using QuaneRel.Lobby;
using QuaneRel.MasterServer.LobbyMatchmaking.Core.Slots;
using QuaneRel.UI.Menu.Tables;
using Ninject;
using SimpleLogger;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityClient;
using UnityClient.UI;
using UniRx;

public class BattleInviteScreen : Context, IDisposable
{
    #region Managers

    [Inject]
    public DialogPopup DialogPopup { get; set; }

    [Inject]
    public IWindowsHandler WindowsHandler { get; set; }

    [Inject]
    public LoadingBarContext LoadingBar { get; set; }

    [Inject]
    public AnalyticsManager AnalyticsManager { get; set; }

    #endregion

    [Inject]
    public LineListTableContext TableContext
    {
        get
        {
            return TableContextEzVariableContext.Value;
        }
        set
        {
            TableContextEzVariableContext.Value = value;
        }
    }

    public readonly VariableContext<LineListTableContext> TableContextEzVariableContext = new VariableContext<LineListTableContext>(null);

    /// <summary>
    /// Limit on invited plus joined players, excluding one placed user; it is used both in the
    /// counter label and in the invite check.
    /// </summary>
    private const int MAX_SLOTS_TO_JOIN = 2;

    private readonly INetworkManager _networkManager;

    /// <summary>
    /// Cells from the last FillTable, kept so that lobby event handlers can find a friend's cell by
    /// user ID and restyle it.
    /// </summary>
    private readonly List<LineListItemContext> _content = new List<LineListItemContext>();

    /// <summary>
    /// Pending invites, raised before the server confirms and lowered again on failure or when an
    /// invite is removed.
    /// </summary>
    private int _invitesCount;
    /// <summary>
    /// IDs of every user placed in a lobby slot, rebuilt from the lobby each time a player joins or
    /// leaves.
    /// </summary>
    private List<int> _joinedUsers = new List<int>();

    /// <summary>
    /// Stored on cells as an int; OnFriendPressed invites only when the status is None, so any
    /// other value makes a press go to the kick and cancel path.
    /// </summary>
    private enum UserLobbyStatus
    {
        None = 0,
        Teammate = 1,
        Invited = 2,
        Offline = 3
    };

    #region EZData Properties

    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
    public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }
    public bool Visible { get { return VisibleProperty.GetValue(); } set { VisibleProperty.SetValue(value); } }

    private readonly Property<string> _privateCounterProperty = new Property<string>();
    public Property<string> CounterProperty { get { return _privateCounterProperty; } }
    public string Counter { get { return CounterProperty.GetValue(); } set { CounterProperty.SetValue(value); } }

    private readonly Property<string> _privateNoResultMessageProperty = new Property<string>();
    public Property<string> NoResultMessageProperty { get { return _privateNoResultMessageProperty; } }
    public string NoResultMessage { get { return NoResultMessageProperty.GetValue(); } set { NoResultMessageProperty.SetValue(value); } }

    #endregion

    public BattleInviteScreen(INetworkManager networkManager)
	{
	    _networkManager = networkManager;

        // Subscribes here so that every show and hide of the screen runs visibleProperty_OnChange,
        // which subscribes to lobby events and unsubscribes from them.
        VisibleProperty.OnChange += visibleProperty_OnChange;
	}

    #region UI functions

    public void Back()
    {
        WindowsHandler.OpenPreviousWindow();
    }

    public void InviteFBFriends()
    {
        Logger.Log<BattleInviteScreen>("InviteFBFriends");
        AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low);
        // FB.Mobile.AppInvite from the Facebook Unity SDK opens the mobile app-invite dialog for
        // the given app link.
        FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("facebook_invite");

        FB.Mobile.AppInvite(new Uri("https://fb.me/APP_LINK_ID"));
    }

    #endregion

    public void OpenSearch()
    {
        AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low);
        WindowsHandler.ShowWindowByName(WindowType.Search, true);
    }

    /// <summary>
    /// Show and hide are paired: OnLobbyCreated adds the lobby handlers on show, and the else
    /// branch removes them on hide, so each visible period holds one subscription per event.
    /// </summary>
    private void visibleProperty_OnChange()
    {
        if (Visible)
        {
            // si il n'y a pas de lobby ou pas d'invitation
            // on peut reinit les variables immediatement et set le compteur a 0
            if (_networkManager.Client.MasterService.LobbyService.CurrentLobby == null)
            {
                _invitesCount = 0;
                _joinedUsers.Clear();
                UpdateCounterLabel();
            }
            else
            {
                // si il y a un lobby ouvert alors l'OnLobbyCreated sera arrivé avant
                OnLobbyCreated();
            }

            // Rebuilt on every show, so invited, joined and blocked marks reflect the lobby as it
            // is now.
            RetrieveFriends();
        }
        else
        {
            // The handlers can be removed only while the lobby object still exists; if the lobby
            // is gone, its handlers go with it.
            if (_networkManager.Client.MasterService.LobbyService.CurrentLobby != null)
            {
                _networkManager.Client.MasterService.LobbyService.CurrentLobby.Slots.PlayerPlaced -= OnPlayerJoined;
                _networkManager.Client.MasterService.LobbyService.CurrentLobby.Slots.PlayerRemoved -= OnPlayerKickedOrLeft;
                _networkManager.Client.MasterService.LobbyService.CurrentLobby.Invites.InviteRemoved -= OnInviteCancelledOrRejected;
            }
        }
    }

    #region  Lobby callbacks

    /// <summary>
    /// Called on show when a lobby already exists, and after CreateLobby succeeds, so the counts
    /// are always copied from the lobby before any new invite is counted.
    /// </summary>
    private void OnLobbyCreated()
    {
        if (_networkManager.Client.MasterService.LobbyService.CurrentLobby != null)
        {
            _networkManager.Client.MasterService.LobbyService.CurrentLobby.Slots.PlayerPlaced += OnPlayerJoined;
            _networkManager.Client.MasterService.LobbyService.CurrentLobby.Slots.PlayerRemoved += OnPlayerKickedOrLeft;
            _networkManager.Client.MasterService.LobbyService.CurrentLobby.Invites.InviteRemoved += OnInviteCancelledOrRejected;
            // A slot whose placed user ID is 0 or below counts as empty, so only real users end up
            // in the joined list.
            _joinedUsers = _networkManager.Client.MasterService.LobbyService.CurrentLobby.Slots.Slots
                .Where(s => s.PlacedUser.Id > 0)
                .Select(s => s.PlacedUser.Id).ToList();
            _invitesCount = _networkManager.Client.MasterService.LobbyService.CurrentLobby.Invites.Invites.Count;
            UpdateCounterLabel();
            Logger.Log<BattleInviteScreen>("OnLobbyCreated ->  lobby invitesCount = " + _invitesCount + ", joinedUsers = " + _joinedUsers);
        }
    }

    private List<LobbySlot> GetReservedSlots()
    {
        return _networkManager.Client.MasterService.LobbyService.CurrentLobby.Slots.Slots.Where(x => x.Mode != SlotMode.PlaceForPlayer).ToList();
    }

    #endregion

    #region Friend table functions

    public void RetrieveFriends()
    {
        Logger.Log<BattleInviteScreen>("Retrieve friends to invite to battle");

        NoResultMessage = string.Empty;

        // Clears the table before the loading bar is shown, so old rows don't appear while the
        // rebuild waits.
        TableContext.Clear();

        LoadingBar.SetLoading(true);

        // Simulate a delay
        Observable.TimerFrame(10).Subscribe(_ =>
        {
            // SHOW TABLE STUFF
            FillTable();
            LoadingBar.SetLoading(false);
        });
    }

    /// <summary>
    /// Builds one cell per friend. Invited and joined marks come from the lobby's invite list and
    /// slots, or are empty when there is no lobby.
    /// </summary>
    private void FillTable()
    {
        var lobby = _networkManager.Client.MasterService.LobbyService.CurrentLobby;
        IEnumerable<int> userIdsInLobby = lobby == null ? new List<int>() : _networkManager.Client.MasterService.LobbyService.CurrentLobby.Invites.Invites.Select(x => x.Id);
        IEnumerable<int> usersInSlots = lobby == null ? new List<int>() : _networkManager.Client.MasterService.LobbyService.CurrentLobby.Slots.Slots.Where(x => x.PlacedUser.Id > 0).Select(x => x.PlacedUser.Id);

        _content.Clear();
        int rank = 1;
        // Rank counts from 1 by descending rating: friends rated 1800, 1500 and 1500 get ranks 1,
        // 2 and 3, and the two 1500s stay in their source order.
        foreach (FriendInfoValue friend in _networkManager.Client.MasterService.FriendService.Friends.OrderByDescending(x => x.User.Rating))
        {
            UserCellData userData = new UserCellData(friend.User, UserCellData.MemberStatus.Stranger, rank);
            UserCellContext innerCell = new UserCellContext(OnFriendPressed);
            innerCell.SetData(userData);
            if (userIdsInLobby.Contains(friend.User.Id))
                SetCellInvited(innerCell);
            // Runs after the invited check, so a friend who is both invited and placed in a slot
            // ends up shown as Teammate.
            if (usersInSlots.Contains(friend.User.Id))
                SetCellJoined(innerCell);

            string blockStatus = GetBlockingStatus(userData, friend);
            if (!string.IsNullOrEmpty(blockStatus))
            {
                innerCell.BlockedText = blockStatus;

                // Only offline friends get a non-None status here. Pressing their cell then goes
                // to OnKickPressed, which does nothing for Offline. Busy and rating-blocked cells
                // keep their status.
                if (!userData.Online)
                    innerCell.LobbyStatus = (int)UserLobbyStatus.Offline;

                innerCell.Blocked = true;
            }

            _content.Add(innerCell);
            rank++;
        }
        TableContext.FillTable(_content.ToArray());

        NoResultMessage = _content.Count > 0
            ? string.Empty
            : Language.Get("BATTLE_INVITE_LIST_EMPTY", "localization");
    }

    /// <summary>
    /// Returns an empty string when the friend can be invited. Otherwise it gives the reason,
    /// checked in this order: offline, then busy (in game or with a team), then rating gap.
    /// </summary>
    private string GetBlockingStatus(UserCellData user, FriendInfoValue friend)
    {
        string blockStatus = user.Online
            ? (user.IsInGame || user.IsWithTeam ? "Busy" : string.Empty)
            : "Offline";

        if (string.IsNullOrEmpty(blockStatus))
        {
            // The gap is positive when the local player is rated higher. For example, with 1500
            // against 1200 the gap is 300; if the limit were 200, the friend would be too weak. A
            // rating of 1200 against 1500 gives -300, which means too powerful.
            float gap = _networkManager.Client.User.DbEntity.Rating - friend.User.Rating;
            if (Math.Abs(gap) > _networkManager.Client.StaticData.LobbyInvitingMaxRatingGap)
            {
                blockStatus = Language.Get(gap > 0 ? "BATTLE_INVITE_TOO_WEAK" : "BATTLE_INVITE_TOO_POWERFUL", "localization");
            }
        }

        return blockStatus;
    }

    #endregion

    /// <summary>
    /// For example, 1 pending invite and 2 placed users give "2/2". With no lobby the counter shows
    /// "0/2" whatever the fields hold.
    /// </summary>
    private void UpdateCounterLabel()
    {
        bool lobbyOpened = _networkManager.Client.MasterService.LobbyService.CurrentLobby != null;
        Counter = string.Format("{0}/{1}", lobbyOpened ? _invitesCount + _joinedUsers.Count - 1 : 0, MAX_SLOTS_TO_JOIN);
    }

    /// <summary>
    /// Resets a cell to the invitable state: status None, no label, not highlighted and control
    /// inactive, so the next press sends an invite.
    /// </summary>
    private void SetCellOutside(UserCellContext cell)
    {
        Logger.Log<BattleInviteScreen>("SetCellOutside, user " + cell.Data.Name);

        cell.LobbyStatus = (int)UserLobbyStatus.None;
        cell.LobbyStatusText = string.Empty;
        cell.HighLighted = false;
        cell.ControlActive = false;
    }

    private void SetCellInvited(UserCellContext cell)
    {
        Logger.Log<BattleInviteScreen>("SetCellInvited, user " + cell.Data.Name);

        cell.LobbyStatus = (int)UserLobbyStatus.Invited;
        cell.LobbyStatusText = UserLobbyStatus.Invited.ToString();

        cell.HighLighted = true;
        cell.ControlActive = true;
    }

    private void SetCellJoined(UserCellContext cell)
    {
        Logger.Log<BattleInviteScreen>("SetCellJoined, user " + cell.Data.Name);

        cell.LobbyStatus = (int)UserLobbyStatus.Teammate;
        cell.LobbyStatusText = UserLobbyStatus.Teammate.ToString();

        cell.HighLighted = true;
        cell.ControlActive = true;
    }

    private void OnFriendPressed(UserCellContext cell)
    {
        if (cell.LobbyStatus == (int)UserLobbyStatus.None)
            OnInvitePressed(cell);
        else
            OnKickPressed(cell);
    }

    private void OnInvitePressed(UserCellContext ctx)
    {
        // Same sum as the counter. With 1 pending invite and 2 placed users, 1+2-1=2 reaches the
        // limit of 2, so the warning is shown instead of an invite.
        if ((_invitesCount + _joinedUsers.Count - 1) >= MAX_SLOTS_TO_JOIN)
        {
            DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);
            DialogPopup.Show("Attention!", "You cannot invite more than " + MAX_SLOTS_TO_JOIN +
                                           " friends into your team. Please cancel sent invitations or remove a teammate to invite another one.", true);
            return;
        }

        if (_networkManager.Client.MasterService.LobbyService.CurrentLobby == null)
        {
            // The lobby is created asynchronously. The invite is sent only in the success
            // callback, after OnLobbyCreated has subscribed the handlers and synced the counts, so
            // the invite is counted on the new lobby.
            _networkManager.Client.MasterService.LobbyService.CreateLobby((int)BattlePointMode.Battle)
                .OnReceived += (res) =>
                {
                    if (res.HasResult && res.Result)
                    {
                        OnLobbyCreated();
                        SendInvite(ctx);
                    }
                    else
                    {
                        Logger.Log<LobbyContext>(Logger.Level.Error, "Lobby creating failed");
                    }
                };
        }
        else
        {
            SendInvite(ctx);
        }
    }

    void SendInvite(UserCellContext ctx)
    {
        // Guards against sending twice: a cell that is already Invited, Teammate or Offline is
        // skipped, and so is the case with no lobby.
        if (_networkManager.Client.MasterService.LobbyService.CurrentLobby == null || ctx.LobbyStatus > (int) UserLobbyStatus.None)
            return;

        Logger.Log<BattleInviteScreen>("SendInvite -> send to user " + ctx.Data.Name);

        // The invite is counted and the cell is marked before the server answers. The failure
        // branch below undoes both, so the count stays right whatever the result.
        _invitesCount++;
        SetCellInvited(ctx);

        // send invite immediately, but count it as registered when receive response;
        _networkManager.Client.MasterService.LobbyService.CurrentLobby.Invites.AddRemoveInvites(new[] { ctx.Data.rawData.Id },
            new int[0])
            .OnReceived += (res) =>
            {
                if (res.HasResult && res.Result)
                {
                    AnalyticsManager.SocialEvent.TeamInvite();
                    UpdateCounterLabel();
                }
                else
                {
                    _invitesCount--;
                    SetCellOutside(ctx);

                    DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);
                    DialogPopup.Show("Invitation is not sent", string.Format("Sorry! An invitation to battle was not delivered to <color=lime>{0}</color>. Please ensure if your friend has not blocked you, and then try again.", ctx.Name), true);
                }
            };
    }

    private void OnKickPressed(UserCellContext ctx)
    {
        if (_networkManager.Client.MasterService.LobbyService.CurrentLobby == null)
            return;

        // A Teammate is kicked only after the player confirms in the red dialog. The cell is not
        // changed here; OnPlayerKickedOrLeft restyles it when the server removes the player.
        if (ctx.LobbyStatus == (int) UserLobbyStatus.Teammate)
        {
            DialogPopup.Init(() =>
            {
                _networkManager.Client.MasterService.LobbyService.CurrentLobby.Slots.KickPlayer(ctx.Data.rawData.Id)
                    .OnReceived += (res) =>
                {
                    if (res.HasResult && res.Result)
                    {
                        Logger.Log<BattleInviteScreen>("user " + ctx.Data.Name + " has been kicked");
                    }
                    else
                    {
                        Logger.Log<BattleInviteScreen>(Logger.Level.Error, "kick user " + ctx.Data.Name + " failed");
                    }
                };

                return true;
            }, null, DialogPopup.ButtonColor.RED);
            DialogPopup.Show("Kick <color=#F6E753FF>" + ctx.Data.rawData.Nickname + "</color>?",
                "The player will be removed from the team mates", false, "DIALOG_OK", "BTN_CANCEL");
        }

        // Cancelling an invite only sends the removal. The count and the cell are updated when the
        // lobby raises InviteRemoved, which calls OnInviteCancelledOrRejected.
        if (ctx.LobbyStatus == (int) UserLobbyStatus.Invited)
        {
            _networkManager.Client.MasterService.LobbyService.CurrentLobby.Invites
                .AddRemoveInvites(new int[0], new[] { ctx.Data.rawData.Id });
        }
    }

    /// <summary>
    /// Marks the cell as Teammate if the player is in the table, then rebuilds the joined list from
    /// all slots instead of adding a single ID, so it matches the lobby.
    /// </summary>
    private void OnPlayerJoined(object sender, LobbySlots.SlotArgs args)
    {
        Logger.Log<BattleInviteScreen>("OnPlayerJoined -> user joined id: "
                + args.Slot.PlacedUser.Id + ", name: " + args.Slot.PlacedUser.Nickname);

        var cell = _content.Find(x => x.ID == args.Slot.PlacedUser.Id) as UserCellContext;
        if (cell != null)
            SetCellJoined(cell);

        _joinedUsers = _networkManager.Client.MasterService.LobbyService.CurrentLobby.Slots.Slots
            .Where(s => s.PlacedUser.Id > 0)
            .Select(s => s.PlacedUser.Id).ToList();

        AnalyticsManager.SocialEvent.TeamResponse(Analytics.Events.InvitationResponse.Accepted);
        UpdateCounterLabel();
    }

    /// <summary>
    /// When a player joins, their invite can be removed as well. If OnPlayerJoined has already
    /// added the ID to the joined list, the cell keeps its Teammate mark. Otherwise the cell goes
    /// back to invitable. The invite count drops in both cases.
    /// </summary>
    private void OnInviteCancelledOrRejected(object sender, LobbyInvites.InviteRemovedArgs args)
    {
        Logger.Log<BattleInviteScreen>("OnInviteCancelledOrRejected, user id: "
            + args.User.Id + ", name: " + args.User.Nickname + ", RejectedByUser == " + args.RejectedByUser);

        // if has been rejected because has joined
        if (!_joinedUsers.Contains(args.User.Id))
        {
            var cell = _content.Find(x => x.ID == args.User.Id) as UserCellContext;
            if (cell != null)
                SetCellOutside(cell);
        }

        _invitesCount--;
        AnalyticsManager.SocialEvent.TeamResponse(Analytics.Events.InvitationResponse.Rejected);
        UpdateCounterLabel();
    }

    private void OnPlayerKickedOrLeft(object sender, LobbySlots.PlayerRemovedSlotArgs args)
    {
        Logger.Log<BattleInviteScreen>("OnPlayerKickedOrLeft, user id: "
            + args.Slot.PlacedUser.Id + ", name: " + args.Slot.PlacedUser.Nickname);

        // если человек вышел из лобби
        var lobby = _networkManager.Client.MasterService.LobbyService.CurrentLobby;
        // The joined list from before this event is kept so that it can be compared with the
        // rebuilt one to find who left.
        List<int> prevJoinedUsers = _joinedUsers;

        _joinedUsers = _networkManager.Client.MasterService.LobbyService.CurrentLobby.Slots.Slots
            .Where(s => s.PlacedUser.Id > 0)
            .Select(s => s.PlacedUser.Id).ToList();

        AnalyticsManager.SocialEvent.TeamResponse(Analytics.Events.InvitationResponse.Retracted);
        UpdateCounterLabel();

        // For each user who is no longer placed: if an invite for them still exists, it is
        // removed, and the InviteRemoved handler later resets their cell. If no invite exists, the
        // cell is reset here.
        foreach (var prevJoined in prevJoinedUsers)
        {
            if (_joinedUsers.Contains(prevJoined))
                continue;

            if (lobby.Invites.Invites.Count(u => u.Id == prevJoined) > 0)
            {
                lobby.Invites.AddRemoveInvites(new int[0], new[] { prevJoined });
            }
            else
            {
                var cell = _content.Find(x => x.ID == prevJoined) as UserCellContext;
                if (cell != null)
                    SetCellOutside(cell);
            }
        }
    }

    /// <summary>
    /// Removes both the visibility handler and any lobby handlers, then empties the shared lists.
    /// </summary>
    public void Dispose()
    {
        VisibleProperty.OnChange -= visibleProperty_OnChange;

        if (_networkManager.Client.MasterService.LobbyService.CurrentLobby != null)
        {
            _networkManager.Client.MasterService.LobbyService.CurrentLobby.Slots.PlayerPlaced -= OnPlayerJoined;
            _networkManager.Client.MasterService.LobbyService.CurrentLobby.Slots.PlayerRemoved -= OnPlayerKickedOrLeft;
            _networkManager.Client.MasterService.LobbyService.CurrentLobby.Invites.InviteRemoved -= OnInviteCancelledOrRejected;
        }

        _joinedUsers.Clear();

        if (_content != null)
            _content.Clear();
    }
}
