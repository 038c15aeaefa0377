/*
 * Client controller for a buff ability. Its particle is launched on activation, but unlike Aoe it
 * is released on deactivation only if the owner is dead, and reset does not touch it. The
 * protected constructor means only derived classes can create one.
 */
namespace UnityClient.AbilitySystem.Abilities
{
    using UnityEngine;

    public class Buff : BasicAbilityController
    {
        protected Buff(BasicAbilityModel model, UnityParticle particle):base(model,particle)
        {}

        protected override void Model_Activate()
        {
            if(Particle != null)
            {
                Particle.Launch(-1f);
            }
            else
            {
                // A missing particle is reported as an error here, whereas Aoe skips it silently.
                Debug.LogError("Particle = null");
            }
            SimpleLogger.Logger.Log("Owner " + Model.Owner.PlayerName + " activate " + Model.SharedSettings.DbEntity.Name);
        }

        protected override void Model_ActivationFinished()
        {
            SimpleLogger.Logger.Log("Owner " + Model.Owner.PlayerName + " finish activation " + Model.SharedSettings.DbEntity.Name);
        }

        protected override void Model_Deactivate()
        {
            // While the owner is alive, the particle keeps running after deactivation.
            if(Particle != null && Model.Owner.IsDead.Value)
            {
                Particle.Release();
            }
            SimpleLogger.Logger.Log("Owner " + Model.Owner.PlayerName + " deactivate " + Model.SharedSettings.DbEntity.Name);
        }

        protected override void Model_Reset()
        {
            SimpleLogger.Logger.Log("Owner " + Model.Owner.PlayerName + " reset " + Model.SharedSettings.DbEntity.Name);
        }
    }
}
