/*
 * Request setting the user's signature string under code 0.
 */
namespace QuaneRel.Operations.Master
{
	public class SetUserSignatureRequest : Operation
	{
		public SetUserSignatureRequest() {
		}

		[DataMember(Code = 0)]
		public string Signature {
			get;
			set;
		}
	}
}
