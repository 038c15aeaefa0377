/*
 * Records one generated set of store cards, with one talent id for each of the common, rare and
 * epic tiers, and the time of generation.
 */
using System;
using AqlaSerializer;

namespace QuaneRel.Db.Model.Entities
{
    [Serializable]
    [SerializableType(ModelId = AModelId.ZeroAqlaAndGenericDto)]
    public class StoreCardsRandom
    {
        public virtual Int32 Id { get; set; }

        public virtual Int32 TalentCommonId { get; set; }

        public virtual Int32 TalentRareId { get; set; }

        public virtual Int32 TalentEpicId { get; set; }

        public virtual DateTime GenerationTime { get; set; }

        public StoreCardsRandom() { }
        public override string ToString()
        {
            // string.Format without a provider formats GenerationTime in the current culture.
            return string.Format("id:{0}, c:{1}, r:{2}, e:{3}, t:{4}", Id, TalentCommonId, TalentRareId, TalentEpicId, GenerationTime);
        }
    } // class StoreCardsRandom
} // namespace QuaneRel.Db.Model.Entities
