/*
 * A separate ExecutionFiber subtype with no behaviour of its own beyond construction.
 */
namespace UnityClient.Common
{
	public class BuffExecutionFiber : ExecutionFiber 
	{
		public BuffExecutionFiber(Uniject.TestableGameObject obj) : base(obj)
		{
		}
	}
}
