/*
 * Holds a resolved buff as two floats, Add and AddK, which the arithmetic operators combine part
 * by part. Equality allows a drift of up to 0.01 in each part, which is why the hash is constant.
 */
using System;
using System.ComponentModel;
using AqlaSerializer;

namespace QuaneRel.Common.GameBalance
{
    [Serializable]
    [SerializableType(ModelId = AModelId.Shared)]
    public struct BuffAddV
    {
        /// <summary>
        /// Marks 0 as the default, so a serializer that honours DefaultValue can omit a zero part.
        /// </summary>
        [DefaultValue(0.0f)]
        public float Add
        {
            get;
            set;
        }

        [DefaultValue(0.0f)]
        public float AddK
        {
            get;
            set;
        }

        public BuffAddV(float add, float addK)
        {
            Add = add;
            AddK = addK;
        }

        /// <summary>
        /// Each operator works per part, e.g. (1, 2) + (3, 4) gives (4, 6). Dividing by a zero part
        /// yields infinity or NaN under float rules rather than throwing.
        /// </summary>
        public static BuffAddV operator +(BuffAddV a, BuffAddV b)
        {
            return new BuffAddV(a.Add + b.Add, a.AddK + b.AddK);
        }

        public static BuffAddV operator -(BuffAddV a, BuffAddV b)
        {
            return new BuffAddV(a.Add - b.Add, a.AddK - b.AddK);
        }

        public static BuffAddV operator *(BuffAddV a, BuffAddV b)
        {
            return new BuffAddV(a.Add * b.Add, a.AddK * b.AddK);
        }

        public static BuffAddV operator /(BuffAddV a, BuffAddV b)
        {
            return new BuffAddV(a.Add / b.Add, a.AddK / b.AddK);
        }

        public static BuffAddV operator *(BuffAddV a, float b)
        {
            return new BuffAddV(a.Add * b, a.AddK * b);
        }

        public static BuffAddV operator /(BuffAddV a, float b)
        {
            return new BuffAddV(a.Add / b, a.AddK / b);
        }

        public bool Equals(BuffAddV other)
        {
            // Each part may differ by less than 0.01, so 1.000 and 1.009 are equal but 1.00 and
            // 1.02 are not. The check is not transitive, e.g. 0 equals 0.006 and 0.006 equals
            // 0.012, yet 0 does not equal 0.012. A NaN part never equals anything.
            return Math.Abs(Add - other.Add) < 0.01f && 
                Math.Abs(AddK - other.AddK) < 0.01f;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            return obj is BuffAddV && Equals((BuffAddV)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Equality uses a tolerance, so only a constant hash keeps equal values together.
                return 0;
            }
        }

        public static bool operator ==(BuffAddV left, BuffAddV right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(BuffAddV left, BuffAddV right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            // Prints AddK after the star and Add after the plus, e.g. Add 5 and AddK 1.5 give
            // "Buff *1.5 +5".
            return string.Format("Buff *{0} +{1}", AddK, Add);
        }
    }
}
