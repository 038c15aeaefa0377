/// <summary>
/// Segment events
/// </summary>
public enum SegmentEvent
{
  Last_Team_WinOrLoss = 1,
  Placement_Last_Match = 2,
  Placement_AverageLast10Matches = 3,
  Current_League = 4,
  Is_in_Clan = 5,
  /// <summary>
  /// The values skip 6 and jump from 15 to 20, so the explicit numbers, not the positions, identify
  /// each event.
  /// </summary>
  Highest_Tier_Hero = 7,
  M_Warrior_Class_Level = 8,
  R_Archer_Class_Level = 9,
  R_Mage_Class_Level = 10,
  M_Rogue_Class_Level = 11,
  M_Monk_Class_Level = 12,
  R_Priest_Class_Level = 13,
  R_Hunter_Class_Level = 14,
  M_Paladin_Class_Level = 15,
  Last_Hero_Played = 20,
}
