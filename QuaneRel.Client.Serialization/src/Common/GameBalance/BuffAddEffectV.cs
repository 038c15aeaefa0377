/*
 * Pairs two EffectFloat parts, Add and AddK, which ToBuffAddV resolves into a plain BuffAddV for
 * one upgrade level. The implicit conversion goes the other way, from BuffAddV. Equality and the
 * hash compare both parts through EffectFloat's own Equals and GetHashCode.
 */
using System;
using AqlaSerializer;
using QuaneRel.Db.Model.EffectSettings;

namespace QuaneRel.Common.GameBalance
{
    [Serializable]
    [SerializableType(ModelId = AModelId.Shared)]
    public struct BuffAddEffectV
    {
        public EffectFloat Add
        {
            get;
            set;
        }

        /// <summary>
        /// Returns false when Add is default(EffectFloat), which under the ShouldSerialize naming
        /// pattern leaves the member out of the output.
        /// </summary>
        public bool ShouldSerializeAdd()
        {
            return !Add.Equals(default(EffectFloat));
        }

        public EffectFloat AddK
        {
            get;
            set;
        }

        public bool ShouldSerializeAddK()
        {
            return !AddK.Equals(default(EffectFloat));
        }

        /// <summary>
        /// Both parts must match exactly, with no tolerance, unlike BuffAddV.Equals.
        /// </summary>
        public bool Equals(BuffAddEffectV other)
        {
            return Add.Equals(other.Add) &&
                   AddK.Equals(other.AddK);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            return obj is BuffAddEffectV && Equals((BuffAddEffectV)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by the prime 397 before the XOR makes swapped Add and AddK values
                // unlikely to hash alike, and unchecked lets the product wrap.
                return (Add.GetHashCode() * 397) ^ AddK.GetHashCode();
            }
        }

        public static bool operator ==(BuffAddEffectV left, BuffAddEffectV right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(BuffAddEffectV left, BuffAddEffectV right)
        {
            return !left.Equals(right);
        }

        public BuffAddV ToBuffAddV(int upgradeLevel)
        {
            return new BuffAddV(Add.GetValue(upgradeLevel), AddK.GetValue(upgradeLevel));
        }

        /// <summary>
        /// Compiles only because each float converts implicitly to EffectFloat.
        /// </summary>
        public static implicit operator BuffAddEffectV(BuffAddV v)
        {
            return new BuffAddEffectV(v.Add, v.AddK);
        }

        public BuffAddEffectV(EffectFloat add, EffectFloat addK)
        {
            Add = add;
            AddK = addK;
        }
    }
}
