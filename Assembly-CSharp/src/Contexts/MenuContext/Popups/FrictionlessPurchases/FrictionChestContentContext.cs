/*
 * Builds the popup content for a chest offer: the coin range, the card-count range, per-rarity
 * card counts and the icon name for one chest subtype at the player's tier. Configure drives all
 * of it. It asks the store manager for the chest content of the subtype, reads the player's tier
 * (raised to at least 1), and derives each displayed value from the chest manager and that
 * content. It then hands the chest type name and the roman-numeral tier to the base Configure.
 * Each value sits in an EZData property that the UI binds to, with a plain get/set wrapper beside
 * it.
 */
using QuaneRel.Chests;
using QuaneRel.Client.Chests;
using QuaneRel.Db.Model.Entities;
using QuaneRel.InGame;
using QuaneRel.UI.Menu.Tiers;
using QuaneRel.Store;
using Ninject.Parameters;
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Contexts.MenuContext.Popups.FrictionlessPurchases
{
    public class FrictionChestContentContext : FrictionlessPopupContentContext
    {
        private readonly ChestManager _chestsManager;
        private readonly StoreManager _storeManager;
        private readonly TierManager _tierManager;
        private readonly EZData.Property<string> _privateCurrencyProperty = new EZData.Property<string>();
        private readonly EZData.Property<string> _privateCardsCountProperty = new EZData.Property<string>();
        private readonly EZData.Property<int> _privateRareCountProperty = new EZData.Property<int>();
        private readonly EZData.Property<int> _privateEpicCountProperty = new EZData.Property<int>();
        private readonly EZData.Property<int> _privateLegendCountProperty = new EZData.Property<int>();
        private readonly EZData.Property<string> _privateChestIconProperty = new EZData.Property<string>();

        public FrictionChestContentContext(ChestManager chestsManager, StoreManager storeManager, TierManager tierManager)
        {
            _chestsManager = chestsManager;
            _storeManager = storeManager;
            _tierManager = tierManager;
        }

        /// <summary>
        /// Only subTypeId feeds the content lookup. The tier is read fresh on every call, so
        /// re-running Configure after a tier change refreshes every bound value.
        /// </summary>
        public void Configure(string name, int chestId, int subTypeId)
        {
            var chestContent = _storeManager.CalculateChestContent(subTypeId);
            int playerTier = _tierManager.GetPlayerCurrentTier();

            // A tier below 1, such as 0, is treated as 1. Both Guaranteed(playerTier) and
            // TierToRoman therefore get at least tier 1.
            if (playerTier < 1)
                playerTier = 1;

            DescriptionColor = "FFFFFFFF";
            // The guaranteed coins for the tier become a "min - max" string; for example, CoinsMin
            // 20 and CoinsMax 40 give "20 - 40".
            Currency = string.Format("{0} - {1}", chestContent.ChestType.Guaranteed(playerTier).CoinsMin, chestContent.ChestType.Guaranteed(playerTier).CoinsMax);
            // The lower bound is CountRarityCards with rarity argument 1 and the upper bound is
            // CountTotalCards. Counts of 3 and 5 would show as "3 - 5".
            CardsCount = string.Format("{0} - {1}", _chestsManager.CountRarityCards(chestContent, 1), _chestsManager.CountTotalCards(chestContent));
            // Rarity ids 2, 3 and 4 match the Rare, Epic and Legend labels in the base class's
            // GetRarityColor. The three setters are independent, so their order does not matter.
            RareCount = _chestsManager.CountRarityCards(chestContent, 2);
            LegendCount = _chestsManager.CountRarityCards(chestContent, 4);
            EpicCount = _chestsManager.CountRarityCards(chestContent, 3);
            // The icon name is "chest_" plus the lower-cased type name, so a type named "Gold"
            // gives "chest_gold". "chest_wooden" is used when ChestType is null.
            ChestIcon = (chestContent.ChestType == null) ? "chest_wooden" : "chest_" + chestContent.ChestType.Name.ToLower();

            // The base Configure runs last. It sets Name to the chest type name and Description to
            // the roman tier, shows the content and resets EnoughCurrency to false.
            Configure(chestContent.ChestType.Name, TierManager.TierToRoman(playerTier));
        }

        /// <summary>
        /// Each Property getter returns the backing field for binding. The matching plain property
        /// reads and writes through it, so both views of the value stay in step.
        /// </summary>
        public EZData.Property<string> CurrencyProperty
        {
            get { return _privateCurrencyProperty; }
        }

        public string Currency
        {
            get { return CurrencyProperty.GetValue(); }
            set { CurrencyProperty.SetValue(value); }
        }

        public EZData.Property<string> CardsCountProperty
        {
            get { return _privateCardsCountProperty; }
        }

        public string CardsCount
        {
            get { return CardsCountProperty.GetValue(); }
            set { CardsCountProperty.SetValue(value); }
        }

        public EZData.Property<int> RareCountProperty
        {
            get { return _privateRareCountProperty; }
        }

        public int RareCount
        {
            get { return RareCountProperty.GetValue(); }
            set { RareCountProperty.SetValue(value); }
        }

        public EZData.Property<int> EpicCountProperty
        {
            get { return _privateEpicCountProperty; }
        }

        public int EpicCount
        {
            get { return EpicCountProperty.GetValue(); }
            set { EpicCountProperty.SetValue(value); }
        }

        public EZData.Property<int> LegendCountProperty
        {
            get { return _privateLegendCountProperty; }
        }

        public int LegendCount
        {
            get { return LegendCountProperty.GetValue(); }
            set { LegendCountProperty.SetValue(value); }
        }

        public EZData.Property<string> ChestIconProperty
        {
            get { return _privateChestIconProperty; }
        }

        public string ChestIcon
        {
            get { return ChestIconProperty.GetValue(); }
            set { ChestIconProperty.SetValue(value); }
        }
    }
}
