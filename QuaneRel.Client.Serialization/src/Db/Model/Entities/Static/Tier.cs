/*
 * Defines a tier by Id and Rating, with team win and loss coin rewards and a set of rarity card
 * weights.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    using System;

    using Iesi.Collections.Generic;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class Tier
    {
        public virtual int Id { get; set; }

        public virtual int Rating { get; set; }

        public virtual int MatchTeamWinPlayerRewardCoins { get; set; }

        public virtual int MatchTeamLoosePlayerRewardCoins { get; set; }

        /// <summary>
        /// TierRarityCardWeight overrides no Equals, so this set keeps distinct instances even when
        /// their fields match.
        /// </summary>
        public virtual ISet<TierRarityCardWeight> TierRarityCardWeights { get; set; }
            = new HashedSet<TierRarityCardWeight>();

        public override string ToString()
        {
            return string.Format("Tier {0}, r:{1}", this.Id, this.Rating);
        }
    }
}
