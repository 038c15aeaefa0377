namespace QuaneRel.Chests.Slots
{
    /// <summary>
    /// The kind of chest a chest slot takes. (Not the static chest type of a chest: that is
    /// QuaneRel.Db.Model.Entities.Static.ChestType, with IsDaily and IsVictorious.)
    /// </summary>
    public enum ChestType
    {
        Victorious,
        Daily
    }
}
