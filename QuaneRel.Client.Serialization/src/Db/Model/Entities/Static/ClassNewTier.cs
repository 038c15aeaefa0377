/*
 * Holds the gold cost of a class tier, keyed by a nested Identifier built from a CharacterClass
 * and a tier number. Identifier gives value equality: Equals, GetHashCode and the == and !=
 * operators agree, so two separately built keys with the same class and tier match as dictionary
 * or set keys.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    using System;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class ClassNewTier
    {
        public virtual int GoldCost { get; set; }

        /// <summary>
        /// Starts as an empty Identifier rather than null, so callers can set CompositeId.Class and
        /// CompositeId.TierNr right after construction.
        /// </summary>
        public virtual Identifier CompositeId { get; set; } = new Identifier();

        [Serializable, AqlaSerializer.SerializableType(ModelId = (AModelId)3)]
        public class Identifier: IEquatable<Identifier>
        {
            public virtual CharacterClass Class { get; set; }

            public virtual int TierNr { get; set; }


            public virtual bool Equals(Identifier other)
            {
                if (ReferenceEquals(other, null))
                {
                    return false;
                }

                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                return Equals(Class, other.Class) && TierNr == other.TierNr;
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

                return Equals((Identifier)obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // Example: a null Class with TierNr 2 gives 0 * 397 ^ 2 = 2. The unchecked
                    // block lets the multiply wrap instead of throwing, even in a checked build.
                    return ((Class != null ? Class.GetHashCode() : 0) * 397) ^ TierNr;
                }
            }

            public static bool operator ==(Identifier left, Identifier right)
            {
                // Static object.Equals handles null on either side before it calls the override,
                // so null == null is true and null == key is false.
                return Equals(left, right);
            }

            public static bool operator !=(Identifier left, Identifier right)
            {
                return !Equals(left, right);
            }
        }
    }
}
