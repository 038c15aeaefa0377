/*
 * Builds the five links once and chains them. SetCurrentArmor configures every link with the
 * armor, makes sure the store listens to the current master service, and refreshes. A refresh
 * walks the chain from its first link, so the first link whose state holds is active. Then, if a
 * context is set, it pushes states, prices, delivery figures and stocks. Set the context before
 * choosing an armor, or nothing is shown until the next refresh. Dispose removes the server
 * subscription.
 */
using System;
using QuaneRel.Common.GameBalance;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using UnityClient.Context;
using UnityClient.Store.Armors;
using UnityClient.Store.Armors.Successors;
using UnityClient.Store.Purchasers;

namespace UnityClient.Store
{
    /// <summary>
    /// Works on the current armor of the screen that uses it: its chain of successors finds the
    /// armor's state (no upgrades, class level needed, fit, delivery, upgrade) and the store
    /// pushes states, prices and stats to the context after every change.
    /// </summary>
    public class ArmorStore : IDisposable
    {
        private readonly INetworkManager _networkManager;
        private readonly ArmorStoreSuccessor[] _chain;
        private IArmorUpgraderContext _context;
        private QuaneRel.Client.MasterService _masterService;

        public ArmorStore(INetworkManager networkManager, ArmorPurchaser purchaser)
        {
            _networkManager = networkManager;
            Purchaser = purchaser;

            NoUpgradesSuccessor = new NoUpgradesSuccessor();
            RequiredCharacterLevelSuccessor = new RequiredCharacterLevelSuccessor();
            FitSuccessor = new FitSuccessor(networkManager);
            DeliverySuccessor = new DeliverySuccessor(networkManager);
            UpgradeSuccessor = new UpgradeSuccessor(networkManager);

            // The order decides precedence. An armor with no stages left never reaches the level
            // check, and a missing class level hides the upgrade link.
            _chain = new ArmorStoreSuccessor[] { NoUpgradesSuccessor, RequiredCharacterLevelSuccessor, FitSuccessor, DeliverySuccessor, UpgradeSuccessor };
            // Stops one short, so the last link has no successor and ends the chain.
            for (int i = 0; i < _chain.Length - 1; i++)
            {
                _chain[i].Successor = _chain[i + 1];
            }
        }

        public ArmorPurchaser Purchaser { get; private set; }

        public NoUpgradesSuccessor NoUpgradesSuccessor { get; private set; }

        public RequiredCharacterLevelSuccessor RequiredCharacterLevelSuccessor { get; private set; }

        public FitSuccessor FitSuccessor { get; private set; }

        public DeliverySuccessor DeliverySuccessor { get; private set; }

        public UpgradeSuccessor UpgradeSuccessor { get; private set; }

        public Armor CurrentArmor { get; private set; }

        public void SetContext(IArmorUpgraderContext context)
        {
            _context = context;
        }

        public void SetCurrentArmor(Armor armor)
        {
            CurrentArmor = armor;
            // Links whose armor changed are reset to inactive here, so the refresh below enters
            // the new armor's state afresh.
            foreach (var successor in _chain)
            {
                successor.Configure(armor, this);
            }
            // The subscription is in place before the refresh, so an upgrade that finishes later
            // still reaches this store.
            Subscribe();
            Refresh();
        }

        /// <summary>
        /// Takes the armor's new state; the current armor is shown again.
        /// </summary>
        public void ReloadArmor(Armor armor)
        {
            armor.Reload();
            // Reloading another armor only updates that object, not the screen.
            if (armor == CurrentArmor)
            {
                Refresh();
            }
        }

        public void UpdateStock()
        {
            // Without a context or an armor, this does nothing.
            if (_context == null || CurrentArmor == null)
            {
                return;
            }
            var hero = CurrentArmor.Owner;
            var info = CurrentArmor.ItemUpgradeInfo;
            // When no stages are left, or the stage has no delta, the change shown is the default
            // value.
            var delta = CurrentArmor.NoUpgrades || info.DeltaStock == null ? default(StockV) : info.DeltaStock.S;
            _context.SetStocks(hero.CurrentStock, delta, hero.BaseStock, hero.MaxStock, GetDeltaModifier(info));
        }

        public void Dispose()
        {
            if (_masterService != null)
            {
                _masterService.OnUpgradeFinished -= masterService_OnUpgradeFinished;
                _masterService = null;
            }
        }

        private void Refresh()
        {
            if (CurrentArmor == null)
            {
                return;
            }
            // The chain is walked even without a context, so the links' events and delivery timer
            // still run.
            _chain[0].Activate();
            if (_context == null)
            {
                return;
            }
            var info = CurrentArmor.ItemUpgradeInfo;
            _context.SetStates(UpgradeSuccessor.Activated, DeliverySuccessor.Activated, FitSuccessor.Activated,
                RequiredCharacterLevelSuccessor.RequiredCharacterLevelForUpgrade, NoUpgradesSuccessor.NoUpgrades);
            _context.SetUpgradePrice(info.CoinsPrice);
            _context.SetInstantUpgradePrice(info.GoldInstantPrice);
            // Delivery time and gold cost are pushed only while the delivery link is active.
            if (DeliverySuccessor.Activated)
            {
                _context.SetDeliveryParameters(CurrentArmor.RemainDeliveryTime, CurrentArmor.GetInstantDeliveryGoldCost());
            }
            UpdateStock();
        }

        private void Subscribe()
        {
            var masterService = _networkManager.Client.MasterService;
            // The same service means the handler is already attached, and attaching it again would
            // run it twice per event.
            if (masterService == _masterService)
            {
                return;
            }
            Dispose();
            _masterService = masterService;
            _masterService.OnUpgradeFinished += masterService_OnUpgradeFinished;
        }

        private void masterService_OnUpgradeFinished(UserItem item)
        {
            // Upgrades of other items are ignored.
            if (CurrentArmor == null || item.Id != CurrentArmor.Id)
            {
                return;
            }
            CurrentArmor.Reload();
            // The links' Activated flags are read before Refresh moves the chain on, so the event
            // goes to the link that was active when the upgrade finished.
            if (DeliverySuccessor.Activated)
            {
                DeliverySuccessor.RaiseUpgradeFinished();
            }
            if (FitSuccessor.Activated)
            {
                FitSuccessor.RaiseUpgradeFinished();
            }
            Refresh();
        }

        private static float GetDeltaModifier(CharacterClassBalance.CharacterItemBalance.ItemUpgradeInfo info)
        {
            CommonItemTypeUpgrade upgrade;
            // Without an item, or with no upgrade entry for this stage, the modifier is 0.
            if (info.Item == null || !info.Item.ItemType.Upgrades.TryGetValue(info.UpgradeStage, out upgrade))
            {
                return 0f;
            }
            return upgrade.DeltaModifier;
        }
    }
}
