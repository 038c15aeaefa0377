/*
 * Takes a throwable of the requested type from the pool, aims it and throws it for Owner.
 * Configure must supply the pools, and Owner must be set with its ShootManager, before Spawn
 * produces anything; otherwise Spawn returns null.
 */
using System.Linq;
using QuaneRel.InGame;
using QuaneRel.Utils;
using SimpleLogger;
using UnityClient.AbilitySystem;
using UnityClient.GameMatch.ShootSystem.Pools;
using UnityClient.PoolManager;
using UnityClient.Heroes.Models;
using UnityClient.MeleeSystem;

namespace UnityClient.GameMatch.ShootSystem.Spawners
{
    public class Spawner
    {
        private IThrowablePool _throwablePool;
        private ParticlesPool _particlesPool;

        public Spawner()
        {
            
        }

        public float Delay { get; set; }

        public void Configure(IThrowablePool throwablePool, ParticlesPool particlesPool)
        {
            _throwablePool = throwablePool;
            _particlesPool = particlesPool;
        }

        public Hero Owner { private get; set; }
        
        public IRegularThrowable Spawn(ThrowableObjectType type, float chargeProgress = 0)
        {
            if (Owner == null || Owner.ShootManager == null || _throwablePool == null) return null;

            var throwable = _throwablePool.GetByType(type);
            if (throwable == null)
            {
                return null;
            }

            // Only the first aim target is considered; FirstOrDefault gives null when there is
            // none.
            var target = Owner.ShootManager.AimManager.CurrentTargets.FirstOrDefault();
            
            var configure = false;
            // A local owner passes the target only when it is in the damage zone, while a remote
            // owner passes its first target whatever its zone. So a target outside DamageZone is
            // aimed at by a remote hero's throwable but not by the local hero's.
            if (Owner.IsLocal)
            {
                if (target != null && target.UnderSightAimZone.Value == AimZone.DamageZone)
                {
                    configure = true;
                }
            }

            if (!Owner.IsLocal)
            {
                configure = true;
            }
            
            if (target != null && configure != false)
            {
                throwable.Configure(Owner, target, Delay, chargeProgress);
            }
            else
            {
                throwable.Configure(Owner, null, Delay, chargeProgress);
            }
            throwable.Throw();

            return throwable;
        }
    }
}
