using AqlaSerializer;
using Lite.Events;

#pragma warning disable 1591

namespace QuaneRel.Events.Game
{
    /// <summary>
    /// Event that is designed to track what character the player is actually seeing.
    /// </summary>
    public class FocusedChangedEvent : LiteEventBase
    {
        /// <summary>
        /// Names the actor whose view changed, and Focused says whether it gained or lost focus.
        /// </summary>
        [DataMember(Code = 0)]
        public int OriginActorNr { get; set; }

        [DataMember(Code = 1)]
        public bool Focused { get; set; }
    }
}
