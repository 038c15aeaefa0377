/*
 * Pairs a user id with a rating value, and the value can be read only through an explicit cast to
 * int.
 */
namespace Contexts.MenuContext.Lobby
{
	public struct UserBattleRating
	{
		public readonly int UserId;
		private readonly int _value;

		public UserBattleRating(int userId, int value)
		{
			UserId = userId;
			_value = value;
		}

		public static explicit operator int (UserBattleRating holder)
		{
			return holder._value;
		}
	}
}
