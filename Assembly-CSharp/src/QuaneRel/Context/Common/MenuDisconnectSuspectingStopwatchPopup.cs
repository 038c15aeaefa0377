/*
 * Pauses the network manager's updates while a store purchase or a Facebook login is in progress,
 * and turns them back on when it finishes, succeeds or fails. Initialize attaches the handlers and
 * relies on the three injected properties already being set.
 */
using Ninject;
using SimpleLogger;
using UnityClient;
using UnityClient.Store;
using UnityClient.Store.IAP.Classes;
using UnityEngine;
using QuaneRel.Socials;

namespace QuaneRel.Context.Common
{
	public class MenuDisconnectSuspectingStopwatchPopup : IInitializable
	{
		private readonly INetworkManager _networkManager;

		[Inject]
		public IStore Store { get; set; }

		[Inject]
		public IInAppPurchaser InAppPurchaser { get; set; }

        [Inject]
        public FacebookService FacebookService { get; set; }
		public MenuDisconnectSuspectingStopwatchPopup()
		{
		}

		/// <summary>
		/// Marked for injection, so Ninject builds the instance through this constructor and
		/// supplies the network manager.
		/// </summary>
		[Inject]
		public MenuDisconnectSuspectingStopwatchPopup(INetworkManager networkManager)
		{
			_networkManager = networkManager;
		}

		public void Initialize()
		{
            Store.OnPurchaseStarted += OnPurchaseStarted;
            Store.OnPurchaseFinished += OnPurchaseFinished;

            InAppPurchaser.PurchaseSuccessfulEvent += OnPurchaseSuccessfulEvent;
            InAppPurchaser.PurchaseFailedEvent += OnPurchaseFailedEvent;

            FacebookService.OnLoginStarted += fbOnLoginStarted;
            FacebookService.OnLoginFinished += fbOnLoginFinished;
        }

		private void OnPurchaseStarted()
		{
            // Updates stay off until any one of the three purchase end handlers turns them back
            // on.
            _networkManager.EnableUpdate = false;
        }

		private void OnPurchaseFinished(IIapProduct product)
		{
            _networkManager.EnableUpdate = true; 
        }

		private void OnPurchaseSuccessfulEvent(IStoreKitTransaction tr)
		{
			_networkManager.EnableUpdate = true;
		}

		private void OnPurchaseFailedEvent(IStoreKitTransaction tr)
		{
			_networkManager.EnableUpdate = true;
		}

		private void fbOnLoginStarted() {
			_networkManager.EnableUpdate = false;
		}

		private void fbOnLoginFinished(bool val) {
			_networkManager.EnableUpdate = true; 
		}
    }
}
