/*
 * Event carrying one added or updated user challenge under code 1.
 */
using QuaneRel.Common;

namespace QuaneRel.Events.Master
{
	public class ChallengeAddedOrUpdatedEvent : DataContract
	{
		[DataMember(Code = 1)]
		public UserChallengeData Challenge { get; set; }

		public ChallengeAddedOrUpdatedEvent()
		{
		}
	}
}
