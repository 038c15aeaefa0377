/*
 * A stun buff that sets the owner's Stunned flag after the base activation and clears it after the
 * base deactivation.
 */
using QuaneRel.Db.Model.BuffSettings;
using UnityClient.Heroes.Models;

namespace UnityClient.AbilitySystem.Buffs.Impls
{
	public class StunBuff : BasicBuff
	{
		public StunBuff(BasicBuffSettings settings, Hero hero, UnityParticle[] particles, int buffActivateAnimatorParameter) : base(settings, hero, particles, buffActivateAnimatorParameter)
		{
		}

		internal override void Activate()
		{
			base.Activate();
			SimpleLogger.Logger.Log();
			Owner.Stunned = true;
		}

		internal override void Deactivate()
		{
			base.Deactivate();
			SimpleLogger.Logger.Log();
			Owner.Stunned = false;
		}
	}
}
