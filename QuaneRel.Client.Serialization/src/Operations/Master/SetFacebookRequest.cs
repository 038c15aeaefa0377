/*
 * Request setting a Facebook id and a friend id list, both marked optional, so either may be
 * absent.
 */
namespace QuaneRel.Operations.Master
{
	public class SetFacebookRequest : Operation
	{
		public SetFacebookRequest() {
		}

		[DataMember(Code = 0, IsOptional = true)]
		public long? FacebookId
		{
			get;
			set;
		}

		[DataMember(Code = 1, IsOptional = true)]
		public long[] Friends
		{
			get;
			set;
		}
	}
}
