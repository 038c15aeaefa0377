/*
 * Charging-attack effect limited to particle systems on or under the hero's "hunter:arrow_joint"
 * child. Configure must run before Start or Break, and Finish does the same as Break.
 */
using Uniject;
using UnityClient.Heroes.Views.Handlers;
using UnityEngine;

namespace QuaneRel.Heroes.Views
{
    public class HunterChargingAttackVFXHandler : IChargingVfxHandler
    {
        private ParticleSystem[] _vfxs;

        public void Configure(ITransform heroTr)
        {
            var vfxTransform = heroTr.FindChild("hunter:arrow_joint").ToUnityTransform();
            _vfxs = vfxTransform.GetComponentsInChildren<ParticleSystem>();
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
