/*
 * Event naming a user item and the upgrade stage it reached, under codes 1 and 2.
 */
namespace QuaneRel.Events.Shared
{
	public class UpgradeDeliveredEvent : DataContract
	{
		[DataMember(Code = 1)]
		public int UserItemId { get; set; }

		[DataMember(Code = 2)]
		public int UpgradeStage { get; set; }

		public UpgradeDeliveredEvent()
		{
		}
	}
}
