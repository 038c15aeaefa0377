/*
 * A poison buff that shows its particles on the hero in place of the base class behaviour.
 * Activate launches each particle and attaches it to the owner's transform, and Deactivate
 * releases them. Both methods set IsActive themselves and skip the particle work when Particles is
 * null.
 */
using QuaneRel.Db.Model.BuffSettings;
using UnityClient.Heroes.Models;

namespace UnityClient.AbilitySystem.Buffs.Impls
{
    public class DeadlyPoisonBuff : BasicBuff
    {
        public DeadlyPoisonBuff(BasicBuffSettings sharedSettings, Hero hero, UnityParticle[] particles, int buffActivateAnimatorParameter)
            : base(sharedSettings, hero, particles, buffActivateAnimatorParameter)
        {
        }

        internal override void Activate()
        {
            IsActive = true;
            if(Particles != null)
            {
                foreach(var p in Particles)
                {
                    p.Launch(-1);
                    p.SetOwnerOrTarget(Owner.Transform.ToUnityTransform());
                }
            }
        }

        internal override void Deactivate()
        {
            IsActive = false;
            if(Particles != null)
            {
                foreach(var p in Particles)
                {
                    p.Release();
                }
            }
        }
    }
}
