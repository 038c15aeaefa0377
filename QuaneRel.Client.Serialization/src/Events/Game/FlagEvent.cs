/*
 * Network event for a flag change that carries the flag's transform, index, team and change kind.
 * The kind is sent as a byte.
 */
using AqlaSerializer;
using QuaneRel.InGame;
using Lite.Events;

namespace QuaneRel.Events.Game
{
    public class FlagEvent : LiteEventBase
    {
        public enum FlagEventType : byte
        {
            Respawned,
            Delivered,
            Returned,
            PickedUp,
            Dropped
        }

        [DataMember(Code = 0)]
        public TransformData TransformData { get; set; }

        [DataMember(Code = 1)]
        public byte FlagIndex { get; set; }

        [DataMember(Code = 2)]
        public byte Team { get; set; }

        [DataMember(Code = 3)]
        public byte Type { get; set; }

        /// <summary>
        /// Not serialized; it casts the byte on each read. Enum values start at 0, so byte 3 maps
        /// to PickedUp.
        /// </summary>
        public FlagEventType TypeCasted => (FlagEventType)Type;
    }
}
