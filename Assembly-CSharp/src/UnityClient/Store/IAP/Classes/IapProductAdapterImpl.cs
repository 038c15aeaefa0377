using QuaneRel.Client.Purchases.Adapters;
using QuaneRel.Common;
using QuaneRel.Db.Model.Entities.Static;

namespace UnityClient.Store.IAP.Classes
{
    /// <summary>
    /// Sends a platform store transaction to the master server, which checks its receipt and
    /// grants the product (verify and consume in one request).
    /// </summary>
    public class IapProductAdapterImpl : IapProductAdapter<IStoreKitTransaction>
    {
        public IapProductAdapterImpl(IStoreKitTransaction transaction, IAPTypeEnum iapType, int coins, int gold, int vipMinutes,
            int offerAdditionalPotionSlots, int vipBalancePoints, decimal paidMoney, string paidCurrency,
            ClassNewTier unlockClassNewTier, string transactionId)
            : base(transaction, iapType, coins, gold, vipMinutes, offerAdditionalPotionSlots, vipBalancePoints, paidMoney, paidCurrency, unlockClassNewTier)
        {
            TransactionId = transactionId;
            IapRequestMode = IapRequestModeEnum.Consume;
        }

        public override string Id
        {
            get { return Product.ProductID; }
        }

        public override string Title
        {
            get { return Product.ProductID; }
        }

        public override string Receipt
        {
            get { return Product.Receipt; }
        }
    }
}
