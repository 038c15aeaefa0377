/*
 * Completes in-app purchases and currency exchanges. When the server has not sent user data, it
 * records the potion-slot offer and adds VIP points locally. When it has, it only passes on any
 * received chest.
 */
using QuaneRel.Operations.Shared;

namespace QuaneRel.Client.Purchases
{
    class IapTransaction : TransactionBase
    {
        readonly int _offerAdditionalPotionSlots;
        private readonly int _vipPoints;

        public IapTransaction(QuaneRelClient client, int vipPoints, int offerAdditionalPotionSlots = 0)
            : base(client)
        {
            _vipPoints = vipPoints;
            _offerAdditionalPotionSlots = offerAdditionalPotionSlots;
        }

        public override void Complete(TransactionResponse responseIfSuccess)
        {
            if (responseIfSuccess != null)
            {
                if (!responseIfSuccess.UserDataSent)
                {
                    // Records the offer only if none is set yet: offering 2 with a current value
                    // of 0 stores 2, while an existing 1 is kept.
                    if (_offerAdditionalPotionSlots > 0 && Client.User.DbEntity.PurchaseOfferAdditionalPotionSlots == 0)
                        Client.User.DbEntity.PurchaseOfferAdditionalPotionSlots = _offerAdditionalPotionSlots;

                    Client.Balance.Vip.AddVipBalancePoints(Client.User, _vipPoints, Client.ServerUtcNow);
                }
                else
                {
                    // Add received chest
                    if (responseIfSuccess.UserChest != null)
                        Client.MasterService.ChestsService.OnChestReceivedIAP(responseIfSuccess.UserChest);
                }
            }

            base.Complete(responseIfSuccess);
        }
    }
}
