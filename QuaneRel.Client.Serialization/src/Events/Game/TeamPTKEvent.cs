/*
 * Round state event for this team mode. It carries the winning team, a timer value, the round's
 * MatchResults, a king id with that king's team, and whether a round begins, under member codes 0
 * to 5.
 */
using AqlaSerializer;
using System.Xml.Serialization;
using Lite.Events;

#pragma warning disable 1591

namespace QuaneRel.Events.Game
{
    public class TeamPTKEvent : LiteEventBase
    {
        [DataMember(Code = 0)]
        public byte WinnerTeam { get; set; }

        [DataMember(Code = 1)]
        public int Timer { get; set; }

        [DataMember(Code = 2)]
        public MatchResults RoundResults { get; set; }

        [DataMember(Code = 3)]
        public int KingId { get; set; }

        [DataMember(Code = 4)]
        public bool RoundBegins { get; set; }

        [DataMember(Code = 5)]
        public byte KingTeamId { get; set; }
    }
}
