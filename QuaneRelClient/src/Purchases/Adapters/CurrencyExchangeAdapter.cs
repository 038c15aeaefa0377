/*
 * Converts currency by pack id. It reuses IapTransaction with zero VIP points and no potion-slot
 * offer, so success adds no VIP points and leaves the slot offer unchanged.
 */
using QuaneRel.Client.Purchases;
using QuaneRel.Client.Purchases.Products;
using QuaneRel.Operations.Shared;

namespace QuaneRel.Client.Purchases.Adapters
{
	public sealed class CurrencyExchangeAdapter : ProductAdapter<IProduct>
	{
	    private readonly int _packetId;

        public CurrencyExchangeAdapter(int packetId)
        {
            _packetId = packetId;
        }

        public override string Id => string.Empty;

		public override string Title => string.Empty;
        
		internal override ITransaction HandlePurchase(QuaneRelClient client)
		{
			var t = new IapTransaction(client, 0);

		    RequestPurchase(client, new ConvertCurrencyRequest {PackId = _packetId}, t);

		    return t;
		}
    }
}
