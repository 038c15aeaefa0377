/*
 * An event type with no members of its own; only its type tells receivers anything.
 */
using AqlaSerializer;
using Lite.Events;

#pragma warning disable 1591

namespace QuaneRel.Events.Game
{
    public class JumpStoppedEvent : LiteEventBase
    {

    }
}
