/*
 * Builds the rogue's hero view from the "Rogue_match" prefab resource. On Initialize, after the
 * base setup, it passes its charging-effect handler and trail handler to the attack handler.
 */
namespace QuaneRel.Heroes.Views
{
	using UnityClient.Heroes.Views;
	using UnityClient.Heroes.Views.Handlers;
	using Uniject;

	public class RogueView : AbstractHeroView
	{
		private readonly RogueChargingAttackVFXHandler _vfxHandler;
		private readonly BaseTrailHandler _trailHandler;


		public RogueView(
			[Resource("GameEntities/Heroes/Rogue_match")] TestableGameObject obj,
			RogueChargingAttackVFXHandler vfxHandler,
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
