/*
 * Movement commands: forward, stop, backward, and the two U_ROTATION directions, numbered 0 to 4.
 */
namespace UnityClient
{
	public enum MovementType
	{
		Forward = 0,
		Stop = 1,
		Backward = 2,
		U_ROTATION_RIGHT = 3,
		U_ROTATION_LEFT = 4
	}
}
