/*
 * Carries two actor ids, the previous one and the new one, under member codes 0 and 1.
 */
using AqlaSerializer;
using Lite.Events;

#pragma warning disable 1591

namespace QuaneRel.Events.Game
{
    public class PlayerSwapped : LiteEventBase
    {
        [DataMember(Code = 0)]
        public int WasActorId { get; set; }

        [DataMember(Code = 1)]
        public int NewActorId { get; set; }
    }
}
