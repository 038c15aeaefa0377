/*
 * Jump request with no fields; the operation type alone carries the meaning.
 */
namespace QuaneRel.Operations.Game
{
	public class JumpRequest : Operation
	{
		public JumpRequest()
		{
		}
	}
}
