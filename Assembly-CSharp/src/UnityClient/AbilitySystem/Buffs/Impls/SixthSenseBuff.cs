/*
 * A sixth-sense buff that takes two nested particles from the first particle. It launches the
 * start particle at once and the buff particle with DELAY, then releases both on deactivation.
 */
using QuaneRel.Db.Model.BuffSettings;
using UnityClient.Heroes.Models;

namespace UnityClient.AbilitySystem.Buffs.Impls
{
	public class SixthSenseBuff : BasicBuff
	{
		private const double DELAY = 0.5;
		private UnityParticle _startParticle;
		private UnityParticle _buffParticle;

		public SixthSenseBuff(BasicBuffSettings sharedSettings, Hero hero, UnityParticle[] particles, int buffActivateAnimatorParameter) : base(sharedSettings, hero, particles, buffActivateAnimatorParameter)
		{
		}

		internal override void Activate()
		{
			var p = Particles[0];
			SimpleLogger.Logger.Log("Main particle name " + p.name);
			// Child 1 is the start particle and child 0 the buff particle; both are looked up
			// again on every activation.
			_startParticle = p.CachedTr.GetChild(1).GetComponent<UnityParticle>();
			SimpleLogger.Logger.Log("startParticle name " + _startParticle.name);
			_buffParticle = p.CachedTr.GetChild(0).GetComponent<UnityParticle>();
			SimpleLogger.Logger.Log("buffParticle " + _buffParticle.name);
			_startParticle.Launch();
			p.SetOwnerOrTarget(Owner.Transform.ToUnityTransform());
			_buffParticle.Launch(DELAY);
			IsActive = true;
		}

		internal override void Deactivate()
		{
			// Relies on the fields that Activate assigned.
			base.Deactivate();
			_startParticle.Release();
			_buffParticle.Release();
		}
	}
}
