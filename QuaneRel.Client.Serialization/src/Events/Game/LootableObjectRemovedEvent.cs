/*
 * Tells receivers that the lootable object with this index is gone; the index is the only payload,
 * under member code 0.
 */
using AqlaSerializer;
using System.Xml.Serialization;
using QuaneRel.InGame.Lootable;
using Lite.Events;
using SlimMath;

#pragma warning disable 1591

namespace QuaneRel.Events.Game
{
    public class LootableObjectRemovedEvent : LiteEventBase
    {
        [DataMember(Code = 0)]
        public int ObjectIndex { get; set; }
    }
}
