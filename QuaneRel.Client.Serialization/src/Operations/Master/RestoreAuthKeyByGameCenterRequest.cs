/*
 * Request to restore an auth key through Game Center, carrying a client string under code 1 and
 * the auth arguments under code 3.
 */
using QuaneRel.Events;
using QuaneRel.Common;

namespace QuaneRel.Operations.Master
{
	public class RestoreAuthKeyByGameCenterRequest : Operation
	{
		public RestoreAuthKeyByGameCenterRequest() {
		}

		[DataMember(Code = 1)]
		public string Client { get; set; }

		[DataMember(Code = 3)]
		public GameCenterAuthArgs AuthArgs { get; set; }

		public RestoreAuthKeyByGameCenterRequest(GameCenterAuthArgs authArgs, string client) {
			Client = client;
			AuthArgs = authArgs;
		}
	}
}
