/*
 * Archer ability that, when activation finishes, launches its particle for 3 seconds at the owner
 * and detaches it from its parent. It also spins the "Shoot_Spiral" child on every fixed update. A
 * 3-second timer stops the spin and resets the spiral's rotation. On deactivation the particle is
 * released only if the owner is dead.
 */
using System;
using UniRx;
using UnityClient.AbilitySystem;
using UnityClient.AbilitySystem.Abilities;
using UnityEngine;

namespace QuaneRel.Heroes.Abilities.Archer
{
    public class TripleShot : TargetableAbility
    {
        private Transform _spiral;
        private IDisposable _updateDisposable = Disposable.Empty;
        private IDisposable _timerDisposable = Disposable.Empty;

        public TripleShot(BasicAbilityModel model, UnityParticle particle) : base(model, particle)
        {
            _spiral = Particle.FindChild("Shoot_Spiral");
        }

        protected override void Model_ActivationFinished()
        {
            base.Model_ActivationFinished();

            if (Particle != null)
            {
                Particle.Launch(3.0f);
                Particle.SetOwnerOrTarget(Model.Owner.Transform.ToUnityTransform());
                Particle.SetNullParent();

                // The per-physics-step spin runs until the timer below disposes it.
                _updateDisposable = Observable.EveryFixedUpdate().Subscribe(_ =>
                {
                    InternalUpdate();
                });
                _timerDisposable = Observable.Timer(TimeSpan.FromSeconds(3.0f)).Subscribe(_ =>
                {
                    // Both subscriptions are disposed, so a later activation starts with fresh
                    // ones.
                    _updateDisposable.Dispose();
                    _timerDisposable.Dispose();
                    _spiral.localRotation = Quaternion.identity;
                });
            }
        }

        private void InternalUpdate()
        {
            Quaternion to = _spiral.localRotation * Quaternion.Euler(0,0, -80.0f);
            // Each step moves a fraction deltaTime*13 of the way toward a rotation 80 degrees
            // further around negative Z. At a 0.02 s step, t = 0.26, giving about 20.8 degrees per
            // step.
            _spiral.localRotation = Quaternion.Slerp(_spiral.localRotation, to, Time.deltaTime * 13.0f);
        }

        protected override void Model_Deactivate()
        {
            base.Model_Deactivate();

            if (Model.Owner.IsDead.Value && Particle != null)
            {
                Particle.Release();
            }
        }
    }
}
