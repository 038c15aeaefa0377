/*
 * Targetable ability that handles its particle only after the base activation has run. The
 * particle is launched with 4f, attached to the owner and then detached from its parent. On
 * deactivation the particle is released only when the owner is dead.
 */
using UnityClient.AbilitySystem.Abilities;
using UnityEngine;
using SimpleLogger;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.AbilitySystem;
using QuaneRel.Heroes.Controllers;

namespace QuaneRel.Heroes.Abilities.Mage
{
    public class FireBall : TargetableAbility
    {
        public FireBall(BasicAbilityModel model, UnityParticle particle)
            : base(model, particle) { }
		
        protected override void Model_Activate()
        {
			base.Model_Activate();
            if (Particle != null)
            {
                // The order is launch, then attach to the owner, then clear the parent.
                Particle.Launch (4f);
                Particle.SetOwnerOrTarget (Model.Owner.Transform.ToUnityTransform ());
                Particle.SetNullParent ();
            }
        }

        protected override void Model_Deactivate()
        {
            base.Model_Deactivate();
            // This check runs after base deactivation, the reverse of the order in Smite.
            if ((Particle != null) && (Model.Owner.IsDead.Value))
            {
                Particle.Release();
            }
        }
    }
}
