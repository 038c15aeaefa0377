/*
 * Master event reporting a finished user challenge and whether it succeeded; its member codes
 * start at 1.
 */
using QuaneRel.Common;

namespace QuaneRel.Events.Master
{
	public class ChallengeFinishedEvent : DataContract
	{
		[DataMember(Code = 1)]
		public UserChallengeData Challenge { get; set; }

		[DataMember(Code = 2)]
		public bool Success { get; set; }
	}
}
