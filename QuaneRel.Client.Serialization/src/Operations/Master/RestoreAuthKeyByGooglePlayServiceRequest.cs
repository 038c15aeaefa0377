/*
 * Request to restore an auth key from a Google Play services id token and a client string, under
 * codes 3 and 1.
 */
using QuaneRel.Events;

namespace QuaneRel.Operations.Master
{
	public class RestoreAuthKeyByGooglePlayServiceRequest : Operation
	{
		public RestoreAuthKeyByGooglePlayServiceRequest() {
		}
		
		[DataMember(Code = 1)]
		public string Client { get; set; }

		[DataMember(Code = 3)]
		public string IdToken { get; set; }

		public RestoreAuthKeyByGooglePlayServiceRequest(string idToken, string client) {
			Client = client;
			IdToken = idToken;
		}
	}
}
