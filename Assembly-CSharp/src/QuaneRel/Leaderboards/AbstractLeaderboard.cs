/*
 * Each reload picks a loader for users or guilds from the screen's search type and clears the
 * shared rows. It then configures the loader with the player's row, the rows and the grid. Next it
 * asks for the player's row, then the list, and stamps the load time. Derived classes give the
 * grid and may override the reload or load steps. The open and invite delegates passed to the
 * loader turn a row's object into a profile query or a guild invite.
 */
using System;
using System.Collections.Generic;
using EZData;
using Ninject;
using QuaneRel.Leaderboards.Loaders;
using QuaneRel.MasterServer.Tournament;
using QuaneRel.UI.Menu.Tables;
using QuaneRel.Utils;
using UnityClient;
using GuildPublishedInfo = QuaneRel.Db.Model.Entities.Guild.PublishedInfo;
using UserPublishedInfo = QuaneRel.Db.Model.Entities.User.PublishedInfo;

namespace QuaneRel.Leaderboards
{
    /// <summary>
    /// Base of the leaderboard screens: a loader fills the player's row (MyData) and the top rows
    /// (DataSource) on the screen's grid. The board reloads when it is shown and when the search
    /// type of the leaderboards screen changes; rows open the user or clan profile, and clan admins
    /// may invite clanless players.
    /// </summary>
    [Obsolete("Postponed", true)]
    public abstract class AbstractLeaderboard : EZData.Context
    {
        /// <summary>
        /// Handed to the loader as the row limit of each load.
        /// </summary>
        protected const int MaxTableItems = 100;

        private readonly INetworkManager _networkManager;
        private readonly LeaderboardCycleCollectionHandler _cycleCollectionHandler;

        /// <summary>
        /// Chains to the other constructor first, so the Visible handler is attached before the
        /// search-type handler. Only boards built with this constructor react to search-type
        /// changes.
        /// </summary>
        protected AbstractLeaderboard(INetworkManager networkManager, LeaderboardCycleCollectionHandler cycleCollectionHandler,
            LeaderboardsContext leaderboardsContext, LastLoadTimeHandler lastLoadTimeHandler)
            : this(networkManager, cycleCollectionHandler, lastLoadTimeHandler)
        {
            LeaderboardsContext = leaderboardsContext;
            LeaderboardsContext.SearchTypeChanged += () =>
            {
                // A hidden board is not reloaded here; it reloads when next shown, through the
                // Visible handler.
                if (Visible)
                {
                    ReloadLeaderboard();
                }
            };
        }

        protected AbstractLeaderboard(INetworkManager networkManager, LeaderboardCycleCollectionHandler cycleCollectionHandler,
            LastLoadTimeHandler lastLoadTimeHandler)
        {
            _networkManager = networkManager;
            _cycleCollectionHandler = cycleCollectionHandler;
            LastLoadTimeHandler = lastLoadTimeHandler;
            // Created before any load, so the loader always has a player row to fill.
            MyData = new TableSellInfoContext(cycleCollectionHandler.InfoPopup);
            VisibleProperty.OnChange += () =>
            {
                // Loads only when the board becomes visible; setting Visible to false does
                // nothing.
                if (Visible)
                {
                    ReloadLeaderboard();
                }
            };
        }

        [Inject]
        public WindowEventManager WindowEventManager { get; set; }

        public abstract LeaderboardsGridController LeaderboardGrid { get; }

        public LeaderboardCycleCollectionHandler CycleCollection
        {
            get { return _cycleCollectionHandler; }
        }

        public TableSellInfoContext MyData { get; private set; }

        protected List<LeaderboardCellInfoData> DataSource
        {
            get { return _cycleCollectionHandler.DataSource; }
        }

        protected ILoader Loader { get; set; }

        protected LastLoadTimeHandler LastLoadTimeHandler { get; private set; }

        protected LeaderboardsContext LeaderboardsContext { get; private set; }

        protected LeaderboardsContext.SearchTypes LastLoadedType { get; set; }

        /// <summary>
        /// Empties the board and hands the loader the board's row, rows and grid.
        /// </summary>
        protected void InitLoader()
        {
            // Clearing before Configure keeps rows of the previous search type from mixing with
            // the new ones.
            _cycleCollectionHandler.Clear();
            LeaderboardGrid.UserItemIndex = -1;
            Loader.Configure(MyData, _cycleCollectionHandler, LeaderboardGrid, MaxTableItems);
        }

        /// <summary>
        /// Loads the players' or the clans' top, as the leaderboards screen's search type says.
        /// </summary>
        protected virtual void ReloadLeaderboard()
        {
            bool individual = LeaderboardsContext.CurSearchType == LeaderboardsContext.SearchTypes.Individual;
            // A new loader on every reload: users come from the IoC container, while guilds are
            // built directly with the network manager.
            Loader = individual ? (ILoader)IoC.Ioc.Resolve<UsersLoader>() : new GuildsLoader(_networkManager);
            InitLoader();
            if (individual)
            {
                // Only player rows get an invite delegate; clan rows get null.
                LoadLeaderboard(UserOpenDelegate, UserInviteDelegate);
            }
            else
            {
                LoadLeaderboard(GuildOpenDelegate, null);
            }
            LastLoadedType = LeaderboardsContext.CurSearchType;
        }

        protected virtual void LoadLeaderboard(TableSellInfoContext.ResponseDelegate openDelegate, TableSellInfoContext.ResponseDelegate inviteDelegate = null)
        {
            // The player's row is requested before the full list, and the load time is stamped
            // after both requests are issued.
            Loader.LoadMyData(openDelegate, inviteDelegate);
            Loader.LoadAll(openDelegate, inviteDelegate);
            LastLoadTimeHandler.SetLastLoadTimeToNow();
        }

        protected void UserOpenDelegate(object obj)
        {
            WindowEventManager.OpenActualUserProfileQuery.OnNext(ToUser(obj));
        }

        protected void GuildOpenDelegate(object obj)
        {
            WindowEventManager.OpenActualOrdenProfileQuery.OnNext((GuildPublishedInfo)obj);
        }

        protected void UserInviteDelegate(object obj)
        {
            // The invite goes out through the guild admin service with the user's id.
            _networkManager.Client.MasterService.GuildService.Admin.InviteOrAcceptJoin(ToUser(obj).Id);
        }

        private static UserPublishedInfo ToUser(object obj)
        {
            // Accepts either a UserTopEntry, using its Entity, or a bare user info. Any other
            // object makes the cast throw InvalidCastException.
            var entry = obj as UserTopEntry;
            return entry != null ? entry.Entity : (UserPublishedInfo)obj;
        }

        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
        public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }
        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }
    }
}
