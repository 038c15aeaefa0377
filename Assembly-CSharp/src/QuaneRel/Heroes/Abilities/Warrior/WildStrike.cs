/*
 * A Warrior ability that waits eight frames after activation, then launches its particle on the
 * owner and detaches it from any parent. The timer subscription disposes itself once it has fired.
 * If the owner is dead at deactivation, a pending timer is cancelled and the particle is released.
 */
using System;
using UniRx;
using UnityClient.AbilitySystem;
using UnityClient.AbilitySystem.Abilities;
using QuaneRel.Heroes;
using UnityEngine;
using QuaneRel.Common;
using UnityClient.Heroes.Models;

namespace QuaneRel.Heroes.Abilities.Warrior
{
    public class WildStrike : TargetableAbility
    {
        private IDisposable _disposable = Disposable.Empty;

        public WildStrike(
            BasicAbilityModel model,
            UnityParticle particle)
            : base(model, particle) { }

        protected override void Model_Activate()
        {
            base.Model_Activate();

            // TimerFrame emits once after eight frames. Where drops that tick when the particle is
            // null, so nothing launches and the subscription just completes.
            _disposable = Observable
                .TimerFrame(8)
                .Where(v => (Particle != null))
                .Subscribe(_ =>
                {
                    Particle.Launch(3);
                    Particle.SetOwnerOrTarget(Model.Owner.Transform.ToUnityTransform());
                    Particle.SetNullParent();
                    _disposable.Dispose();
                });
        }

        protected override void Model_Deactivate()
        {
            // Unlike the other abilities here, base deactivation runs first and this cleanup
            // follows.
            base.Model_Deactivate();

            if (Model.Owner.IsDead.Value)
            {
                _disposable.Dispose();
                if (Particle != null)
                {
                    Particle.Release();
                }
            }
        }
    }
}
