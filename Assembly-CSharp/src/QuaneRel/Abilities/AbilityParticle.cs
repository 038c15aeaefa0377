/*
 * An ability effect particle tagged with its ability id, with editor context-menu helpers that
 * disable play-on-awake on child systems and fill the inherited particle array.
 */
using UnityClient.AbilitySystem;
using UnityEngine;
using UnityClient;
using UnityClient.Heroes.Models;

namespace QuaneRel.Abilities
{
    public class AbilityParticle : UnityParticle
    {
        /// <summary>
        /// Set by AbilityParticleRepository right after the prefab is instantiated.
        /// </summary>
        public int AbilityId;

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
