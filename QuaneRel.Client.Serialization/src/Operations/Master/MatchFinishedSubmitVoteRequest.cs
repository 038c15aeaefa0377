/*
 * Submits a vote count for one user after a match.
 */
using QuaneRel.InGame;

namespace QuaneRel.Operations.Master
{
    public class MatchFinishedSubmitVoteRequest : Operation
    {
        public MatchFinishedSubmitVoteRequest() { }
        /// <summary>
        /// Stores userId under code 0 and votes under code 1; neither is checked here.
        /// </summary>
        public MatchFinishedSubmitVoteRequest(int userId, int votes)
        {
            UserId = userId;
            Votes = votes;
        }

        [DataMember(Code = 0)]
        public int UserId { get; set; }

        [DataMember(Code = 1)]
        public int Votes { get; set; }
    }
}
