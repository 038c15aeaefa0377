/*
 * Connects the game's store screens to two purchase paths and republishes results as reactive
 * streams. In-game packages (talent cards, chests, coins) go through Buy, which takes a fresh
 * purchase processor from the kernel, routes its successful result to a handler for the package
 * type, and disposes everything after one outcome. Real-money products go through PurchaseGold,
 * which remembers the gold amount and starts the platform purchase. The purchaser's success event
 * then sends the transaction to the master server, and a confirmed result credits the remembered
 * gold and signals GoldPurchased. Configure must run before these events reach the handlers, and
 * Dispose removes most of those subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Analytics;
using QuaneRel.Chests;
using QuaneRel.Client;
using QuaneRel.Client.Purchases.Adapters;
using QuaneRel.Client.Store;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.InGame;
using QuaneRel.Talents;
using QuaneRel.UserInfo;
using Logic.Store;
using Ninject;
using UnityClient;
using UnityClient.Store.IAP;
using UnityClient.Store.IAP.Classes;
using UniRx;
using QuaneRel.Operations.Master;
using UnityEngine;
using System.Security.Cryptography;
using UnityClient.Store;

namespace QuaneRel.Store
{
    public class StoreManager : EZData.Context, IDisposable, IInAppPurchase
    {
        /// <summary>
        /// Streams other code subscribes to for purchase results; each is pushed only from the
        /// completion paths in this class.
        /// </summary>
        public readonly ISubject<int> CoinPurchased = new Subject<int>();
        public readonly ISubject<int> GoldPurchased = new Subject<int>();
        public readonly ISubject<int> ChestPurchased = new Subject<int>();
        public readonly ISubject<UserAbility> TalentPurchased = new Subject<UserAbility>();
        public readonly List<IIapProduct> CrystalsProducts = new List<IIapProduct>();

        /// <summary>
        /// Resolves a new IPurchaseProcessor on every Buy call, so each purchase gets its own
        /// processor and subscriptions.
        /// </summary>
        readonly IKernel _kernel;
        readonly INetworkManager _networkManager;
        readonly IInAppPurchaser _purchaser;
        readonly TalentService _talentService;
        readonly ChestManager _chestManager;
        readonly AnalyticsManager _analyticsManager;
        readonly IGameCurrency _gameCurrency;
        /// <summary>
        /// Set once Subscribe has attached the handlers, so repeated Configure calls do not attach
        /// them a second time.
        /// </summary>
        bool _inited;
        /// <summary>
        /// Gold to credit when the server confirms the current real-money purchase. It holds one
        /// value only, so a second PurchaseGold before confirmation replaces the first amount. It
        /// is reset to 0 on both success and rejection.
        /// </summary>
        int _pendingGoldAmount;

        public StoreManager(IKernel kernel, INetworkManager networkManager, IInAppPurchaser purchaser, TalentService talentService, ChestManager chestManager, AnalyticsManager analyticsManager, IGameCurrency gameCurrency)
        {
            _kernel = kernel;
            _networkManager = networkManager;
            _purchaser = purchaser;
            _talentService = talentService;
            _chestManager = chestManager;
            _analyticsManager = analyticsManager;
            _gameCurrency = gameCurrency;

            _inited = false;
        }

        /// <summary>
        /// Safe to call each time the store opens, because Subscribe returns early once _inited is
        /// true.
        /// </summary>
        public void Configure()
        {
            Subscribe();
        }

        /// <summary>
        /// Attaches logging handlers to the master store service and the one handler that matters
        /// for money flow, the purchaser's success event.
        /// </summary>
        private void Subscribe()
        {
            if (_inited)
            {
                return;
            }
            _networkManager.Client.MasterService.StoreService.CoinsPurchased += StoreService_CoinsPurchased;
            _networkManager.Client.MasterService.StoreService.CoinsPurchaseFailed += StoreService_CoinsPurchaseFailed;
            _networkManager.Client.MasterService.StoreService.TalentCardsPurchased += StoreService_TalentCardsPurchased;
            _networkManager.Client.MasterService.StoreService.TalentCardsPurchaseFailed += StoreService_TalentCardsPurchaseFailed;
            _networkManager.Client.MasterService.StoreService.PurchaseFailed += StoreService_PurchaseFailed;
            _networkManager.Client.MasterService.StoreService.StorePackagesUpdated += StoreService_StorePackagesUpdated;
            _purchaser.PurchaseSuccessfulEvent += _purchaser_PurchaseSuccessfulEvent;

            _inited = true;
        }

        private void StoreService_CoinsPurchased(object sender, ValueChangedEventArgs<int> e)
        {
            Debug.Log("StoreManager StoreService_CoinsPurchased:  SUCCESS! Amount : " + e.Value);
        }
        private void StoreService_CoinsPurchaseFailed(object sender, ValueChangedEventArgs<StorePackageOpenResponseType> e)
        {
            Debug.Log("StoreManager StoreService_CoinsPurchased:  FAIL! Message : " + e.Value);
        }

        private void StoreService_TalentCardsPurchased(object sender, ValueChangedEventArgs<StoreService.PurchasedTalent> e)
        {
            Debug.Log("StoreManager StoreService_TalentCardsPurchased:  SUCCESS! ID = " + e.Value.AbilityId + ", Amount = " + e.Value.Count);
        }

        private void StoreService_TalentCardsPurchaseFailed(object sender, ValueChangedEventArgs<StorePackageOpenResponseType> e)
        {
            Debug.Log("StoreManager StoreService_TalentCardsPurchaseFailed:  FAIL! Message : " + e.Value);
        }

        private void StoreService_StorePackagesUpdated(object sender, ValueChangedEventArgs<List<StorePackageCombined>> e)
        {
            Debug.Log("StoreManager StoreService_StorePackagesUpdated: Product list updated!");
            foreach (var product in e.Value)
            {
                Debug.Log("StoreManager StoreService_StorePackagesUpdated: Product id = " + product.Id);
            }
        }

        private void StoreService_PurchaseFailed(object sender, ValueChangedEventArgs<StorePackageOpenResponseType> e)
        {
            Debug.Log("StoreManager StoreService_PurchaseFailed:  FAIL! Message : " + e.Value);
        }

        /// <summary>
        /// Only the transaction is filled in; the other IapTransactionInfo fields keep whatever
        /// defaults that type gives them when handed to the server adapter.
        /// </summary>
        private void _purchaser_PurchaseSuccessfulEvent(IStoreKitTransaction obj)
        {
            var transactionInfo = new IapTransactionInfo();
            transactionInfo.Transaction = obj;

            // Forwad transactionInfo to server for verification
            MakePurchaseOnMasterServer(transactionInfo);
        }

        public List<StorePackageCombined> GetAllStorePackages()
        {
            return _networkManager.Client.MasterService.StoreService.StorePackagesCombined;
        }

        public DateTime GetUtcTime()
        {
            return _networkManager.Client.ServerUtcNow;
        }

        /// <summary>
        /// Picks the smallest coin package that covers the amount. With packs of 100, 500 and 1000
        /// coins and amount 300, the ordering gives 100, 500, 1000 and the first with at least 300
        /// is 500. First throws InvalidOperationException when no coin package is large enough.
        /// </summary>
        public StorePackageCombined GetMinimalCoinsPackage(int amout)
        {
            return GetAllStorePackages().Where(pack => pack.StoreItemType == StoreItemType.Coins).OrderBy(pack => pack.AmountOfItemsInPack).First(pack => pack.AmountOfItemsInPack >= amout);
        }

        /// <summary>
        /// Same rule over the purchaser's products by Amount; it also throws when no product
        /// reaches the amount.
        /// </summary>
        public IIapProduct GetMinimalGemsPackage(int amout)
        {
            return _purchaser.Products.OrderBy(p => p.Amount).First(p => p.Amount >= amout);
        }

        public List<IIapProduct> GetAllIapProducts()
        {
            return _purchaser.Products;
        }

        /// <summary>
        /// Matches by a case-sensitive substring of the product id, so an id containing "Gems"
        /// would not be included.
        /// </summary>
        public List<IIapProduct> GetGemsProduct()
        {
            return _purchaser.Products.FindAll(product => product.Id.Contains("gems"));
        }


        /// <summary>
        /// Ends when the processor reports one result. A failed result only logs and disposes the
        /// bag, which disposes the processor and every subscription added to it. A successful
        /// result is handled by the type-specific handler, which disposes the same bag after its
        /// first matching package. For a package type outside the switch, no success subscription
        /// is made.
        /// </summary>
        public void Buy(StorePackageCombined pack)
        {
            IPurchaseProcessor purchaseProcessor = _kernel.Get<IPurchaseProcessor>();

            // Owns the processor and all subscriptions for this one purchase, so a single Dispose
            // releases them together.
            var bag = new CompositeDisposable();
            bag.Add(purchaseProcessor);
            var disposable = bag;

            // Shared successful-result stream that the chosen handler subscribes to below.
            IObservable<StorePackageCombined> purchase = purchaseProcessor
                .Where(process => process.Result)
                .Select(process => process.Package);

            purchaseProcessor
                .Where(process => !process.Result)
                .Select(process => process.Package)
                .Do(package =>
                {
                    Debug.LogFormat("Purchase {0} with Id {1} was canceled", package.Name, package.Id);
                })
                .Subscribe(_ => disposable.Dispose())
                .AddTo(disposable);


            switch (pack.StoreItemType)
            {
                case StoreItemType.Cards:
                    HandleTalensPurchase(purchase, disposable);
                    break;
                case StoreItemType.Chests:
                    HandleChestPurchase(purchase, disposable);
                    break;
                case StoreItemType.Coins:
                    HandleCoinsPurchase(purchase, disposable);
                    break;
            }

            // Called only after all subscriptions exist, so a result the processor emits during
            // Buy is not missed.
            purchaseProcessor.Buy(pack);
        }

        /// <summary>
        /// Turns the package's ItemId into the user's talent, reports it to analytics, plays the
        /// purchase sound, and pushes the talent to TalentPurchased before disposing the purchase
        /// bag.
        /// </summary>
        private void HandleTalensPurchase(IObservable<StorePackageCombined> purchase, CompositeDisposable disposable)
        {
            purchase
                .Where(package => package.StoreItemType == StoreItemType.Cards)
                .Do(package =>
                {
                    Debug.Log("HandleTalensPurchase: " + package.Name);
                })
                .Select(package =>
                {
                    UserAbility purchasedTalent = _talentService.GetTalentByAbilityId(package.ItemId);
                    _analyticsManager.StoreEvent.StoreBuyTalent(purchasedTalent, package);
                    AudioManager.Instance.PlayUISound(MenuSound.UI.BuyForGems);
                    return purchasedTalent;
                })
                .Do(TalentPurchased.OnNext)
                .Subscribe(_ => disposable.Dispose())
                .AddTo(disposable);
        }

        /// <summary>
        /// Looks up the chest type by SubTypeId only for analytics and sound; subscribers of
        /// ChestPurchased receive the package Id, not the chest type.
        /// </summary>
        private void HandleChestPurchase(IObservable<StorePackageCombined> purchase, CompositeDisposable disposable)
        {           
            purchase
                .Where(package => package.StoreItemType == StoreItemType.Chests)
                .Do(package =>
                {
                    Debug.LogFormat("HandleChestPurchase: {0}, Id = {1} ", package.Name, package.Id);
                })
                .Do(package =>
                {
                    ChestType buyedChest = _chestManager.GetChestTypeById(package.SubTypeId);
                    AudioManager.Instance.PlayUISound(MenuSound.UI.BuyForGems);
                    _analyticsManager.StoreEvent.StoreBuyChest(buyedChest, package.Price);
                })
                .Select(package => package.Id)
                .Do(ChestPurchased.OnNext)
                .Subscribe(_ => disposable.Dispose())
                .AddTo(disposable);
        }

        /// <summary>
        /// Reports the coin package to analytics and plays the purchase sound, then pushes the
        /// package Id onward and disposes the purchase bag.
        /// </summary>
        private void HandleCoinsPurchase(IObservable<StorePackageCombined> purchase, CompositeDisposable disposable)
        {
            purchase
                .Where(package => package.StoreItemType == StoreItemType.Coins)
                .Do(package =>
                {
                    Debug.LogFormat("HandleCoinsPurchase: {0}, Id = {1} ", package.Name, package.Id);
                })
                .Do(package =>
                {
                    _analyticsManager.StoreEvent.StoreBuyCoins(package);
                    AudioManager.Instance.PlayUISound(MenuSound.UI.BuyForGems);
                })
                .Select(package => package.Id)
                .Do(ChestPurchased.OnNext)
                .Subscribe(_ => disposable.Dispose())
                .AddTo(disposable);
        }

        /// <summary>
        /// Both overloads start a gold purchase; the location argument of the second is not used.
        /// </summary>
        public void Purchase(string id, int count)
        {
            PurchaseGold(id, count);
        }

        public void Purchase(string id, int count, InAppPurchaseStatistic.PurchaseLocation location)
        {
            PurchaseGold(id, count);
        }

        /// <summary>
        /// Stores the amount before starting the platform purchase, because
        /// MakePurchaseOnMasterServer reads it later when the server answers. When no product has
        /// this id, FirstOrDefault gives null and that null is what reaches the purchaser.
        /// </summary>
        public void PurchaseGold(string commonProductId, int amount)
        {
            IIapProduct product = _purchaser.Products.FirstOrDefault(p => p.Id == commonProductId);
            _pendingGoldAmount = amount;
            _purchaser.Purchase(product);

            Debug.Log("StoreManager PurchaseGold: Amount: " + amount + " , commondProuctId: " + commonProductId);
        }

        public List<Ability> GetAllAbilities()
        {
            return _talentService.GetAllTalents();
        }

        public List<UserAbility> GetAllUserAbilities()
        {
            return _talentService.GetAllUserTalents();
        }

        public UserChest CalculateChestContent(int chestTypeId)
        {
            return _chestManager.GenerateChestForCurrentUser(chestTypeId);
        }

        public User GetUser()
        {
            return _networkManager.Client.User.DbEntity;
        }

        public bool CheckPrice(StorePackageCombined pack)
        {
            // Compares the package price with the player's gold, whatever the package type.
            return _gameCurrency.HasEnough(Currency.Gold, pack.Price);
        }

        /// <summary>
        /// Converts the configured generation period from milliseconds to seconds, so 3,600,000
        /// becomes 3600. This is the period length, not the time left.
        /// </summary>
        public double GetSecondsTillTalentRefresh()
        {
            return TimeSpan.FromMilliseconds(_networkManager.Client.StaticData.StoreTalentsGenerationPeriod).TotalSeconds;
        }

        public IGameCurrency GameCurrency
        {
            get
            {
                return _gameCurrency;
            }
        }

        /// <summary>
        /// Wraps the store transaction for the master server; the two zero arguments and the null
        /// are passed as they stand.
        /// </summary>
        private void MakePurchaseOnMasterServer(IapTransactionInfo transactionInfo)
        {
            var productAdapter = new IapProductAdapterImpl(transactionInfo.Transaction,
                                                            transactionInfo.IapType,
                                                            transactionInfo.Coins,
                                                            transactionInfo.Gold,
                                                            0,
                                                            0,
                                                            transactionInfo.VipPoints,
                                                            transactionInfo.Price,
                                                            transactionInfo.CurrencyCode,
                                                            null,
                                                            transactionInfo.Transaction.TransactionId // this is important if there are 2 same items !!!
                                                           );

            _networkManager.Client.MasterService.Purchase(productAdapter).OnCompleted += transaction =>
            {
                // A null result counts as a rejection, the same as false.
                if (transaction.Result ?? false)
                {
                    // Reads and clears the pending amount first, so a later confirmation cannot
                    // credit the same gold twice. A zero amount leaves the user's gold untouched,
                    // but GoldPurchased is still signalled with the transaction quantity.
                    int creditedGold = _pendingGoldAmount;
                    _pendingGoldAmount = 0;
                    if (creditedGold != 0)
                    {
                        _networkManager.Client.User.DbEntity.ChangeGold(creditedGold);
                    }
                    GoldPurchased.OnNext(transactionInfo.Transaction.Quantity);
                }
                else
                {
                    _pendingGoldAmount = 0;
                    Debug.Log("StoreManager MakePurchaseOnMasterServer: Server rejected purchase");
                }
            };
        }

        /// <summary>
        /// Removes the handlers that Subscribe attached, except the StorePackagesUpdated one;
        /// _inited stays true, so a later Configure does not attach them again.
        /// </summary>
        public void Dispose()
        {
            _networkManager.Client.MasterService.StoreService.CoinsPurchased -= StoreService_CoinsPurchased;
            _networkManager.Client.MasterService.StoreService.CoinsPurchaseFailed -= StoreService_CoinsPurchaseFailed;
            _networkManager.Client.MasterService.StoreService.TalentCardsPurchased -= StoreService_TalentCardsPurchased;
            _networkManager.Client.MasterService.StoreService.TalentCardsPurchaseFailed -= StoreService_TalentCardsPurchaseFailed;
            _networkManager.Client.MasterService.StoreService.PurchaseFailed -= StoreService_PurchaseFailed;
            _purchaser.PurchaseSuccessfulEvent -= _purchaser_PurchaseSuccessfulEvent;
        }
    }
}
