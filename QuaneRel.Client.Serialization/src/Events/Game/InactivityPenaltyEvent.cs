/*
 * An event type with no members of its own; its type is the whole message.
 */
using AqlaSerializer;
using Lite.Events;
using System.Xml.Serialization;
using QuaneRel.Shared;

namespace QuaneRel.Events.Game
{
    public class InactivityPenaltyEvent: LiteEventBase
    {
    }
}
