/*
 * Hunter targeted shot that adds a cast effect to the base shooting ability. On activation it
 * launches the cast particle and binds it to the owner's transform. It skips the base
 * activation-finished step, and on deactivation it releases the cast particle only when the owner
 * is dead.
 */
using QuaneRel.Abilities;
using QuaneRel.Heroes.Controllers;
using UnityClient.AbilitySystem;
using UnityClient.AbilitySystem.Abilities;

namespace QuaneRel.Heroes.Abilities.Hunter
{
    public class SniperShot : TargetShootingAbility
    {
        CastParticle _castParticle;
        ExplosionParticle _shootParticle;

        public SniperShot(BasicAbilityModel model, UnityParticle particle, HeroShootHandler heroShootHandler) : base(model, particle, heroShootHandler)
        {
            // Both children stay null without a particle, and the overrides check _castParticle
            // before using it.
            if (Particle != null)
            {
                _castParticle = Particle.GetComponentInChildren<CastParticle>();
                _shootParticle = Particle.GetComponentInChildren<ExplosionParticle>();
            }
        }

        protected override void Model_Activate()
        {
            if (_castParticle != null)
            {
                _castParticle.Launch(1f);
                _castParticle.SetOwnerOrTarget(Model.Owner.Transform.ToUnityTransform());
            }

            base.Model_Activate();
        }

        /// <summary>
        /// This empty override stops the base TargetShootingAbility step from running.
        /// </summary>
        protected override void Model_ActivationFinished()
        {
        }

        protected override void Model_Deactivate()
        {
            // For a living owner the cast particle is left running.
            if(Model.Owner.IsDead.Value && _castParticle != null)
                _castParticle.Release();

            base.Model_Deactivate();
        }
    }
}
