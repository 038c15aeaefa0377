/*
 * A hit-effect particle with editor context-menu helpers. One turns off play-on-awake on the child
 * particle systems, and the other stores them in the inherited _particles array.
 */
using UnityClient.AbilitySystem;
using UnityEngine;

namespace QuaneRel.Abilities
{
    public class AbilityHitParticle : UnityParticle
    {
        [ContextMenu("Disable PlayOnAwake")]
        public void DisablePlayOnAwake()
        {
            var particles = GetComponentsInChildren<ParticleSystem>();

            foreach (var particle in particles)
            {
                particle.playOnAwake = false;
            }
        }

        [ContextMenu("Init particle array")]
        public void InitParticleArray()
        {
            var particles = GetComponentsInChildren<ParticleSystem>();
            _particles = particles;
        }

        /// <summary>
        /// An empty override, so the base class behaviour for this hook does not run for hit
        /// particles.
        /// </summary>
        protected override void AddParticleToPool()
        {
        }
    }
}
