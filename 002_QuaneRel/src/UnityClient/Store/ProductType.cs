namespace UnityClient.Store
{
    /// <summary>
    /// Product kinds; UNKNOWN sits mid-list, so do not use order as rank.
    /// </summary>
    public enum ProductType
    {
        COIN,
        CRYSTAL,
        VIP,
        NAME,
        CLAN_NAME,
        EXTRA_SLOTS,
        UNKNOWN,
        TIER,
        TALENT,
        CHEST
    }
}
