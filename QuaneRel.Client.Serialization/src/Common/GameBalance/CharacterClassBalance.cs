/*
 * Computes a character class's stats and experience curve, and the cost and effect of upgrading
 * the class's items. Stats are built in layers: base values from the per-class calculator, then
 * item upgrade multipliers (CharacterItemBalance), then the player-level bonus from
 * BalanceService, then an optional color preset. Level lookups go through an experience cache that
 * is built on GetMinXPForLevel. The nested CharacterItemBalance calls back into the outer instance
 * for item lists, stats and economics to price a single item upgrade.
 */
using System;
using System.Linq;
using Aqla.DtoHelpers;
using QuaneRel.Common.GameBalance.Formulas;
using QuaneRel.Common.GameBalance.Shared;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;

namespace QuaneRel.Common.GameBalance
{
	public class CharacterClassBalance
	{
		/// <summary>
		/// All static items whose class id matches this class, gathered once in the constructor;
		/// GetMaxStats pairs each of them with one upgrade stage.
		/// </summary>
		readonly Item[] _classItems;
		readonly CharacterClass _characterClass;
		readonly BalanceService _balance;
		readonly Calculator _calculator;
		readonly Calculator.CharacterClass _characterCalculator; 
		readonly int _speed;
		readonly int _maxAttackChargeTime;
		readonly IBalanceData _staticData;
        /// <summary>
        /// Handles the level and XP queries; every value it produces comes from GetMinXPForLevel,
        /// which is passed in as a delegate.
        /// </summary>
        private readonly IExperienceCalculator _characterLevelCache;
        private readonly int _classId;
        private readonly ClassTierInfo _tier;
        private readonly bool _isMelee;

        public CharacterItemBalance Items
		{
			get;
		}

        /// <summary>
        /// The four arguments are checked for null before any are used. The experience cache is
        /// created after _characterClass is assigned, because its delegate reads the class's
        /// Levels. Items is created last, since it keeps a reference to this instance.
        /// </summary>
        public CharacterClassBalance(CharacterClass characterClass, BalanceService balance, Calculator calculator, IBalanceData staticData)
		{
			if (calculator == null) throw new ArgumentNullException("calculator") ;
			if (staticData == null) throw new ArgumentNullException("staticData");
            if (characterClass == null)
                throw new ArgumentNullException("characterClass");
            if (balance == null)
                throw new ArgumentNullException("balance");
            _classId = characterClass.Id;
            _characterClass = characterClass;
            _balance = balance;
			_calculator = calculator;
			_staticData = staticData;
			_characterCalculator = calculator.MakeForClass(characterClass);
			_speed = characterClass.BaseSpeed;
			_maxAttackChargeTime = characterClass.AttackPreparationMaxTime;
			
			// Filtering happens once here, so later max-stat queries do not rescan the whole item
			// table.
			_classItems = this._staticData.Items.Select(kv => kv.Value).Where(item => item.Class.Id == characterClass.Id).ToArray();

		    _tier = characterClass.ClassTierInfo;
		    _isMelee = characterClass.Melee;
			// Shared here resolves to the Shared property below, so the level cap comes from the
			// balance service's shared character settings.
			this._characterLevelCache = new ExperienceCachedFinalCalculator(GetMinXPForLevel, Shared.MaxCharacterLevel);
            Items = new CharacterItemBalance(this, staticData, balance);
		}

        public int GetXPDeltaToNextLevelByCurrentXp(int xp)
        {
            return _characterLevelCache.GetXPDeltaToNextLevelByCurrentXp(xp);
        }

        /// <summary>
        /// Returns the first XP value of a level, which is one more than the accumulated cap of the
        /// previous level (Levels is keyed by level). For example, if Levels[1].AccumulatedXpCap is
        /// 100, level 2 starts at 101. Level 1 or below, and a class with no levels, start at 0. If
        /// the key is missing, the call recurses with the highest key plus one: with a highest key
        /// of 30, level 50 becomes level 31 and returns Levels[30].AccumulatedXpCap + 1.
        /// </summary>
        public int GetMinXPForLevel(int level)
        {
            if (level <= 1)
                return 0;
            if (_characterClass.Levels.Count == 0)
                return 0;

            try
            {
                return _characterClass.Levels[level-1].AccumulatedXpCap + 1;
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
                return GetMinXPForLevel(_characterClass.Levels.Max(kv => kv.Key) + 1);
            }
        }

        public void GetXPForLevel(int level, out int min, out int max)
        {
            this._characterLevelCache.GetXPForLevel(level, out min, out max);
        }

        public int GetXPDeltaToNextLevel(int currentLevel)
        {
            return this._characterLevelCache.GetXPDeltaToNextLevel(currentLevel);
        }
        /// <summary>
        /// Caps the level from the cache at the shared maximum character level.
        /// </summary>
        public int GetCurrentLevelByXP(int xp)
        {
            return System.Math.Min(this.GetCurrentLevelByXPWithoutTierCap(xp), Shared.MaxCharacterLevel);
        }

        private int GetCurrentLevelByXPWithoutTierCap(int xp)
        {
            return this._characterLevelCache.GetCurrentLevelByXP(xp);
        }

	    /// <summary>
	    /// Uses the uncapped level so the delta is measured inside the level the XP actually falls
	    /// in. For example, 150 XP in a level starting at 101 with a 200 XP span gives 200 - 49 =
	    /// 151.
	    /// </summary>
	    public int GetXPToNextLevel(int currentXP)
        {
            var currentLevel = GetCurrentLevelByXPWithoutTierCap(currentXP);

	        var minXP = GetMinXPForLevel(currentLevel);

	        var deltaInLevel = currentXP - minXP;

	        var total = GetXPDeltaToNextLevel(currentLevel);
            
	        return total - deltaInLevel;
        }

		public bool IsClassTierAvailable(User user)
		{
			return true;
		}
        /// <summary>
        /// Built fresh on each read from the per-class calculator, so callers can change the
        /// returned StockV without affecting later reads.
        /// </summary>
        public StockV BaseStats
        {
            get
            {
                var calc = this._characterCalculator;

                return new StockV
                       	{
                       		AttackDistance = this._characterClass.AttackDistance,
                       		Attack = calc.BaseAttack,
                       		HitPoints = calc.BaseHitPoints,
                       		Armor = calc.BaseDefence,
                       		Stamina = calc.BaseStamina,
                       		Mana = calc.BaseMana,
                       		ManaRegen = calc.BaseManaRegen,
                       		Speed = _speed
                       	};
            }
        }

        /// <summary>
        /// Get stock from base stock mods by item types and upgrades and player LVL
        /// </summary>
        /// <param name="itemUpgrades">{ ItemType, Upgrade Stage }</param>
        public StockV GetStats(System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<Item, int>> itemUpgrades, int playerLevel, CharacterColorPreset colorPreset)
        {
            if (itemUpgrades == null)
                throw new ArgumentNullException("itemUpgrades");
            var begin = BaseStats;

			var result = Items.ApplyItemUpgradesAll(begin, itemUpgrades);

			return GetStats(result, playerLevel, colorPreset);
        }

        /// <summary>
        /// Pairs every class item with the highest upgrade stage allowed at the given character
        /// level.
        /// </summary>
        public StockV GetMaxStats(int playerLevel, int characterLevel, CharacterColorPreset colorPreset)
        {
            int upgradeStage = _balance.SharedItem.GetItemMaxUpgradeStage(characterLevel);

            var itemsUpgrades = MakeItemsToUpgradeStagePairs(upgradeStage);
            return GetStats(itemsUpgrades, playerLevel, colorPreset);
        }

        public System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<Item, int>> MakeItemsToUpgradeStagePairs(int stage)
        {
			return _classItems.Select(item => new System.Collections.Generic.KeyValuePair<Item, int>(item, stage));
        }

        public StockV GetMinStats(int playerLevel, int characterLevel, CharacterColorPreset colorPreset)
		{
			return GetStats(this.BaseStats, playerLevel, colorPreset);
		}

        /// <summary>
        /// The player-level bonus is applied first and the preset adds a fraction of the result to
        /// each stat. For example, Armor 40 with ArmorAddK 0.1 becomes 44. AttackDistance and
        /// Stamina are not changed by a preset, and a null preset leaves the stock as the level
        /// bonus returned it.
        /// </summary>
        private StockV GetStats(StockV baseWithItems, int playerLevel, CharacterColorPreset colorPreset)
        {
            var result = _balance.Player.ApplyPlayerLevelBonusStats(baseWithItems, playerLevel);
            
            if (colorPreset != null)
            {
                result.Armor += result.Armor * colorPreset.ArmorAddK;
                result.Attack += result.Attack * colorPreset.AttackAddK;
                result.Speed += result.Speed * colorPreset.SpeedAddK;
                result.Mana += result.Mana * colorPreset.ManaAddK;
                result.ManaRegen += result.ManaRegen * colorPreset.ManaRegenAddK;
                result.HitPoints += result.HitPoints * colorPreset.HealthAddK;
            }

            return result;
        }

        public StockV GetCharacterBaseStock()
        {
            var result = this.BaseStats;
            result.Speed = this._speed;
            return result;
        }
        /// <summary>
        /// Uses only the user's items that belong to this class, at their actual upgrade stages.
        /// permanentOnly drops the time-dependent color preset.
        /// </summary>
        public StockV GetCharacterCurrentStock(User user, Character character, DateTime serverUtcNow, bool permanentOnly = false)
        {
            var classId = character.PublicInfo.ClassId;
            return GetStats(this.MakeItemsToUpgradeStagePairs(user), this._balance.Player.GetCurrentLevelByXP(user.XP), permanentOnly ? null : this.GetColorPreset(character, serverUtcNow));
        }

		/// <summary>
		/// A preset applies only when the character reports an active preset id at the given time.
		/// Null means none, and the id is then looked up in the static presets table.
		/// </summary>
		CharacterColorPreset GetColorPreset(Character character, DateTime serverUtcNow)
		{
			var presetToShow = character.PublicInfo.GetColorPresetId(serverUtcNow);

			return presetToShow == null ? null : this._staticData.CharacterColorPresets[presetToShow.Value];
		}

        /// <summary>
        /// Each static item is looked up by the user item's ItemInfoId twice: once to filter by
        /// class id and once to build the pair with the user's upgrade stage.
        /// </summary>
        public System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<Item, int>> MakeItemsToUpgradeStagePairs(User user)
        {
            return user.Items.Where(item => this._staticData.Items[item.ItemInfoId].Class.Id == this._classId).Select(ui => new System.Collections.Generic.KeyValuePair<Item, int>(this._staticData.Items[ui.ItemInfoId], ui.UpgradeStage));
        }
        /// <summary>
        /// The character level comes from the class balance for the character's own class id, not
        /// from this instance. It sets the maximum upgrade stage for all class items.
        /// </summary>
        public StockV GetCharacterMaxStock(User user, Character character, DateTime serverUtcNow, bool permanentOnly = false)
        {
            return 
				this.GetMaxStats(
            		this._balance.Player.GetCurrentLevelByXP(user.XP),
                	this._balance.Player.Class(character.PublicInfo.ClassId).GetCurrentLevelByXP(character.PublicInfo.XP),
					permanentOnly ? null : GetColorPreset(character, serverUtcNow)
					);
        }

        /// <summary>
        /// An empty upgrade list leaves the base stats untouched by items, so the result is base
        /// stats plus the player-level bonus and the optional preset.
        /// </summary>
        public StockV GetCharacterMinStock(User user, Character character, DateTime serverUtcNow, bool permanentOnly = false)
        {
			var classId = character.PublicInfo.ClassId;
			
        	return this.GetStats(
				new System.Collections.Generic.KeyValuePair<Item, int>[0],
				this._balance.Player.GetCurrentLevelByXP(user.XP),
				permanentOnly ? null : GetColorPreset(character, serverUtcNow)
				);
        }

        public float GetChargeAttack(User user, Character character, DateTime serverUtcNow, int? chargeTime = null)
        {
            return GetChargeAttack(this.GetCharacterCurrentStock(user, character, serverUtcNow).Attack, chargeTime);
        }

        /// <summary>
        /// Without a charge time, the calculator's single-argument overload is used; otherwise the
        /// given time is passed through.
        /// </summary>
        public float GetChargeAttack(float attack, int? chargeTime = null)
        {
			if (chargeTime == null)
				return this._characterCalculator.GetChargeAttack(attack);
            
			return this._characterCalculator.GetChargeAttack(attack, chargeTime.Value);
        }

        public CharacterBalance Shared
        {
            get { return this._balance.SharedCharacter; }
        }

        /// <summary>
        /// Item upgrade math for the owning class balance. It reaches the owner's private _balance
        /// and _calculator to price upgrades and to read level limits.
        /// </summary>
        public class CharacterItemBalance
        {
            readonly CharacterClassBalance _characterClass;
            readonly IBalanceData _staticData;
            readonly BalanceService _balance;

            public CharacterItemBalance(CharacterClassBalance characterClass, IBalanceData staticData, BalanceService balance)
            {
                if (characterClass == null) throw new ArgumentNullException("characterClass");
                if (staticData == null) throw new ArgumentNullException("staticData");
                _characterClass = characterClass;
                _staticData = staticData;
                _balance = balance;
            }

            /// <summary>
            /// Applies stages 1 through upgrades in order, and each stage multiplies the stat as it
            /// stands after the previous stage, so gains compound. For example, Attack 100 with a
            /// 0.1 modifier at stages 1 and 2 becomes 110 and then 121. Zero or fewer upgrades
            /// return current unchanged.
            /// </summary>
            public StockV ApplyItemUpgrades(StockV current, int upgrades, Item item)
            {
                var result = current;
                for (int i = 1; i <= upgrades; i++)
                {
                    result = ApplyItemUpgradeDelta(result, i, item);
                }

                return result;
            }

            /// <summary>
            /// A stage of zero or less returns a zeroed StockV rather than current.
            /// ApplyItemUpgrades never passes such a stage, because its loop starts at 1.
            /// </summary>
            public StockV ApplyItemUpgradeDelta(StockV current, int upgradeStage, Item item)
            {
                if (upgradeStage <= 0)
                    return default(StockV);

                try
                {
                    // A stage missing from the item type's Upgrades throws KeyNotFoundException,
                    // which is caught below so the stock passes through unchanged.
                    var upgradeInfo = (item.ItemType.Upgrades[upgradeStage]);

                    // Only Attack, Defence and HitPoints stat types change the stock; any other
                    // stat type returns current as it is.
                    switch (upgradeInfo.ItemType.StatType)
                    {
                        case ItemStatType.Attack:
                            current.Attack += GetUpgradeStat(current.Attack, upgradeInfo);
                            break;
                        case ItemStatType.Defence:
                            current.Armor += GetUpgradeStat(current.Armor, upgradeInfo);
                            break;
                        case ItemStatType.HitPoints:
                            current.HitPoints += GetUpgradeStat(current.HitPoints, upgradeInfo);
                            break;
                    }
                    return current;
                }
                catch (System.Collections.Generic.KeyNotFoundException)
                {
                    return current;
                }
            }
            
            static float GetUpgradeStat(float stat, CommonItemTypeUpgrade info)
            {
                return stat*info.DeltaModifier;
            }

			/// <summary>
			/// DefaultIfEmpty adds a default pair when the list is empty; its Value of 0 means the
			/// loop runs no stages and its null Key is never read. Aggregate passes the stock from
			/// each item to the next.
			/// </summary>
			public StockV ApplyItemUpgradesAll(StockV current, System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<Item, int>> itemUpgrades)
            {
                return itemUpgrades.DefaultIfEmpty().Aggregate(current, (ag, up) => ApplyItemUpgrades(ag, up.Value, up.Key));
            }

            /// <summary>
            /// The result of pricing one upgrade stage of one item: the stat change, the item's
            /// total contribution, the level requirement, the time and the prices.
            /// </summary>
            public struct ItemUpgradeInfo
            {
                private readonly int upgradeStage;
                private readonly Item item;
                private readonly Ref<StockV> deltaStock;
				private readonly Ref<StockV> aggregateStock;
                private readonly int minClassLevel;
                private readonly int upgradeTime;
                private readonly int coinsPrice;
                private readonly int goldInstantPrice;
                private Calculator.EconomicsCalculator _economics;

                public int UpgradeStage
                {
                    get { return upgradeStage; }
                }

                public Item Item
                {
                    get { return item; }
                }

                public Ref<StockV> DeltaStock
                {
                    get { return deltaStock; }
                }
                
				public Ref<StockV> AggregateStock
                {
                    get { return aggregateStock; }
                }

                public int MinClassLevel
                {
                    get { return minClassLevel; }
                }

                /// <summary>
                /// Upgrade time
                /// </summary>
                public int UpgradeTimeMs
                {
                    get { return upgradeTime; }
                }

                /// <summary>
                /// Item upgrade price
                /// </summary>
                public int CoinsPrice
                {
                    get { return coinsPrice; }
                }

                /// <summary>
                /// Instant Upgrade price
                /// </summary>
                public int GoldInstantPrice
                {
                    get { return goldInstantPrice; }
                }

                public int GetInstantDeliveryGoldCost(int remainingTimeMs)
                {
                    return _economics.GetInstantDelvieryGoldCost(remainingTimeMs, UpgradeTimeMs, GoldInstantPrice);
                }

				/// <summary>
				/// Assigning a new instance to this first sets every field, including _economics,
				/// before any of them are read. When economics is given, the gold instant price
				/// becomes at least the instant-delivery cost of the full upgrade time; it is never
				/// lowered.
				/// </summary>
				public ItemUpgradeInfo(int upgradeStage, StockV deltaStock, StockV aggregateStock, int minClassLevel, int upgradeTime, int coinsPrice, int goldInstantPrice, Item item, Calculator.EconomicsCalculator economics)
                {
                    this = new ItemUpgradeInfo();
                    this.aggregateStock = aggregateStock.CloneAndMakeRef();
                    this.upgradeStage = upgradeStage;
                    this.deltaStock = deltaStock.CloneAndMakeRef();
                    this.minClassLevel = minClassLevel;
                    this.upgradeTime = upgradeTime;
                    this.coinsPrice = coinsPrice;
                    this.goldInstantPrice = goldInstantPrice;
                    this.item = item;
                    this._economics = economics;
                    if (_economics != null)
                    {
                        var cost = this.GetInstantDeliveryGoldCost(this.UpgradeTimeMs);
                        if (cost > GoldInstantPrice)
                            this.goldInstantPrice = cost;
                    }
                }
            }

            /// <summary>
            /// Computes the stats without this item by dropping it from the user's class items. It
            /// uses the user's player level and no color preset, so the result covers permanent
            /// stats only.
            /// </summary>
            public System.Nullable<ItemUpgradeInfo> CalculateUpgrade(User user, Character character, int upgradeStage, Item item, bool isVip, System.Nullable<System.DateTime> serverUtcNow = null)
            {
                System.Collections.Generic.KeyValuePair<Item,int>[] itemsToUpgradeStagePairsWithoutCurrentItem = _characterClass.MakeItemsToUpgradeStagePairs(user).Where(p => p.Key.Id != item.Id).ToArray();
                StockV stockWithoutThisItem = _characterClass.GetStats(itemsToUpgradeStagePairsWithoutCurrentItem, _characterClass._balance.Player.GetCurrentLevelByXP(user.XP), null);

                return this.CalculateUpgrade(stockWithoutThisItem, upgradeStage, item, isVip);
            }

            /// <summary>
            /// Returns null when the item has no entry for the stage, or when its type has no tier
            /// upgrade matching both the item class's tier and the stage. A stage of zero or less
            /// throws.
            /// </summary>
            public System.Nullable<ItemUpgradeInfo> CalculateUpgrade(StockV permanentStockWithoutThisItem, int upgradeStage, Item item, bool isVip)
            {
                if (item == null)
                    throw new ArgumentNullException("item");

                if (upgradeStage <= 0)
                    throw new ArgumentOutOfRangeException("upgradeStage", "Should be > 0");
                
                if (!item.Upgrades.ContainsKey(upgradeStage))
                    return null;

                var itemTypeUpgradeInfo = item.ItemType.TierUpgrades.FirstOrDefault(x => x.CompositeId.ClassTier.Id == item.Class.ClassTierInfo.Id && x.CompositeId.Stage == upgradeStage);

                if (itemTypeUpgradeInfo == null)
                    return null;

                IBalanceData sharedStat = this._staticData;

                // old is the base plus stages 1 to n-1, and new is old plus stage n. Subtracting
                // the base leaves this item's contribution, and the difference between the two
                // contributions is the gain from stage n alone. For example, base Attack 100 with
                // 0.1 per stage gives old 110 and new 121, so the contributions are 10 and 21 and
                // the delta is 11.
                var oldStockWithItemAndAllAnotherItems = this.ApplyItemUpgrades(permanentStockWithoutThisItem, upgradeStage - 1, item);
                var newStockWithAnotherItemsAndThisItemUpgrade = this.ApplyItemUpgradeDelta(oldStockWithItemAndAllAnotherItems, upgradeStage, item);
                var newStockWithNewUpgrade = newStockWithAnotherItemsAndThisItemUpgrade - permanentStockWithoutThisItem;
                var oldStock = oldStockWithItemAndAllAnotherItems - permanentStockWithoutThisItem;

                var deltaWithNewUpgrade = newStockWithNewUpgrade - oldStock;

				var minCharacterLevel = this._characterClass._balance.SharedItem.GetItemMinCharacterLevelForUpgradeStage(upgradeStage);

                var economics = this._characterClass._calculator.Economics;
                // Price chain: coins to max out all upgrades, then this class's share by its
                // upgrade weight, then the cost for this item and stage.
                var econPower = economics.GetTotalUpgradesToMaxOutCoins(economics.EconomicsCoinCostMinUsd);
                var classEconPower = economics.GetClassUpgradesToMaxOutCoins(item.Class.EconomicsUpgradeWeight, econPower);
                var priceUpgrade = economics.GetUpgradeCost(item, upgradeStage, classEconPower);

                int upgradeTime = itemTypeUpgradeInfo.Time;
                // VIP time is scaled by VipReduceUpgradeTime and truncated toward zero. For
                // example, 60000 ms at 0.8 becomes 48000 ms.
                upgradeTime = (int)(upgradeTime * (isVip ? sharedStat.VipReduceUpgradeTime : 1));

                return new ItemUpgradeInfo(upgradeStage, deltaWithNewUpgrade, newStockWithNewUpgrade, minCharacterLevel, upgradeTime, priceUpgrade.Coins, priceUpgrade.Gold, item, economics);
            }

            public ItemBalance Shared
            {
                get { return _characterClass._balance.SharedItem; }
            }
        }
	}
}
