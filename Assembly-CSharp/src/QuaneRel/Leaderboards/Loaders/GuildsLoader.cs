/*
 * Fills a leaderboard table with guilds. Configure stores the row holder, cycle collection, grid
 * and size limit. LoadMyData fills the local guild's own row. LoadAll requests the guild top from
 * the guild service and, when the reply arrives, adds one numbered row per guild while recording
 * the local guild's rank in MyData and its zero-based grid index.
 */
using QuaneRel.UI.Menu.Tables;
using QuaneRel.Utils;
using SimpleLogger;
using UnityClient;

namespace QuaneRel.Leaderboards.Loaders
{
    /// <summary>
    /// Passing true makes any reference to this type from code that is not itself obsolete a
    /// compile error.
    /// </summary>
    [System.Obsolete("Postponed", true)]
    public class GuildsLoader : ILoader
    {
        private readonly INetworkManager _networkManager;

        public GuildsLoader(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        public bool InCountry { private get; set; }

        protected TableSellInfoContext MyData { get; set; }
        protected LeaderboardCycleCollectionHandler CycleCollectionHandler { get; set; }
        protected LeaderboardsGridController LeaderboardGrid { get; set; }
        protected int MaxTableItems { get; set; }

        /// <summary>
        /// Must run before either load method, since both read MyData, CycleCollectionHandler and
        /// LeaderboardGrid; returning this lets the call be chained.
        /// </summary>
        public ILoader Configure(TableSellInfoContext myData, LeaderboardCycleCollectionHandler cycleCollectionHandler,
            LeaderboardsGridController leaderboardGrid, int maxTableItems)
        {
            MyData = myData;
            CycleCollectionHandler = cycleCollectionHandler;
            LeaderboardGrid = leaderboardGrid;
            MaxTableItems = maxTableItems;

            return this;
        }

        public void LoadMyData(TableSellInfoContext.ResponseDelegate openDelegate,
            TableSellInfoContext.ResponseDelegate inviteDelegate = null)
        {
            if (_networkManager.Client.MasterService.GuildService.InGuild)
            {
                var myguild = _networkManager.Client.MasterService.GuildService.Guild;
                // The player's own guild row is built with rank 0, apart from the numbered list
                // rows.
                var guildPublic = new LeaderboardCellInfoData(myguild, 0)
                {
                    OpenDetailDelegate = openDelegate
                };

                MyData.SetData(guildPublic);
            }
            else
            {
                // Outside a guild only the name is cleared; other MyData fields keep whatever they
                // held before.
                MyData.Name = string.Empty;
            }
        }

        public virtual void LoadAll(TableSellInfoContext.ResponseDelegate openDelegate,
            TableSellInfoContext.ResponseDelegate inviteDelegate = null)
        {
            LoadingManager.singleton.SetLoading(true);
            _networkManager.Client.MasterService.GuildService.GetGuildsTop().OnReceived += result =>
            {
                if (result.HasResult)
                {
                    var number = 0;
                    foreach (var guild in result.Result)
                    {
                        number += 1;
                        var guildInfo = new LeaderboardCellInfoData(guild, number)
                        {
                            OpenDetailDelegate = openDelegate
                        };

                        if (guildInfo.IsLocalItem)
                        {
                            MyData.Number = number.ToString();
                            // UserItemIndex is zero-based, so rank 1 maps to index 0.
                            LeaderboardGrid.UserItemIndex = number - 1;
                        }
                        CycleCollectionHandler.Add(guildInfo);
                    }

                    // Relies on UserItemIndex still being -1 when the local guild was not in the
                    // reply. With 50 guilds returned, Number becomes "50+" and index 50 points one
                    // past the last row; with none returned, Number is "0+" and the index stays
                    // -1.
                    if (_networkManager.Client.MasterService.GuildService.InGuild &&
                        LeaderboardGrid.UserItemIndex == -1)
                    {
                        MyData.Number = number + "+";
                        if (number > 0)
                        {
                            LeaderboardGrid.UserItemIndex = number;
                        }
                    }
                }
                else
                {
                    Logger.Log(Logger.Level.Error, "No result from server for top guilds (E4201)");
                }
                
                // Runs for both a result and an error, so the loading indicator is cleared once
                // any reply arrives.
                CycleCollectionHandler.UpdateItems();
                LoadingManager.singleton.SetLoading(false);
            };
        }
    }
}
