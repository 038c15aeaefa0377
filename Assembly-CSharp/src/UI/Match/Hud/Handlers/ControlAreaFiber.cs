/*
 * An ExecutionFiber over a game object, injected into ControlAreaHandler to schedule delayed work.
 */
using UnityClient.Common;
using Uniject;

namespace UI.Match.Hud.Handlers
{
	public class ControlAreaFiber : ExecutionFiber
	{
		public ControlAreaFiber(TestableGameObject obj) : base(obj)
		{			
		}
	}
}
