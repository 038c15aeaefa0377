using QuaneRel.Common.Shared;

namespace QuaneRel.UserInfo
{
    /// <summary>
    /// A closed chest as the unlock popup shows it, by the value of its ChestLockStatusType:
    /// Available can start unlocking, Locked is unlocking and counts down.
    /// </summary>
    public enum ChestStatus
    {
        Available = (int)ChestLockStatusType.Locked,
        Locked = (int)ChestLockStatusType.Unlocking
    }
}
