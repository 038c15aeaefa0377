/*
 * Collects ability cards for one user as a map of ability id to card count, and accepts a card
 * only while it can still help that ability reach its top level. Add weighs the user's owned
 * ability and the cards already collected here against the total card cost over all levels of the
 * ability's rarity. Unlimited mode skips these checks. Every accepted card goes through
 * AddAbility, which bumps AddedCount and raises UsedMaxTier. CountByRarity, DebugAbilityStats and
 * ToString only read the collected map.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuaneRel.Common.GameBalance.Shared;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;

namespace QuaneRel.Common.GameBalance.Chests
{
    public class AbilityAchiveSmartStore
    {
        private readonly User _user;
        private bool _unlimit;
        private bool _unlimitNow;

        /// <summary>
        /// True when either the constructor flag or the SetUnLimit flag is set, so
        /// SetUnLimit(false) cannot clear the constructor flag.
        /// </summary>
        public bool Unlimit
        {
            get { return _unlimit || _unlimitNow; }
        }

        /// <summary>
        /// Total cards accepted so far, counting repeats of the same ability.
        /// </summary>
        public int AddedCount { get; set; }

        /// <summary>
        /// Ид абилок и кол-во каждой
        /// </summary>
        private readonly IDictionary<int, int> _newAbilities;

        private readonly IBalanceData _bConfig;

        public IDictionary<int, int> Abilities
        {
            get { return _newAbilities; }
        }

        /// <summary>
        /// Highest tier id among the first tiers that list each collected ability; it stays 0 until
        /// a card is accepted.
        /// </summary>
        public int UsedMaxTier { get; private set; }

        public AbilityAchiveSmartStore(IBalanceData bConfig, User user, bool unlimit = false)
        {
            _bConfig = bConfig;
            _user = user;
            _unlimit = unlimit;
            _newAbilities = new Dictionary<int, int>();
        }

        public void SetUnLimit(bool notLimited)
        {
            _unlimitNow = notLimited;
        }

        /// <summary>
        /// Returns whether the card was accepted. Take level costs of 2, 4 and 10, a total of 16.
        /// For an unowned ability, 16 cards are accepted and the 17th is refused. For an owned
        /// ability holding 10 cards, 6 more are accepted and the 7th is refused.
        /// </summary>
        public bool Add(int abilityId)
        {
            // Unlimited mode accepts every card with no ownership or cost checks.
            if (Unlimit)
            {
                AddAbility(abilityId);
                return true;
            }
            // full ability
            var userAbility = _user.Abilities.FirstOrDefault(a => a.AbilityId == abilityId);
            var abilityBase = _bConfig.Abilities[abilityId].DbEntity;
            var rarityId = abilityBase.Rarity.Id;
            // Total card cost over every level of the ability's rarity; all the checks below
            // compare against this ceiling.
            var totalUserAbilityCards = GetMaximumCards(abilityId);
            if (userAbility == null)
            {
                // user has no ability in collection
                if (_newAbilities.ContainsKey(abilityId) && _newAbilities[abilityId] >= totalUserAbilityCards)
                {
                    // no need for more cards for ability
                    return false;
                }
                // user wont have full ability after collecting this card, add it
                AddAbility(abilityId);
                return true;
            }
            
            // Если абилка существует, проверяем, можно ли ее улучшить
            if (userAbility.UpgradeLevel ==
                _bConfig.AbilityRarities[rarityId].Levels.Keys.Max())
            {
                // ability has reached max level in game
                return false;
            }

            // ability already exists, but can be upgraded further
            if (userAbility.Cards >= totalUserAbilityCards)
            {
                // there are enough cards already in game
                return false;
            }
            // there are no enough cards, add card if
            // user + chestContent can't be upgraded to the next level
            if (_newAbilities.ContainsKey(abilityId) && _newAbilities[abilityId] + userAbility.Cards >= totalUserAbilityCards)
            {
                // no need for more cards for ability
                return false;
            }
            // we have to add card
            AddAbility(abilityId);
            return true;
        }

        private int GetMaximumCards(int abilityId)
        {
            var abilityBase = _bConfig.Abilities[abilityId].DbEntity;
            // Sums CardsCost over all levels, for example 2 + 4 + 10 = 16.
            var totalUserAbilityCards = _bConfig.AbilityRarities[ abilityBase.Rarity.Id ].Levels.Values.Sum(l => l.CardsCost);
            return totalUserAbilityCards;
        }

        private void AddAbility(int abilityId)
        {
            // The first card for an ability creates its entry with count 1, and later cards
            // increment it.
            if (!_newAbilities.ContainsKey(abilityId))
            {
                _newAbilities.Add(abilityId, 1);
            }
            else
            {
                _newAbilities[abilityId] += 1;
            }
            ++AddedCount;
            // Takes the first tier, in the order ChestTiers.Values yields them, whose card weights
            // mention the ability. First throws InvalidOperationException if no tier does.
            var firstTierForAbility = _bConfig.ChestTiers.Values.First(
                t =>
                    t.TierRarityCardWeights.Any(
                        a => a.AbilityId == abilityId));
            if (firstTierForAbility.Id > UsedMaxTier)
            {
                UsedMaxTier = firstTierForAbility.Id;
            }
        }

        /// <summary>
        /// Sums card counts, not distinct abilities, over the collected abilities of the given
        /// rarity.
        /// </summary>
        public int CountByRarity(int rarityId)
        {
            return _newAbilities
                .Where(a => _bConfig.Abilities[a.Key].DbEntity.Rarity.Id == rarityId)
                .Sum(k => k.Value);
        }

        public string DebugAbilityStats()
        {
            var sb = new StringBuilder();
            sb.AppendLine(string.Format("{0}, list of collected abilities:", this));
            var counter = 0;
            // Lists by rarity id, then by ability id.
            foreach (var abilityCount in _newAbilities.OrderBy(a => _bConfig.Abilities[a.Key].DbEntity.Rarity.Id).ThenBy(a => a.Key))
            {      
                var ability = _bConfig.Abilities[abilityCount.Key].DbEntity;
                // Arguments evaluate left to right, so the padding test sees the already
                // incremented counter. Numbers 1 to 9 get an extra space so they line up with
                // two-digit numbers.
                var log = string.Format(" {4}{0}. Rarity: {1}, Cards x{2}, {3}\n",
                    ++counter,
                    _bConfig.Abilities[ability.Id].DbEntity.Rarity.Id,
                    abilityCount.Value,
                    ability,
                    counter > 9 ? "" : " ");
                sb.Append(log);
            }
            return sb.ToString();
        }

        public override string ToString()
        {
            // The na field shows the number of distinct abilities over the total cards collected.
            return string.Format(" AddedCount {0}, unl:{1}, na:{2}/{3}, u:{4}",AddedCount, Unlimit, _newAbilities.Keys.Count, _newAbilities.Values.Sum(), _user);
        }
    }
}
