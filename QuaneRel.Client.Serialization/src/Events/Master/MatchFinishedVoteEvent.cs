/*
 * Master event reporting how many votes were added for one user; the constructor takes the user id
 * first.
 */
namespace QuaneRel.Events.Master
{
	public class MatchFinishedVoteEvent : DataContract
	{
		[DataMember(Code = 0)]
		public int UserId { get; set; }

		[DataMember(Code = 1)]
		public int AddedVotes { get; set; }

		public MatchFinishedVoteEvent(int userId, int addedVotes)
		{
			AddedVotes = addedVotes;
			UserId = userId;
		}

		public MatchFinishedVoteEvent()
		{
		}
	}
}
