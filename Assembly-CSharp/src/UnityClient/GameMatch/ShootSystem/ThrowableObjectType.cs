/*
 * Kinds of projectile that can be shot or pooled, with Ability and None last.
 */
namespace UnityClient.GameMatch.ShootSystem
{
    public enum ThrowableObjectType
    {
        Arrow,
        Bolt,
        Ball,
        WaterBall,
        PriestRegular,
        MageRegular,
        NecromancerRegular,
        Ability,
        None
    }
}
