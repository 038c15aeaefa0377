/*
 * Necromancer targetable ability with no behaviour of its own; its override only forwards to the
 * base.
 */
using QuaneRel.Abilities;
using UnityClient.AbilitySystem;
using UnityClient.AbilitySystem.Abilities;
using UnityEngine;

namespace QuaneRel.Heroes.Abilities.Necromancer
{
    public class SoulFire : TargetableAbility
    {
        private readonly float Destroy_In_Sec = 5f;

        public SoulFire(BasicAbilityModel model, UnityParticle particle) : base(model, particle)
        {
        }

        protected override void Model_ActivationFinished()
        {
            base.Model_ActivationFinished();
        }
    }
}
