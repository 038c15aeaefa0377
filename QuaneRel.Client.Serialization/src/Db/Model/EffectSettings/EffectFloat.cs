/*
 * Holds a value that grows linearly with upgrade level, Base plus LevelK per level, with
 * arithmetic, tolerant equality and text output. GetValue evaluates it at a given level and keeps
 * the result from crossing zero when LevelK pulls against Base.
 */
using System;
using System.Globalization;
using AqlaSerializer;

namespace QuaneRel.Db.Model.EffectSettings
{
	[Serializable]
	[SerializableType(
		ModelId = DbModel.Id,
		UseAqlaMembersOnly = true
		)]
	[SerializableType(UseAqlaMembersOnly = true)]
	public struct EffectFloat
	{
		public float Base { get; set; }

		public float LevelK { get; set; }

		/// <summary>
		/// Each component may differ by less than 0.001 and still count as equal.
		/// </summary>
		public bool Equals(EffectFloat other)
		{
			return Math.Abs(Base - other.Base) < 0.001f && Math.Abs(LevelK - other.LevelK) < 0.001f;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			return obj is EffectFloat && Equals((EffectFloat)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				return (Base.GetHashCode() * 397) ^ LevelK.GetHashCode();
			}
		}

		public static bool operator ==(EffectFloat left, EffectFloat right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(EffectFloat left, EffectFloat right)
		{
			return !left.Equals(right);
		}

		public static EffectFloat operator -(EffectFloat left)
		{
			return new EffectFloat(-left.Base, -left.LevelK);
		}

		public static EffectFloat operator *(EffectFloat left, float right)
		{
			return new EffectFloat(left.Base * right, left.LevelK * right);
		}

		public static EffectFloat operator *(float right, EffectFloat left)
		{
			return left * right;
		}

		public static EffectFloat operator /(EffectFloat left, float right)
		{
			return new EffectFloat(left.Base / right, left.LevelK / right);
		}

		public static EffectFloat operator /(float right, EffectFloat left)
		{
			return left * right;
		}

		public EffectFloat Abs()
		{
			return new EffectFloat(Math.Abs(Base), Math.Abs(LevelK));
		}

		public EffectFloat(float @base, float levelK) : this()
		{
			Base = @base;
			LevelK = levelK;
		}

		public EffectFloat(float @base) : this()
		{
			Base = @base;
		}

		/// <summary>
		/// A plain float converts to a value that does not change with level, with LevelK 0.
		/// </summary>
		public static implicit operator EffectFloat(float v)
		{
			return new EffectFloat { Base = v };
		}

		/// <summary>
		/// Example: Base 10 and LevelK -3 at level 4 give -2. Base and LevelK have opposite signs
		/// and the result has flipped sign, so 0.0001 is returned instead, keeping Base's sign.
		/// </summary>
		public float GetValue(int upgradeLevel)
		{
			var val = Base + LevelK * upgradeLevel;
			if (Math.Abs(LevelK) > float.Epsilon && Math.Abs(Base) > 0.0001f && Math.Sign(Base) != Math.Sign(LevelK) && Math.Sign(val) != Math.Sign(Base))
			{
				return 0.0001f * Math.Sign(Base);
			}
			return val;
		}
		public override string ToString()
		{
			// Base 5 with LevelK 2 prints "5+2L"; a negative LevelK brings its own minus, as in
			// "5-1.5L".
			if (Math.Abs(LevelK) >= float.Epsilon)
				return string.Format("{0}{1}{2}L", Base.ToString(CultureInfo.InvariantCulture), LevelK >= 0 ? "+" : "", LevelK.ToString(CultureInfo.InvariantCulture));
			else
				return Base.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The sign is rewritten only when Base and LevelK don't have opposite signs: Base -3,
		/// LevelK 0 and sign 7 give Base 3, LevelK 0, while Base 2, LevelK -1 is returned
		/// unchanged.
		/// </summary>
		public static EffectFloat ForceSignIfConsistent(EffectFloat f, int sign)
		{
			sign = Math.Sign(sign);
			var sB = Math.Sign(f.Base);
			var sK = Math.Sign(f.LevelK);
			if (sB == 0 || sK == 0 || sK == sB)
			{
				var fSign = sign;
				f.Base = Math.Abs(f.Base) * fSign;
				f.LevelK = Math.Abs(f.LevelK) * fSign;
			}
			return f;
		}
	}
}
