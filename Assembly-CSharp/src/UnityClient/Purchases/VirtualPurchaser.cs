/*
 * Purchase hands the product to the master service and hooks OnTransactionCompleted to the
 * returned operation. When the server answers, that handler picks one of the two events by the
 * transaction's result. The coin and crystal counts are read from the user's database entity on
 * every get, so they show whatever the client holds at that moment.
 */
using System;
using QuaneRel.Client.Purchases;
using QuaneRel.Client.Purchases.Adapters;

namespace UnityClient.Purchases
{
    /// <summary>
    /// Buys a product for coins or gold through the master server and reports the server's
    /// answer: OnPurchaseCompleted on success, OnPurchaseFailed otherwise.
    /// </summary>
    public class VirtualPurchaser
    {
        private readonly INetworkManager _networkManager;

        public event Action<ITransaction> OnPurchaseCompleted;
        public event Action<ITransaction> OnPurchaseFailed;

        public VirtualPurchaser(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        public int CoinCount
        {
            get { return _networkManager.Client.User.DbEntity.Coins; }
        }

        public int CrystalCount
        {
            // Crystals are the user's Gold field.
            get { return _networkManager.Client.User.DbEntity.Gold; }
        }

        public void Purchase<T>(ProductAdapter<T> product)
        {
            _networkManager.Client.MasterService.Purchase(product).OnCompleted += OnTransactionCompleted;
        }

        private void OnTransactionCompleted(ITransaction transaction)
        {
            // Any result other than true goes to OnPurchaseFailed.
            var handler = transaction.Result == true ? OnPurchaseCompleted : OnPurchaseFailed;
            // With no subscriber, the answer is dropped.
            if (handler != null)
            {
                handler(transaction);
            }
        }
    }
}
