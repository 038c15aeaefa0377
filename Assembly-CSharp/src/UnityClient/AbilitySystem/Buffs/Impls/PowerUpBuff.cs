/*
 * A stat buff with no behaviour beyond StatBuff; the factory picks it by reflection for a buff
 * named PowerUp.
 */
using QuaneRel.Db.Model.BuffSettings;
using UnityClient.Heroes.Models;

namespace UnityClient.AbilitySystem.Buffs.Impls
{
    public class PowerUpBuff : StatBuff
    {
        public PowerUpBuff(BasicBuffSettings settings, Hero hero, UnityParticle[] particles, int buffActivateAnimatorParameter)
            : base(settings, hero, particles, buffActivateAnimatorParameter)
        {
        }
    }
}
