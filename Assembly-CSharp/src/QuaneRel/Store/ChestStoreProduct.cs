/*
 * Builds the bindable view of one chest package. The constructor asks the store manager what the
 * package's chest would contain, then fills the tier label, price, guaranteed coin range, card
 * counts by rarity, name and icon from that content. It subscribes to the store manager's game
 * currency stream so EnoughGems is recomputed on each emission, and it also checks once at the
 * end. Purchase passes the package to the store manager.
 */
using EZData;
using QuaneRel.Chests;
using QuaneRel.Client.Chests;
using QuaneRel.Client.Store;
using QuaneRel.Db.Model.Entities;
using QuaneRel.InGame;
using QuaneRel.UI.Menu.Tiers;
using UniRx;

namespace QuaneRel.Store
{
	public class ChestStoreProduct : EZData.Context
	{
		private readonly StoreManager _storeManager;
		private readonly DialogPopup _dialogPopup;

		public ChestStoreProduct(StorePackageCombined pack, StoreManager storeManager, int userTier, ChestManager chestManager, DialogPopup dialogPopup)
		{
			_storeManager = storeManager;
			_dialogPopup = dialogPopup;
			Pack = pack;
			
			// The content is looked up by the package's SubTypeId and may be null, in which case
			// only the tier, price and gem check are set.
			var userChest = _storeManager.CalculateChestContent(pack.SubTypeId);
			// The numeric tier is shown as a roman numeral via TierManager.
			Tier = TierManager.TierToRoman(userTier);
			Price = pack.Price;

			// The coin range is only set when there is a chest with a chest type.
			if (userChest != null && userChest.ChestType != null)
			{
				// Guaranteed is queried with the user's tier, so the coin range depends on that
				// tier.
				MinCurrency = userChest.ChestType.Guaranteed(userTier).CoinsMin;
				MaxCurrency = userChest.ChestType.Guaranteed(userTier).CoinsMax;
			}
			

			if (userChest != null)
			{
				// ChestManager counts the cards for the whole chest and then for each rarity, with
				// the rarity passed as the enum's int value.
				CardsCount = chestManager.CountTotalCards(userChest);

				CommonCount = chestManager.CountRarityCards(userChest, (int) CardRarity.Common);
				RareCount = chestManager.CountRarityCards(userChest, (int) CardRarity.Rare);
				LegendCount = chestManager.CountRarityCards(userChest, (int) CardRarity.Legendary);
				EpicCount = chestManager.CountRarityCards(userChest, (int) CardRarity.Epic);

				// A chest without a type gets a name built from its id and the wooden chest icon.
				// A typed chest uses its type name, and its icon is that name lowercased with a
				// "chest_" prefix, so a type named Gold gives "chest_gold".
				Name = userChest.ChestType == null ? "Chest_#" + userChest.Id : userChest.ChestType.Name;

				ChestIcon = userChest.ChestType == null ? "chest_wooden" : "chest_" + userChest.ChestType.Name.ToLower();
			}

			// Each GameCurrency emission reruns PriceCheck, and the direct call below sets
			// EnoughGems before the first emission arrives.
			_storeManager.GameCurrency.Subscribe(_=> PriceCheck());

			PriceCheck();
		}

		public StorePackageCombined Pack { get; private set; }

		public UserChest UserChest{ get; private set; }

		public void PriceCheck()
		{
			EnoughGems = _storeManager.CheckPrice(Pack);
		}

		public void Purchase()
		{
			_storeManager.Buy(Pack);
		}

		#region Properties

		public Property<string> NameProperty { get; } = new Property<string>();

		public string Name
		{
			get { return NameProperty.GetValue(); }
			set { NameProperty.SetValue(value); }
		}

		public Property<string> TierProperty { get; } = new Property<string>();

		public string Tier
		{
			get { return TierProperty.GetValue(); }
			set { TierProperty.SetValue(value); }
		}
		public Property<int> PriceProperty { get; } = new Property<int>();

		public int Price
		{
			get { return PriceProperty.GetValue(); }
			set { PriceProperty.SetValue(value); }
		}

		public Property<bool> EnoughGemsProperty { get; } = new Property<bool>();

		public bool EnoughGems
		{
			get { return EnoughGemsProperty.GetValue(); }
			set { EnoughGemsProperty.SetValue(value); }
		}

		/// <summary>
		/// The count and coin range properties start at -100 and keep that value when no chest
		/// content was found.
		/// </summary>
		public Property<int> CardsCountProperty { get; } = new Property<int>(-100);

		public int CardsCount
		{
			get { return CardsCountProperty.GetValue(); }
			set { CardsCountProperty.SetValue(value); }
		}

		public Property<int> CommonCountProperty { get; } = new Property<int>(-100);

		public int CommonCount 
		{
			get { return CommonCountProperty.GetValue(); }
			set { CommonCountProperty.SetValue(value); }
		}

		public Property<int> RareCountProperty { get; } = new Property<int>(-100);

		public int RareCount 
		{
			get { return RareCountProperty.GetValue(); }
			set { RareCountProperty.SetValue(value); }
		}

		public Property<int> EpicCountProperty { get; } = new Property<int>(-100);

		public int EpicCount 
		{
			get { return EpicCountProperty.GetValue(); }
			set { EpicCountProperty.SetValue(value); }
		}

		public Property<int> LegendCountProperty { get; } = new Property<int>(-100);

		public int LegendCount 
		{
			get { return LegendCountProperty.GetValue(); }
			set { LegendCountProperty.SetValue(value); }
		}

		public Property<int> MinCurrencyProperty { get; } = new Property<int>(-100);

		public int MinCurrency 
		{
			get { return MinCurrencyProperty.GetValue(); }
			set { MinCurrencyProperty.SetValue(value); }
		}

		public Property<int> MaxCurrencyProperty { get; } = new Property<int>(-100);

		public int MaxCurrency 
		{
			get { return MaxCurrencyProperty.GetValue(); }
			set { MaxCurrencyProperty.SetValue(value); }
		}

		/// <summary>
		/// name of chest texture file
		/// </summary>
		public Property<string> ChestIconProperty { get; } = new Property<string>();

		public string ChestIcon
		{
			get { return ChestIconProperty.GetValue(); }
			set { ChestIconProperty.SetValue(value); }
		}
		#endregion
	}
}
