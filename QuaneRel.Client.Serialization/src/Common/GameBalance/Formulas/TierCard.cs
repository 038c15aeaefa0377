/*
 * Holds one card entry of a tier: an ability, its rarity and a probability weight; the constructor
 * stores the tier id in Id and leaves ProbabilityRightBorder at zero.
 */
namespace QuaneRel.Common.GameBalance.Formulas
{
	public class TierCard
	{
		/// <summary>
		/// Primary Key. Id of new entity.
		/// </summary>
		public int Id { get; set; }

		public int AbilityRarityId { get; set; }

		public int AbilityId { get; set; }

		public float Probability { get; set; }

		public float ProbabilityRightBorder { get; set; }

		public TierCard(int tierId, int abilityRarityId, int abilityId, float probability)
		{
			Id = tierId;
			AbilityRarityId = abilityRarityId;
			AbilityId = abilityId;
			Probability = probability;
		}
	}
}
