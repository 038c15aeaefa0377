namespace QuaneRel.Db.Model.Entities.Static
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using AqlaSerializer;
	using Iesi.Collections.Generic;
	using static QuaneRel.Common.GameBalance.Formulas.Calculator;
	using QuaneRel.Db.Model.BuffSettings;

	/// <summary>
	/// Static balance entry for one character class, also exposed through ICharacterClassSettings.
	/// </summary>
	[Serializable]
	[SerializableType(ModelId = (AModelId)3)]
	public class CharacterClass : ICharacterClassSettings
	{
		public CharacterClass()
		{
		}

		public virtual int Id { get; set; }

		public virtual string Name { get; set; }

		/// <summary>
		/// Класс является может быть рукопашным.
		/// </summary>
		public virtual bool Melee { get; set; }

		/// <summary>
		/// Роль класса.
		/// </summary>
		public virtual ClassRole Role { get; set; }

		/// <summary>
		/// Стоимость класса в монетах.
		/// </summary>
		public virtual int CoinsPrice { get; set; }

		/// <summary>
		/// Стоимость класса в золоте.
		/// </summary>
		public virtual int GoldPrice { get; set; }

		/// <summary>
		/// Возможно выбрать класс при создании представления в игре.
		/// </summary>
		public virtual bool Playable { get; set; }

		/// <summary>
		/// При выборе класса есть ограничение на его разблокировку  уровнем представления.
		/// </summary>
		public virtual int ReqLevel { get; set; }

		/// <summary>
		/// Скорость передвижения представления класса характерная для самого класса.
		/// </summary>
		public virtual int BaseSpeed { get; set; }

		/// <summary>
		/// Скорость движения стрелы при атаке.
		/// </summary>
		public virtual float RangeProjectileSpeed { get; set; }

		public virtual TournamentGobletType RequiresGoblet { get; set; }

		/// <summary>
		/// Nullable, so a class can require a goblet without naming a class for it.
		/// </summary>
		public virtual int? RequiresGobletClassId { get; set; }

		/// <summary>
		/// Максимальное время которое должна длиться подготовка к атаке
		/// </summary>
		public virtual int AttackPreparationMaxTime { get; set; }

		/// <summary>
		/// Базовое значение урона представления класса
		/// </summary>
		public virtual int BaseAttack { get; set; }

		/// <summary>
		/// Базовое значение защиты представления класса
		/// </summary>
		public virtual int BaseDefence { get; set; }

		/// <summary>
		/// Базовый уровень жизни представления класса
		/// </summary>
		public virtual int BaseHitPoints { get; set; }

		/// <summary>
		/// Базовый уровень маны представления класса
		/// </summary>
		public virtual int BaseMana { get; set; }

		/// <summary>
		/// Базовое значение вочстановления маны у представления класса
		/// </summary>
		public virtual int BaseManaRegen { get; set; }

		public virtual float EconomicsUpgradeWeight { get; set; }

		/// <summary>
		/// Hidden from the editor; kept beside AttackDistance as a separate stored value.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public virtual float AttackDistanceNetwork { get; set; }

		/// <summary>
		/// Дальность атаки класса
		/// </summary>
		public virtual float AttackDistance { get; set; }

		/// <summary>
		/// Hidden from the editor like AttackDistanceNetwork, stored apart from AttackConeAngle.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public virtual float AttackConeAngleNetwork { get; set; }

		/// <summary>
		/// Сектор осуществления дистанционной атаки класса
		/// </summary>
		public virtual float AttackConeAngle { get; set; }

		public virtual float BotRotationSpeed { get; set; }

		public virtual ClassTierInfo ClassTierInfo { get; set; }

		/// <summary>
		/// Это класс, для которого можно использовать бесплатную разблокировку по facebook.
		/// </summary>
		public virtual bool CanUseFreeUnlockByFacebook { get; set; }

		/// <summary>
		/// Initialised so slot lookups work before any requirements are assigned.
		/// </summary>
		private Iesi.Collections.Generic.ISet<SlotUnlockRequirements> _slotsRequirements = new HashedSet<SlotUnlockRequirements>();

		public virtual Iesi.Collections.Generic.ISet<SlotUnlockRequirements> SlotsRequirements
		{
			get { return _slotsRequirements; }
			set { _slotsRequirements = value; }
		}

		/// <summary>
		/// Returns the first requirement for the slot, or null when none matches; every entry needs
		/// a non-null SlotPrice.
		/// </summary>
		public virtual SlotUnlockRequirements TryGetSlotRequirements(int slotNumber)
		{
			return _slotsRequirements.FirstOrDefault(x => x.SlotPrice.Slot == slotNumber);
		}

		public virtual IDictionary<int, ClassLevel> Levels { get; set; } = new Dictionary<int, ClassLevel>();

		public virtual IDictionary<ItemType, Item> Items { get; set; } = new Dictionary<ItemType, Item>();

		public virtual IDictionary<int, ClassItemCommonUpgrade> CommonUpgrades { get; set; } = new Dictionary<int, ClassItemCommonUpgrade>();

		public virtual IDictionary<int, ClassNewTier> Tiers { get; set; } = new Dictionary<int, ClassNewTier>();

		/// <summary>
		/// Starts as an empty array rather than null so callers can iterate at once.
		/// </summary>
		public virtual BasicBuffSettings[] Buffs { get; set; } = new BasicBuffSettings[0];

		/// <inheritdoc />
		public override string ToString()
		{
			return "Class " + Id + ": " + Name;
		}
	}
}
