/*
 * Builds one group of game-balance services from a single calculator and balance data source, and
 * works out what a match costs a user. The constructor creates the sub-services in dependency
 * order: Tier is passed on to Match, Chest and Store, Vip to Potion, and Ability to Chest. Match
 * cost starts from a fixed potion charge and adds the one-use price of each selected ability of
 * the character's class that has no free use left.
 */
using System;
using System.Linq;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Services;
using QuaneRel.Common.GameBalance.Formulas;
using QuaneRel.Common.GameBalance.Shared;

namespace QuaneRel.Common.GameBalance
{
    public class BalanceService
    {
        readonly IBalanceData _staticData;

        public PlayerBalance Player { get; }
        public CharacterBalance SharedCharacter { get; }
        public ItemBalance SharedItem { get; }
        public MatchBalance Match { get; }
        public TournamentBalance Tournament { get; }
        public PotionService Potion { get; }
        public VipService Vip { get; }
        public AbilityBalance Ability { get; }
        public ChestBalance Chest { get; }
        public StoreBalance Store { get; }
        public TierBalance Tier { get; }

        public BalanceService(Calculator calculator, IBalanceData staticDataReadOnce)
        {
            _staticData = staticDataReadOnce;
            if (calculator == null) throw new ArgumentNullException("calculator");
            SharedCharacter = new CharacterBalance(calculator, staticDataReadOnce);
            SharedItem = new ItemBalance(calculator);
            // Player receives this service while the constructor is still running, so at that
            // point only SharedCharacter and SharedItem are set.
            Player = new PlayerBalance(calculator, staticDataReadOnce.Classes.Select(kv => kv.Value), this, staticDataReadOnce);
            Tier = new TierBalance(_staticData);

            Match = new MatchBalance(calculator, Tier, staticDataReadOnce);
            Tournament = new TournamentBalance(calculator, staticDataReadOnce);

            Vip = new VipService(staticDataReadOnce);
            Potion = new PotionService(staticDataReadOnce, Vip);
            Ability = new AbilityBalance(_staticData);
            Chest = new ChestBalance(_staticData, Tier, Ability);

            Store = new StoreBalance(_staticData, Tier);
        }

        public void CalculateMatchCosts(StaticDataService staticData, UserService user, DateTime? utcNow,
            out int potions, out int coins, out int gold)
        {
            if (user == null) throw new ArgumentNullException("user");
            // Costs are computed for the user's currently selected character.
            CalculateMatchCosts(staticData, user, user.DbEntity.SelectedCharacter, utcNow, out potions, out coins, out gold);
        }

        public void CalculateMatchCosts(StaticDataService staticData, UserService user, Character character, DateTime? utcNow, 
            out int potions, out int coins, out int gold)
        {
            if (user == null) throw new ArgumentNullException("user");
            if (character == null) throw new ArgumentNullException("character");
            // The character must belong to the given user, otherwise an ArgumentException is
            // thrown before any cost is worked out.
            if (character.PublicInfo.UserId != user.DbEntity.Id) throw new ArgumentException(
                "Character of not this user. Check if the server and client versions the same!", "character");

            potions = _staticData.PotionsConsumePerGame;
            coins = 0;
            gold = 0;
            var tempAbilities = user.DbEntity.Abilities
                .Where(a => a.IsSelected)
                .Select(a => new {db=a, Info=staticData.Abilities[a.AbilityId.Value].DbEntity});
            // Only selected abilities whose class in the static data matches the character's class
            // are charged.
            var selectedAbilities = tempAbilities.Where(a => a.Info.Class.Id == character.PublicInfo.ClassId);

            foreach (var a in selectedAbilities)
            {
                var ua = a.db;
                // An ability is free while it has bonus usages left or its boost ends after now,
                // meaning the given time or the current UTC time when none is given. For example,
                // with zero usages and no boost end set, the lifted comparison is false, so all
                // three prices are added.
                if (ua.BonusUsages <= 0 && !(ua.BonusBoostEndAt > (utcNow ?? DateTime.UtcNow)))
                {
                    potions += a.Info.OnePricePotions;
                    coins += a.Info.OnePriceCoins;
                    gold += a.Info.OnePriceGold;
                }
            }
        }
    }
}
