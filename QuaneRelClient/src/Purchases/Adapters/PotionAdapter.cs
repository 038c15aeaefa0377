/*
 * Buys potions without any product data. On success, PotionsTransaction refills the user's potions
 * to the current maximum.
 */
using QuaneRel.Client.Purchases;
using QuaneRel.Client.Purchases.Products;
using QuaneRel.Operations.Master;

namespace QuaneRel.Client.Purchases.Adapters
{
	public sealed class PotionAdapter : ProductAdapter<IProduct>
	{
        public override string Id => string.Empty;

        public override string Title => string.Empty;

	    internal override ITransaction HandlePurchase(QuaneRelClient client)
        {
            var t = new PotionsTransaction(client);

            // The request carries no fields.
            RequestPurchase(client, new BuyPotionsRequest(), t);
            
            return t;
        }
    }
}
