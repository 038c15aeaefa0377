/*
 * Bindable model of one talent card store package. The constructor copies the pack's allowed
 * amount into CardAmount. It keeps EnoughGold in step with the player's currency by running
 * StoreManager.CheckPrice again on every GameCurrency change. The creator fills in Price,
 * CommonProductId and TalentContext after construction. Purchase hands the pack to
 * StoreManager.Buy, and the result comes back through TalentPurchased, which forwards it to the
 * talent's context.
 */
using EZData;
using QuaneRel.Client.Store;
using QuaneRel.Db.Model.Entities;
using UniRx;

namespace QuaneRel.Store
{
    public class TalentCardStoreProduct : EZData.Context
    {
        private readonly TalentCardPurchasePopup _talentCardPurchasePopup;
        private readonly StoreManager _storeManager;
        private readonly Property<int> _privateCardAmountProperty = new Property<int>();
        private readonly Property<int> _privateCommonProductIdProperty = new Property<int>();
        private readonly Property<int> _privatePriceProperty = new Property<int>();

        public readonly VariableContext<TalentContext> TalentContextEzVariableContext =
            new VariableContext<TalentContext>(null);

        private readonly Property<bool> _privateEnoughGoldProperty = new Property<bool>();


        public TalentCardStoreProduct(StoreManager storeManager, StorePackageCombined pack)
        {
            _storeManager = storeManager;
            Pack = pack;

            CardAmount = pack.AllowedAmount;

            // Each currency change recomputes EnoughGold for this pack.
            _storeManager.GameCurrency
                .Subscribe(_ => { PriceCheck(); });

            // This direct call sets EnoughGold right away, without waiting for a currency change.
            PriceCheck();
        }

        /// <summary>
        /// Source package for price checks and purchases, and for matching item ids in
        /// TalentCardTabContext.
        /// </summary>
        public StorePackageCombined Pack { get; set; }

        /// <summary>
        /// TalentContext must be assigned before this runs, because the call is forwarded to it
        /// without a null check.
        /// </summary>
        public void TalentPurchased(UserAbility talent)
        {
            TalentContext.Purchased(talent);
        }

        /// <summary>
        /// Writes the result of StoreManager.CheckPrice for Pack into the bindable EnoughGold flag.
        /// </summary>
        public void PriceCheck()
        {
            EnoughGold = _storeManager.CheckPrice(Pack);
        }


        public void Purchase()
        {
            _storeManager.Buy(Pack);
        }

        public Property<int> CardAmountProperty
        {
            get { return _privateCardAmountProperty; }
        }

        public int CardAmount
        {
            get { return CardAmountProperty.GetValue(); }
            set { CardAmountProperty.SetValue(value); }
        }

        public Property<int> CommonProductIdProperty
        {
            get { return _privateCommonProductIdProperty; }
        }

        public int CommonProductId
        {
            get { return CommonProductIdProperty.GetValue(); }
            set { CommonProductIdProperty.SetValue(value); }
        }

        public Property<int> PriceProperty
        {
            get { return _privatePriceProperty; }
        }

        public int Price
        {
            get { return PriceProperty.GetValue(); }
            set { PriceProperty.SetValue(value); }
        }

        public TalentContext TalentContext
        {
            get { return TalentContextEzVariableContext.Value; }
            set { TalentContextEzVariableContext.Value = value; }
        }

        public Property<bool> EnoughGoldProperty
        {
            get { return _privateEnoughGoldProperty; }
        }

        public bool EnoughGold
        {
            get { return EnoughGoldProperty.GetValue(); }
            set { EnoughGoldProperty.SetValue(value); }
        }
    }
}
