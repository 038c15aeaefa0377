/// <summary>
/// Hero classes
/// </summary>
public enum CharacterType
{
  /// <summary>
  /// These numbers are wire values and are not in declaration order. Keep each value when
  /// reordering or adding entries.
  /// </summary>
  None = 0,
  Archer = 2,
  Hunter = 8,
  Mage = 3,
  Monk = 7,
  Necromancer = 4,
  Paladin = 9,
  Rogue = 5,
  Warrior = 1,
  Priest = 6,
}
