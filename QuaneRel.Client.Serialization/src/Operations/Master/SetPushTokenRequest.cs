/*
 * Request enabling or disabling push, with an optional token string.
 */
namespace QuaneRel.Operations.Master
{
	public class SetPushTokenRequest : Operation
	{
		public SetPushTokenRequest() {
		}

		[DataMember(Code = 0)]
		public bool Enabled { get; set; }

		[DataMember(Code = 1, IsOptional = true)]
		public string Token { get; set; }

	}
}
