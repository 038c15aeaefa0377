/*
 * Records a card count for one ability inside a chest's tier contents, with a link back to the
 * owning ChestTiersContent.
 */
using System;
using AqlaSerializer;
using QuaneRel.Common;
using Iesi.Collections.Generic;

namespace QuaneRel.Db.Model.Entities
{
    [Serializable]
    [SerializableType(ModelId = AModelId.ZeroAqlaAndGenericDto)]
    public class ChestAbility
    {
        public virtual Int32 Id { get; set; }

        public virtual Int32? AbilityId { get; set; }

        public virtual Int32 Cards { get; set; }

        /// <summary>
        /// Back-reference left out of the Dto model; ChestTiersContent.Update sets it.
        /// </summary>
        [NonSerializableMember(ModelId = AModelId.Dto)]
        public virtual ChestTiersContent ChestTiersContent { get; set; }

        public ChestAbility() { }

        public override string ToString()
        {
            // The owner's id is appended as ", ct_fk: N" only when the link is set, and nothing is
            // appended otherwise.
            return string.Format("a:{0}, c:{1}, id:{2}{3}", AbilityId, Cards, Id, ChestTiersContent!=null?", ct_fk: "+ChestTiersContent.Id:String.Empty);
        }
    }
}
