using System;
using UniRx;
using UnityClient.Common;

namespace UnityClient.Store.Armors.Successors
{
    /// <summary>
    /// The upgrade is on its way; it can be delivered at once for gold. When the delivery time is
    /// over the store is reloaded and the fit link takes over.
    /// </summary>
    public class DeliverySuccessor : ArmorStoreSuccessor, ICommand
    {
        private readonly INetworkManager _networkManager;
        private IDisposable _timer = Disposable.Empty;
        private bool _purchasing;

        public event Action OnUpgradeFinished;

        public DeliverySuccessor(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        /// <summary>
        /// The armor is in delivery and the player has the gold to end it now.
        /// </summary>
        public bool CanMakeQuickDelivery
        {
            get
            {
                return Armor != null && Armor.IsReadyForQuickDelivery &&
                       _networkManager.Client.User.DbEntity.Gold >= Armor.GetInstantDeliveryGoldCost();
            }
        }

        public void QuickDelivery()
        {
            if (!CanMakeQuickDelivery || _purchasing || !_networkManager.Client.MasterService.CanPurchase)
            {
                SimpleLogger.Logger.Log("Quick delivery refused: purchasing = " + _purchasing);
                return;
            }
            _purchasing = true;
            var armor = Armor;
            Store.Purchaser.QuickDelivery(armor, success =>
            {
                _purchasing = false;
                Store.ReloadArmor(armor);
            });
        }

        public void Do()
        {
            QuickDelivery();
        }

        internal void RaiseUpgradeFinished()
        {
            if (OnUpgradeFinished != null)
            {
                OnUpgradeFinished();
            }
        }

        protected override bool Holds
        {
            get { return Armor != null && Armor.IsInDeliveryState; }
        }

        protected override void OnStateEntered()
        {
            var armor = Armor;
            _timer.Dispose();
            _timer = Observable.Timer(armor.RemainDeliveryTime).Subscribe(_ => Store.ReloadArmor(armor));
        }

        protected override void OnStateLeft()
        {
            _timer.Dispose();
        }

        protected override void OnArmorChanged()
        {
            _timer.Dispose();
        }
    }
}
