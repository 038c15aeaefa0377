using System;
using System.Collections.Generic;
using System.Linq;
using QuaneRel.Common.GameBalance.Formulas;
using QuaneRel.Common.GameBalance.Shared;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Shared;
using ExitGames.Logging;

namespace QuaneRel.Common.GameBalance
{
	/// <summary>
	/// Methods for Store according to balance data.
	/// </summary>
	public class StoreBalance
	{
		private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
		private readonly IBalanceData _bConfig;
		private readonly TierBalance _tierBalance;

		/// <summary>
		/// Rebuilt whole by UpdateBasicInfo, so readers see either the old or the new map; until it
		/// has run once, the replacement branch of GenerateCardForPackage has nothing to read.
		/// </summary>
		private Dictionary<int, List<int>> _allCardsInRarities;	//Key - RarityId, Value - list of abilityId. Filled in UpdateBasicInfo

		/// <summary>
		/// They should be completely initialized
		/// </summary>		
		/// <param name="staticDataReadOnce">Object should have all static data loaded into ITEM. This instance won't be changed.</param>
		/// <param name="tierBalance">Block with tier-relative balance stuff</param>
		public StoreBalance(IBalanceData staticDataReadOnce, TierBalance tierBalance)
		{
			if (staticDataReadOnce == null)
			{
				throw new ArgumentNullException("staticDataReadOnce");
			}
			if (tierBalance == null)
			{
				throw new ArgumentNullException("tierBalance");
			}

			_bConfig = staticDataReadOnce;
			_tierBalance = tierBalance;
		}


		/// <summary>
		/// Generates data for price and count using metadata package
		/// </summary>
		/// <param name="package"></param>
		/// <param name="averageTier">Main calculation uses users, who placed on this stand</param>
		/// <returns></returns>
		public StorePackageDynamic GenerateDynamicPackageData(StorePackage package, int averageTier)
		{
			if (package.StoreItemType == StoreItemType.Cards)
			{
				return GenerateCardForPackage(package, averageTier);
			}

			throw new ArgumentException("Do not know how go fill in dynamic data for " + package.StoreItemType + "!", "StoreItemType");
		}

		private StorePackageDynamic GenerateCardForPackage(StorePackage package, int averageTier)
		{
			// A cards package uses SubTypeId as its rarity, so null or zero leaves nothing to pick
			// from.
			if (package.SubTypeId == null)
			{
				throw new ArgumentNullException("SubTypeId", "SubTypeId cannot be null in cards package: " + package + "!");
			}

			if (package.SubTypeId == 0)
			{
				throw new ArgumentException("SubTypeId cannot be zero in cards package: " + package + "!", "SubTypeId");
			}
			
			//SubTypeId is RarityId
			int rarityId;
			int abilityId;
			var replacementProbability = package.ReplacementProbability;
			var rnd = SharedUtilities.Rng.NextDouble();
			_log.Debug($"AverageTier {averageTier}, package {package}, replacementProbability {replacementProbability}, rnd {rnd}");
			// With probability ReplacementProbability the tier is ignored and the card comes from
			// the replacement rarity across all tiers; 0 never replaces and 1 or more always does.
			if (replacementProbability > rnd)
			{
				//Replace, use all cards from database				
				rarityId = _bConfig.RarityForProbabilityReplacementNominator;
				//Select a random card
				abilityId = _allCardsInRarities[rarityId].PeekRandom();
			}
			else
			{
				//Use tiers to generate it
				rarityId = (int) package.SubTypeId;
				abilityId = _tierBalance.GetRandomAbilityInNearestTier(averageTier, rarityId);
			}

			StorePackage newPackage;
			// When the rarity changed, price and count must come from the cards package of the new
			// rarity; First throws if no such package exists.
			if (rarityId == package.SubTypeId)
			{
				newPackage = package;
			}
			else
			{
				//Look in packages for price and count
				newPackage = _bConfig.StorePackages.Values.First(p => p.StoreItemType == StoreItemType.Cards && p.SubTypeId == rarityId);
			}
			// PackageId keeps the id of the requested package even when price and count come from
			// another one.
			var dynamicPackage = new StorePackageDynamic()
			{
				PackageId = package.Id,
				ItemId = abilityId,
				Price = newPackage.Price.Value,
				MaxAmount = newPackage.Count.Value,
				GenerationTime = DateTime.UtcNow
			};
			_log.Debug($"Selected abilityId: {abilityId}, rarityId: {rarityId}, StorePackage: {newPackage}, StorePackageDynamic: {dynamicPackage}");
			return dynamicPackage;
		}

		/// <summary>
		/// Call only in InitFromStart, it's pretty slow operation. Generates new cards dictionary.
		/// </summary>
		/// <param name="tierId"></param>
		public void UpdateBasicInfo(int tierId)
		{
			// Each card is added once per tier and rarity entry, so a card listed in several tiers
			// appears several times and is picked more often.
			var newData = new Dictionary<int, List<int>>();
			
			// The tierId argument does not affect the result; every chest tier is scanned.
			foreach (Tier tier in _bConfig.ChestTiers.Values)
			{
				foreach (var tierRarityCardWeight in tier.TierRarityCardWeights)
				{
					if (newData.ContainsKey((int)tierRarityCardWeight.RarityId))
					{
						newData[(int) tierRarityCardWeight.RarityId].Add((int) tierRarityCardWeight.AbilityId);
					}
					else
					{
						newData.Add((int) tierRarityCardWeight.RarityId, new List<int>() {(int) tierRarityCardWeight.AbilityId});
					}
				}
			}
			_allCardsInRarities = newData;
		}
	}
}
