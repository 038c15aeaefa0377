/*
 * Declares an archer ability type built on Buff, adding nothing beyond a constructor that forwards
 * both arguments.
 */
using UnityClient.AbilitySystem;
using UnityClient.AbilitySystem.Abilities;

namespace QuaneRel.Heroes.Abilities.Archer
{
    public class FatalCountdown : Buff
    {
        public FatalCountdown(BasicAbilityModel model, UnityParticle particle) : base(model, particle)
        {

        }
    }
}
