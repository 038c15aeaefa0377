/*
 * Byte-backed kinds of lootable objects, from currencies and pickups to traps and areas, numbered
 * from zero.
 */
namespace QuaneRel.InGame.Lootable
{
    public enum LootableObjectType : byte
    {
        Bonus,
        Coin,
        Gold,
        ExperiencePoint,
        Life,
        Potion,
        EarthTrap,
        AttackUp,
        ArmorUp,
        SpeedUp,
        Drop,
        Dodge,
        Area,
    }
}
