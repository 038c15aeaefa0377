/*
 * Payload-free event that passes 0 to the base constructor and then sets Code to 2.
 */
using AqlaSerializer;
using Lite.Events;

namespace QuaneRel.Events.Game
{
    public class GameStartedEvent : LiteEventBase
    {
        public GameStartedEvent()
            : base(0)
        {
            Code = 2;
        }
    }
}
