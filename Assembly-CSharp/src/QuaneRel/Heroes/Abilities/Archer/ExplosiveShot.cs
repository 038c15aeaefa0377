/*
 * Archer ability that, on activation, waits five frames and then launches its CastParticle child
 * for 3 seconds, attached to the owner. Deactivation first runs the base behaviour. It releases
 * the cast particle and cancels pending subscriptions only when the owner is dead.
 */
using System;
using QuaneRel.Abilities;
using UnityClient.AbilitySystem;
using UnityClient.AbilitySystem.Abilities;
using UnityEngine;
using QuaneRel.Heroes.Controllers;
using UniRx;

namespace QuaneRel.Heroes.Abilities.Archer
{
    public class ExplosiveShot : TargetShootingAbility
    {
        private IDisposable _castDisposable = Disposable.Empty;
        private IDisposable _explosionDisposable = Disposable.Empty;

        public ExplosiveShot(BasicAbilityModel model, UnityParticle particle, HeroShootHandler heroShootHandler)
            : base(model, particle, heroShootHandler)
        {
            CastParticle = Particle.GetComponentInChildren<CastParticle>();
            ExplosionParticle = Particle.GetComponentInChildren<ExplosionParticle>();
        }
        
        protected override void Model_Activate()
        {
            // TimerFrame(5) fires once after five frames. The Where filter skips the launch when
            // no CastParticle child was found.
            _castDisposable = Observable.TimerFrame(5).Where(v => CastParticle != null).Subscribe(_ =>
            {
                CastParticle.Launch(3.0f);
                CastParticle.SetOwnerOrTarget(Model.Owner.Transform.ToUnityTransform());
                // The subscription disposes itself once it has run.
                _castDisposable.Dispose();
            });
        }

        protected override void Model_ActivationFinished()
        {
            base.Model_ActivationFinished();
        }

        protected override void Model_Deactivate()
        {
            base.Model_Deactivate();

            // A living owner keeps the particle and subscriptions untouched here.
            if (Model.Owner.IsDead.Value && Particle != null)
            {
                if (CastParticle != null)
                    CastParticle.Release();
                _castDisposable.Dispose();
                _explosionDisposable.Dispose();
            }
        }
    }
}
