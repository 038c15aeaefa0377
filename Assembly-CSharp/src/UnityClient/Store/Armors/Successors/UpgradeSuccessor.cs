using UnityClient.Common;

namespace UnityClient.Store.Armors.Successors
{
    /// <summary>
    /// The armor can be upgraded for coins; as a command it upgrades (after the player has bought
    /// the coins it lacked).
    /// </summary>
    public class UpgradeSuccessor : ArmorStoreSuccessor, ICommand
    {
        private readonly INetworkManager _networkManager;
        private bool _purchasing;

        public UpgradeSuccessor(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        /// <summary>
        /// The armor is ready for upgrade and the player has the coins.
        /// </summary>
        public bool CanMakeUpgrade
        {
            get
            {
                return Armor != null && Armor.IsReadyForUpgrade &&
                       _networkManager.Client.User.DbEntity.Coins >= Armor.ItemUpgradeInfo.CoinsPrice;
            }
        }

        /// <summary>
        /// An upgrade can be sent now: the armor is ready, none is waiting for the server and the
        /// server takes purchases. The server checks the price (a discount may lower it).
        /// </summary>
        public bool CanPurchase
        {
            get
            {
                return Armor != null && Armor.IsReadyForUpgrade && !_purchasing &&
                       _networkManager.Client.MasterService.CanPurchase;
            }
        }

        public void Upgrade()
        {
            if (!CanPurchase)
            {
                SimpleLogger.Logger.Log("Upgrade refused: purchasing = " + _purchasing);
                return;
            }
            _purchasing = true;
            var armor = Armor;
            Store.Purchaser.Upgrade(armor, success =>
            {
                _purchasing = false;
                Store.ReloadArmor(armor);
            });
        }

        public void Do()
        {
            Upgrade();
        }

        protected override bool Holds
        {
            get { return Armor != null && Armor.IsReadyForUpgrade; }
        }
    }
}
