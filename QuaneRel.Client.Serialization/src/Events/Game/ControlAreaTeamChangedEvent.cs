/*
 * Game event giving the team that now controls an area, plus a seconds count for each of the two
 * teams.
 */
using Lite.Events;

namespace QuaneRel.Events.Game
{
	public class ControlAreaTeamChangedEvent : LiteEventBase
	{
		[DataMember(Code = 0)]
		public byte ControlTeam { get; set; }

		[DataMember(Code = 1)]
		public int SecondsForTeam1 { get; set; }

		[DataMember(Code = 2)]
		public int SecondsForTeam2 { get; set; }
	}
}
