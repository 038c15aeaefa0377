/*
 * Keeps the ability's particle on the owner while the buff is active. On deactivation it releases
 * the particle, but only when the owner is dead. All other behavior comes from Buff.
 */
using UnityClient.AbilitySystem.Abilities;
using UnityEngine;
using SimpleLogger;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.AbilitySystem;
using QuaneRel.Heroes.Controllers;

namespace QuaneRel.Heroes.Abilities.Hunter
{
    public class SurvivalInstinct : Buff
    {
        public SurvivalInstinct(BasicAbilityModel model, UnityParticle particle)
            : base(model, particle) { }

        protected override void Model_Activate()
        {
            if (Particle != null)
            {
                // The particle is attached to the owner before base activation runs.
                Particle.SetOwnerOrTarget (Model.Owner.Transform.ToUnityTransform ());
            }
            base.Model_Activate();
        }

        protected override void Model_Deactivate()
        {
            // While the owner is alive, the particle is left unreleased here before the base
            // deactivation runs.
            if ((Particle != null) && (Model.Owner.IsDead.Value))
            {
                Particle.Release();
            }
            base.Model_Deactivate();
        }
    }
}
