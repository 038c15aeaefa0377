/*
 * Drives the My League panel: it keeps the tournament top current, shows the league users table
 * through LeagueUsersLoader, turns the player's and guild's league position into a 0..1 progress
 * value, and counts pending league promotions for a notification badge. Reloads go through
 * ReloadLeaderboard, which either asks TournamentTopLoader for a new top, whose OnLoaded event
 * then rebuilds the table if the panel is visible, or rebuilds at once from the cached top.
 * Position updates from the tournament service update the load gate and enter the same path.
 * Values the UI shows are kept in EZData Property objects.
 */
using System;
using System.Linq;
using EZData;
using QuaneRel.Client.Tournaments;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Leaderboards.Loaders;
using QuaneRel.MasterServer.Tournament;
using QuaneRel.Operations.Master;
using QuaneRel.Shared;
using QuaneRel.UI.Menu.Leagues;
using QuaneRel.UI.Menu.Tables;
using QuaneRel.Utils;
using Ninject;
using SimpleLogger;
using UnityClient;
using UnityClient.Common;
using UnityEngine;
using Logger = SimpleLogger.Logger;
using Object = UnityEngine.Object;

namespace QuaneRel.Leaderboards
{
    [Obsolete("Postponed", true)]
    public class MyLeagueLeaderbordContext : AbstractLeaderboard, IInitializable, IDisposable, INotifiable
    {
        /// <summary>
        /// Cached on the first read of LeaderboardGrid.
        /// </summary>
        private LeaderboardsGridController _leaderboardGrid;
        private readonly INetworkManager _networkManager;
        private readonly LeaderboardCycleCollectionHandler _cycleCollectionHandler;
        private readonly LeagueUsersLoader _leagueUsersLoader;
        private readonly LeagueGuildsLoader _leagueGuildsLoader;
        private readonly TournamentTopLoader _tournamentTopLoader;
        [Inject]
        public MyLeaguePopup MyLeaguePopup { get; set; }
        [Inject]
        public DialogPopup DialogPopup { get; set; }
        [Inject]
        public LeagueProgress LeagueProgress { get; set; }
        [Inject]
        public LeagueTimerContext Timer { get; set; }

        public MyLeagueLeaderbordContext(INetworkManager networkManager,
            LeaderboardCycleCollectionHandler cycleCollectionHandler,
            LastLoadTimeHandler lastLoadTimeHandler,
            TournamentTopLoader tournamentTopLoader,
            LeagueUsersLoader leagueUsersLoader,
            LeagueGuildsLoader leagueGuildsLoader)
            : base(networkManager, cycleCollectionHandler, lastLoadTimeHandler)
        {
            _leagueUsersLoader = leagueUsersLoader;
            _leagueGuildsLoader = leagueGuildsLoader;
            _tournamentTopLoader = tournamentTopLoader;
            // Subscribed in the constructor and removed in Dispose, so a top loaded at any time
            // after construction can rebuild a visible table.
            _tournamentTopLoader.OnLoaded += topLoader_OnLoaded;
            _networkManager = networkManager;
            _cycleCollectionHandler = cycleCollectionHandler;
        }

        private readonly Collection<TableSellInfoContext> _privateResult = new Collection<TableSellInfoContext>();

        public override LeaderboardsGridController LeaderboardGrid
        {
            get
            {
                // The grid is looked up by GameObject name, so an object named "Panel - My League"
                // must exist in the scene on first access; a null component result is not cached
                // and is searched for again on the next read.
                if (_leaderboardGrid == null)
                {
                    _leaderboardGrid =
                        GameObject.Find("Panel - My League").GetComponentInChildren<LeaderboardsGridController>();
                }
                return _leaderboardGrid;
            }
        }

        /// <summary>
        /// Subscribes to position updates, sets the qualifier and registers with NotifyHandler, so
        /// NotifyHandler must already be injected when this runs.
        /// </summary>
        public void Initialize()
        {
            _networkManager.Client.MasterService.TournamentService.OnUserPositionUpdated += OnPositionUpdated;
            Qualifier = "MyLeague";
            NotifyHandler.Add(this);
        }

        protected override void ReloadLeaderboard()
        {
            Logger.Log("LastLoadTimeHandler.CanLoad = " + LastLoadTimeHandler.CanLoad);
            // A fresh top is requested when the load-time gate allows it or nothing has been
            // loaded yet, and the table is then rebuilt by topLoader_OnLoaded; otherwise the
            // cached top is reused straight away.
            if (LastLoadTimeHandler.CanLoad || _tournamentTopLoader.TournamentTop == null)
            {
                _tournamentTopLoader.Load();
            }
            else
            {
                InternalReloadLeaderboard();
            }
        }

        private void InternalReloadLeaderboard()
        {
            // The users loader is assigned on every rebuild, so this path always shows the
            // individual league whatever loader was set before.
            Loader = (ILoader)_leagueUsersLoader;
            InitLoader();
            LoadLeaderboard(UserOpenDelegate, UserInviteDelegate);
        }

        private void topLoader_OnLoaded(GetTournamentTopResponse tournamentTop)
        {
            // A top that arrives while the panel is hidden stays in the loader without being
            // shown; a later reload can reuse it from the cache.
            if (Visible)
            {
                InternalReloadLeaderboard();
            }
        }

        private void OnPositionUpdated(TournamentService service, TournamentUserPosition res)
        {
            // AllowLoad runs before the visibility check, so the gate is updated even while the
            // panel is hidden and the next ReloadLeaderboard sees it.
            LastLoadTimeHandler.AllowLoad();

            if (Visible)
            {
                ReloadLeaderboard();
            }
        }

        protected override void LoadLeaderboard(TableSellInfoContext.ResponseDelegate openDelegate,
            TableSellInfoContext.ResponseDelegate inviteDelegate)
        {
            // The base load runs first; the progress below is computed from DataSource.Count as it
            // stands after that call.
            base.LoadLeaderboard(openDelegate, inviteDelegate);
            // The reward texts are fixed strings, not read from server data.
            RewardPerBattle = "500";
            RewardLevelBig = "1";
            RewardLevelSmall = "1";
            SmallRewardInfo = "Get 1-10 place to go next league";
            Description = "Rank high in this league to get promoted.";

            // Progress is (Count + 1 - position) / Count clamped to 0..1: with 20 rows, position 1
            // gives 1, position 20 gives 0.05 and position 25 gives 0; an empty DataSource gives
            // 0.5.
            float progress = DataSource.Count != 0 ? Mathf.Clamp01((float)(DataSource.Count + 1 - (int)_networkManager.Client.MasterService.TournamentService.UserPosition.LeaguePosition) / DataSource.Count) : 0.5f;

            // When the user's League is at or above StaticData.Leagues and rows exist, progress is
            // moved into the upper half: 0.05 becomes 0.525 and 1 stays 1.
            if (_networkManager.Client.User.DbEntity.League >= _networkManager.Client.StaticData.Leagues && DataSource.Count > 0)
            {
                progress = 0.5f + 0.5f * progress;
            }

            Position01 = progress;
            LeagueProgress.UpdateLeagueInfo((User.PublishedInfo)_networkManager.Client.User.DbEntity);

            // Update my guild data
            if (_networkManager.Client.MasterService.GuildService.InGuild)
            {
                // Same formula with the guild's league position; because Position01 and
                // LeagueProgress are set again here, a guild member's bar and league info end up
                // showing the guild values rather than the personal ones.
                var position = DataSource.Count != 0 ? Mathf.Clamp01((float) (DataSource.Count + 1 - (int) _networkManager.Client.MasterService.TournamentService.UserPosition.GuildLeaguePosition)/DataSource.Count) : 0.5f;

                if (_networkManager.Client.MasterService.GuildService.Guild.League >= _networkManager.Client.StaticData.GuildLeagues && DataSource.Count > 0)
                {
                    position = 0.5f + 0.5f*position;
                }
                Position01 = position;
                LeagueProgress.UpdateLeagueInfo(_networkManager.Client.MasterService.GuildService.Guild);
            }
        }

        public void ShowPopup()
        {
            MyLeaguePopup.ShowPopup();
        }

        /// <summary>
        /// Shows a dialog for each collectable reward flagged as a league promotion; the reward is
        /// collected only when the dialog's callback runs, and that callback then recounts
        /// Notifications.
        /// </summary>
        private void CheckForPromotion()
        {
            var result = _networkManager.Client.MasterService.TournamentService.CollectableRewards;
            if (!result.Any())
                return;

            foreach (var newRewardse in result)
            {
                if (newRewardse.LeaguePromotion == 1)
                {
                    Logger.Log("Promotion Popup must shows");
                    DialogPopup.Init(() =>
                    {
                        // The collect result is only logged; CheckNotification runs right away
                        // without waiting for the reply, and the callback returns true.
                        _networkManager.Client.MasterService.TournamentService.Collect(newRewardse).OnReceived += result1 =>
                        {
                            Logger.Log(!result1.HasResult ? "HASN'T result after collect league promotion" : result1.Result.ToString());
                        };
                        CheckNotification();
                        return true;
                    });

                    var currentLeague = "#" + LeagueProgress.CurrentLeague.Type + " league " + LeagueProgress.CurrentLeague.Stage;
                    // Lower-casing first matters because ToTitleCase leaves all-upper-case words
                    // as they are; afterwards each word starts with one capital under the current
                    // culture.
                    currentLeague = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(currentLeague.ToLower());

                    // The DialogPopup colour constants wrap each segment of the message, with the
                    // league name in its own green segment between white ones.
                    DialogPopup.Show(
                        DialogPopup.WHITE + "Master, I've assessed your recent performance and entered you into " +
                        DialogPopup.ENDCLR + DialogPopup.GREEN + currentLeague + DialogPopup.ENDCLR + DialogPopup.WHITE +
                        " this week. Good Luck!" + DialogPopup.ENDCLR);
                }
            }
        }

        /// <summary>
        /// Each LoadLeaderboard call runs this class's override, so progress is recomputed for
        /// both; the second title assignment replaces the first, leaving "My Clan League" in
        /// TableTitle.
        /// </summary>
        public void ShowTable()
        {
            TableVisible = true;

            TableTitle = "My Individual League";
            LoadLeaderboard(UserOpenDelegate, UserInviteDelegate);

            TableTitle = "My Clan League";
            LoadLeaderboard(GuildOpenDelegate, null);
        }

        public void CloseTable()
        {
            TableVisible = false;
        }
        public enum SearchTypes
        {
            Individual,
            Orden,
        }

        public Collection<TableSellInfoContext> Result
        {
            get { return _privateResult; }
        }

        /// <summary>
        /// Each EZData Property below backs the plain accessor next to it; the Property object is
        /// what gets exposed for binding, and writes go through SetValue.
        /// </summary>
        private readonly Property<string> _privateDescriptionProperty = new Property<string>();

        public Property<string> DescriptionProperty
        {
            get { return _privateDescriptionProperty; }
        }

        public string Description
        {
            get { return DescriptionProperty.GetValue(); }
            set { DescriptionProperty.SetValue(value); }
        }

        private readonly Property<string> _privateRewardPerBattleProperty = new Property<string>();

        public Property<string> RewardPerBattleProperty
        {
            get { return _privateRewardPerBattleProperty; }
        }

        public string RewardPerBattle
        {
            get { return RewardPerBattleProperty.GetValue(); }
            set { RewardPerBattleProperty.SetValue(value); }
        }

        private readonly Property<string> _privateRewardLevelBigProperty = new Property<string>();

        public Property<string> RewardLevelBigProperty
        {
            get { return _privateRewardLevelBigProperty; }
        }

        public string RewardLevelBig
        {
            get { return RewardLevelBigProperty.GetValue(); }
            set { RewardLevelBigProperty.SetValue(value); }
        }

        private readonly Property<string> _privateRewardLevelSmallProperty = new Property<string>();

        public Property<string> RewardLevelSmallProperty
        {
            get { return _privateRewardLevelSmallProperty; }
        }

        public string RewardLevelSmall
        {
            get { return RewardLevelSmallProperty.GetValue(); }
            set { RewardLevelSmallProperty.SetValue(value); }
        }

        private readonly Property<string> _privateSmallRewardInfoProperty = new Property<string>();

        public Property<string> SmallRewardInfoProperty
        {
            get { return _privateSmallRewardInfoProperty; }
        }

        public string SmallRewardInfo
        {
            get { return SmallRewardInfoProperty.GetValue(); }
            set { SmallRewardInfoProperty.SetValue(value); }
        }

       

        private readonly Property<float> _privatePosition01Property = new Property<float>();

        public Property<float> Position01Property
        {
            get { return _privatePosition01Property; }
        }

        public float Position01
        {
            get { return Position01Property.GetValue(); }
            set { Position01Property.SetValue(value); }
        }

        private readonly Property<bool> _privateTableVisibleProperty = new Property<bool>();

        public Property<bool> TableVisibleProperty
        {
            get { return _privateTableVisibleProperty; }
        }

        public bool TableVisible
        {
            get { return TableVisibleProperty.GetValue(); }
            set { TableVisibleProperty.SetValue(value); }
        }

        private readonly Property<string> _privateTableTitleProperty = new Property<string>();

        public Property<string> TableTitleProperty
        {
            get { return _privateTableTitleProperty; }
        }

        public string TableTitle
        {
            get { return TableTitleProperty.GetValue(); }
            set { TableTitleProperty.SetValue(value); }
        }

        [Inject]
        public NotifyHandler NotifyHandler { get; set; }

        /// <summary>
        /// Resets the count, then adds one per collectable reward flagged as a league promotion:
        /// three rewards of which two are promotions give 2.
        /// </summary>
        public void CheckNotification()
        {
            Logger.Log("MyLeague recieved Notify");
            Notifications = 0;
            foreach (UserTournamentNewRewards newRewardse in _networkManager.Client.MasterService.TournamentService.CollectableRewards)
            {
                if (newRewardse.LeaguePromotion == 1)
                {
                    Notifications += 1;
                }
            }
        }

        /// <summary>
        /// Set to "MyLeague" in Initialize just before this context registers with NotifyHandler.
        /// </summary>
        public string Qualifier { get; set; }
        private readonly Property<int> _privateNotificationsProperty = new Property<int>();

        public Property<int> NotificationsProperty
        {
            get { return _privateNotificationsProperty; }
        }

        public int Notifications
        {
            get { return NotificationsProperty.GetValue(); }
            set { NotificationsProperty.SetValue(value); }
        }

        /// <summary>
        /// Removes the two event subscriptions made in the constructor and in Initialize.
        /// </summary>
        public void Dispose()
        {
            _networkManager.Client.MasterService.TournamentService.OnUserPositionUpdated -= OnPositionUpdated;
            _tournamentTopLoader.OnLoaded -= topLoader_OnLoaded;
        }
    }
}
