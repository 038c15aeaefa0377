/*
 * Holds one user's tournament standing as a serializable value: five TopPosition rankings (league,
 * guild, class, global and guild league) plus two guild experience totals, keyed by UserId.
 * Equality and hashing cover all eight values, including each TopPosition's NonZeroTopCount, so
 * two records match only when every ranking and count agrees. A default instance has UserId 0 and
 * every position and total at 0.
 */
using System;
using AqlaSerializer;

namespace QuaneRel.MasterServer.Tournament
{
    [Serializable]
    [SerializableType(ModelId = SerializationSchema.TournamentSagaSchema)]
    public struct TournamentUserPosition
    {
        public int UserId { get; set; }
        public TopPosition LeaguePosition { get; set; }
        public TopPosition GuildPosition { get; set; }
        public TopPosition ClassPosition { get; set; }
        public TopPosition GlobalPosition { get; set; }
        public TopPosition GuildLeaguePosition { get; set; }
        public int GuildLeagueTournamentXP { get; set; }
        public int GuildTournamentXP { get; set; }

        /// <summary>
        /// The parameter order differs from the property order: global comes first, and
        /// guildTournamentXP comes before guildLeagueTournamentXP, so positional callers must
        /// follow this signature. The this() call zero-fills the struct so that the property
        /// setters below may run before every backing field is assigned.
        /// </summary>
        public TournamentUserPosition(int userId, TopPosition globalPosition,  TopPosition classPosition,TopPosition leaguePosition, TopPosition guildPosition,
            TopPosition guildLeaguePosition, int guildTournamentXP, int guildLeagueTournamentXP) : this()
        {
            UserId = userId;
            LeaguePosition = leaguePosition;
            GuildPosition = guildPosition;
            GuildLeaguePosition = guildLeaguePosition;
            GuildLeagueTournamentXP = guildLeagueTournamentXP;
            GuildTournamentXP = guildTournamentXP;
            ClassPosition = classPosition;
            GlobalPosition = globalPosition;
        }

        public bool Equals(TournamentUserPosition other)
        {
            return UserId == other.UserId && LeaguePosition.Equals(other.LeaguePosition) && GuildPosition.Equals(other.GuildPosition) &&
                   ClassPosition.Equals(other.ClassPosition) &&
                   GlobalPosition.Equals(other.GlobalPosition) && GuildLeaguePosition.Equals(other.GuildLeaguePosition) && GuildLeagueTournamentXP == other.GuildLeagueTournamentXP && GuildTournamentXP == other.GuildTournamentXP;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is TournamentUserPosition && Equals((TournamentUserPosition) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each step multiplies the running value by 397 and XORs in the next field, in the
                // same order that Equals checks them; unchecked lets the product wrap on overflow.
                var hashCode = UserId;
                hashCode = (hashCode*397) ^ LeaguePosition.GetHashCode();
                hashCode = (hashCode*397) ^ GuildPosition.GetHashCode();
                hashCode = (hashCode*397) ^ ClassPosition.GetHashCode();
                hashCode = (hashCode*397) ^ GlobalPosition.GetHashCode();
                hashCode = (hashCode*397) ^ GuildLeaguePosition.GetHashCode();
                hashCode = (hashCode*397) ^ GuildLeagueTournamentXP;
                hashCode = (hashCode*397) ^ GuildTournamentXP;
                return hashCode;
            }
        }

        public static bool operator ==(TournamentUserPosition left, TournamentUserPosition right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(TournamentUserPosition left, TournamentUserPosition right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            // UserId and both XP totals are left out, and each TopPosition prints only its
            // Position, so records that are unequal can print the same text.
            return string.Format("Tournament User Position, Global={0}, League Position={1}, Class={2}, Guild={3}, Guild League Position={4}", GlobalPosition, LeaguePosition, ClassPosition, GuildPosition, GuildLeaguePosition);
        }
    }
}
