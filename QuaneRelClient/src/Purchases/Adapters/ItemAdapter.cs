/*
 * Wraps a static item as a product. Buying sends a BuyItemRequest and returns an ItemTransaction,
 * which adds the item to the user's list on success.
 */
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Operations.Master;

namespace QuaneRel.Client.Purchases.Adapters
{
    public sealed class ItemAdapter : ProductAdapter<Item>
    {
        public ItemAdapter(Item product)
            : base(product)
        {
        }

        public override string Id => Product.Id.ToString();

        public override string Title => Product.Name;

        internal override ITransaction HandlePurchase(QuaneRelClient client)
        {
            var t = new ItemTransaction(client, Product);

            RequestPurchase(client, new BuyItemRequest {ItemId = Product.Id}, t);
            
            return t;
        }
    }
}
