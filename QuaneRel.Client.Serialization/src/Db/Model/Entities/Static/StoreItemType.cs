/*
 * Store item kinds with explicit values that start at one, not zero.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    public enum StoreItemType
    {
        Gems = 1,
        Coins = 2,
        Chests = 3,
        Cards = 4
    }
}
