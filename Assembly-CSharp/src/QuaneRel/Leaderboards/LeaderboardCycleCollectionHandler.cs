using System;
using System.Collections.Generic;
using QuaneRel.UI.Menu.Tables;

namespace QuaneRel.Leaderboards
{
    /// <summary>
    /// The rows of a leaderboard on a recycling grid: loaders Add rows, UpdateItems then shows
    /// them on at most MAX_VIEWS cell views that wrap around while scrolling.
    /// </summary>
    [Obsolete("Postponed", true)]
    public class LeaderboardCycleCollectionHandler : CycleCollectionContext<TableSellInfoContext, LeaderboardCellInfoData>
    {
        private const int MAX_VIEWS = 12;

        private readonly List<LeaderboardCellInfoData> _added = new List<LeaderboardCellInfoData>();

        public LeaderboardCycleCollectionHandler(TableCellPopup infoPopup)
        {
            InfoPopup = infoPopup;
        }

        public TableCellPopup InfoPopup { get; private set; }

        public void Add(LeaderboardCellInfoData data)
        {
            _added.Add(data);
        }

        public void Clear()
        {
            _added.Clear();
            UpdateItems();
        }

        /// <summary>
        /// Shows the rows added since the last Clear.
        /// </summary>
        public void UpdateItems()
        {
            UpdateDataSource(_added);

            int viewCount = Math.Min(MAX_VIEWS, DataSource.Count);
            while (Items.Count > viewCount)
            {
                Items.Remove(Items.Count - 1);
            }
            while (Items.Count < viewCount)
            {
                var view = new TableSellInfoContext(this, InfoPopup);
                view.StartSwaped += _ => ViewOnStartSwaped();
                view.EndSwaped += _ => ViewOnEndSwaped();
                Items.Add(view);
            }

            for (int i = 0; i < viewCount; i++)
            {
                Items.GetItem(i).SetData(DataSource[i]);
            }
        }
    }
}
