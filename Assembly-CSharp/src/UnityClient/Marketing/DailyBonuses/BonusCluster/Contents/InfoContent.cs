/*
 * Stores the display data for one daily bonus day, set through Configure by the owning Cluster,
 * and exposes it as read-only properties for the view.
 */
using QuaneRel.Client;
using QuaneRel.Db.Model.Entities.Static;

namespace UnityClient.Marketing.DailyBonuses.BonusCluster.Contents
{
    public class InfoContent : IVisible
    {
        private readonly QuaneRelClient _client;

        private DailyBonus _dailyBonus;
        private string _dayTitle;
        private bool _passed;
        private int _memberIndex;


        public InfoContent(INetworkManager networkManager)
        {
            _client = networkManager.Client;
        }

        /// <summary>
        /// Until this runs, the title and bonus are null and Passed is false.
        /// </summary>
        internal void Configure(string dayTitle, DailyBonus dailyBonus, bool passed)
        {
            _dayTitle = dayTitle;
            _passed = passed;
            _dailyBonus = dailyBonus;
        }

		public string Title { get { return _dayTitle; } }

		public DailyBonus Bonus { get { return _dailyBonus; } }

        /// <summary>
        /// The comparison is ordinal and case-sensitive, so only a title of exactly "Today" shows
        /// the button, while "today" gives false.
        /// </summary>
        public bool ShowCollectBtn { get { return _dayTitle == "Today"; } }

        public bool Passed { get { return _passed; } }

        public bool Visible { get; set; }
    }
}
