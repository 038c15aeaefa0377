/*
 * Archer hero view. The constructor parents the arrow shoot point to the hero and makes it
 * ShootPoint. After the base setup, Initialize gives AttackHandler the archer charging effect and
 * the trail handler.
 */
using Uniject;
using UnityClient.Heroes.Views;
using UnityClient.Heroes.Views.Handlers;
using UnityEngine;

namespace QuaneRel.Heroes.Views
{
    public class ArcherView : AbstractHeroView
    {
        private readonly ArcherChargingAttackVFXHandler _vfxHandler;
        private readonly BaseTrailHandler _trailHandler;

        public ArcherView([Resource("GameEntities/Heroes/Archer_match")] TestableGameObject obj, [Resource("GameEntities/ThrowableObjects/ArrowShootPoint")] TestableGameObject arrowShootPoint, ArcherChargingAttackVFXHandler vfxHandler, BaseTrailHandler trailHandler)
            : base(obj)
        {
            _vfxHandler = vfxHandler;
            _trailHandler = trailHandler;
            arrowShootPoint.transform.Parent = obj.transform;
            ShootPoint = arrowShootPoint.transform;
        }

        public override void Initialize()
        {
            base.Initialize();
            AttackHandler.ChargingVfxHandler = _vfxHandler;
            AttackHandler.TrailVfxHandler = _trailHandler;
        }
    }
}
