/*
 * A sprint buff whose behaviour comes entirely from StatBuff.
 */
using QuaneRel.Db.Model.BuffSettings;
using UnityClient.Heroes.Models;

namespace UnityClient.AbilitySystem.Buffs.Impls
{
	public class SprintBuff : StatBuff
	{
		public SprintBuff(BasicBuffSettings settings, Hero hero, UnityParticle[] particles, int buffActivateAnimatorParameter) : base(settings, hero, particles, buffActivateAnimatorParameter)
		{
		}
	}
}
