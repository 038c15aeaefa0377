/*
 * ChestSlot names a chest slot and links it to an AbilityRarity.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
	using AqlaSerializer;

	[System.Serializable]
	[SerializableType(ModelId = (AModelId)3)]
	public class ChestSlot
	{
		public virtual int Id { get; set; }
		public virtual string Name { get; set; }
		public virtual int? RarityId { get; set; }
		public virtual AbilityRarity Rarity { get; set; }

		/// <inheritdoc />
		public override string ToString()
		{
			// This prints the stored RarityId rather than Rarity.Id, and nothing here keeps the
			// two in step.
			return $"id:{Id}, n:{Name}, rarity:{RarityId}";
		}
	}
}
