/*
 * ChestProgressCoefficient holds a weight and a talent weight for a pair of a chest type id and a
 * tier id, both of which are nullable.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
	using AqlaSerializer;

	[System.Serializable]
	[SerializableType(ModelId = (AModelId)3)]
	public class ChestProgressCoefficient
	{
		public virtual int Id { get; set; }
		public virtual int? ChestTypeId { get; set; }
		public virtual int? TierId { get; set; }
		public virtual float Weight { get; set; }
		public virtual float TalentWeight { get; set; }
	}
}
