/*
 * An explosion particle with editor context-menu helpers that disable play-on-awake on child
 * systems and copy them into the inherited _particles array.
 */
using UnityClient.AbilitySystem;
using UnityEngine;

namespace QuaneRel.Abilities
{
    public class ExplosionParticle : UnityParticle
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
    }
}
