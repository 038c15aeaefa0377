/*
 * Mage buff that, after the base activation-finished step, launches a child explosion particle as
 * the shield sphere with Launch(5f). Deactivation only forwards to the base.
 */
using QuaneRel.Abilities;
using UnityClient.AbilitySystem;
using UnityClient.AbilitySystem.Abilities;

namespace QuaneRel.Heroes.Abilities.Mage
{
    public class SpellShield : Buff
    {
        ExplosionParticle _sphereParticle;

        public SpellShield(BasicAbilityModel model, UnityParticle particle) : base(model, particle)
        {
            // Without a particle the sphere stays null, and the launch is skipped.
            if(particle !=  null)
            {
                _sphereParticle = particle.GetComponentInChildren<ExplosionParticle>();
            }
        }

        protected override void Model_ActivationFinished()
        {
            base.Model_ActivationFinished();
            if(_sphereParticle != null)
            {
                _sphereParticle.Launch(5f);
            }
        }

        protected override void Model_Deactivate()
        {
            base.Model_Deactivate();
        }
    }
}
