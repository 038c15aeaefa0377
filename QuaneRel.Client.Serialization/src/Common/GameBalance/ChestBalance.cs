/*
 * Builds chests for a user: it picks a battle chest type at random, weighted by tier, looks up
 * store prices, and generates chest contents from tier-specific balance data. A chest is made by
 * CreateChestReward. It finds the user's tier from their rating, rolls coins, and unless the chest
 * is empty it builds slot mechanics through CreateSlots and SlotMechanicsBase.GetSlotMechanics.
 * Each slot then draws talent cards. All slots of one chest share a single
 * ChestSlotAbilityStorage, which records every grant and slot outcome and limits how many cards an
 * ability can still receive. Slots run in sequence, so each draw sees what earlier slots already
 * added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Logging;
using Iesi.Collections.Generic;
using QuaneRel.Common.GameBalance.Chest;
using QuaneRel.Common.GameBalance.Shared;
using QuaneRel.Common.Shared;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Shared;

namespace QuaneRel.Common.GameBalance
{
    /// <summary>
    /// Entry point for chest creation and selection. It needs balance data, tier lookup and ability
    /// lookup, all checked for null in the constructor.
    /// </summary>
    public class ChestBalance
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
        private readonly IBalanceData _bConfig;
        private readonly TierBalance _tierBalance;
        private readonly AbilityBalance _abilityBalance;
        /// <summary>
        /// Thread-static, so the value written by the constructor is seen only on the thread that
        /// built this instance; other threads read false.
        /// </summary>
        [ThreadStatic]
        public static bool UseMaxAbilityLevel;

        /// <summary>
        /// Filled on the first read of GetDailyChestType and reused afterwards.
        /// </summary>
        private ChestType _getDailyChestTypeCached;

        /// <summary>
        /// Returns the first chest type flagged IsDaily, searching only once; First throws
        /// InvalidOperationException when no chest type is daily.
        /// </summary>
        public ChestType GetDailyChestType
        {
            get
            {
                return _getDailyChestTypeCached ??
                       (_getDailyChestTypeCached =
                           _bConfig.ChestTypes.Values.First(c => c.IsDaily));
            }
        }

        public ChestBalance(IBalanceData staticDataReadOnce,
            TierBalance tierBalance, AbilityBalance abilityBalance)
        {
            if (staticDataReadOnce == null)
            {
                throw new ArgumentNullException("staticDataReadOnce");
            }
            if (tierBalance == null)
            {
                throw new ArgumentNullException("tierBalance");
            }
            if (abilityBalance == null)
            {
                throw new ArgumentNullException("abilityBalance");
            }
            _bConfig = staticDataReadOnce;
            _tierBalance = tierBalance;
            _abilityBalance = abilityBalance;

            // With the chest system disabled, UseMaxAbilityLevel keeps whatever value the current
            // thread already had.
            if (!_bConfig.ChestsSystemEnabled)
            {
                return;
            }
            UseMaxAbilityLevel = _bConfig.ChestsUseMaxAbilityLevel;
        }

        /// <summary>
        /// Generates full contents for the user's current tier and copies them into a new
        /// UserChest; fractional coins are rounded to the nearest integer.
        /// </summary>
        public UserChest ChestCreateFull(ChestType chestType, User user)
        {
            ChestContent content = CreateChestReward(user, chestType);
            var chest = new UserChest
            {
                ChestTypeId = chestType.Id,
                Abilities = new HashedSet<ChestAbility>(content.Abilities),
                SlotStates = content.SlotStates,
                Coins = (int)Math.Round(content.Coins),
                IsLocked = content.IsLocked
            };
            // Configure runs after all properties are set, so it sees the final contents.
            chest.Configure(_bConfig);
            return chest;
        }

        /// <summary>
        /// Runs the same reward path with empty set, so the tier lookup and coin roll still happen,
        /// but only the chest type and lock state are kept.
        /// </summary>
        public UserChest ChestCreateEmpty(ChestType chestType, User user)
        {
            ChestContent content = CreateChestReward(user, chestType, true);
            var chest = new UserChest
            {
                ChestTypeId = chestType.Id,
                IsLocked = content.IsLocked
            };
            chest.Configure(_bConfig);
            return chest;
        }

        /// <summary>
        /// Weighted random choice among victorious chest types, using their weight for the tier
        /// that the rating maps to. Example: weights A=5, B=3, C=2 give running totals 5, 8, 10; a
        /// roll of 6.4 selects B. Returns null when no victorious type has a positive weight.
        /// </summary>
        public ChestType GetRandomBattleChestType(int rating)
        {
            int tierId = _tierBalance.GetTierIdByRating(rating);

            double sum = 0;
            var chestRatings = new Dictionary<int, double>();
            // Every chest type, including non-victorious ones, must have a coefficient entry for
            // this tier id, because the sort indexes it before the filter runs.
            foreach (var chestType in _bConfig.ChestTypes.OrderByDescending(x => x.Value.ChestProgressCoefficients[tierId].Weight))
            {
                if (!chestType.Value.IsVictorious) { continue; }
                float weight = chestType.Value.ChestProgressCoefficients[tierId].Weight;
                if (weight <= 0) { continue; }
                sum += weight;
                // Stores the running total rather than the weight, so each type owns the interval
                // between the previous total and this one.
                chestRatings.Add(chestType.Key, sum);
            }

            ChestType chestWin = null;
            // Scales the random double to the total weight, so each type is hit in proportion to
            // its weight.
            double rnd = SharedUtilities.Rng.NextDouble() * sum;
            foreach (var chestType in chestRatings.OrderBy(x => x.Value))
            {
                // The scan goes in ascending running-total order, so the first total at or above
                // the roll is the interval that contains it.
                if (chestType.Value >= rnd)
                {
                    chestWin = _bConfig.ChestTypes[chestType.Key];
                    break;
                }
            }
            _log.Debug($"GetRandomBattleChestType: Chest winner {chestWin?.Id.ToString() ?? "NULL"}, rnd {rnd}, sum {sum}, rating {rating}");
            return chestWin;
        }

        /// <summary>
        /// Price of a chest type for the tier that the rating maps to, taken from the first store
        /// cost entry matching both the tier and the chest type.
        /// </summary>
        public int GetChestPriceInStore(int chestTypeId, int rating)
        {
            int tierId = _tierBalance.GetTierIdByRating(rating);
            return _bConfig.StoreTierChestCosts.Values.FirstOrDefault(c => c.TierId == tierId && c.ChestTypeId == chestTypeId).Price;
        }

        /// <summary>
        /// Rolls coins between the tier's CoinsMin and CoinsMax, and marks the chest locked when
        /// its open time in hours is positive. Card contents are added only when empty is false.
        /// </summary>
        private ChestContent CreateChestReward(User user, ChestType chestType, bool empty = false)
        {
            int tierId = _tierBalance.GetTierIdByRating(user.Rating);
            // The chest type must have an entry for the user's tier; otherwise First throws.
            ChestTier tier = chestType.ChestTierItems.First(g => g.TierId == tierId);

            var content = new ChestContent
            {
                ChestType = chestType,
                Coins = SharedUtilities.Rng.Next(tier.CoinsMin, tier.CoinsMax),
                IsLocked = chestType.TimeToOpenH > 0,
                TierId = tierId
            };

            if (!empty)
            {
                // Converts the storage's ability-to-card-count map into ChestAbility entries, one
                // for each ability granted.
                ChestSlotAbilityStorage abilities = ComputeChestAbilities(user, chestType, tier);
                content.Abilities = new HashSet<ChestAbility>(abilities.Abilities.Select(akvp => new ChestAbility
                {
                    AbilityId = akvp.Key,
                    Cards = akvp.Value
                }));
                content.SlotStates = abilities.SlotStates;
            }

            _log.Debug(
                $"CreateChestReward: empty {empty}, tierId {tierId}, chestType {chestType}, user {user}, content {content}");
            return content;
        }

        /// <summary>
        /// Creates one shared storage for this chest, builds every guaranteed slot, and then lets
        /// each slot draw cards into that storage, which is returned as the result.
        /// </summary>
        private ChestSlotAbilityStorage ComputeChestAbilities(User user, ChestType chestType, ChestTier chestTier)
        {
            int tierId = chestTier.TierId.Value;
            _log.Debug($"CountChestAbilities: tierId {tierId}, chestType {chestType}, guaranteedItems {chestTier}, user {user}");
            var storage = new ChestSlotAbilityStorage(_bConfig, user, _abilityBalance);

            var slots = new List<SlotMechanicsBase>();

            // Each entry pairs a slot template id with a slot count; the card total for that
            // template comes from ChestGuaranteedCards under the same key.
            chestTier.ChestGuaranteedSlots.ForEachElement(sc =>
            {
                // InsertRange at index 0 puts each later entry's slots ahead of earlier ones,
                // which changes the draw order and therefore which abilities still have room.
                slots.InsertRange(0,
                    CreateSlots(_bConfig.ChestSlots[sc.Key], sc.Value, chestTier.ChestGuaranteedCards[sc.Key], tierId,
                        storage));
            });

            // First generate cards for guaranteed slot
            slots.ForEachElement(s => s.GenerateTalentCard());

            return storage;
        }

        /// <summary>
        /// Splits cardsCount as evenly as possible over slotsCount slots, giving the remainder one
        /// card at a time to the first slots. slotsCount must be non-zero, or the division throws
        /// when the sequence is enumerated.
        /// </summary>
        private IEnumerable<SlotMechanicsBase> CreateSlots(ChestSlot slotTemplate, int slotsCount, int cardsCount,
            int tierId, ChestSlotAbilityStorage storage)
        {
            int standardPortion = cardsCount / slotsCount;
            int overallSurplus = cardsCount % slotsCount;
            for (int i = 0; i < slotsCount; i++)
            {
                // Example: 10 cards over 3 slots gives a portion of 3 and a surplus of 1, so the
                // slots get 4, 3, 3.
                int cards = standardPortion + (overallSurplus > 0 ? 1 : 0);
                overallSurplus--;

                // Slot ids count from 0 within each template call, so slots from different
                // templates can share an id.
                yield return SlotMechanicsBase.GetSlotMechanics(i, slotTemplate, cards, tierId, storage, _bConfig);
            }
        }
    }

    /// <summary>
    /// Per-chest accumulator. It compares the cards the user already owns with the cards granted so
    /// far in this chest, so that no ability is given more cards than its remaining upgrades can
    /// use.
    /// </summary>
    public class ChestSlotAbilityStorage
    {
        private readonly User _user;
        private readonly IBalanceData _bConfig;
        private readonly AbilityBalance _abilityBalance;
        /// <summary>
        /// Cards the user owned when the storage was built. Later grants go to Abilities and never
        /// change this map.
        /// </summary>
        private readonly Dictionary<int?, int> _userAbilityCards;
        /// <summary>
        /// Ability id to cards granted in this chest.
        /// </summary>
        public Dictionary<int, int> Abilities { get; } = new Dictionary<int, int>();
        /// <summary>
        /// One entry per slot, in the order the slots were processed.
        /// </summary>
        public readonly IList<ChestSlotState> SlotStates = new List<ChestSlotState>();
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();

        public ChestSlotAbilityStorage(IBalanceData bConfig, User user, AbilityBalance abilityBalance)
        {
            _bConfig = bConfig;
            _user = user;
            _abilityBalance = abilityBalance;
            // Entries without an ability id are dropped. ToDictionary throws if the user holds two
            // entries with the same ability id.
            _userAbilityCards = _user.Abilities.Where(a=>a.AbilityId.HasValue).ToDictionary(a => a.AbilityId, a => a.Cards);
        }

        /// <summary>
        /// Cards still needed to take the ability from the user's current upgrade level to its
        /// rarity's top level. A missing user entry counts as level 0.
        /// </summary>
        private int GetMaximumCards(int abilityId)
        {
            int rarityId = _bConfig.Abilities[abilityId].DbEntity.Rarity.Id;
            var currentUserAbility = _user.Abilities.FirstOrDefault(a => a.AbilityId == abilityId);
            int currentLevel = currentUserAbility == null ? 0 : currentUserAbility.UpgradeLevel;
            // At the top level no more cards can be used, so the cap is 0.
            if (currentLevel == _bConfig.AbilityRarities[rarityId].Levels.Keys.Max())
            {
                return 0;
            }
            // Example: levels 1..3 costing 2, 4 and 10 cards with the user at level 1 give 4 + 10
            // = 14.
            return
                _bConfig.AbilityRarities[rarityId].Levels.Values.Where(ar => ar.CompositeId.Level > currentLevel)
                    .Sum(l => l.CardsCost);
        }

        /// <summary>
        /// Abilities of the given tier and rarity that this chest has not yet granted and whose
        /// owned plus granted cards are still below the cap from GetMaximumCards.
        /// </summary>
        public List<int> GetAvailableAbilities(int tierId, int rarityId)
        {
            return
                _abilityBalance.GetAbilitiesInTier(tierId, rarityId)
                    .Where(
                        abId => IsAbilityNotSelected(abId) && GetCurrentAmount(abId) < GetMaximumCards(abId)
                        )
                    .ToList();
        }

        /// <summary>
        /// Owned cards plus cards already granted in this chest; 0 for an ability in neither.
        /// </summary>
        private int GetCurrentAmount(int abilityId)
        {
            return (_userAbilityCards.ContainsKey(abilityId) ? _userAbilityCards[abilityId] : 0) +
                   (Abilities.ContainsKey(abilityId) ? Abilities[abilityId] : 0);
        }

        /// <summary>
        /// Adds ability acquisition to chest
        /// </summary>
        /// <param name="abilityId"></param>
        /// <param name="cardsCount"></param>
        /// <returns>cards couldn't be filled, if 0 - all cards were filled</returns>
        public int AddAbility(int abilityId, int cardsCount)
        {
            // Room left for this ability. Example: a cap of 14 and 10 cards already counted leave
            // 4, so a request for 6 adds 4 and returns 2.
            int maxCards = GetMaximumCards(abilityId) - GetCurrentAmount(abilityId);
            if (maxCards <= 0)
            {
                return 0;
            }
            // Grants the smaller of the requested count and the room left.
            int vacantCards = maxCards > cardsCount ? cardsCount : maxCards;

            if (vacantCards > 0)
            {
                // Credits the granted cards to abilityId through AdUpdateInt, then reports the
                // part of the request that did not fit.
                Abilities.AdUpdateInt(abilityId, vacantCards);
                return cardsCount - vacantCards;
            }

            return 0;
        }

        /// <summary>
        /// Appends one slot outcome; the count is the number of cards actually granted, not the
        /// number requested.
        /// </summary>
        public void SaveSlotState(int slotId, int rarityId, int abilityId, int cardsCount,
            SlotFillInStateEnum state)
        {
                _log.Debug($"SaveSlotState. slotId: {slotId}, rarityId: {rarityId}, abilityId: {abilityId}, cardsCount: {cardsCount}, state: {state}");
                SlotStates.Add(new ChestSlotState
                {
                    Id = slotId,
                    RarityId = rarityId,
                    AbilityId = abilityId,
                    Count = cardsCount,
                    State =  state
                });
        }

        /// <summary>
        /// True when the ability has no entry, or has fewer than one card, among this chest's
        /// grants.
        /// </summary>
        public bool IsAbilityNotSelected(int abilityId)
        {
            if (!Abilities.ContainsKey(abilityId))
            {
                return true;
            }
            if (Abilities[abilityId] < 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Diagnostic summary for log messages; it counts owned abilities that are still below
        /// their card cap.
        /// </summary>
        public override string ToString()
        {
            return $"user id:{_user.Id}, new abilities: {Abilities.Count}, " +
                   $"user abilities available: {_userAbilityCards.Count(ability => ability.Value < (ability.Key.HasValue ? GetMaximumCards(ability.Key.Value) : 0))}" +
                   $"user slot states: {(SlotStates.Count == 0 ? "NO SLOTS" : string.Join(", ", SlotStates.Select(s => s.ToString()).ToArray()))}"; ;
        }
    }

    /// <summary>
    /// Guaranteed slot: it draws one ability and tries to grant it all of this slot's cards. When
    /// the base rarity has nothing left, it falls back to other rarities or to the top tier.
    /// </summary>
    public class ChestSlotGuaranteed : SlotMechanicsBase
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
        private readonly IBalanceData _bConfig;
        /// <summary>
        /// Not readonly because a rarity raise lowers the slot's card count before the grant.
        /// </summary>
        private int _cardsCount;
        private readonly AbilityRarity _baseRarity;
        private readonly int _tierId;
        private readonly ChestSlotAbilityStorage _storage;
        private readonly int _slotId;

        public ChestSlotGuaranteed(int slotId, int cardsCount, AbilityRarity rarity, int tierId,
            ChestSlotAbilityStorage storage, IBalanceData bConfig)
        {
            _cardsCount = cardsCount;
            _baseRarity = rarity;
            _tierId = tierId;
            _bConfig = bConfig;
            _storage = storage;
            _slotId = slotId;
        }

        /// <summary>
        /// GetAvailableAbilities must run before AddAbility, because it can lower _cardsCount. The
        /// recorded slot rarity is always the base rarity, even when the ability came from another
        /// one.
        /// </summary>
        public override void GenerateTalentCard()
        {
            _log.Debug($"GenerateTalentCard: tierId {_tierId}, _cardsCount {_cardsCount}, BaseRarityId {_baseRarity.Id}");
            var availableAbilities = GetAvailableAbilities();
            //any talents are available
            if (availableAbilities.Any())
            {
                var abilityId = availableAbilities.PeekRandom(true);
                // The shared storage limits the grant, so the chest never credits more cards than
                // the ability can still use.
                int couldNotBeFilled = _storage.AddAbility(abilityId, _cardsCount);
                if (couldNotBeFilled == 0)
                {
                    _storage.SaveSlotState(_slotId, _baseRarity.Id, abilityId, _cardsCount, SlotFillInStateEnum.Success);
                }
                else
                {
                    _log.Warn($"GenerateTalentCard: {couldNotBeFilled} cards from required {_cardsCount} is not possible to give. TierId {_tierId}, _storage: {_storage}");
                    // Records the part that was actually granted: requested cards minus the part
                    // that did not fit.
                    _storage.SaveSlotState(_slotId, _baseRarity.Id, abilityId, _cardsCount - couldNotBeFilled,
                                SlotFillInStateEnum.ErrorAmountOfTalentCardsWasDecreased);
                }
            }else{
                _log.Warn($"GenerateTalentCard: No talents are available to give. tierId {_tierId}, _storage: {_storage}");
                // Ability id 0 and count 0 record a slot that granted nothing.
                _storage.SaveSlotState(_slotId, _baseRarity.Id, 0, 0, SlotFillInStateEnum.ErrorNoValidTalentCanBeReceived);
            }
        }

        /// <summary>
        /// Search order: base rarity in this tier, then higher rarities in this tier, then lower
        /// ones, then the highest chest tier. Only the higher-rarity path changes the card count.
        /// </summary>
        private List<int> GetAvailableAbilities()
        {
            List<int> availableAbilities = _storage.GetAvailableAbilities(_tierId, _baseRarity.Id);
            _log.Debug($"GetAvailableAbilities: talents were found: {availableAbilities.Count}. TierId {_tierId}, _cardsCount {_cardsCount}, BaseRarityId {_baseRarity.Id}");

            //No talents of the same or updated rarity are available
            if (!availableAbilities.Any())
            {

                // Copied so the raise search can report which rarity it stopped at without
                // changing _baseRarity.
                int rarityId = _baseRarity.Id;
                if (!GetAvailableAbilitiesRarityRised(ref availableAbilities, ref rarityId))
                {
                    //Try the lower rarities
                    if (_baseRarity.Id>_bConfig.AbilityRarities.Keys.Min())
                    {
                        // Runs only when the base rarity is above the smallest configured rarity
                        // id, since otherwise no lower rarity exists.
                        GetAvailableAbilitiesFromLowerRarities(ref availableAbilities);
                        _log.Debug($"GetAvailableAbilities: LOWER rarities were searched: availableAbilities {availableAbilities.Count}. TierId {_tierId}, _cardsCount {_cardsCount}, BaseRarityId {_baseRarity.Id}.");
                    }

                    //did not find the lower rarities (they are over) or
                    //the current rarity has talents but they are unavailable due to the maximum level,
                    //let's seek the talents from the max tier
                    if (!availableAbilities.Any())
                    {
                        // Last fallback: the highest tier id in ChestTiers, skipped when the slot
                        // is already in that tier.
                        var maxTierId = _bConfig.ChestTiers.Keys.Max();
                        if (_tierId != maxTierId)
                        {
                            availableAbilities = _storage.GetAvailableAbilities(maxTierId, 0);//ALL rarities
                            _log.Debug(
                                $"GetAvailableAbilities: talents were found {availableAbilities.Count} in maxed tierId {maxTierId}. Tier {_tierId}, _cardsCount {_cardsCount}, BaseRarityId {_baseRarity.Id}");
                        }
                    }
                }
                else
                {
                    //Extract coefficient
                    decimal? coefficient =
                        _bConfig.ChestSlotRarityUpdateCoefficients.FirstOrDefault(
                            cc => cc.InitialRarityId == _baseRarity.Id && cc.ConvertedRarityId == rarityId)?.Coefficient;

                    // A higher rarity needs a configured conversion from the base rarity to the
                    // found rarity; without one the method throws.
                    if (coefficient != null)
                    {
                        // Cards are divided by the coefficient and truncated. Example: 10 cards
                        // with a coefficient of 4 give 2.
                        _cardsCount  = (int)((decimal)_cardsCount  / coefficient.Value);
                        // Keeps at least one card. Example: 3 cards with a coefficient of 5
                        // truncate to 0 and become 1.
                        _cardsCount = _cardsCount == 0 ? 1 : _cardsCount;
                        _log.Debug($"GetAvailableAbilities: COEFFICIENT selected {coefficient.Value}, new cardsCount: {_cardsCount}. TierId {_tierId}, BaseRarityId {_baseRarity.Id}, availableAbilities {availableAbilities.Count}");
                    }else{
                        throw new InvalidOperationException($"GetAvailableAbilities: couldn't find rarity update coefficient for initial: {_baseRarity.Id} and converted: {rarityId}, BaseRarityId {_baseRarity.Id}");
                    }
                }
            }
            return availableAbilities;
        }

        /// <summary>
        /// Tries each next rarity id in turn until one has abilities in this tier. It stops at the
        /// first id missing from AbilityRarities, so rarities above a gap in the ids are never
        /// tried.
        /// </summary>
        private bool GetAvailableAbilitiesRarityRised(ref List<int> availableAbilities, ref int rarityId)
        {
            // rarityId is passed by reference, so on success the caller gets the rarity that
            // produced the list.
            rarityId++;
            if (!_bConfig.AbilityRarities.ContainsKey(rarityId))
            {
                _log.Debug($"GetAvailableAbilitiesRarityRised: rarityId {rarityId} was not found. TierId {_tierId}, _cardsCount {_cardsCount}, BaseRarityId {_baseRarity.Id}.");
                return false;
            }
            availableAbilities = _storage.GetAvailableAbilities(_tierId, rarityId);
            if (!availableAbilities.Any())
            {
                _log.Debug($"GetAvailableAbilitiesRarityRised: talents for rarityId {rarityId} were not found try go higher rarity. TierId {_tierId}, _cardsCount {_cardsCount}, BaseRarityId {_baseRarity.Id}.");
                // Recursion carries both references forward, so the final list and rarity come
                // from the deepest attempt.
                return GetAvailableAbilitiesRarityRised(ref availableAbilities, ref rarityId);
            }
            _log.Debug($"GetAvailableAbilitiesRarityRised: FOUND {availableAbilities.Count} talents n higher rarityId {rarityId}. TierId {_tierId}, _cardsCount {_cardsCount}, BaseRarityId {_baseRarity.Id}.");
            return true;
        }

        /// <summary>
        /// Collects abilities from every rarity with an id below the base rarity in this tier. Each
        /// list is inserted at the front, so results from later rarities come first.
        /// </summary>
        private void GetAvailableAbilitiesFromLowerRarities(ref List<int> availableAbilities)
        {
            foreach (
                int rarity in
                    _bConfig.AbilityRarities.Keys.Where(
                        r => r < _baseRarity.Id))
            {
                availableAbilities.InsertRange(0, _storage.GetAvailableAbilities(_tierId, rarity));
            }
        }
    }

    /// <summary>
    /// Common shape for a chest slot that writes its card draw into the shared storage.
    /// </summary>
    public abstract class SlotMechanicsBase
    {
        public abstract void GenerateTalentCard();

        /// <summary>
        /// Chooses the slot type from the template name. Only "guaranteed" is mapped.
        /// </summary>
        public static SlotMechanicsBase GetSlotMechanics(int slotId, ChestSlot slotTemplate, int cards, int tierId,
            ChestSlotAbilityStorage storage, IBalanceData bConfig)
        {
            switch(slotTemplate.Name){
                case "guaranteed": return new ChestSlotGuaranteed(slotId, cards, slotTemplate.Rarity, tierId, storage, bConfig);

            }
            // Template names other than "guaranteed" produce null.
            return null;
        }
    }
}
