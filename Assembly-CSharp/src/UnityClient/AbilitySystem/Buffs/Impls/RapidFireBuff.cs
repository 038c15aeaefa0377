/*
 * A rapid-fire buff that launches each of its particles and attaches it to a finger bone found
 * under the hero's first child. Deactivation uses the base logic and then logs the owner and the
 * buff name.
 */
using QuaneRel.Db.Model.BuffSettings;
using QuaneRel.Db.Model.EffectSettings;
using UnityClient.Heroes.Models;
using UnityEngine;

namespace UnityClient.AbilitySystem.Buffs.Impls
{
	public class RapidFireBuff : BasicBuff
	{
		public RapidFireBuff(BasicBuffSettings settings, Hero hero, UnityParticle[] particles, int buffActivateAnimatorParameter) : base(settings, hero, particles, buffActivateAnimatorParameter)
		{
		}

		internal override void Activate()
		{
			foreach (var particle in Particles)
			{
				particle.Launch();
				// The bone is looked up under child 0 of the hero transform, so it depends on that
				// hierarchy.
				particle.SetOwnerOrTarget(Owner.Transform.ToUnityTransform().GetChild(0).FindChild("archer:MiddleFinger2_R"));
			}
			foreach (var attachedEffectSettingse in SharedSettings.Effects)
			{
				var eff = attachedEffectSettingse as StatsChangeEffectSettings;
				if (eff == null)
				{
					continue;
				}
			}
			// IsActive is set without calling base.Activate.
			IsActive = true;
		}

		internal override void Deactivate()
		{
			base.Deactivate();
			SimpleLogger.Logger.Log("Owner " + Owner.PlayerName + " deactivate " + SharedSettings.Name);
		}
	}
}
