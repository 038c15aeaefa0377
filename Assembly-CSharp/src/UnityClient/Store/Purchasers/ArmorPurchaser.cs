using System;
using QuaneRel.Client.Purchases;
using QuaneRel.Client.Purchases.Adapters;
using UnityClient.Store.Armors;

namespace UnityClient.Store.Purchasers
{
    /// <summary>
    /// Buys armor upgrades on the master server: the upgrade itself for coins, or the end of its
    /// delivery for gold. The item changes locally only once the server has accepted.
    /// </summary>
    public class ArmorPurchaser
    {
        private readonly INetworkManager _networkManager;

        public ArmorPurchaser(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        public void Upgrade(Armor armor, Action<bool> onCompleted)
        {
            Purchase(armor, false, onCompleted);
        }

        public void QuickDelivery(Armor armor, Action<bool> onCompleted)
        {
            Purchase(armor, true, onCompleted);
        }

        private void Purchase(Armor armor, bool quick, Action<bool> onCompleted)
        {
            var client = _networkManager.Client;
            var entity = armor.Entity;
            var upgradeTime = armor.ItemUpgradeInfo.UpgradeTimeMs;
            ITransaction request;
            try
            {
                request = client.MasterService.Purchase(new ItemUpgradeAdapter(entity, quick));
            }
            catch (InvalidOperationException e)
            {
                // Not connected, or matchmaking is running: nothing was sent.
                SimpleLogger.Logger.Log("Armor purchase refused: " + e.Message);
                onCompleted(false);
                return;
            }
            request.OnCompleted += transaction =>
            {
                var success = transaction.Result == true;
                // With full user data sent the item is already up to date; otherwise the
                // server's change is mirrored: a started delivery, or a delivery done.
                if (success && !transaction.TransactionResponse.UserDataSent)
                {
                    if (quick)
                    {
                        entity.IsUpgradeQuickDeliveryDone = true;
                    }
                    else
                    {
                        entity.UpgradeStartedAt = client.ServerUtcNow;
                        entity.UpgradeEndAt = entity.UpgradeStartedAt.Value.AddMilliseconds(upgradeTime);
                    }
                }
                armor.Reload();
                onCompleted(success);
            };
        }
    }
}
