/*
 * Asks for users by a list of long ids under code 0.
 */
using QuaneRel.Db.Model.Entities;
using QuaneRel.InGame;

namespace QuaneRel.Operations.Master
{
    public class GetUsersByFbRequest : Operation
    {
        public GetUsersByFbRequest()
        {
        }

        [DataMember(Code = 0)]
        public long[] FacebooksIds { get; set; }

    }
}
