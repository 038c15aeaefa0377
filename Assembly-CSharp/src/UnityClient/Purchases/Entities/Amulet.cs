/*
 * Wraps a static amulet database record as a virtual product, reading each product property
 * straight from that record.
 */
using QuaneRel.Client.Purchases;
using QuaneRel.Client.Purchases.Products;

namespace UnityClient.Purchases.Entities
{
    public class Amulet : IVirtualProduct
    {
        public Amulet(QuaneRel.Db.Model.Entities.Static.Amulet entity)
        {
            Entity = entity;
        }

        public QuaneRel.Db.Model.Entities.Static.Amulet Entity { get; private set; }

        /// <summary>
        /// Returns the entity's Duration unchanged, with no unit conversion.
        /// </summary>
        public int DurationInMilliseconds { get { return Entity.Duration; } }

        public void HandlePurchase()
        {
        }

        public string Description
        {
            get { return Entity.Text; }
        }

        public int? CoinPrice
        {
            get { return Entity.CoinsPrice; }
        }

        public int? CrystalPrice
        {
            // The crystal price is read from the entity's GoldPrice field.
            get { return Entity.GoldPrice; }
        }

        /// <summary>
        /// Stored on this wrapper rather than the entity, so callers must set it.
        /// </summary>
        public bool IsPurchased { get; set; }

        public string Id
        {
            get { return Entity.Id.ToString(); }
        }

        public string Title
        {
            // Uses the same Text field as Description.
            get { return Entity.Text; }
        }
    }
}
