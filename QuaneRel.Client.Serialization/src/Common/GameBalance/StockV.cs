/*
 * A value type holds thirteen float stats and one flag. It supports element-wise arithmetic
 * against another instance or a scalar, an explicit clamp step, equality within a tolerance,
 * hashing and a short text form. Every operator builds and returns a new instance and leaves its
 * operands unchanged. None of them clamp, so callers run EnsureApplicable after the arithmetic
 * when results must stay in range. The serializer attributes tie the struct to one model id and
 * exclude the alias property from that model.
 */
using System;
using AqlaSerializer;
using ExitGames.Client.Photon;

namespace QuaneRel.Common.GameBalance {
	[Serializable, SerializableType(ModelId = AModelId.StockVBalance)]
	public struct StockV {
		/// <summary>
		/// Alias with no storage of its own: reads and writes go straight to HitPoints. It is
		/// excluded from the serialized model, so the value is stored once, under HitPoints.
		/// </summary>
		[NonSerializableMember(ModelId = AModelId.StockVBalance), Obsolete("Use HitPoints")]
		public float InitialHitPoints
		{
			get { return HitPoints; }
			set { HitPoints = value; }
		}

		public float ManaCostReduce { get; set; }
		public float OutgoingHealingAdd { get; set; }
		public float AttackDistance { get; set; }
		public float Attack { get; set; }
		public float Armor { get; set; }
		public float Stamina { get; set; }
		public float HitPoints { get; set; }
		public float HitPointsRegen { get; set; }
		public float Speed { get; set; }
		public float CritChance { get; set; }
		public float CritPower { get; set; }
		public float Mana { get; set; }
		public float ManaRegen { get; set; }
		public bool AbilityInvulnerable { get; set; }

		/// <summary>
		/// Clamps eleven stats in place: negatives become 0 and CritChance is capped at 1.
		/// ManaCostReduce, OutgoingHealingAdd and the flag are left as they are, so those two can
		/// stay negative. For example, Armor 3 minus Armor 5 gives -2, which this sets to 0. A NaN
		/// fails both comparisons and is kept.
		/// </summary>
		public void EnsureApplicable() {
			if (HitPointsRegen < 0) HitPointsRegen = 0;
			if (Armor < 0) Armor = 0;
			if (Attack < 0) Attack = 0;
			if (Speed < 0) Speed = 0;
			if (Stamina < 0) Stamina = 0;
			if (HitPoints < 0) HitPoints = 0;
			if (Mana < 0) Mana = 0;
			if (ManaRegen < 0) ManaRegen = 0;
			if (AttackDistance < 0) AttackDistance = 0;
			// CritChance is a fraction from 0 to 1, so 1.3 becomes 1. ToString shows it times 100.
			if (CritChance < 0) CritChance = 0; else if (CritChance > 1) CritChance = 1;
			if (CritPower < 0) CritPower = 0;
		}

		/// <summary>
		/// Floats add field by field. The flag is ANDed, so the sum is invulnerable only when both
		/// operands are.
		/// </summary>
		public static StockV operator +(StockV a, StockV b) {
			return new StockV {
				ManaCostReduce = a.ManaCostReduce + b.ManaCostReduce,
				AttackDistance = a.AttackDistance + b.AttackDistance,
				OutgoingHealingAdd = a.OutgoingHealingAdd + b.OutgoingHealingAdd,
				Attack = a.Attack + b.Attack,
				HitPoints = a.HitPoints + b.HitPoints,
				Armor = a.Armor + b.Armor,
				Stamina = a.Stamina + b.Stamina,
				Mana = a.Mana + b.Mana,
				ManaRegen = a.ManaRegen + b.ManaRegen,
				HitPointsRegen = a.HitPointsRegen + b.HitPointsRegen,
				Speed = a.Speed + b.Speed,
				CritChance = a.CritChance + b.CritChance,
				CritPower = a.CritPower + b.CritPower,
				AbilityInvulnerable = a.AbilityInvulnerable && b.AbilityInvulnerable
			};
		}

		/// <summary>
		/// Subtraction also ANDs the flag rather than clearing it. A true flag survives only if
		/// both sides have it.
		/// </summary>
		public static StockV operator -(StockV a, StockV b) {
			return new StockV {
				ManaCostReduce = a.ManaCostReduce - b.ManaCostReduce,
				AttackDistance = a.AttackDistance - b.AttackDistance,
				OutgoingHealingAdd = a.OutgoingHealingAdd - b.OutgoingHealingAdd,
				Attack = a.Attack - b.Attack,
				HitPoints = a.HitPoints - b.HitPoints,
				Armor = a.Armor - b.Armor,
				Stamina = a.Stamina - b.Stamina,
				Mana = a.Mana - b.Mana,
				ManaRegen = a.ManaRegen - b.ManaRegen,
				HitPointsRegen = a.HitPointsRegen - b.HitPointsRegen,
				Speed = a.Speed - b.Speed,
				CritChance = a.CritChance - b.CritChance,
				CritPower = a.CritPower - b.CritPower,
				AbilityInvulnerable = a.AbilityInvulnerable && b.AbilityInvulnerable
			};
		}

		/// <summary>
		/// Adds the scalar to every float, CritChance included. With b = 1, a CritChance of 0.2
		/// becomes 1.2 until EnsureApplicable caps it. The flag is copied from a.
		/// </summary>
		public static StockV operator +(StockV a, float b) {
			return new StockV {
				ManaCostReduce = a.ManaCostReduce + b,
				AttackDistance = a.AttackDistance + b,
				OutgoingHealingAdd = a.OutgoingHealingAdd + b,
				Attack = a.Attack + b,
				HitPoints = a.HitPoints + b,
				Armor = a.Armor + b,
				Stamina = a.Stamina + b,
				Mana = a.Mana + b,
				ManaRegen = a.ManaRegen + b,
				HitPointsRegen = a.HitPointsRegen + b,
				Speed = a.Speed + b,
				CritChance = a.CritChance + b,
				CritPower = a.CritPower + b,
				AbilityInvulnerable = a.AbilityInvulnerable
			};
		}

		public static StockV operator -(StockV a, float b) {
			return new StockV {
				ManaCostReduce = a.ManaCostReduce - b,
				AttackDistance = a.AttackDistance - b,
				OutgoingHealingAdd = a.OutgoingHealingAdd - b,
				Attack = a.Attack - b,
				HitPoints = a.HitPoints - b,
				Armor = a.Armor - b,
				Stamina = a.Stamina - b,
				Mana = a.Mana - b,
				ManaRegen = a.ManaRegen - b,
				HitPointsRegen = a.HitPointsRegen - b,
				Speed = a.Speed - b,
				CritChance = a.CritChance - b,
				CritPower = a.CritPower - b,
				AbilityInvulnerable = a.AbilityInvulnerable
			};
		}

		public static StockV operator +(float b, StockV a) { return a + b; }
		/// <summary>
		/// Built as negation plus the scalar. With b = 10 and Attack 3, the result is -3 + 10 = 7
		/// for that field, and the flag is taken from a.
		/// </summary>
		public static StockV operator -(float b, StockV a) { return a * -1 + b; }

		/// <summary>
		/// Multiplies field by field, for example Attack 10 times 1.5 gives 15. Unlike + and -, the
		/// flag is ORed here, so either operand being invulnerable is enough.
		/// </summary>
		public static StockV operator *(StockV a, StockV b) {
			return new StockV {
				ManaCostReduce = a.ManaCostReduce * b.ManaCostReduce,
				AttackDistance = a.AttackDistance * b.AttackDistance,
				OutgoingHealingAdd = a.OutgoingHealingAdd * b.OutgoingHealingAdd,
				Attack = a.Attack * b.Attack,
				HitPoints = a.HitPoints * b.HitPoints,
				Armor = a.Armor * b.Armor,
				Stamina = a.Stamina * b.Stamina,
				Mana = a.Mana * b.Mana,
				ManaRegen = a.ManaRegen * b.ManaRegen,
				Speed = a.Speed * b.Speed,
				CritChance = a.CritChance * b.CritChance,
				CritPower = a.CritPower * b.CritPower,
				HitPointsRegen = a.HitPointsRegen * b.HitPointsRegen,
				AbilityInvulnerable = a.AbilityInvulnerable || b.AbilityInvulnerable
			};
		}

		/// <summary>
		/// Scales every float by the scalar and keeps a's flag. A factor of 0 zeroes all stats but
		/// not the flag.
		/// </summary>
		public static StockV operator *(StockV a, float b) {
			return new StockV {
				ManaCostReduce = a.ManaCostReduce * b,
				AttackDistance = a.AttackDistance * b,
				OutgoingHealingAdd = a.OutgoingHealingAdd * b,
				Attack = a.Attack * b,
				HitPoints = a.HitPoints * b,
				Armor = a.Armor * b,
				Stamina = a.Stamina * b,
				Mana = a.Mana * b,
				ManaRegen = a.ManaRegen * b,
				Speed = a.Speed * b,
				CritChance = a.CritChance * b,
				CritPower = a.CritPower * b,
				HitPointsRegen = a.HitPointsRegen * b,
				AbilityInvulnerable = a.AbilityInvulnerable
			};
		}

		public static StockV operator *(float b, StockV a) { return a * b; }

		/// <summary>
		/// Divides field by field under float rules. A zero field in b yields infinity, or NaN for
		/// 0/0, rather than an exception. The flag is ANDed.
		/// </summary>
		public static StockV operator /(StockV a, StockV b) {
			return new StockV {
				ManaCostReduce = a.ManaCostReduce / b.ManaCostReduce,
				AttackDistance = a.AttackDistance / b.AttackDistance,
				OutgoingHealingAdd = a.OutgoingHealingAdd / b.OutgoingHealingAdd,
				Attack = a.Attack / b.Attack,
				HitPoints = a.HitPoints / b.HitPoints,
				Armor = a.Armor / b.Armor,
				Stamina = a.Stamina / b.Stamina,
				Mana = a.Mana / b.Mana,
				ManaRegen = a.ManaRegen / b.ManaRegen,
				Speed = a.Speed / b.Speed,
				CritChance = a.CritChance / b.CritChance,
				CritPower = a.CritPower / b.CritPower,
				HitPointsRegen = a.HitPointsRegen / b.HitPointsRegen,
				AbilityInvulnerable = a.AbilityInvulnerable && b.AbilityInvulnerable
			};
		}

		/// <summary>
		/// Dividing by 0 gives infinities, or NaN where a field is also 0. Later comparisons and
		/// EnsureApplicable do not repair NaN.
		/// </summary>
		public static StockV operator /(StockV a, float b) {
			return new StockV {
				ManaCostReduce = a.ManaCostReduce / b,
				AttackDistance = a.AttackDistance / b,
				OutgoingHealingAdd = a.OutgoingHealingAdd / b,
				Attack = a.Attack / b,
				HitPoints = a.HitPoints / b,
				Armor = a.Armor / b,
				Stamina = a.Stamina / b,
				Mana = a.Mana / b,
				ManaRegen = a.ManaRegen / b,
				Speed = a.Speed / b,
				CritChance = a.CritChance / b,
				CritPower = a.CritPower / b,
				HitPointsRegen = a.HitPointsRegen / b,
				AbilityInvulnerable = a.AbilityInvulnerable
			};
		}

		/// <summary>
		/// Divides the scalar by each field, for example 1 / Speed 4 = 0.25. Any zero field yields
		/// infinity. The flag comes from a.
		/// </summary>
		public static StockV operator /(float b, StockV a) {
			return new StockV {
				ManaCostReduce = b / a.ManaCostReduce,
				AttackDistance = b / a.AttackDistance,
				OutgoingHealingAdd = b / a.OutgoingHealingAdd,
				Attack = b / a.Attack,
				HitPoints = b / a.HitPoints,
				Armor = b / a.Armor,
				Stamina = b / a.Stamina,
				Mana = b / a.Mana,
				ManaRegen = b / a.ManaRegen,
				Speed = b / a.Speed,
				CritChance = b / a.CritChance,
				CritPower = b / a.CritPower,
				HitPointsRegen = b / a.HitPointsRegen,
				AbilityInvulnerable = a.AbilityInvulnerable
			};
		}

		/// <summary>
		/// Each float must differ by less than 0.005, and the flag must match exactly. The
		/// tolerance is not transitive: 0 equals 0.004 and 0.004 equals 0.008, but 0 does not equal
		/// 0.008. A NaN in any field makes the value unequal even to itself.
		/// </summary>
		public static bool operator ==(StockV a, StockV b) {
			return Math.Abs(a.Armor - b.Armor) < 0.005f &&
				Math.Abs(a.ManaCostReduce - b.ManaCostReduce) < 0.005f &&
				Math.Abs(a.AttackDistance - b.AttackDistance) < 0.005f &&
				Math.Abs(a.OutgoingHealingAdd - b.OutgoingHealingAdd) < 0.005f &&
				Math.Abs(a.Attack - b.Attack) < 0.005f &&
				Math.Abs(a.HitPoints - b.HitPoints) < 0.005f &&
				Math.Abs(a.Stamina - b.Stamina) < 0.005f &&
				Math.Abs(a.Mana - b.Mana) < 0.005f &&
				Math.Abs(a.ManaRegen - b.ManaRegen) < 0.005f &&
				Math.Abs(a.Speed - b.Speed) < 0.005f &&
				Math.Abs(a.CritChance - b.CritChance) < 0.005f &&
				Math.Abs(a.CritPower - b.CritPower) < 0.005f &&
				Math.Abs(a.HitPointsRegen - b.HitPointsRegen) < 0.005f &&
				a.AbilityInvulnerable == b.AbilityInvulnerable;
		}

		public static bool operator !=(StockV a, StockV b) { return !(a == b); }

		/// <summary>
		/// Routes through ==, so the same 0.005 tolerance applies. Objects of any other type give
		/// false.
		/// </summary>
		public override bool Equals(object obj) { return (obj is StockV) && ((StockV)obj) == this; }
		/// <summary>
		/// Boxes the argument and defers to the object overload.
		/// </summary>
		public bool Equals(StockV other) { return Equals((object)other); }

		/// <summary>
		/// Folds each of the fourteen members in by multiplying by 397 and XORing with its hash.
		/// Order matters, and unchecked lets the product wrap on overflow instead of throwing.
		/// </summary>
		public override int GetHashCode() {
			unchecked {
				var hashCode = Attack.GetHashCode();
				hashCode = (hashCode * 397) ^ Armor.GetHashCode();
				hashCode = (hashCode * 397) ^ Stamina.GetHashCode();
				hashCode = (hashCode * 397) ^ HitPoints.GetHashCode();
				hashCode = (hashCode * 397) ^ HitPointsRegen.GetHashCode();
				hashCode = (hashCode * 397) ^ Speed.GetHashCode();
				hashCode = (hashCode * 397) ^ AbilityInvulnerable.GetHashCode();
				hashCode = (hashCode * 397) ^ Mana.GetHashCode();
				hashCode = (hashCode * 397) ^ ManaRegen.GetHashCode();
				hashCode = (hashCode * 397) ^ ManaCostReduce.GetHashCode();
				hashCode = (hashCode * 397) ^ AttackDistance.GetHashCode();
				hashCode = (hashCode * 397) ^ CritChance.GetHashCode();
				hashCode = (hashCode * 397) ^ CritPower.GetHashCode();
				hashCode = (hashCode * 397) ^ OutgoingHealingAdd.GetHashCode();
				return hashCode;
			}
		}

		/// <summary>
		/// Shows eleven floats under short tags. CritChance is printed as a percentage, so 0.25
		/// appears as 25. Stamina and the flag are left out.
		/// </summary>
		public override string ToString() {
			return string.Format("A{0}, H{1}, D{2}, V{3}, M{4}, Mr{5} , HPr{6}, MCr{7}, AR{8}, Ho{9}, Crit{10} ({11}%)",
				Attack, HitPoints, Armor, Speed, Mana, ManaRegen, HitPointsRegen, ManaCostReduce, AttackDistance, OutgoingHealingAdd, CritPower, CritChance * 100);
		}

	}
}
