/*
 * Enum of chest slot kinds, where Daily is zero and Bonus is one.
 */
namespace QuaneRel.Common
{
    public enum ChestSlotType
    {
        Daily,
        Bonus,
    }
}
