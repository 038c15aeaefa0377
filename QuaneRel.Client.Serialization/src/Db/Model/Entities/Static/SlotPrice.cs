/*
 * Holds only a Slot number, referenced by SlotUnlockRequirements.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    using System;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class SlotPrice
    {
        public virtual int Slot { get; set; }
    }
}
