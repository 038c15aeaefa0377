/*
 * Protobuf-serialisable state of one daily challenge: day of year, challenge id, progress counter,
 * and active, collectable and collected flags. The ProtoMember numbers fix the wire format, so
 * existing numbers must stay as they are.
 */
using QuaneRel.Db.Model.Entities.Static;
using ProtoBuf;

namespace UI.Menu.DailyChallenges
{
    [ProtoContract()]
    public class ChallengeInfo
    {
        [ProtoMember(1)]
        public int DayOfYear { get; set; }
        [ProtoMember(2)]
        public int ChallengeId { get; set; }
        [ProtoMember(3)]
        public int Counter { get; set; }
        [ProtoMember(4)]
        public bool Active { get; set; }
        [ProtoMember(5)]
        public bool CanBeCollected { get; set; }
        [ProtoMember(6)]
        public bool Collected { get; set; }
    }
}
