/*
 * Kinds of player input, numbered 0 to 10, with NONE last.
 */
namespace UnityClient
{
	public enum InputType
	{
		UP = 0,
		DOWN = 1,
		RIGHT = 2,
		LEFT = 3,
		PREPAREATTACK = 4,
		ATTACK = 5,
		SHOOT = 6,
		BLOCK = 7,
		UNBLOCK = 8,
		MOVE = 9,
        NONE = 10
	}
}
