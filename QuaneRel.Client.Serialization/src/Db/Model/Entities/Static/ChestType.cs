namespace QuaneRel.Db.Model.Entities.Static
{
	using System;
	using System.Collections.Generic;
	using AqlaSerializer;
	using Iesi.Collections.Generic;

	/// <summary>
	/// Chest kind with open time, open price and drop weights. The flags mark daily, victory and
	/// auto-open chests.
	/// </summary>
	[System.Serializable]
	[SerializableType(ModelId = (AModelId)3)]
	public class ChestType
	{
		public virtual int Id { get; set; }
		public virtual string Name { get; set; }

		/// <summary>
		/// Является ли сундук ежедневным вознаграждением
		/// </summary>
		public virtual bool IsDaily { get; set; }

		/// <summary>
		/// Выдается ли за успешное прохождение сражений
		/// </summary>
		public virtual bool IsVictorious { get; set; }

		/// <summary>
		/// Время открытия в часах
		/// </summary>
		public virtual int TimeToOpenH { get; set; }

		/// <summary>
		/// Стоимость открытия сундука
		/// </summary>
		public virtual int GoldToOpen { get; set; }

		/// <summary>
		/// Автоматически открыт, становясь доступным в хранилище
		/// </summary>
		public virtual bool IsAutoOpened { get; set; }

		/// <summary>
		/// Keyed by int, holding card rarity weights for this chest type.
		/// </summary>
		public virtual IDictionary<int, float> ChestCardsRarityWeights { get; set; } = new Dictionary<int, float>();

		public virtual IDictionary<int, ChestProgressCoefficient> ChestProgressCoefficients { get; set; } = new Dictionary<int, ChestProgressCoefficient>();

		public virtual Iesi.Collections.Generic.ISet<ChestTier> ChestTierItems { get; set; } = new HashedSet<ChestTier>();

		/// <inheritdoc />
		public override string ToString()
		{
			return $"ChestType {Name}({Id}), d:{IsDaily}, v:{IsVictorious}, a:{IsAutoOpened}";
		}
	}
}
