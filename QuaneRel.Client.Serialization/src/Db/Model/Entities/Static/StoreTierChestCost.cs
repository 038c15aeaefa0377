/*
 * Prices a chest type for a tier. Both ids are nullable integers rather than object references.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    using System;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class StoreTierChestCost
    {
        public virtual int Id { get; set; }

        public virtual int? TierId { get; set; }

        public virtual int? ChestTypeId { get; set; }

        public virtual int Price { get; set; }

        public override string ToString()
        {
            // Id 3, no tier, chest type 2 and price 50 print as "id3, t:, ct:2, p:50".
            return string.Format("id{0}, t:{1}, ct:{2}, p:{3}", this.Id, this.TierId, this.ChestTypeId, this.Price);
        }
    }
}
