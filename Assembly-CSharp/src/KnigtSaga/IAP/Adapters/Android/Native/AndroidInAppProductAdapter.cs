/*
 * Wraps a Google Play product template as the game's IIapProduct. Store fields such as SKU, title,
 * description and prices pass straight through, while Amount and TextureName come from separate
 * static data. When no static data is given, that data is built from the SKU with an amount of
 * zero. Both constructors trim the store title at its first opening parenthesis. The trim changes
 * the template object itself, so every later read of Title sees the shortened text.
 */
namespace KnigtSaga.IAP.Adapters.Android.Native
{
    using UnityClient.Store;
    using QuaneRel.Client.Purchases.Products;
    using UnityEngine;

    public class AndroidInAppProductAdapter : IIapProduct
    {
        private readonly GoogleProductTemplate _product;
        private readonly IapProductStaticData _staticData;

        /// <summary>
        /// Marks where the cut starts in a store title: everything from the first occurrence of
        /// this text to the end of the title is removed.
        /// </summary>
        private const string _UNNECESSARY_TITLE_CONTAIN = "(";

        public AndroidInAppProductAdapter(GoogleProductTemplate product, IapProductStaticData productStaticData)
        {
            _product = product;
            _staticData = productStaticData;
            CheckForTitle();
        }

        public AndroidInAppProductAdapter(GoogleProductTemplate product)
        {
            _product = product;
            // Without static data, the product id, server id and texture name all fall back to the
            // SKU, and Amount is zero.
            _staticData = new IapProductStaticData()
            {
                Amount = 0,
                ProductId = product.SKU,
                ServerProductId = product.SKU,
                TextureName = product.SKU
            };
            CheckForTitle();
        }

        public string Id
        {
            get
            {
                return _product.SKU;
            }
        }

        public string Title
        {
            get
            {
                return _product.Title;
            }
        }

        public string Description
        {
            get
            {
                return _product.Description;
            }
        }

        public float Price
        {
            get
            {
                return _product.Price;
            }
        }

        public string CurrencySymbol
        {
            get
            {
                return _product.PriceCurrencyCode;
            }
        }

        public string CurrencyCode
        {
            get
            {
                return _product.PriceCurrencyCode;
            }
        }

        public string FormattedPrice
        {
            get
            {
                return _product.LocalizedPrice;
            }
        }

        public ProductType ProductType
        {
            get
            {
                // The checks are case-sensitive substring tests run in this order, so a SKU
                // containing both words counts as CRYSTAL. For example, a SKU ending in
                // ".gems_tier10" gives CRYSTAL, and one with neither word gives UNKNOWN.
                if (_product.SKU.Contains("gems"))
                {
                    return ProductType.CRYSTAL;
                }
                else
                    if (_product.SKU.Contains("nickname"))
                {
                    return ProductType.NAME;
                }
                else
                {
                    return ProductType.UNKNOWN;
                }
            }
        }

        public int Amount
        {
            get
            {
                return _staticData.Amount;
            }
        }

        public string TextureName
        {
            get
            {
                return _staticData.TextureName;
            }
        }

        public static IIapProduct Create(GoogleProductTemplate product, IapProductStaticData productStaticData)
        {
            return new AndroidInAppProductAdapter(product, productStaticData);
        }

        private void CheckForTitle()
        {
            // The logged title is the untrimmed one, because trimming happens after this line.
            Debug.LogFormat("[AndroidInAppProductAdapter] CheckForTitle: Title is: {0}", Title);

            if (_product.Title.Contains(_UNNECESSARY_TITLE_CONTAIN))
            {
                int length = _product.Title.Length;
                int titleCropIndex = _product.Title.IndexOf(_UNNECESSARY_TITLE_CONTAIN);
                // Removes from the parenthesis to the end. For "100 Gems (Game)", a length of 15
                // and an index of 9 give 6 characters to remove, leaving "100 Gems " with its
                // trailing space.
                int lengthToRemove = length - titleCropIndex;
                _product.Title = _product.Title.Remove(titleCropIndex, lengthToRemove);
            }
        }
    }
}
