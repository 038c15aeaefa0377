/*
 * Makes RapidFire an archer Buff subclass whose constructor passes model and particle unchanged to
 * Buff.
 */
using UnityClient.AbilitySystem;
using UnityClient.AbilitySystem.Abilities;

namespace QuaneRel.Heroes.Abilities.Archer
{
    public class RapidFire : Buff
    {
        public RapidFire(BasicAbilityModel model, UnityParticle particle) : base(model, particle)
        {

        }
    }
}
