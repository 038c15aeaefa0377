/*
 * Wraps a ranking position together with a second count, NonZeroTopCount, as a serializable value
 * type that converts implicitly to and from int. Converting to int keeps only Position, and
 * converting from int sets NonZeroTopCount to 0, so a round trip through int drops the count.
 */
using System;
using AqlaSerializer;

namespace QuaneRel.MasterServer.Tournament
{
    [Serializable]
    [SerializableType(ModelId = SerializationSchema.TournamentSagaSchema)]
    public struct TopPosition
    {
        public int Position { get; set; }
        public int NonZeroTopCount { get; set; }

        public TopPosition(int position) : this(position, 0)
        {
        }

        public TopPosition(int position, int nonZeroTopCount)
        {
            Position = position;
            NonZeroTopCount = nonZeroTopCount;
        }


        /// <summary>
        /// Two values that differ only in NonZeroTopCount give the same int here, yet they are
        /// unequal under Equals and ==.
        /// </summary>
        public static implicit operator int(TopPosition sn){ return sn.Position;}
        public static implicit operator TopPosition(int p)
        {
            return new TopPosition(p);
        }

        public bool Equals(TopPosition other)
        {
            return Position == other.Position && NonZeroTopCount == other.NonZeroTopCount;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is TopPosition && Equals((TopPosition) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Example: Position 2 with count 3 gives 794 ^ 3 = 793; unchecked lets a large
                // Position wrap around instead of throwing.
                return (Position*397) ^ NonZeroTopCount;
            }
        }

        public static bool operator ==(TopPosition left, TopPosition right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(TopPosition left, TopPosition right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return "Position: " + Position;
        }
    }
}
