/*
 * Numbered screen and tab identifiers, marked obsolete without the error flag, so any use produces
 * a compiler warning rather than an error.
 */
using System;

/// <summary>
/// DEPRECATED. This class is подлежит удалению
/// </summary>
[Obsolete("UIParameter is deprecated and will be removed from future releases.")]
public enum UIParameter
{
  /// <summary>
  /// The values run without gaps from 0 to 34, and each is explicit, so reordering or inserting
  /// entries changes none of the existing numbers.
  /// </summary>
  Main_Menu = 0,
  Settings_tab_settings = 1,
  Settings_tab_camera = 2,
  Settings_tab_account = 3,
  Settings_tab_privacy = 4,
  Settings_tab_about = 5,
  Currency_tab_gold = 6,
  Currency_tab_gems = 7,
  VIP_Benefits = 8,
  Energy_state_full = 9,
  Energy_state_notfull = 10,
  Chat = 11,
  Facebook_Consequences = 12,
  Profile_tab_individual = 13,
  Profile_tab_clan_noclan = 14,
  Emblem_clan_choose = 15,
  Emblem_clan_create_tab_base = 16,
  Emblem_clan_create_tab_ornament = 17,
  Emblem_clan_create_tab_blazon = 18,
  Profile_tab_clan_inclan = 19,
  Edit_profile_clan = 20,
  Edit_profile_individual = 21,
  Edit_profile_individual_choose_emblem = 22,
  Dialog_Resync = 23,
  Leagues_tab_individual = 24,
  Leagues_tab_clan = 25,
  Maps = 26,
  Match_hud = 27,
  Match_leaderboard = 28,
  Match_dead = 29,
  Match_end = 30,
  Match_pause = 31,
  Dialog_connectionlost = 32,
  Match_results = 33,
  Top_screen = 34,
}
