/*
 * Holds game-balance formulas in a serializable object: per-class stat access, nested economics
 * and match calculators, challenge reward curves, item upgrade stage ranges and class tier ranges.
 * MakeForClass binds one class's settings to this instance. The Economics and Match properties
 * start with default instances and can be replaced through their setters. Most formulas are plain
 * arithmetic on properties, and float-to-int casts truncate toward zero except where Math.Round is
 * used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AqlaSerializer;
using QuaneRel.Db.Model.Entities.Static;

namespace QuaneRel.Common.GameBalance.Formulas
{
    [Serializable]
    [SerializableType(ModelId = AModelId.Common)]
    public class Calculator
    {
        /// <summary>
        /// Binds the class settings to this calculator; the CharacterClass constructor throws
        /// ArgumentNullException when either argument is null.
        /// </summary>
        public CharacterClass MakeForClass(ICharacterClassSettings classSettings)
        {
            return new CharacterClass(classSettings, this);
        }

        /// <summary>
        /// Read-only view over one class's settings. Stats are read from the settings object on
        /// every access rather than copied.
        /// </summary>
        public class CharacterClass
        {
            private readonly Calculator _main;
            private readonly ICharacterClassSettings _classSettings;

            public CharacterClass(ICharacterClassSettings classSettings, Calculator main)
            {
                if (main == null) throw new ArgumentNullException("main");
                if (classSettings == null) throw new ArgumentNullException("classSettings");

                _main = main;
                _classSettings = classSettings;
                
            }

            public int ClassId
            {
                get { return _classSettings.Id; }
            }


            public int AttackPreparationMaxTime
            {
                get { return _classSettings.AttackPreparationMaxTime; }
            }

            public int BaseAttack
            {
                get { return _classSettings.BaseAttack; }
            }

            public int BaseHitPoints
            {
                get { return _classSettings.BaseHitPoints; }
            }

            public int BaseDefence
            {
                get { return _classSettings.BaseDefence; }
            }

            /// <summary>
            /// Stamina is fixed at 0 for every class and is not taken from the settings.
            /// </summary>
            public int BaseStamina
            {
                get { return 0; }
            }

            public int BaseMana
            {
                get { return _classSettings.BaseMana; }
            }

            public int BaseManaRegen
            {
                get { return _classSettings.BaseManaRegen; }
            }

            /// <summary>
            /// Uses the class's full preparation time as the charge time.
            /// </summary>
            public float GetChargeAttack(float attack)
            {
                return GetChargeAttack(attack, AttackPreparationMaxTime);
            }

            /// <summary>
            /// Returns attack unchanged; chargeTimeMs does not enter the result.
            /// </summary>
            public float GetChargeAttack(float attack, int chargeTimeMs)
            {
                return attack;
            }
        }

        /// <summary>
        /// Turns spending targets given in USD into coin and gold amounts for upgrades and instant
        /// delivery.
        /// </summary>
        [Serializable]
        [SerializableType(ModelId = AModelId.Common)]
        public class EconomicsCalculator
        {
            // Target: upgrade of class should be useful but not overwhelming
            // for max level player by the endgame. At max level all character class
            // slots will be filled by effective items and upgrades, and the costs of
            // upgrades will be enough to drain players bank by
            // <code>EconomicsSpendingUpgradesUsd</code>
            public float EconomicsSpendingUpgradesUsd { get; set; } = 2000f;

            /// <summary>
            /// Coins needed to buy every upgrade. With the defaults, 2000 / 0.0003333 gives about
            /// 6,000,600 coins. A zero minCoinCostUsd yields float infinity rather than an
            /// exception.
            /// </summary>
            public float GetTotalUpgradesToMaxOutCoins(float minCoinCostUsd)
            {
                return EconomicsSpendingUpgradesUsd / minCoinCostUsd;
            }

            public float EconomicsUpgradesGoldCostD { get; set; } = 200f;

            public float EconomicsCoinCostMinUsd { get; set; } = 0.0003333f;

            /// <summary>
            /// One class's share of the total; for example, weight 0.25 of 6,000,600 gives
            /// 1,500,150.
            /// </summary>
            public float GetClassUpgradesToMaxOutCoins(float classWeight, float total)
            {
                return total * classWeight;
            }

            /// <summary>
            /// Coin cost is the class budget times the class-wide stage distribution factor times
            /// the item's own stage weight, and gold is coins divided by
            /// EconomicsUpgradesGoldCostD. For example, 1,000,000 × 0.01 × 0.5 gives 5000 coins and
            /// 25 gold. Math.Round uses banker's rounding, so 2.5 becomes 2.
            /// </summary>
            public UpgradeCostValue GetUpgradeCost(Item item, int stage, float classMaxOutCoins)
            {
                var coinCost = classMaxOutCoins * item.Class.CommonUpgrades[stage].EconomicsCostDestributionK * item.Upgrades[stage].EconomicsCostWeight;

                var goldCost = coinCost / EconomicsUpgradesGoldCostD;

                return new UpgradeCostValue((int)Math.Round(coinCost), (int)Math.Round(goldCost));
            }

            /// <summary>
            /// Charges the price in proportion to the time remaining, and never less than 1.
            /// </summary>
            public int GetInstantDelvieryGoldCost(int remainingTimeMs, int totalTimeMs, int price)
            {
                // When the full time remains, the price is returned directly, which also covers
                // both times being zero without a division.
                if (remainingTimeMs == totalTimeMs)
                {
                    return Math.Max(price, 1);
                }
                else
                {
                    // Casting price to float first keeps the product out of int arithmetic. For
                    // example, price 30 with 20000 of 60000 ms left gives 10.
                    return Math.Max((int)Math.Round((float)price * remainingTimeMs / totalTimeMs), 1);
                }
            }
        }

        [Serializable]
        [SerializableType(ModelId = AModelId.Common)]
        public class MatchCalculator
        {
            #region Match

            /// <summary>
            /// Both deathmatch reward methods return moneyBase as is; tier does not change the
            /// reward.
            /// </summary>
            public int GetGoldDeathmatchRewardForPlace(int moneyBase, int tier)
            {
                return moneyBase;
            }

            public int GetCoinsDeathmatchRewardForPlace(int moneyBase, int tier)
            {
                return moneyBase;
            }

            public int MatchCoinsPerLootable { get; set; }
            public int MatchXPPerLootable { get; set; }
            public int MatchPotionPerLootable { get; set; }
            public int MatchGoldPerLootable { get; set; }

            public float MatchDropChanceGoldXPSeparator { get; set; }
            public int MatchDropGold { get; set; }
            public int MatchDropXP { get; set; }

            /// <summary>
            /// Copies the configured per-drop and per-lootable values into one struct; the int
            /// per-lootable settings widen to the struct's float fields.
            /// </summary>
            public MultiplicableMatchRewards GetMultiplicableMatchRewards()
            {
                return new MultiplicableMatchRewards
                {
                    PlayerXPPerCollectDrop = MatchDropXP,
                    GoldPerCollectDrop = MatchDropGold,
                    CoinsMultiplierPerLootable = MatchCoinsPerLootable,
                    GoldMultiplierPerLootable = MatchGoldPerLootable,
                    XPMultiplierPerLootable = MatchXPPerLootable,
                    PotionMultiplierPerLootable = MatchPotionPerLootable,
                    DropChanceGoldXPSeparator = MatchDropChanceGoldXPSeparator
                };
            }

            public struct MultiplicableMatchRewards
            {
                public int PlayerXPPerCollectDrop { get; set; }
                public int GoldPerCollectDrop { get; set; }
                public float DropChanceGoldXPSeparator { get; set; }
                public float CoinsMultiplierPerLootable { get; set; }
                public float GoldMultiplierPerLootable { get; set; }
                public float XPMultiplierPerLootable { get; set; }
                public float PotionMultiplierPerLootable { get; set; }
            }


            /// <summary>
            /// Kills dominate and deaths only break ties. For example, 3 kills and 2 deaths gives
            /// 299998, which ranks above 2 kills and 0 deaths at 200000.
            /// </summary>
            public float GetPlayerMatchRating(int kills, int deaths)
            {
                return kills * 100000f - deaths;
            }

            public int MatchReviveInstantCostGold { get; set; }

            public int GetReviveInstantCostGold()
            {
                return MatchReviveInstantCostGold;
            }

            public int MatchReviveWaitingSeconds { get; set; }

            public int GetReviveWaitingSeconds()
            {
                return MatchReviveWaitingSeconds;
            }

            /// <summary>
            /// Defence scales attack by 100 / (4 × defence + 1), but the result never exceeds the
            /// charged attack, so defence below 24.75 has no effect. The reduced attack is
            /// multiplied by (abilityK + critPower) and by (1 + buffAddK), then buffAddValue is
            /// added and the sum is truncated. For example, attack 50, defence 49, abilityK 1 and
            /// no buffs or crit give 5000 / 197 ≈ 25.4, which truncates to 25.
            /// </summary>
            public int GetAttackDamage(float chargedAttack, float targetDefence, float abilityK, float buffAddK, float buffAddValue, float critPower)
            {
                var p = (long)((Math.Min(100 * chargedAttack / (targetDefence * 4.0f + 1.0f), chargedAttack) * (abilityK + critPower) * (1 + buffAddK)) + buffAddValue);
                // Large values are clamped to 214748364; negative values pass through with no
                // lower bound.
                if (p > 214748364L)
                {
                    return 214748364;
                }
                return (int)p;
            }

            /// <summary>
            /// Mana cost and both healing directions share one formula, current × (1 + buffAddK) +
            /// buffAdd, truncated. For example, 40 with buffAddK -0.25 and buffAdd 2 gives 32.
            /// </summary>
            public int GetManaCost(int current, float buffAdd, float buffAddK)
            {
                return (int)CommonBuffFormula(current, buffAdd, buffAddK);
            }

            public int GetIncomingHealing(int current, float buffAdd, float buffAddK)
            {
                return (int)CommonBuffFormula(current, buffAdd, buffAddK);
            }

            public int GetOutgoingHealing(int current, float buffAdd, float buffAddK)
            {
                return (int)CommonBuffFormula(current, buffAdd, buffAddK);
            }

            private float CommonBuffFormula(float current, float buffAdd, float buffAddK)
            {
                return current * (1 + buffAddK) + buffAdd;
            }
            #endregion
        }

        #region Challenged and Smart challenge rewards
        /// <summary>
        /// Challenge rewards follow A × level^B, truncated to int; for example, A 10, B 1.5 and
        /// level 4 give 80. All six coefficients default to 0, so these rewards are 0 until set.
        /// </summary>
        public float ChallengeRewardCoinsA { get; set; }
        public float ChallengeRewardCoinsB { get; set; }

        public float ChallengeRewardXpA { get; set; }
        public float ChallengeRewardXpB { get; set; }

        public float ChallengeRewardGoldA { get; set; }
        public float ChallengeRewardGoldB { get; set; }

        public int GetChallengeRewardCoins(int playerLevel)
        {
            return (int)(ChallengeRewardCoinsA * (float)Math.Pow(playerLevel, ChallengeRewardCoinsB));
        }

        public int GetChallengeRewardXP(int playerLevel)
        {
            return (int)(ChallengeRewardXpA * (float)Math.Pow(playerLevel, ChallengeRewardXpB));
        }

        public int GetChallengeRewardGold(int playerLevel)
        {
            return (int)(ChallengeRewardGoldA * (float)Math.Pow(playerLevel, ChallengeRewardGoldB));
        }

        public float SmartChallengeRewardCoinsProgressionK { get; set; } = 0.12f;

        public float SmartChallengeRewardGoldProgressionK { get; set; } = 0.05f;

        public float SmartChallengeRewardExperienceProgressionK { get; set; } = 0.08f;

        public int GetSmartChallengeRewardCoins(float baseValue, int playerLevel)
        {
            return GetSmartChallengeReward(baseValue, playerLevel, SmartChallengeRewardCoinsProgressionK);
        }

        public int GetSmartChallengeRewardGold(float baseValue, int playerLevel)
        {
            return GetSmartChallengeReward(baseValue, playerLevel, SmartChallengeRewardGoldProgressionK);
        }

        public int GetSmartChallengeRewardExperience(float baseValue, int playerLevel)
        {
            return GetSmartChallengeReward(baseValue, playerLevel, SmartChallengeRewardExperienceProgressionK);
        }

        /// <summary>
        /// Grows the base by a factor of (1 + progressionK) for each level above 2, so level 2 gets
        /// the base and level 1 gets less. For example, base 100, k 0.12 and level 4 give 125.44,
        /// which truncates to 125. A factor near zero returns the truncated base directly.
        /// </summary>
        private int GetSmartChallengeReward(float baseValue, int playerLevel, float progressionK)
        {
            if (Math.Abs(progressionK) < 0.0001f)
            {
                return (int) baseValue;
            }

            return (int)(baseValue * Math.Pow((1 + progressionK), (playerLevel - 2)));
        }
        #endregion
        #region Ability upgrade & drop progresses simple inclines

        public int ItemUpgradesPerCharacterLevel { get; set; }
#endregion

        #region Item upgrades

        /// <summary>
        /// Each character level unlocks a block of ItemUpgradesPerCharacterLevel stages.
        /// </summary>
        public int GetItemMaxUpgradeStage(int characterLevel)
        {
            return ItemUpgradesPerCharacterLevel*characterLevel;
        }

        /// <summary>
        /// Range of stages unlocked at exactly this level; with 5 stages per level, level 3 gives
        /// stages 11 to 15.
        /// </summary>
        public void GetItemUpgradeStagesForCharacterLevel(int characterLevel, out int min, out int max)
        {
            max = ItemUpgradesPerCharacterLevel * characterLevel;
            min = max - ItemUpgradesPerCharacterLevel + 1;
        }

        /// <summary>
        /// Rounds up to the level whose block holds the stage, so with 5 per level stage 12 maps to 3. A zero
        /// ItemUpgradesPerCharacterLevel throws DivideByZeroException.
        /// </summary>
        public int GetItemMinCharacterLevelForUpgradeStage(int upgradeStage)
        {
            return (upgradeStage + ItemUpgradesPerCharacterLevel - 1) / ItemUpgradesPerCharacterLevel;
        }

        #endregion

        #region Tiers
        public int NewTiersPerClass { get; set; } = 6;
        public int NewTiersLevelsPerTier { get; set; } = 10;

        /// <summary>
        /// Tier nr covers levels (nr - 1) × L + 1 through nr × L, where L is NewTiersLevelsPerTier;
        /// with L = 10, tier 2 covers levels 11 to 20. Numbers outside 1 to NewTiersPerClass return
        /// null.
        /// </summary>
        public NewTierInfo GetNewTierInfo(int nr)
        {
            if (nr > NewTiersPerClass || nr < 1)
            {
                return null;
            }

            var maxLevel = nr * NewTiersLevelsPerTier;

            return new NewTierInfo(
                nr,
                Math.Min(maxLevel - NewTiersLevelsPerTier + 1, maxLevel),
                maxLevel);
        }

        /// <summary>
        /// Maps a level to its tier, capped at the last tier: level 25 gives 3, and level 80 gives
        /// min(8, 6) = 6.
        /// </summary>
        public int GetClassNewTierNr(int level)
        {
            return Math.Min(((level - 1) / NewTiersLevelsPerTier) + 1, NewTiersPerClass);
        }
        #endregion

        #region Version-dependent public entities
        /// <summary>
        /// Starts with a default instance, so Economics can be used without being assigned first.
        /// </summary>
        private EconomicsCalculator _economics = new EconomicsCalculator();
        public EconomicsCalculator Economics
        {
            get { return _economics; }
            set
            {
                if (value == null && _match != null)
                {
                    throw new InvalidOperationException("Trying to set null for Calculator.Economics");
                }
                _economics = value;
            }
        }

        /// <summary>
        /// Starts non-null, and the setter refuses null while a value is held, so Match cannot be
        /// cleared.
        /// </summary>
        private MatchCalculator _match = new MatchCalculator();

        public MatchCalculator Match
        {
            get { return _match; }
            set
            {
                if (value == null && _match != null)
                {
                    throw new InvalidOperationException("Trying to set null for Calculator.Match");
                }
                _match = value;
            }
        }
        #endregion

        /// <summary>
        /// Source of the per-class values that CharacterClass reads on demand.
        /// </summary>
        public interface ICharacterClassSettings
        {
            int Id { get; }

            int AttackPreparationMaxTime { get; }

            int BaseAttack { get; }

            int BaseDefence { get; }

            int BaseHitPoints { get; }

            int BaseMana { get; }

            int BaseManaRegen { get; }

            IDictionary<int, ClassLevel> Levels { get; }
        }
    }
}
