/*
 * Flags for what an event parameter denotes; the values skip 1 and 8.
 */
using System;

namespace QuaneRel.MasterServer.SmartChallenges
{
    [Flags]
    public enum EventParameterMeaning
    {
        None = 0,
        ClassId = 2,
        AbilityInfoId = 4,
        MapNonUniqueName = 16,
        ItemInfoId = 32,
        League = 64,
    }
}
