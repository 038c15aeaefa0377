/*
 * A target-shooting ability with no overrides; the model, particle and hero shoot handler go
 * unchanged to the TargetShootingAbility base.
 */
using UnityClient.AbilitySystem.Abilities;
using UnityEngine;
using SimpleLogger;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.AbilitySystem;
using QuaneRel.Heroes.Controllers;

namespace QuaneRel.Heroes.Abilities.Paladin
{
    public class Exorcism : TargetShootingAbility
    {
        public Exorcism(BasicAbilityModel model, UnityParticle particle, HeroShootHandler heroShootHandler)
            : base(model, particle, heroShootHandler) { }
    }
}
