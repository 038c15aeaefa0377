/*
 * Master event giving a store package id and an amount for that package.
 */
namespace QuaneRel.Events.Master
{
	public class StoreUserAccountingUpdatedEvent : DataContract
	{
		[DataMember(Code = 0)]
		public int PackageId { get; set; }

		[DataMember(Code = 1)]
		public int Amount { get; set; }
	}
}
