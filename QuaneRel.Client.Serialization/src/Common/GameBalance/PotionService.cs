/*
 * Tracks potions as a stored count plus continuous regeneration since a saved timestamp, capped at
 * a maximum set by VIP status, temporary and purchased slots, and VIP rank. Every query derives
 * values from the user's stored fields and the given server time. Only SetPotions writes: it
 * stores a clamped count and resets the timestamp, so regeneration restarts from that moment.
 */
namespace QuaneRel.Common.GameBalance
{
    using System;
    using System.Linq;
    using QuaneRel.Common.GameBalance.Shared;
    using QuaneRel.Db.Model.Entities;
    using QuaneRel.Db.Model.Entities.Static;

    public class PotionService
    {
        private readonly IBalanceData _staticData;
        private readonly IVipRankRetriever _vipRankRetriever;

        public PotionService(IBalanceData balanceData, IVipRankRetriever vipRankRetriever)
        {
            if (balanceData == null)
                throw new ArgumentNullException("balanceData");
            if (vipRankRetriever == null)
                throw new ArgumentNullException("vipRankRetriever");
            _staticData = balanceData;
            _vipRankRetriever = vipRankRetriever;
        }

        /// <summary>
        /// The VIP bonus is applied first, then the rank fraction comes off the reduced time, with
        /// truncation at each step. Example: 600 s with a 0.25 VIP bonus gives 450, and a rank
        /// factor of 0.1 then gives 450 - 45 = 405.
        /// </summary>
        public int GetOnePotionRefillSeconds(User user, DateTime serverUtc)
        {
            int restoration = _staticData.PotionRestorationSeconds;
            if (user.IsVip)
                restoration = (int)(restoration * (1 - _staticData.VipPotionsRegenerationBonus));
            restoration -= (int)(restoration * _vipRankRetriever.GetVipRank(user, serverUtc).PotionRegenTimeSubtractK);
            return restoration;
        }

        /// <summary>
        /// Returns null when the whole count is at the maximum or the next whole potion would
        /// exceed it. A count that is already whole waits for the next integer. Example: 2.4
        /// potions with a 300 s refill gives (3 - 2.4) * 300 = 180 s.
        /// </summary>
        public float? GetNextPotionRefillSeconds(User user, DateTime serverUtc)
        {
            int maxPotions = GetMaxPotions(user, serverUtc);
            float potions = GetPotionsPrecise(user, serverUtc);
            if (maxPotions == (int)potions)
                return null;
            float potionsPlus1 = (float)Math.Ceiling(potions); // увеличение наступает по достижении переполнения
            if (Math.Abs(potionsPlus1 - potions) <= float.Epsilon)
                potionsPlus1++;
            if (potionsPlus1 > maxPotions)
                return null;
            return GetOnePotionRefillSeconds(user, serverUtc) * (potionsPlus1 - potions);
        }

        /// <summary>
        ///     0 в случае когда уже полный запас
        /// </summary>
        public int GetSecondsTillFullRefill(User user, DateTime serverUtcNow)
        {
            // The fractional remainder is multiplied by the per-potion time and truncated to whole
            // seconds.
            return (int)((GetMaxPotions(user, serverUtcNow) - GetPotionsPrecise(user, serverUtcNow)) * GetOnePotionRefillSeconds(user, serverUtcNow));
        }

        public int GetMaxPotions(User user, DateTime serverUtc)
        {
            // Temporary slots count only before their expiry, while purchased and rank slots
            // always count.
            int max = user.IsVip ? _staticData.VipPotionSlotsCount : _staticData.UserMaxPotions;
            if (user.AdditionalPotionSlotsExpirationAt > serverUtc)
                max += user.AdditionalPotionSlots;
            max += user.PurchaseOfferAdditionalPotionSlots;
            max += _vipRankRetriever.GetVipRank(user, serverUtc).AdditionalPotionSlots;
            return max;
        }

        public int GetPotions(User user, DateTime serverUtc)
        {
            return (int)GetPotionsPrecise(user, serverUtc);
        }

        public float GetPotionsPrecise(User user, DateTime serverUtc)
        {
            DateTime now = serverUtc;
            float stored = user.StoredPotions;
            DateTime since = user.PotionsSetAtTime;
            // A default or future timestamp returns the stored value unchanged, with no
            // regeneration and no cap.
            if (since.Equals(default(DateTime)) || since >= now)
                return stored;
            // Elapsed seconds divided by the per-potion time are added as fractional potions, then
            // capped at the maximum.
            return Math.Min(stored + (float)now.Subtract(since).TotalSeconds / GetOnePotionRefillSeconds(user, serverUtc), GetMaxPotions(user, serverUtc));
        }

        public void SetPotions(User user, float value, DateTime serverUtcNow)
        {
            int max = GetMaxPotions(user, serverUtcNow);
            // Clamps the value into the range 0 to the maximum, and stamping the time makes
            // regeneration count from now.
            user.StoredPotions = Math.Max(Math.Min(value, max), 0);
            user.PotionsSetAtTime = serverUtcNow;
        }
    }
}
