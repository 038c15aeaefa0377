/*
 * Looks up the FuseSDK zone ID string for an AdZone in a fixed table built once by the static
 * initializer. A zone with no entry gets an empty string, which PreloadAdByZone treats as having
 * no zone ID.
 */
using System.Collections.Generic;
using QuaneRel.FuseboxxAds;

public static class AdZoneIdRepo
{
    private static readonly Dictionary<AdZone, string> _dict = new Dictionary<AdZone, string>()
    {
        { AdZone.MAIN_MENU_ENTER, "YOUR_MAIN_MENU_ENTER_ZONE_ID" },
        { AdZone.DAILY_AWARD_DISMISS, "YOUR_DAILY_AWARD_DISMISS_ZONE_ID" },
        { AdZone.SHOP_ENTER, "YOUR_SHOP_ENTER_ZONE_ID" },
        { AdZone.SHOP_EXIT_MAIN_MENU, "YOUR_SHOP_EXIT_MAIN_MENU_ZONE_ID" },
        { AdZone.DM_BATTLE_ENTER, "YOUR_DM_BATTLE_ENTER_ZONE_ID" },
        { AdZone.DM_BATTLE_EXIT, "YOUR_DM_BATTLE_EXIT_ZONE_ID" },
        { AdZone.TDM_BATTLE_ENTER, "YOUR_TDM_BATTLE_ENTER_ZONE_ID" },
        { AdZone.TDM_BATTLE_EXIT, "YOUR_TDM_BATTLE_EXIT_ZONE_ID" },
        { AdZone.REWARDS_ENERGY, "YOUR_REWARDS_ENERGY_ZONE_ID" },
        { AdZone.REWARDS_ABILITYBOOST, "YOUR_REWARDS_ABILITYBOOST_ZONE_ID" }
    };

    public static string GetZoneId(AdZone zone)
    {
        // ContainsKey guards the indexer, which would throw KeyNotFoundException for a zone with
        // no entry, such as NONE.
        return !_dict.ContainsKey(zone) ? string.Empty : _dict[zone];
    }
}
