/*
 * Knight hero view with no shoot point. The constructor only stores its handlers, and after the
 * base setup Initialize gives AttackHandler the knight charging effect and the trail handler.
 */
using Uniject;
using UnityClient.Heroes.Views;
using UnityClient.Heroes.Views.Handlers;
using UnityEngine;

namespace QuaneRel.Heroes.Views
{
    public class KnightView : AbstractHeroView
    {
        private readonly KnightChargingAttackVFXHandler _vfxHandler;
        private readonly BaseTrailHandler _trailHandler;


        public KnightView([Resource("GameEntities/Heroes/Knight_matchNew")] TestableGameObject obj, KnightChargingAttackVFXHandler vfxHandler, BaseTrailHandler trailHandler)
            : base(obj)
        {
            _vfxHandler = vfxHandler;
            _trailHandler = trailHandler;
        }

        public override void Initialize()
        {
            base.Initialize();
            AttackHandler.ChargingVfxHandler = _vfxHandler;
            AttackHandler.TrailVfxHandler = _trailHandler;
        }
    }
}
