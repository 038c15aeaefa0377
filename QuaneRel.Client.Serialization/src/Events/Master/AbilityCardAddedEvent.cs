/*
 * Event carrying the ids of abilities whose cards were added, stored as one array under code 0.
 */
namespace QuaneRel.Events.Master
{
	public class AbilityCardAddedEvent : DataContract
	{
		[DataMember(Code = 0)]
		public int[] AbilityIds { get; set; }

		public AbilityCardAddedEvent(int[] abilityIds) {
			AbilityIds = abilityIds;
		}

		public AbilityCardAddedEvent() {
		}
	}
}
