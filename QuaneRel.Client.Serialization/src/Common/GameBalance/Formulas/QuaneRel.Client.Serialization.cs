/*
 * Defines two value types with field-by-field equality: a tier holding a number and level bounds,
 * and a coins/gold cost pair registered for AqlaSerializer under the game balance model. Both
 * build hash codes by multiplying by 397 and XOR-ing fields.
 */
using System;
using AqlaSerializer;
using System.Collections.Concurrent;
namespace QuaneRel.Common.GameBalance.Formulas
{
    public class NewTierInfo
    {
        public int Nr { get; private set; }
        public int MinLevel { get; private set; }
        public int MaxLevel { get; private set; }
        /// <summary>
        /// Setters are private, so outside code cannot change a tier after construction.
        /// </summary>
        public NewTierInfo(int nr, int minLevel, int maxLevel) { this.MaxLevel = maxLevel; this.MinLevel = minLevel; this.Nr = nr; }
        protected bool Equals(NewTierInfo other) { return (Nr == other.Nr) && MinLevel == other.MinLevel && MaxLevel == other.MaxLevel; }
        /// <summary>
        /// Because of the GetType check, a derived instance never equals a base instance, even when
        /// their fields match.
        /// </summary>
        public override bool Equals(object obj) { if (obj == null) return false; if (object.ReferenceEquals(this, obj)) return true; if (obj.GetType() != this.GetType()) return false; return Equals((NewTierInfo)obj); }
        /// <summary>
        /// For Nr 1, MinLevel 2, MaxLevel 3: (397 ^ 2) is 399, 399 * 397 is 158403, and 158403 ^ 3
        /// gives 158400.
        /// </summary>
        public override int GetHashCode() { return ((Nr * 397) ^ MinLevel) * 397 ^ MaxLevel; }
        /// <summary>
        /// object.Equals returns true for two nulls and false when only one side is null.
        /// </summary>
        public static bool operator ==(NewTierInfo left, NewTierInfo right) { return object.Equals(left, right); }
        public static bool operator !=(NewTierInfo left, NewTierInfo right) { return !object.Equals(left, right); }
    }

 	[System.Serializable]
	[SerializableType(ModelId = AModelId.GameBalance)]
    public struct UpgradeCostValue : System.IEquatable<UpgradeCostValue>
    {
        public int Coins { get;set; }
        public int Gold { get;set; }
        public UpgradeCostValue(int coins, int gold) { this.Coins = coins; this.Gold = gold; }
        public bool Equals(UpgradeCostValue other) { return (Coins == other.Coins) && Gold == other.Gold; }
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            // A boxed value of any other type fails this test.
            if (!(obj is UpgradeCostValue)) return false;
            return Equals((UpgradeCostValue)obj);
        }
        public override int GetHashCode() { return (Coins * 397) ^ Gold; }
        public static bool operator ==(UpgradeCostValue left, UpgradeCostValue right) { return left.Equals(right); }
        public static bool operator !=(UpgradeCostValue left, UpgradeCostValue right) { return !(left == right); }
    }
} 
#pragma warning restore 1591, 612, 1587
