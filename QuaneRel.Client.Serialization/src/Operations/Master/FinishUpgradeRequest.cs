/*
 * Asks to finish the upgrade of one user item, sent under code 1.
 */
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Operations.Master
{
    public class FinishUpgradeRequest : Operation
    {
        public FinishUpgradeRequest() { }

        [DataMember(Code = 1)]
        public int UserItemId { get; set; }
    }
}
