/*
 * A Buff whose only change is at deactivation. The particle is released before the base
 * deactivation runs, and only when the owner is dead. A living owner's particle is not released
 * here.
 */
using UnityClient.AbilitySystem.Abilities;
using UnityEngine;
using SimpleLogger;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.AbilitySystem;
using QuaneRel.Heroes.Controllers;

namespace QuaneRel.Heroes.Abilities.Monk
{
    public class WhippingWind : Buff
    {
        public WhippingWind(BasicAbilityModel model, UnityParticle particle) 
            : base(model, particle) { }

        protected override void Model_Deactivate()
        {
            if (Model.Owner.IsDead.Value && (Particle != null))
            {
                Particle.Release();
            }
            base.Model_Deactivate();
        }
    }
}
