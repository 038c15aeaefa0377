namespace QuaneRel.Client
{
    /// <summary>
    /// The team numbers of a match: TeamBase.Team indexes by them.
    /// </summary>
    public enum DuelTeam : byte
    {
        None,
        Team1,
        Team2,
    }
}
