/*
 * A distinct ExecutionFiber type that only forwards its game object to the base.
 */
namespace UnityClient.Common
{
	public class AbilityExecutionFiber : ExecutionFiber
	{
		public AbilityExecutionFiber(Uniject.TestableGameObject obj)
			: base (obj)
		{
		}
	}
}
