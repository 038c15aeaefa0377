/*
 * Holds the chest tab's product list. Configure clears Chests and creates one ChestStoreProduct
 * per package, passing the player's current tier read from the injected TierManager along with the
 * injected ChestManager and DialogPopup. All three must be injected before Configure is called.
 * Calling Configure again replaces the whole list.
 */
using EZData;
using QuaneRel.Client.Store;
using QuaneRel.Chests;
using QuaneRel.Common;
using QuaneRel.UI.Menu.Tiers;
using System.Collections.Generic;
using Ninject;

namespace QuaneRel.Store
{
	public class ChestTabContext : EZData.Context
	{
		#region Public Methods

		public ChestTabContext()
		{
			
		}

		[Inject]
		public TierManager TierManager { get; set; }

		[Inject]
		public ChestManager ChestManager { get; set; }

		[Inject]
		public DialogPopup DialogPopup { get; set; }

		public void Configure(IEnumerable<StorePackageCombined> packages, StoreManager storeManager)
		{
			Chests.Clear();

			foreach (var pack in packages)
			{
				Chests.Add(new ChestStoreProduct(pack, storeManager, TierManager.GetPlayerCurrentTier(), ChestManager, DialogPopup));	
			}
		}

        #endregion

        #region Properties

		public Collection<ChestStoreProduct> Chests { get { return _privateChests; } }
        private readonly Collection<ChestStoreProduct> _privateChests = new Collection<ChestStoreProduct>();
        public Property<bool> VisibleProperty { get; } = new Property<bool>();

		public bool Visible
		{
			get { return VisibleProperty.GetValue(); }
			set { VisibleProperty.SetValue(value); }
		}
		#endregion
	}
}
