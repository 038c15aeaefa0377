/*
 * ChestSlotRarityUpdateCoeff stores a decimal coefficient for converting from one rarity id to
 * another; ToString leaves the coefficient out.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
	using AqlaSerializer;

	[System.Serializable]
	[SerializableType(ModelId = (AModelId)3)]
	public class ChestSlotRarityUpdateCoeff
	{
		public virtual int Id { get; set; }

		public virtual int InitialRarityId { get; set; }

		public virtual int ConvertedRarityId { get; set; }

		public virtual decimal Coefficient { get; set; }

		/// <inheritdoc />
		public override string ToString()
		{
			return $"id:{Id}, initial rarity:{InitialRarityId}, converted rarity:{ConvertedRarityId}";
		}
	}
}
