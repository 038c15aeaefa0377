/*
 * Declares FireSnakes as an Aoe subclass, adding only a constructor that forwards both arguments
 * to Aoe.
 */
using UnityClient.AbilitySystem;
using UnityClient.AbilitySystem.Abilities;

namespace QuaneRel.Heroes.Abilities
{
    public class FireSnakes : Aoe
    {
        public FireSnakes(BasicAbilityModel model, UnityParticle particle) : base(model, particle)
        {

        }
    }
}
