/*
 * Chest status codes: Ok is zero, then three error kinds and a system-off case.
 */
namespace QuaneRel.Common
{
    public enum ChestStatus
    {
        Ok,
        ErrorNoSpaceDaily,
        ErrorNoSpaceMatch,
        ErrorConfiguration,
        EmptySystemIsTurnedOff,
    }
}
