/*
 * Turns guild events into chat entries for the player: notes about invites, join requests, members
 * joining, leaving or being kicked, rank changes, and counts of members who joined or left since
 * the last login. Configure subscribes to the guild service and event manager, stores the chat
 * context, then seeds notes, pending requests and the rank table; Destroy undoes the
 * subscriptions. The handlers share _promotions, a map from member id to last known rank value,
 * and compare it with fresh guild data to decide what changed. The player's own rank is kept in
 * client storage as one byte, so a change made while offline is announced at the next login.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EZData;
using QuaneRel;
using QuaneRel.Client.Guild;
using QuaneRel.Client;
using QuaneRel.Db.Model.Entities;
using static QuaneRel.Db.Model.Entities.Guild;
using static QuaneRel.Db.Model.Entities.User;
using QuaneRel.Profiles.Orden;
using QuaneRel.UI.Menu.Tables;
using UnityClient;
using UnityEngine;
using SimpleLogger;
using UniRx;
using GuildInfo = QuaneRel.Db.Model.Entities.Guild.PublishedInfo;
using UserInfo = QuaneRel.Db.Model.Entities.User.PublishedInfo;

public class OrdenAdminChatHandler : UnityClient.Unsorted.IDestoyable
{
    private readonly INetworkManager _networkManager;
    private readonly OrdenEventManager _ordenEventManager;
    private readonly CompositeDisposable _disposables = new CompositeDisposable();
    /// <summary>
    /// Member id to the last rank value seen, clamped as in InitPromotions; used as the baseline
    /// for change notes.
    /// </summary>
    private readonly Dictionary<int, int> _promotions = new Dictionary<int, int>();
    /// <summary>
    /// Ids whose leave was announced in the current four second window, so a repeated leave event
    /// for them adds no second note.
    /// </summary>
    private List<int> _justLeft = new List<int>();
    /// <summary>
    /// Holds at most the one pending timer that empties _justLeft.
    /// </summary>
    private readonly CompositeDisposable _leftDisposable = new CompositeDisposable();
    /// <summary>
    /// Assigned in Configure; every handler writes notes or requests into it.
    /// </summary>
    private ChatContext _chatContext;

    public OrdenAdminChatHandler(INetworkManager networkManager, OrdenEventManager ordenEventManager)
    {
        _networkManager = networkManager;
        _ordenEventManager = ordenEventManager;
    }

    /// <summary>
    /// Guild service events are plain C# events and are removed one by one in Destroy, while the Rx
    /// subscriptions go into _disposables; a new subscription needs a matching removal there.
    /// </summary>
    private void Subscribe()
    {
        // Admin of guild Events
        this._networkManager.Client.MasterService.GuildService.Admin.OnInviteIssued += Admin_OnInviteSent;
        this._networkManager.Client.MasterService.GuildService.Admin.OnInviteRejected += Admin_OnInviteRejected;
        this._networkManager.Client.MasterService.GuildService.Admin.OnInviteCancelled += Admin_OnInviteCancelled;
        this._networkManager.Client.MasterService.GuildService.Admin.OnJoinRequested += Admin_OnJoinRequested;
        this._networkManager.Client.MasterService.GuildService.Admin.OnJoinRequestCancelled += Admin_OnRequestCancelled;
        this._networkManager.Client.MasterService.GuildService.Admin.OnJoinRequestAccepted += Admin_OnJoinRequestAccepted;

        // Client Events
        _ordenEventManager.Admin_EnterGuildResponse.Subscribe(OnEnteredGuild).AddTo(_disposables);

        this._networkManager.Client.MasterService.GuildService.OnLeavedGuild += OnGuildLeft;
        this._networkManager.Client.MasterService.GuildService.OnMemberEntered += OnMemberEntered;
        this._networkManager.Client.MasterService.GuildService.OnMemberLeaved += OnMemberLeft;

        _ordenEventManager.GuildDataReinitialized.Subscribe(OnMemberPromoted).AddTo(_disposables);
        
        // The same InitPromotions runs both here and at the end of Configure, so the rank table is
        // rebuilt on each guild entry.
        this._networkManager.Client.MasterService.GuildService.OnEnteredGuild += InitPromotions;
    }

    /// <summary>
    /// Subscribes before anything else, then builds the initial chat state; the early return after
    /// InitOrdenNotes skips request loading and the rank table when the player is in no guild.
    /// </summary>
    public void Configure(ChatContext chatContext)
    {
        Subscribe();
        _chatContext = chatContext;
        
        InitOrdenNotes();
        if (!this._networkManager.Client.MasterService.GuildService.InGuild)
        {
            return;
        }
        
        // Only an Admin or a Legend sees pending join requests.
        if (this._networkManager.Client.User.DbEntity.GuildPromotionLevel == GuildPromotion.Level.Admin ||
            this._networkManager.Client.User.DbEntity.GuildPromotionLevel == GuildPromotion.Level.Legend)
        {
            var ordenInfo = this._networkManager.Client.MasterService.GuildService.Guild;

            foreach (var req in this._networkManager.Client.MasterService.GuildService.Admin.JoinRequests)
            {
                // Requests with a non-positive id, or from users already listed as members, are
                // not shown.
                if (req.Id > 0 && !ordenInfo.Members.Any(x => x.Id == req.Id))
                {
                    _chatContext.OrdenAdminRequests.Add(new AdminRequestContext(req, _chatContext, false));
                }
            }
        }
        
        InitPromotions(this._networkManager.Client.MasterService.GuildService.Guild);
    }

    /// <summary>
    /// Counts joins and leaves since the last login as the difference between the service's login
    /// counters and the counters saved on the user entity. For example, a join counter of 12
    /// against a saved 9 gives joined = 3 and a plural member note.
    /// </summary>
    private void InitOrdenNotes()
    {
        int joined = this._networkManager.Client.MasterService.GuildService.Admin.LoginGuildJoinCounter -
                     this._networkManager.Client.User.DbEntity.LastLoginGuildUserJoinCounter;

        int left = this._networkManager.Client.MasterService.GuildService.Admin.LoginGuildLeaveCounter -
                   this._networkManager.Client.User.DbEntity.LastLoginGuildUserLeaveCounter;

        // With no recorded last guild the lookup uses id 0.
        int guild_id = this._networkManager.Client.User.DbEntity.LastLoginGuildId ?? 0;
        // By operator precedence this reads as joined > 0, or left > 0 together with admin rights,
        // so join counts go to any member and leave counts to admins.
        if (joined > 0 || left > 0 && this._networkManager.Client.MasterService.GuildService.Admin.IsAdmin)
        {
            this._networkManager.Client.MasterService.GuildService.RetrieveGuildInfo(guild_id)
                .OnReceived += (res) =>
                {
                    if (res.HasResult && res.Result.IsValid)
                    {
                        if (joined > 0)
                        {
                            string text = string.Format(Language.Get("ORDEN_HAS_JOINED", "localization"), joined.ToString(), joined <= 1? Language.Get("ORDEN_MEMBER", "localization") : Language.Get("ORDEN_MEMBERS", "localization"));
                            _chatContext.OrdenNotes.Add(new OrdenNoteContext(res.Result, text, true, _chatContext));
                        }

                        if (left > 0 && this._networkManager.Client.MasterService.GuildService.Admin.IsAdmin)
                        {
                            string text = string.Format(Language.Get("ORDEN_HAS_LEFT", "localization"), left.ToString(), left <= 1? Language.Get("ORDEN_MEMBER", "localization") : Language.Get("ORDEN_MEMBERS", "localization"));
                            _chatContext.OrdenNotes.Add(new OrdenNoteContext(res.Result, text, true, _chatContext));
                        }
                    }
                    else
                    {
                        SimpleLogger.Logger.Log<OrdenAdminChatHandler>(SimpleLogger.Logger.Level.Error, "cannot retrieve guild info " + guild_id + " (E4201)", false);
                    }

                    // The saved counters are moved up to the current ones whether or not the guild
                    // lookup succeeded, so the same difference is not reported at the next login.
                    this._networkManager.Client.User.DbEntity.LastLoginGuildUserJoinCounter =
                        this._networkManager.Client.MasterService.GuildService.Admin.LoginGuildJoinCounter;
                    this._networkManager.Client.User.DbEntity.LastLoginGuildUserLeaveCounter =
                        this._networkManager.Client.MasterService.GuildService.Admin.LoginGuildLeaveCounter;

                };
        }
    }

    /// <summary>
    /// Rebuilds the rank table from the current guild, then loads the player's own rank from the
    /// last session and runs OnMemberPromoted, which announces any difference between that stored
    /// rank and the live one.
    /// </summary>
    private void InitPromotions(GuildInfo info)
    {
        _promotions.Clear();

        if (this._networkManager.Client.MasterService.GuildService.InGuild)
        {
            var ordenInfo = this._networkManager.Client.MasterService.GuildService.Guild;
            if (ordenInfo.Members != null)
            {
                int adminId = this._networkManager.Client.MasterService.GuildService.Guild.AdminId;
                foreach (var member in this._networkManager.Client.MasterService.GuildService.Guild.Members)
                {
                    // Ranks are clamped between None and Lowest, and the admin is always Admin.
                    // Zero or below is treated as Lowest. OnMemberEntered and OnMemberPromoted use
                    // the same rule, so the values stay comparable.
                    var level = member.Id != adminId ? Mathf.Clamp((int)member.GuildPromotionLevel, (int)GuildPromotion.Level.None, (int)GuildPromotion.Level.Lowest) : (int)GuildPromotion.Level.Admin;
                    // Add throws on a duplicate key; the Clear above empties the table before each
                    // rebuild.
                    _promotions.Add(member.Id, level <= 0 ? (int)GuildPromotion.Level.Lowest : level);
                }

                // The reply arrives later, and the player's own entry is replaced with the stored
                // value before the comparison runs.
                this._networkManager.Client.MasterService.ClientStorageService.RetrieveAll(new[] { "LAST_LOGIN_CLAN_RANK" }).OnReceived += (data) =>
                {
                    if (data.HasResult && data.Result != null)
                    {
                        if (!data.Result.ContainsKey("LAST_LOGIN_CLAN_RANK"))
                        {
                            // With no stored rank, the player is assumed to have been Lowest.
                            // The comparison below then announces any higher rank they now hold.
                            _promotions[this._networkManager.Client.User.DbEntity.Id] = (int)GuildPromotion.Level.Lowest;
                        }
                        else
                        {
                            // The stored rank is a single byte written by SaveOwnPromotion, and
                            // only its first byte is read.
                            _promotions[this._networkManager.Client.User.DbEntity.Id] = data.Result["LAST_LOGIN_CLAN_RANK"][0];
                        }
                        
                        OnMemberPromoted(this._networkManager.Client.MasterService.GuildService.Guild);
                    }
                };

                // Returning here keeps the stored rank; the reset below runs when the player is in
                // no guild or the member list is null.
                return;
            }
        }

        // When not in a guild, the stored rank is reset to Lowest. The next session then starts
        // from that baseline.
        SaveOwnPromotion((int)GuildPromotion.Level.Lowest);
    }

    /// <summary>
    /// Writes the rank as one byte under LAST_LOGIN_CLAN_RANK; the cast keeps only the low eight
    /// bits of the value.
    /// </summary>
    private void SaveOwnPromotion(int promotion)
    {

        var bytes = new byte[1];
        bytes [0] = (byte)promotion;
        var dB = new Dictionary<string, byte[]>
        {
            {"LAST_LOGIN_CLAN_RANK", bytes}
        };
        
        _networkManager.Client.MasterService.ClientStorageService.StoreAll(dB);
    }

    #region GUILD_ADMIN_EVENTS

    /// <summary>
    /// Adds a note that the user was invited, with the guild name wrapped between DialogPopup.WHITE
    /// and ENDCLR markers.
    /// </summary>
    private void Admin_OnInviteSent(UserInfo user)
    {
        var ordenInfo = this._networkManager.Client.MasterService.GuildService.Guild;

        // Invite notes are shown only to the admin or to members ranked Promoter or higher, which
        // means a value no greater than Promoter.
        if (ordenInfo.AdminId != this._networkManager.Client.User.DbEntity.Id &&
            (int)this._networkManager.Client.User.DbEntity.GuildPromotionLevel > (int)GuildPromotion.Level.Promoter)
        {
            return;
        }

        string name = this._networkManager.Client.MasterService.GuildService.Guild.Name;
        _chatContext.OrdenNotes.Add(new OrdenNoteContext(user, $"{Language.Get("ORDEN_HAS_BEEN_INVITED", "localization").Trim()} {DialogPopup.WHITE}{name}{DialogPopup.ENDCLR}", true, _chatContext));
    }

    /// <summary>
    /// Uses the same admin-or-Promoter check as Admin_OnInviteSent before adding the rejection
    /// note.
    /// </summary>
    private void Admin_OnInviteRejected(UserInfo user)
    {
        var ordenInfo = this._networkManager.Client.MasterService.GuildService.Guild;

        if (ordenInfo.AdminId != this._networkManager.Client.User.DbEntity.Id &&
            (int)this._networkManager.Client.User.DbEntity.GuildPromotionLevel > (int)GuildPromotion.Level.Promoter)
        {
            return;
        }

        string name = this._networkManager.Client.MasterService.GuildService.Guild.Name;
        _chatContext.OrdenNotes.Add(new OrdenNoteContext(user, $"{Language.Get("ORDEN_REJECTED_INITATION", "localization").Trim()} {DialogPopup.WHITE}{name}{DialogPopup.ENDCLR}", true, _chatContext));
    }

    /// <summary>
    /// Same visibility check as the other invite handlers, with a note that carries no guild name.
    /// </summary>
    private void Admin_OnInviteCancelled(UserInfo user)
    {
        if (this._networkManager.Client.MasterService.GuildService.Guild.AdminId !=
            this._networkManager.Client.User.DbEntity.Id &&
            (int)this._networkManager.Client.User.DbEntity.GuildPromotionLevel > (int)GuildPromotion.Level.Promoter)
        {
            return;
        }

        _chatContext.OrdenNotes.Add(new OrdenNoteContext(user, Language.Get("ORDEN_INVITATION_CANCELED", "localization"), true, _chatContext));
    }

    private void Admin_OnJoinRequested(UserInfo user)
    {
        // Join requests are shown only to the admin or a Legend. The same rule applies when a
        // request is cancelled.
        if (this._networkManager.Client.MasterService.GuildService.Guild.AdminId !=
            this._networkManager.Client.User.DbEntity.Id &&
            this._networkManager.Client.User.DbEntity.GuildPromotionLevel != GuildPromotion.Level.Legend)
        {
            return;
        }

        // A request made by the player themselves does not become an admin request entry.
        if (user.Id == this._networkManager.Client.User.DbEntity.Id)
        {
            return;
        }

        _chatContext.OrdenAdminRequests.Add(new AdminRequestContext(user, _chatContext, false));
    }

    /// <summary>
    /// Adds a cancellation note, then drops the matching pending request found by user id.
    /// </summary>
    private void Admin_OnRequestCancelled(UserInfo user)
    {

        if (this._networkManager.Client.MasterService.GuildService.Guild.AdminId !=
            this._networkManager.Client.User.DbEntity.Id &&
            this._networkManager.Client.User.DbEntity.GuildPromotionLevel != GuildPromotion.Level.Legend)
        {
            return;
        }

        _chatContext.OrdenNotes.Add(new OrdenNoteContext(user, Language.Get("ORDEN_REQUEST_HAS_BEEN_CANCELED", "localization"), true, _chatContext));

        _chatContext.OrdenAdminRequests.Remove(
            _chatContext.OrdenAdminRequests.Items.FirstOrDefault((AdminRequestContext req) => req.User.Id == user.Id)
        );
    }

    /// <summary>
    /// Removes the accepted request before the join is announced, and does so without a permission
    /// check.
    /// </summary>
    private void Admin_OnJoinRequestAccepted(UserInfo user)
    {
        _chatContext.OrdenAdminRequests.Remove(
            _chatContext.OrdenAdminRequests.Items.FirstOrDefault((AdminRequestContext req) => req.User.Id == user.Id)
        );

        // OnMemberEntered skips users whose GuildId already equals this guild's id. Zeroing it
        // makes the accepted user get a "joined" note and a rank entry. The rank is forced to
        // Lowest as the starting point for later promotion checks.
        user.GuildId = 0;
        user.GuildPromotionLevel = GuildPromotion.Level.Lowest;
        OnMemberEntered(user);
    }

    /// <summary>
    /// Empties the pending request list; OnGuildLeft calls it when the admin leaves.
    /// </summary>
    public void ClearInvitesRequests()
    {
        _chatContext.OrdenAdminRequests.Clear();
    }

    /// <summary>
    /// Callback response for jump in another orden
    /// </summary>
    /// <param name="guild"></param>
    private void OnEnteredGuild(GuildInfo guild)
    {
        _chatContext.ClearOrdenChat();

        // Stored so that InitOrdenNotes at the next login looks up this guild for its join and
        // leave counts.
        this._networkManager.Client.User.DbEntity.LastLoginGuildId = guild.Id;

        // Add notification for the player that has created the clan
        if (guild.AdminId == this._networkManager.Client.User.DbEntity.Id)
        {
            _chatContext.OrdenNotes.Add(new OrdenNoteContext(guild, "| " + Language.Get("ORDEN_YOU_CREATED", "localization"), true, _chatContext));
        }

        // Input and scroll area follow the service's current membership state rather than the
        // event argument.
        _chatContext.InputVisible = this._networkManager.Client.MasterService.GuildService.InGuild;
        _chatContext.SwitchScrollArea();
    }

    /// <summary>
    /// Callback response for leaving a guild
    /// </summary>
    /// <param name="guild"></param>
    private void OnGuildLeft(GuildInfo guild)
    {
        // Any leave resets the stored rank. A later guild entry then starts from Lowest.
        SaveOwnPromotion((int)GuildPromotion.Level.Lowest);

        // Members who leave or are kicked stop here; the rest of the method runs only when the
        // player was the guild's admin.
        if (guild.AdminId != this._networkManager.Client.User.DbEntity.Id)
        {
            return;
        }

        ClearInvitesRequests();

        // Resets the last guild id so the next login does not look up the disbanded guild.
        this._networkManager.Client.User.DbEntity.LastLoginGuildId = 0;

        _chatContext.OrdenNotes.Add(new OrdenNoteContext(Language.Get("ORDEN_DISBANNED_CLAN", "localization"), _chatContext));

        _chatContext.InputVisible = this._networkManager.Client.MasterService.GuildService.InGuild;
        _chatContext.SwitchScrollArea();  
    }

    /// <summary>
    /// Announces a new member and records their starting rank. Rank is clamped and non-positive
    /// values become Lowest, matching InitPromotions.
    /// </summary>
    private void OnMemberEntered(UserInfo user)
    {
        // Users already carrying this guild's id count as existing members and are skipped.
        if (user.GuildId == this._networkManager.Client.MasterService.GuildService.Guild.Id)
        {
            return;
        }

        string name = this._networkManager.Client.MasterService.GuildService.Guild.Name;

        _chatContext.OrdenNotes.Add(new OrdenNoteContext(user, $"{Language.Get("ORDEN_JOINED", "localization").Trim()} {DialogPopup.WHITE}{name}{DialogPopup.ENDCLR}", true, _chatContext));

        var level = Mathf.Clamp((int)user.GuildPromotionLevel, (int)GuildPromotion.Level.None, (int)GuildPromotion.Level.Lowest);
        if (!_promotions.ContainsKey(user.Id))
        {
            _promotions.Add(user.Id, 0);
        }
        
        _promotions[user.Id] = level <= 0 ? (int)GuildPromotion.Level.Lowest : level;
    }

    /// <summary>
    /// Events for the same member within four seconds of a previous leave are dropped; the first
    /// one adds a kick or leave note and removes the member's rank entry.
    /// </summary>
    private void OnMemberLeft(object sender, GuildService.MemberLeavedArgs res)
    {
        UserInfo user = res.User;
        if (_justLeft.Contains(user.Id))
            return;

        _justLeft.Add(user.Id);
        // Clearing disposes the previous timer, so the window restarts from the latest new leave.
        // Two leaves two seconds apart keep both ids until four seconds after the second.
        _leftDisposable.Clear();
        Observable.Timer(TimeSpan.FromSeconds(4)).Subscribe(_ =>
        {
            _justLeft.Clear();
            _leftDisposable.Clear();
        }).AddTo(_leftDisposable);
        if (res.WasKicked)
        {
            _chatContext.OrdenNotes.Add(new OrdenNoteContext(user, Language.Get("ORDEN_IS_KICK_OUT", "localization"), true, _chatContext));
        }
        else
        {
            _chatContext.OrdenNotes.Add(new OrdenNoteContext(user, Language.Get("ORDEN_LEFT_CLAN", "localization"), true, _chatContext));
        }

        _promotions.Remove(user.Id);
    }
    
    /// <summary>
    /// Runs when guild data is reinitialized and after the stored own rank has loaded. Members with
    /// no entry in _promotions are ignored, so joins are announced by OnMemberEntered and not here.
    /// </summary>
    private void OnMemberPromoted(GuildInfo guild)
    {
        var userId = this._networkManager.Client.User.DbEntity.Id;
        if (guild.Members != null)
        {
            foreach (var member in guild.Members)
            {
                if (_promotions.TryGetValue(member.Id, out int value))
                {
                    var level = member.Id != guild.AdminId ? Mathf.Clamp((int)member.GuildPromotionLevel, (int)GuildPromotion.Level.None, (int)GuildPromotion.Level.Lowest) : (int)GuildPromotion.Level.Admin;
                    // For example, a stored value of 3 and a current level of 2 give diff = -1,
                    // which selects the promoted text.
                    var diff = level - value;

                    if (diff != 0)
                    {
                        // Higher level values mean lower ranks, because Lowest is the upper clamp
                        // bound and the admin is pinned to Admin. A positive diff is therefore
                        // reported as a demotion and a negative one as a promotion. The new rank
                        // is stored right after, so each change is announced only once.
                        _chatContext.OrdenNotes.Add(new OrdenNoteContext(member, string.Format(diff >= 0 ? Language.Get("ORDEN_DEMOTED_TO", "localization") : Language.Get("ORDEN_PROMOTED_TO", "localization"), $"{DialogPopup.WHITE}{((UserCellData.MemberStatus)level).ToString().Replace('_', ' ').Trim()}{DialogPopup.ENDCLR}"), true, _chatContext));
                        _promotions[member.Id] = level;

                        if (member.Id == userId)
                        {
                            // Only the player's own change is written to storage, making it the
                            // baseline for the next session.
                            SaveOwnPromotion(level);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes every handler that Subscribe added; Clear disposes the Rx subscriptions while
    /// keeping _disposables usable.
    /// </summary>
    public void Destroy()
    {
        _disposables.Clear();
        _networkManager.Client.MasterService.GuildService.Admin.OnInviteIssued -= Admin_OnInviteSent;
        _networkManager.Client.MasterService.GuildService.Admin.OnInviteRejected -= Admin_OnInviteRejected;
        _networkManager.Client.MasterService.GuildService.Admin.OnInviteCancelled -= Admin_OnInviteCancelled;
        _networkManager.Client.MasterService.GuildService.Admin.OnJoinRequested -= Admin_OnJoinRequested;
        _networkManager.Client.MasterService.GuildService.Admin.OnJoinRequestCancelled -= Admin_OnRequestCancelled;
        _networkManager.Client.MasterService.GuildService.Admin.OnJoinRequestAccepted -= Admin_OnJoinRequestAccepted;

        // Client Events
        this._networkManager.Client.MasterService.GuildService.OnLeavedGuild -= OnGuildLeft;
        this._networkManager.Client.MasterService.GuildService.OnMemberEntered -= OnMemberEntered;
        this._networkManager.Client.MasterService.GuildService.OnMemberLeaved -= OnMemberLeft;

        // Disposing cancels a pending _justLeft clear timer.
        _leftDisposable.Dispose();
        this._networkManager.Client.MasterService.GuildService.OnEnteredGuild -= InitPromotions;
    }
    #endregion
}
