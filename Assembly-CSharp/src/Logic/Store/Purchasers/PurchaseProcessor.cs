/*
 * Routes in-game spending through fallbacks and reports each outcome to observers of one subject.
 * A coin spend succeeds at once when the balance covers it; otherwise the smallest coin package is
 * offered for gold, and if gold is short too, a gems in-app product is offered through the
 * frictionless popup. Popup answers are split so that accepted in-app offers go to the platform
 * store first, accepted package offers go to the server purchase, and declined ones are forwarded
 * unchanged. Every subscription joins one CompositeDisposable, so Dispose ends them together with
 * the subject.
 */
using System;
using System.Linq;
using Analytics;
using Analytics.Events;
using Assets.Scripts.Contexts.MenuContext.Popup;
using Contexts.MenuContext.Popups.FrictionlessPurchases;
using QuaneRel;
using QuaneRel.Client.Store;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.InGame;
using QuaneRel.Operations.Master;
using QuaneRel.Store;
using QuaneRel.UserInfo;
using UniRx;
using UnityClient.Store;
using UnityClient.Store.IAP;
using UnityClient.TutorialSystem.Tutorial;
using UnityEngine;

namespace Logic.Store.Purchasers
{
	public class PurchaseProcessor : IPurchaseProcessor
	{
		/// <summary>
		/// Owns the subject and every subscription this instance makes, so one Dispose call ends
		/// all of them.
		/// </summary>
		private readonly CompositeDisposable _disposable;
		private readonly IGameCurrency _currency;
		private readonly StoreManager _storeService;
		private readonly FrictionlessPopupContext _popupContext;
		private readonly IInAppAdapter _iapAddapter;
		private readonly IStoreEvent _storeEvent;
		private readonly TutorialManager _tutorialManager;
		private readonly PopupBlockerContext _blockerContext;

		/// <summary>
		/// Outcomes of every flow are pushed here; outside code receives them through
		/// Subscribe(IObserver).
		/// </summary>
		private readonly Subject<PurchaseProcess> _subject;

		public PurchaseProcessor(IGameCurrency currency, StoreManager storeService, FrictionlessPopupContext popupContext, IInAppAdapter iapAddapter, AnalyticsManager analyticsManager, TutorialManager tutorialManager, PopupBlockerContext blockerContext)
		{
			_currency = currency;
			_storeService = storeService;
			_popupContext = popupContext;
			_iapAddapter = iapAddapter;
			_tutorialManager = tutorialManager;
			_blockerContext = blockerContext;
			_subject = new Subject<PurchaseProcess>();

			_storeEvent = analyticsManager.StoreEvent;

			_disposable = new CompositeDisposable(_subject);
		}
		public void Buy(int price)
		{
			// Coins are not deducted here; SuccessEmpty only tells observers that the caller may
			// go on with its own action.
			if (_currency.HasEnough(Currency.Coin, price))
			{
				Debug.Log($"[PurchaseProcessor] : proceed an action");
				_subject.OnNext(PurchaseProcess.SuccessEmpty);
				return;
			}

			// Falls back to the cheapest coin package that covers the price, which is then bought
			// with gold or, failing that, through gems.
			var package = _storeService.GetMinimalCoinsPackage(price);

			if (_currency.HasEnough(Currency.Gold, package.Price))
			{
				Debug.Log($"[PurchaseProcessor] : Convert coins");
				Subscribe(_popupContext.Show(package).Select(success => new PurchaseProcess(package, success)));
			}
			else
				Buy(package);
		}

		public void OpenChest(UserChest chest)
		{
			var chestType = chest.ChestType;
			// During a tutorial, chests open without the gold check.
			if (_tutorialManager.IsTutorialInProgress || _currency.HasEnough(Currency.Gold, chestType.GoldToOpen))
			{

				Debug.Log($"[PurchaseProcessor] : proceed an action");
				_subject.OnNext(PurchaseProcess.SuccessEmpty);
				return;
			}

			Debug.Log($"[PurchaseProcessor] : Open chest");

			var iap = GetMinimalGemsPackage(chestType.GoldToOpen);
			// The null package marks the chest flow: ProceedWithPurchase then only hides the popup
			// and emits, without a server purchase.
			Subscribe(_popupContext.Show(chest, iap).Select(success => new PurchaseProcess(null, success, iap)));
		}

		public void Buy(StorePackageCombined package)
		{
			if (_currency.HasEnough(Currency.Gold, package.Price))
			{
				// Result starts false and is set later from the server response.
				ProceedWithPurchase(new PurchaseProcess(package, false));
			}
			else
			{
				Debug.Log($"[PurchaseProcessor] : Buy gems");

				var iap = GetMinimalGemsPackage(package);
				Subscribe(_popupContext.Show(package, iap).Select(success => new PurchaseProcess(package, success, iap)));
			}
		}

		/// <summary>
		/// The popup stream is subscribed three times, once per branch: accepted with an in-app
		/// product, accepted without one, and declined.
		/// </summary>
		private void Subscribe(IObservable<PurchaseProcess> stream)
		{
			var forIap = stream
				.Where(process => process.Result)
				.Where(process => process.IsIAP);
			forIap
				.Subscribe(ProceedWithIap)
				.AddTo(_disposable);

			stream
				.Where(process => process.Result)
				.Where(process => !process.IsIAP)
				.Subscribe(ProceedWithPurchase)
				.AddTo(_disposable);

			stream
				.Where(process => !process.Result)
				.Subscribe(_subject.OnNext)
				.AddTo(_disposable);
		}

		public void Dispose()
		{
			_disposable.Dispose();
		}

		public IDisposable Subscribe(IObserver<PurchaseProcess> observer)
		{
			return _subject.Subscribe(observer);
		}

		private void ProceedWithIap(PurchaseProcess process)
		{
			// A failed store purchase is only logged; no outcome is emitted for it.
			Observable.FromEvent<IIapProduct>(h => _iapAddapter.OnPurchaseFailed += h, h => _iapAddapter.OnPurchaseFailed -= h)
				.Subscribe(a => {
					Debug.Log($"[PurchaseProcessor] Failed to proceed IAP purchase for product {a.Title}");
				})
				.AddTo(_disposable);

			// The store event passes a product and a transaction; the handler keeps only the
			// product and ignores completions of other products.
			Observable
				.FromEvent<Action<IIapProduct, IStoreKitTransaction>, IIapProduct>(h => (product, storeKitTransaction) => h(product), h => _iapAddapter.OnSuccessfullPurchase += h, h => _iapAddapter.OnSuccessfullPurchase -= h )
				.Where(product => process.IAP.Id == product.Id)
				.Select(_ => process)
				.Subscribe(ProceedWithPurchase)
				.AddTo(_disposable);

			Debug.Log($"[PurchaseProcessor] ProceedWithIap - product: {process.IAP.Title}");
			// Both event subscriptions exist before this call, so events raised while it runs are
			// still observed.
			_iapAddapter.Purchase(process.IAP.Id, process.IAP.Amount, InAppPurchaseStatistic.PurchaseLocation.FRICTIONLESS);
		}

		private void ProceedWithPurchase(PurchaseProcess process)
		{
			if (process.Package == null)
			{
				HidePopup(process);
				_subject.OnNext(process);
				return;
			}

			Debug.Log($"[PurchaseProcessor] ProceedWithPurchase - package: {process.Package.Name}");
			_blockerContext.Show();
			// Card packages are bought with an explicit quantity of 1, all others with the default
			// call.
			var result = process.Package.StoreItemType == StoreItemType.Cards
				? process.Package.Purchase(1)
				: process.Package.Purchase();

			Observable
				.FromEvent<IOperationResult<StorePurchasePackageResponse>>(h => result.OnReceived += h, h => result.OnReceived -= h)
				.Select(responce => responce.Result)
				.Do((responce) => {
					Debug.Log($"[PurchaseProcessor] Purchase responce code {responce.ResponseCode}");
				})
				.Do((responce) => {
					// The blocker shown above is hidden on every response, successful or not.
					_blockerContext.Hide();
				})
				.Do((responce) =>
				{
					process.Result = responce.Response == StorePackageOpenResponseType.Ok;
				})
				.Select(_ => process)
				.Where(proc => proc.Result)
				.Do(SendAnalytics)
				.Do(HidePopup)
				.Subscribe(_subject.OnNext)
				.AddTo(_disposable);
		}

		private void SendAnalytics(PurchaseProcess process)
		{
			// Only coin packages reached through an in-app purchase are reported.
			if (process.Package.StoreItemType != StoreItemType.Coins || !process.IsIAP)
				return;
			_storeEvent.FrictionlessBuyCoins(process.Package);
		}

		private void HidePopup(PurchaseProcess process)
		{
			if (process.Result)
				_popupContext.Hide();
		}

		private IIapProduct GetMinimalGemsPackage(StorePackageCombined package)
		{
			return GetMinimalGemsPackage(package.Price);
		}

		private IIapProduct GetMinimalGemsPackage(int price)
		{
			// Picks the smallest gems amount that still covers the price, e.g. amounts 100, 500
			// and 1200 with price 300 give 500; First throws if no amount is large enough.
			return _iapAddapter.GetGemsProduct().OrderBy(p => p.Amount).First(p => p.Amount >= price);
		}
	}
}
