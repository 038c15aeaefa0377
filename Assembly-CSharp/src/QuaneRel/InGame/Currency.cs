namespace QuaneRel.InGame
{
    /// <summary>
    /// The two currencies of the game: Coin is the soft one, Gold the hard one (gems, crystals).
    /// </summary>
    public enum Currency
    {
        Coin,
        Gold
    }
}
