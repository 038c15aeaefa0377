/*
 * Describes what one chest tier holds: coins and a set of ChestAbility entries, tied to a
 * UserChest. Update records the parent chest and points every ability currently in the set back at
 * this object, so it belongs after the abilities are in place.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using AqlaSerializer;
using Iesi.Collections.Generic;
using QuaneRel.Common;

namespace QuaneRel.Db.Model.Entities
{
    [Serializable]
    [SerializableType(ModelId = AModelId.ZeroAqlaAndGenericDto)]
    public class ChestTiersContent
    {
        public virtual Int32 Id { get; set; }

        public virtual Iesi.Collections.Generic.ISet<ChestAbility> Abilities { get; set; } = new HashedSet<ChestAbility>();

        public virtual Int32? TierId { get; set; }

        public virtual Int32 Coins { get; set; }

        [NonSerializableMember(ModelId = AModelId.Dto)]
        public virtual UserChest UserChest { get; set;}

        /// <summary>
        /// Throws on null before any link changes. Abilities added after the call keep whatever
        /// back-reference they had before.
        /// </summary>
        public virtual void Update(UserChest userChest)
        {
            if (userChest == null)
                throw new ArgumentNullException("userChest", "userChest should not be equal to null!");

            UserChest = userChest;
            Abilities.ForEachElement(a => a.ChestTiersContent = this);
        }

        public ChestTiersContent() { }

        public override string ToString()
        {
            // The chest id is boxed to object so both branches of the conditional share a type; a
            // missing chest prints as empty after "uc:".
            return string.Format("ChestTiersContent id:{0}, t:{1}, ac:{2}, сo:{3}, uc:{4}", Id, TierId, Abilities.Count, Coins, UserChest != null ? (object)UserChest.Id : null);
        }
    }
}
