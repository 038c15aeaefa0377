/*
 * Builds the monk's hero view from the "Monk_match" prefab resource. On Initialize, after the base
 * initialization has run, it hands its charging-effect handler and trail handler to the attack
 * handler.
 */
namespace QuaneRel.Heroes.Views
{
	using Uniject;
	using UnityClient.Heroes.Views;
	using UnityClient.Heroes.Views.Handlers;
	using UnityEngine.UI;

	public class MonkView : AbstractHeroView
	{
		private readonly MonkChargingAttackVFXHandler _vfxHandler;
		private readonly BaseTrailHandler _trailHandler;


		public MonkView(
			[Resource("GameEntities/Heroes/Monk_match")] TestableGameObject obj,
			MonkChargingAttackVFXHandler vfxHandler,
			BaseTrailHandler trailHandler)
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
