/*
 * Request selecting a user item for a user character, both identified by id under codes 1 and 2;
 * it carries no logic of its own.
 */
using QuaneRel.Db.Model.Services;
using QuaneRel.Common;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using AqlaSerializer;
using QuaneRel.Events.Master;

namespace QuaneRel.Operations.Master
{
    public class SelectItemRequest : Operation
    {

        public SelectItemRequest()  {
        }

        [DataMember(Code = 1)]
        public int UserCharacterId
        {
            get;
            set;
        }

        [DataMember(Code = 2)]
        public int UserItemId
        {
            get;
            set;
        }
    }
}
