/*
 * Mage hero view. The constructor mounts the ball shoot point on the staff bone, 0.3 units up its
 * local axis, and makes it ShootPoint. After the base setup, Initialize gives AttackHandler the
 * mage charging effect and the mage trail handler.
 */
using Uniject;
using UnityClient.Heroes.Views;
using UnityClient.Heroes.Views.Handlers;
using UnityEngine;

namespace QuaneRel.Heroes.Views
{
    public class MageView : AbstractHeroView
    {
        private readonly MageChargingAttackVFXHandler _vfxHandler;
        private readonly MageTrailHandler _trailHandler;

        public MageView(
        [Resource("GameEntities/Heroes/Mage_match")]
            TestableGameObject obj, 
            [Resource("GameEntities/ThrowableObjects/BallShootPoint")]
            TestableGameObject ballShootPoint,
            MageChargingAttackVFXHandler vfxHandler, 
            MageTrailHandler trailHandler)
            : base(obj)
        {
            _vfxHandler = vfxHandler;
            _trailHandler = trailHandler;
            var mageBone = obj.transform.FindChild("mage:staff_bone");
            // If the staff bone is missing, the constructor only logs an error and leaves
            // ShootPoint unset.
            if (mageBone != null)
            {
                ballShootPoint.transform.Parent = mageBone;
                ballShootPoint.transform.LocalPosition = Vector3.up*0.3f;
                ShootPoint = ballShootPoint.transform;
            }
            else
            {
                Debug.LogError("Mage staff bone = NULL");
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            AttackHandler.ChargingVfxHandler = _vfxHandler;
            AttackHandler.TrailVfxHandler = _trailHandler;
        }
    }
}
