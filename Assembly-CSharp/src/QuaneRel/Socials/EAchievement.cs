/*
 * The achievements come in groups: single feats, chest and win milestones, one per map, then for
 * each of eight character names a win, an all-talents and a perfect entry.
 */
namespace QuaneRel.Socials
{
    /// <summary>
    /// Achievements the game reports to the social platform; GooglePlayGamesController maps each
    /// value to its GPGSIds id.
    /// </summary>
    public enum EAchievement
    {
        /// <summary>
        /// Values are implicit, starting at 0 in declaration order, so inserting or reordering
        /// shifts every later number wherever a value is stored or sent as an int.
        /// </summary>
        FIRST_BATTLE,
        SURVIVE_WHOLE_ROUND,
        KILL_100_ENEMIES,
        KILL_KING,
        CAPTURE_THE_FLAG,

        OPEN_1_CHEST,
        OPEN_100_CHESTS,
        OPEN_500_CHESTS,
        OPEN_1000_CHESTS,

        WIN_10_GAMES,
        WIN_100_GAMES,
        WIN_500_GAMES,
        WIN_1000_GAMES,

        PLAY_MAP_FALLEN_MOUNTAIN,
        PLAY_MAP_ASCENDED_TEMPLE,
        PLAY_MAP_FORLORN_PEAK,
        PLAY_MAP_SUMMONERS_DESERT,

        WIN_ARCHER,
        WIN_MAGE,
        WIN_ROGUE,
        WIN_MONK,
        WIN_PRIEST,
        WIN_HUNTER,
        WIN_PALADIN,
        WIN_WARRIOR,

        ALL_TALENTS_ARCHER,
        ALL_TALENTS_MAGE,
        ALL_TALENTS_ROGUE,
        ALL_TALENTS_MONK,
        ALL_TALENTS_PRIEST,
        ALL_TALENTS_HUNTER,
        ALL_TALENTS_PALADIN,
        ALL_TALENTS_WARRIOR,

        PERFECT_ARCHER,
        PERFECT_MAGE,
        PERFECT_ROGUE,
        PERFECT_MONK,
        PERFECT_PRIEST,
        PERFECT_HUNTER,
        PERFECT_PALADIN,
        PERFECT_WARRIOR
    }
}
