/*
 * Offers an upgrade of one owned item. The quick flag chosen at construction is sent along with
 * the item id. The returned ItemUpgradeTransaction clears the item's upgrade times on success, but
 * only if an upgrade was running.
 */
using QuaneRel.Client.Purchases;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Operations.Master;

namespace QuaneRel.Client.Purchases.Adapters
{
    public sealed class ItemUpgradeAdapter : ProductAdapter<UserItem>
    {
        readonly bool _quick;

        public ItemUpgradeAdapter(UserItem product, bool quick)
            : base(product)
        {
            _quick = quick;
        }

        public override string Id => Product.Id.ToString();

        public override string Title => string.Empty;

        internal override ITransaction HandlePurchase(QuaneRelClient client)
        {
            var t = new ItemUpgradeTransaction(client, Product);

            RequestPurchase(client, new BuyItemUpgradeRequest {UserItemId = Product.Id, Quick = _quick}, t);
            
            return t;
        }
    }
}
