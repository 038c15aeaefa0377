/*
 * A Warrior ability that launches its particle on the owner after base activation. It releases the
 * particle on deactivation only when the owner is dead.
 */
using System;
using UniRx;
using UnityClient.AbilitySystem;
using UnityClient.AbilitySystem.Abilities;
using QuaneRel.Heroes;
using UnityEngine;
using UnityClient;
using QuaneRel.Common;
using UnityClient.Heroes.Models;
using QuaneRel.Abilities;

namespace QuaneRel.Heroes.Abilities.Warrior
{
    public class Hamstring : TargetableAbility
    {
        private IDisposable _explosionDisposable = Disposable.Empty;
        private readonly HitParticle _hitParticle;
        private readonly ExplosionParticle _explosionParticle;

        public Hamstring(BasicAbilityModel model, UnityParticle particle)
            : base(model, particle)
        {
        }

        protected override void Model_Activate()
        {
            base.Model_Activate();

            // Launch and attach happen after base.Model_Activate has run, the reverse of Ambush.
            if (Particle != null)
            {
                Particle.Launch(1);
                Particle.SetOwnerOrTarget(Model.Owner.Transform.ToUnityTransform());
            }
        }

        protected override void Model_Deactivate()
        {
            // A living owner keeps the particle after deactivation; only death releases it here.
            if (Particle != null && Model.Owner.IsDead.Value)
            {
                Particle.Release();
            }

            base.Model_Deactivate();
        }
    }
}
