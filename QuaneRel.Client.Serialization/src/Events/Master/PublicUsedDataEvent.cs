/*
 * Master event carrying one user's published info. Configure runs that info through a
 * StaticDataService on a local copy and stores the result back.
 */
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Services;

namespace QuaneRel.Events.Master
{
	public class PublicUsedDataEvent : DataContract
	{
		[DataMember(Code = 0)]
		public User.PublishedInfo User { get; set; }

		public void Configure(StaticDataService staticData)
		{
			var val = User;
			val.Configure(staticData);
			User = val;
		}
	}
}
