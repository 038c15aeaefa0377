/*
 * Fires three staggered arrows and moves named effect pieces onto the shooter's rig. Activation
 * finds bones on the owner and pieces under the particle, then parents the bow, hand and wind
 * pieces to the bow, a finger bone and the owner root. When activation finishes, a coroutine fires
 * three arrows 0.2 seconds apart and attaches one arrow piece to each. After VFX_DURATION more
 * seconds, Release puts every piece back under the particle and releases it. The transform fields
 * are set by activation and read by the coroutine and Release, so activation must come first.
 */
using UnityClient.AbilitySystem;
using UnityClient.AbilitySystem.Abilities;
using UnityEngine;
using SimpleLogger;
using UnityClient.GameMatch.ShootSystem;
using QuaneRel.Heroes.Controllers;
using System.Collections.Generic;
using System.Collections;

namespace QuaneRel.Heroes.Abilities
{
    public class RapidFire : TargetShootingAbility
    {
        /// <summary>
        /// Bones on the owner's model; the bow and hand effect pieces are attached to them. They
        /// are looked up again on each activation.
        /// </summary>
        private Transform _bow;
        private Transform _hand;
        private Transform _body;

        /// <summary>
        /// Named child pieces of the particle. They are moved onto the owner or the arrows, and
        /// Release moves them back under the particle.
        /// </summary>
        private Transform _bowPart;
        private Transform _handPart;
        private Transform _windPart;
        private Transform _arrowPart1;
        private Transform _arrowPart2;
        private Transform _arrowPart3;

        /// <summary>
        /// Seconds the coroutine waits after the third arrow before calling Release.
        /// </summary>
        private const float VFX_DURATION = 2f;

        public RapidFire(BasicAbilityModel model, UnityParticle particle, HeroShootHandler heroShootHandler)
            : base(model, particle, heroShootHandler) { }

        protected override void Model_Activate()
        {
            base.Model_Activate();
            // These bone names must exist on the owner's model for the reparenting below to have
            // targets.
            _body = Model.Owner.Transform.FindChild("archer:archer").ToUnityTransform();
            _bow = Model.Owner.Transform.FindChild("archer:archer_bow").ToUnityTransform();
            _hand = Model.Owner.Transform.FindChild("archer:MiddleFinger2_R").ToUnityTransform();

            // Each piece name must exist under the particle; the reparenting and Release use these
            // fields directly, without null checks.
            _bowPart = Particle.FindChild("archer_rapidfire_bow");
            _handPart = Particle.FindChild("archer_rapidfire_hand");
            _windPart = Particle.FindChild("archer_rapidfire_wind");
            _arrowPart1 = Particle.FindChild("archer_rapidfire_arrow1");
            _arrowPart2 = Particle.FindChild("archer_rapidfire_arrow2");
            _arrowPart3 = Particle.FindChild("archer_rapidfire_arrow3");

            // Zeroing local position and rotation after reparenting snaps each piece onto its new
            // parent's origin and orientation.
            _bowPart.parent = _bow;
            _bowPart.localPosition = Vector3.zero;
            _bowPart.localRotation = Quaternion.identity;

            _handPart.parent = _hand;
            _handPart.localPosition = Vector3.zero;
            _handPart.localRotation = Quaternion.identity;

            _windPart.parent = Model.Owner.Transform.ToUnityTransform();
            _windPart.localPosition = Vector3.zero;
            _windPart.localRotation = Quaternion.identity;

            Logger.Log("Owner " + Model.Owner.PlayerName + " activate "
                + Model.SharedSettings.DbEntity.Name);
        }

        /// <summary>
        /// The whole particle is attached to the owner and launched before Shoot starts the arrow
        /// sequence.
        /// </summary>
        protected override void Model_ActivationFinished()
        {
            Particle.SetOwnerOrTarget(Model.Owner.Transform.ToUnityTransform());
            Particle.Launch();
            Shoot();
            Logger.Log("Owner " + Model.Owner.PlayerName + " finish activation "
                + Model.SharedSettings.DbEntity.Name);
        }

        /// <summary>
        /// The arrows are created over time inside the coroutine, so no throwable exists yet to
        /// return and the method returns null.
        /// </summary>
        protected IThrowable Shoot()
        {
            // The coroutine runs on the particle's MonoBehaviour; disabling or destroying that
            // object stops it, and Release then never runs.
            Particle.StartCoroutine(ShootArrows());
            return null;
        }

        IEnumerator ShootArrows()
        {
            // Each shot goes through the owner's ShootManager with the Arrow type and 0f. The
            // arrow piece then follows the returned arrow's transform.
            var arrow = Model.Owner.ShootManager.Shoot(ThrowableObjectType.Arrow, 0f);
            _arrowPart1.parent = arrow.Transform.ToUnityTransform();
            _arrowPart1.localPosition = Vector3.zero;

            // The two 0.2-second waits make the shots fire at 0, 0.2 and 0.4 seconds after the
            // coroutine starts.
            yield return new WaitForSeconds(0.2f);

            var arrow1 = Model.Owner.ShootManager.Shoot(ThrowableObjectType.Arrow, 0f);
            _arrowPart2.parent = arrow1.Transform.ToUnityTransform();
            _arrowPart2.localPosition = Vector3.zero;
            
            yield return new WaitForSeconds(0.2f);

            var arrow2 = Model.Owner.ShootManager.Shoot(ThrowableObjectType.Arrow, 0f);
            _arrowPart3.parent = arrow2.Transform.ToUnityTransform();
            _arrowPart3.localPosition = Vector3.zero;

            // The pieces stay on the arrows for 2 more seconds, so Release runs 0.4 + 2 = 2.4
            // seconds after the first shot.
            yield return new WaitForSeconds(VFX_DURATION);
            Release();
        }

        /// <summary>
        /// Undoes the reparenting done by activation and the coroutine. Each piece goes back under
        /// the particle at zero local position before the particle itself is released.
        /// </summary>
        private void Release()
        {
            _arrowPart1.parent = Particle.transform;
            _arrowPart1.localPosition = Vector3.zero;
            _arrowPart2.parent = Particle.transform;
            _arrowPart2.localPosition = Vector3.zero;
            _arrowPart3.parent = Particle.transform;
            _arrowPart3.localPosition = Vector3.zero;

            _bowPart.parent = Particle.transform;
            _bowPart.localPosition = Vector3.zero;
            _handPart.parent = Particle.transform;
            _handPart.localPosition = Vector3.zero;
            _windPart.parent = Particle.transform;
            _windPart.localPosition = Vector3.zero;

            // Since the pieces are back under the particle by now, they are released with it
            // rather than left on the arrows, bones or owner.
            Particle.Release();
            Logger.Log("Owner " + Model.Owner.PlayerName + " release particles in ability "
                + Model.SharedSettings.DbEntity.Name);
        }
    }
}
