/*
 * Backs the popup that previews a chest before it is opened: its lock state, remaining unlock
 * time, hard-currency open price and the guaranteed loot for the player's tier. The constructor
 * subscribes to the chest manager's unlocking, reloaded and opened streams and to the hard
 * balance, then registers the instance with Ioc; Dispose undoes both. Show and both SetData
 * overloads go through InnerSetData, which rebuilds the content rows and restarts the countdown.
 * The action methods forward the current Chest id to ChestManager.
 */
using System;
using System.Linq;
using EZData;
using IoC;
using QuaneRel.Db.Model.Entities;
using QuaneRel.InGame;
using QuaneRel.UI.Menu.Tiers;
using QuaneRel.UserInfo;
using QuaneRel.Utils;
using UniRx;
using UnityClient;
using UnityClient.Messaging;
using UnityClient.UI;
using UnityEngine;

namespace QuaneRel.Chests
{
    public class UnlockChestPopup : EZData.Context, IDisposable, IVisibleProperty
    {
		private readonly INetworkManager _networkManager;
		private readonly IGameCurrency _gameCurrency;
		private readonly ChestManager _chestManager;
        private readonly TierManager _tierManager;

	    /// <summary>
	    /// Holds the constructor's stream subscriptions; the countdown is tracked separately in
	    /// _remainUnlockTimeDisposable so it can be replaced per chest.
	    /// </summary>
	    private readonly CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// Starts as Disposable.Empty so the first InnerSetData can dispose it unconditionally.
        /// </summary>
        private IDisposable _remainUnlockTimeDisposable = Disposable.Empty;

        /// <summary>
        /// Remaining unlock time, sampled once from the server clock and then reduced by one second
        /// per tick.
        /// </summary>
        private TimeSpan _leftTime;

        private const int REWARD_TYPE_AMOUNT = 3;

        public UnlockChestPopup(INetworkManager networkManager, IGameCurrency gameCurrency, ChestManager chestManager,TierManager tierManager)
        {
            _networkManager = networkManager;
            _gameCurrency = gameCurrency;
            _chestManager = chestManager;
            _tierManager = tierManager;

            // Because this runs in the constructor, chest events refresh the popup data from
            // creation until Dispose, whether or not the popup is visible.
            Subscribe();

            Ioc.Register(this);
        }

	    private void Subscribe()
	    {
		    // The method group picks the single-argument SetData, so refreshes from these streams
		    // always pass chestAvailable = false.
		    _chestManager.ChestUnlocking.Subscribe(SetData).AddTo(_disposables);
            _chestManager.ChestReloaded.Subscribe(SetData).AddTo(_disposables);
            // When a chest is opened, only UnlockForbidden is cleared and the other fields keep
            // their values.
            _chestManager.ChestOpened.Subscribe(ChestOpened).AddTo(_disposables);

		    _gameCurrency.Hard.Subscribe(currency =>
			    {
				    CrystalsAmount = currency;
			    })
			    .AddTo(_disposables);

            // Also copies the current balance directly, so the field is set whether or not the
            // subscription emits at once.
            CrystalsAmount = _gameCurrency.Hard.Value;
	    }

	    public UserChest Chest { get; private set; }

	    public void SetData(UserChest userChest)
        {
            InnerSetData(userChest);
        }

        public void SetData(UserChest userChest, bool chestAvailable)
        {
            InnerSetData(userChest, chestAvailable);
        }

        private void InnerSetData(UserChest userChest, bool chestAvailable=false)
        {
            // Clearing first keeps the row collections from growing on repeated refreshes; SetLoot
            // and SetTalentsPerRarity rely on them being empty.
            ClearData();

            Chest = userChest;

            // Auto-opened chests, and calls passing chestAvailable = true, get status 0; otherwise
            // the chest manager decides.
            var isOpenActive = userChest.IsAutoOpened ? true : chestAvailable;
            ChestLockStatus = isOpenActive ? 0 : (int)(_chestManager.GetChestStatus(Chest));
            OpenPriceForCrystals = userChest.ChestType.GoldToOpen;

            ChestTypeStr = this.Chest.ChestType.Name + " chest";
            CrystalsAmount = _gameCurrency.Hard.Value;
            ChestType = Chest.ChestType.Id;
            // Unlocking is blocked only for a chest in the Available state while the chest manager
            // reports some chest unlocking.
            UnlockForbidden = ChestLockStatus == (int)ChestStatus.Available 
                            && _chestManager.IsAnyChestUnlocking;


            // The previous countdown is disposed before the new state is chosen, so switching
            // chests does not leave two timers writing RemainTime.
            _remainUnlockTimeDisposable.Dispose();
            if (ChestLockStatus == (int)ChestStatus.Available)
            {
                // An Available chest shows its full open duration; for example, TimeToOpenH = 3
                // becomes a 3-hour span formatted by TimerUtils.
                RemainTime = TimerUtils.CovertTimeSpanToString(TimeSpan.FromHours(userChest.ChestType.TimeToOpenH));
            }
            // A Locked chest gets a countdown from TimeLock minus the server's UTC now; for
            // example, a lock ending 90 minutes ahead starts at 90 minutes and then loses one
            // second per tick.
            if (ChestLockStatus == (int)ChestStatus.Locked) // сундук закрыт. 
        	{
	            var ltime = userChest.TimeLock.Value - _networkManager.Client.ServerUtcNow;
                _leftTime = ltime;
                RemainTime = TimerUtils.CovertTimeSpanToString(_leftTime);
                // Each tick decrements the cached span instead of re-reading the server clock.
                _remainUnlockTimeDisposable = Observable.Interval(TimeSpan.FromMilliseconds(1000)).Subscribe(_ =>
                {
                    _leftTime -= TimeSpan.FromSeconds(1);
		            RemainTime = TimerUtils.CovertTimeSpanToString(_leftTime);
                });
            }

            
            SetLoot();
	        
	        SimpleLogger.Logger.Log<UnlockChestPopup>("Chest type = " + Chest.ChestType.Name+ "ChestLockStatus = " + ChestLockStatus);
        }

        private void SetLoot()
        {
            int curIndex = 0;
            int tier = _tierManager.GetPlayerCurrentTier();
            // The currency range and card count depend on both the chest type and the player's
            // current tier.
            ChestGuaranteesContext content = new ChestGuaranteesContext(Chest.ChestType, tier);

            // Exactly two rows are added, index 0 for the coin range and index 1 for the card
            // count; curIndex addresses the row just added, which holds only because ClearData
            // emptied ChestContents.
            ChestContents.Add(new UnlockChestContentContext());
            ChestContents.GetItem(curIndex).ConfigureForCoins(content.MinCurrency, content.MaxCurrency);
            curIndex++;
            ChestContents.Add(new UnlockChestContentContext());
            ChestContents.GetItem(curIndex).ConfigureForTalents(content.CardsCount);

            SetTalentsPerRarity();
        }

        private void SetTalentsPerRarity()
        {
            int tier = _tierManager.GetPlayerCurrentTier();
            // Guaranteed slots are key/value pairs: each key becomes a rarity name through the
            // tier manager, and each value becomes that row's multiplier.
            var slots = _tierManager.GetChestTier(Chest.ChestType, tier).ChestGuaranteedSlots;
            var cardsCount =  Enumerable.ToList(slots);
            // Each slot adds one row at index i; for example, slots {a: 2, b: 1} produce rows 'x2'
            // and 'x1' with icons for the rarities of a and b, in enumeration order.
            for (int i = 0; i < cardsCount.Count; i++)
            {
                ChestTalentsContents.Add(new UnlockChestContentContext());
                ChestTalentsContents.GetItem(i).ConfigureForMultiplyTalent(cardsCount[i].Value,_tierManager.GetAbilityRarity(cardsCount[i].Key).Name);
            }
        }

        /// <summary>
        /// Data is set before Visible so the view opens on the new chest, and the open message is
        /// posted last.
        /// </summary>
        public void Show(UserChest userChest, bool chestAvaiblable = false)
        {
            SetData(userChest, chestAvaiblable);
            Visible = true;

            ((IMessageBusPoster)MessageBus.Global).Post(this, new UnlockChestPopupOpenMessage());
        }

        private void ClearData()
        {
            ChestContents.Clear();
            ChestTalentsContents.Clear();
        }

        /// <summary>
        /// Close hides the popup and clears the rows but keeps Chest as it was.
        /// </summary>
        public void Close()
        {
            ClearData();
            Visible = false;
        }

        private void ChestOpened(UserChest userChest)
        {
            UnlockForbidden = false;
        }

        public void StartUnlocking()
        {
            SimpleLogger.Logger.Log<UnlockChestPopup>("StartUnlocking -> chest id = " + Chest.Id + ", type = " + Chest.ChestType.Name);
            // This method updates no popup fields itself; any refresh arrives through the stream
            // subscriptions.
            _chestManager.StartUnlocking(Chest.Id);
        }

        public void Open()
        {
            SimpleLogger.Logger.Log<UnlockChestPopup>("Open -> chest id = " + Chest.Id + ", type = " +  Chest.ChestType.Name);
            // Passes false here, while OpenForCrystals passes true for the same chest id.
            _chestManager.OpenChest(Chest.Id, false);
        }

        public void OpenForCrystals()
        {
            // The balance check result appears only in the log line; OpenChest is called either
            // way.
            var hasCrystals = _gameCurrency.HasEnough(Currency.Gold, Chest.ChestType.GoldToOpen);
            SimpleLogger.Logger.Log<UnlockChestPopup>("OpenForCrystals -> chest id = " + Chest.Id + ", type = " + Chest.ChestType.Name + ", has crystals = " + hasCrystals);
            _chestManager.OpenChest(Chest.Id, true);
        }

        public void Dispose()
        {
            // Stops the four constructor subscriptions, then removes this instance from Ioc.
            _disposables.Dispose();

            Ioc.Unregister<UnlockChestPopup>();
        }

        public string ChestTypeStr
        {
            get { return ChestTypeStrProperty.GetValue(); }
            set { ChestTypeStrProperty.SetValue(value); }
        }

        private readonly Property<string> _privateChestTypeStrProperty = new Property<string>();
        public Property<string> ChestTypeStrProperty { get { return _privateChestTypeStrProperty; } }

        public Sprite ChestIcon
        {
            get { return ChestIconProperty.GetValue(); }
            set { ChestIconProperty.SetValue(value); }
        }

        private readonly Property<Sprite> _privateChestIconProperty = new Property<Sprite>();
        public Property<Sprite> ChestIconProperty { get { return _privateChestIconProperty; } }

        /// <summary>
        /// Holds a ChestStatus as an int, forced to 0 for auto-opened or caller-available chests;
        /// InnerSetData compares it with ChestStatus.Available and ChestStatus.Locked.
        /// </summary>
        public int ChestLockStatus
        {
            get { return ChestLockStatusProperty.GetValue(); }
            set { ChestLockStatusProperty.SetValue(value); }
        }

        private readonly Property<int> _privateChestLockStatusProperty = new Property<int>();
        public Property<int> ChestLockStatusProperty { get { return _privateChestLockStatusProperty; } }

        public string RemainTime
        {
            get { return RemainTimeProperty.GetValue(); }
            set { RemainTimeProperty.SetValue(value); }
        }

        private readonly Property<string> _privateRemainTimeProperty = new Property<string>();
        public Property<string> RemainTimeProperty { get { return _privateRemainTimeProperty; } }

        /// <summary>
        /// Taken from ChestType.GoldToOpen, the same amount OpenForCrystals checks against
        /// Currency.Gold.
        /// </summary>
        public int OpenPriceForCrystals
        {
            get { return OpenPriceForCrystalsProperty.GetValue(); }
            set { OpenPriceForCrystalsProperty.SetValue(value); }
        }

        private readonly Property<int> _privateOpenPriceForCrystalsProperty = new Property<int>();
        public Property<int> OpenPriceForCrystalsProperty { get { return _privateOpenPriceForCrystalsProperty; } }

        /// <summary>
        /// Holds the two fixed rows built by SetLoot: the coin range, then the card count.
        /// </summary>
        private readonly Collection<UnlockChestContentContext> _privateChestContents = new Collection<UnlockChestContentContext>();
        public Collection<UnlockChestContentContext> ChestContents { get { return _privateChestContents; } }

        /// <summary>
        /// Holds one row per guaranteed slot, filled by SetTalentsPerRarity.
        /// </summary>
        private readonly Collection<UnlockChestContentContext> _privateChestTalentsContents = new Collection<UnlockChestContentContext>();
        public Collection<UnlockChestContentContext> ChestTalentsContents { get { return _privateChestTalentsContents; } }

        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

        public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }

        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }

        /// <summary>
        /// Kept in step with the hard balance by the constructor subscription and refreshed again
        /// in each InnerSetData.
        /// </summary>
        public int CrystalsAmount
        {
            get { return CrystalsAmountProperty.GetValue(); }
            set { CrystalsAmountProperty.SetValue(value); }
        }

        private readonly Property<int> _privateCrystalsAmountProperty = new Property<int>();

        public Property<int> CrystalsAmountProperty { get { return _privateCrystalsAmountProperty; } }

        public int ChestType
        {
            get { return ChestTypeProperty.GetValue(); }
            set { ChestTypeProperty.SetValue(value); }
        }

        private readonly Property<int> _privateChestTypeProperty = new Property<int>();
        public Property<int> ChestTypeProperty { get { return _privateChestTypeProperty; } }

        public bool UnlockForbidden
        {
            get { return UnlockForbiddenProperty.GetValue(); }
            set { UnlockForbiddenProperty.SetValue(value); }
        }

        private readonly Property<bool> _privateUnlockForbiddenProperty = new Property<bool>();
        public Property<bool> UnlockForbiddenProperty { get { return _privateUnlockForbiddenProperty; } }
    }
}
