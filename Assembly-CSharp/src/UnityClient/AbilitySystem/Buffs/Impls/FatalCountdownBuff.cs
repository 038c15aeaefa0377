/*
 * Attaches this buff's particles to the owner's bow rather than to the hero. The bow is found
 * under the first child of the hero's transform by the name archer:archer_bow. This expects
 * Particles to be non-null and that child to exist, and leaves deactivation to BasicBuff.
 */
using QuaneRel.Db.Model.BuffSettings;
using UnityClient.Heroes.Models;
using UnityEngine;

namespace UnityClient.AbilitySystem.Buffs.Impls
{
    public class FatalCountdownBuff : BasicBuff
    {
        public FatalCountdownBuff(BasicBuffSettings sharedSettings, Hero hero, UnityParticle[] particles, int buffActivateAnimatorParameter) 
            : base(sharedSettings, hero, particles, buffActivateAnimatorParameter)
        {

        }

        internal override void Activate()
        {
            var bow = Owner.Transform.ToUnityTransform().GetChild(0).FindChild("archer:archer_bow");
                foreach (var p in Particles)
                {
                    p.Launch(-1);
                    p.SetOwnerOrTarget(bow);
                }
                SimpleLogger.Logger.Log("bow " + bow.name);
                IsActive = true;
        }

        internal override void Deactivate()
        {
            base.Deactivate();
            SimpleLogger.Logger.Log();
        }
    }
}
