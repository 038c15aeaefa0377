/*
 * Wraps a static amulet as a product. Buying sends a BuyAmuletRequest with the amulet id and
 * returns an AmuletTransaction, which records the new active amulet after the server reports
 * success.
 */
using QuaneRel.Client.Purchases;
using QuaneRel.Client.Purchases.Products;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Operations.Master;
using QuaneRel.Operations.Shared;

namespace QuaneRel.Client.Purchases.Adapters
{
    public sealed class AmuletAdapter : ProductAdapter<Amulet>
    {
        public AmuletAdapter(Amulet product)
            : base(product)
        {
        }

        public override string Id => Product.Id.ToString();

        public override string Title => Product.Text;

        internal override ITransaction HandlePurchase(QuaneRelClient client)
        {
            var t = new AmuletTransaction(client, Product);

            // The returned transaction is already completed as failed if the request could not be
            // sent.
            RequestPurchase(client, new BuyAmuletRequest{AmuletId = Product.Id}, t);
            
            return t;
        }
    }
}
