/*
 * AbilityActiveLevel holds the mana cost and cooldown for one level of an active ability,
 * identified by a composite key made of the ability and the level. Identifier compares the ability
 * by object equality and the level by value, and hashes both, so it can act as a dictionary or set
 * key. Clone copies the fields shallowly but gives the copy a fresh Identifier, which
 * Ability.LevelsActive relies on when it renumbers copies.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
	using System;
	using AqlaSerializer;

	[System.Serializable]
	[SerializableType(ModelId = (AModelId)3)]
	public class AbilityActiveLevel : ICloneable
	{
		[Serializable]
		[SerializableType(ModelId = (AModelId)3)]
		public class Identifier : IEquatable<Identifier>
		{
			public Identifier(Ability ability, int level)
			{
				Ability = ability;
				Level = level;
			}

			public Identifier()
			{
			}

			public virtual Ability Ability { get; set; }

			public virtual int Level { get; set; }

			#region Equality

			public virtual bool Equals(Identifier other)
			{
				if (ReferenceEquals(other, null))
					return false;
				if (ReferenceEquals(this, other))
					return true;
				// Ability does not override Equals, so two identifiers match only when they hold
				// the same Ability instance and the same level.
				return Equals(Ability, other.Ability) && Level == other.Level;
			}

			/// <inheritdoc />
			public override bool Equals(object obj)
			{
				if (ReferenceEquals(obj, null))
					return false;
				if (ReferenceEquals(this, obj))
					return true;
				// The exact type check stops an instance of a derived type from equalling a base
				// Identifier.
				if (obj.GetType() != GetType())
					return false;
				return Equals((Identifier)obj);
			}

			/// <inheritdoc />
			public override int GetHashCode()
			{
				unchecked
				{
					// For an ability hash h and level 2, the result is (h*397)^2. A null ability
					// gives just the level. Unchecked lets the multiply wrap instead of throwing.
					return ((Ability != null ? Ability.GetHashCode() : 0) * 397) ^ Level;
				}
			}

			public static bool operator ==(Identifier left, Identifier right)
			{
				return Equals(left, right);
			}

			public static bool operator !=(Identifier left, Identifier right)
			{
				return !Equals(left, right);
			}

			#endregion Equality
		}

		public virtual int ManaCost { get; set; }

		public virtual int Cooldown { get; set; }

		public virtual Identifier CompositeId { get; set; } = new Identifier();

		/// <inheritdoc />
		object ICloneable.Clone()
		{
			return Clone();
		}

		public virtual AbilityActiveLevel Clone()
		{
			// MemberwiseClone shares the original CompositeId reference, so it is replaced here.
			// Without that, changing the clone's Level would also change the original's.
			var clone = (AbilityActiveLevel)MemberwiseClone();
			clone.CompositeId = new Identifier(CompositeId.Ability, CompositeId.Level);
			return clone;
		}
	}
}
