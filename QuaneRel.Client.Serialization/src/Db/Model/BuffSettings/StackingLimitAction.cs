/*
 * Action taken at a stacking limit: discard, or reset the duration.
 */
namespace QuaneRel.Db.Model.BuffSettings
{
    public enum StackingLimitAction
    {
        Discard,
        ResetDuration
    }
}
