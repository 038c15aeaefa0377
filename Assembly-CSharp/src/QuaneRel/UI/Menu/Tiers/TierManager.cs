using System.Linq;
using System.Text;
using QuaneRel.Db.Model.Entities.Static;
using Ninject;
using UnityClient;

namespace QuaneRel.UI.Menu.Tiers
{
	/// <summary>
	/// The chest tiers: the player's tier by rating, the tier a talent first drops in, what a
	/// chest type holds at a tier, and the tier info popup.
	/// </summary>
	public class TierManager
	{
		private static readonly int[] RomanValues = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
		private static readonly string[] RomanDigits = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

		private readonly INetworkManager _networkManager;
		private readonly IKernel _kernel;

		public TierManager(INetworkManager networkManager, IKernel kernel)
		{
			_networkManager = networkManager;
			_kernel = kernel;
		}

		/// <summary>
		/// 1 gives "I", 4 "IV", 14 "XIV"; 0 or less gives an empty string.
		/// </summary>
		public static string TierToRoman(int tier)
		{
			var roman = new StringBuilder();
			for (int i = 0; i < RomanValues.Length; i++)
			{
				while (tier >= RomanValues[i])
				{
					roman.Append(RomanDigits[i]);
					tier -= RomanValues[i];
				}
			}
			return roman.ToString();
		}

		/// <summary>
		/// The last tier whose rating the player has reached, 0 below the first.
		/// </summary>
		public int GetPlayerCurrentTier()
		{
			var client = _networkManager.Client;
			return client.Balance.Tier.GetTierIdByRating(client.User.DbEntity.Rating);
		}

		/// <summary>
		/// The first tier whose chests can hold the talent, 0 when none can.
		/// </summary>
		public int GetTalentTier(Ability ability)
		{
			var tier = _networkManager.Client.StaticData.ChestTiers.Values.OrderBy(t => t.Id)
				.FirstOrDefault(t => t.TierRarityCardWeights.Any(w => w.AbilityId == ability.Id));
			return tier == null ? 0 : tier.Id;
		}

		/// <summary>
		/// What the chest type holds at the tier, null when it has nothing for it.
		/// </summary>
		public ChestTier GetChestTier(ChestType chestType, int tier)
		{
			return chestType.ChestTierItems.FirstOrDefault(x => x.TierId.GetValueOrDefault(-1) == tier);
		}

		public AbilityRarity GetAbilityRarity(int rarityId)
		{
			return _networkManager.Client.StaticData.AbilityRarities[rarityId];
		}

		public void ShowTierInfoPopup(int tier)
		{
			_kernel.Get<TierInfoPopup>().Show(tier);
		}
	}
}
