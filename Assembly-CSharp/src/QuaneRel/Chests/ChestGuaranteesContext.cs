/*
 * Summarises what a chest type guarantees at the user's tier, as bindable properties for the UI.
 * The constructor picks the first tier whose TierId equals userTier, copies its coin range and
 * per-rarity slot counts, and adds up its guaranteed card counts. Any value that is not found
 * keeps its initial default: the name "Chest_NULL", zero cards, and -100 for each count and for
 * the coin range.
 */
namespace QuaneRel.Chests
{
    using System.Linq;
    using Db.Model.Entities.Static;
    using EZData;

    public class ChestGuaranteesContext : Context
    {
        /// <summary>
        /// These initial values are what the UI sees when the chest, its tier or a slot key is
        /// missing.
        /// </summary>
        private readonly Property<string> _privateNameProperty = new Property<string>("Chest_NULL");
        /// <summary>
        /// CardsCount starts at 0 and is built by addition, while the other counts are assigned
        /// once and otherwise keep -100.
        /// </summary>
        private readonly Property<int> _privateCardsCountProperty = new Property<int>();
        private readonly Property<int> _privateCommonCountProperty = new Property<int>(-100);
        private readonly Property<int> _privateRareCountProperty = new Property<int>(-100);
        private readonly Property<int> _privateEpicCountProperty = new Property<int>(-100);
        private readonly Property<int> _privateLegendCountProperty = new Property<int>(-100);
        private readonly Property<int> _privateMinCurrencyProperty = new Property<int>(-100);
        private readonly Property<int> _privateMaxCurrencyProperty = new Property<int>(-100);
        private readonly Property<string> _privateChestIconProperty = new Property<string>();

        public ChestGuaranteesContext(ChestType typedChest, int userTier)
        {
            // A null chest keeps the default name and falls back to the chest_wooden icon.
            this.Name = typedChest == null ? this.Name : typedChest.Name;
            // Icon names are "chest_" followed by the lowercase type name, so a type named Golden
            // gives chest_golden.
            this.ChestIcon = typedChest == null ? "chest_wooden" : ("chest_" + typedChest.Name.ToLower());
            ChestTier chestTier = null;
            if (typedChest != null)
            {
                // A tier with no TierId is compared as -1, so it matches only when userTier is -1.
                // When several tiers match, the first one wins.
                chestTier = typedChest.ChestTierItems.FirstOrDefault(x => x.TierId.GetValueOrDefault(-1) == userTier);
            }

            // With no matching tier, the coin range and the counts stay at -100 and CardsCount
            // stays at 0.
            if (chestTier != null)
            {
                this.MinCurrency = chestTier.CoinsMin;
                this.MaxCurrency = chestTier.CoinsMax;

                // Key 1 fills CommonCount, 2 fills RareCount, 3 fills EpicCount and 4 fills
                // LegendCount. A missing key leaves that count at -100.
                int common = -1;
                // TryGetValue overwrites the local when the key is missing, but the property is
                // assigned only on success.
                if (chestTier.ChestGuaranteedSlots.TryGetValue(1, out common))
                {
                    this.CommonCount = common;
                }

                int rare = -1;
                if (chestTier.ChestGuaranteedSlots.TryGetValue(2, out rare))
                {
                    this.RareCount = rare;
                }

                int legend = -1;
                // Legend is read before epic, but the order has no effect because each key fills
                // its own property.
                if (chestTier.ChestGuaranteedSlots.TryGetValue(4, out legend))
                {
                    this.LegendCount = legend;
                }
                int epic = -1;
                if (chestTier.ChestGuaranteedSlots.TryGetValue(3, out epic))
                {
                    this.EpicCount = epic;
                }

                // Adds every value to CardsCount, starting from 0, so values 2, 3 and 1 give 6.
                // The CardsCount setter runs once per entry.
                foreach (var chest in chestTier.ChestGuaranteedCards.ToList())
                {
                    this.CardsCount += chest.Value;
                }
            }
        }

        /// <summary>
        /// Each property below pairs a bindable Property with a plain accessor that reads and
        /// writes through it.
        /// </summary>
        public Property<string> NameProperty
        {
            get
            {
                return this._privateNameProperty;
            }
        }

        public string Name
        {
            get
            {
                return this.NameProperty.GetValue();
            }
            set
            {
                this.NameProperty.SetValue(value);
            }
        }

        public Property<int> CardsCountProperty
        {
            get
            {
                return this._privateCardsCountProperty;
            }
        }

        public int CardsCount
        {
            get
            {
                return this.CardsCountProperty.GetValue();
            }
            set
            {
                this.CardsCountProperty.SetValue(value);
            }
        }

        public Property<int> CommonCountProperty
        {
            get
            {
                return this._privateCommonCountProperty;
            }
        }

        public int CommonCount
        {
            get
            {
                return this.CommonCountProperty.GetValue();
            }
            set
            {
                this.CommonCountProperty.SetValue(value);
            }
        }

        public Property<int> RareCountProperty
        {
            get
            {
                return this._privateRareCountProperty;
            }
        }

        public int RareCount
        {
            get
            {
                return this.RareCountProperty.GetValue();
            }
            set
            {
                this.RareCountProperty.SetValue(value);
            }
        }

        public Property<int> EpicCountProperty
        {
            get
            {
                return this._privateEpicCountProperty;
            }
        }

        public int EpicCount
        {
            get
            {
                return this.EpicCountProperty.GetValue();
            }
            set
            {
                this.EpicCountProperty.SetValue(value);
            }
        }

        public Property<int> LegendCountProperty
        {
            get
            {
                return this._privateLegendCountProperty;
            }
        }

        public int LegendCount
        {
            get
            {
                return this.LegendCountProperty.GetValue();
            }
            set
            {
                this.LegendCountProperty.SetValue(value);
            }
        }

        public Property<int> MinCurrencyProperty
        {
            get
            {
                return this._privateMinCurrencyProperty;
            }
        }

        public int MinCurrency
        {
            get
            {
                return this.MinCurrencyProperty.GetValue();
            }
            set
            {
                this.MinCurrencyProperty.SetValue(value);
            }
        }

        public Property<int> MaxCurrencyProperty
        {
            get
            {
                return this._privateMaxCurrencyProperty;
            }
        }

        public int MaxCurrency
        {
            get
            {
                return this.MaxCurrencyProperty.GetValue();
            }
            set
            {
                this.MaxCurrencyProperty.SetValue(value);
            }
        }

        public Property<string> ChestIconProperty
        {
            get { return this._privateChestIconProperty; }
        }

        public string ChestIcon
        {
            get { return this.ChestIconProperty.GetValue(); }
            set { this.ChestIconProperty.SetValue(value); }
        }
    }
}
