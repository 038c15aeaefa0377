/*
 * A warrior buff that reads its first effect as GradualHPEffectSettings and checks each element's
 * HP threshold against the fraction of health the owner has lost, logging the matches.
 */
using QuaneRel.Db.Model.BuffSettings;
using QuaneRel.Db.Model.EffectSettings;
using UnityClient.Heroes.Models;

namespace UnityClient.AbilitySystem.Buffs.Impls
{
	public class WarriorSpecialBuff : BasicBuff
	{
		private float _speedAddK;

		public WarriorSpecialBuff(BasicBuffSettings settings, Hero hero, UnityParticle[] particles, int buffActivateAnimatorParameter) : base(settings, hero, particles, buffActivateAnimatorParameter)
		{
		}

		internal override void Activate()
		{
			SimpleLogger.Logger.Log<WarriorSpecialBuff>("WarriorSpecialBuff activate");
			base.Activate();
			// Effects[0] must be a GradualHPEffectSettings; otherwise the as-cast yields null and
			// the loop below throws.
			var gradHpEffectSetttings = SharedSettings.Effects[0] as GradualHPEffectSettings;
			foreach (var element in gradHpEffectSetttings.Elements)
			{
				// The float casts give a fraction: 30 of 100 HP gives 0.3, so 0.7 has been lost;
				// that matches an element with HP 0.8 but not one with HP 0.5.
				float hp = (float) Owner.Hp.Value / (float) Owner.InitialHP;
				if ((1 - hp) <= element.HP)
				{
					var statEffect = element.Effect as StatsChangeEffectSettings;
					SimpleLogger.Logger.Log<WarriorSpecialBuff>("Owner " + Owner.PlayerName + " activate " + SharedSettings.Name + ", SharedSettings.Stacking = " + SharedSettings.Stacking + ", _speedAddK = " + _speedAddK + ", Owner.AdditionalSpeedK = " + Owner.AdditionalSpeedK);
				}
			}
		}

		internal override void Deactivate()
		{
			base.Deactivate();
			SimpleLogger.Logger.Log("Owner " + Owner.PlayerName + " activate " + SharedSettings.Name + ", SharedSettings.Stacking = " + SharedSettings.Stacking + ", _speedAddK = " + _speedAddK + ", Owner.AdditionalSpeedK = " + Owner.AdditionalSpeedK);
		}
	}
}
