/*
 * Targetable ability that plays a short visual effect in stages. Activation runs the base logic
 * and then looks up two child transforms of the particle. When activation finishes, the particle
 * is attached to the owner, launched, and released by a coroutine after VFX_DURATION seconds. Each
 * stage logs the owner's player name and the ability's database name.
 */
using UnityClient.AbilitySystem.Abilities;
using UnityEngine;
using SimpleLogger;
using System.Collections;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.AbilitySystem;
using System.Collections.Generic;
using QuaneRel.Heroes.Controllers;

namespace QuaneRel.Heroes.Abilities
{
    public class LightingAttack : TargetableAbility
    {
        private Transform _targetParticle;
        private Transform _nearParticle;

        /// <summary>
        /// Seconds between launching the particle and releasing it.
        /// </summary>
        private const float VFX_DURATION = 1f;

        public LightingAttack(BasicAbilityModel model, UnityParticle particle) : base(model, particle) 
        { }

        protected override void Model_Activate()
        {
			base.Model_Activate();
            // Particle is used without a null check here, so activation needs a particle.
            // FindChild returns null when no child has the given name.
            _targetParticle = Particle.transform.FindChild("Target");
            _nearParticle = Particle.transform.FindChild("Near");
            Logger.Log("Owner " + Model.Owner.PlayerName + " activate "
                + Model.SharedSettings.DbEntity.Name);
        }
			
        protected override void Model_ActivationFinished()
        {
            Particle.SetOwnerOrTarget(Model.Owner.Transform.ToUnityTransform());
            Particle.Launch();
            // The coroutine runs on the particle's MonoBehaviour, so disabling or destroying that
            // object before the delay ends stops it before the release.
            Particle.StartCoroutine(ReleaseParticle());
            Logger.Log("Owner " + Model.Owner.PlayerName + " finish activation "
                + Model.SharedSettings.DbEntity.Name);
		}

        IEnumerator ReleaseParticle()
        {
            // With VFX_DURATION at 1, the release happens one second after Launch.
            yield return new WaitForSeconds(VFX_DURATION);
            Particle.Release();
            Logger.Log("Owner " + Model.Owner.PlayerName + " release particles in ability "
                + Model.SharedSettings.DbEntity.Name);
        }
    }
}
