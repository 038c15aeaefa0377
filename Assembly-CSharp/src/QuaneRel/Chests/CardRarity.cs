namespace QuaneRel.Chests
{
    /// <summary>
    /// Talent card rarities by their static-data id (the guaranteed slot keys of a chest tier).
    /// </summary>
    public enum CardRarity
    {
        Common = 1,
        Rare = 2,
        Epic = 3,
        Legendary = 4
    }
}
