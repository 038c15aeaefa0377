/*
 * ChestGuaranteed records how many slots and cards a chest tier guarantees for one chest slot.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
	using System;
	using AqlaSerializer;

	[System.Serializable]
	[SerializableType(ModelId = (AModelId)3)]
	public class ChestGuaranteed
	{
		public virtual int Id { get; set; }
		public virtual ChestTier ChestTier { get; set; }

		/// <summary>
		/// This id is derived from the ChestTier reference and is null when no tier is set.
		/// ChestSlotId, by contrast, is stored separately from ChestSlot, so nothing here keeps the
		/// two consistent.
		/// </summary>
		public virtual int? ChestTierId
		{
			get
			{
				return ChestTier?.Id;
			}
		}

		public virtual int? ChestSlotId { get; set; }
		public virtual ChestSlot ChestSlot { get; set; }
		public virtual int SlotsCount { get; set; }
		public virtual int CardsCount { get; set; }

		/// <inheritdoc />
		public override string ToString()
		{
			return $"ChestGuaranteed id:{Id}, ctfk:{ChestTierId}, slot:{ChestSlotId}, slots count:{SlotsCount}, cards count:{CardsCount}";
		}
	}
}
