/*
 * Lists the product kinds the store handles, and converts each kind to the in-app purchase kind
 * the master server expects.
 */
using QuaneRel.Db.Model.Entities.Static;

namespace UnityClient.Store
{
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
        CHEST,
        REAL
    }

    public static class ProductTypeExtensions
    {
        /// <summary>
        /// The kind of in-app purchase the master server grants for this product; kinds it has no
        /// own entry for go as Default.
        /// </summary>
        public static IAPTypeEnum ToIAPTypeEnum(this ProductType type)
        {
            // Seven kinds have their own case; CLAN_NAME, UNKNOWN, TALENT and REAL fall to
            // default, so ProductType.TALENT.ToIAPTypeEnum() gives IAPTypeEnum.Default.
            switch (type)
            {
                // COIN and CRYSTAL become the GoldTier and GemsTier purchases respectively.
                case ProductType.COIN:
                    return IAPTypeEnum.GoldTier;
                case ProductType.CRYSTAL:
                    return IAPTypeEnum.GemsTier;
                case ProductType.VIP:
                    return IAPTypeEnum.VipMinutes;
                // NAME maps to ChangeNick, while CLAN_NAME has no case and ends up as Default.
                case ProductType.NAME:
                    return IAPTypeEnum.ChangeNick;
                case ProductType.EXTRA_SLOTS:
                    return IAPTypeEnum.ExtraSlots;
                case ProductType.TIER:
                    return IAPTypeEnum.CharacterTier;
                case ProductType.CHEST:
                    return IAPTypeEnum.Chest;
                default:
                    return IAPTypeEnum.Default;
            }
        }
    }
}
