/*
 * Byte codes for in-match events, plus the serializable attack kind enum.
 */
using System;
using AqlaSerializer;
using QuaneRel.Db.Model.EffectSettings;
using QuaneRel.InGame;
using QuaneRel.InGame.Lootable;

namespace QuaneRel.Events.Game
{
    /// <summary>
    /// Values start at 1 and each following member is one more, so Jump is 1 and HealReceived is
    /// 33; inserting a member shifts every code after it.
    /// </summary>
    public enum EventCode : byte
    {
        Jump = 1,
        GameStarted,
        OutgoingAttackMelee,
        Move,
        OutgoingAttackRange,
        Flag,
        LootableObjectSpawned,
        LootableObjectRemoved,
        LootPickedUp,
        RoundResultsEvent,
        InactivityPenalty,
        Push,
        MaxSpeedChanged,
        IsUsingBlockChanged,
        Kill,
        CastleDefenseRoundEnd,
        BuffActivated,
        BuffDeactivated,
        BuffTimerRestarted,
        AbilityUsed,
        DamageApplied,
        JumpStopped,
        ControlAreaTeamChanged,
        AttackPreparingStarted,
        AttackPreparingCancelled,
        FocusedChanged,
        RewardReceived,
        Custom,
        SpawnStateChanged,
        TeamPTKRoundState,
        DamageEvaded,
        PlayerSwapped,
        HealReceived,
    }

    /// <summary>
    /// Marked Serializable and byte-backed, with Melee as 0 and Trap as 3.
    /// </summary>
    [Serializable]
    public enum AttackType : byte
    {
        Melee,
        Range,
        Ability,
        Trap
    }
}
