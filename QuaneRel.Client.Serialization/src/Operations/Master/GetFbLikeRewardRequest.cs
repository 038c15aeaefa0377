/*
 * Asks for the like reward and sends the user's token as a string.
 */
using QuaneRel.Db.Model.Entities;
using QuaneRel.InGame;

namespace QuaneRel.Operations.Master
{
    public class GetFbLikeRewardRequest : Operation
    {
        public GetFbLikeRewardRequest()
        {
        }

        [DataMember(Code = 0)]
        public string UserFbToken { get; set; }
    }
}
