
/*
 * Marks one of the user's challenges as complete by its id.
 */
namespace QuaneRel.Operations.Master
{
    public class CompleteChallengeRequest : Operation
    {
        public CompleteChallengeRequest()
        {
        }
        [DataMember(Code = 0)]
        public int UserChallengeId { get; set; }
    }
}
