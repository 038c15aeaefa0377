/*
 * Lists the gem packs offered by the in-app purchase service, plus a visibility flag for the gem
 * tab; Configure rebuilds the list from the service.
 */
using UnityEngine;
using QuaneRel.Context.Common;
using EZData;
using Ninject;
using UnityClient.Flush;
using UnityClient.Store;
using UnityClient.Store.IAP;
using UnityClient.UI;

namespace QuaneRel.Store
{
    public class GemTabContext : EZData.Context
    {
		public GemTabContext()
		{
		}

		/// <summary>
		/// Clears Gems first, so repeated calls replace entries rather than duplicate them. Each
		/// service item becomes a GemStoreProduct that takes its texture name as the icon and
		/// copies the item's id, price, title, amount and currency symbol.
		/// </summary>
		public void Configure(IInAppPurchase inAppPurchase)
		{
            var list = inAppPurchase.GetGemsProduct();
            Gems.Clear();
            foreach (var item in list)
            {
                Gems.Add(new GemStoreProduct(inAppPurchase, item.TextureName)
                {
                    ProductId = item.Id,
                    Price = item.Price,
                    Title = item.Title,
                    Amount = item.Amount,
                    CurrencyText = item.CurrencySymbol,
                });
            }
		}

        private readonly Collection<GemStoreProduct> _privateGems = new Collection<GemStoreProduct>();
		public Collection<GemStoreProduct> Gems
		{
			get { return _privateGems; }
		}

		private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
		public Property<bool> VisibleProperty
		{
			get { return _privateVisibleProperty; }
		}
		
		public bool Visible
		{
			get { return VisibleProperty.GetValue(); }
			set { VisibleProperty.SetValue(value); }
		}
	}
}
