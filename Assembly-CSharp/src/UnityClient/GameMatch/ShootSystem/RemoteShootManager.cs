/*
 * Regular shots run through the owner's attack handler and spawn a throwable only when it reports
 * success; ability shots do nothing.
 */
using UnityClient.AbilitySystem.Abilities;
using UnityClient.Heroes.Models;

namespace UnityClient.GameMatch.ShootSystem
{
    public class RemoteShootManager : BasicShootManager
    {
        public RemoteShootManager(IAimManager aimManager, Spawners.Spawner spawner) : base(aimManager, spawner)
        {
        }

        /// <summary>
        /// Empty, so ability shots spawn nothing.
        /// </summary>
        public override void ShootAbility(TargetShootingAbility shootingAbility, IThrowable throwable, float delay = 0)
        {
        }

        public override IRegularThrowable Shoot(ThrowableObjectType type, float chargeProgress = 0)
        {
            // Targets the first aimed entry, cast to Hero, if present and non-null; otherwise
            // fires untargeted.
            var shot = AimManager.CurrentTargets.Count > 0 && AimManager.CurrentTargets[0] != null
                ? Owner.AttackHandler.RangeAttackAtTarget((Hero)AimManager.CurrentTargets[0], chargeProgress)
                : Owner.AttackHandler.RangeAttack(chargeProgress);
            return shot ? Spawner.Spawn(type, chargeProgress) : null;
        }
    }
}
