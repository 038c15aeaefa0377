/*
 * An attack manager that fires projectiles. It shoots a regular projectile of a given type with an
 * optional charge progress, and shoots an ability projectile with an optional delay. It also
 * exposes its spawner.
 */
using UnityClient.AbilitySystem.Abilities;
using UnityClient.AttackSystem;
using UnityClient.GameMatch.ShootSystem.Spawners;

namespace UnityClient.GameMatch.ShootSystem
{
    public interface IShootManager : IAttackManager
    {
 	    void ShootAbility(TargetShootingAbility shootingAbility, IThrowable throwable, float delay = 0f);
        IRegularThrowable Shoot(ThrowableObjectType type, float chargeProgress = 0f);

        Spawner Spawner { get; }
    }
}
