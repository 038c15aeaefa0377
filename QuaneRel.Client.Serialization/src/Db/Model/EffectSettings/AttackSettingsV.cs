/*
 * Decides whether an attack counts as ranged or melee, either from an explicit override or from a
 * range value that scales with level. The struct has value equality over its two optional
 * settings, and the ShouldSerialize methods let a serializer that honours that convention skip a
 * setting while it is null.
 */
using System;
using AqlaSerializer;

namespace QuaneRel.Db.Model.EffectSettings
{
	[Serializable]
	[SerializableType(ModelId = DbModel.Id)]
	public struct AttackSettingsV
	{
		public AttackRangeType? OverrideAttackRangeType { get; set; }
		public bool ShouldSerializeOverrideAttackRangeType()
		{
			return OverrideAttackRangeType != null;
		}

		public EffectFloat? AttackRangeTypeRange { get; set; }
		public bool ShouldSerializeAttackRangeTypeRange()
		{
			return AttackRangeTypeRange != null;
		}


		public AttackRangeType GetAttackRangeType(float? classInitialAttackDistanceNullable, bool? isRangedNullable, int effectUpgradeLevel)
		{
			// A missing ranged flag counts as ranged, and a missing class distance counts as 0.
			var isRanged = isRangedNullable ?? true;
			var classInitialAttackDistance = classInitialAttackDistanceNullable ?? 0;

			var attackRangeType = OverrideAttackRangeType;
			if (attackRangeType == null)
			{
				var range = AttackRangeTypeRange?.GetValue(effectUpgradeLevel);
				// A null range makes either comparison false, which gives Melee. For a ranged
				// class, range 0.5 gives Range; otherwise, with class distance 3, range 2 gives
				// Melee and range 4 gives Range.
				if (isRanged)
					attackRangeType = (range > float.Epsilon) ? AttackRangeType.Range : AttackRangeType.Melee;
				else
					attackRangeType = (range > classInitialAttackDistance) ? AttackRangeType.Range : AttackRangeType.Melee;
			}
			return attackRangeType.Value;
		}


		public bool Equals(AttackSettingsV other)
		{
			return OverrideAttackRangeType == other.OverrideAttackRangeType && AttackRangeTypeRange.Equals(other.AttackRangeTypeRange);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			return obj is AttackSettingsV && Equals((AttackSettingsV)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				return (OverrideAttackRangeType.GetHashCode() * 397) ^ AttackRangeTypeRange.GetHashCode();
			}
		}

		public static bool operator ==(AttackSettingsV left, AttackSettingsV right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(AttackSettingsV left, AttackSettingsV right)
		{
			return !left.Equals(right);
		}
	}
}
