/*
 * Game event naming the buff instance that ended, plus the actor and the ability of the effect
 * that deactivated it.
 */
using Lite.Events;

namespace QuaneRel.Events.Game
{
	public class BuffDeactivatedEvent : LiteEventBase
	{
		[DataMember(Code = 0)]
		public ushort InstanceId { get; set; }

		[DataMember(Code = 1)]
		public int DeactivatorEffectActorNr { get; set; }

		[DataMember(Code = 2)]
		public int DeactivatorEffectAbilityId { get; set; }
	}
}
