/*
 * Game event sent at a round's end, carrying the winning team as a byte, a timer value and the
 * round's MatchResults.
 */
using Lite.Events;

namespace QuaneRel.Events.Game
{
	public class CastleDefenseRoundEndEvent : LiteEventBase
	{
		[DataMember(Code = 0)]
		public byte WinnerTeam { get; set; }

		[DataMember(Code = 1)]
		public int Timer { get; set; }

		[DataMember(Code = 2)]
		public MatchResults RoundResults { get; set; }
	}
}
