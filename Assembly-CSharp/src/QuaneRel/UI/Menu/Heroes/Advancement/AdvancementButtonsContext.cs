/*
 * Backs one tier-advancement purchase button. Configure copies an in-app product's currency symbol
 * and price, plus the tier number, into bindable properties, and marks the button available only
 * for tiers above the hero's current one. BuyTierForIAP forwards the stored tier number and
 * character class to the owning AdvancementPopupContext, which carries out the purchase, and logs
 * a UI event. Configure has to run first because the class is stored only there.
 */
using EZData;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.UI.Menu.Heroes.Advancement;
using UnityClient.Store;
using UnityEngine;

namespace QuaneRel.UI.Menu.Heroes.Advancement
{
    public class AdvancementButtonsContext : EZData.Context
    {
        /// <summary>
        /// The popup that performs the purchase; this context only forwards to it.
        /// </summary>
        private readonly AdvancementPopupContext _advancementPopup;

        private IIapProduct _tierProduct;
        /// <summary>
        /// Set only by Configure and passed back unchanged by BuyTierForIAP.
        /// </summary>
        private CharacterClass _characterClass;
        private readonly EZData.Property<int> _privateTierNumberProperty = new EZData.Property<int>();

        private readonly EZData.Property<bool> _privateIsAvailableProperty = new EZData.Property<bool>();

        private readonly EZData.Property<string> _privateCurrencySymbolProperty = new EZData.Property<string>();
        private readonly EZData.Property<float> _privatePayMoneyAmountProperty = new EZData.Property<float>();

        /// <summary>
        /// Animator and Alpha are exposed for binding but are never assigned by this class.
        /// </summary>
        private readonly EZData.Property<Animator> _privateAnimatorProperty = new EZData.Property<Animator>();

        private readonly EZData.Property<float> _privateAlphaProperty = new EZData.Property<float>();

        public AdvancementButtonsContext(AdvancementPopupContext advancementPopup)
        {
            _advancementPopup = advancementPopup;
        }

        public void Configure(IIapProduct tierProduct, CharacterClass characterClass, int tierNumber, int currentTier)
        {
            _tierProduct = tierProduct;
            _characterClass = characterClass;

            TierNumber = tierNumber;
            CurrencySymbol = tierProduct.CurrencySymbol;
            PayMoneyAmount = tierProduct.Price;

            // Strictly greater, so with currentTier 2, tiers 3 and up are available while tiers 1
            // and 2 are not.
            IsAvailable = tierNumber > currentTier;
        }

        public void BuyTierForIAP()
        {
            _advancementPopup.BuyTierForIAP(TierNumber, _characterClass);
            // The label is the tier number appended to a fixed prefix: tier 3 gives
            // "advance_to_tier3".
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("Tier_advancement_iap", "advance_to_tier" + TierNumber);
        }


        #region properties      
        public EZData.Property<int> TierNumberProperty
        {
            get { return this._privateTierNumberProperty; }
        }

        public int TierNumber
        {
            get { return this.TierNumberProperty.GetValue(); }
            set { this.TierNumberProperty.SetValue(value); }
        }

        public EZData.Property<bool> IsAvailableProperty
        {
            get { return this._privateIsAvailableProperty; }
        }

        public bool IsAvailable
        {
            get { return this.IsAvailableProperty.GetValue(); }
            set { this.IsAvailableProperty.SetValue(value); }
        }

        public EZData.Property<string> CurrencySymbolProperty
        {
            get { return this._privateCurrencySymbolProperty; }
        }

        public string CurrencySymbol
        {
            get { return this.CurrencySymbolProperty.GetValue(); }
            set { this.CurrencySymbolProperty.SetValue(value); }
        }

        public EZData.Property<float> PayMoneyAmountProperty
        {
            get { return _privatePayMoneyAmountProperty; }
        }

        /// <summary>
        /// Holds the product's Price as given. The currency symbol is kept separately in
        /// CurrencySymbol for display.
        /// </summary>
        public float PayMoneyAmount
        {
            get { return PayMoneyAmountProperty.GetValue(); }
            set { PayMoneyAmountProperty.SetValue(value); }
        }

        public EZData.Property<Animator> AnimatorProperty
        {
            get { return this._privateAnimatorProperty; }
        }

        public Animator Animator
        {
            get { return this.AnimatorProperty.GetValue(); }
            set { this.AnimatorProperty.SetValue(value); }
        }

        public EZData.Property<float> AlphaProperty
        {
            get { return this._privateAlphaProperty; }
        }

        public float Alpha
        {
            get { return this.AlphaProperty.GetValue(); }
            set { this.AlphaProperty.SetValue(value); }
        }
        #endregion
    }
}
