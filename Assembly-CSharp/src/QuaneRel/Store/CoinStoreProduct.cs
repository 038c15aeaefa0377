/*
 * Wraps one coin package for display. Amount, Price and Name are filled by the creator, while
 * EnoughGold comes from StoreManager.CheckPrice for the package. The constructor subscribes
 * PriceCheck to the store manager's game currency stream and also runs it once, so the flag is set
 * from the start and refreshed on each emission. Purchase passes the package to StoreManager.Buy.
 */
using EZData;
using QuaneRel.Client.Store;
using QuaneRel.InGame;
using UniRx;

namespace QuaneRel.Store
{
	public class CoinStoreProduct : EZData.Context
	{
		#region Properties

		public Property<int> AmountProperty { get; } = new Property<int>();

		public int Amount
		{
			get { return AmountProperty.GetValue(); }
			set { AmountProperty.SetValue(value); }
		}

		public Property<int> PriceProperty { get; } = new Property<int>();

		public int Price
		{
			get { return PriceProperty.GetValue(); }
			set { PriceProperty.SetValue(value); }
		}

		public Property<string> NameProperty { get; } = new Property<string>();

		public string Name
		{
			get { return NameProperty.GetValue(); }
			set { NameProperty.SetValue(value); }
		}

		public Property<bool> EnoughGoldProperty { get; } = new Property<bool>();

		public bool EnoughGold
		{
			get { return EnoughGoldProperty.GetValue(); }
			set { EnoughGoldProperty.SetValue(value); }
		}

		#endregion

		#region Constructor

		public CoinStoreProduct(StoreManager storeManager, StorePackageCombined pack)
		{
			_storeManager = storeManager;
			Pack = pack;

			_storeManager.GameCurrency.Subscribe(_=> PriceCheck());

			PriceCheck();
		}

		private StorePackageCombined Pack { get; set; }

		#endregion

		#region data

		StoreManager _storeManager;

		#endregion

		#region public methods

		public void PriceCheck()
		{
			EnoughGold = _storeManager.CheckPrice(Pack);
		}

		public void Purchase()
		{
			_storeManager.Buy(Pack);
		}

		#endregion
	}
}
