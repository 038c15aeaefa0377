/*
 * Holds one EffectFloat per character stat as an effect's stat modifiers, which XmlSerializer and
 * AqlaSerializer can both write. Each stat has a ShouldSerialize method that skips values equal to
 * default(EffectFloat), so only stats that are set get written. HitPoints is an alias that is not
 * serialized; it reads and writes InitialHitPoints, which holds the stored value. ToStockV
 * resolves every stat at an upgrade level into a StockV, and the implicit conversion goes the
 * other way. Equality, hashing and the == and != operators all compare the same thirteen stats, so
 * equal values hash equally.
 */
using System;
using System.Xml.Serialization;
using AqlaSerializer;
using QuaneRel.Common.GameBalance;

namespace QuaneRel.Db.Model.EffectSettings
{
    [Serializable]
    [SerializableType(ModelId = BramevanProto.Model.StockVId)]
    public struct 
        EffectStockV
    {

        public EffectFloat ManaCostReduce { get; set; }
        /// <summary>
        /// The XmlSerializer calls ShouldSerialize&lt;Name&gt; before writing each property. It
        /// returns false when the value equals default(EffectFloat), so unset stats are left out of
        /// the output, and the same pattern repeats for every stat below.
        /// </summary>
        public bool ShouldSerializeManaCostReduce() { return !(ManaCostReduce.Equals(default(EffectFloat))); }

        public EffectFloat OutgoingHealingAdd { get; set; }
        public bool ShouldSerializeOutgoingHealingAdd() { return !(OutgoingHealingAdd.Equals(default(EffectFloat))); }

        public EffectFloat AttackDistance { get; set; }
        public bool ShouldSerializeAttackDistance() { return !(AttackDistance.Equals(default(EffectFloat))); }

        public EffectFloat Attack { get; set; }
        public bool ShouldSerializeAttack() { return !(Attack.Equals(default(EffectFloat))); }

        public EffectFloat Armor { get; set; }
        public bool ShouldSerializeArmor() { return !(Armor.Equals(default(EffectFloat))); }

        public EffectFloat Stamina { get; set; }
        public bool ShouldSerializeStamina() { return !(Stamina.Equals(default(EffectFloat))); }

        /// <summary>
        /// InitialHitPoints is the member that stores hit points, and the HitPoints property below
        /// only forwards to it.
        /// </summary>
        [Obsolete("Use HitPoints")]
        public EffectFloat InitialHitPoints { get; set; }
        /// <summary>
        /// Tests HitPoints, which reads InitialHitPoints, so this is the same default check the
        /// other stats use.
        /// </summary>
        public bool ShouldSerializeInitialHitPoints() { return !(HitPoints.Equals(default(EffectFloat))); }

        /// <summary>
        /// HitPoints is excluded from both XML and the AqlaSerializer model, and
        /// ShouldSerializeHitPoints returns false. The hit point value is therefore written once,
        /// under InitialHitPoints.
        /// </summary>
        [XmlIgnore]
        [NonSerializableMember(ModelId = BramevanProto.Model.StockVId)]
        public EffectFloat HitPoints
        {
            get { return InitialHitPoints; }
            set { InitialHitPoints = value; }
        }
        public bool ShouldSerializeHitPoints() { return false; }

        public EffectFloat HitPointsRegen { get; set; }
        public bool ShouldSerializeHitPointsRegen() { return !(HitPointsRegen.Equals(default(EffectFloat))); }

        public EffectFloat Speed { get; set; }
        public bool ShouldSerializeSpeed() { return !(Speed.Equals(default(EffectFloat))); }

        public EffectFloat CritChance { get; set; }
        public bool ShouldSerializeCritChance() { return !(CritChance.Equals(default(EffectFloat))); }

        public EffectFloat CritPower { get; set; }
        public bool ShouldSerializeCritPower() { return !(CritPower.Equals(default(EffectFloat))); }

        public EffectFloat Mana { get; set; }
        public bool ShouldSerializeMana() { return !(Mana.Equals(default(EffectFloat))); }

        public EffectFloat ManaRegen { get; set; }
        public bool ShouldSerializeManaRegen() { return !(ManaRegen.Equals(default(EffectFloat))); }


        /// <summary>
        /// Evaluates each stat for the given upgrade level through EffectFloat.GetValue and copies
        /// the results into a new StockV. Hit points come from InitialHitPoints through the
        /// HitPoints alias.
        /// </summary>
        public StockV ToStockV(int upgradeLevel)
        {
            return new StockV
            {
                OutgoingHealingAdd = OutgoingHealingAdd.GetValue(upgradeLevel),
                ManaCostReduce = ManaCostReduce.GetValue(upgradeLevel),
                AttackDistance = AttackDistance.GetValue(upgradeLevel),
                HitPoints = HitPoints.GetValue(upgradeLevel),
                HitPointsRegen = HitPointsRegen.GetValue(upgradeLevel),
                Speed = Speed.GetValue(upgradeLevel),
                Attack = Attack.GetValue(upgradeLevel),
                Armor = Armor.GetValue(upgradeLevel),
                Mana = Mana.GetValue(upgradeLevel),
                ManaRegen = ManaRegen.GetValue(upgradeLevel),
                CritChance = CritChance.GetValue(upgradeLevel),
                CritPower = CritPower.GetValue(upgradeLevel),
                Stamina = Stamina.GetValue(upgradeLevel),
            };
        }


        /// <summary>
        /// Builds an EffectStockV from a StockV with one assignment per stat, and the HitPoints
        /// assignment lands in InitialHitPoints. Because the conversion is implicit, a StockV can
        /// be passed wherever an EffectStockV is expected.
        /// </summary>
        public static implicit operator EffectStockV(StockV v)
        {
            return new EffectStockV
            {
                OutgoingHealingAdd = v.OutgoingHealingAdd,
                ManaCostReduce = v.ManaCostReduce,
                AttackDistance = v.AttackDistance,
                HitPoints = v.HitPoints,
                HitPointsRegen = v.HitPointsRegen,
                Speed = v.Speed,
                Attack = v.Attack,
                Armor = v.Armor,
                Mana = v.Mana,
                ManaRegen = v.ManaRegen,
                CritChance = v.CritChance,
                CritPower = v.CritPower,
                Stamina = v.Stamina
            };
        }

        public bool Equals(EffectStockV other)
        {
            // Compares the thirteen stats one by one and stops at the first that differs.
            // HitPoints stands for InitialHitPoints here.
            return Attack.Equals(other.Attack) && 
                ManaCostReduce.Equals(other.ManaCostReduce) && 
                OutgoingHealingAdd.Equals(other.OutgoingHealingAdd) && 
                AttackDistance.Equals(other.AttackDistance) && 
                Armor.Equals(other.Armor) && 
                Stamina.Equals(other.Stamina) && 
                HitPoints.Equals(other.HitPoints) && 
                HitPointsRegen.Equals(other.HitPointsRegen) && 
                Speed.Equals(other.Speed) && 
                Mana.Equals(other.Mana) && 
                CritChance.Equals(other.CritChance) && 
                CritPower.Equals(other.CritPower) && 
                ManaRegen.Equals(other.ManaRegen)
                ;
        }

        public override bool Equals(object obj)
        {
            // A null, or a boxed value of any type other than EffectStockV, is never equal.
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            return obj is EffectStockV && Equals((EffectStockV) obj);
        }

        /// <summary>
        /// Starts from Attack's hash and, for each further stat in a fixed order, multiplies the
        /// running value by 397 and xors in that stat's hash. It covers the same thirteen stats as
        /// Equals, so equal structs give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            // ReSharper disable NonReadonlyMemberInGetHashCode
            return (((((((((((Attack.GetHashCode() * 397 ^ Armor.GetHashCode()) * 397 ^ Stamina.GetHashCode()) * 397 ^ HitPoints.GetHashCode()) * 397 ^ HitPointsRegen.GetHashCode()) * 397 ^ Speed.GetHashCode()) * 397 ^ Mana.GetHashCode()) * 397 ^ ManaRegen.GetHashCode()) * 397 ^ ManaCostReduce.GetHashCode()) * 397 ^ AttackDistance.GetHashCode()) * 397 ^ OutgoingHealingAdd.GetHashCode()) * 397 ^ CritChance.GetHashCode()) * 397 ^ CritPower.GetHashCode();
            // ReSharper restore NonReadonlyMemberInGetHashCode
        }

        /// <summary>
        /// Both operators delegate to Equals(EffectStockV), so they follow the same stat-by-stat
        /// rule.
        /// </summary>
        public static bool operator ==(EffectStockV left, EffectStockV right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(EffectStockV left, EffectStockV right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            // CritChance is multiplied by 100 for the percent display, which means it is held as a
            // fraction. Stamina and OutgoingHealingAdd do not appear in this text.
            return string.Format(
                "A{0}, H{1}, D{2}, V{3}, M{4}, Mr{5} , HPr{6}, MCr{7}, AR{8}, Crit{9} ({10}%)"
                , Attack
                , InitialHitPoints
                , Armor
                , Speed
                , Mana
                , ManaRegen
                , HitPointsRegen
                , ManaCostReduce
                , AttackDistance
                , CritPower
                , CritChance*100f);
        }
    }
}
