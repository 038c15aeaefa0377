/*
 * A pool of projectiles that is initialised through Ninject. It can be filled per projectile type.
 * It hands out regular throwables by type or for a shooting ability, and takes them back through
 * Release, which returns a bool.
 */
using Ninject;
using UnityClient.AbilitySystem.Abilities;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.Heroes.Controllers;

namespace UnityClient.PoolManager
{
    public interface IThrowablePool: IInitializable
    {
        /// <summary>
        /// Adds count projectiles of this type.
        /// </summary>
        void AddThrowablesByType(ThrowableObjectType type, int count);

        IRegularThrowable GetByType(ThrowableObjectType type);

        IRegularThrowable GetByShootingAbilityName(TargetShootingAbility shootingAbility);

        bool Release(IRegularThrowable throwable);
    }
}
