/*
 * ClassItemUpgrade holds an economics cost weight for one upgrade stage of an Item, keyed by a
 * composite of item and stage. Like the class upgrade key, its Identifier has Equals and
 * GetHashCode but no == operator, so == compares references.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
	using AqlaSerializer;

	[System.Serializable]
	[SerializableType(ModelId = (AModelId)3)]
	public class ClassItemUpgrade
	{
		[System.Serializable]
		[SerializableType(ModelId = (AModelId)3)]
		public class Identifier : System.IEquatable<Identifier>
		{
			public virtual Item Item { get; set; }

			public virtual int Stage { get; set; }

			#region Equality

			public virtual bool Equals(Identifier other)
			{
				if(ReferenceEquals(other, null))
					return false;
				if(ReferenceEquals(this, other))
					return true;
				// Items are compared with object.Equals, so whatever equality Item defines decides
				// the match; stages are compared by value.
				return Equals(Item, other.Item) && Stage == other.Stage;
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
					// A null item at stage 2 hashes to 2; unchecked lets the item hash times 397
					// wrap on overflow.
					return ((Item != null ? Item.GetHashCode() : 0) * 397) ^ Stage;
				}
			}

			#endregion Equality
		}

		public virtual Identifier CompositeId { get; set; } = new Identifier();

		public virtual float EconomicsCostWeight { get; set; }
	}
}
