using QuaneRel.Db.Model.Entities.Static;

namespace UnityClient.Store.IAP.Classes
{
    /// <summary>
    /// A platform store transaction with what it is worth, as sent to the master server. The
    /// kind of purchase follows from the product id.
    /// </summary>
    public class IapTransactionInfo
    {
        public IStoreKitTransaction Transaction { get; set; }

        public IAPTypeEnum IapType
        {
            get
            {
                var id = Transaction == null || Transaction.ProductID == null ? string.Empty : Transaction.ProductID.ToLower();
                if (id.Contains("gems"))
                {
                    return IAPTypeEnum.GemsTier;
                }
                if (id.Contains("nickname"))
                {
                    return IAPTypeEnum.ChangeNick;
                }
                if (id.Contains("advance_"))
                {
                    return IAPTypeEnum.CharacterTier;
                }
                if (id.Contains("chest"))
                {
                    return IAPTypeEnum.Chest;
                }
                return IAPTypeEnum.Default;
            }
        }

        public int Coins { get; set; }

        public int Gold { get; set; }

        public int VipPoints { get; set; }

        public decimal Price { get; set; }

        public string CurrencyCode { get; set; }
    }
}
