/*
 * Empty game event; receiving this type is the whole message.
 */
using Lite.Events;

namespace QuaneRel.Events.Game
{
	public class AttackPreparingCancelledEvent : LiteEventBase
	{
	}
}
