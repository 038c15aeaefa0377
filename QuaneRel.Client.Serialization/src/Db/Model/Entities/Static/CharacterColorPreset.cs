/*
 * CharacterColorPreset is a purchasable preset with coin and gold prices, a duration in hours, and
 * bonus coefficients for attack, armor, health, speed, mana and mana regeneration.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
	using AqlaSerializer;

	[System.Serializable]
	[SerializableType(ModelId = (AModelId)3)]
	public class CharacterColorPreset
	{
		public virtual int Id { get; set; }

		public virtual int CoinsPrice { get; set; }

		public virtual int GoldPrice { get; set; }

		public virtual int DurationHours { get; set; }

		public virtual float AttackAddK { get; set; }

		public virtual float ArmorAddK { get; set; }

		public virtual float HealthAddK { get; set; }

		public virtual float SpeedAddK { get; set; }

		public virtual float ManaAddK { get; set; }

		public virtual float ManaRegenAddK { get; set; }

		/// <inheritdoc />
		public override string ToString()
		{
			// Only the Id is printed, so presets differ in their text only by number.
			return "Color Preset " + Id;
		}
	}
}
