/*
 * Charging-attack effect that starts and stops every ParticleSystem on or under the hero's
 * transform. Configure must run before Start, and Finish does the same as Break.
 */
using Uniject;
using UnityClient.Heroes.Views.Handlers;
using UnityEngine;

namespace QuaneRel.Heroes.Views
{
    public class ArcherChargingAttackVFXHandler : IChargingVfxHandler
    {
        private ParticleSystem[] _vfxs;

        public void Configure(ITransform heroTr)
        {
            _vfxs = heroTr.ToUnityTransform().GetComponentsInChildren<ParticleSystem>();
        }

        public void Start()
        {
            PatricleUtils.StartParticles(_vfxs);
        }

        public void Finish()
        {
            Break();
        }

        public void Break()
        {
            PatricleUtils.StopParticles(_vfxs, true);
        }
    }
}
