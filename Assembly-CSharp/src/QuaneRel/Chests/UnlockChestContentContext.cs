/*
 * Describes one row of a chest-content preview: an icon sprite from the shared 'common_atlas'
 * sheet plus an amount text. Each Configure method overwrites both values, so the last call
 * decides what the row shows.
 */
using EZData;
using UnityEngine;

namespace QuaneRel.Chests
{
    public class UnlockChestContentContext : EZData.Context
    {
        public void ConfigureForCoins(int minAmount,int maxAmount)
        {
            Icon = SpriteSheetRepository.Instance.GetSpriteByName("icon_gold", "common_atlas");
            // A range collapses to its minimum when it is empty or inverted: (10, 20) gives '10 -
            // 20', while (20, 20) and (30, 20) give '20' and '30'.
            if (minAmount>=maxAmount)
            {
                AmountStr = minAmount.ToString();
            }
            else
            {
                AmountStr = minAmount+ " - "+maxAmount;
            }
        }

        /// <summary>
        /// Builds the same range text as ConfigureForCoins; only the icon differs.
        /// </summary>
        public void ConfigureForGolds(int minAmount, int maxAmount)
        {
            Icon = SpriteSheetRepository.Instance.GetSpriteByName("icon_gem", "common_atlas");
            if (minAmount >= maxAmount)
            {
                AmountStr = minAmount.ToString();
            }
            else
            {
                AmountStr = minAmount + " - " + maxAmount;
            }
        }

        public void ConfigureForTalents(int multiply)
        {
            Icon = SpriteSheetRepository.Instance.GetSpriteByName("icon_talents", "common_atlas");
            // A multiplier of 5 gives 'x5'; the value is not checked.
            AmountStr = "x"+multiply;
        }

        public void ConfigureForMultiplyTalent(int multiply, string rarity)
        {
            Debug.Log("UnlockChestContentContext ConfigureForMultiplyTalent: rarity = " + rarity);

            // The sprite name is built from the rarity, for example 'Rare' gives
            // 'icon_talent_rare'; a null rarity fails in ToLower.
            Icon = SpriteSheetRepository.Instance.GetSpriteByName("icon_talent_" + rarity.ToLower(), "common_atlas");
            AmountStr = "x" + multiply;
        }
        

        public string AmountStr
        {
            get { return AmountStrProperty.GetValue(); }
            set { AmountStrProperty.SetValue(value); }
        }

        private readonly Property<string> _privateAmountStrProperty = new Property<string>();

        public Property<string> AmountStrProperty
        {
            get { return _privateAmountStrProperty; }
        }

        public Sprite Icon
        {
            get { return IconProperty.GetValue(); }
            set { IconProperty.SetValue(value); }
        }

        private readonly Property<Sprite> _privateIconProperty = new Property<Sprite>();

        public Property<Sprite> IconProperty
        {
            get { return _privateIconProperty; }
        }

        
    }
}
