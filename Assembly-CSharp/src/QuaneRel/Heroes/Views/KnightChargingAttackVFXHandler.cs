/*
 * Charging-attack effect on the "knight:sword_bone" child, made of particle systems and a
 * UV-animated mesh. It is hidden by Configure, shown by Start and hidden again by Break or Finish,
 * so Configure must come first.
 */
using System;
using System.Collections.Generic;
using Uniject;
using UnityClient.Heroes.Views.Handlers;
using UnityEngine;

namespace QuaneRel.Heroes.Views
{
    public class KnightChargingAttackVFXHandler : IChargingVfxHandler
    {
        private ParticleSystem[] _vfxs;
        private UVTextureAnimator _uvTextureAnimator;
        private MeshRenderer _renderer;

        public void Configure(ITransform heroTr)
        {
            var vfxTransform = heroTr.FindChild("knight:sword_bone").ToUnityTransform();
            _vfxs = vfxTransform.GetComponentsInChildren<ParticleSystem>();

            // Particle systems whose name contains "trail" are left out, so Start and Break never
            // touch them.
            var vfxList = new List<ParticleSystem>(_vfxs);
            vfxList.RemoveAll(fx => fx.name.Contains("trail"));
            _vfxs = vfxList.ToArray();

            // Uses the first UVTextureAnimator and MeshRenderer found under the bone, and both
            // must exist.
            _uvTextureAnimator = vfxTransform.GetComponentInChildren<UVTextureAnimator>();
            _renderer = vfxTransform.GetComponentInChildren<MeshRenderer>();
            _renderer.enabled = false;
            _uvTextureAnimator.Enabled = false;
        }

        public void Start()
        {
            _uvTextureAnimator.Enabled = true;
            _renderer.enabled = true;
            PatricleUtils.StartParticles(_vfxs);
        }

        public void Finish()
        {
            Break();
        }

        public void Break()
        {
            _renderer.enabled = false;
            _uvTextureAnimator.Enabled = false;
            PatricleUtils.StopParticles(_vfxs, true);
        }
    }
}
