/*
 * Controller for a targeted ability that does no particle work of its own. The particle is only
 * handed to the base class, and each of the four lifecycle overrides just logs the owner and the
 * ability name.
 */
namespace UnityClient.AbilitySystem.Abilities
{
    using UnityClient.AbilitySystem;
    using UnityEngine;

    public class TargetableAbility : BasicAbilityController
    {

        public TargetableAbility(BasicAbilityModel model, UnityParticle particle):base(model,particle)
        {
        }

        /// <summary>
        /// Activation has no visual effect here; it only produces the log entry.
        /// </summary>
        protected override void Model_Activate()
        {
            SimpleLogger.Logger.Log("Owner " + Model.Owner.PlayerName + " activate " + Model.SharedSettings.DbEntity.Name);
        }

        protected override void Model_ActivationFinished()
        {
            SimpleLogger.Logger.Log("Owner " + Model.Owner.PlayerName + " finish activation " + Model.SharedSettings.DbEntity.Name);
        }

        protected override void Model_Deactivate()
        {
            SimpleLogger.Logger.Log("Owner " + Model.Owner.PlayerName + " deactivate " + Model.SharedSettings.DbEntity.Name);
        }

        protected override void Model_Reset()
        {
            SimpleLogger.Logger.Log("Owner " + Model.Owner.PlayerName + " reset " + Model.SharedSettings.DbEntity.Name);
        }
    }
}
