/*
 * Request carrying a single flag for whether blocking is in use.
 */
namespace QuaneRel.Operations.Game
{
	public class ChangeIsBlockUsingRequest : Operation
	{
		public ChangeIsBlockUsingRequest()
		{
		}

		[DataMember(Code = 0)]
		public bool IsUsingBlock { get; set; }
	}
}
