/*
 * A buff that, on activation, copies ChargeTimeAddK from each stat-change effect in its settings
 * into the owner's AttackPowerHandler, and puts the factor back to 1 on deactivation.
 */
using QuaneRel.Db.Model.BuffSettings;
using QuaneRel.Db.Model.EffectSettings;
using UnityClient.Heroes.Models;

namespace UnityClient.AbilitySystem.Buffs.Impls
{
	public class StatBuff : BasicBuff
	{
		private float _speedAddK;
		private float _chargeTimeAddK;

		public StatBuff(BasicBuffSettings settings, Hero hero, UnityParticle[] particles, int buffActivateAnimatorParameter) : base(settings, hero, particles, buffActivateAnimatorParameter)
		{
		}

		internal override void Activate()
		{
			if (Owner.IsLocal)
			{
				SimpleLogger.Logger.Log<StatBuff>("Stat buff activate");
			}
			base.Activate();
			// Each StatsChangeEffectSettings overwrites the factor, so when there are several, the
			// last one wins; other effect types are skipped.
			foreach (var attachedEffectSettingse in SharedSettings.Effects)
			{
				var eff = attachedEffectSettingse as StatsChangeEffectSettings;
				if (eff == null)
				{
					continue;
				}
				_chargeTimeAddK = eff.ChargeTimeAddK;
				// This is an assignment, not an addition, so stacked activations do not add up.
				Owner.AttackPowerHandler.AdditionalChargeTimeAdd = _chargeTimeAddK;
				if (Owner.IsLocal)
				{
					SimpleLogger.Logger.Log<StatBuff>("Owner " + Owner.PlayerName + " activate " + SharedSettings.Name + ", SharedSettings.Stacking = " + SharedSettings.Stacking + ", _chargeTimeAddK = " + _chargeTimeAddK);
				}
			}
		}

		internal override void Deactivate()
		{
			base.Deactivate();
			// The factor is reset to 1, which leaves the charge time unchanged.
			Owner.AttackPowerHandler.AdditionalChargeTimeAdd = 1f;
		}
	}
}
