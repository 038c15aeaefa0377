/*
 * Request to restore an auth key using a Facebook id and token plus a client string, under codes 0
 * to 2; the three-argument constructor fills every field.
 */
using QuaneRel.Events;

namespace QuaneRel.Operations.Master
{
	public class RestoreAuthKeyByFacebookRequest : Operation
	{
		public RestoreAuthKeyByFacebookRequest() {
		}

		[DataMember(Code = 0)]
		public long FacebookId { get; set; }

		[DataMember(Code = 1)]
		public string FacebookToken { get; set; }

		[DataMember(Code = 2)]
		public string Client { get; set; }

		public RestoreAuthKeyByFacebookRequest(long facebookId, string facebookToken, string client) {
			FacebookId = facebookId;
			FacebookToken = facebookToken;
			Client = client;
		}
	}
}
