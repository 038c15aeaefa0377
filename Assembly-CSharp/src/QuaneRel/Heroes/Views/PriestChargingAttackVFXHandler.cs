/*
 * Starts and stops the particle systems under the child named "priest:priest_staff1" for a
 * charging attack. Configure must run before Start, Finish or Break, and Finish stops the effects
 * exactly as Break does.
 */
namespace QuaneRel.Heroes.Views
{
	using UnityClient.Heroes.Views.Handlers;
	using UnityEngine;

	public class PriestChargingAttackVFXHandler : IChargingVfxHandler
	{
		private ParticleSystem[] _vfxs;

		public void Configure(global::Uniject.ITransform heroTr)
		{
			var transform = heroTr.FindChild("priest:priest_staff1").ToUnityTransform();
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
