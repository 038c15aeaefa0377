/*
 * Master event carrying the updated array of dynamic store package data.
 */
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Events.Master
{
	public class StorePackagesUpdatedEvent : DataContract
	{
		[DataMember(Code = 0)]
		public StorePackageDynamic[] Packages { get; set; }
	}
}
