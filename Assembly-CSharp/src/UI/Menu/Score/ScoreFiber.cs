/*
 * An ExecutionFiber whose constructor names its game object "Score fiber".
 */
using UnityClient.Common;

namespace UI.Menu.Score {
	/// <summary>
	/// Score fiber.
	/// </summary>
	public class ScoreFiber : ExecutionFiber {
		public ScoreFiber (Uniject.TestableGameObject obj) : base (obj) {
			Obj.name = "Score fiber";
		}
	}
}
