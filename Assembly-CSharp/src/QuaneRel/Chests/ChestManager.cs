/*
 * Tracks the current user's chests on top of the network client's chest service and republishes
 * server chest events as Rx subjects, sounds, analytics and message-bus posts. Configure attaches
 * the server event handlers once, and Unsubscribe detaches them. The chest list, static data and
 * server clock are read live from the client on every call, so nothing is cached here. Opening
 * goes straight to the server for a ready chest or through a purchase processor otherwise. After
 * the game resumes, a frame poll waits for reauthentication and then re-announces daily chests.
 */
namespace QuaneRel.Chests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Analytics;
    using Common;
    using Common.Shared;
    using Db.Model.Entities;
    using Db.Model.Entities.Static;
    using IoC;
    using Logic.Store;
    using Ninject;
    using Ninject.Parameters;
    using Operations.Master;
    using Assets.Scripts.Contexts.MenuContext.Popup;
    using SimpleLogger;
    using Talents;
    using UniRx;
    using UnityClient;
    using UnityClient.Messaging;

    /// <summary>
    /// Registers itself in Ioc on construction and unregisters on Dispose. Dispose does not detach
    /// the network handlers, so Unsubscribe has to be called for that.
    /// </summary>
    public class ChestManager : IDisposable
    {
        /// <summary>
        /// Each subject below is an outgoing stream for listeners; this class only pushes into
        /// them.
        /// </summary>
        public readonly ISubject<UserChest> ChestDetailsOpened = new Subject<UserChest>();
        public readonly ISubject<UserChest> ChestReloaded = new Subject<UserChest>();
        public readonly ISubject<UserChest> ChestCollected = new Subject<UserChest>();
        public readonly ISubject<UserChest> ChestOpened = new Subject<UserChest>();
        public readonly ISubject<UserChest> ChestUnlocking = new Subject<UserChest>();
        public readonly ISubject<UserChest> ChestUnlocked = new Subject<UserChest>();
        
        private readonly TalentService _talentService;
        private readonly IKernel _kernel;
        private readonly INetworkManager _networkManager;
        
        private bool _hasSubscriptions;
        private readonly AnalyticsManager _analyticsManager;
        private readonly PopupBlockerContext _blockerContext;
        /// <summary>
        /// Holds the resume poll. It starts as Disposable.Empty, so GamePause and Dispose can call
        /// Dispose on it before any poll exists.
        /// </summary>
        private IDisposable _checkConnectDisposable = Disposable.Empty;

        public ChestManager(IKernel kernel, INetworkManager networkManager, TalentService talentService, AnalyticsManager analyticsManager, PopupBlockerContext blockerContext)
        {
            _kernel = kernel;
            _networkManager = networkManager;
            _talentService = talentService;
            _analyticsManager = analyticsManager;
            _blockerContext = blockerContext;
            Ioc.Register(this);
        }

        public void Configure()
        {
            Subscribe();
        }

        private void Subscribe()
        {
            // The flag makes repeated Configure calls harmless; without it each call would attach
            // every handler again, and each server event would fire once per extra attachment.
            if (_hasSubscriptions)
                return;

            _networkManager.Client.MasterService.ChestsService.ChestOpenedReceived += ChestOpenedReceived;
            _networkManager.Client.MasterService.ChestsService.ChestOpenErrorReceived += ChestOpenErrorReceived;
            _networkManager.Client.MasterService.ChestsService.ChestAddedReceived += ChestAddedReceived;
            _networkManager.Client.MasterService.ChestsService.ChestAddErrorReceived += ChestAddErrorReceived;
            _networkManager.Client.MasterService.ChestsService.ChestDataReceived += ChestDataReceived;
            _networkManager.Client.MasterService.ChestsService.ChestUnlockedReceived += ChestUnlockedReceived;
            _networkManager.Client.MasterService.ChestsService.ChestUnlockErrorReceived += ChestUnlockErrorReceived;

            _networkManager.OnGamePause += GamePause;
            
            _hasSubscriptions = true;
        }

        private void ChestOpenedReceived(object sender, Client.ValueChangedEventArgs<Client.Chests.ChestsService.ChestContent> e)
        {
            Logger.Log<ChestManager>("ChestOpenedReceived, chest id = " + e.Value.Chest.Id + ", autoOpen " + e.Value.Chest.ChestType.IsAutoOpened);
            AudioManager.Instance.PlayUISound(MenuSound.UI.BonusChestOpen);
            ChestOpened.OnNext(e.Value.Chest);
            _analyticsManager.ChestEvent.ChestOpen(e.Value.Chest);
            
        }

        private void ChestOpenErrorReceived(object sender, Client.ValueChangedEventArgs<Client.Chests.ChestOpenResult> e)
        {
            Logger.Log<ChestManager>(Logger.Level.Error, "ChestOpenErrorReceived -> chest id = " + e.Value.ChestId + ", resp.type: " + e.Value.Response.Response + ", resp.code: " + e.Value.Response.ResponseCode);
        }

        private void ChestAddedReceived(object sender, Client.ValueChangedEventArgs<UserChest> e)
        {
            var userChest = e.Value;
            Logger.Log<ChestManager>(string.Format("ChestAddedReceived, chest id = {0}, chest type = {1}, daily {2}, victory {3}, autoOpen {4}", userChest.Id, userChest.ChestType.Name, userChest.ChestType.IsDaily, userChest.ChestType.IsVictorious, userChest.ChestType.IsAutoOpened));

            // Auto-opened chests produce no analytics, sound or ChestCollected push. They are
            // reported only through ChestOpenedReceived.
            if (userChest.IsAutoOpened)
            {
                return;
            }

            _analyticsManager.ChestEvent.ChestReceived(userChest);

            AudioManager.Instance.PlayUISound(MenuSound.UI.BonusChestAppear);

            ChestCollected.OnNext(userChest);
        }

        private void ChestAddErrorReceived(object sender, Client.ValueChangedEventArgs<ChestStatus> e)
        {
            Logger.Log<ChestManager>(Logger.Level.Error, "ChestAddErrorReceived -> chest status = " + e.Value);
        }

        private void ChestDataReceived(object sender, EventArgs e)
        {
            Logger.Log<ChestManager>("ChestDataReceived ");
        }

        private void ChestUnlockedReceived(object sender, Client.ValueChangedEventArgs<UserChest> e)
        {
            Logger.Log<ChestManager>("ChestUnlockedReceived, chest id = " + e.Value.Id + ", chest type = " + e.Value.ChestType.Name);

            // Subscribers see the unlocked chest before the global unlocking-process message is
            // posted.
            ChestUnlocked.OnNext(e.Value);
            MessageBus.Global.Post(this, new ChestUnlockingProcessMessage());
        }

        private void ChestUnlockErrorReceived(object sender, Client.ValueChangedEventArgs<Client.Chests.ChestOpenResult> e)
        {
            Logger.Log<ChestManager>(Logger.Level.Error, "ChestUnlockErrorReceived, chest id = " + e.Value.ChestId);
        }

        public void Unsubscribe()
        {
            // Mirrors Subscribe, so calling Unsubscribe twice, or before Configure, does nothing.
            if (!_hasSubscriptions)
                return;

            _networkManager.Client.MasterService.ChestsService.ChestOpenedReceived -= ChestOpenedReceived;
            _networkManager.Client.MasterService.ChestsService.ChestOpenErrorReceived -= ChestOpenErrorReceived;
            _networkManager.Client.MasterService.ChestsService.ChestAddedReceived -= ChestAddedReceived;
            _networkManager.Client.MasterService.ChestsService.ChestAddErrorReceived -= ChestAddErrorReceived;
            _networkManager.Client.MasterService.ChestsService.ChestDataReceived -= ChestDataReceived;
            _networkManager.Client.MasterService.ChestsService.ChestUnlockedReceived -= ChestUnlockedReceived;
            _networkManager.Client.MasterService.ChestsService.ChestUnlockErrorReceived -= ChestUnlockErrorReceived;

            _networkManager.OnGamePause -= GamePause;
             
            _hasSubscriptions = false;
        }

        /// <summary>
        /// A chest counts as ready only when it is not locked and its TimeLock is already in the
        /// past. If TimeLock is null, the lifted comparison is false, so that chest takes the
        /// purchase path.
        /// </summary>
        public void OpenChest(int chestId, bool instant)
        {
            var chest = GetChestById(chestId);

            if (!chest.IsLocked && chest.TimeLock < ServerTime)
            {
                //If chest is not locked and we can open it normally - request server to open
                ChestOpening(chestId, instant);
            }
        else
            {
                //Otherwise the chest is opened through a purchase
                var storeProcessor = _kernel.Get<IPurchaseProcessor>();

                // The group owns both the purchase processor and the subscription on it, so one
                // Dispose call ends the whole purchase flow.
                var group = new CompositeDisposable();
                group.Add(storeProcessor);

                // Results that are not successful are filtered out and leave the group alive. Only
                // the first successful result sends the open request and then disposes the group.
                storeProcessor
                    .Where(process => process.Result)
                    .Do(_ => {
                        ChestOpening(chestId, instant);
                    })
                    .Subscribe(_ =>
                    {
                        group.Dispose();
                    })
                    .AddTo(group);

                storeProcessor.OpenChest(chest);
            }
        }

        private void ChestOpening(int chestId, bool instant)
        {
            if (instant)
            {
                // The blocker is shown only for instant opens, but it is hidden after every
                // response, whether the open succeeded or failed.
                _blockerContext.Show();
            }

            // The chest is looked up before the request so that the response handler can pass the
            // same object to sound and analytics.
            var chest = GetChestById(chestId);
            //Request server to open chest
            _networkManager.Client.MasterService.ChestsService.ChestOpen(chestId, instant).OnReceived += (IOperationResult<Client.Chests.ChestOpenResult> res) =>
            {
                // Success needs a result, a valid result and a Success response type; anything
                // else is logged as a failure. The failure log reads res.Result only when a
                // result is present.
                if (res.HasResult && res.Result.IsValid && res.Result.Response.Response == ChestOpenResponseType.Ok)
                {
                    Logger.Log<ChestManager>("OpenChest -> Success, chest id = " + res.Result.ChestId);
                    if (instant)
                    {                     
                        // Daily chests skip the instant-delivery sound but are still reported to
                        // store and tutorial analytics.
                        if (!chest.ChestType.IsDaily)
                        {
                            AudioManager.Instance.PlayUISound(MenuSound.UI.InstantDelivery);
                        }
                        _analyticsManager.StoreEvent.ChestUnlockComplete(chest);
                        _analyticsManager.TutorialEvent.ChestOpened();
                    }
                    // Posted after every successful open, whether instant or not.
                    MessageBus.Global.Post(this, new OpenChestMessage());
                }
                else
                    Logger.Log<ChestManager>(Logger.Level.Error, "OpenChest -> Failed, chest id " + chestId + (res.HasResult ? ", resp.type: " + res.Result.Response.Response + ", resp.code: " + res.Result.Response.ResponseCode : ""));

                _blockerContext.Hide();
            };
        }

        public void StartUnlocking(int chestId)
        {
            _networkManager.Client.MasterService.ChestsService.ChestUnlockStart(chestId).OnReceived += (IOperationResult<Client.Chests.ChestOpenResult> res) =>
            {
                // Unlike ChestOpening, success here only needs a valid result; the response type
                // is not checked.
                if (res.HasResult && res.Result.IsValid)
                {
                    Logger.Log<ChestManager>("StartUnlocking -> Start unlocking chest successfull, chest id = " + res.Result.ChestId);
                    // Uses the chest id from the server result, not the argument, to pick the
                    // chest that is pushed and reported.
                    var unlockingChest = GetChestById(res.Result.ChestId);
                    ChestUnlocking.OnNext(unlockingChest);

                    // The button-tap message is posted before the unlocking-process message.
                    MessageBus.Global.Post(this, new UnlockChestButtonTapMessage());

                    MessageBus.Global.Post(this, new ChestUnlockingProcessMessage());

                    _analyticsManager.ChestEvent.ChestUnlockStart(unlockingChest);
                }
                else
                {
                    Logger.Log<ChestManager>(Logger.Level.Error, "StartUnlocking -> Start unlocking chest failed, chest id = " + chestId);
                }
            };
        }

        /// <summary>
        /// Pushes every daily chest in the current list into ChestCollected, even if it was
        /// announced before. The only caller is the resume poll.
        /// </summary>
        private void CheckDailyChests()
        {
            foreach (var chest in UserChests)
            {
                if (chest.ChestType.IsDaily)
                {
                    Logger.Log<ChestManager>(string.Format("DailyChestCollected, chest id = {0} chest type {1}", chest.Id, chest.ChestType.Name));
                    ChestCollected.OnNext(chest);
                }
            }
        }

        public bool IsAnyChestUnlocking
        {
            get
            {
                // Locked chests are excluded before the status check.
                return UserChests.Any(chest => !chest.IsLocked && GetChestStatus(chest) == ChestLockStatusType.Unlocking);
            }
        }

        public bool IsAnyNonDailyChestUnlocking
        {
            get
            {
                // Skips daily chests. Unlike IsAnyChestUnlocking, it does not exclude locked
                // chests.
                return UserChests.Where(chest => !chest.ChestType.IsDaily).Any(chest => GetChestStatus(chest) == ChestLockStatusType.Unlocking);
            }
        }

        public bool HasAnyDailyChest
        {
            get
            {
                return UserChests.Any(c => c.ChestType.IsDaily);
            }
        }

        /// <summary>
        /// Returns a live view of the user entity's chest collection. Every query below enumerates
        /// it again.
        /// </summary>
        public IEnumerable<UserChest> UserChests { get { return _networkManager.Client.User.DbEntity.Chests; } }

        /// <summary>
        /// Sums the daily and bonus slot counts from static data. For example, 1 daily and 4 bonus
        /// slots give 5.
        /// </summary>
        public int TotalSlotCount { get { return _networkManager.Client.StaticData.ChestSlotsCountDaily + _networkManager.Client.StaticData.ChestSlotsCountBonus; } }

        public UserChest GetChestById(int chestId)
        {
            return UserChests.FirstOrDefault(chest => chest.Id == chestId);
        }

        /// <summary>
        /// Returns null for an id missing from static data instead of throwing.
        /// </summary>
        public ChestType GetChestTypeById(int chestTypeId)
        {
            ChestType chestType = null;
            if (_networkManager.Client.StaticData.ChestTypes.ContainsKey(chestTypeId))
            {
                chestType = _networkManager.Client.StaticData.ChestTypes[chestTypeId];
            }

            return chestType;
        }

        /// <summary>
        /// Returns null when the chest type id is unknown. Otherwise it builds a full chest for the
        /// current user entity through the balance rules.
        /// </summary>
        public UserChest GenerateChestForCurrentUser(int chestTypeId)
        {
            var chestType = GetChestTypeById(chestTypeId);
            return chestType == null ? null
                : _networkManager.Client.Balance.Chest.ChestCreateFull(chestType, _networkManager.Client.User.DbEntity);
        }

        /// <summary>
        /// Keeps store chests whatever their weight, and keeps daily or victorious chests only when
        /// their weight at this tier is above zero. All other types are skipped before their
        /// coefficients are read. For example, a victorious type with weight 0 at tier 2 is
        /// dropped, but it is kept if its id is in storeChestIDs.
        /// </summary>
        public List<ChestType> GetAvailableChestTypesByTier(int tier, List<int> storeChestIDs)
        {
            List<ChestType> resultChestTypeList = new List<ChestType>();
            
            foreach (var chestType in _networkManager.Client.StaticData.ChestTypes)
            {
                bool isStoreChest = storeChestIDs.Contains(chestType.Value.Id);
                if (!chestType.Value.IsDaily && !chestType.Value.IsVictorious && !isStoreChest) 
                    continue;
                
                // Indexes the coefficient list by tier, so tier must be a valid position for every
                // type that gets this far.
                float chestWeight = chestType.Value.ChestProgressCoefficients[tier].Weight;
                
                if (isStoreChest || chestWeight > 0)
                {
                    resultChestTypeList.Add(chestType.Value);
                }
            }

            return resultChestTypeList;
        }

        public DateTime ServerTime
        {
            get { return _networkManager.Client.ServerUtcNow; }
        }

        public DateTime NextDailyChestTime
        {
            // Falls back to the current server time when the service has no next-chest time, so
            // the result is never in the past in that case.
            get { return _networkManager.Client.MasterService.ChestsService.NextWoodenChestTime.GetValueOrDefault(ServerTime); }
        }

        public bool HasNextDailyChest
        {
            get
            {
                var timer = _networkManager.Client.MasterService.ChestsService.NextWoodenChestTime;
                // No timer means no upcoming daily chest.
                if (timer == null)
                    return false;

                var now = ServerTime;
                return timer.GetValueOrDefault(now) > now;
            }
        }

        /// <summary>
        /// Zero unless a future daily chest time exists. For example, a next time of 10:05 with a
        /// server time of 10:00 gives five minutes.
        /// </summary>
        public TimeSpan NextDailyChestDelay { 
            get
            {
                if (!HasNextDailyChest)
                {
                    return TimeSpan.Zero;
                }

                // The server clock is read again here, so it can be a tick later than the one
                // HasNextDailyChest compared against.
                var timer = NextDailyChestTime;
                var now = ServerTime;
                return timer - now;
            }
        }

        /// <summary>
        /// Status is computed against the server clock, not the device clock.
        /// </summary>
        public ChestLockStatusType GetChestStatus(UserChest userChest)
        {
            var status = userChest.ChestLockStatus(ServerTime);
            return status;
        }

        public TimeSpan GetTimeTillChestAvailable(UserChest userChest)
        {
            // Zero when there is no time lock. Otherwise the result can be negative: a lock ending
            // at 12:00 read at 12:30 gives minus thirty minutes.
            return userChest.TimeLock == null ? TimeSpan.Zero : userChest.TimeLock.Value - ServerTime; 
        }

        public int CountRarityCards(UserChest userChest, int rarityId)
        {
            // Sums card counts for the abilities whose talent rarity matches rarityId. An ability
            // with no id is looked up as id 0.
            return userChest.Abilities.Where(a => _talentService.GetAbilityById(a.AbilityId.GetValueOrDefault(0)).Rarity.Id == rarityId).Sum(a => a.Cards);
        }

        public int CountTotalCards(UserChest userChest)
        {
            return userChest.Abilities.Sum(a => a.Cards);
        }

        /// <summary>
        /// Only resuming does anything; a pause leaves any running poll in place.
        /// </summary>
        private void GamePause(bool pause)
        {
            if (!pause)
            {  
                // Disposing the previous poll first keeps a single poll alive even if the game
                // resumes several times in a row.
                _checkConnectDisposable.Dispose();
                // Polls every 20 Update frames after resume until the client is back in the
                // Authenticated state, then stops itself so daily chests are re-announced exactly once
                // per resume.
                _checkConnectDisposable = Observable.IntervalFrame(20, FrameCountType.Update).Where((ok) => { return _networkManager.Client.State == Client.ClientState.Authenticated; }).Subscribe((_) =>
                {
                    Logger.Log<ChestManager>("Server connection checked");
                    // Disposing inside the callback stops the interval, so the daily check runs
                    // only on the first authenticated frame.
                    _checkConnectDisposable.Dispose();
                    CheckDailyChests();
                });
            }
        }

        public void Dispose()
        {
            // Stops any pending resume poll before the instance leaves the Ioc registry.
            _checkConnectDisposable.Dispose();
            Ioc.Unregister<ChestManager>();
        }
    }
}
