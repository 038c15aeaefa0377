/*
 * Targetable ability that handles its particle before the base logic runs. On activation it
 * launches the particle with 2f and attaches it to the owner. On deactivation it releases the
 * particle only if the owner is dead.
 */
using UnityClient.AbilitySystem.Abilities;
using UnityEngine;
using SimpleLogger;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.AbilitySystem;
using QuaneRel.Heroes.Controllers;

namespace QuaneRel.Heroes.Abilities.Priest
{
    public class Smite : TargetableAbility
    {
        public Smite(BasicAbilityModel model, UnityParticle particle)
            : base(model, particle) { }
		
        protected override void Model_Activate()
        {
            if (Particle != null)
            {
                Particle.Launch(2f);

                Particle.SetOwnerOrTarget(Model.Owner.Transform.ToUnityTransform());
            }
            base.Model_Activate();
        }

        protected override void Model_Deactivate()
        {
            // While the owner is alive, the particle stays unreleased at deactivation.
            if ((Particle != null) && (Model.Owner.IsDead.Value))
            {
                Particle.Release();
            }
            base.Model_Deactivate();
        }
    }
}
