/*
 * Ability holds the static data for one ability: its prices per coefficient in coins, gold and
 * potions, its rarity, its class and level requirements, and its per-level active parameters keyed
 * by level in _levelsActiveBacking. LevelsActive and TryGetLevelActive both read that dictionary.
 * When the dictionary has exactly one entry, they treat that entry as applying to every level.
 * GetLevelActiveOrThrow wraps TryGetLevelActive and turns a null result into an ArgumentException.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using AqlaSerializer;
	using Iesi.Collections.Generic;
	using QuaneRel.Common;
	using QuaneRel.Shared;

	[System.Serializable]
	[SerializableType(ModelId = (AModelId)3)]
	public class Ability
	{
		public virtual int Id { get; set; }
		public virtual string Name { get; set; }
		public virtual AbilityRarity Rarity { get; set; }
		/// <summary>
		/// Стоимость в монетах одного коэффициента умения.
		/// </summary>
		public virtual int OnePriceCoins { get; set; }
		/// <summary>
		/// Стоимость в золоте одного коэффициента умения.
		/// </summary>
		public virtual int OnePriceGold { get; set; }
		[XmlSerializedDbMapping]
		public virtual List<AbilityDescriptionValue> Description { get; set; }

		/// <summary>
		/// Стоимость в зельеварнях одного коэффициента умения.
		/// </summary>
		public virtual int OnePricePotions { get; set; }
		
		public virtual int RequiresClassLevel { get; set; }
		public virtual int RequiresPlayerLevel { get; set; }
		public virtual bool IsUniversal { get; set; }
		public virtual CharacterClass Class { get; set; }

		/// <summary>
		/// The null-conditional makes a null dictionary read as false, because a null count
		/// compared with 0 is false. The value is true only when at least one level entry is
		/// stored.
		/// </summary>
		public virtual bool IsActive => _levelsActiveBacking?.Count > 0;

	    public virtual bool NeedLockedTarget { get; set; }

		/// <summary>
		/// Параметры для уровней активного умения.
		/// Если задан только один уровень - значения распространяются на все уровни.
		/// </summary>
		public virtual IEnumerable<AbilityActiveLevel> LevelsActive
		{
			get
			{
				// With a single entry and a known rarity, the entry is cloned once for each level
				// from 0 through Rarity.Levels.Count inclusive. For example, a rarity with 3
				// levels yields 4 clones numbered 0, 1, 2 and 3.
				if(_levelsActiveBacking.Count == 1 && Rarity !=null)
				{
					var source = _levelsActiveBacking.First().Value;
					for(int i = 0; i <= Rarity.Levels.Count; i++)
					{
						// Each clone gets its own CompositeId, so renumbering it leaves the stored
						// source entry's level unchanged.
						var level = source.Clone();
						level.CompositeId.Level = i;
						yield return level;
					}
				}
				else
				{
					// This branch also covers the case of one entry with a null Rarity. Entries
					// come back in the dictionary's enumeration order, with their stored levels.
					foreach(var keyValuePair in _levelsActiveBacking)
					{
						yield return keyValuePair.Value;
					}
				}
			}
		}

		public virtual AbilityActiveLevel TryGetLevelActive(int level)
		{
			// The single stored entry is returned for any requested level, uncloned, so its
			// CompositeId.Level keeps its own value and not the requested one.
			if(_levelsActiveBacking.Count == 1)
				return _levelsActiveBacking.First().Value;
			return _levelsActiveBacking.GetValueOrDefault(level);
		}

		/// <summary>
		/// Параметры для активных уровней
		/// </summary>
		/// <remarks>ANNOTATION: Используй LevelsActive чтобы получить значения для врэинтересующих уровней вместо прямого использования этого словаря.</remarks>
		[Obsolete("Use TryGetLevelActive")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public virtual IDictionary<int, AbilityActiveLevel> _levelsActiveBacking { get; set; } = new Dictionary<int, AbilityActiveLevel>();

		/// <inheritdoc />
	    public override string ToString()
	    {
	        // Rarity and Class are dereferenced here, so both must be set before formatting.
	        // GetLevelActiveOrThrow calls this method when it builds its exception message.
	        return $"id:{Id}, " +
	               $"n:{Name}, " +
	               $"r:{Rarity.Name}({Rarity.Id}), " +
	               $"a:{IsActive}, " +
	               $"c:{OnePriceCoins}, " +
	               $"u:{IsUniversal}, " +
	               $"g:{OnePriceGold}, " +
	               $"rc:{RequiresClassLevel}, " +
	               $"rl:{RequiresPlayerLevel}, " +
	               $"cc:{Class.Name}({Class.Id}), " +
	               $"lt:{NeedLockedTarget}";
	    }
	}

	public static class AbilityExtensions
	{
		/// <summary>
		/// Callers that cannot handle a missing level use this method; it turns the null from
		/// TryGetLevelActive into an exception that names the ability and the requested level.
		/// </summary>
		public static AbilityActiveLevel GetLevelActiveOrThrow(this Ability ability, int level)
		{
			var levelActive = ability.TryGetLevelActive(level);
			if(levelActive == null)
				throw new ArgumentException($"Ability {ability} ActiveLevel {level} doesn't exist");
			return levelActive;
		}
	}
}
