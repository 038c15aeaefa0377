/*
 * Byte keys for per-actor values such as character info, team, health, mana and experience.
 */
namespace QuaneRel.Operations.Game
{
    /// <summary>
    /// Values are explicit and skip 3, 5, 9, 10, 13 and 14, so a key never follows from a member's
    /// position.
    /// </summary>
    public enum ActorParameter : byte
    {
        PublicCharacterInfo = 1,
        PrivateCharacterData = 2,
        TeamId = 4,
        HitPoints = 6,
        Shield = 7,
        LoadingPercent = 8,
        EarnedUserXP = 11,
        EarnedCharacterXP = 12,
        MaxHP = 15,
        ChargeAttackMaximumTime = 16,
        ManaCurrent = 17,
        ManaMax = 18,
        ManaRegen = 19,
        HPRegen = 20,
        IsInvisible = 21,
        ActorType = 22
    }
}
