/*
 * Describes one generated store entry: an item id, price and maximum amount for a package, with
 * its generation time.
 */
using System;
using AqlaSerializer;

namespace QuaneRel.Db.Model.Entities
{
    [Serializable]
    [SerializableType(ModelId = AModelId.ZeroAqlaAndGenericDto)]
    public class StorePackageDynamic
    {
        public virtual Int32 Id { get; set; }

        public virtual Int32? PackageId { get; set; }

        public virtual Int32 ItemId { get; set; }

        public virtual Int32 MaxAmount { get; set; }

        public virtual Int32 Price { get; set; }

        public virtual DateTime GenerationTime { get; set; }

        public StorePackageDynamic() { }

        public override string ToString()
        {
            // Compact log form, for example "id:1, p:4, i:9, m:3, pr:50, t:" followed by the time.
            return string.Format("id:{0}, p:{1}, i:{2}, m:{3}, pr:{4}, t:{5}", Id, PackageId, ItemId, MaxAmount, Price, GenerationTime);
        }
    }
}
