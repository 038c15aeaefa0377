using QuaneRel.UI.Menu.Tables;

namespace QuaneRel.Leaderboards.Loaders
{
    /// <summary>
    /// Fills a leaderboard: the player's own row (MyData) and the top rows, through the cycle
    /// collection, marking the player's row on the grid.
    /// </summary>
    [System.Obsolete("Postponed", true)]
    public interface ILoader
    {
        bool InCountry { set; }

        ILoader Configure(TableSellInfoContext myData, LeaderboardCycleCollectionHandler cycleCollectionHandler,
            LeaderboardsGridController leaderboardGrid, int maxTableItems);

        void LoadMyData(TableSellInfoContext.ResponseDelegate openDelegate, TableSellInfoContext.ResponseDelegate inviteDelegate = null);

        void LoadAll(TableSellInfoContext.ResponseDelegate openDelegate, TableSellInfoContext.ResponseDelegate inviteDelegate = null);
    }
}
