/*
 * Push event carrying the pushing actor's number under code 0 and a SlimVector3 under code 2.
 */
using AqlaSerializer;
using Lite.Events;
using SlimMath;

#pragma warning disable 1591

namespace QuaneRel.Events.Game
{
    public class PushEvent : LiteEventBase
    {

        [DataMember(Code = 0)]
        public int PushedByActorNr { get; set; }

        [DataMember(Code = 2)]
        public SlimVector3 Vector { get; set; }
    }
}
