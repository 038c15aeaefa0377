/*
 * Fires ranged attacks for one hero. Configure ties the hero, its spawner and its aim manager
 * together and sets itself as the hero's ShootManager, which Spawner.Spawn needs before it creates
 * anything. Shoot asks the hero's attack handler to attack, aimed at the first aim target when
 * that target sits in the damage zone. It spawns a throwable only when the attack handler reports
 * success.
 */
using QuaneRel.InGame;
using QuaneRel.Utils;
using SimpleLogger;
using UnityClient.AbilitySystem.Abilities;
using UnityClient.AttackSystem;
using UnityClient.GameMatch.ShootSystem.Spawners;
using UnityClient.Heroes.Models;
using UnityClient.MeleeSystem;
using UnityEngine;

namespace UnityClient.GameMatch.ShootSystem
{
    public class BasicShootManager : IShootManager, IAttackManager
    {
        private readonly IAimManager _aimManager;
        private readonly Spawner _spawner;
        private Hero _owner;

        public BasicShootManager(IAimManager aimManager, Spawner spawner)
        {
            _aimManager = aimManager;
            _spawner = spawner;
        }

        public Spawner Spawner
        {
            get { return _spawner; }
        }

        public Hero Owner
        {
            get { return _owner; }
        }

        public virtual void Configure(Hero owner)
        {
            _owner = owner;
            _spawner.Owner = owner;
            _aimManager.Configure(owner);
            // Without this back-reference Spawner.Spawn returns null, so Configure must run before
            // the first Shoot.
            _owner.ShootManager = this;
        }

        public virtual void ShootAbility(TargetShootingAbility shootingAbility, IThrowable throwable, float delay = 0)
        {
        }

        public virtual IRegularThrowable Shoot(ThrowableObjectType type, float chargeProgress = 0)
        {
            bool attackSuccessful;
            // An empty CurrentTargets, or a null first slot, makes the shot untargeted.
            if (_aimManager.CurrentTargets.Count > 0 && _aimManager.CurrentTargets[0] != null
                && _aimManager.CurrentTargets[0].UnderSightAimZone.Value == AimZone.DamageZone)
            {
                // The target is cast to Hero; a target of another type makes the cast throw
                // InvalidCastException.
                attackSuccessful = _owner.AttackHandler.RangeAttackAtTarget((Hero)_aimManager.CurrentTargets[0], chargeProgress);
            }
            else
            {
                attackSuccessful = _owner.AttackHandler.RangeAttack(chargeProgress);
            }

            // Returns null when the attack fails; Spawn can also return null, for instance when
            // the pool has no free object of this type.
            return attackSuccessful ? _spawner.Spawn(type, chargeProgress) : null;
        }

        public IAimManager AimManager
        {
            get { return _aimManager; }
        }

        protected bool CanShoot
        {
            get { return !_owner.Melee; }
        }
    }
}
