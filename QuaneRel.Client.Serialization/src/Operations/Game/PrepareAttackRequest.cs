/*
 * Request with no fields, signalling preparation of an attack.
 */
namespace QuaneRel.Operations.Game
{
	public class PrepareAttackRequest : Operation
	{
		public PrepareAttackRequest()
		{
		}
	}
}
