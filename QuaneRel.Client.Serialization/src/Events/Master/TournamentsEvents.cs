/*
 * Tournament master events: a restart that carries the current state, the previous state's id and
 * the user's position, and a standalone position update.
 */
using QuaneRel.Db.Model.Entities;
using QuaneRel.MasterServer.Tournament;

namespace QuaneRel.Events.Master
{
	public class TournamentRestartedEvent : DataContract
	{
		[DataMember(Code = 0)]
		public TournamentState CurrentState { get; set; }

		[DataMember(Code = 1)]
		public int PreviousStateId { get; set; }

		[DataMember(Code = 2)]
		public TournamentUserPosition CurrentPosition { get; set; }
	}

	public class TournamentUserPositionEvent : DataContract
	{
		[DataMember(Code = 0)]
		public TournamentUserPosition Position { get; set; }
	}
}
