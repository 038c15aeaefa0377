namespace QuaneRel.Leaderboards
{
    /// <summary>
    /// Tabs of the tournament board. The values are shown as the selected tab index and 0 stands
    /// for "no tab expanded", so they start at 1.
    /// </summary>
    public enum TournamentType
    {
        Global = 1,
        Class = 2,
        Clan = 3
    }
}
