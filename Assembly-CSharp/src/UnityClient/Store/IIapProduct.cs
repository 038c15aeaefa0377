/*
 * A store product with its price, currency symbol and code, formatted price text, product type,
 * amount and texture name.
 */
using QuaneRel.Client.Purchases.Products;
using UnityEngine;

namespace UnityClient.Store
{
    public interface IIapProduct : IProduct
    {
        float Price { get; }
        string CurrencySymbol { get; }
	    string CurrencyCode { get; }
        string FormattedPrice { get; }
        ProductType ProductType { get; }
        int Amount { get; }
        string TextureName { get; }
    }
}
