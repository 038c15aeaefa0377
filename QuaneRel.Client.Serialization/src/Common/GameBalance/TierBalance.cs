using System;
using System.Linq;
using QuaneRel.Common.GameBalance.Shared;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Shared;

namespace QuaneRel.Common.GameBalance
{
	/// <summary>
	/// Determines what tier user should play at according to his stats and global variables from balance sheet.
	/// </summary>
	public class TierBalance
	{
		/// <summary>
		/// Reference
		/// </summary>
		private readonly IBalanceData _bConfig;

		public TierBalance(IBalanceData staticData)
		{
			if (staticData == null)
			{
				throw new ArgumentNullException("staticData");
			}
			_bConfig = staticData;
		}



		/// <summary>
		/// Returns id of the last tier (ordered by id) whose rating is reached
		/// </summary>
		/// <returns></returns>
		public int GetTierIdByRating(int rating)
		{
// ReSharper disable once LoopCanBeConvertedToQuery	// more straightforward
			int tierId = 0;
			// Walks tiers in id order and stops at the first one above the rating, so tier ratings
			// should rise with id. Example: ratings 0, 100, 300 and rating 150 give the second
			// tier. A rating below every tier returns 0.
			foreach (Tier tier in _bConfig.ChestTiers.Values.OrderBy(t => t.Id))
			{
				if (tier.Rating > rating)
				{
					break;
				}
				tierId = tier.Id;
			}
			return tierId;
		}


		public Tier GetTierByRating(int rating)
		{
			Tier[] orderedtiers = _bConfig.ChestTiers.Values.OrderBy(t => t.Id).ToArray();
			// Handled first so the loop below never reads past the last element through i+1.
			if (rating >= orderedtiers.Last().Rating)
			{
				return orderedtiers.Last();
			}
			for (int i = 0; i < orderedtiers.Length; i++)
			{
				if (orderedtiers[i].Rating <= rating && rating < orderedtiers[i+1].Rating)
				{
					return orderedtiers[i];
				}
			}
			// Reached when the rating is below the first tier's rating.
			throw new ArgumentException($"Couldn't find tier for rating {rating}");
		}
		

		/// <summary>
		/// Looks first in tiers up, then down to find needed rarity. Uses random to select card
		/// </summary>
		/// <param name="startTier"></param>
		/// <param name="rarityId"></param>
		/// <returns></returns>
		public int GetRandomAbilityInNearestTier(int startTier, int rarityId)
		{
			int maxTier = _bConfig.ChestTiers.Keys.Max();
			// Tier ids must be contiguous between min and max, otherwise the indexer throws for a
			// gap.
			for (int tierId = startTier; tierId <= maxTier; tierId++)
			{
				var abilities = _bConfig.ChestTiers[tierId].TierRarityCardWeights.Where(t => t.RarityId == rarityId).ToArray();
				if (abilities.Length > 0)
				{
					return abilities.PeekRandom().AbilityId.Value;
				}
			}
			int minTier = _bConfig.ChestTiers.Keys.Min();
			// The upward search already covered the lowest tier, so there is nothing below it to
			// try.
			if (startTier == minTier)
			{
				throw new InvalidOperationException(
					$"1. It seems database has no cards for rarity : {rarityId}, startTier {startTier}.");
			}
			// Searches downward only after every higher tier lacked the rarity, preferring a
			// better tier over a worse one.
			for (int tierId = startTier - 1; tierId >= minTier; tierId--)
			{
				var abilities = _bConfig.ChestTiers[tierId].TierRarityCardWeights.Where(t => t.RarityId == rarityId).ToArray();
				if (abilities.Length > 0)
				{
					return abilities.PeekRandom().AbilityId.Value;
				}
			}
			throw new InvalidOperationException(
				$"2. It seems database has no cards for rarity : {rarityId}, startTier {startTier}.");
		}


		
	}
}
