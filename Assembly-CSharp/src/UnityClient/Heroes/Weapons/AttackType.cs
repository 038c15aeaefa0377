/*
 * Melee or ranged attack kind, stored in a single byte.
 */
namespace UnityClient.Heroes.Weapons
{
	public enum AttackType : byte
	{
		Melee,
		Range
	}
}
