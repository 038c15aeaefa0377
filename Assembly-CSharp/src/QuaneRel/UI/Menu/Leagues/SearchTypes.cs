namespace QuaneRel.UI.Menu.Leagues
{
    /// <summary>
    /// Boards of the league window: the player's league or the clan's.
    /// </summary>
    public enum SearchTypes
    {
        Player,
        Orden
    }
}
