/*
 * A particle effect whose editor context-menu command clears play-on-awake on child particle
 * systems; GetComponentsInChildren without arguments skips inactive objects.
 */
using UnityClient.AbilitySystem;
using UnityEngine;
using UnityClient;
using UnityClient.Heroes.Models;

namespace QuaneRel.Abilities
{
    public class BoneParticle : UnityParticle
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
    }
}
