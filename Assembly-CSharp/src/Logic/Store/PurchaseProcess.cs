using QuaneRel.Client.Store;
using UnityClient.Store;

namespace Logic.Store
{
    /// <summary>
    /// One step of a purchase flow: the store package bought (if any), the real-money product
    /// bought on the way (if any), and whether it succeeded.
    /// </summary>
    public class PurchaseProcess
    {
        public PurchaseProcess(StorePackageCombined package, bool result, IIapProduct iap = null)
        {
            Package = package;
            Result = result;
            IAP = iap;
        }

        /// <summary>
        /// Nothing had to be bought: the player can already pay.
        /// </summary>
        public static PurchaseProcess SuccessEmpty
        {
            get { return new PurchaseProcess(null, true); }
        }

        public StorePackageCombined Package { get; private set; }

        public IIapProduct IAP { get; private set; }

        public bool IsIAP
        {
            get { return IAP != null; }
        }

        public bool Result { get; set; }
    }
}
