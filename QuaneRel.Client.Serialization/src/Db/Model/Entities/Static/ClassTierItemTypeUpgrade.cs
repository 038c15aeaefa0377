/*
 * Stores an upgrade Time for one Stage of an ItemType within a ClassTierInfo, keyed by a nested
 * Identifier of those three values. Identifier overrides Equals and GetHashCode consistently but
 * defines no == operator, so == on two Identifiers still compares references.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    using System;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class ClassTierItemTypeUpgrade
    {
        public virtual int Time { get; set; }

        public virtual Identifier CompositeId { get; set; } = new Identifier();

        [Serializable, AqlaSerializer.SerializableType(ModelId = (AModelId)3)]
        public class Identifier : IEquatable<Identifier>
        {
            public virtual ClassTierInfo ClassTier { get; set; }

            public virtual ItemType ItemType { get; set; }

            public virtual int Stage { get; set; }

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

                // ClassTier and ItemType are compared through static object.Equals. ClassTierInfo
                // and ItemType define no Equals override, so those two parts match only when they
                // are the same instance.
                return Equals(ClassTier, other.ClassTier) && Equals(ItemType, other.ItemType) && Stage == other.Stage;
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
                    // Example: a null ClassTier and ItemType with Stage 3 give ((0 * 397) ^ 0) *
                    // 397 ^ 3 = 3, because * binds tighter than ^.
                    return (((ClassTier != null ? ClassTier.GetHashCode() : 0) * 397)
                            ^ (ItemType != null ? ItemType.GetHashCode() : 0)) * 397 ^ Stage;
                }
            }
        }
    }
}
