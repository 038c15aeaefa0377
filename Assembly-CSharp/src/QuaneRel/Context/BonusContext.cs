/*
 * Represents one day's cell in a daily bonus grid, wrapping a DailyBonus record and exposing its
 * state as bindable properties. The constructor stores the record, marks the cell uncollected,
 * copies the day and then passes itself to RewardParser.Parse. SetStatus and SetOpacity are
 * chainable setters for display state. Coins, Crystals, Reward and Chest are read-only views
 * worked out from the record, the user's level and static data each time they are read.
 */
using QuaneRel.Client;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Utils;
using UnityClient;
using UnityEngine;
using UnityEngine.UI;
using static QuaneRel.Client.MasterService;

namespace QuaneRel.Context
{
    public class BonusContext : EZData.Context, IRewardView
    {
        private readonly QuaneRelClient _client;
        private readonly DailyBonusContext _dailyBonusContext;
        private readonly RewardParser _parser;

        /// <summary>
        /// Opacity has no plain wrapper property; it is written only through SetOpacity.
        /// </summary>
        private readonly EZData.Property<Color> _privateOpacityProperty = new EZData.Property<Color>();
        private readonly EZData.Property<bool> _privateCollectedProperty = new EZData.Property<bool>();
        private readonly EZData.Property<bool> _privateNextProperty = new EZData.Property<bool>();
        private readonly EZData.Property<bool> _privateCurrentProperty = new EZData.Property<bool>();
        private readonly EZData.Property<string> _privateNextTimeoutProperty = new EZData.Property<string>();
        private readonly EZData.Property<int> _privateDayProperty = new EZData.Property<int>();
        private readonly EZData.Property<int> _privateRewardValueProperty = new EZData.Property<int>();
        private readonly EZData.Property<string> _privateRewardSpriteProperty = new EZData.Property<string>();
        private readonly EZData.Property<string> _privateCurrencySpriteProperty = new EZData.Property<string>();
        private readonly EZData.Property<bool> _privateCurrencyVisibleProperty = new EZData.Property<bool>();

        public BonusContext(
            DailyBonus bonus,
            DailyBonusContext dailyBonusContext,
            QuaneRelClient client,
            RewardParser anyParser)
        {
            SimpleLogger.Logger.Log("DB: bonus cell constructor "+bonus.Day+" (started)");
            _dailyBonusContext = dailyBonusContext;
            _client = client;
            _parser = anyParser;
            Info = bonus;
            // Every new cell starts uncollected; SetStatus changes that later.
            Collected = false;
            Day = bonus.Day;
            // Parse runs last, after Info, Collected and Day are assigned, so it receives a fully
            // populated cell.
            _parser.Parse(this);
            SimpleLogger.Logger.Log("DB: bonus cell constructor "+bonus.Day+" (finished)");
        }

        public DailyBonus Info { get; private set; }

        /// <summary>
        /// Optional flags default to false. Current wins over Next: SetStatus(false, true, true)
        /// gives Current true and Next false. The currency icon shows only for an uncollected cell
        /// with a nonzero RewardValue. RewardValue is read as it stands at call time, so it has to
        /// be set before this call. Returns this for chaining.
        /// </summary>
        public BonusContext SetStatus(bool collected, bool current = false, bool next = false)
        {
            Collected = collected;
            CurrencyVisible = !collected && RewardValue!=0;
            Current = current;
            Next = !current && next;
            return this;
        }

        /// <summary>
        /// Returns this so it can be chained with SetStatus.
        /// </summary>
        public BonusContext SetOpacity(Color color)
        {
            OpacityProperty.SetValue(color);
            return this;
        }

        public EZData.Property<Color> OpacityProperty
        {
            get { return _privateOpacityProperty; }
        }

        public EZData.Property<bool> CollectedProperty
        {
            get { return _privateCollectedProperty; }
        }

        public bool Collected
        {
            get { return CollectedProperty.GetValue(); }
            set { CollectedProperty.SetValue(value); }
        }

        public EZData.Property<bool> NextProperty
        {
            get { return _privateNextProperty; }
        }

        public bool Next
        {
            get { return NextProperty.GetValue(); }
            set { NextProperty.SetValue(value); }
        }

        public EZData.Property<bool> CurrentProperty
        {
            get { return _privateCurrentProperty; }
        }

        public bool Current
        {
            get { return CurrentProperty.GetValue(); }
            set { CurrentProperty.SetValue(value); }
        }

        public EZData.Property<string> NextTimeoutProperty
        {
            get { return _privateNextTimeoutProperty; }
        }

        public string NextTimeout
        {
            get { return NextTimeoutProperty.GetValue(); }
            set { NextTimeoutProperty.SetValue(value); }
        }

        public EZData.Property<int> DayProperty
        {
            get { return _privateDayProperty; }
        }

        public int Day
        {
            get { return DayProperty.GetValue(); }
            set { DayProperty.SetValue(value); }
        }

        /// <summary>
        /// Name and Description are plain auto-properties with no backing EZData property.
        /// </summary>
        public string Name { get; set; }

        public string Description { get; set; }

        public int? Coins
        {
            get
            {
                // Info.Coins is only a gate. A positive value enables the reward, but the amount
                // comes from the calculator using the bonus day and the user's current level, and
                // it is recomputed on every read. Zero or negative gives null.
                if (Info.Coins > 0)
                {
                    return _client.StaticData.DailyBonusCalculator.CalculateCoins(Info.Day, _client.User.DbEntity.Level);
                }
                return null;
            }
        }

        public int? Crystals
        {
            get
            {
                // Same pattern as Coins, gated on Info.Gold and calculated with CalculateGold.
                if (Info.Gold > 0)
                {
                    return _client.StaticData.DailyBonusCalculator.CalculateGold(Info.Day, _client.User.DbEntity.Level);
                }
                return null;
            }
        }

        /// <summary>
        /// Passed straight through from the record with no level scaling, unlike Coins and
        /// Crystals.
        /// </summary>
        public Reward Reward
        {
            get { return Info.Reward; }
        }

        public string Chest
        {
            get
            {
                // A null or empty chest content means the day has no chest. Otherwise the chest
                // name comes from the static lookup by day, not from the content itself.
                if (Info.ChestContent == null || Info.ChestContent.IsEmpty)
                {
                    return null;
                }
                var chest = RewardParser.GetChestByDay(Info.Day);
                return chest;
            }
        }

        public EZData.Property<int> RewardValueProperty
        {
            get { return _privateRewardValueProperty; }
        }

        public int RewardValue
        {
            get { return RewardValueProperty.GetValue(); }
            set { RewardValueProperty.SetValue(value); }
        }

        public EZData.Property<string> RewardSpriteProperty
        {
            get { return _privateRewardSpriteProperty; }
        }

        public string RewardSprite
        {
            get { return RewardSpriteProperty.GetValue(); }
            set { RewardSpriteProperty.SetValue(value); }
        }

        public EZData.Property<string> CurrencySpriteProperty
        {
            get { return _privateCurrencySpriteProperty; }
        }

        public string CurrencySprite
        {
            get { return CurrencySpriteProperty.GetValue(); }
            set { CurrencySpriteProperty.SetValue(value); }
        }

        public EZData.Property<bool> CurrencyVisibleProperty
        {
            get { return _privateCurrencyVisibleProperty; }
        }

        public bool CurrencyVisible
        {
            get { return CurrencyVisibleProperty.GetValue(); }
            set { CurrencyVisibleProperty.SetValue(value); }
        }
    }
}
