/*
 * Keeps the latest discount offer pushed by the master service and acts on it when the player
 * accepts or cancels it. Each incoming DiscountEvent replaces CurrentDiscount. AcceptDiscount
 * dispatches on the offer's type to the property-injected ArmorStore or AmuletStore, and
 * CancelDiscount asks the server to drop the offer. Accepting before any event has arrived reads a
 * null CurrentDiscount and throws. SetWindowsHandler may be called at any time after construction.
 * Dispose removes both subscriptions, the window one only if a handler was set.
 */
using System;
using QuaneRel.Client;
using QuaneRel.Events.Master;
using QuaneRel.Db.Model.Entities;
using System.Linq;
using Ninject;
using UnityClient.Purchases.Entities;
using UnityClient.Store;
using UnityClient.Store.Armors;
using UnityClient.Heroes;
using UnityClient.UI;
using QuaneRel.InGame;

namespace UnityClient.Marketing
{
	public class DiscountHandler : IDiscountHandler, IDisposable
	{
	    public event Action OnDiscountShowed;

	    private readonly INetworkManager _networkManager;
        private readonly IdleHero _hero;
        /// <summary>
        /// This field is not readonly because SetWindowsHandler sets it after construction.
        /// </summary>
        private IWindowsHandler _windowsHandler;
		
		public DiscountHandler (INetworkManager networkManager, IdleHero currentHero)
		{
			_networkManager = networkManager;
            _hero = currentHero;
            _networkManager.Client.MasterService.OnDiscountAvailable += client_OnDiscountAvailable;
		}

        public void SetWindowsHandler(IWindowsHandler windowsHandler)
        {
            _windowsHandler = windowsHandler;
            _windowsHandler.OnWindowShowed += windowsHandler_OnWindowShowed;
        }

        private void windowsHandler_OnWindowShowed(WindowType windowType)
        {
        }

        private void IternalShowDinscount()
        {
            if (OnDiscountShowed != null)
                OnDiscountShowed();
        }

        /// <summary>
        /// Both stores are filled by Ninject property injection after the constructor runs, so
        /// accepting an Item or Amulet discount needs that injection to have happened.
        /// </summary>
        [Inject]
	    public UnityClient.Store.ArmorStore ArmorStore { get; set; }

        [Inject]
	    public AmuletStore AmuletStore { get; set; }

        private void client_OnDiscountAvailable(DiscountEvent e)
		{
			SimpleLogger.Logger.Log ("Receive discount " + e.DiscountType);
            // Only the latest offer is kept; a later event overwrites an earlier one that was not
            // yet accepted.
            CurrentDiscount = e;
		}
		public DiscountEvent CurrentDiscount { get; private set; }

		/// <summary>
		/// Ability and Character offers are only logged, and any type not listed here does nothing.
		/// </summary>
		public void AcceptDiscount()
		{
            switch (CurrentDiscount.DiscountType)
            {
                case DiscountType.Item:
                    SimpleLogger.Logger.Log("Accept item discount");
                    AcceptArmorDiscount();
                    break;

                case DiscountType.Ability:
                    SimpleLogger.Logger.Log("Accept ability discount. Not implemented");
                    break;

                case DiscountType.Amulet:
                    SimpleLogger.Logger.Log("Accept Amulet discount");
                    AcceptAmuletDiscount();
                    break;

                case DiscountType.Character:
                    SimpleLogger.Logger.Log("Accept character discount. Not implemented");
                    break;
            }
		}

		public void CancelDiscount()
		{
            _networkManager.Client.MasterService.CancelDiscount();
		}

	    /// <summary>
	    /// Treats the discount Id as an item-info id. It finds the user's item with that
	    /// ItemInfoId, then the hero armor whose entity Id equals that item's Id, selects that
	    /// armor in ArmorStore and runs its upgrade. First throws if the user owns no matching
	    /// item. The zero-price check runs after these lookups and only decides whether the upgrade
	    /// happens.
	    /// </summary>
	    void AcceptArmorDiscount()
	    {
	        var id = CurrentDiscount.Id;
	        var coinPrice = CurrentDiscount.CoinsPrice;
	        var goldPrice = CurrentDiscount.GoldPrice;

	        var userItemsInfo = _networkManager.Client.User.DbEntity.Items.ToList();
            var items = userItemsInfo.First(ui => ui.ItemInfoId == id);
	        var armor = _hero.Armors.Find(a => a.Entity.Id == items.Id);

	        if (coinPrice == 0 && goldPrice == 0)
	        {
                SimpleLogger.Logger.Log(SimpleLogger.Logger.Level.Error, "Cant purchase armor by discount. Coin and crystal prices equal 0");
	            return;
	        }
	        ArmorStore.SetCurrentArmor(armor);
            ArmorStore.UpgradeSuccessor.Upgrade();
        }

	    /// <summary>
	    /// Looks up the amulet by the discount Id and selects it, which raises
	    /// AmuletStore.OnAmuletSelected. It buys the amulet only when CanPurchase holds; otherwise
	    /// it only logs a warning.
	    /// </summary>
	    void AcceptAmuletDiscount()
	    {
	        var amulet = AmuletStore.GetAmuletById(CurrentDiscount.Id);
            AmuletStore.SetCurrentAmulet(amulet);
            if (AmuletStore.CanPurchase)
            {
                AmuletStore.Purchase();
            }
            else
            {
                SimpleLogger.Logger.Log(SimpleLogger.Logger.Level.Warning, "Not enough currency to activate amulet by discount");
            }
        }

	    public void Dispose()
	    {
	        _networkManager.Client.MasterService.OnDiscountAvailable -= client_OnDiscountAvailable;
            if (_windowsHandler != null)
                _windowsHandler.OnWindowShowed -= windowsHandler_OnWindowShowed;
        }
	}
}
