/*
 * Runs melee attacks for one hero. Configure sets the owner and configures the aim manager for it.
 * MeleeAttack hands the whole current target list to the owner's attack handler, or makes an
 * untargeted attack when the list is empty.
 */
using QuaneRel.InGame;
using QuaneRel.Utils;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.Heroes.Models;
using SimpleLogger;

namespace UnityClient.MeleeSystem
{
    public class MeleeManager
    {
        private readonly IAimManager _aimManager;
        private Hero _owner;

        public MeleeManager(IAimManager aimManager)
        {
            _aimManager = aimManager;
        }

        public Hero Owner
        {
            get { return _owner; }
        }

        public virtual void Configure(Hero owner)
        {
            _owner = owner;
            _aimManager.Configure(_owner);
        }

        public void MeleeAttack(float chargeProgress)
        {
            // Unlike ranged shots, every current target is passed, whatever its aim zone; Owner
            // must be set by Configure first.
            if (_aimManager.CurrentTargets.Count > 0)
            {
                Owner.AttackHandler.MeleeAttackAtTarget(_aimManager.CurrentTargets, chargeProgress);
            }
            else
            {
                Owner.AttackHandler.MeleeAttack(chargeProgress);
                Logger.Log("Attack non-target");
            }
        }

        public IAimManager AimManager
        {
            get { return _aimManager; }
        }
    }
}
