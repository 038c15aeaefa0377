namespace QuaneRel.Client.LobbyMatchmaking
{
    /// <summary>
    /// Party sizes a lobby is created with; the value is the number of slots.
    /// </summary>
    public enum BattlePointMode
    {
        Battle = 3
    }
}
