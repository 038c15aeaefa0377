/*
 * Describes a store package: its type, an optional subtype, price and count, dynamic and active
 * flags, a displayed name and a ReplacementProbability, plus a compact ToString.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    using System;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class StorePackage
    {
        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        public virtual StoreItemType StoreItemType { get; set; }

        public virtual int? SubTypeId { get; set; }

        public virtual int? Price { get; set; }

        public virtual int? Count { get; set; }

        public virtual bool IsDynamic { get; set; }

        public virtual bool IsActive { get; set; }

        public virtual string NameDisplayed { get; set; }

        public virtual float ReplacementProbability { get; set; }


        public override string ToString()
        {
            // Null nullable fields print as empty, as in "id:1, n:Pack, st:, p:100, c:5 d:False
            // a:True rep:0.5". The float uses the current culture's number format.
            return string.Format(
                "id:{0}, n:{1}, t:{2}, st:{3}, p:{4}, c:{5} d:{6} a:{7} rep:{8}",
                this.Id,
                this.Name,
                this.StoreItemType,
                this.SubTypeId,
                this.Price,
                this.Count,
                this.IsDynamic,
                this.IsActive,
                this.ReplacementProbability);
        }
    }
}
