/*
 * A buff effect particle with editor context-menu helpers that disable play-on-awake on child
 * systems and store them in the inherited particle array. Its pool-adding hook is overridden with
 * an empty body, so the base behaviour there does not run.
 */
using UnityClient.AbilitySystem;
using UnityEngine;
using UnityClient;
using UnityClient.Heroes.Models;

namespace QuaneRel.Abilities
{
    public class BuffParticle : UnityParticle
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

        protected override void AddParticleToPool()
        {
        }
    }
}
