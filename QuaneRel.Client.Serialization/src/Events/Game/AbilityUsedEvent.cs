/*
 * Game event payload reporting an ability use: the ability, the target actor, the upgrade level
 * and the mana cost, under member codes 0 to 3.
 */
using Lite.Events;

namespace QuaneRel.Events.Game
{
	public class AbilityUsedEvent : LiteEventBase
	{
		[DataMember(Code = 0)]
		public int AbilityId { get; set; }

		[DataMember(Code = 1)]
		public int TargetActorNr { get; set; }

		[DataMember(Code = 2)]
		public int UpgradeLevel { get; set; }

		[DataMember(Code = 3)]
		public int ManaCost { get; set; }
	}
}
