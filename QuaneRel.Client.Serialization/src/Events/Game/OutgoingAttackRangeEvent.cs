/*
 * Ranged attack event naming one sender and one target actor by number, plus ChargeK. Unlike the
 * melee event, it has a single target.
 */
using AqlaSerializer;
using Lite.Events;

#pragma warning disable 1591

namespace QuaneRel.Events.Game
{
    public class OutgoingAttackRangeEvent : LiteEventBase
    {
        [DataMember(Code = 0)]
        public int SenderActorNr { get; set; }

        [DataMember(Code = 1)]
        public int TargetActorNr { get; set; }

        [DataMember(Code = 2)]
        public float ChargeK { get; set; }
    }
}
