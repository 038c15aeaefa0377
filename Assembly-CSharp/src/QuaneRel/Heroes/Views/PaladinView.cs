/*
 * Builds the paladin's hero view from the "Paladin_match" prefab resource. On Initialize, it runs
 * the base initialization first and then gives the attack handler this hero's charging-effect
 * handler and trail handler.
 */
namespace QuaneRel.Heroes.Views
{
	using UnityClient.Heroes.Views;
	using UnityClient.Heroes.Views.Handlers;
	using UnityEngine.UI;
	using Uniject;

	public class PaladinView : AbstractHeroView
	{
		private readonly PaladinChargingAttackVFXHandler _vfxHandler;
		private readonly BaseTrailHandler _trailHandler;

		public PaladinView(
			[Resource("GameEntities/Heroes/Paladin_match")] TestableGameObject obj,
			PaladinChargingAttackVFXHandler vfxHandler,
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
