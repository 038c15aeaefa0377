/*
 * Holds the coin tab's product list. Configure rebuilds Coins from the given packages, copying
 * each package's amount, price and display name into a new CoinStoreProduct, and then subscribes
 * to StoreManager.CoinPurchased. StoreManager must be injected before Configure is called. After a
 * coin purchase every product re-checks its price, and Dispose releases the subscriptions gathered
 * in _disposables.
 */
using UniRx;
using EZData;
using QuaneRel.Client.Store;
using System;
using System.Collections.Generic;
using Ninject;

namespace QuaneRel.Store
{
	public class CoinTabContext : EZData.Context , IDisposable
	{
		private readonly CompositeDisposable _disposables = new CompositeDisposable();

		#region Public Methods

		public CoinTabContext()
		{

		}

		[Inject]
		public StoreManager StoreManager { get; set; }

		public void Configure(IEnumerable<StorePackageCombined> packages)
		{
			Coins.Clear();

			foreach (var pack in packages)
			{
				Coins.Add(new CoinStoreProduct(StoreManager, pack)
				{
					Amount = pack.AmountOfItemsInPack, 
					Price = pack.Price,
					Name = pack.NameDisplayed
				});
			}

			Subscribe();
		}

		private void Subscribe()
		{
			StoreManager.CoinPurchased
				.Subscribe(CoinPurchased)
				.AddTo(_disposables);
		}

		private void CoinPurchased(int packId)
		{
			// The purchased pack id is not used; every product in the list re-checks its price,
			// whichever pack was bought.
			for (var i = 0; i < Coins.Count; i++)
			{
				Coins.GetItem(i).PriceCheck();
			}
		}

        public void Dispose()
		{
			// CompositeDisposable.Clear disposes the collected subscriptions and leaves the
			// container usable for later additions.
			_disposables.Clear();
		}

        #endregion

        #region Properties

		public Collection<CoinStoreProduct> Coins { get { return _privateCoins; } }
        private readonly Collection<CoinStoreProduct> _privateCoins = new Collection<CoinStoreProduct>();

		public Property<bool> VisibleProperty { get; } = new Property<bool>();

		public bool Visible
		{
			get { return VisibleProperty.GetValue(); }
			set { VisibleProperty.SetValue(value); }
		}
		#endregion
	}
}
