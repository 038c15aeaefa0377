/*
 * Holds the data-bound model behind one clan row and the data it is built from. ClanCellData is
 * made from either a GuildShortInfo or a Guild.PublishedInfo; it works out the member text,
 * whether the clan is full and its join status, using the server's GuildMaxUsers. SetData copies
 * that data into observable properties that the row binder listens to. When the join and leave
 * counters show no members, SetData first asks the server for guild info and only then resolves
 * the button. UpdateControlButton sets the button label and enabled state from the player's live
 * guild and pending join request. ControlButton leaves, cancels or joins through
 * OrdenMemberManager, then calls Update, which fetches the guild again, rebuilds the data and
 * raises OnUpdated.
 */
using EZData;
using ExitGames.Client.Photon;
using QuaneRel.Context.Menu.Orden.BadgeCustomizer.Badges;
using QuaneRel.Db.Model.Entities;
using static QuaneRel.UI.Menu.Leagues.LeagueProgress;
using QuaneRel.Utils;
using SimpleLogger;
using System;
using UnityClient;
using UnityEngine;

namespace QuaneRel.UI.Menu.Tables
{
	public class ClanCellContext : LineListItemContext
    { 
        private readonly TableCellPopup _infoPopup; 
        private readonly INetworkManager _networkManager;
        private readonly OrdenMemberManager _memberManager;

        private ClanCellData _data;
        /// <summary>
        /// Set by UpdateControlButton; ControlButton compares it to choose between cancel and join,
        /// so it holds the state the button label was built from.
        /// </summary>
        private int _requestIdCached;
        private Action _onUpdated= null;
        private Guild.JoinStatus _joinCondition;

        /// <summary>
        /// Without a member manager, ControlButton does nothing, which suits read-only lists.
        /// </summary>
        public ClanCellContext(TableCellPopup infoPopup, OrdenMemberManager memberManager = null)
        {
            _networkManager = NetworkManager.Instance;
            _infoPopup = infoPopup;
            _memberManager = memberManager;
        }

       public ClanCellData Data { get { return _data; } }

        public void SetData(ClanCellData data)
        {
            _data = data;
            IsLocal = _data.IsLocalItem;
            HighLighted = _data.HighLighted;
            Number = _data.Number.ToString();
            // An empty or null name is shown as "?????".
            Name = !string.IsNullOrEmpty(_data.Name) ? _data.Name : "?????";
            Signature = data.Signature;
            Xp = _data.Xp;
            OrdenBadge = BadgeUtils.Instance.GetCustomBadgeContext(data.rawData, _networkManager);
            League = new LeagueInfo(_data.rawData, _networkManager, 0);
            JoinCondition = _data.JoinCondition;
            MembersCount = _data.MembersCount;
            IsFull = _data.IsFull;

            // Example: join 0 and leave 0 give 0, so live info is fetched. Until the reply the
            // button is inactive, and "..." appears only if no label was set before.
            if (_data.rawData.UserJoinCounter - _data.rawData.UserLeaveCounter <= 0)
            {
                ControlActive = false;
                if (string.IsNullOrEmpty(ControlText)) ControlText = "...";
                _networkManager.Client.MasterService.GuildService.RetrieveGuildInfo(_data.rawData.Id).OnReceived += (guild) =>
                {
                    if (guild.HasResult)
                    {
                        // Join 12, leave 5 and max 30 give "7/30" and IsFull false; the shown
                        // count is clamped at 0, but IsFull uses the unclamped difference.
                        MembersCount = string.Format("{0}/{1}", Mathf.Max(0, guild.Result.UserJoinCounter - guild.Result.UserLeaveCounter),
                                                        NetworkManager.Instance.Client.StaticData.GuildMaxUsers);
                        IsFull = (guild.Result.UserJoinCounter - guild.Result.UserLeaveCounter) >= NetworkManager.Instance.Client.StaticData.GuildMaxUsers;
                        JoinCondition = guild.Result.Status;
                    }
                    else SimpleLogger.Logger.Log<ClanCellContext>(SimpleLogger.Logger.Level.Error, "cannot retrieve guild info " + _data.rawData.Id + ", (E4201)", false);


                    // Runs after a failed fetch as well, so the button never stays on "...".
                    UpdateControlButton();
                };
            }
            else UpdateControlButton();
        }
        private void UpdateControlButton()
        {
            // Recomputed from the player's current guild, overriding the IsLocalItem flag from the
            // data; ids of 0 or below never count as local.
            IsLocal = _data.rawData.Id > 0 && _networkManager.Client.MasterService.GuildService.Guild.Id == _data.rawData.Id;
            ControlActive = true;
            _requestIdCached = _networkManager.Client.MasterService.GuildService.GuildJoinRequested.Id;

            // Checks in order: bad id, own clan (leave), pending request to this clan (cancel),
            // approval needed and not full (request), open and not full (join). Anything else,
            // such as an invite-only or full clan, shows as closed and inactive.
            if (_data.rawData.Id <= 0)
            {
                ControlActive = false;
                ControlText = Language.Get("CLAN_CONTROL_UNDEFINED", "localization");               
            }
            else if (IsLocal)
            {
                ControlText = Language.Get("CLAN_CONTROL_LEAVE", "localization"); 
            }
            else if (_requestIdCached == _data.rawData.Id)
            {
                ControlText = Language.Get("CLAN_CONTROL_CANCEL_REQUEST", "localization"); 
            }
            else if (JoinCondition == Guild.JoinStatus.WithApproval && !IsFull)
            {
                ControlText = Language.Get("CLAN_CONTROL_REQUEST", "localization");
            }
            else if (JoinCondition == Guild.JoinStatus.Anyone && !IsFull)
            {
                ControlText = Language.Get("BTN_JOIN", "localization");
            }
            else
            {
                ControlActive = false;
                ControlText = Language.Get("CLAN_CONTROL_CLOSED", "localization");
            }
        }

        public event Action OnUpdated
        {
            add { _onUpdated += value; }
            remove { _onUpdated -= value; }
        }

        /// <summary>
        /// Each call adds a handler to a new request. A valid reply rebuilds the data but keeps the
        /// old row number, and a failed reply only refreshes the button; OnUpdated is raised in
        /// both cases.
        /// </summary>
        public void Update()
        {
            _networkManager.Client.MasterService.GuildService.RetrieveGuildInfo(_data.rawData.Id).OnReceived +=
                (res) =>
                {
                    if (res.HasResult && res.Result.IsValid)
                    {
                        SetData(new ClanCellData(res.Result, _data.Number));
                    }
                    else UpdateControlButton();

                    if (_onUpdated != null) _onUpdated();
                }; 
        }

        public void ControlButton()
        {
            if (_memberManager == null) return;
            if (IsLocal)
            {
                // Checks the live guild again before leaving; if it no longer matches, the row is
                // only refreshed.
                if (_data.rawData.Id > 0 && _networkManager.Client.MasterService.GuildService.Guild.Id == _data.rawData.Id)
                {
                    _memberManager.Leave((res) =>
                    {
                        // A result of 1 removes this row from the list bound to its GameObject;
                        // any other result refreshes it.
                        if (res == 1)
                        {
                            NguiItemDataContext ndsx = BindedGameObject.GetComponent<NguiItemDataContext>();
                            if (ndsx != null) ndsx.ItemsSource.RemoveItem(this);
                        }
                        else Update();
                    });
                }
                else Update();
            }
            else if (_requestIdCached == _data.rawData.Id)
            {
                // Cancels only if the live pending request is still for this clan; otherwise the
                // stale label is refreshed.
                if (_data.rawData.Id > 0 && _requestIdCached == _networkManager.Client.MasterService.GuildService.GuildJoinRequested.Id)
                    _memberManager.CancelJoin((_) => Update());
                else Update(); 
            }
            else
            {
                // Joins only when no request for this clan is pending; the join goes by clan name,
                // not id.
                if (_data.rawData.Id > 0 && _networkManager.Client.MasterService.GuildService.GuildJoinRequested.Id != _data.rawData.Id)
                {
                    SimpleLogger.Logger.Log<ClanCellContext>("try to join guild " + _data.rawData.Id, false);
                    _memberManager.Join(_data.rawData.Name, (_) => Update());
                }
                else Update(); 
            }
        }

        public void ShowPopup()
        {
            // The cell must be set before showing so that the popup shows this clan.
            _infoPopup.SetCell(this);
            _infoPopup.ShowPopup();
        }


        private readonly Property<bool> _privateHighLightedProperty = new Property<bool>();

        public Property<bool> HighLightedProperty
        {
            get { return _privateHighLightedProperty; }
        }

        public bool HighLighted
        {
            get { return HighLightedProperty.GetValue(); }
            set { HighLightedProperty.SetValue(value, false); }
        }

        private readonly Property<bool> _privateIsLocalProperty = new Property<bool>();

        public Property<bool> IsLocalProperty
        {
            get { return _privateIsLocalProperty; }
        }

        public bool IsLocal
        {
            get { return IsLocalProperty.GetValue(); }
            set { IsLocalProperty.SetValue(value, false); }
        }

        private readonly Property<string> _privateNumberProperty = new Property<string>();

        public Property<string> NumberProperty
        {
            get { return _privateNumberProperty; }
        }

        public string Number
        {
            get { return NumberProperty.GetValue(); }
            set { NumberProperty.SetValue(value, false); }
        }

        private readonly Property<string> _privateNameProperty = new Property<string>();

        public Property<string> NameProperty
        {
            get { return _privateNameProperty; }
        }

        public string Name
        {
            get { return NameProperty.GetValue(); }
            set { NameProperty.SetValue(value, false); }
        }

        private readonly Property<string> _privateSignatureProperty = new Property<string>();

        public Property<string> SignatureProperty
        {
            get { return _privateSignatureProperty; }
        }

        public string Signature
        {
            get { return SignatureProperty.GetValue(); }
            set { SignatureProperty.SetValue(value, false); }
        }

        public readonly VariableContext<CustomBadgeContext> OrdenBadgeEzVariableContext = new VariableContext<CustomBadgeContext>(null);

        public CustomBadgeContext OrdenBadge
        {
            get { return OrdenBadgeEzVariableContext.Value; }
            set { OrdenBadgeEzVariableContext.Value = value; }
        }

        private readonly Property<string> _privateXpProperty = new Property<string>();

        public Property<string> XpProperty
        {
            get { return _privateXpProperty; }
        }

        /// <summary>
        /// Stored as grouped text and parsed back by removing spaces. Example: 950 formats as "
        /// 950" and trims to "950". Values of 0 or below store "0", because the pattern would give
        /// only spaces, and int.Parse on the trimmed empty string would throw.
        /// </summary>
        public int Xp
        {
            get { return int.Parse(XpProperty.GetValue().Replace(" ", string.Empty)); }
            set { XpProperty.SetValue(value <= 0 ? "0" : string.Format("{0:### ### ###}", value).Trim(), false); }
        }

        private readonly Property<string> _privateMembersCountProperty = new Property<string>();

        public Property<string> MembersCountProperty
        {
            get { return _privateMembersCountProperty; }
        }

        public string MembersCount
        {
            get { return MembersCountProperty.GetValue(); }
            set { MembersCountProperty.SetValue(value, false); }
        }

        /// <summary>
        /// Starts as full, so join actions stay closed until real data is set.
        /// </summary>
        private readonly Property<bool> _privateIsFullProperty = new Property<bool>(true);

        public Property<bool> IsFullProperty
        {
            get { return _privateIsFullProperty; }
        }

        public bool IsFull
        {
            get { return IsFullProperty.GetValue(); }
            set { IsFullProperty.SetValue(value, false); }
        }

        private readonly Property<string> _privateJoinConditionProperty = new Property<string>();

        public Property<string> JoinConditionProperty
        {
            get { return _privateJoinConditionProperty; }
        }

        /// <summary>
        /// Stores the status and its localized label; a status outside the three known ones is
        /// stored as -1 with the text "??? to join", which UpdateControlButton treats as closed.
        /// </summary>
        public Guild.JoinStatus JoinCondition
        {
            get { return _joinCondition; }
            set
            {
                _joinCondition = value;
                switch (value)
                {
                    case Guild.JoinStatus.Anyone:
                        JoinConditionProperty.SetValue(Language.Get("CLAN_ANYONE_CAN_JOIN", "localization"), false);
                        break;
                    case Guild.JoinStatus.WithInvite:
                        JoinConditionProperty.SetValue(Language.Get("CLAN_INVITE_NEEDED", "localization"), false);
                        break; 
                    case Guild.JoinStatus.WithApproval:
                        JoinConditionProperty.SetValue(Language.Get("CLAN_REQUEST_TO_JION", "localization"), false);
						break;
                    default:
                        JoinConditionProperty.SetValue("??? to join", false);
                        _joinCondition = (Guild.JoinStatus)(-1);
                        break;
                }
            }
        }

        private readonly Property<bool> _privateIsClanItemProperty = new Property<bool>(true);

        public Property<bool> IsClanItemProperty
        {
            get { return _privateIsClanItemProperty; }
        }

        public readonly VariableContext<LeagueInfo> LeagueEzVariableContext = new VariableContext<LeagueInfo>(null);

        public LeagueInfo League
        {
            get { return LeagueEzVariableContext.Value; }
            set { LeagueEzVariableContext.Value = value; }
        }

        private readonly Property<string> _privateControlTextProperty = new Property<string>();

        public Property<string> ControlTextProperty
        {
            get { return _privateControlTextProperty; }
        }

        public string ControlText
        {
            get { return ControlTextProperty.GetValue(); }
            set { ControlTextProperty.SetValue(value, false); }
        }

        private readonly Property<bool> _privateControlActiveProperty = new Property<bool>(true);

        public Property<bool> ControlActiveProperty
        {
            get { return _privateControlActiveProperty; }
        }

        /// <summary>
        /// Starts true; SetData and UpdateControlButton set it for every row they handle.
        /// </summary>
        public bool ControlActive
        {
            get { return ControlActiveProperty.GetValue(); }
            set { ControlActiveProperty.SetValue(value, false); }
        }
    }

    public class ClanCellData
    {
        public ClanCellData()
        {
        }

        /// <summary>
        /// Copies the short info into a new PublishedInfo so that the context always reads one raw
        /// type; XpSum comes from PersistentXpSum.
        /// </summary>
        public ClanCellData(GuildShortInfo guild, int number = 0)
        {
            rawData = new Guild.PublishedInfo
            {
                BadgeCustomData = guild.BadgeCustomData,
                Country = guild.Country,
                Flag = guild.Flag,
                GuildBadgePresetInfoId = guild.GuildBadgePresetInfoId,
                Id = guild.Id,
                Image = guild.Image,
                League = guild.League,
                Name = guild.Name,
                XpSum = guild.PersistentXpSum,
                Signature = guild.Signature,
                Status = guild.Status,
                UserJoinCounter = guild.UserJoinCounter,
                UserLeaveCounter = guild.UserLeaveCounter
            };
            // A row is local only for a positive id that equals the player's current guild id.
            IsLocalItem = guild.Id > 0 && guild.Id == NetworkManager.Instance.Client.MasterService.GuildService.Guild.Id;
            Number = number;
            Name = guild.Name;
            Signature = guild.Signature;
            Xp = guild.PersistentXpSum;
            // Same member text and fullness rule as in ClanCellContext.SetData, e.g. 3 joins and 5
            // leaves give "0/max", and IsFull stays false.
            MembersCount = string.Format("{0}/{1}", Mathf.Max(0, guild.UserJoinCounter - guild.UserLeaveCounter),
                                                        NetworkManager.Instance.Client.StaticData.GuildMaxUsers);
            IsFull = (guild.UserJoinCounter - guild.UserLeaveCounter) >= NetworkManager.Instance.Client.StaticData.GuildMaxUsers;
            // Any status other than the three known ones becomes -1.
            if (guild.Status == Guild.JoinStatus.Anyone) JoinCondition = Guild.JoinStatus.Anyone;
            else if (guild.Status == Guild.JoinStatus.WithInvite) JoinCondition = Guild.JoinStatus.WithInvite;
            else if (guild.Status == Guild.JoinStatus.WithApproval) JoinCondition = Guild.JoinStatus.WithApproval;
            else JoinCondition = (Guild.JoinStatus)(-1);
        }

        public ClanCellData(Guild.PublishedInfo guild, int number = 0)
        {
            rawData = guild;
            IsLocalItem = guild.Id > 0 && guild.Id == NetworkManager.Instance.Client.MasterService.GuildService.Guild.Id;
            Number = number;
            Name = guild.Name;
            Signature = guild.Signature;
            Xp = guild.XpSum;
            MembersCount = string.Format("{0}/{1}", Mathf.Max(0, guild.UserJoinCounter - guild.UserLeaveCounter), 
                                                        NetworkManager.Instance.Client.StaticData.GuildMaxUsers);
			IsFull = (guild.UserJoinCounter - guild.UserLeaveCounter) >= NetworkManager.Instance.Client.StaticData.GuildMaxUsers;
            if (guild.Status == Guild.JoinStatus.Anyone) JoinCondition = Guild.JoinStatus.Anyone;
            else if (guild.Status == Guild.JoinStatus.WithInvite) JoinCondition = Guild.JoinStatus.WithInvite;
            else if (guild.Status == Guild.JoinStatus.WithApproval) JoinCondition = Guild.JoinStatus.WithApproval;
            else JoinCondition = (Guild.JoinStatus)(-1);
        }

        public readonly Guild.PublishedInfo rawData;

        public int Number { get; set; }

        public string Name { get; set; }

        public string Signature { get; set; }

        public int Xp { get; set; }

        public string Flag { get; set; }

        public string MembersCount { get; set; }

        public bool IsFull { get; set; }

        public Guild.JoinStatus JoinCondition { get; set; }

        public bool IsLocalItem { get; set; }

        /// <summary>
        /// The constructors never set it, so it stays false unless the caller sets it.
        /// </summary>
        public bool HighLighted { get; set; }

    }
}
