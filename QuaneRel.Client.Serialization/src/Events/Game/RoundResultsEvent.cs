/*
 * Wraps one MatchResults object as the whole payload, under member code 0.
 */
using AqlaSerializer;
using Lite.Events;

namespace QuaneRel.Events.Game
{
    public class RoundResultsEvent : LiteEventBase
    {
        [DataMember(Code = 0)]
        public MatchResults Results { get; set; }
    }
}
