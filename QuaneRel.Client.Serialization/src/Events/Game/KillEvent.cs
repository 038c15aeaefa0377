using AqlaSerializer;
using System.Xml.Serialization;
using Lite.Events;

#pragma warning disable 1591

namespace QuaneRel.Events.Game
{
    /// <summary>
    /// Event that is sent when the actor killed an enemy.
    /// </summary>
    public class KillEvent : LiteEventBase
    {
        /// <summary>
        /// Wire codes do not follow the order of declaration: UsedAbility is code 4 and SerialKill
        /// is code 1. Match by code, not by position.
        /// </summary>
        [DataMember(Code = 0)]
        public int ReceiverActorNr { get; set; }

        /// <summary>
        /// Actor killed by because of attack using ability (ability ID, or -1 if killed because of attack or push)
        /// </summary>
        [DataMember(Code = 4)]
        public int UsedAbility { get; set; }

        /// <summary>
        /// Number of kills without dying
        /// </summary>
        [DataMember(Code = 1)]
        public int SerialKill { get; set; }

        [DataMember(Code = 2)]
        public bool IsFirstBlood { get; set; }

        [DataMember(Code = 3)]
        public int CoinsGained { get; set; }

        /// <summary>
        /// ActorNr's which had demaged receiver and was not killer 
        /// </summary>
        [DataMember(Code = 5)]
        public int[] KillAssisters { get; set; }

        /// <summary>
        /// Invincibility state of receiver was false, field only for screenshaking
        /// </summary>
        [DataMember(Code = 6)]
        public bool IsOneShot { get; set; }

        /// <summary>
        /// Enemy was killed we was killed player which had killed us
        /// </summary>
        [DataMember(Code = 7)]
        public bool IsRevengeKill { get; set; }

        /// <summary>
        /// False if killed not by ability (by attack or push)
        /// </summary>
        public bool IsKilledByAbility => UsedAbility != -1;
    }
}
