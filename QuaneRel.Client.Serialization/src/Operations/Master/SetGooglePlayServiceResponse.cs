
/*
 * Response to linking a Google Play services account, storing its result as a short code with an
 * enum view and an optional Android user id.
 */
namespace QuaneRel.Operations.Master
{
	public class SetGooglePlayServiceResponse
	{
		
		/// <summary>
		/// Sets the result to Ok along with the user id; the code-only constructor leaves the id
		/// null.
		/// </summary>
		public SetGooglePlayServiceResponse(string userId)
		{
			AndroidUserId = userId;
			Response = SetAuthenticationFactorResponse.Ok;
		}

		public SetGooglePlayServiceResponse(SetAuthenticationFactorResponse responseCode)
		{
			Response = responseCode;
		}

		public SetGooglePlayServiceResponse()
		{
		}

		[DataMember(Code = 0)]
		public short ResponseCode { get; set; }

		[DataMember(Code = 1, IsOptional = true)]
		public string AndroidUserId { get; set; }

		public SetAuthenticationFactorResponse Response
		{
			get { return (SetAuthenticationFactorResponse)ResponseCode; }
			set { ResponseCode = (short)value; }
		}

		public override string ToString()
		{
			// Prints both the enum name and the raw numeric code.
			return "SetGooglePlayServiceResponse: Code " + Response + " (" + ResponseCode + ")";
		}
	}
}
