/// <summary>
/// Ability activation type
/// </summary>
public enum AbilityType
{
  None = 0,
  Basic = 1,
  TargetShooting = 2,
  SpawnItem = 3,
  DirectionalShooting = 4,
  AoeBuff = 5,
  TargetBuff = 6,
}
