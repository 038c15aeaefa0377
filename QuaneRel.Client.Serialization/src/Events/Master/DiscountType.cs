/*
 * Byte-backed kinds of discounted goods, numbered zero to three.
 */
namespace QuaneRel.Events.Master
{
    public enum DiscountType : byte
    {
        Item,
        Amulet,
        Ability,
        Character
    }
}
