/*
 * Buys hero tiers in two ways: with gold through the master service, or as a store in-app purchase
 * that the master service then verifies. Both paths end in PurchaseSuccessfull or
 * OnTierPurchaseFailed. The store path keeps one pending purchase (tier, product, class), and the
 * purchaser and store callbacks match incoming transactions against it by product id. Each call to
 * PurchaseTierIap overwrites that state. The constructor subscribes to the purchaser's success
 * event and the store's failure event, and Dispose removes both.
 */
using System;
using UnityClient;
using UnityClient.Store;
using QuaneRel.Client.Purchases;
using QuaneRel.Db.Model.Entities.Static;
using SimpleLogger;

using UnityClient.Store.IAP.Classes;

using QuaneRel.UI;
using QuaneRel.Client.Purchases.Adapters;
using QuaneRel.Db.Model.Entities;
using System.Collections.Generic;

using System.Linq;

namespace QuaneRel.UI.Menu.Heroes.Advancement
{


    public class TierPurchaser : IDisposable 
	{
		private readonly INetworkManager _networkManager;
		private readonly IStore _store;
		private readonly IInAppPurchaser _purchaser;

		public Action<int, CharacterClass> OnTierPurchaseSuccessfull;
		public Action<int, CharacterClass> OnTierPurchaseFailed;

		/// <summary>
		/// Describes the single in-flight store purchase. These fields are read by the callbacks
		/// when they fire, not when the purchase starts.
		/// </summary>
		int _tierNr;
		IIapProduct _purchasingTierProduct;
		CharacterClass _purchasingTierForClass;

		public TierPurchaser (INetworkManager networkManager, IStore store, IInAppPurchaser purchaser)
		{
			_networkManager = networkManager;
			_store = store;
			_purchaser = purchaser;

			_purchaser.PurchaseSuccessfulEvent += purchaser_OnPurchaseFinished;
			_store.OnPurchaseFailed += store_OnPurchaseFailed;
		}

		public void PurchaseTierForGold (Character character)
		{
			// The next tier is taken from the character's state before the request, so both events
			// report the tier that was being bought.
			var nextTierNr = character.PublicInfo.NewTierMaxNr + 1;

			var res = _networkManager.Client.MasterService.Purchase<Character> (new CharacterTierAdapter (character));
			res.OnCompleted += (QuaneRel.Client.Purchases.ITransaction tr) => 
			{ 
				// A missing result counts as failure; only an explicit true is success.
				var isSuccessful = tr.Result.HasValue && tr.Result.Value;

				if (isSuccessful) 
				{
					PurchaseSuccessfull (nextTierNr, character.PublicInfo.Class);
				} 
				else 
				{
					Logger.Log<UnlockTierForCrystalsPopup> ("Purchase next tier for hero " + character.PublicInfo.Class.Name + " failed", true);

					if (OnTierPurchaseFailed != null)
						OnTierPurchaseFailed (nextTierNr, character.PublicInfo.Class);
				}
			};
		}

		public void PurchaseTierIap (int tierNr, CharacterClass characterClass)
		{
			// For example, class "Mage" and tier 3 give the bundle identifier followed by
			// ".advance_mage_t3".
			var productId = UnityEngine.Application.bundleIdentifier + ".advance_" + characterClass.Name.ToLower() + "_t" + tierNr;

			_tierNr = tierNr;

			_purchasingTierProduct = _store.Products.Find (p => p.Id == productId);
			_purchasingTierForClass = characterClass;

			// Returns without calling the store. The pending product is then null, so both store
			// callbacks ignore any transaction until a later purchase succeeds in starting.
			if (_purchasingTierProduct == null || _purchasingTierForClass == null) 
			{
				Logger.Log<UnityClient.Store.IAP.Classes.Store> (Logger.Level.Error, "_purchasingTierProduct = null or _purchasingTierForClass == null", false);
				return;
			}

			Logger.Log<TierPurchaser> ("PurchaseTierIap -> purchasingTierProduct = " + _purchasingTierProduct.Id + ", purchasingTierForClass = " + _purchasingTierForClass.Name, false);
			
			_store.Purchase (_purchasingTierProduct);
		}

		void purchaser_OnPurchaseFinished (IStoreKitTransaction tr)
		{
			// Ignores transactions for other products, and any transaction when no tier purchase
			// is pending.
			if (_purchasingTierProduct == null || !tr.ProductID.Equals (_purchasingTierProduct.Id)) 
			{
				return;
			}

			// Passes the store transaction to the master server along with the product's type,
			// price and currency, plus the class's tier entry at index _tierNr and the class id.
			var req = _networkManager.Client.MasterService.Purchase<IStoreKitTransaction> (
				new IapProductAdapterImpl(tr, 
		         				_purchasingTierProduct.ProductType.ToIAPTypeEnum(), 
		                        0, 0, 0, 0, 0,
		                        (decimal)_purchasingTierProduct.Price, 
		         				_purchasingTierProduct.CurrencyCode, 
		                        _purchasingTierForClass.Tiers [_tierNr], _purchasingTierForClass.Id.ToString()));
			// This handler reads _tierNr, _purchasingTierProduct and _purchasingTierForClass when
			// the server answers. It uses their values at that moment.
			req.OnCompleted += (QuaneRel.Client.Purchases.ITransaction transaction) => 
			{ 
				var isSuccessful = transaction.Result.HasValue && transaction.Result.Value;

                UnityEngine.Debug.Log("Result from master server = " + isSuccessful);
				if (isSuccessful)
				{
					Logger.Log<UnityClient.Store.IAP.Classes.Store> ("Master server: successfull purchase tier " + tr.TransactionId + ", product id = " + tr.ProductID, true);

					SendIapAnalyticEvents (tr, _purchasingTierProduct);
					PurchaseSuccessfull (_tierNr, _purchasingTierForClass);
				} 
				else 
				{
					if (OnTierPurchaseFailed != null)
						OnTierPurchaseFailed (_tierNr, _purchasingTierForClass);

					Logger.Log<UnityClient.Store.IAP.Classes.Store> (Logger.Level.Error, "Master server: fail purchase tier " + tr.ProductID + ", transaction id = " + tr.TransactionId, false);
				}
			};
		}

		void SendIapAnalyticEvents (IStoreKitTransaction tr, IIapProduct product)
		{
			FuseboxxManager.Instance.RegisterIOSInAppPurchase (tr, FuseMisc.IAPState.PURCHASED);
			FlurryManager.Instance.RegisterIAPEvent (product);
		}

		/// <summary>
		/// Handles store-side failures for the pending tier product: it registers a cancelled
		/// purchase, logs it and raises OnTierPurchaseFailed.
		/// </summary>
		void store_OnPurchaseFailed (IStoreKitTransaction tr)
		{
			if ((_purchasingTierProduct == null) || !tr.ProductID.Equals (_purchasingTierProduct.Id)) 
			{
				return;
			}

			FuseboxxManager.Instance.RegisterIOSInAppPurchase (tr, FuseMisc.IAPState.CANCELED);
			Logger.Log<UnityClient.Store.IAP.Classes.Store> (Logger.Level.Error, "Apple server: fail purchase tier " + tr.ProductID + ", transaction id = " + tr.TransactionId, false);

			if (OnTierPurchaseFailed != null)
				OnTierPurchaseFailed(_tierNr, _purchasingTierForClass);
		}

		/// <summary>
		/// Public so that code outside this class can report a completed tier purchase. Analytics
		/// are sent before subscribers are notified.
		/// </summary>
		public void PurchaseSuccessfull (int tier, CharacterClass characterClass)
		{
			SendAdvanceHeroAnalyticEvent (tier, characterClass);

			if (OnTierPurchaseSuccessfull != null)
				OnTierPurchaseSuccessfull (tier, characterClass);
		}

		void SendAdvanceHeroAnalyticEvent (int tier, CharacterClass characterClass)
		{
			// First throws if the user owns no character of this class, so the tier purchase must
			// belong to one of the user's characters.
			var characterLevel = _networkManager.Client.User.DbEntity.Characters.First (c => c.PublicInfo.ClassId == characterClass.Id).PublicInfo.Level;
			FuseboxxManager.Instance.EventHadnler.RegisterAdvanceHero (characterClass, characterLevel, tier, 0);
		}

		public List<IIapProduct> GetAllIapTierProductsForClass (CharacterClass characterClass)
		{
			// Matches by substring, so it returns every product whose id contains "advance_" plus
			// the lower-cased class name, in the store's list order.
			return _store.Products.FindAll (p => p.Id.Contains ("advance_" + characterClass.Name.ToLower ()));
		}

		public void Dispose ()
		{
			_purchaser.PurchaseSuccessfulEvent -= purchaser_OnPurchaseFinished;
			_store.OnPurchaseFailed -= store_OnPurchaseFailed;
		}
	}
}
