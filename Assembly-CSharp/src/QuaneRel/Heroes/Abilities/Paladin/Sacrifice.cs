/*
 * A Buff with no behavior of its own: the model and particle go straight to the Buff constructor.
 */
using UnityClient.AbilitySystem.Abilities;
using UnityEngine;
using SimpleLogger;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.AbilitySystem;
using QuaneRel.Heroes.Controllers;

namespace QuaneRel.Heroes.Abilities.Paladin
{
    public class Sacrifice : Buff
    {
        public Sacrifice(BasicAbilityModel model, UnityParticle particle)
            : base(model, particle) { }
	}
}
