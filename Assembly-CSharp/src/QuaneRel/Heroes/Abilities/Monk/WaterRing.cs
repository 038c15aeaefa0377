/*
 * An area-of-effect ability with no overrides; the constructor hands the model and particle to the
 * Aoe base.
 */
using UnityClient.AbilitySystem.Abilities;
using UnityEngine;
using SimpleLogger;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.AbilitySystem;
using QuaneRel.Heroes.Controllers;

namespace QuaneRel.Heroes.Abilities.Monk
{
    public class WaterRing : Aoe
    {
        public WaterRing(BasicAbilityModel model, UnityParticle particle)
            : base(model, particle) { }
        
    }
}
