/*
 * Amulet is a purchasable bonus with a text, prices in coins and gold, a duration, and
 * coefficients for XP, gold, coins, armor, speed, attack and a reserved slot. CoinsPrice is
 * nullable, so an amulet can have no coin price, while GoldPrice defaults to 0.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
	using AqlaSerializer;

	[System.Serializable]
	[SerializableType(ModelId = (AModelId)3)]
	public class Amulet
	{
		//----------------- static base
		public virtual int Id { get; set; }

		public virtual string Text { get; set; }

		/// <summary>
		/// Id stays 0 and all prices and coefficients keep their defaults until they are assigned.
		/// </summary>
		public Amulet(string text)
		{
			Text = text;
		}

		public Amulet()
		{
		}

		//----------------- static base

		//----------------- base
		public virtual int? CoinsPrice { get; set; }

		public virtual int GoldPrice { get; set; }

		public virtual int Duration { get; set; }

		public virtual float XpK { get; set; }

		public virtual float GoldK { get; set; }

		public virtual float CoinsK { get; set; }

		public virtual float ArmorK { get; set; }

		public virtual float SpeedK { get; set; }

		public virtual float AttackK { get; set; }

		public virtual float ReservedK { get; set; }
	}
}
