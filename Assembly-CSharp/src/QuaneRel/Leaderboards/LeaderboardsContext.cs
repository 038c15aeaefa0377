using System;
using EZData;

namespace QuaneRel.Leaderboards
{
    /// <summary>
    /// The leaderboards screen: which board is searched (players or clans) and whether the
    /// tournament table is shown. Boards reload when the search type changes.
    /// </summary>
    public class LeaderboardsContext : EZData.Context
    {
        public enum SearchTypes
        {
            Individual,
            Orden
        }

        public event Action SearchTypeChanged;

        public SearchTypes CurSearchType { get; private set; }

        public void SetSearchType(SearchTypes searchType)
        {
            if (CurSearchType == searchType)
            {
                return;
            }

            CurSearchType = searchType;
            if (SearchTypeChanged != null)
            {
                SearchTypeChanged();
            }
        }

        private readonly Property<bool> _privateTournamentTableVisibleProperty = new Property<bool>();
        public Property<bool> TournamentTableVisibleProperty { get { return _privateTournamentTableVisibleProperty; } }
        public bool TournamentTableVisible
        {
            get { return TournamentTableVisibleProperty.GetValue(); }
            set { TournamentTableVisibleProperty.SetValue(value); }
        }
    }
}
