/*
 * Gives read access to game balance tables keyed by id, and to single tuning values for VIP,
 * potions, leagues, ratings and chests. Most members are get-only, but a few also have setters, so
 * those values can be assigned through the interface itself.
 */
using System.Collections.Generic;
using QuaneRel.Db.Model.Entities.Static;

namespace QuaneRel.Common.GameBalance.Shared
{
    public interface IBalanceData
    {
        IDictionary<int, CharacterClass> Classes { get; }
        IDictionary<int, Item> Items { get; }
        IDictionary<int, ItemType> ItemTypes { get; }
        float VipReduceUpgradeTime { get; }
        IDictionary<int, MatchPlaceCustomReward> MatchPlaceCustomRewards { get; }
        IDictionary<string, IAP> IAPs { get; }
        int Leagues { get; }
        int GuildLeagues { get; }
        int PotionsConsumePerGame { get; }
        float VipReduceDieWaitingTime { get; }
        int PotionRestorationSeconds { get; }
        float VipPotionsRegenerationBonus { get; } //float as 1.5
        int VipPotionSlotsCount { get; }
        int UserMaxPotions { get; }
        int DifficultyCounterMaxValue { get; }
        IDictionary<int, PlayerLevel> PlayerLeveling { get; }
        /// <summary>
        /// Rewards are grouped first by reward condition and then by an int key within each
        /// condition, so a lookup needs both keys.
        /// </summary>
        IDictionary<TournamentLeagueReward.RewardCondition, IDictionary<int, TournamentLeagueReward>> TournamentLeagueRewards { get; }
        IDictionary<int, VipRank> VipRanks { get; }
        /// <summary>
        /// Unlike most members, this one has a setter, so callers holding only the interface can
        /// change it.
        /// </summary>
        int VipExpirationTimeExtensionByMatchS { get; set; }
        IDictionary<int, CharacterColorPreset> CharacterColorPresets { get; }
        IDictionary<int, ComplexAbilitySettings> Abilities { get; }
        int UserRatingMaximum { get; }
        bool ChestsSystemEnabled { get; }
        IDictionary<int, AbilityRarity> AbilityRarities { get; }
        IDictionary<int, QuaneRel.Db.Model.Entities.Static.Tier> ChestTiers { get; }
        IDictionary<int, ChestType> ChestTypes { get; }
        Ability GetAbility(int key);
        int RarityForProbabilityReplacementNominator { get; set; }
        IDictionary<int, StoreTierChestCost> StoreTierChestCosts { get; set; }
        IDictionary<int, StorePackage> StorePackages { get; set; }
        bool ChestsUseMaxAbilityLevel { get; set; }
        IDictionary<int, ChestSlot> ChestSlots { get; }
        /// <summary>
        /// This is a list rather than a dictionary, so its entries are reached by position or
        /// search, not by key.
        /// </summary>
        List<ChestSlotRarityUpdateCoeff> ChestSlotRarityUpdateCoefficients { get; }
    }
}
