/*
 * Holds the game's static balance and configuration data as one serializable object: dictionaries
 * of classes, abilities, items, rewards, chests and maps, plus many numeric and boolean tuning
 * values. Several dictionaries are also exposed through IBalanceData by explicit implementations
 * that return the same dictionary object. Small helpers look up abilities by id, items by class
 * id, and tournament rewards by type, league and position. Each constructor call stores the new
 * object in the static Instance property. GameBalance lazily builds a BalanceService from
 * BalanceCalculator and this object once BalanceCalculator is set, then caches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AqlaSerializer;
using QuaneRel.Common;
using QuaneRel.Common.GameBalance;
using QuaneRel.Common.GameBalance.Formulas;
using QuaneRel.Common.GameBalance.Shared;
using QuaneRel.Common.Leagues;
using QuaneRel.Db.Model.BuffSettings;
using QuaneRel.Db.Model.ChallengeSettings;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Db.Model.SmartChallengeSettings;
using QuaneRel.GameServer;
using QuaneRel.InGame;

namespace QuaneRel.Db.Model.Services
{
	
	/// <summary>
	/// Marked for both .NET and AqlaSerializer serialization under the client model id; the data
	/// lives in settable properties, and the initializers only supply the values an instance holds
	/// before anything is assigned.
	/// </summary>
	[Serializable]
	[SerializableType(ModelId = AModelId.Client)]
	public class StaticDataService : IBalanceData
	{
		/// <summary>
		/// Nullable and null unless a caller sets it; nothing in this class reads it.
		/// </summary>
		public DateTime? SerializedForClientAt { get; set; }

		#region settings

		public Dictionary<int, CharacterClass> Classes { get; set; } = new Dictionary<int, CharacterClass>();
        
		/// <summary>
		/// Returns the same dictionary object as Classes, so edits through either view are seen by
		/// both, and assigning a new Classes dictionary also changes what the interface returns.
		/// </summary>
		IDictionary<int, CharacterClass> IBalanceData.Classes
		{
			get { return Classes; }
		}

		public IDictionary<int, ComplexAbilitySettings> Abilities { get; set; } =
			new Dictionary<int, ComplexAbilitySettings>();

		/// <summary>
		/// Kept separately from Abilities; nothing in this class fills one from the other or keeps
		/// the two in step.
		/// </summary>
		public IDictionary<string, ComplexAbilitySettings> AbilitiesByName { get; set; } =
			new Dictionary<string, ComplexAbilitySettings>();

        public IDictionary<int, AbilityRarity> AbilityRarities { get; set; } =
            new Dictionary<int, AbilityRarity>();

		/// <summary>
		/// Looks up the settings by id and returns their DbEntity, or null when the id is absent;
		/// an entry whose DbEntity is null gives null too.
		/// </summary>
		public Ability GetAbility(int abilityId)
		{
			ComplexAbilitySettings ab;
			return Abilities.TryGetValue(abilityId, out ab) ? ab.DbEntity : null;
		}

		public Dictionary<int, Item> Items { get; set; } = new Dictionary<int, Item>();

		IDictionary<int, Item> IBalanceData.Items { get { return Items; } }

		public Dictionary<string, BattleReward> BattleRewards { get; set; } = new Dictionary<string, BattleReward>();

		public Dictionary<int, ReusableBuff> ReusableBuffs { get; set; } = new Dictionary<int, ReusableBuff>();

		public Dictionary<int, PlayerLevel> PlayerLeveling { get; set; } = new Dictionary<int, PlayerLevel>();

        IDictionary<int, PlayerLevel> IBalanceData.PlayerLeveling { get { return PlayerLeveling; } }

		public IEnumerable<Item> GetClassItems(CharacterClass @class)
		{
			return GetClassItems(@class.Id);
		}

		/// <summary>
		/// The Where query is lazy: it runs again on each enumeration against the Items dictionary
		/// at that moment, and every item's Class must be non-null for it to complete.
		/// </summary>
		public IEnumerable<Item> GetClassItems(int classId)
		{
			return Items.Values.Where(it => it.Class.Id == classId);
		}

		public Dictionary<int, Amulet> Amulets { get; set; } = new Dictionary<int, Amulet>();

		public Dictionary<int, SmartChallengeFullSettings> SmartChallenges { get; set; } = new Dictionary<int, SmartChallengeFullSettings>();

		public Dictionary<int, GuildBadgePresetInfo> GuildBadgePresets { get; set; } = new Dictionary<int, GuildBadgePresetInfo>();

        public int SmartChallengesCountPerUser { get; set; } = 3;

        /// <summary>
        /// 24*3600 gives 86400, the number of seconds in a day.
        /// </summary>
        public int SmartChallengesRestartTimeS { get; set; } = 24*3600;

        public int GuildMaxUsers { get; set; }

        public List<SlotPrice> SlotPrices { get; set; } = new List<SlotPrice>();

        public int PotionRestorationSeconds { get; set; }

        public int UserMaxPotions { get; set; }

        public int PotionCoinsPrice { get; set; }

        public int PotionGoldPrice { get; set; }

        public int GuildBattleCharacterRespawnCount { get; set; }

        public int GuildBattleMinUsers { get; set; }

        public int GuildBattleGoldCost { get; set; }

        public int KillsForPowerPoint { get; set; }

        public int CastleDefenseNexusRespawnTime { get; set; }

        public int LeaguePromotionPercent { get; set; }

        public int LeagueDemotionPercent { get; set; }

        public int GuildLeaguePromotionPercent { get; set; }

        public int GuildLeagueDemotionPercent { get; set; }

        public int FlagModeFlagRespawnTimer { get; set; }

        public int FlagReturnMode { get; set; }

        public int CastleDefenseRounds { get; set; }

        public int MaxPower { get; set; }

        public int MatchingTimeout2 { get; set; }

        public int MatchingDeathmatchPlayersCount { get; set; }

        public int MatchingDeathmatchBotsTargetPlayersCount { get; set; }

        public int MatchingTeamFightTeamSize { get; set; }

        public int MatchingTeamFightBotsTargetTeamSize { get; set; }

        public int MatchingAdvancedModesTeamSize { get; set; }

        public int MatchingAdvancedModesBotsTargetTeamSize { get; set; }
        
        public Dictionary<string, IAP> IAPs { get; set; } = new Dictionary<string, IAP>();
        
        public string IAPBundlePrefix { get; set; } = "com.example.knightssaga.";

        public float VipPotionsRegenerationBonus { get; set; }

        public float VipAdditionalXPBonus { get; set; }

        public float VipAdditionalCoinsBonus { get; set; }

        public float VipReduceUpgradeTime { get; set; }

        public float VipReduceDieWaitingTime { get; set; }

        public int VipPotionSlotsCount { get; set; }

		IDictionary<string, IAP> IBalanceData.IAPs { get { return IAPs; } }

        public Dictionary<int, CurrencyExchange> CurrencyExchanges { get; set; } = new Dictionary<int, CurrencyExchange>();

		public IDictionary<int, StoreTierChestCost> StoreTierChestCosts { get; set; } = new Dictionary<int, StoreTierChestCost>();

		public IDictionary<int, StorePackage> StorePackages { get; set; } = new Dictionary<int, StorePackage>();

        /// <summary>
        /// 24 * 3600 * 1000 gives 86,400,000, the milliseconds in a day, which fits well within
        /// int's 2,147,483,647 limit.
        /// </summary>
        public int StoreTalentsGenerationPeriod { get; set; } = 24 * 3600 * 1000;

		public Dictionary<int, PowerUpBuffSettings> PowerUps { get; set; } = new Dictionary<int, PowerUpBuffSettings>();

		public Dictionary<int, VipRank> VipRanks { get; set; } = new Dictionary<int, VipRank>();

		IDictionary<int, VipRank> IBalanceData.VipRanks { get { return VipRanks; } }

        public int VipExpirationTimeExtensionByMatchS { get; set; } = 24*3600;

        public int VipFacebookLoginPointsBonus { get; set; } = 10;

        public int DifficultyCounterMaxValue { get; set; } = 4;

        public int GuildNameLengthMax { get; set; } = 15;

        public int GuildNameLengthMin { get; set; } = 3;

        public int UserRatingMaximum { get; set; } = 3500;

        public int FlagModeFlagReturnTimer { get; set; } = 10000;

        public int FlagDelayedPickupTime { get; set; } = 3000;

        public int FlagDelayedPickupDistance { get; set; } = 1;

        public int FlagModeMaximumFlagsForMatch { get; set; } = 3;

        public int RewardedVideoMaxViewsPerDay { get; set; } = 100;

        /// <summary>
        /// Five minutes converted to milliseconds is 300000, cast from double to int.
        /// </summary>
        public int RewardedVideoMinInterval { get; set; } = (int) TimeSpan.FromMinutes(5).TotalMilliseconds;

        public DailyBonus[] DailyBonuses { get; set; } = new DailyBonus[]{};

        public Dictionary<GameMode, ConfigurationGameMode> GameModeConfigurations { get; set; } = new Dictionary<GameMode, ConfigurationGameMode>();

        public IDictionary<int, string> StatisticsCounterTypes { get; set; } = new Dictionary<int, string>();

        public Dictionary<int, CharacterColorPreset> CharacterColorPresets { get; set; } = new Dictionary<int, CharacterColorPreset>();

        public Dictionary<int, ClassTierInfo> Tiers { get; set; } = new Dictionary<int, ClassTierInfo>();

        public Dictionary<int, ItemType> ItemTypes { get; set; } = new Dictionary<int, ItemType>();

        IDictionary<int, CharacterColorPreset> IBalanceData.CharacterColorPresets { get { return CharacterColorPresets; } }

        IDictionary<int, ItemType> IBalanceData.ItemTypes { get { return ItemTypes; } }

        public float ItemsLootChanceSum { get; set; }

        public int ProtectTheKingRoundTimeout { get; set; } = 60 * 1000;

        public int ProtectTheKingRounds { get; set; } = 3;

        public int ProtectTheKingWinXPRoundBonus { get; set; } = 1;

        public int ProtectTheKingEndPauseBetweenRounds { get; set; } = 3000;

        public int CastleDefenseXPRoundBonus { get; set; }

        public int CastleDefenseTimeout { get; set; }

        public int GuildFirstJoinRewardGold { get; set; } = 1;

        public int GoldPerLevel { get; set; }

        public int GoldPerClassLevel { get; set; }

        public BotName[] BotNames { get; set; } = new BotName[]{};

        public Dictionary<int, ChallengeFullSettings> Challenges { get; set; } = new Dictionary<int, ChallengeFullSettings>();

        public int TournamentS { get; set; }

        public int Leagues { get; set; }

        public int GuildLeagues { get; set; }

        public int PotionsConsumePerGame { get; set; }

        public int MaxGuildSignatureLength { get; set; }

        public int MaxUserSignatureLength { get; set; }

        public int FacebookConnectionGoldBonus { get; set; }

        public int FacebookInviteGoldBonus { get; set; }

        public bool FacebookDoFriendsSync { get; set; }

		public TournamentReward[] TournamentRewards { get; set; } = new TournamentReward[0];

		public Dictionary<int, Reward> Rewards { get; set; } = new Dictionary<int, Reward>();

		/// <summary>
		/// Two levels of lookup: the outer key is the reward condition, the inner dictionary is
		/// keyed by int.
		/// </summary>
		public IDictionary<TournamentLeagueReward.RewardCondition, IDictionary<int, TournamentLeagueReward>> TournamentLeagueRewards { get; set; } =
			new Dictionary<TournamentLeagueReward.RewardCondition, IDictionary<int, TournamentLeagueReward>>();

		/// <summary>
		/// Keeps League-type entries for the given league whose Position is at least the requested
		/// position, then takes the one with the smallest Position, so each entry's Position marks
		/// the last place its reward covers. Example: entries at 1, 3 and 10; position 4 picks 10,
		/// position 3 picks 3, position 11 picks none. The null-conditional then yields null when
		/// no entry was picked.
		/// </summary>
		public Reward GetTournamentLeagueReward(int league, int position)
		{
			TournamentReward ret = TournamentRewards
				.Where(x => x.Type == TournamentReward.TournamentRewardType.League && x.League == league && x.Position >= position)
				.MinByOrDefault(x => x.Position);
			return ret?.Reward;
		}

		/// <summary>
		/// Same rule as the league lookup, but over GuildLeague-type entries and a guild's
		/// position.
		/// </summary>
		public Reward GetTournamentGuildLeagueReward(int league, int guildPosition)
		{
			TournamentReward ret = TournamentRewards
				.Where(x => x.Type == TournamentReward.TournamentRewardType.GuildLeague && x.League == league && x.Position >= guildPosition)
				.MinByOrDefault(x => x.Position);
			return ret?.Reward;
		}

		/// <summary>
		/// Class, global and guild rewards ignore the league and share the position rule in
		/// GetTournamentReward.
		/// </summary>
		public Reward GetTournamentClassReward(int position)
		{
			return GetTournamentReward(position, TournamentReward.TournamentRewardType.Class);
		}

		public Reward GetTournamentGlobalReward(int position)
		{
			return GetTournamentReward(position, TournamentReward.TournamentRewardType.Global);
		}

		public Reward GetTournamentGuildReward(int position)
		{
			return GetTournamentReward(position, TournamentReward.TournamentRewardType.Guild);
		}

		/// <summary>
		/// Filters only by type and Position &gt;= position, then picks the smallest qualifying
		/// Position; with entries at 5 and 20, position 6 gets the reward at 20.
		/// </summary>
		private Reward GetTournamentReward(int position, TournamentReward.TournamentRewardType t)
		{
			TournamentReward ret = TournamentRewards
				.Where(x => x.Type == t && x.Position >= position)
				.MinByOrDefault(x => x.Position);
			return ret?.Reward;
		}

		/// <summary>
		/// Useful to fix reward ids from remote DB.
		/// </summary>
		public Reward TransformRewardToLocal(Reward reward)
		{
			// Returns null when either the incoming reward or the Rewards dictionary is null, so
			// callers need no separate guard.
			if (reward == null || Rewards == null)
				return null;
			// The parameter is reused as the out variable: on a hit it becomes the local Reward
			// stored under the same Id, and on a miss the method returns null.
			return Rewards.TryGetValue(reward.Id, out reward) ? reward : null;
		}

		/// <summary>
		/// Returns the same dictionary object as MatchPlaceCustomRewards, which is declared just
		/// below.
		/// </summary>
		IDictionary<int, MatchPlaceCustomReward> IBalanceData.MatchPlaceCustomRewards { get { return MatchPlaceCustomRewards; } }

		public Dictionary<int, MatchPlaceCustomReward> MatchPlaceCustomRewards { get; set; } = new Dictionary<int, MatchPlaceCustomReward>();

		public int MatchFinishedVotesPerUser { get; set; } = 1;

		public int MatchSerialKillCoinsStep { get; set; }

		public int LobbyInvitingMaxRatingGap { get; set; } = 175;

		public int LobbyInvitesMaximumNumber { get; set; } = 2;

		public bool ChestsSystemEnabled { get; set; } = true;

		public int ChestSlotsCountDaily { get; set; } = 2;

		public int ChestBatlesToStartDailyChests { get; set; } = 2;

		public int ChestAmountOfTutorialBattles { get; set; } = 2;

		public int ChestMaximumDailyChestsForLongPriod { get; set; } = 2;

		/// <summary>
		/// 24 hours in milliseconds is 86,400,000, cast to int.
		/// </summary>
		public int ChestDailyChestsLongPriod { get; set; } = (int)TimeSpan.FromHours(24).TotalMilliseconds;

		public int ChestSlotsCountBonus { get; set; } = 4;

		/// <summary>
		/// 6 hours in milliseconds is 21,600,000, cast to int.
		/// </summary>
		public int ChestCreatePeriod { get; set; } = (int)TimeSpan.FromHours(6).TotalMilliseconds;

		public IDictionary<int, ChestType> ChestTypes { get; set; } = new Dictionary<int, ChestType>();

		public IDictionary<int, Tier> ChestTiers { get; set; } = new Dictionary<int, Tier>();

		public int RarityForProbabilityReplacementNominator { get; set; } = 4;

		public IDictionary<int, ChestSlot> ChestSlots { get; set; } = new Dictionary<int, ChestSlot>();

		public List<ChestSlotRarityUpdateCoeff> ChestSlotRarityUpdateCoefficients { get; set; } = new List<ChestSlotRarityUpdateCoeff>();

		public int ChestOverwhelmedSpamTimes { get; set; } = 1;

		public DailyBonusCalculator DailyBonusCalculator { get; set; }

		public LeaguesLocalization LeaguesLocalization { get; set; }

	    public Calculator BalanceCalculator { get; set; }
	    BalanceService _balance;
	    /// <summary>
	    /// Returns null without caching while BalanceCalculator is null. On the first access after
	    /// it is set, it creates BalanceService(BalanceCalculator, this) and stores it in _balance;
	    /// later accesses return that cached object even if BalanceCalculator is replaced
	    /// afterwards.
	    /// </summary>
	    public BalanceService GameBalance
	        =>
	            _balance
	            ?? (BalanceCalculator == null
	                ? null
	                : (_balance = new BalanceService(BalanceCalculator, this)));
	    #endregion

		/// <summary>
		/// The setter is private and is only called by the constructor, so Instance always refers
		/// to the most recently constructed object.
		/// </summary>
		public static StaticDataService Instance { get; private set; }

        public StaticDataService()
        {
            // Property initializers have already run at this point, but values assigned after
            // construction have not, so Instance can be read before its data is filled in.
            Instance = this;
		}

		public string FacebookLikePageId { get; set; }

		public int FacebookLikePageGoldReward { get; set; }

		public int ControlAreaSeconds { get; set; }

        public int PotBonusBurnPeriodHours { get; set; }

        public float PotBonusBurnK { get; set; }

        public float PotBonusIntakeK { get; set; }

        public int PotBonusClaimDayOfWeek { get; set; }

        public int PreShutdownTimeDisallowGameMs { get; set; }

		public int ChallengesResetAtHour { get; set; }

		public int ChallengesPerUserPerDay { get; set; }

		public int ChallengesPerUserAtOnce { get; set; }

		public int GuildCreatorMinPlayerLevel { get; set; }

		public int GuildCreationGoldPrice { get; set; }

		/// <summary>
		/// Has no initializer, so it stays null until assigned, and MapNames and MapInfos need it
		/// set before they are read.
		/// </summary>
		public Dictionary<string, Map> Maps { get; set; }

		/// <summary>
		/// Builds a new array of the map names on each access, in the dictionary's enumeration
		/// order.
		/// </summary>
		public string[] MapNames => Maps.Keys.ToArray();

		/// <summary>
		/// Projects each map's PublicInfo into a new array on each access, in the same order as the
		/// dictionary's values.
		/// </summary>
		public GameMapPublicInfo[] MapInfos => Maps.Values.Select(x => x.PublicInfo).ToArray();

		public int NewTiersIapDefaultVipBalancePoints { get; set; }

		public bool ChestsUseMaxAbilityLevel { get; set; }
	}
}
