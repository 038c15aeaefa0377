/*
 * Chest lock states, implicitly numbered zero to three in declaration order.
 */
namespace QuaneRel.Common.Shared
{
    public enum ChestLockStatusType
    {
        Availible,
        Unlocking,
        Locked,
        Opened
    }
}
