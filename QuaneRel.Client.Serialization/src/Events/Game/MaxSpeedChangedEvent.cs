/*
 * Carries a new maximum speed as a single float under member code 0.
 */
using AqlaSerializer;
using Lite.Events;

#pragma warning disable 1591

namespace QuaneRel.Events.Game
{
    public class MaxSpeedChangedEvent : LiteEventBase
    {

        [DataMember(Code = 0)]
        public float MaxSpeed { get; set; }

    }
}
