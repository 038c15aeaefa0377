/*
 * A Rogue ability that sets the casting and activated times on its shared settings. It plays its
 * particle on the owner at activation and hides the owner's skinned mesh when activation finishes.
 * The mesh is shown again on deactivation, and the particle is released then only if the owner has
 * died.
 */
using UniRx;
using UnityClient.AbilitySystem;
using UnityClient.AbilitySystem.Abilities;
using Uniject;
using UnityEngine;
using UnityClient.Heroes.Models;
using SimpleLogger;

namespace QuaneRel.Heroes.Abilities.Rogue
{
    public class Ambush : TargetableAbility
    {
        private readonly HeroSkinnedMeshRenderer _meshRenderer;

        public Ambush(
            BasicAbilityModel model, 
            UnityParticle particle)
            : base(model, particle)
        {
            // The owner must have a HeroSkinnedMeshRenderer below its transform, since both
            // SetEnabled calls use this reference without a null check.
            _meshRenderer = model.Owner.Transform.ToUnityTransform().GetComponentInChildren<HeroSkinnedMeshRenderer>();

            model.SharedSettings.CastingTime = 650f;
            model.SharedSettings.ActivatedTime = 1200f;
        }

        protected override void Model_Activate()
        {
            if (Particle != null)
            {
                // The particle is launched and attached before base.Model_Activate runs, the
                // reverse of the Warrior abilities.
                Particle.Launch(4);
                Particle.SetOwnerOrTarget(Model.Owner.Transform.ToUnityTransform());
            }

            base.Model_Activate();
        }

        protected override void Model_ActivationFinished()
        {
            _meshRenderer.SetEnabled(false);
            base.Model_ActivationFinished();
        }

        protected override void Model_Deactivate()
        {
            // The mesh is re-enabled on every deactivation, whether or not the owner died.
            _meshRenderer.SetEnabled(true);

            if (Particle != null && Model.Owner.IsDead.Value)
            {
                Particle.Release();
            }

            base.Model_Deactivate();
        }
    }
}
