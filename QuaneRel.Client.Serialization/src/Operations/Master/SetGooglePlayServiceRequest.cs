/*
 * Request linking a Google Play services account by id token, with a flag for whether unlinking an
 * existing link is allowed; both fields are marked optional.
 */
using QuaneRel.Common;

namespace QuaneRel.Operations.Master
{
	public class SetGooglePlayServiceRequest : Operation
	{
		public SetGooglePlayServiceRequest()
		{
		}

		public SetGooglePlayServiceRequest(string idToken, bool allowUnlinkingExisting)
		{
			IdToken = idToken;
			AllowUnlinkingExisting = allowUnlinkingExisting;
		}
		
		[DataMember(Code = 0, IsOptional = true)]
		public string IdToken
		{
			get;
			set;
		}

		[DataMember(Code = 1, IsOptional = true)]
		public bool AllowUnlinkingExisting
		{
			get;
			set;
		}
	}
}
