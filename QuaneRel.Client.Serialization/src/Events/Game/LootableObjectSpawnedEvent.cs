/*
 * Announces a spawned lootable object with its index, its kind as a byte and its world position,
 * under member codes 0 to 2.
 */
using AqlaSerializer;
using System;
using System.Xml.Serialization;
using QuaneRel.InGame.Lootable;
using Lite.Events;
using SlimMath;

#pragma warning disable 1591

namespace QuaneRel.Events.Game
{
    public class LootableObjectSpawnedEvent : LiteEventBase
    {
        [DataMember(Code = 0)]
        public int ObjectIndex { get; set; }

        [DataMember(Code = 1)]
        public byte Type { get; set; }

        /// <summary>
        /// Not serialized; it casts the byte on each read without checking it against the enum.
        /// </summary>
        public LootableObjectType TypeCasted => (LootableObjectType)Type;

        [DataMember(Code = 2)]
        public SlimVector3 Position { get; set; }
    }
}
