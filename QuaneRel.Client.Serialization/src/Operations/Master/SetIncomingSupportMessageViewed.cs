/*
 * Request marking one incoming support message as viewed or not viewed, identified by id.
 */
namespace QuaneRel.Operations.Master
{
	public class SetIncomingSupportMessageViewed : Operation
	{
		public SetIncomingSupportMessageViewed(int id, bool viewed) {
			Id = id;
			Viewed = viewed;
		}

		public SetIncomingSupportMessageViewed() {
		}

		[DataMember(Code = 0)]
		public int Id {
			get;
			set;
		}

		[DataMember(Code = 1)]
		public bool Viewed {
			get;
			set;
		}
	}
}
