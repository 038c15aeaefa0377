/*
 * Base for in-app purchase products. Subclasses supply the product, reward amounts, payment
 * details and a receipt, and a purchase packs them all into a BuyIAPRequest. The send-and-wait
 * steps are written out here in the same way as ProductAdapter.RequestPurchase. The returned
 * IapTransaction carries the VIP points and potion-slot offer to apply on success.
 */
using ExitGames.Client.Photon;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Operations.Master;
using QuaneRel.Operations.Shared;
using QuaneRel.Common;

namespace QuaneRel.Client.Purchases.Adapters
{
    public abstract class IapProductAdapter<T> : ProductAdapter<T>
    {
        private readonly int _offerAdditionalPotionSlots;

        protected IapProductAdapter(T product, IAPTypeEnum iapType, int coins, int gold, int vipMinutes, int offerAdditionalPotionSlots, int vipBalancePoints, decimal paidMoney, string paidCurrency, ClassNewTier unlockClassNewTier)
            : base(product)
        {
            _offerAdditionalPotionSlots = offerAdditionalPotionSlots;
            PaidMoney = paidMoney;
            PaidCurrency = paidCurrency;
            UnlockClassNewTier = unlockClassNewTier;
            IAPType = iapType;
            Coins = coins;
            Gold = gold;
            VipMinutes = vipMinutes;
            VipBalancePoints = vipBalancePoints;
        }

        /// <summary>
        /// Read once when HandlePurchase builds the request, so it must be available by then.
        /// </summary>
        public abstract string Receipt { get; }
        
        protected ClassNewTier UnlockClassNewTier { get; }

        protected int Coins { get; }

        protected int Gold { get; }

        protected int VipMinutes { get; }

        protected int VipBalancePoints { get; }

        protected IAPTypeEnum IAPType { get; set; }

        protected decimal PaidMoney { get;  }

        protected string PaidCurrency { get;  }

        /// <summary>
        /// Overrides the base default of false, so these products may be bought while matching.
        /// </summary>
        public override bool IsAllowedInMatching => true;

        /// <summary>
        /// TransactionId and IapRequestMode are copied into the request when HandlePurchase runs,
        /// so set them before calling it.
        /// </summary>
        public string TransactionId { get; set; }

        public IapRequestModeEnum IapRequestMode { get; set; }

        internal override ITransaction HandlePurchase(QuaneRelClient client)
		{
			var transaction = new IapTransaction(client, VipBalancePoints, _offerAdditionalPotionSlots);

			var r = new BuyIAPRequest {ItemId = Id, ReceiptData = Receipt, Coins = Coins, Gold = Gold, VipMinutes = VipMinutes, IAPType = IAPType, PaidMoney = PaidMoney, PaidCurrency = PaidCurrency, VipBalancePoints = VipBalancePoints, TransactionId = TransactionId, IapRequestMode = IapRequestMode};

            // If sending fails, the transaction is completed as failed at once. Otherwise a
            // handler registered for this operation code completes it when the response arrives.
            if (client.OpCustom(r.OperationCode, r, true))
            {
                client.ResponsesHandlingQueue[r.OperationCode] += rr => CompleteTransaction(client, transaction, rr);
            }
            else
            {
                ((TransactionBase) transaction).Complete(null);
            }

            return transaction;
        }
    }
}
