using QuaneRel.Db.Model.BuffSettings;
using UnityClient.Heroes.Models;

namespace UnityClient.AbilitySystem.Buffs
{
    /// <summary>
    /// Client view of a buff on a hero; the plain buff plays its particles on the owner while
    /// active. Buffs with their own look derive from it in Impls.
    /// </summary>
    public class BasicBuff
    {
        public BasicBuff(BasicBuffSettings sharedSettings, Hero owner, UnityParticle[] particles, int buffActivateAnimatorParameter)
        {
            SharedSettings = sharedSettings;
            Owner = owner;
            Particles = particles;
            BuffActivateAnimatorParameter = buffActivateAnimatorParameter;
        }

        public BasicBuffSettings SharedSettings { get; private set; }

        /// <summary>
        /// Animator value for the buff animation; 0 means the buff has none.
        /// </summary>
        public int BuffActivateAnimatorParameter { get; private set; }

        public bool IsActive { get; protected set; }

        protected Hero Owner { get; private set; }

        protected UnityParticle[] Particles { get; private set; }

        /// <summary>
        /// The particles play until the buff is deactivated.
        /// </summary>
        internal virtual void Activate()
        {
            if (Particles != null)
            {
                foreach (var particle in Particles)
                {
                    particle.Launch(-1);
                    particle.SetOwnerOrTarget(Owner.Transform.ToUnityTransform());
                }
            }
            IsActive = true;
        }

        internal virtual void Deactivate()
        {
            if (Particles != null)
            {
                foreach (var particle in Particles)
                {
                    particle.Release();
                }
            }
            IsActive = false;
        }
    }
}
