/*
 * ChestCardsRarityWeight stores one weight for a pairing of a rarity id and a chest type id;
 * either id may be null.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
	using AqlaSerializer;

	[System.Serializable]
	[SerializableType(ModelId = (AModelId)3)]
	public class ChestCardsRarityWeight
	{
		public virtual int Id { get; set; }
		public virtual int? RarityId { get; set; }
		public virtual int? ChestTypeId { get; set; }
		public virtual float Weight { get; set; }
	}
}
