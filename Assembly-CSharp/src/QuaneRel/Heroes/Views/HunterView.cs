/*
 * Hunter hero view. The constructor parents the arrow shoot point to the hero and makes it
 * ShootPoint. After the base setup, Initialize gives AttackHandler the hunter charging effect;
 * unlike ArcherView and KnightView, no trail handler is set.
 */
using Uniject;
using UnityClient.Heroes.Views;
using UnityClient.Heroes.Views.Handlers;
using UnityEngine;

namespace QuaneRel.Heroes.Views
{
    public class HunterView : AbstractHeroView
    {
        private readonly HunterChargingAttackVFXHandler _vfxHandler;

        public HunterView(
            [Resource("GameEntities/Heroes/Hunter_match")]
            TestableGameObject obj,
            [Resource("GameEntities/ThrowableObjects/ArrowShootPoint")]
            TestableGameObject arrowShootPoint,
            HunterChargingAttackVFXHandler vfxHandler)
            : base(obj)
        {
            _vfxHandler = vfxHandler;
            arrowShootPoint.transform.Parent = obj.transform;
            ShootPoint = arrowShootPoint.transform;
        }

        public override void Initialize()
        {
            base.Initialize();
            AttackHandler.ChargingVfxHandler = _vfxHandler;
        }
    }
}
