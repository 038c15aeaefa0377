/*
 * Request verifying a Facebook token, with a flag for whether an existing link may be unlinked.
 */
namespace QuaneRel.Operations.Master
{
	public class VerifyFacebookRequest : Operation
	{
		public VerifyFacebookRequest() {
		}

		[DataMember(Code = 0)]
		public string FacebookToken { get; set; }

		[DataMember(Code = 1)]
		public bool AllowUnlinkingExisting
		{
			get;
			set;
		}

		public VerifyFacebookRequest(string facebookToken, bool allowUnlinkingExisting)
		{
			FacebookToken = facebookToken;
			AllowUnlinkingExisting = allowUnlinkingExisting;
		}
	}
}
