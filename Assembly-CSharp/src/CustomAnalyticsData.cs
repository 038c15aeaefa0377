/*
 * Protobuf-serialized set of analytics counters and flags; the ProtoMember numbers, not the
 * property names, identify each field in the encoded data, so existing numbers must stay fixed.
 */
using ProtoBuf;

[ProtoContract]
public class CustomAnalyticsData
{
    [ProtoMember(1)]
    public int GotoMapReminderCount { get; set; }

    [ProtoMember(2)]
    public bool DontForgetToUpgradeHeroReminderDone { get; set; }

    [ProtoMember(3)]
    public int CompletedDailyChallengesAmount { get; set; }

    [ProtoMember(4)]
    public bool CompleteMatchWithTier2 { get; set; }

    [ProtoMember(5)]
    public int BattlesSinceItemUpgradeOrHeroPurchase { get; set; }

    [ProtoMember(6)]
    public int PlaceInBattleBelow4OnLast5MatchesAmount { get; set; }

    [ProtoMember(7)]
    public bool CompleteMatchWithHeroesRequiredRank4AndLess { get; set; }
}
