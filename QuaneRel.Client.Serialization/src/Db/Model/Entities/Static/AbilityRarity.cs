/*
 * AbilityRarity groups the abilities of one rarity and maps level numbers to AbilityRarityLevel
 * rows. Ability.LevelsActive uses the count of Levels to decide how many per-level copies to
 * produce.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
	using System.Collections.Generic;
	using AqlaSerializer;
	using Iesi.Collections.Generic;

	[System.Serializable]
	[SerializableType(ModelId = (AModelId)3)]
	public class AbilityRarity
	{
		public virtual int Id { get; set; }
		public virtual string Name { get; set; }

		public virtual Iesi.Collections.Generic.ISet<Ability> Abilities { get; set; } = new HashedSet<Ability>();

		public virtual IDictionary<int, AbilityRarityLevel> Levels { get; set; } = new Dictionary<int, AbilityRarityLevel>();

		/// <inheritdoc />
		public override string ToString()
		{
			return $"id:{Id}, n:{Name}, a:{Abilities.Count}, l:{Levels.Count}";
		}
	}
}
