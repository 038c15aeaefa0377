/*
 * AbilityRarityLevel holds the player XP reward, card cost and coin cost for one level of a
 * rarity, keyed by a composite identifier of rarity and level. Its nested Identifier compares the
 * rarity by object equality and the level by value, and the == and != operators route through the
 * same logic.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
	using AqlaSerializer;
	using QuaneRel.Shared;

	[System.Serializable]
	[SerializableType(ModelId = (AModelId)3)]
	public class AbilityRarityLevel
	{
		[System.Serializable]
		[SerializableType(ModelId = (AModelId)3)]
		public class Identifier : System.IEquatable<Identifier>
		{
			public virtual AbilityRarity Rarity { get; set; }

			public virtual int Level { get; set; }

			#region Equality

			public virtual bool Equals(Identifier other)
			{
				if(ReferenceEquals(other, null))
					return false;
				if(ReferenceEquals(this, other))
					return true;
				// AbilityRarity does not override Equals, so rarities match only when they are the
				// same instance.
				return Equals(Rarity, other.Rarity) && Level == other.Level;
			}

			/// <inheritdoc />
			public override bool Equals(object obj)
			{
				if(ReferenceEquals(obj, null))
					return false;
				if(ReferenceEquals(this, obj))
					return true;
				if(obj.GetType() != GetType())
					return false;
				return Equals((Identifier)obj);
			}

			/// <inheritdoc />
			public override int GetHashCode()
			{
				unchecked
				{
					// A null rarity with level 5 hashes to 5. Unchecked lets rarity hash times 397
					// wrap on overflow.
					return ((Rarity != null ? Rarity.GetHashCode() : 0) * 397) ^ Level;
				}
			}

			public static bool operator ==(Identifier left, Identifier right)
			{
				// The static object.Equals treats two nulls as equal and one null as unequal;
				// otherwise it calls the override above.
				return Equals(left, right);
			}

			public static bool operator !=(Identifier left, Identifier right)
			{
				return !Equals(left, right);
			}

			#endregion Equality
		}

		public virtual int PlayerXpReward { get; set; }

		public virtual int CardsCost { get; set; }

		public virtual int CoinsCost { get; set; }

		public virtual Identifier CompositeId { get; set; } = new Identifier();

		/// <inheritdoc />
		public override string ToString()
		{
			// CompositeId.Rarity must be set, because its Id is read while formatting.
			return $"AbilityRarityLevel rid:{CompositeId.Rarity.Id}, lvl:{CompositeId.Level}, xpr:{PlayerXpReward}, crc:{CardsCost}, cor:{CoinsCost}";
		}
	}
}
