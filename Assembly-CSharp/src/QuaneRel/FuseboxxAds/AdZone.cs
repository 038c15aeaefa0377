namespace QuaneRel.FuseboxxAds
{
    /// <summary>
    /// The places where an ad may be shown; NONE is no place. The ad SDK's zone ids are in
    /// AdZoneIdRepo.
    /// </summary>
    public enum AdZone
    {
        NONE,
        MAIN_MENU_ENTER,
        DAILY_AWARD_DISMISS,
        SHOP_ENTER,
        SHOP_EXIT_MAIN_MENU,
        DM_BATTLE_ENTER,
        DM_BATTLE_EXIT,
        TDM_BATTLE_ENTER,
        TDM_BATTLE_EXIT,
        REWARDS_ENERGY,
        REWARDS_ABILITYBOOST
    }
}
