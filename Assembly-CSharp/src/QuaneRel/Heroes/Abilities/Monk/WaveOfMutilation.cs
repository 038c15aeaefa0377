/*
 * Monk targetable ability that launches its main particle after the base activation. Fifteen
 * Update frames later it launches a child trail particle and detaches the trail from its parent.
 */
using System;
using QuaneRel.Abilities;
using UnityClient.AbilitySystem;
using UnityClient.AbilitySystem.Abilities;
using UniRx;
using UnityEngine;

namespace QuaneRel.Heroes.Abilities.Monk
{
    public class WaveOfMutilation : TargetableAbility
    {
        readonly CastParticle _trailParticle;

        public WaveOfMutilation(BasicAbilityModel model, UnityParticle particle) : base(model, particle)
        {
            // Particle is used here without a null check, so construction needs a particle that
            // has a CastParticle child.
            _trailParticle = Particle.CachedTr.GetComponentInChildren<CastParticle>();
            Debug.LogError("_trailParticle = " + _trailParticle.name);
        }

        protected override void Model_Activate()
        {
            base.Model_Activate();
            Particle.Launch(1.3f);
            // TimerFrame fires once after 15 frames counted on Update, and only then is the trail
            // launched and unparented.
            Observable.TimerFrame(15, FrameCountType.Update).Subscribe(_ =>
            {
                _trailParticle.Launch(2f);
                _trailParticle.SetNullParent();
            });
        }
    }
}
