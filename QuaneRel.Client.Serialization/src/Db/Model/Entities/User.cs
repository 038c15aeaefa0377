/*
 * Holds one player's account state: guild membership, VIP, potions, currencies, match statistics,
 * tutorials and owned collections. Many counters live in the UpdateableData container, and the
 * User properties for them only read and write through to it. Configure must run with a
 * StaticDataService before Level, the VIP and potion methods, rewarded-video checks or XP and coin
 * bonuses are used, because each of these reads the services and balance data it caches. Gold,
 * coins and XP change only through ChangeGold, ChangeCoins and AddXP, which also keep the earned
 * and spent totals. The nested PublishedInfo struct is a snapshot copied from a User for sharing,
 * and its equality depends on Id alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using AqlaSerializer;
using Iesi.Collections.Generic;
using QuaneRel.Common.GameBalance;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Db.Model.Services;

namespace QuaneRel.Db.Model.Entities {
    /// <summary>
    /// Persisted and serialized player entity. Every member is virtual, so subclasses can override
    /// any of them. The wrapper properties marked NonSerializableMember for model 3 are left out of
    /// that model, and their values travel inside UpdateableData instead.
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = 3)]
    public class User {
        // this is not very good architecture by itself
        // but luckily { User } is not serialized along with this field
        private volatile int _guildId;
        /// <summary>
        /// Backing field for GuildIdRequested. It uses the same encoding as _guildId, where 0
        /// stands for "no guild". A plain int is used because C# does not allow volatile on int?.
        /// </summary>
        private volatile int _guildIdRequested;
        /// <summary>
        /// Cached by Configure from the balance data. It stays null until then, so every potion
        /// method below depends on Configure having run.
        /// </summary>
        private PotionService _potionService;
        /// <summary>
        /// Cached by Configure. GetVipRank and GetVipRankStatus call into it.
        /// </summary>
        private VipService _vipService;
        /// <summary>
        /// Kept for Level, the rewarded-video limits and the VIP bonus factors. ToString checks it
        /// for null before asking for Level.
        /// </summary>
        private StaticDataService _staticData;

        /// <summary>
        /// Lets a User be used wherever a PublishedInfo is expected. The copy is always marked
        /// active, while IsInGame and IsWithTeam keep their default false.
        /// </summary>
        public static implicit operator PublishedInfo(User user) {
            return new PublishedInfo(user) { IsActive = true };
        }

        public User() {}

        /// <summary>
        /// Stores the static data and its two balance services, then pushes the same data down the
        /// object graph. Each character also receives this user as its owner, and each chest
        /// receives the data. Null collections are skipped, but the first line does not guard
        /// against a null staticData. Call this again after a User is loaded or deserialized,
        /// before any method that uses the services.
        /// </summary>
        public virtual void Configure(StaticDataService staticData) {
            _staticData = staticData;
            _potionService = _staticData.GameBalance.Potion;
            _vipService = _staticData.GameBalance.Vip;
            if (Characters != null) {
                foreach (var character in Characters) {
                    character.Configure(staticData, this);
                }
            }
            if (Chests != null) {
                foreach (var chest in Chests) {
                    chest.Configure(staticData);
                }
            }
        }

        public virtual int Id { get; set; }

        /// <summary>
        /// Stored inside UpdateableData like the marked wrappers below, but without the
        /// NonSerializableMember attribute.
        /// </summary>
        public virtual DateTime LastLoginAt {
            get { return UpdateableData.LastLoginAt; }
            set { UpdateableData.LastLoginAt = value; }
        }
        public virtual DateTime LastDifficultySessionStartedAt { get; set; }

        [NonSerializableMember(ModelId = 3)]
        public virtual int DifficultyCounter {
            get { return UpdateableData.DifficultyCounter; }
            set { UpdateableData.DifficultyCounter = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual PlayStyleEntityComponent PlayStyle {
            get { return UpdateableData.PlayStyle; }
            set { UpdateableData.PlayStyle = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual DateTime? LastRewardedVideoViewAt {
            get { return UpdateableData.LastRewardedVideoViewAt; }
            set { UpdateableData.LastRewardedVideoViewAt = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual int RewardedVideoViewsThisDay {
            get { return UpdateableData.RewardedVideoViewsThisDay; }
            set { UpdateableData.RewardedVideoViewsThisDay = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual int SessionsWithoutLevelUp {
            get { return UpdateableData.SessionsWithoutLevelUp; }
            set { UpdateableData.SessionsWithoutLevelUp = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual float AverageMatchPlace {
            get { return UpdateableData.AverageMatchPlace; }
            set { UpdateableData.AverageMatchPlace = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual int TotalSessions {
            get { return UpdateableData.TotalSessions; }
            set { UpdateableData.TotalSessions = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual int MatchFinishedVotes {
            get { return UpdateableData.MatchFinishedVotes; }
            set { UpdateableData.MatchFinishedVotes = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual float AverageMatchPlaceIn10Battles {
            get { return UpdateableData.AverageMatchPlaceIn10Battles; }
            set { UpdateableData.AverageMatchPlaceIn10Battles = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual int TotalMatchLifeTimeS {
            get { return UpdateableData.TotalMatchLifeTimeS; }
            set { UpdateableData.TotalMatchLifeTimeS = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual int TotalMatchDeaths {
            get { return UpdateableData.TotalMatchDeaths; }
            set { UpdateableData.TotalMatchDeaths = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual int TotalPlayTimeS {
            get { return UpdateableData.TotalPlayTimeS; }
            set { UpdateableData.TotalPlayTimeS = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual int HighestDamageDealt {
            get { return UpdateableData.HighestDamageDealt; }
            set { UpdateableData.HighestDamageDealt = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual float AverageKillsPerBattle {
            get { return UpdateableData.AverageKillsPerBattle; }
            set { UpdateableData.AverageKillsPerBattle = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual float AverageXPPerBattle {
            get { return UpdateableData.AverageXPPerBattle; }
            set { UpdateableData.AverageXPPerBattle = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual int TotalEarnedCoins {
            get { return UpdateableData.TotalEarnedCoins; }
            set { UpdateableData.TotalEarnedCoins = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual int TotalEarnedGold {
            get { return UpdateableData.TotalEarnedGold; }
            set { UpdateableData.TotalEarnedGold = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual bool HasBonusRefill {
            get { return UpdateableData.HasBonusRefill; }
            set { UpdateableData.HasBonusRefill = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual int TotalSpentCoins {
            get { return UpdateableData.TotalSpentCoins; }
            set { UpdateableData.TotalSpentCoins = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual int TotalSpentGold {
            get { return UpdateableData.TotalSpentGold; }
            set { UpdateableData.TotalSpentGold = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual int VictoryChestsCounter {
            get { return UpdateableData.VictoryChestsCounter; }
            set { UpdateableData.VictoryChestsCounter = value; }
        }

        /// <summary>
        /// Holds the frequently changing values that the wrapper properties read and write through.
        /// It is created eagerly, so the wrappers work on a new User. Replacing it swaps every
        /// wrapped value at once.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual UserUpdateableDataContainer UpdateableData { get; set; } = new UserUpdateableDataContainer();

        /// <summary>
        /// Read-only here. ChangeGold is the only member in this class that writes it.
        /// </summary>
        public virtual int Gold { get { return UpdateableData.Gold; } }
        /// <summary>
        /// Read-only here. ChangeCoins is the only member in this class that writes it.
        /// </summary>
        public virtual int Coins { get { return UpdateableData.Coins; } }
        /// <summary>
        /// Read-only here. AddXP adds to it, and Level is derived from it.
        /// </summary>
        public virtual int XP { get { return UpdateableData.XP; } }

        [NonSerializableMember(ModelId = 3)]
        public virtual int Rating {
            get { return UpdateableData.Rating; }
            set { UpdateableData.Rating = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual int CollectedLootableXP {
            get { return UpdateableData.CollectedLootableXP; }
            set { UpdateableData.CollectedLootableXP = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual int TournamentXP {
            get { return UpdateableData.TournamentXP; }
            set { UpdateableData.TournamentXP = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual int TournamentClassXP {
            get { return UpdateableData.TournamentClassXP; }
            set { UpdateableData.TournamentClassXP = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual int TournamentXpInCurrentGuild {
            get { return UpdateableData.TournamentXpInCurrentGuild; }
            set { UpdateableData.TournamentXpInCurrentGuild = value; }
        }

        /// <summary>
        /// Raw stored amount. Callers normally use GetPotions or SetPotions, which pass through the
        /// potion service together with a time.
        /// </summary>
        [NonSerializableMember(ModelId = 3)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual float StoredPotions {
            get { return UpdateableData.StoredPotions; }
            set { UpdateableData.StoredPotions = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual DateTime PotionsSetAtTime {
            get { return UpdateableData.PotionsSetAtTime; }
            set { UpdateableData.PotionsSetAtTime = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual int MaxUserXPForMatch {
            get { return UpdateableData.MaxUserXPForMatch; }
            set { UpdateableData.MaxUserXPForMatch = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual int PotBonusCoins {
            get { return UpdateableData.PotBonusCoins; }
            set { UpdateableData.PotBonusCoins = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual int PotBonusCollectibleCoins {
            get { return UpdateableData.PotBonusCollectibleCoins; }
            set { UpdateableData.PotBonusCollectibleCoins = value; }
        }

        // if someone claims potions bonus on 15:00, he would receive what was earned from 15:00 the next day (not the previous day)
        // avoid separate property "profit collected date", it's anyways achieves the same with this property
        public virtual DateTime PotBonusLastTakeAt { get; set; }
        public virtual int? PotBonusLatestTakeCoins { get; set; }
        public virtual DateTime? PotBonusLatestPassedClaimDate { get; set; }
        
        [NonSerializableMember(ModelId = 3)]
        public virtual DateTime PotBonusBurnTimerStartAt {
            get { return UpdateableData.PotBonusBurnTimerStartAt; }
            set { UpdateableData.PotBonusBurnTimerStartAt = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual int PotBonusDecreasedCounter {
            get { return UpdateableData.PotBonusDecreasedCounter; }
            set { UpdateableData.PotBonusDecreasedCounter = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual int LastLoginGuildUserLeaveCounter {
            get { return UpdateableData.LastLoginGuildUserLeaveCounter; }
            set { UpdateableData.LastLoginGuildUserLeaveCounter = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual int LastLoginGuildUserJoinCounter {
            get { return UpdateableData.LastLoginGuildUserJoinCounter; }
            set { UpdateableData.LastLoginGuildUserJoinCounter = value; }
        }

        [NonSerializableMember(ModelId = 3)]
        public virtual Character SelectedCharacter {
            get { return UpdateableData.SelectedCharacter; }
            set { UpdateableData.SelectedCharacter = value; }
        }

        public virtual bool HasFirstDeathmatchFreeRevives { get; set; }

        public virtual string Nickname { get; set; }

        public virtual bool FbLikeBonusReceived { get; set; }
        public virtual bool FbConnectionRewardReceived { get; set; }

        public virtual string Avatar { get; set; }
        public virtual DateTime? BonusAbilitySlotsEndAt { get; set; }
        public virtual DateTime? DailyBonusCycleEndAt { get; set; }
        public virtual DateTime RegistrationDate { get; set; }

        [Obsolete("Use new authentication mechanism")]
        public virtual string DeviceAuthKey { get; set; }

        public virtual int AdditionalPotionSlots { get; set; }
        public virtual DateTime? AdditionalPotionSlotsExpirationAt { get; set; }

        public virtual int PurchaseOfferAdditionalPotionSlots { get; set; }
        public virtual int LastNotifiedTournamentId { get; set; }

        public virtual int TournamentGobletsGlobal { get; set; }
        public virtual int TournamentGobletsGuild { get; set; }

        public virtual string GameCenterId { get; set; }
        public virtual string AndroidUserId { get; set; }

        public virtual long? FacebookId { get; set; }
        public virtual long? FacebookIdVerified { get; set; }

        public virtual DateTime LastDailyLogin { get; set; }
        public virtual int? MostUsedCharacterClassId { get; set; }

        public virtual int LastDailyBonusDay { get; set; }
        public virtual int TotalPurchasedGold { get; set; }
        public virtual int TotalPurchasedCoins { get; set; }

        public virtual int ChallengeRestartNumber { get; set; }

        public virtual bool HasComeBackBonus { get; set; }
        public virtual int ComebackBonusCoins { get; set; }
        public virtual int ComebackBonusGold { get; set; }

        /// <summary>
        /// Do no not use this by yourself. Use SetVipRank() instead
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual int LastSetVipRankNr { get; set; }
        // note that last rank can live up to 24 hours after the time runs out 
        // so to check CurrentVipRank().VipBalance >= path.VipBalance works still
        public virtual DateTime VipRankSetAt { get; set; }

        public virtual int VipBalance { get; set; }

        [NonSerializableMember(ModelId = 3)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual DateTime VipCountdownStartAt {
            get { return UpdateableData.VipCountdownStartAt; }
            set { UpdateableData.VipCountdownStartAt = value; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual int? VipStoredCountdownS {
            get { return UpdateableData.VipStoredCountdownS; }
            set { UpdateableData.VipStoredCountdownS = value; }
        }

        public virtual VipRank GetVipRank(DateTime serverUtc) {
            return _vipService.GetVipRank(this, serverUtc);
        }

        public virtual GetVipRankStatusResult GetVipRankStatus(DateTime serverUtc) {
            return _vipService.GetVipRankStatus(this, serverUtc);
        }

        public virtual GuildPromotion.Level GuildPromotionLevel { get; set; }
        public virtual int? LastLoginGuildId { get; set; }
        public virtual bool GuildFirstJoinRewarded { get; set; }
        public virtual bool GuildFirstJoinRewardReceived { get; set; }
        public virtual int AdminLevel { get; set; }
        public virtual int League { get; set; }
        public virtual int LastLoadTournamentId { get; set; }
        public virtual string Country { get; set; }
        public virtual bool WasTutorial1Passed { get; set; }
        public virtual bool WasTutorial2Passed { get; set; }
        public virtual bool WereAllTutorialsPassed { get; set; }

        /// <summary>
        /// Recomputed on every read from the current XP through the player balance table. It needs
        /// Configure to have set _staticData first.
        /// </summary>
        public virtual int Level { get { return _staticData.GameBalance.Player.GetCurrentLevelByXP(UpdateableData.XP); } }

        public virtual int? ActiveAmuletId { get; set; }
        public virtual DateTime AmuletSetAtTime { get; set; }

        public virtual DataSharedStorage<Guild.PublishedInfo> GuildPublishedInfo { get; set; }
        public virtual DataSharedStorage<Guild.PublishedInfo> GuildRequestedPublishedInfo { get; set; }

        public virtual DateTime? SmartChallengesWereSetAtTime { get; set; }
        public virtual bool SmartChallengeRestartWasViewed { get; set; }

        /// <summary>
        /// Reads the volatile field once into a local so the zero check and the returned value
        /// agree. Setting null stores 0, and setting 0 also reads back as null.
        /// </summary>
        public virtual int? GuildId {
            get {
                var guildId = _guildId;
                return guildId == 0 ? (int?)null : guildId;
            }
            set {
                _guildId = value ?? 0;
            }
        }

        // is only set when { Guild.Ids.Count == 1 }
        // otherwise { GuildId } is used
        public virtual int? GuildIdRequested {
            // Same encoding as GuildId: a stored 0 reads back as null.
            get {
                var guildId = _guildIdRequested;
                return guildId == 0 ? (int?)null : guildId;
            }
            set {
                _guildIdRequested = value ?? 0;
            }
        }
        
        public virtual bool HasFreeNicknameChange { get; set; }
        public virtual bool IsPushEnabled { get; set; }
        public virtual DateTime? LobbyGlobalChatBannedUntil { get; set; }
        
        [Obsolete]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual DateTime? VipEndTime { get; set; }
        /// <summary>
        /// Compares against the machine clock, not a passed-in time. A null VipEndTime makes the
        /// lifted comparison false, so the user counts as not VIP.
        /// </summary>
        [Obsolete]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual bool IsVip => VipEndTime > DateTime.UtcNow;
        [Obsolete]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual bool IsVipInstantBoughtCharacter { get; set; }

        public virtual bool IsFuseRefillUsed { get; set; }

        public virtual string Signature { get; set; }


        public virtual DateTime? BannedFromGameExpirationAt { get; set; }
        public virtual bool BannedFromGame { get; set; }

        public virtual PublishingOnlineStatusMode PublishingOnlineStatusMode { get; set; }

        /// <summary>
        /// Every set starts empty. The setters allow a set to be replaced, including with null,
        /// which is why Configure and PublishedInfo still check Characters for null.
        /// </summary>
        public virtual Iesi.Collections.Generic.ISet<Character> Characters { get; set; } = new HashedSet<Character>();
        public virtual Iesi.Collections.Generic.ISet<UserItem> Items { get; set; } = new HashedSet<UserItem>();
        public virtual Iesi.Collections.Generic.ISet<UserStoredMatchResult> MatchResults { get; set; } = new HashedSet<UserStoredMatchResult>();
        public virtual Iesi.Collections.Generic.ISet<UserFacebookInvite> FacebookInvites { get; set; } = new HashedSet<UserFacebookInvite>();
        // flags are excluded from publishing because an evil user will be able to see who's flagged him later
        // (they are kept and deleted daily)
        // if all the flags (both incoming and outgoing) are removed right before publishing then it's ok
        public virtual Iesi.Collections.Generic.ISet<UserFlag> OutgoingFlags { get; set; } = new HashedSet<UserFlag>();
        public virtual Iesi.Collections.Generic.ISet<UserAbility> Abilities { get; set; } = new HashedSet<UserAbility>();
        public virtual Iesi.Collections.Generic.ISet<UserIncomingSupportMessage> IncomingSupportMessages { get; set; } = new HashedSet<UserIncomingSupportMessage>();
        public virtual Iesi.Collections.Generic.ISet<UserAuthenticationToken> AuthenticationTokens { get; set; } = new HashedSet<UserAuthenticationToken>();
        public virtual Iesi.Collections.Generic.ISet<UserChest> Chests { get; set; } = new HashedSet<UserChest>();
        public virtual Iesi.Collections.Generic.ISet<UserTutorial> Tutorials { get; set; } = new HashedSet<UserTutorial>();
        public virtual Iesi.Collections.Generic.ISet<UserSmartChallenge> SmartChallenges { get; set; } = new HashedSet<UserSmartChallenge>();
        public virtual Iesi.Collections.Generic.ISet<UserMap> Maps { get; set; } = new HashedSet<UserMap>();
        public virtual Iesi.Collections.Generic.ISet<GuildInvite> GuildInvites { get; set; } = new HashedSet<GuildInvite>();

        public virtual Iesi.Collections.Generic.ISet<UserFriendEntry> FriendEvents { get; set; } = new HashedSet<UserFriendEntry>();
        public virtual Iesi.Collections.Generic.ISet<UserFriendEntry> Friends { get; set; } = new HashedSet<UserFriendEntry>();

        /// <summary>
        /// The lifted comparison is false when BannedFromGameExpirationAt is null, so a flagged
        /// user with no expiry stays banned at any time. With expiry 10:00, a check at 09:59
        /// returns true and a check at 10:01 returns false. When BannedFromGame is false the result
        /// is always false.
        /// </summary>
        public virtual bool IsBannedFromGameNow(DateTime utcNow) {
            return BannedFromGame && !(utcNow > BannedFromGameExpirationAt);
        }

        /// <summary>
        /// Two tests must both pass. First, more milliseconds than RewardedVideoMinInterval must
        /// have passed since the last view. Second, the last view must be on another calendar day,
        /// or today's count must still be under the daily maximum. A user who has never viewed
        /// counts as viewing at DateTime's minimum value, which makes the interval huge and the
        /// date different. Example with a maximum of 3: after three views today the result is
        /// false, and the first check after midnight is true again.
        /// </summary>
        public virtual bool CheckCanCountRewardedVideo(DateTime utcNow) {
            var lastView = LastRewardedVideoViewAt ?? default(DateTime);
            var interval = utcNow - lastView;
            var staticData = _staticData;
            return 
                interval.TotalMilliseconds > staticData.RewardedVideoMinInterval && 
                (
                    lastView.Date != utcNow.Date 
                    || RewardedVideoViewsThisDay < staticData.RewardedVideoMaxViewsPerDay
                );
        }

        /// <summary>
        /// Call this after a view is counted. The first view on a new day resets the count to 1 and
        /// does not add to yesterday's number. When LastRewardedVideoViewAt is null, the stored
        /// count is incremented as it stands.
        /// </summary>
        public virtual void SetRewardedVideoViewed(DateTime utcNow) {
            if (LastRewardedVideoViewAt != null && LastRewardedVideoViewAt.Value.Date != utcNow.Date)
                RewardedVideoViewsThisDay = 1;
            else
                RewardedVideoViewsThisDay++;

            LastRewardedVideoViewAt = utcNow;
        }

        public virtual int TotalIapsMade { get; set; }

        [NonSerializableMember(ModelId = 3)]
        public virtual int SuccessIapsMade {
            get { return UpdateableData.SuccessIapsMade; }
            set { UpdateableData.SuccessIapsMade = value; }
        }

        /// <summary>
        /// Adds up TotalBattles from each character's public info. A null or empty set gives 0.
        /// </summary>
        public virtual int TotalBattles =>
            Characters?.Count > 0 ? Characters.Sum(c => c.PublicInfo.TotalBattles) : 0;

        /// <summary>
        /// The VIP bonus scales before adding, and the cast truncates. With a bonus of 0.5, adding
        /// 10 XP adds 15. It relies on _staticData only when IsVip is true.
        /// </summary>
        public virtual void AddXP(int xp) {
            if (IsVip)
                xp = (int) (xp * (1.0f + _staticData.VipAdditionalXPBonus));
            UpdateableData.XP += xp;
        }

        /// <summary>
        /// A positive diff can be scaled by the VIP coin bonus, and the scaled value goes into
        /// TotalEarnedCoins. A negative diff is clamped so the balance never drops below zero, and
        /// only the amount actually removed counts as spent. For example, with 30 coins a diff of
        /// -50 becomes -30, TotalSpentCoins rises by 30 and the balance ends at 0. A zero diff
        /// takes the spending branch and changes nothing.
        /// </summary>
        public virtual void ChangeCoins(int diff, bool vipBonusIfPositive = true) {
            if (diff > 0) {
                if (vipBonusIfPositive && IsVip)
                    diff = (int) (diff * (1.0f + _staticData.VipAdditionalCoinsBonus));
                TotalEarnedCoins += diff;
            } else {
                if (-diff > UpdateableData.Coins)
                    diff = -UpdateableData.Coins;
                TotalSpentCoins += -diff;
            }
            UpdateableData.Coins += diff;
        }

        /// <summary>
        /// Same clamping as ChangeCoins but with no VIP bonus. With 5 gold, a diff of -8 removes 5
        /// and adds 5 to TotalSpentGold, while a diff of +8 adds 8 to both Gold and
        /// TotalEarnedGold.
        /// </summary>
        public virtual void ChangeGold(int diff) {
            if (diff > 0) {
                TotalEarnedGold += diff;
            } else {
                if (-diff > UpdateableData.Gold)
                    diff = -UpdateableData.Gold;
                TotalSpentGold += -diff;
            }
            UpdateableData.Gold += diff;
        }

        /// <summary>
        /// This and the potion methods below hand this user and the given time to the cached
        /// PotionService, which does the calculation. Each of them needs Configure to have run.
        /// </summary>
        public virtual int GetOnePotionRefillSeconds(DateTime serverUtc) {
            return _potionService.GetOnePotionRefillSeconds(this, serverUtc);
        }

        public virtual float? GetNextPotionRefillSeconds(DateTime serverUtc) {
            return _potionService.GetNextPotionRefillSeconds(this, serverUtc);
        }

        public virtual int GetMaxPotions(DateTime serverUtc) {
            return _potionService.GetMaxPotions(this, serverUtc);
        }

        public virtual int GetPotions(DateTime serverUtc) {
            return _potionService.GetPotions(this, serverUtc);
        }

        public virtual float GetPotionsPrecise(DateTime serverUtc) {
            return _potionService.GetPotionsPrecise(this, serverUtc);
        }

        public virtual void SetPotions(float value, DateTime serverUtcNow) {
            _potionService.SetPotions(this, value, serverUtcNow);
        }

        /// <summary>
        /// Builds strings such as "User 7 [Guest]" for an empty nickname, or "User 7 abc, level 3"
        /// once the user is configured. The level part is left out when _staticData is unset, so
        /// the string can still be built before Configure.
        /// </summary>
        public override string ToString() {
            var str = "User " + Id + " ";
            str += !string.IsNullOrEmpty(Nickname) ? Nickname : "[Guest]";
            if (_staticData != null) {
                str += ", level " + Level;
            }
            return str;
        }

        /// <summary>
        /// Snapshot of a user's public data, copied from a live User at one moment. As a struct, it
        /// is copied on every assignment. The default value has Id 0 and counts as invalid.
        /// </summary>
        [Serializable, SerializableType(ModelId = 3)]
        public struct PublishedInfo {
            private StaticDataService _staticData;

            /// <summary>
            /// Only affects the copy it is called on, because this is a struct. Level and the
            /// character holders need it before use. The constructor calls it automatically when
            /// the source user was configured.
            /// </summary>
            public void Configure(StaticDataService staticData) {
                _staticData = staticData;
                if (SelectedCharacter != null)
                    SelectedCharacter.Configure(staticData);
                if (Characters != null) {
                    foreach (var character in Characters) {
                        character.Configure(staticData);
                    }
                }
            }

            /// <summary>
            /// Id 0 marks an empty snapshot, such as default(PublishedInfo) or one built from a
            /// null user.
            /// </summary>
            public bool IsValid {
                get { return Id != 0; }
            }

            public int Id { get; set; }
            public string Nickname { get; set; }
            public int GuildId { get; set; }
            public string LoadedGuildName { get; set; }
            public string LoadedGuildBadgeCustomData { get; set; }
            public int? LoadedGuildBadgePresetInfoId { get; set; }
            public int XP { get; set; }
            public int Rating { get; set; }
            public int CollectedLootableXP { get; set; }
            public int TotalPlayTimeS { get; set; }
            public int HighestDamageDealt { get; set; }
            public int MatchFinishedVotes { get; set; }
            public float AverageKillsPerBattle { get; set; }
            public float AverageXPPerBattle { get; set; }
            public int? MostUsedCharacterClassId { get; set; }
            public int TotalEarnedCoins { get; set; }
            public int TotalEarnedGold { get; set; }
            public int TournamentXpInCurrentGuild { get; set; }
            public bool IsActive { get; set; }
            public bool IsInGame { get; set; }
            public bool IsWithTeam { get; set; }
            public CharacterPublicInfoHolder SelectedCharacter { get; set; }
            public int ActiveAmuletId { get; set; }
            public int League { get; set; }
            public int TournamentXP { get; set; }
            public int TournamentClassXP { get; set; }
            public CharacterPublicInfoHolder[] Characters { get; set; }
            public int TournamentGobletsGlobal { get; set; }
            public int TournamentGobletsGuild { get; set; }
            public long? FacebookId { get; set; }
            public GuildPromotion.Level GuildPromotionLevel { get; set; }
            public string Signature { get; set; }
            public string Avatar { get; set; }
            public int LastSetVipRankNr { get; set; }
            // note that last rank can live up to 24 hours after the time runs out 
            // so to check CurrentVipRank().VipBalance >= path.VipBalance works still
            public DateTime VipRankSetAt { get; set; }
            public int VipBalance { get; set; }
            public UserItemShortInfo[] Items { get; set; }
            public PlayStyleEntityComponent PlayStyle { get; set; }
            /// <summary>
            /// Uses the same XP-to-level lookup as User.Level, so it depends on Configure having
            /// set _staticData.
            /// </summary>
            public int Level { get { return _staticData.GameBalance.Player.GetCurrentLevelByXP(XP); } }
            public string Country { get; set; }

            /// <summary>
            /// The : this() call zeroes every field first, so a null user gives an invalid snapshot
            /// instead of an exception. Values are read one by one from the live object, so the
            /// copy reflects whatever each getter returns at that moment.
            /// </summary>
            public PublishedInfo(User user) : this() {
                if (user == null)
                    return;

                League = user.League;
                FacebookId = user.FacebookId; 
                Id = user.Id;
                Nickname = user.Nickname;
                GuildId = user.GuildId ?? 0;
                // Full memory fence. Reads written after it cannot move ahead of the GuildId read
                // above.
                Thread.MemoryBarrier();
                XP = user.XP;
                Rating = user.Rating;
                CollectedLootableXP = user.CollectedLootableXP;
                Signature = user.Signature;

                TournamentXP = user.TournamentXP;
                TournamentXpInCurrentGuild = user.TournamentXpInCurrentGuild;
                TournamentClassXP = user.TournamentClassXP;

                TournamentGobletsGlobal = user.TournamentGobletsGlobal;
                TournamentGobletsGuild = user.TournamentGobletsGuild;
                TotalPlayTimeS = user.TotalPlayTimeS;
                HighestDamageDealt = user.HighestDamageDealt;
                AverageKillsPerBattle = user.AverageKillsPerBattle;
                AverageXPPerBattle = user.AverageXPPerBattle;
                MostUsedCharacterClassId = user.MostUsedCharacterClassId;
                TotalEarnedCoins = user.TotalEarnedCoins;
                TotalEarnedGold = user.TotalEarnedGold;
                Country = user.Country;

                Avatar = user.Avatar;
                GuildPromotionLevel = user.GuildPromotionLevel;
                VipRankSetAt = user.VipRankSetAt;
                VipBalance = user.VipBalance;
                LastSetVipRankNr = user.LastSetVipRankNr;
                MatchFinishedVotes = user.MatchFinishedVotes;
                PlayStyle = user.PlayStyle;

                // The reference is read once into a local, so the null check and the PublicInfo
                // read below use the same character even if SelectedCharacter changes meanwhile.
                var selectedCharacter = user.SelectedCharacter;
                Thread.MemoryBarrier();
                SelectedCharacter = selectedCharacter?.PublicInfo;
                // Repeats the whole conversion until one pass finishes without throwing. Each pass
                // builds a fresh array, and null holders are dropped. The conversion from
                // Character to CharacterPublicInfoHolder is defined on those types.
                if (user.Characters != null)
                    while (true) {
                        try {
                            Characters = user.Characters
                                .Select(c => (CharacterPublicInfoHolder) c)
                                .Where(c => c != null)
                                .ToArray();
                        } catch (Exception) {
                            continue;
                        }
                        break;
                    }
                // A null amulet becomes 0 in the snapshot.
                ActiveAmuletId = user.ActiveAmuletId ?? 0;
                var items = user.Items.Select(x => new UserItemShortInfo(x)).ToArray();
                Items = items.ToArray();
                // Configures the snapshot with the same static data only when the source user had
                // it, so an unconfigured user produces an unconfigured snapshot.
                if(user._staticData != null)
                    Configure(user._staticData);
            }
            
            /// <summary>
            /// Two snapshots are equal when their Ids match, even if they were taken at different
            /// times and every other field differs. Any object that is not a PublishedInfo,
            /// including null, is unequal.
            /// </summary>
            public override bool Equals(object obj) {
                if (obj == null || !(obj is PublishedInfo))
                    return false;
                var other = (PublishedInfo) obj;
                return other.Id == Id;
            }

            /// <summary>
            /// Uses the Id directly, which matches Equals, so snapshots of the same user fall into
            /// the same hash bucket.
            /// </summary>
            public override int GetHashCode() {
                return Id;
            }

            /// <summary>
            /// Uses invariant culture. The doubled braces print as literal braces, so Id 5 with
            /// nickname abc gives { User 5 - "abc" }.
            /// </summary>
            public override string ToString() {
                if (!IsValid)
                    return "{ User (invalid) }";
                return string.Format(CultureInfo.InvariantCulture, "{{ User {0} - \"{1}\" }}", Id, Nickname);
            }

            /// <summary>
            /// Compares by Id only, the same rule as PublishedInfo.Equals, but works on the struct
            /// type directly without boxing to object. Default is one shared instance that
            /// dictionaries and sets can reuse.
            /// </summary>
            public class EqualityComparerById : IEqualityComparer<PublishedInfo> {
                public bool Equals(PublishedInfo x, PublishedInfo y) {
                    return x.Id == y.Id;
                }

                public int GetHashCode(PublishedInfo obj) {
                    return obj.Id.GetHashCode();
                }

                private static readonly EqualityComparerById _default = new EqualityComparerById();
                public static EqualityComparerById Default {
                    get { return _default; }
                }
            }
        }
    }
}
