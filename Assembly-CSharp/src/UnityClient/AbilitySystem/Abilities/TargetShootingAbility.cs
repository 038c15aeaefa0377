/*
 * Ties one ability use to a projectile shot: activation and deactivation only log, the end of
 * casting launches the ability particle on the owner and fires at the target given to
 * SetShootParameters, and reaching the target plays the explosion particle there.
 * SetShootParameters has to be called before casting ends, since the stored target and shoot point
 * are read only at that moment. A handler on the shoot handler lives from the end of casting until
 * the target is reached or the model is reset.
 */
using QuaneRel.Abilities;
using QuaneRel.Heroes.Controllers;
using UnityClient.GameMatch.ShootSystem;
using Uniject;

namespace UnityClient.AbilitySystem.Abilities
{
    /// <summary>
    /// Ability that fires a projectile at its target once casting is over; the explosion effect, if
    /// any, plays where the projectile lands.
    /// </summary>
    public class TargetShootingAbility : BasicAbilityController
    {
        private readonly HeroShootHandler _heroShootHandler;
        private IAimable _target;
        private ITransform _shootPoint;

        public TargetShootingAbility(BasicAbilityModel model, UnityParticle particle, HeroShootHandler heroShootHandler)
            : base(model, particle)
        {
            _heroShootHandler = heroShootHandler;
        }

        /// <summary>
        /// Neither particle is assigned in this class; the explosion plays only when
        /// ExplosionParticle has been set.
        /// </summary>
        protected CastParticle CastParticle { get; set; }

        protected ExplosionParticle ExplosionParticle { get; set; }

        public string Name
        {
            get { return Model.SharedSettings.DbEntity.Name; }
        }

        public void SetShootParameters(IAimable target, ITransform shootPoint)
        {
            _target = target;
            _shootPoint = shootPoint;
        }

        protected override void Model_Activate()
        {
            SimpleLogger.Logger.Log("Owner " + Model.Owner.PlayerName + " activate " + Name);
        }

        /// <summary>
        /// The projectile leaves with no extra delay; the particle follows the owner until the
        /// projectile reaches its target.
        /// </summary>
        protected override void Model_ActivationFinished()
        {
            if (Particle != null)
            {
                Particle.Launch();
                Particle.SetOwnerOrTarget(Model.Owner.Transform.ToUnityTransform());
            }

            // Subscribing before Shoot means a target reached during the Shoot call itself is
            // still seen.
            _heroShootHandler.OnTargetReached += HeroShootHandler_OnTargetReached;
            _heroShootHandler.Shoot(Model.Owner, _target, _shootPoint, 0f);
            SimpleLogger.Logger.Log("Owner " + Model.Owner.PlayerName + " finish activation " + Name);
        }

        protected override void Model_Deactivate()
        {
            SimpleLogger.Logger.Log("Owner " + Model.Owner.PlayerName + " deactivate " + Name);
        }

        protected override void Model_Reset()
        {
            // Removes the handler of a shot that never reached its target, so a later activation
            // does not leave two handlers attached.
            _heroShootHandler.OnTargetReached -= HeroShootHandler_OnTargetReached;
            SimpleLogger.Logger.Log("Owner " + Model.Owner.PlayerName + " reset " + Name);
        }

        private void HeroShootHandler_OnTargetReached(IAimable target)
        {
            // Unsubscribing first keeps one handler per shot, so the next activation's
            // subscription is not doubled.
            _heroShootHandler.OnTargetReached -= HeroShootHandler_OnTargetReached;
            // No explosion when the target is gone by the time the projectile arrives.
            if (ExplosionParticle != null && target != null)
            {
                ExplosionParticle.Launch(2f);
                ExplosionParticle.SetOwnerOrTarget(target.Transform.ToUnityTransform());
                ExplosionParticle.SetNullParent();
            }
        }
    }
}
