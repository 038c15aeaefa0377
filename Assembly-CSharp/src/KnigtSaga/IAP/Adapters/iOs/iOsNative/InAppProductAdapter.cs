/*
 * Wraps an iOS StoreKit product as the game's IIapProduct, passing its id, display name,
 * description and price fields through unchanged. TextureName is the product id captured at
 * construction, and Amount is always zero. ProductType is derived from substrings of the id.
 */
namespace KnigtSaga.IAP.Adapters.iOs.iOsNative
{
    using UnityClient.Store;
    using QuaneRel.Client.Purchases.Products;
    using SA.IOSNative.StoreKit;

    public class InAppProductAdapter : IIapProduct
    {
        private readonly Product _iosProduct;
        private string _textureName;

        public InAppProductAdapter(Product iosProduct)
        {
            _iosProduct = iosProduct;
            // The texture name is fixed to the id at construction and has no setter.
            _textureName = _iosProduct.Id;
        }

        public string Id
        {
            get
            {
                return _iosProduct.Id;
            }
        }

        public string Title
        {
            get
            {
                return _iosProduct.DisplayName;
            }
        }

        public string Description
        {
            get
            {
                return _iosProduct.Description;
            }
        }

        public float Price
        {
            get
            {
                return _iosProduct.Price;
            }
        }

        public string CurrencySymbol
        {
            get
            {
                return _iosProduct.CurrencySymbol;
            }
        }

        public string CurrencyCode
        {
            get
            {
                return _iosProduct.CurrencyCode;
            }
        }

        public string FormattedPrice
        {
            get
            {
                return _iosProduct.LocalizedPrice;
            }
        }

        public string TextureName
        {
            get { return _textureName; }
        }

        public int Amount
        {
            get
            {
                return 0;
            }
        }

        public ProductType ProductType
        {
            get
            {
                // The tests run in this order and the first match wins, so an id containing both
                // "gold" and "gems" is COIN. An id containing only "change_nickname" gives NAME,
                // and one matching none of the tests gives UNKNOWN. Matching is case-sensitive.
                if (_iosProduct.Id.Contains("gold"))
                {
                    return ProductType.COIN;
                }
                else
                if (_iosProduct.Id.Contains("gems"))
                {
                    return ProductType.CRYSTAL;
                }
                else
                if (_iosProduct.Id.Contains("vip"))
                {
                    return ProductType.VIP;
                }
                else
                if (_iosProduct.Id.Contains("change_nickname"))
                {
                    return ProductType.NAME;
                }
                else
                if (_iosProduct.Id.Contains("extr_energy_slots"))
                {
                    return ProductType.EXTRA_SLOTS;
                }
                else
                if (_iosProduct.Id.Contains("advance_"))
                {
                    return ProductType.TIER;
                }
                else
                {
                    return ProductType.UNKNOWN;
                }
            }
        }
    }
}
