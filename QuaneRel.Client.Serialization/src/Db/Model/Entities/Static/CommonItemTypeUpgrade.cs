/*
 * Pairs an ItemType and a Stage under an Id with a float DeltaModifier that defaults to 0.05 until
 * it is assigned.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    using System;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class CommonItemTypeUpgrade
    {
        public virtual int Id { get; set; }

        public virtual ItemType ItemType { get; set; }

        public virtual int Stage { get; set; }

        public virtual float DeltaModifier { get; set; } = 0.05f;
    }
}
