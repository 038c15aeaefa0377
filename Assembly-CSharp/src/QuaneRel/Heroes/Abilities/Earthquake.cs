/*
 * Defines Earthquake as an Aoe subclass whose constructor passes model and particle unchanged to
 * Aoe.
 */
using UnityClient.AbilitySystem;
using UnityClient.AbilitySystem.Abilities;

namespace QuaneRel.Heroes.Abilities
{
    public class Earthquake : Aoe
    {
        public Earthquake(BasicAbilityModel model, UnityParticle particle) : base(model, particle)
        {

        }
    }
}
