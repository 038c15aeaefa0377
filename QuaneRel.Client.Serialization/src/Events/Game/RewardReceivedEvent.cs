/*
 * Reward event with a name, the number of a related actor and an experience amount, serialized
 * under codes 0 to 2 in that order.
 */
using System.Xml.Serialization;
using AqlaSerializer;
using QuaneRel.Shared;
using Lite.Events;

#pragma warning disable 1591

namespace QuaneRel.Events.Game
{
    public class RewardReceivedEvent : LiteEventBase
    {
        [DataMember(Code = 0)]
        public string RewardName { get; set; }

        [DataMember(Code = 1)]
        public int RelatedActorNr { get; set; }

        [DataMember(Code = 2)]
        public int XP { get; set; }
    }
}
