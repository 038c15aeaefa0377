/*
 * ClassItemCommonUpgrade holds an economics cost distribution coefficient for one upgrade stage of
 * a character class, keyed by a composite of class and stage. Its Identifier defines Equals and
 * GetHashCode but no == operator, so == between identifiers compares references, unlike the
 * identifiers with operators.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
	using AqlaSerializer;

	[System.Serializable]
	[SerializableType(ModelId = (AModelId)3)]
	public class ClassItemCommonUpgrade
	{
		[System.Serializable]
		[SerializableType(ModelId = (AModelId)3)]
		public class Identifier : System.IEquatable<Identifier>
		{
			public virtual CharacterClass Class { get; set; }

			public virtual int Stage { get; set; }

			#region Equality

			public virtual bool Equals(Identifier other)
			{
				if(ReferenceEquals(other, null))
					return false;
				if(ReferenceEquals(this, other))
					return true;
				// CharacterClass does not override Equals, so classes match only when they are the
				// same instance.
				return Equals(Class, other.Class) && Stage == other.Stage;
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
					// A null class at stage 3 hashes to 3. Otherwise the class hash is multiplied
					// by 397 with wrapping and XORed with the stage.
					return ((Class != null ? Class.GetHashCode() : 0) * 397) ^ Stage;
				}
			}

			#endregion Equality
		}

		public virtual Identifier CompositeId { get; set; } = new Identifier();

		/// <summary>
		/// Instances built in code start at 0.1; a loader that assigns the property replaces that
		/// value.
		/// </summary>
		public virtual float EconomicsCostDestributionK { get; set; } = 0.1f;
	}
}
