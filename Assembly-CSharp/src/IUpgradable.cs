/// <summary>
/// Reports integer deltas for attack, armor and speed.
/// </summary>
public interface IUpgradable
{
	int DeltaAttack { get; }
	int DeltaArmor { get; }
	int DeltaSpeed { get; }
}
