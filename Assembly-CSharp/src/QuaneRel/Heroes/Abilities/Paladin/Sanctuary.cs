/*
 * Paladin buff that launches a child explosion particle before the base activation runs. When the
 * owner dies, deactivation stops the main particle and releases the explosion child before calling
 * base deactivation.
 */
using QuaneRel.Abilities;
using UnityClient.AbilitySystem;
using UnityClient.AbilitySystem.Abilities;

namespace QuaneRel.Heroes.Abilities.Paladin
{
    public class Sanctuary : Buff
    {
        ExplosionParticle _explosionParticle;

        public Sanctuary(BasicAbilityModel model, UnityParticle particle) : base(model, particle)
        {
            // Without a particle the child stays null, and activation skips the launch.
            if(particle !=null)
            {
                _explosionParticle = particle.GetComponentInChildren<ExplosionParticle>();
            }
        }

        protected override void Model_Activate()
        {
            if (_explosionParticle != null)
            {
                _explosionParticle.Launch(2);
            }
            
            base.Model_Activate();
        }

        protected override void Model_ActivationFinished()
        {
            base.Model_ActivationFinished();
        }

        protected override void Model_Deactivate()
        {
            // The explosion child is released without its own null check, so this relies on the
            // child being found whenever Particle is set.
            if (Particle != null && Model.Owner.IsDead.Value)
            {
                Particle.Stop();
                _explosionParticle.Release();
            }

            base.Model_Deactivate();
        }
    }
}
