/*
 * A target's aim zone: none, the potential aim zone, or the damage zone.
 */
namespace UnityClient.MeleeSystem
{
    public enum AimZone
    {
        None = 0,
        PotentialAimZone = 1,
        DamageZone = 2
    }
}
