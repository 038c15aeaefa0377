/*
 * ChestTier binds a ChestType to a Tier, with a coin range and guaranteed slot and card counts.
 * The counts are held both as int-to-int dictionaries and as a list of ChestGuaranteed rows.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
	using System;
	using System.Collections.Generic;
	using AqlaSerializer;

	[System.Serializable]
	[SerializableType(ModelId = (AModelId)3)]
	public class ChestTier
	{
		public virtual int Id { get; set; }
		public virtual ChestType ChestType { get; set; }

		/// <summary>
		/// This id and TierId are read-only and follow the referenced objects, returning null when
		/// the reference is unset.
		/// </summary>
		public virtual int? ChestTypeId
		{
			get
			{
				return ChestType?.Id;
			}
		}

		public virtual Tier Tier { get; set; }

		public virtual int? TierId { get { return Tier?.Id; } }
		/// <summary>
		/// Nothing here checks that CoinsMin is at most CoinsMax.
		/// </summary>
		public virtual int CoinsMax { get; set; }
		public virtual int CoinsMin { get; set; }

		public virtual IDictionary<int, int> ChestGuaranteedSlots { get; set; } = new Dictionary<int, int>();

		public virtual IDictionary<int, int> ChestGuaranteedCards { get; set; } = new Dictionary<int, int>();

		public virtual IList<ChestGuaranteed> ChestGuaranteed { get; set; } = new List<ChestGuaranteed>();

		/// <inheritdoc />
		public override string ToString()
		{
			return $"ChestTier id:{Id}, ct:{ChestTypeId}, t:{TierId}, cmx:{CoinsMax}, cmn:{CoinsMin}";
		}
	}
}
