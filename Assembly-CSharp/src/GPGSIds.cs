/// <summary>
/// Achievement identifiers held as string constants, one per achievement; each value is the field
/// name upper-cased, with the leading achievement_ prefix turned into ACHIEVEMENT_ID_. Because they
/// are const, each value is copied into the referencing code at compile time, so an assembly that
/// references them must be rebuilt after a change. Many names come in threes: a plain entry plus
/// complete_ and perfect_ entries of the same name.
/// </summary>
public static class GPGSIds {

    /// <summary>
    /// The list is not grouped, and the plain, complete_ and perfect_ entries of one name are
    /// scattered through it, so look a constant up by name rather than by position. For example,
    /// kai appears near the top as complete_kai, then as kai and perfect_kai close to the end.
    /// </summary>
    public const string achievement_chest_grand_master = "ACHIEVEMENT_ID_CHEST_GRAND_MASTER";
    public const string achievement_complete_kai = "ACHIEVEMENT_ID_COMPLETE_KAI";
    public const string achievement_ulfberth = "ACHIEVEMENT_ID_ULFBERTH";
    /// <summary>
    /// first_battle and the winner series (winner, big_winner, great_winner, legendary_winner) have
    /// no complete_ or perfect_ partners.
    /// </summary>
    public const string achievement_first_battle = "ACHIEVEMENT_ID_FIRST_BATTLE";
    public const string achievement_invader = "ACHIEVEMENT_ID_INVADER";
    public const string achievement_kyudo = "ACHIEVEMENT_ID_KYUDO";
    public const string achievement_tayla = "ACHIEVEMENT_ID_TAYLA";
    public const string achievement_perfect_silent_hawk = "ACHIEVEMENT_ID_PERFECT_SILENT_HAWK";
    public const string achievement_great_winner = "ACHIEVEMENT_ID_GREAT_WINNER";
    public const string achievement_get_involved = "ACHIEVEMENT_ID_GET_INVOLVED";
    public const string achievement_complete_ulfberth = "ACHIEVEMENT_ID_COMPLETE_ULFBERTH";
    public const string achievement_perfect_tayla = "ACHIEVEMENT_ID_PERFECT_TAYLA";
    public const string achievement_chest_looter = "ACHIEVEMENT_ID_CHEST_LOOTER";
    public const string achievement_complete_tayla = "ACHIEVEMENT_ID_COMPLETE_TAYLA";
    public const string achievement_perfect_kyudo = "ACHIEVEMENT_ID_PERFECT_KYUDO";
    public const string achievement_complete_kyudo = "ACHIEVEMENT_ID_COMPLETE_KYUDO";
    public const string achievement_complete_sir_culbert = "ACHIEVEMENT_ID_COMPLETE_SIR_CULBERT";
    public const string achievement_ascended_temple = "ACHIEVEMENT_ID_ASCENDED_TEMPLE";
    public const string achievement_sir_culbert = "ACHIEVEMENT_ID_SIR_CULBERT";
    public const string achievement_forlorn_peak = "ACHIEVEMENT_ID_FORLORN_PEAK";
    public const string achievement_fallen_mountain = "ACHIEVEMENT_ID_FALLEN_MOUNTAIN";
    public const string achievement_anagari = "ACHIEVEMENT_ID_ANAGARI";
    public const string achievement_perfect_ulfberth = "ACHIEVEMENT_ID_PERFECT_ULFBERTH";
    public const string achievement_kingslayer = "ACHIEVEMENT_ID_KINGSLAYER";
    public const string achievement_perfect_elmus = "ACHIEVEMENT_ID_PERFECT_ELMUS";
    public const string achievement_perfect_sir_culbert = "ACHIEVEMENT_ID_PERFECT_SIR_CULBERT";
    public const string achievement_complete_elmus = "ACHIEVEMENT_ID_COMPLETE_ELMUS";
    public const string achievement_perfect_anagari = "ACHIEVEMENT_ID_PERFECT_ANAGARI";
    public const string achievement_elmus = "ACHIEVEMENT_ID_ELMUS";
    public const string achievement_hests_chaser = "ACHIEVEMENT_ID_HESTS_CHASER";
    public const string achievement_summoners_desert = "ACHIEVEMENT_ID_SUMMONERS_DESERT";
    /// <summary>
    /// centurion, undefeated, kingslayer, invader, get_involved, chest_looter, chest_grand_master,
    /// hests_chaser and first_reward also stand alone, as do the four place-like names such as
    /// ascended_temple and summoners_desert.
    /// </summary>
    public const string achievement_centurion = "ACHIEVEMENT_ID_CENTURION";
    public const string achievement_kai = "ACHIEVEMENT_ID_KAI";
    public const string achievement_winner = "ACHIEVEMENT_ID_WINNER";
    public const string achievement_big_winner = "ACHIEVEMENT_ID_BIG_WINNER";
    public const string achievement_first_reward = "ACHIEVEMENT_ID_FIRST_REWARD";
    public const string achievement_undefeated = "ACHIEVEMENT_ID_UNDEFEATED";
    public const string achievement_legendary_winner = "ACHIEVEMENT_ID_LEGENDARY_WINNER";
    public const string achievement_perfect_kai = "ACHIEVEMENT_ID_PERFECT_KAI";
    public const string achievement_complete_silent_hawk = "ACHIEVEMENT_ID_COMPLETE_SILENT_HAWK";
    public const string achievement_silent_hawk = "ACHIEVEMENT_ID_SILENT_HAWK";
    public const string achievement_complete_anagari = "ACHIEVEMENT_ID_COMPLETE_ANAGARI";
}
