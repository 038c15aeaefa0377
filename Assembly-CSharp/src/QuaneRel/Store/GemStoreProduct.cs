/*
 * Describes one purchasable gem pack for the UI, with bindable amount, price, title, currency text
 * and an icon sprite. The icon is resolved once in the constructor from the given name. Purchase
 * forwards the product id and amount to the in-app purchase service. GemTabContext creates these
 * objects and sets ProductId and the other fields through an object initializer, which runs after
 * the constructor.
 */
using System;
using UnityEngine;
using EZData;
using Ninject;
using UnityClient.Flush;
using UnityClient.Store;
using UnityClient.Store.IAP;
using UnityClient.UI;

namespace QuaneRel.Store
{
    public class GemStoreProduct : EZData.Context
    {
        private readonly IInAppPurchase _inAppPurchase;

        /// <summary>
        /// The name must not be null, since GetRewardIcon lowercases it.
        /// </summary>
        public GemStoreProduct(IInAppPurchase inAppPurchase, string name)
        {
            _inAppPurchase = inAppPurchase;
            Icon = GetRewardIcon(name);
        }

        public string ProductId { get; set; }

        /// <summary>
        /// Uses whatever ProductId and Amount hold at call time, so both must be set first.
        /// </summary>
        public void Purchase()
        {
            _inAppPurchase.Purchase(ProductId, Amount);
        }

        /// <summary>
        /// Lowercases the name and passes it both as the sprite name and under the Store/ path:
        /// "GemPack" becomes "gempack" and "Store/gempack".
        /// </summary>
        private Sprite GetRewardIcon(string spriteRef)
        {
            var icon = spriteRef.ToLower();
            return SpriteSheetRepository.Instance.GetSpriteByName(
                icon,
                "Store/" + icon,
                false,
                string.Empty);
        }

        private readonly Property<int> _privateAmountProperty = new Property<int>();
		public Property<int> AmountProperty
		{
			get { return _privateAmountProperty; }
		}
		
		public int Amount
		{
			get { return AmountProperty.GetValue(); }
			set { AmountProperty.SetValue(value); }
		}

		private readonly Property<float> _privatePriceProperty = new Property<float>();
		public Property<float> PriceProperty
		{
			get { return _privatePriceProperty; }
		}
		
		public float Price
		{
			get { return PriceProperty.GetValue(); }
			set { PriceProperty.SetValue(value); }
		}

		private readonly Property<string> _privateTitleProperty = new Property<string>();
		public Property<string> TitleProperty
		{
			get { return _privateTitleProperty; }
		}
		
		public string Title
		{
			get { return TitleProperty.GetValue(); }
			set { TitleProperty.SetValue(value); }
		}

		private readonly Property<Sprite> _privateIconProperty = new Property<Sprite>();
		public Property<Sprite> IconProperty
		{
			get { return _privateIconProperty; }
		}
		
		public Sprite Icon
		{
			get { return IconProperty.GetValue(); }
			set { IconProperty.SetValue(value); }
		}

		private readonly Property<string> _privateCurrencyTextProperty = new Property<string>();
		public Property<string> CurrencyTextProperty
		{
			get { return _privateCurrencyTextProperty; }
		}
		
		public string CurrencyText
		{
			get { return CurrencyTextProperty.GetValue(); }
			set { CurrencyTextProperty.SetValue(value); }
		}
	}
}
