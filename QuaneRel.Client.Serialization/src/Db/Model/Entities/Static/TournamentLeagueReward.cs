/*
 * Gives the integer Value of a reward for one RewardCondition in one League. Equality and hashing
 * use only Condition and League. In a set or as dictionary keys, two entries that differ only in
 * Value therefore count as duplicates.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    using System;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class TournamentLeagueReward : IEquatable<TournamentLeagueReward>
    {
        public virtual RewardCondition Condition { get; set; }

        public virtual int League { get; set; }

        public virtual int Value { get; set; }

        public virtual bool Equals(TournamentLeagueReward other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return this.Condition == other.Condition && this.League == other.League;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return this.Equals((TournamentLeagueReward)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var result = (int)this.Condition;
                // Example: UserFirstPlaceBonus (1) with League 2 gives 1 * 397 ^ 2 = 399.
                result = result * 397 ^ this.League;
                return result;
            }
        }

        /// <summary>
        /// Members take the implicit values 0 to 4 in declaration order, and GetHashCode casts them
        /// to int. Reordering the members changes the hashes.
        /// </summary>
        public enum RewardCondition
        {
            UserPromotionBonus,
            UserFirstPlaceBonus,
            GuildPromotionBonus,
            GuildFirstPlaceBonus,
            UserMatchBonus
        }
    }
}
