/*
 * Runs two sets of charging-attack particles together, taken from the children named
 * "Charging_Rogue_left" and "Charging_Rogue_right". Configure collects both arrays once and must
 * run before the other methods. Start starts both sets, while Finish and Break stop both, left
 * first.
 */
namespace QuaneRel.Heroes.Views
{
	using UnityClient.Heroes.Views.Handlers;
	using UnityEngine;

	public class RogueChargingAttackVFXHandler : IChargingVfxHandler
	{
		private ParticleSystem[] _vfxsLeft;
		private ParticleSystem[] _vfxsRight;

		public void Configure(global::Uniject.ITransform heroTr)
		{
			var left = heroTr.FindChild("Charging_Rogue_left").ToUnityTransform();
			var right = heroTr.FindChild("Charging_Rogue_right").ToUnityTransform();
			_vfxsLeft = left.GetComponentsInChildren<ParticleSystem>();
			_vfxsRight = right.GetComponentsInChildren<ParticleSystem>();
		}

		public void Start()
		{
			_vfxsLeft.StartParticles();
			_vfxsRight.StartParticles();
		}

		public void Finish()
		{
			Break();
		}

		public void Break()
		{
			_vfxsLeft.StopParticles(true);
			_vfxsRight.StopParticles(true);
		}
	}
}
