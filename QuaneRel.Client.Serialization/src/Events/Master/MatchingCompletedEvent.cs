/*
 * Master event sent when matching completes, giving a long auth code and a game server address
 * string.
 */
using QuaneRel.Common;

namespace QuaneRel.Events.Master
{
	public class MatchingCompletedEvent : DataContract
	{
		[DataMember(Code = 0)]
		public long AuthCode { get; set; }

		[DataMember(Code = 1)]
		public string GameServerAddress { get; set; }

		public MatchingCompletedEvent(long authCode, string gameServerAddress)
		{
			AuthCode = authCode;
			GameServerAddress = gameServerAddress;
		}

		public MatchingCompletedEvent()
		{
		}
	}
}
