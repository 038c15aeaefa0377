/*
 * Provides player-level balance: XP thresholds, challenge rewards, level stat bonuses and lookup
 * of per-class balance objects. XP queries go through a cached experience calculator that is
 * seeded with GetMinXPForLevel. Challenge rewards pass through to the calculator. One
 * CharacterClassBalance is built per class at construction and looked up by id afterwards.
 */
namespace QuaneRel.Common.GameBalance
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using QuaneRel.Common.GameBalance.Formulas;
    using QuaneRel.Common.GameBalance.Shared;
    using QuaneRel.Db.Model.Entities;
    using QuaneRel.Db.Model.Entities.Static;

    public class PlayerBalance
    {
        private readonly Calculator _calculator;
        private readonly BalanceService _balance;
        private readonly IBalanceData _staticData;
        private readonly IExperienceCalculator _playerLevelCache;
        private readonly Dictionary<int, CharacterClassBalance> _characters;

        public PlayerBalance(Calculator calculator, IEnumerable<CharacterClass> classes, BalanceService balance, IBalanceData staticData)
        {

            if (calculator == null)
                throw new ArgumentNullException("calculator");
            if (classes == null)
                throw new ArgumentNullException("classes");
            if (balance == null)
                throw new ArgumentNullException("balance");

            _calculator = calculator;
            _balance = balance;
            _staticData = staticData;
            // The cache gets room for ten levels beyond the leveling table. Static data is not
            // null-checked, and reading it here throws if it is null.
            _playerLevelCache = new ExperienceCachedFinalCalculator(GetMinXPForLevel, _staticData.PlayerLeveling.Count + 10);
            // Duplicate class ids make ToDictionary throw.
            _characters = classes
                .ToDictionary(
                              c => c.Id,
                              c => new CharacterClassBalance(c, balance, calculator, staticData)
                             );

            // The highest level key in the table; an empty table makes Max throw.
            MaxLevel = _staticData.PlayerLeveling.Max(x => x.Key);
        }

        public int MaxLevel { get; private set; }

        public CharacterClassBalance Class(CharacterClass info)
        {
            return Class(info.Id);
        }

        public CharacterClassBalance Class(int id)
        {
            // An unknown class id throws KeyNotFoundException.
            return _characters[id];
        }

        /// <summary>
        /// The minimum XP for a level is one more than the previous level's accumulated cap.
        /// Example: a level 2 cap of 500 gives 501 for level 3. When the previous level is missing,
        /// the method recurses once for one past the highest key, so every level beyond the table
        /// shares that minimum.
        /// </summary>
        public int GetMinXPForLevel(int level)
        {
            if (level <= 1)
                return 0;
            try
            {
                // Time efficient
                return _staticData.PlayerLeveling[level - 1].AccumulatedXpCap + 1;
            }
            catch (KeyNotFoundException)
            {
                // Time inefficient
                return GetMinXPForLevel(_staticData.PlayerLeveling.Max(kv => kv.Key) + 1);
            }
        }

        public void GetXPForLevel(int level, out int min, out int max)
        {
            _playerLevelCache.GetXPForLevel(level, out min, out max);
        }

        public int GetXPDeltaToNextLevel(int currentLevel)
        {
            return _playerLevelCache.GetXPDeltaToNextLevel(currentLevel);
        }

        public int GetXPDeltaToNextLevelByCurrentXp(int xp)
        {
            return _playerLevelCache.GetXPDeltaToNextLevelByCurrentXp(xp);
        }

        public int GetCurrentLevelByXP(int xp)
        {
            return _playerLevelCache.GetCurrentLevelByXP(xp);
        }

        public int GetChallengeRewardCoins(int playerLevel)
        {
            return _calculator.GetChallengeRewardCoins(playerLevel);
        }

        public int GetChallengeRewardXP(int playerLevel)
        {
            return _calculator.GetChallengeRewardXP(playerLevel);
        }

        public int GetChallengeRewardGold(int playerLevel)
        {
            return _calculator.GetChallengeRewardGold(playerLevel);
        }

        /// <summary>
        /// Categories other than Coins, Gold and Experience yield 0.
        /// </summary>
        public int GetSmartChallengeReward(SmartChallenge challenge, int playerLevel)
        {
            switch (challenge.RewardCategory)
            {
                case SmartChallengeRewardCategory.Coins: return _calculator.GetSmartChallengeRewardCoins(challenge.RewardBaseValue, playerLevel);
                case SmartChallengeRewardCategory.Gold: return _calculator.GetSmartChallengeRewardGold(challenge.RewardBaseValue, playerLevel);
                case SmartChallengeRewardCategory.Experience: return _calculator.GetSmartChallengeRewardExperience(challenge.RewardBaseValue, playerLevel);
                default: return 0;
            }
        }

        /// <summary>
        /// Adds the deltas cumulatively from level 1 upward, so each step scales the already
        /// boosted stats and the bonus compounds; level 1 adds nothing.
        /// </summary>
        public StockV ApplyPlayerLevelBonusStats(StockV current, int level)
        {
            for (int i = 1; i <= level; i++)
            {
                current += GetPlayerLevelBonusStatsDelta(current, i);
            }
            return current;
        }

        /// <summary>
        /// Speed is cleared before scaling so the delta never changes speed. A level missing from
        /// the table returns the speed-cleared current stats as the delta.
        /// </summary>
        public StockV GetPlayerLevelBonusStatsDelta(StockV current, int level)
        {
            if (level <= 1)
                return new StockV();
            try
            {
                current.Speed = 0f;
                return current * _staticData.PlayerLeveling[level].DeltaModifier;
            }
            catch (KeyNotFoundException)
            {
                return current;
            }
        }
    }
}
