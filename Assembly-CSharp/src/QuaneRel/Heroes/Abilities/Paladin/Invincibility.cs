/*
 * Paladin buff that, when given a particle, sets the model's shared casting time to 1100. On
 * deactivation it stops the particle only if the owner is dead.
 */
using QuaneRel.Abilities;
using QuaneRel.Db.Model.EffectSettings;
using UnityClient.AbilitySystem;
using UnityClient.AbilitySystem.Abilities;

namespace QuaneRel.Heroes.Abilities.Paladin
{
	public class Invincibility : Buff
	{
		public Invincibility(BasicAbilityModel model, UnityParticle particle) : base(model, particle)
		{
			if (particle != null)
			{
				model.SharedSettings.CastingTime = (EffectFloat)1100f;
			}
		}

		protected override void Model_Deactivate ()
		{
            // For a living owner this method does nothing at all.
            if (Particle != null && Model.Owner.IsDead.Value)
            {
                Particle.Stop();
            }

			// No base.Model_Deactivate();
		}
	}
}
