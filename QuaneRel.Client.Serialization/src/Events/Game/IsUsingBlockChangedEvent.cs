/*
 * Event carrying one flag, IsUsingBlock, serialized under member code 0.
 */
using AqlaSerializer;
using Lite.Events;
using System.Xml.Serialization;
using QuaneRel.Shared;

namespace QuaneRel.Events.Game
{
    public class IsUsingBlockChangedEvent : LiteEventBase
    {

        [DataMember(Code = (byte)0)]
        public bool IsUsingBlock { get; set; }

    }
}
