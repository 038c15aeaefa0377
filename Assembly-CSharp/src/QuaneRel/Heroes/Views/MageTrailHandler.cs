/*
 * Mage trail effect that drives one particle system, "vfx_slash" under "mage:staff_bone".
 * Configure collects it and stops it.
 */
using System.Collections.Generic;
using Uniject;
using UnityClient.Heroes.Views.Handlers;
using UnityEngine;

namespace QuaneRel.Heroes.Views
{
    public class MageTrailHandler : ITrailHandler
    {
        private List<ParticleSystem> _trails;

        public void Configure(ITransform heroTr)
        {
            _trails = new List<ParticleSystem>();
            var staff = heroTr.ToUnityTransform().FindChild("mage:staff_bone");
            _trails.Add(staff.FindChild("vfx_slash").GetComponent<ParticleSystem>());
            Stop();
        }

        /// <summary>
        /// Stops before playing so that each strike restarts the trail; strikeId is not used.
        /// </summary>
        public void Start(int strikeId)
        {
            Stop();
            foreach (var trail in _trails)
                trail.Play();
        }

        public void Stop()
        {
            foreach (var trail in _trails)
                trail.Stop();
        }
    }
}
