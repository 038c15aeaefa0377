/*
 * Works out the coin price of a talent's next level for display, and on upgrade buys that level
 * through a purchase processor, upgrading the talent only when the purchase reports success.
 * ConfigureUnlocked and ConfigureLocked set UpgradePrice before the base configuration runs.
 * Upgrade guards on the talent's availability and then calls Do. Do posts a tap message, resolves
 * a processor from the kernel, attaches its subscriptions and only then calls Buy. Between Buy and
 * the processor's first result, _disposable holds both the processor and its subscriptions.
 */
using System;
using QuaneRel.UI.Menu.Tiers;
using QuaneRel.Utils;
using Logic.Store;
using Ninject;
using Ninject.Syntax;
using SimpleLogger;
using UnityClient.Common;
using UnityClient.Messaging;
using EZData;
using UniRx;
using QuaneRel.Db.Model.Entities.Static;

namespace QuaneRel.Talents {
	public class UpgradeTalentPopup : TalentInfoPopup, ICommand {
		private readonly IKernel _kernel;
		private readonly CompositeDisposable _disposable = new CompositeDisposable();

		public UpgradeTalentPopup(IKernel kernel,
			TalentService talentService) : base (talentService) {
			_kernel = kernel;
		}

		public override void ConfigureUnlocked(Db.Model.Entities.UserAbility userAbility) {
			var staticAbility = _talentService.GetTalentEntity(userAbility);

			// A talent with no next level shows a price of zero. Otherwise the price is the coin
			// cost of the level after the user's current one, and it is set before the base call
			// runs.
			UpgradePrice = !staticAbility.HasNextLevel(userAbility) ? 0 : staticAbility.NextLevel(userAbility).CoinsCost;
			base.ConfigureUnlocked(userAbility);
		}

		protected override void ConfigureLocked(Ability ability) {
			// A locked talent has no user level, so the price is the cost NextLevel returns for
			// level 0.
			UpgradePrice = ability.NextLevel(0).CoinsCost;
			base.ConfigureLocked(ability);
		}

		public void Upgrade() {
			// Nothing is posted or bought when the talent cannot be upgraded.
			if (!Talent.IsUpgradeAvailable) {
				return;
			}

			Logger.Log<UpgradeTalentPopup>("Try to upgrade talent " + _talentService.GetTalentEntity(Talent.UserAbility).Name, false);
			Do();
		}

		public void Do() {
			Logger.Log<UpgradeTalentPopup>("Do", false);
			MessageBus.Global.Post(this, new TalentUpgradeTapMessage());
			// The charged amount is asked of the service again rather than taken from the
			// displayed UpgradePrice.
			var upgradePrice = _talentService.GetUpgradePrice(Talent.UserAbility);
			var processor = _kernel.Get<IPurchaseProcessor>();
			// Adding the processor itself means the later Clear disposes it along with the
			// subscriptions.
			_disposable.Add(processor);
			// Only successful results upgrade the talent; a failed result reaches just the
			// clearing subscription below.
			processor.Where(process => process.Result)
				.Subscribe(_ => _talentService.UpgradeTalent(Talent.UserAbility))
				.AddTo(_disposable);
			// Then any result from the processor clears the subscriptions and disposes the processor,
			// so each Do() starts with a fresh one; attached second, it runs after the upgrade.
			processor.Subscribe(_ => _disposable.Clear()).AddTo(_disposable);
			// Buy is called last, so both subscriptions are already attached when any result
			// arrives.
			processor.Buy((int)upgradePrice);
		}

		private readonly Property<int> _privateUpgradePriceProperty = new Property<int>();
		public Property<int> UpgradePriceProperty
		{
			get
			{
				return _privateUpgradePriceProperty;
			}
		}

		public int UpgradePrice
		{
			get
			{
				return UpgradePriceProperty.GetValue();
			}
			set
			{
				UpgradePriceProperty.SetValue(value, false);
			}
		}

		private readonly Property<int> _privateContributeXpProperty = new Property<int>();
		public Property<int> ContributeXpProperty
		{
			get
			{
				return _privateContributeXpProperty;
			}
		}

		public int ContributeXp
		{
			get
			{
				return ContributeXpProperty.GetValue();
			}
			set
			{
				ContributeXpProperty.SetValue(value, false);
			}
		}
	}
}
