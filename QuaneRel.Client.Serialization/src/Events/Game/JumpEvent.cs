#region

using AqlaSerializer;
using Lite.Events;
using System.Xml.Serialization;
using QuaneRel.Shared;

#endregion

namespace QuaneRel.Events.Game
{
    /// <summary>
    /// Event that is sent when the actor makes a jump.
    /// </summary>
    public class JumpEvent : LiteEventBase
    {
    }
}
