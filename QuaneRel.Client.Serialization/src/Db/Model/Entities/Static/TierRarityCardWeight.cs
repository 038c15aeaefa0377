/*
 * Links a tier, a rarity and an ability through nullable integer ids, not object references, under
 * its own Id.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    using System;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class TierRarityCardWeight
    {
        public virtual int Id { get; set; }

        public virtual int? TierId { get; set; }

        public virtual int? RarityId { get; set; }

        public virtual int? AbilityId { get; set; }

        public override string ToString()
        {
            // Nulls print as empty, for example "id:9, tier:2, rarity:, ability:14".
            return string.Format(
                "id:{0}, tier:{1}, rarity:{2}, ability:{3}",
                this.Id,
                this.TierId,
                this.RarityId,
                this.AbilityId);
        }
    }
}
