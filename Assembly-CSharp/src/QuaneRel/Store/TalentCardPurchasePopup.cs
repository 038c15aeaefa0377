/*
 * Bindable state for the talent card purchase popup. Show stores the product in a variable context
 * and then sets Visible to true, so bound views have the product before the popup appears. Hide
 * only sets Visible to false and keeps the last product.
 */
using EZData;
using QuaneRel.Client.Store;

namespace QuaneRel.Store
{
    public class TalentCardPurchasePopup : EZData.Context
    {
        private readonly StoreManager _storeManager;

        /// <summary>
        /// Holds the product shown in the popup. It is null until the first Show call.
        /// </summary>
        public readonly VariableContext<TalentCardStoreProduct> TalentCardStoreProductEzVariableContext =
            new VariableContext<TalentCardStoreProduct>(null);

        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

        public TalentCardPurchasePopup(StoreManager storeManager)
        {
            _storeManager = storeManager;
        }

        public void Show(TalentCardStoreProduct talentCardStoreProduct)
        {
            TalentCardStoreProduct = talentCardStoreProduct;
            Visible = true;
        }

        public void Hide()
        {
            Visible = false;
        }

        public Property<bool> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }

        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }

        public TalentCardStoreProduct TalentCardStoreProduct
        {
            get { return TalentCardStoreProductEzVariableContext.Value; }
            set { TalentCardStoreProductEzVariableContext.Value = value; }
        }
    }
}
