/*
 * Tracks an amount of one store package against one user, keyed by user and package ids.
 */
using System;
using AqlaSerializer;

namespace QuaneRel.Db.Model.Entities
{
    [Serializable]
    [SerializableType(ModelId = AModelId.ZeroAqlaAndGenericDto)]
    public class StoreUserAccounting
    {
        public virtual Int32 Id { get; set; }

        public virtual Int32? UserId { get; set; }

        public virtual Int32? PackageId { get; set; }

        public virtual Int32 Amount { get; set; }

        public StoreUserAccounting() { }

        public override string ToString()
        {
            // A null UserId or PackageId prints as empty after its label.
            return string.Format("{0} u:{1}, p:{2}, a:{3}", Id, UserId, PackageId, Amount);
        }
    }
}
