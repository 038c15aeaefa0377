/*
 * Request setting a guild signature string under code 0.
 */
namespace QuaneRel.Operations.Master
{
	public class SetGuildSignatureRequest : Operation
	{
		public SetGuildSignatureRequest() {
		}

		[DataMember(Code = 0)]
		public string Signature {
			get;
			set;
		}
	}
}
