/*
 * Master event giving a challenge id and its new counter value; its member codes start at 1.
 */
namespace QuaneRel.Events.Master
{
	public class SmartChallengeCounterUpdatedEvent : DataContract
	{
		[DataMember(Code = 1)]
		public int Id { get; set; }

		[DataMember(Code = 2)]
		public int CounterValue { get; set; }

		public SmartChallengeCounterUpdatedEvent(int id, int counterValue)
		{
			CounterValue = counterValue;
			Id = id;
		}

		public SmartChallengeCounterUpdatedEvent()
		{
		}
	}
}
