/*
 * BotName pairs a bot display name with a country under a numeric Id.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
	using AqlaSerializer;

	[System.Serializable]
	[SerializableType(ModelId = (AModelId)3)]
	public class BotName
	{
		public virtual int Id { get; set; }
		public virtual string Name { get; set; }
		public virtual string Country { get; set; }

		public BotName()
		{
		}

		/// <summary>
		/// The argument order is name, then country; Id stays 0 until it is assigned.
		/// </summary>
		public BotName(string name, string country)
		{
			Country = country;
			Name = name;
		}

		/// <inheritdoc />
		public override string ToString()
		{
			return "BotName " + Id + " " + Name;
		}
	}
}
