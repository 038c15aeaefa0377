/*
 * Serializable enum of buff stacking modes, numbered zero to four in order.
 */
namespace QuaneRel.Db.Model.BuffSettings
{
    [System.Serializable]
    public enum BuffStackingMode
    {
        Duplicate,
        Replace,
        ReplaceStacking,
        KeepOld,
        StackingManager
    }
}
