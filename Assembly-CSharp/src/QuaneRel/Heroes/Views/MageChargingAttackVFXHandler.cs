/*
 * Plays and stops the particle effects under the child named "mage:staff_bone" during a charging
 * attack. Configure must run first: it finds that child by name and collects its particle systems
 * once. Start, Finish and Break then act on that array, and Finish stops the effects exactly as
 * Break does.
 */
namespace QuaneRel.Heroes.Views
{
    using UnityClient.Heroes.Views.Handlers;
    using UnityEngine;

    public class MageChargingAttackVFXHandler : IChargingVfxHandler
    {
        private ParticleSystem[] _vfxs;

        public void Configure(global::Uniject.ITransform heroTr)
        {
            var transform = heroTr.FindChild("mage:staff_bone").ToUnityTransform();
            _vfxs = transform.GetComponentsInChildren<ParticleSystem>();
        }

        public void Start()
        {
            _vfxs.StartParticles();
        }

        public void Finish()
        {
            Break();
        }

        public void Break()
        {
            _vfxs.StopParticles(true);
        }
    }
}
