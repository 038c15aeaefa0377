/*
 * Product contracts: every product has an Id and a Title. A virtual product adds a description,
 * optional coin and crystal prices, a purchased flag, and purchase handling.
 */
using QuaneRel.Common;
using QuaneRel.Common.Shared;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Client.Purchases.Products
{
    public interface IProduct
    {
        string Id { get; }
        string Title { get; }
    }

    public interface IVirtualProduct : IProduct, IPurchasable
    {
        string Description { get; }
        int? CoinPrice { get; }
        int? CrystalPrice { get; }
        bool IsPurchased { get; set; }
    }
}
