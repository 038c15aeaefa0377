/*
 * A cast effect particle with editor context-menu helpers that turn off play-on-awake on child
 * particle systems and cache those systems in the inherited _particles array.
 */
using UnityClient.AbilitySystem;
using UnityEngine;
using UnityClient;
using UnityClient.Heroes.Models;

namespace QuaneRel.Abilities
{
    public class CastParticle : UnityParticle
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
