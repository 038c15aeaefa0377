/*
 * A Rogue ability that records the owner's position and rotation at activation and launches its
 * particle on the owner. On deactivation after the owner's death, it detaches the owner, disposes
 * its three subscriptions and clears the stun flag. The particle is released on every
 * deactivation.
 */
using UniRx;
using UnityClient.AbilitySystem;
using UnityClient.AbilitySystem.Abilities;
using QuaneRel.Heroes;
using UnityEngine;
using QuaneRel.Common;
using QuaneRel.Db.Model.AbilitySettings;
using System;

namespace QuaneRel.Heroes.Abilities.Rogue
{
    public class SliceAndDice : TargetableAbility
    {
        private Vector3 _initialPosition;
        private Quaternion _initialRotation;
        private Vector3 _temp;
        /// <summary>
        /// These start as Disposable.Empty, so Dispose can be called on them before any
        /// subscription exists.
        /// </summary>
        private IDisposable _resetHeroParentDisposable = Disposable.Empty;
        private IDisposable _approachDisposable = Disposable.Empty;
        private IDisposable _awayDisposable = Disposable.Empty;

        public SliceAndDice(
            BasicAbilityModel model, 
            UnityParticle particle)
            : base(model, particle) 
        {
        }

        protected override void Model_Activate()
        {
            base.Model_Activate();

            // Recorded after base activation, so these values reflect the owner's transform at
            // that moment.
            _initialPosition = Model.Owner.Transform.Position;
            _initialRotation = Model.Owner.Transform.Rotation;

            if (Particle != null)
            {
                Particle.Launch(0.4);
                Particle.SetOwnerOrTarget(Model.Owner.Transform.ToUnityTransform());
            }
        }

        private void ResetHeroParent()
        {
            Model.Owner.Transform.Parent = null;

            _approachDisposable.Dispose();
            _resetHeroParentDisposable.Dispose();

            _awayDisposable = Observable.EveryUpdate().Subscribe(_ => {
                Model.Owner.Transform.Position = Vector3.Lerp(Model.Owner.Transform.Position, _initialPosition, Time.deltaTime * 5);
            });
        }

        protected override void Model_Deactivate()
        {
            // The cleanup runs only for a dead owner; a living owner keeps its parent,
            // subscriptions and stun state here.
            if (Model.Owner.IsDead.Value)
            {
                Model.Owner.Transform.Parent = null;

                _approachDisposable.Dispose();
                _resetHeroParentDisposable.Dispose();
                _awayDisposable.Dispose();

                Model.Owner.Stunned = false;
            }

            // Unlike Ambush and Hamstring, the particle is released regardless of whether the
            // owner is alive.
            if (Particle != null)
            {
                Particle.Release();
            }

            base.Model_Deactivate();
        }
    }
}
