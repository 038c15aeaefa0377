/*
 * Game event reporting an actor's spawn state as a short code. State casts that code to and from
 * the enum, where Despawned is 0, Killed is 1 and Spawned is 2.
 */
using Lite.Events;

namespace QuaneRel.Events.Game
{
	public class ActorSpawnStateChangedEvent : LiteEventBase
	{
		public enum SpawnStateType
		{
			Despawned,
			Killed,
			Spawned
		}

		[DataMember(Code = 0)]
		public short StateCode { get; set; }

		public SpawnStateType State
		{
			get { return (SpawnStateType)StateCode; }
			set { StateCode = (short)value; }
		}
	}
}
