/*
 * Drives the client visuals of an area ability. On activation it starts the optional particle and
 * binds it to the owner's transform, and on reset it releases that particle. Every lifecycle hook
 * logs the owner and the ability name.
 */
namespace UnityClient.AbilitySystem.Abilities
{
    using UnityEngine;

    public class Aoe : BasicAbilityController
    {
        public Aoe(BasicAbilityModel model, UnityParticle particle):base(model, particle)
        {

        }

        /// <summary>
        /// Launch runs before SetOwnerOrTarget, so the particle is bound to the owner only once it
        /// has started. A null particle skips both calls but is still logged.
        /// </summary>
        protected override void Model_Activate()
        {
            if(Particle != null)
            {
                Particle.Launch(5f);
                Particle.SetOwnerOrTarget(Model.Owner.Transform.ToUnityTransform());
            }
            SimpleLogger.Logger.Log("Owner "+Model.Owner.PlayerName + " activate " + Model.SharedSettings.DbEntity.Name);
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
            if(Particle != null)
            {
                Particle.Release();
            }
            SimpleLogger.Logger.Log("Owner " + Model.Owner.PlayerName + " reset " + Model.SharedSettings.DbEntity.Name);
        }
    }
}
