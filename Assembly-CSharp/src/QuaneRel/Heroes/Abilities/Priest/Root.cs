/*
 * A targetable ability with no overrides; the model and particle go to the TargetableAbility base
 * constructor.
 */
using UnityClient.AbilitySystem.Abilities;
using UnityEngine;
using SimpleLogger;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.AbilitySystem;
using QuaneRel.Heroes.Controllers;

namespace QuaneRel.Heroes.Abilities.Priest
{
    public class Root : TargetableAbility
    {
        public Root(BasicAbilityModel model, UnityParticle particle)
            : base(model, particle) { }
    }
}
