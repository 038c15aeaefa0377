/*
 * Request collecting one user challenge by its id.
 */
namespace QuaneRel.Operations.Master
{
	public class SmartChallengeCollectRequest : Operation
	{
		public SmartChallengeCollectRequest() {
		}

		[DataMember(Code = 0)]
		public int UserChallengeId {
			get;
			set;
		}
	}
}
