/*
 * Melee attack event that lists every receiver actor number in one array, together with a single
 * shared ChargeK.
 */
using AqlaSerializer;
using Lite.Events;

#pragma warning disable 1591

namespace QuaneRel.Events.Game
{
    public class OutgoingAttackMeleeEvent : LiteEventBase
    {
        [DataMember(Code = 0)]
        public int[] ReceiverActorNrs { get; set; }

        [DataMember(Code = 1)]
        public float ChargeK { get; set; }
    }
}
