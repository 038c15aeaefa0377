/*
 * Ties a slot unlock to minimum player and class levels, a SlotPrice and a CharacterClass. The
 * class only stores these values.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    using System;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class SlotUnlockRequirements
    {
        public virtual int Id { get; set; }

        public virtual int MinPlayerLevel { get; set; }

        public virtual int MinClassLevel { get; set; }

        public virtual SlotPrice SlotPrice { get; set; }

        public virtual CharacterClass CharacterClass { get; set; }
    }
}
