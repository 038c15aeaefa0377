/*
 * Request syncing Facebook friends using a token. ResponseType, nested here, lists short result
 * codes, with -1 for an internal server error and 0 for Ok.
 */
namespace QuaneRel.Operations.Master
{
	public class SyncFriendsFacebookRequest : Operation
	{

		public SyncFriendsFacebookRequest()
		{
		}

		public enum ResponseType : short
		{
			Ok = 0,
			OperationRefused = 1,
			InternalServerError = -1,
			TokenProblem = 2,
			FbRequestError = 3,
			WrongFacebookId = 4
		}

		[DataMember(Code = 0)]
		public string FacebookToken { get; set; }

		public SyncFriendsFacebookRequest(string facebookToken)
		{
			FacebookToken = facebookToken;
		}
	}
}
