/*
 * Holds coin and gold prices, a RequiredLevel and a Data string for one badge preset Id.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    using System;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class GuildBadgePresetInfo
    {
        public virtual int Id { get; set; }

        public virtual int CoinsPrice { get; set; }

        public virtual int GoldPrice { get; set; }

        public virtual int RequiredLevel { get; set; }

        public virtual string Data { get; set; }

        public override string ToString()
        {
            // Object.ToString yields the full runtime type name, so Id 7 renders as that name
            // followed directly by 7, with no separator.
            return base.ToString() + this.Id;
        }
    }
}
