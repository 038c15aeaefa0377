/*
 * Archer stun shot whose constructor and ActivationFinished override only pass through to
 * TargetShootingAbility, adding no behaviour of their own.
 */
using UnityClient.AbilitySystem;
using UnityClient.AbilitySystem.Abilities;
using UnityEngine;
using QuaneRel.Heroes.Controllers;

namespace QuaneRel.Heroes.Abilities.Archer
{
    public class StunShot : TargetShootingAbility
    {
        private readonly float Destroy_In_Sec = 5.0f;

        public StunShot(BasicAbilityModel model, UnityParticle particle, HeroShootHandler heroShootHandler)
            : base(model, particle, heroShootHandler)
        {
        }

        protected override void Model_ActivationFinished()
        {
            base.Model_ActivationFinished();
        }
    }
}
