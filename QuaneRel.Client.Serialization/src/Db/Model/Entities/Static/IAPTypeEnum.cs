/*
 * Kinds of in-app purchase, numbered from zero, so reordering them changes the numbers of later
 * members.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    public enum IAPTypeEnum
    {
        GoldTier,
        GemsTier,
        ChangeNick,
        VipMinutes,
        ExtraSlots,
        Default,
        CharacterTier,
        Chest,
        Gems
    }
}
