/*
 * Builds the priest's hero view from its prefab and attaches a separately loaded shoot-point
 * object under the hero. It also looks up a HeroRay component among the hero's children.
 * Initialize runs the base setup, then gives the attack handler the charging-effect handler, the
 * trail handler and that ray.
 */
namespace QuaneRel.Heroes.Views
{
	using UnityClient.Heroes.Views.Handlers;
	using Uniject;
	using UnityClient.Heroes.Views;
	using UnityEngine;

	public class PriestView : AbstractHeroView
	{
		private readonly PriestChargingAttackVFXHandler _vfxHandler;
		private readonly BaseTrailHandler _trailHandler;
		private readonly HeroRay _ray;


		public PriestView(
			[Resource("GameEntities/Heroes/Priest_match")] TestableGameObject obj,
			[Resource("GameEntities/ThrowableObjects/BallShootPoint")] TestableGameObject ballShootPoint,
			PriestChargingAttackVFXHandler vfxHandler,
			BaseTrailHandler trailHandler)
			: base(obj)
		{
			_vfxHandler = vfxHandler;
			_trailHandler = trailHandler;

			ballShootPoint.transform.Parent = obj.transform;
            ShootPoint = ballShootPoint.transform;
            // GetComponentInChildren returns null when no HeroRay exists, and Initialize passes
            // that null on to the attack handler.
            _ray = obj.transform.ToUnityTransform().GetComponentInChildren<HeroRay>();
		}

		public override void Initialize()
		{
			base.Initialize();
			AttackHandler.ChargingVfxHandler = _vfxHandler;
			AttackHandler.TrailVfxHandler = _trailHandler;
            AttackHandler.Ray = _ray;
		}
	}
}
