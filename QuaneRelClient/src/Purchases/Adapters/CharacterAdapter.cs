/*
 * Wraps a character class as a product. Buying sends a BuyCharacterRequest with the class id and
 * returns a CharacterTransaction, which only applies the base currency change and sets the result.
 */
using QuaneRel.Client.Purchases;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Operations.Master;

namespace QuaneRel.Client.Purchases.Adapters
{
    public sealed class CharacterAdapter : ProductAdapter<CharacterClass>
    {
        public CharacterAdapter(CharacterClass product)
            : base(product)
        {
        }

        public override string Id => Product.Id.ToString();

        public override string Title => Product.Name;

        internal override ITransaction HandlePurchase(QuaneRelClient client)
        {
            var t = new CharacterTransaction(client);

            RequestPurchase(client, new BuyCharacterRequest {ClassId = Product.Id}, t);

            return t;
        }
    }
}
