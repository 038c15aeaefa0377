/*
 * Turns static balance data and tier ratings into match rewards, rating changes and combat values.
 * Most combat and revive queries pass straight through to the calculator's match section. Rewards
 * read per-place custom rewards, tier coins or league reward tables from the balance data. Rating
 * changes use a logistic expected-score formula, clamped to the configured user rating maximum.
 */
namespace QuaneRel.Common.GameBalance
{
    using System;
    using QuaneRel.Common.GameBalance.Formulas;
    using QuaneRel.Common.GameBalance.Shared;
    using QuaneRel.Db.Model.Entities;
    using QuaneRel.Db.Model.Entities.Static;

    public class MatchBalance
    {
        private readonly Calculator _calculator;
        private readonly IBalanceData _balanceData;
        private readonly TierBalance _tierBalance;

        public MatchBalance(Calculator calculator, TierBalance tierBalance, IBalanceData balanceData)
        {
            _calculator = calculator;
            _balanceData = balanceData;
            _tierBalance = tierBalance;
        }

        /// <summary>
        /// Reads the calculator's match section on every access rather than holding its own
        /// reference.
        /// </summary>
        private Calculator.MatchCalculator Match
        {
            get
            {
                return this._calculator.Match;
            }
        }

        /// <summary>
        /// Only the tier id of the character's class is used; the user argument is ignored.
        /// </summary>
        public MatchRewardValue GetDeathmatchPlaceRewards(int place, User user, Character character)
        {
            return GetDeathmatchPlaceRewards(place, character.PublicInfo.Class.ClassTierInfo.Id);
        }

        /// <summary>
        /// Place and tier must both be 1 or more. Both XP fields are always 0, and Gold and Coins
        /// stay 0 unless the place has a custom reward entry with a positive base for that
        /// currency.
        /// </summary>
        public MatchRewardValue GetDeathmatchPlaceRewards(int place, int tier)
        {
            if (place <= 0)
                throw new ArgumentOutOfRangeException("place");
            if (tier <= 0)
                throw new ArgumentOutOfRangeException("tier");

            var rewards = new MatchRewardValue() { PlayerXP = 0 };
            rewards.CharacterXP = rewards.PlayerXP;

            MatchPlaceCustomReward customRewards;
            if (_balanceData.MatchPlaceCustomRewards.TryGetValue(place, out customRewards))
            {
                if (customRewards.GoldBase > 0)
                    rewards.Gold = Match.GetGoldDeathmatchRewardForPlace(customRewards.GoldBase, tier);
                if (customRewards.CoinsBase > 0)
                    rewards.Coins = Match.GetCoinsDeathmatchRewardForPlace(customRewards.CoinsBase, tier);
            }

            return rewards;
        }

        /// <summary>
        /// A loss gives an empty reward; a win gives the coins of the tier that the rating falls
        /// in.
        /// </summary>
        public MatchRewardValue GetMatchTeamPlayerReward(int rating, bool isWin)
        {
            if (!isWin)
                return new MatchRewardValue();
            Tier tier = _tierBalance.GetTierByRating(rating);
            return new MatchRewardValue { Coins = tier.MatchTeamWinPlayerRewardCoins };
        }

        /// <summary>
        /// Any failure, such as a league with no UserMatchBonus entry, returns an empty reward
        /// instead of throwing.
        /// </summary>
        public MatchRewardValue GetMatchPlayerLeagueReward(int league)
        {
            try
            {
                var coins = _balanceData.TournamentLeagueRewards[TournamentLeagueReward.RewardCondition.UserMatchBonus][league].Value;
                return new MatchRewardValue { Coins = coins };
            }
            catch
            {
                return new MatchRewardValue();
            }
        }

        /// <summary>
        /// Copies the calculator's per-drop and per-lootable settings into serializable structs;
        /// both XP fields share one source value in each group.
        /// </summary>
        public MultiplicableMatchRewards GetMultiplicableMatchRewards()
        {
            Calculator.MatchCalculator.MultiplicableMatchRewards data = Match.GetMultiplicableMatchRewards();
            return new MultiplicableMatchRewards
                   {
                       Drop = new DropRewardSettings
                              {
                                  PlayerXP = data.PlayerXPPerCollectDrop,
                                  CharacterXP = data.PlayerXPPerCollectDrop,
                                  Gold = data.GoldPerCollectDrop,
                                  GoldXPChanceSeparator = data.DropChanceGoldXPSeparator,
                              },
                       Lootable = new MatchRewardMultiplier
                                  {
                                      GoldMultiplier = data.GoldMultiplierPerLootable,
                                      CharacterXPMultiplier = data.XPMultiplierPerLootable,
                                      PlayerXPMultiplier = data.XPMultiplierPerLootable,
                                      PotionsMultiplier = data.PotionMultiplierPerLootable,
                                      CoinsMultiplier = data.CoinsMultiplierPerLootable,
                                  }
                   };
        }

        /// <summary>
        /// Expected score is 1 / (1 + 10^((opponent - user) / mCoeff)), and the change is pCoeff
        /// times (1 - expected) on a win or minus expected on a loss. Example: user 1000, opponent
        /// 1200, mCoeff 400, pCoeff 32 gives expected 1 / (1 + 10^0.5), about 0.24, so a win adds
        /// round(24.3) = 24 and a loss adds round(-7.7) = -8.
        /// </summary>
        public int GetMatchingPlayerRatingDelta(int userRating, int oppositeTeamRating, bool win, int mCoeff, int pCoeff)
        {
            double expected = 1 / (1 + Math.Pow(10, (oppositeTeamRating - userRating) / (double)mCoeff));
            double rating = (win ? 1 - expected : -expected) * pCoeff;
            return (int)Math.Round(rating);
        }

        public float GetPlayerMatchRating(int kills, int deaths)
        {
            return Match.GetPlayerMatchRating(kills, deaths);
        }

        public int GetReviveInstantCostGold()
        {
            return Match.GetReviveInstantCostGold();
        }

        /// <summary>
        /// Converts seconds to milliseconds, and VIP users lose the configured fraction. Example:
        /// 10 seconds with a 0.3 reduction gives 10000 * 0.7 = 7000 ms.
        /// </summary>
        public int GetReviveWaitingTime(bool isVip)
        {
            int result = Match.GetReviveWaitingSeconds() * 1000;
            if (isVip)
                result = (int)(result * (1 - _balanceData.VipReduceDieWaitingTime));
            return result;
        }

        public int GetAttackDamage(float chargedAttack, float targetDefence, float abilityK, float buffAddK, float buffAddValue, float critPower)
        {
            return Match.GetAttackDamage(chargedAttack, targetDefence, abilityK, buffAddK, buffAddValue, critPower);
        }

        public int GetManaCost(int current, float buffAdd, float buffAddK)
        {
            return Match.GetManaCost(current, buffAdd, buffAddK);
        }

        public int GetIncomingHealing(int current, float buffAdd, float buffAddK)
        {
            return Match.GetIncomingHealing(current, buffAdd, buffAddK);
        }

        public int GetOutgoingHealing(int current, float buffAdd, float buffAddK)
        {
            return Match.GetOutgoingHealing(current, buffAdd, buffAddK);
        }

        /// <summary>
        /// Only arrays longer than 2 are used, with team ratings read at indices 1 and 2; otherwise
        /// the result is 0. Team 1 faces index 2, and any other team faces index 1. An opposite
        /// rating of 0 falls back to the user's own team rating, and is capped at the maximum.
        /// </summary>
        public int GetRatingDelta(int[] teamsRating, int userRating, byte team, byte winnerTeam, int ratingSystemCoeffM, int ratingSystemCoeffP)
        {
            int ratingDelta = 0;

            if (teamsRating.Length > 2)
            {
                int oppositeTeamRating = teamsRating[team == 1 ? 2 : 1];
                if (oppositeTeamRating == 0)
                    oppositeTeamRating = teamsRating[team];
                if (oppositeTeamRating > _balanceData.UserRatingMaximum)
                    oppositeTeamRating = _balanceData.UserRatingMaximum;
                int gainedRating = GetMatchingPlayerRatingDelta(userRating, oppositeTeamRating, winnerTeam == team, ratingSystemCoeffM, ratingSystemCoeffP);
                // A gain past the maximum is cut to reach exactly the maximum, and is never
                // negative. Example: maximum 3000, user 2990, gain 24 gives 10. A change that
                // would push the rating below 0 gives 0, leaving the rating unchanged.
                if ((userRating + gainedRating) > _balanceData.UserRatingMaximum)
                {
                    ratingDelta = _balanceData.UserRatingMaximum - userRating;
                    if (ratingDelta < 0)
                        ratingDelta = 0;
                }
                else
                if ((userRating + gainedRating) >= 0)
                {
                    ratingDelta = gainedRating;
                }
            }

            return ratingDelta;
        }

        public struct MultiplicableMatchRewards
        {
            public DropRewardSettings Drop { get; set; }

            public MatchRewardMultiplier Lootable { get; set; }
        }

        public struct DropRewardSettings
        {
            public int PlayerXP { get; set; }

            public int CharacterXP { get; set; }

            public int Gold { get; set; }

            public float GoldXPChanceSeparator { get; set; }
        }
    }
}
