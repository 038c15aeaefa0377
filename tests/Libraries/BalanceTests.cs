/*
 * Tests the balance service and its calculators against a small StaticDataService built by hand.
 * The data holds one knight class with two class levels, three player levels, two VIP ranks, two
 * chest tiers, one place reward, two league rewards and ability 8. xUnit builds a new instance for
 * each test, so each test gets its own copy from CreateData and may change it. Users come from
 * CreateUser, whose only character, of class 1, is selected. Expected values are traced back to
 * those tables, at the fixed time Now.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaneRel.Common.GameBalance;
using QuaneRel.Common;
using QuaneRel.Common.GameBalance.Formulas;
using QuaneRel.Common.Leagues;
using QuaneRel.Db.Model;
using QuaneRel.Db.Model.AbilitySettings;
using QuaneRel.Db.Model.BuffSettings;
using QuaneRel.Db.Model.EffectSettings;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Db.Model.Services;
using QuaneRel.InGame;
using QuaneRel.MasterServer.LobbyMatchmaking.Core.Core;
using Xunit;
using CharacterClass = QuaneRel.Db.Model.Entities.Static.CharacterClass;

namespace QuaneRel.Tests.Libraries
{
    public class BalanceTests
    {
        /// <summary>
        /// A fixed instant, so that potion refills and VIP ranks computed from time give the same
        /// result on every run.
        /// </summary>
        private static readonly DateTime Now = new DateTime(2020, 1, 1, 12, 0, 0);
        private readonly StaticDataService _data = CreateData();

        private BalanceService Balance => _data.GameBalance;

        private static StaticDataService CreateData()
        {
            // The knight's class levels are capped at 99 and 299 accumulated XP.
            var knight = new CharacterClass { Id = 1, BaseAttack = 10, BaseDefence = 5, BaseHitPoints = 100, BaseMana = 50, BaseManaRegen = 2, BaseSpeed = 6, AttackPreparationMaxTime = 500 };
            knight.Levels[1] = new ClassLevel { Level = 1, AccumulatedXpCap = 99 };
            knight.Levels[2] = new ClassLevel { Level = 2, AccumulatedXpCap = 299 };
            var data = new StaticDataService
            {
                BalanceCalculator = new Calculator { ChallengeRewardCoinsA = 10, ChallengeRewardCoinsB = 2, ItemUpgradesPerCharacterLevel = 2 },
                UserMaxPotions = 5,
                PotionRestorationSeconds = 60,
                PotionsConsumePerGame = 1,
            };
            data.Classes[1] = knight;
            // Player levels end at 99, 249 and 499 XP, each with a 0.1 bonus factor.
            data.PlayerLeveling[1] = new PlayerLevel(1, 99, 0.1f);
            data.PlayerLeveling[2] = new PlayerLevel(2, 249, 0.1f);
            data.PlayerLeveling[3] = new PlayerLevel(3, 499, 0.1f);
            data.VipRanks[0] = new VipRank { Nr = 0 };
            // Rank 1 needs a balance of 100. It adds 2 potion slots and halves potion regeneration
            // with factor 0.5.
            data.VipRanks[1] = new VipRank { Nr = 1, RequiredBalance = 100, AdditionalPotionSlots = 2, PotionRegenTimeSubtractK = 0.5f };
            data.ChestTiers[1] = new Tier { Id = 1, Rating = 0, MatchTeamWinPlayerRewardCoins = 10 };
            data.ChestTiers[2] = new Tier { Id = 2, Rating = 1000, MatchTeamWinPlayerRewardCoins = 20 };
            data.MatchPlaceCustomRewards[1] = new MatchPlaceCustomReward { Place = 1, CoinsBase = 50, GoldBase = 5 };
            data.TournamentLeagueRewards[TournamentLeagueReward.RewardCondition.UserPromotionBonus] =
                new Dictionary<int, TournamentLeagueReward> { { 2, new TournamentLeagueReward { League = 2, Value = 300 } } };
            data.TournamentLeagueRewards[TournamentLeagueReward.RewardCondition.UserMatchBonus] =
                new Dictionary<int, TournamentLeagueReward> { { 2, new TournamentLeagueReward { League = 2, Value = 7 } } };
            // Ability 8 costs 1 potion and 40 coins a match.
            var ability = new Ability { Id = 8, Class = knight, Rarity = new AbilityRarity { Id = 1, Name = "common" }, OnePricePotions = 1, OnePriceCoins = 40 };
            data.Abilities[8] = new ComplexAbilitySettings(ability, new BasicAbilitySettings(ability));
            return data;
        }

        private static User CreateUser()
        {
            var user = new User { Id = 1 };
            // Character 2 of class 1, owned by user 1, is the user's selected character.
            var character = new Character { Id = 2, PublicInfo = new CharacterPublicInfoHolder(user, 1) { UserId = 1 } };
            user.Characters.Add(character);
            user.SelectedCharacter = character;
            return user;
        }

        [Fact]
        public void L5_PlayerLevelsAndCharacterStatsFollowTheTables()
        {
            var knight = Balance.Player.Class(1);

            // 100 XP is past level 1's cap of 99, so the player is on level 2.
            Assert.Equal(2, Balance.Player.GetCurrentLevelByXP(100));
            // 150 is 249 minus 99, the gap between level 2's and level 1's caps.
            Assert.Equal(150, Balance.Player.GetXPDeltaToNextLevel(2));
            // 200 equals the difference between the knight's class caps 299 and 99.
            Assert.Equal(200, knight.GetXPToNextLevel(100));
            // The expected 90 is written as ChallengeRewardCoinsA of 10 times the level 3 twice.
            Assert.Equal(10 * 3 * 3, Balance.Player.GetChallengeRewardCoins(3));
            var stats = knight.GetMinStats(2, 1, new CharacterColorPreset { AttackAddK = 0.5f });
            // Base attack 10 times 1.1 times 1.5 (1 plus the preset's AttackAddK of 0.5) is 16.5,
            // compared to 3 decimals.
            Assert.Equal(10 * 1.1f * 1.5f, stats.Attack, 3);
            Assert.Equal(6f, stats.Speed);
            Assert.Equal(20f, _data.BalanceCalculator.MakeForClass(_data.Classes[1]).GetChargeAttack(20f));
            // two upgrade stages a level: the third stage waits for level 2
            Assert.Equal(2, Balance.SharedItem.GetItemMinCharacterLevelForUpgradeStage(3));
        }

        [Fact]
        public void LevelsBeyondTheTablesShareTheLastThreshold()
        {
            // 500 is level 3's cap of 499 plus one. Level 4 is already past the table, and level 9
            // gets the same minimum.
            Assert.Equal(500, Balance.Player.GetMinXPForLevel(4));
            Assert.Equal(Balance.Player.GetMinXPForLevel(4), Balance.Player.GetMinXPForLevel(9));
            // Level 1 adds no bonus stats, so the delta equals an empty StockV.
            Assert.Equal(new StockV(), Balance.Player.GetPlayerLevelBonusStatsDelta(new StockV { Attack = 5 }, 1));
            Assert.Null(_data.BalanceCalculator.GetNewTierInfo(0));
            Assert.Equal(6, _data.BalanceCalculator.GetClassNewTierNr(1000));
        }

        [Fact]
        public void L6_MatchRewardsRatingsDamageAndCosts()
        {
            var user = new UserService(CreateUser());
            user.DbEntity.Abilities.Add(new UserAbility { AbilityId = 8, IsSelected = true });
            var stats = new StatsEntry(0);

            Balance.CalculateMatchCosts(_data, user, Now, out var potions, out var coins, out var gold);
            stats.AddReward(new BattleReward { Name = "Kill" }, 30);

            // Potions 2 are the game's 1 plus ability 8's 1. Coins 40 are the ability's coin
            // price. No gold is charged.
            Assert.Equal((2, 40, 0), (potions, coins, gold));
            Assert.Equal(50, Balance.Match.GetDeathmatchPlaceRewards(1, 1).Coins);
            // A rating of 1500 falls in tier 2 (rating 1000 and up), whose win reward is 20 coins.
            Assert.Equal(20, Balance.Match.GetMatchTeamPlayerReward(1500, true).Coins);
            Assert.Equal(7, Balance.Match.GetMatchPlayerLeagueReward(2).Coins);
            // With equal ratings and a factor of 32, a win gains 16, half the factor.
            Assert.Equal(16, Balance.Match.GetMatchingPlayerRatingDelta(1000, 1000, true, 400, 32));
            Assert.Equal(50, _data.BalanceCalculator.Match.GetAttackDamage(50, 0, 1, 0, 0, 0));
            Assert.Equal(15, _data.BalanceCalculator.Match.GetManaCost(10, 5, 0));
            Assert.Equal((1, 30, 30), (stats.Kills, stats.KillsXP, stats.CharacterXP));
        }

        [Fact]
        public void MatchRulesAndErrors()
        {
            var user = new UserService(CreateUser());
            user.DbEntity.Abilities.Add(new UserAbility { AbilityId = 8, IsSelected = true, BonusUsages = 1 });
            var stranger = new Character { PublicInfo = new CharacterPublicInfoHolder { UserId = 99 } };

            // With a bonus usage the ability charges nothing, so only the game's single potion is
            // counted.
            Balance.CalculateMatchCosts(_data, user, Now, out var potions, out var coins, out _);

            Assert.Equal((1, 0), (potions, coins));
            // The character belongs to user 99, not to this user, which the overload rejects with
            // an ArgumentException.
            Assert.Throws<ArgumentException>(() => Balance.CalculateMatchCosts(_data, user, stranger, Now, out _, out _, out _));
            Assert.Throws<ArgumentOutOfRangeException>(() => Balance.Match.GetDeathmatchPlaceRewards(0, 1));
            Assert.Equal(0, Balance.Match.GetMatchTeamPlayerReward(1500, false).Coins);
            // An attack of 1e9 comes back as 214748364, not 1e9.
            Assert.Equal(214748364, _data.BalanceCalculator.Match.GetAttackDamage(1e9f, 0, 1, 0, 0, 0));
        }

        [Fact]
        public void L7_EconomyPotionsVipTiersStoreAndTournaments()
        {
            var user = CreateUser();
            Balance.Potion.SetPotions(user, 2, Now);
            Balance.Vip.AddVipBalancePoints(user, 100, Now);

            Assert.Equal(1, Balance.Vip.GetVipRank(user, Now).Nr);
            // 7 is UserMaxPotions 5 plus rank 1's 2 extra slots.
            Assert.Equal(7, Balance.Potion.GetMaxPotions(user, Now));
            // Rank 1 halves the 60-second restoration to 30 seconds, so 60 seconds add 2 potions
            // to the 2 already set.
            Assert.Equal(4, Balance.Potion.GetPotions(user, Now.AddSeconds(60)));
            Assert.Equal(2, Balance.Tier.GetTierIdByRating(1000));
            Assert.Equal(300, Balance.Tournament.GetTournamentPromotionBonus(2));
            Assert.Equal(15, _data.BalanceCalculator.Economics.GetInstantDelvieryGoldCost(500, 1000, 30));
            Assert.Throws<ArgumentException>(() => Balance.Store.GenerateDynamicPackageData(new StorePackage { StoreItemType = StoreItemType.Chests }, 1));
        }

        [Fact]
        public void L7_EconomyChestsAbilityCardsAndDailyBonus()
        {
            var user = CreateUser();
            var chestType = new ChestType { Id = 3, TimeToOpenH = 2, ChestTierItems = { new ChestTier { Tier = _data.ChestTiers[1], CoinsMin = 5, CoinsMax = 6 } } };
            _data.ChestTypes[3] = chestType;
            _data.StoreTierChestCosts[1] = new StoreTierChestCost { TierId = 2, ChestTypeId = 3, Price = 90 };

            // A chest created empty from chest type 3 starts locked.
            var chest = Balance.Chest.ChestCreateEmpty(chestType, user);
            var added = Balance.Ability.ApplyAddCards(user, _data.GetAbility(8), 3);
            var again = Balance.Ability.ApplyAddCards(user, _data.GetAbility(8), 2);

            Assert.True(chest.IsLocked);
            // Rating 1200 is in tier 2, and the store cost entry for tier 2 and chest type 3 is
            // 90.
            Assert.Equal(90, Balance.Chest.GetChestPriceInStore(3, 1200));
            Assert.True(added.WasNewAbilityAdded);
            Assert.False(again.WasNewAbilityAdded);
            // The cards of both calls add up to 5 on the one ability entry: the first call created
            // it, the second only added to it.
            Assert.Equal(5, user.Abilities.Single().Cards);
            Assert.Equal(100, new DailyBonusCalculator { ComeBackBonusA = 0.5f }.CalculateComeBackBonus(100, 2));
            Assert.Throws<ArgumentOutOfRangeException>(() => Balance.Ability.ApplyAddCards(user, _data.GetAbility(8), -1));
        }

        [Fact]
        public void EconomyRulesAndErrors()
        {
            var user = CreateUser();
            user.ChangeCoins(30);
            user.ChangeCoins(-50);

            // Spending 50 with only 30 leaves 0 coins and counts 30 as spent.
            Assert.Equal((0, 30), (user.Coins, user.TotalSpentCoins));
            // A remembered rank of 7 does not hold without the balance for it; with no VIP points
            // the rank is 0.
            Assert.Equal(0, Balance.Vip.GetVipRank(new User { LastSetVipRankNr = 7 }, Now).Nr);
            // 5 stored potions equal the maximum, so there is no next refill.
            Assert.Null(Balance.Potion.GetNextPotionRefillSeconds(new User { StoredPotions = 5 }, Now));
            Assert.Equal(0, Balance.Tournament.GetTournamentFirstPlaceBonus(2));
            Assert.Throws<ArgumentException>(() => Balance.Tier.GetTierByRating(-1));
            _data.VipRanks.Remove(0);
            // VipService needs rank 0 in the table. Removing it here touches only this test's
            // data.
            Assert.Throws<ArgumentException>(() => new VipService(_data));
        }

        [Fact]
        public void L8_StaticDataUsersLeaguesModesAndEffectTrees()
        {
            var user = new UserService(CreateUser());
            var leagues = new LeaguesLocalization();
            var buff = new BasicBuffSettings { Effects = { new ListNodeEffectSettings { Effects = { new StunEffectSettings() } } } };
            var visitor = new StoreToListEffectTraverseVisitor(new Dictionary<int, BasicBuffSettings[]>());

            buff.TraverseRecursively(visitor);

            Assert.Equal(8, _data.GetAbility(8).Id);
            Assert.Same(user.DbEntity.SelectedCharacter, user.TryGetCharacterByClass(1));
            Assert.Null(user.TryGetCharacterByUniqueId(5));
            // League 7 maps to super-league number 2, and its stage division for 2 is 2.
            Assert.Equal((2, 2), (leagues.GetLocalizedUserSuperLeagueNumber(7), leagues.GetStageDivision(7, 2)));
            Assert.Equal(GameModeCommon.Flag, GameMode.GuildTeamFlag.ToCommon());
            Assert.True(GameMode.Tutorial3.IsTeam());
            // The visitor collects both the list node and the stun inside it, and the buff once.
            Assert.Equal(2, visitor.Effects.Count());
            Assert.Same(buff, visitor.Buffs.Single());
        }

        [Fact]
        public void TargetingAbilitiesVisitEveryTargetEffectOnce()
        {
            var effect = new StunEffectSettings();
            var ability = new TargetingAbilitySettings { TargetEffects = { effect, null, effect } };
            var visitor = new StoreToListEffectTraverseVisitor(new Dictionary<int, BasicBuffSettings[]>());

            ability.TraverseRecursively(visitor);

            // The same stun listed twice yields one visited effect, and the null entry is skipped.
            Assert.Same(effect, visitor.Effects.Single());
            Assert.Null(_data.GetAbility(99));
        }
    }
}
