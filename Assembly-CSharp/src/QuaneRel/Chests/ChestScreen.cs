/*
 * Shows the player's chests as six slots in the scene and keeps them in step with the chest
 * manager. Configure must run first: it configures both managers, subscribes to the manager's
 * chest streams and the game-pause event, builds the slots, fills them from the user's chests,
 * places the daily-chest announcement billboard and starts random vibration. Each stream event
 * refreshes, creates or opens the chest in the slot given by its SlotIndex. A manual open runs the
 * collect popup, then the reward fly animation, then hides the chest and places the billboard
 * again. Destroy undoes Configure so that it can run again.
 */
namespace QuaneRel.Chests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ninject;
    using Ninject.Parameters;
    using UnityEngine;
    using UniRx;
    using UserInfo;
    using Db.Model.Entities;
    using Common.Shared;
    using EZData;
    using JetBrains.Annotations;
    using Talents;
    using Utils;
    using Slots;
    using Vector3 = UnityEngine.Vector3;

    public class ChestScreen : Context
    {
        /// <summary>
        /// Slots 0 to DAILY_CHESTS_OFFSET - 1 (0–3) take victory chests and the rest (4–5) take
        /// daily chests. ConfigureAnnounceBillboard treats index TOTAL_CHEST_SLOTS - 1 as the last
        /// daily slot.
        /// </summary>
        private const int TOTAL_CHEST_SLOTS = 6;
        private const int DAILY_CHESTS_OFFSET = 4;

        private readonly IKernel _kernel;

        private readonly ChestManager _chestManager;
        private readonly ChestVibrationHandler _chestVibrationHandler;

        private readonly ChestBillboardManager _chestBillboardManager;

        private readonly IGameCurrency _gameCurrency;

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// Indexed by UserChest.SlotIndex, so every lookup assumes 0 ≤ SlotIndex &lt; 6; an index
        /// outside that range throws ArgumentOutOfRangeException.
        /// </summary>
        private readonly List<ChestSlot> _chestSlotList = new List<ChestSlot>();

        private bool _hasSubscriptions;

        /// <summary>
        /// The chest whose reward animation is playing. It is kept after its slot is cleared so
        /// that HidePlayedChest can still hide it.
        /// </summary>
        private Chest _playingChest;

        /// <summary>
        /// The billboard last placed on a daily slot; CreateAnnounceBillboard reuses it while its
        /// Unity object is alive.
        /// </summary>
        private ChestBillboard _announceBillboard;

		private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
		public Property<bool> VisibleProperty => _privateVisibleProperty;

		[Inject]
		public TalentService TalentService { get; set; }

		/// <summary>
		/// Each injected popup or context is stored in the VariableContext field after it, and the
		/// property only reads and writes that Value; the members below repeat the pattern.
		/// </summary>
		[Inject]
		public VictoryChestPopup VictoryChestPopup
        {
			get { return VictoryChestPopupEzVariableContext.Value; }
			set { VictoryChestPopupEzVariableContext.Value = value; }
		}
		public readonly VariableContext<VictoryChestPopup> VictoryChestPopupEzVariableContext =
			new VariableContext<VictoryChestPopup>(null);

		[Inject]
		public UnlockChestPopup UnlockChestPopup
        {
			get { return UnlockChestPopupEzVariableContext.Value; }
			set { UnlockChestPopupEzVariableContext.Value = value; }
		}
		public readonly VariableContext<UnlockChestPopup> UnlockChestPopupEzVariableContext =
			new VariableContext<UnlockChestPopup>(null);

		[Inject]
		public CollectChestContentContext CollectChestContent
        {
			get { return CollectChestContentEzVariableContext.Value; }
			set { CollectChestContentEzVariableContext.Value = value; }
		}
		public readonly VariableContext<CollectChestContentContext> CollectChestContentEzVariableContext =
			new VariableContext<CollectChestContentContext>(null);

		[Inject]
		public ChestRewardAnimationContext ChestRewardAnimationHandler
        {
			get { return ChestRewardAnimationHandlerEzVariableContext.Value; }
			set { ChestRewardAnimationHandlerEzVariableContext.Value = value; }
		}
		public readonly VariableContext<ChestRewardAnimationContext> ChestRewardAnimationHandlerEzVariableContext =
			new VariableContext<ChestRewardAnimationContext>(null);

		public ChestScreen(IKernel kernel, ChestManager chestManager, ChestVibrationHandler chestVibrationHandler,
		                   IGameCurrency gameCurrency, ChestBillboardManager chestBillboardManager)
		{
			_kernel = kernel;
			_chestManager = chestManager;
			_chestVibrationHandler = chestVibrationHandler;
			_gameCurrency = gameCurrency;
			_chestBillboardManager = chestBillboardManager;
        }

		public void Configure()
		{
            _chestManager.Configure();
            _chestBillboardManager.Configure();

            // Unregistered again in Destroy.
            IoC.Ioc.Register(this);

			Subscribe();

			// Slots must exist before CreateChests, since CreateChest indexes _chestSlotList.
			// Chests must be placed before the billboard, which looks for an empty daily slot.
			CreateSlots();
            CreateChests();
            CreateAnnounceBillboard();

            _chestVibrationHandler.StartVibration();
		}

        private void Subscribe()
		{
			// Guards against double subscription if Configure runs twice; Destroy resets the flag.
			if (_hasSubscriptions) return;

            _chestManager.ChestCollected.Subscribe(ReceiveChest).AddTo(_disposables);
            _chestManager.ChestDetailsOpened.Subscribe(ChestPressed).AddTo(_disposables);
            _chestManager.ChestReloaded.Subscribe(ReloadChest).AddTo(_disposables);
            _chestManager.ChestOpened.Subscribe(ChestOpened).AddTo(_disposables);
            _chestManager.ChestUnlocking.Subscribe(ChestUnlocking).AddTo(_disposables);

            NetworkManager.Instance.OnGamePause+= GamePause;
            _hasSubscriptions = true;
		}

        private void CreateSlots()
        {
            // positions[i] and rotations[i] belong to slot i. Rotations are Euler angles in
            // degrees, which ChestSlot turns into a quaternion.
            Vector3[] positions = new Vector3[TOTAL_CHEST_SLOTS]
            {
                new Vector3(.653f, 0f, .856f),
                new Vector3(.295f, 0f, 1.065f),
                new Vector3(-.018f, 0f, 1.176f),
                new Vector3(-.313f, 0f, 1.147f),
                new Vector3(-.614f, 0f, .868f),
                new Vector3(-.906f, 0f, .517f)
            };

            Vector3[] rotations = new Vector3[TOTAL_CHEST_SLOTS]
            {
               new Vector3(0, 290, 0),
               new Vector3(0, 290, 0),
               new Vector3(0, 300 , 0),
               new Vector3(0, 325, 0),
               new Vector3(0, 13, 0),
               new Vector3(0, 4.1f, 0)
            };
            // The list is rebuilt, so each slot's index equals its loop index i.
            _chestSlotList.Clear();

            for (int i = 0; i < TOTAL_CHEST_SLOTS; i++)
            {
                // For example, i = 3 gives a Victorious slot and i = 4 a Daily one.
                IParameter chestTypeParameter = i < DAILY_CHESTS_OFFSET ? new ConstructorArgument("chestType", ChestType.Victorious) : new ConstructorArgument("chestType", ChestType.Daily);

                // Ninject matches these arguments to ChestSlot's constructor parameters by name,
                // so renaming position, rotation or chestType there breaks resolution.
                ChestSlot chestSlot = _kernel.Get<ChestSlot>(new ConstructorArgument("position", positions[i]),
                                                             new ConstructorArgument("rotation", rotations[i]),
                                                             chestTypeParameter);

                _chestSlotList.Add(chestSlot);
            }
        }

		private void CreateChests()
		{
			foreach (var chest in _chestManager.UserChests)
				CreateChest(chest);
		}

		private void ChestPressed(UserChest userChest)
		{
            SimpleLogger.Logger.Log<ChestScreen>("ShowUnlockChestPopup, chest id = " + userChest.Id + ", type = " + userChest.ChestType.Name, false);

			UnlockChestPopup.Show(userChest, false);
		}

		private void ChestOpened(UserChest userChest)
		{
			// Auto-opened chests go straight to the collect popup. A manual open is shown only
			// when the unlock popup is open on this same chest; otherwise the event is ignored
			// here.
			if (userChest.IsAutoOpened)
				ShowCollectChestContent(userChest);
			else if (UnlockChestPopup.Visible && UnlockChestPopup.Chest.Id == userChest.Id)
            {
				UnlockChestPopup.Close();
				ShowCollectChestContent(userChest);
			}
		}

		/// <summary>
		/// Plays the reward animation from the chest's slot, then clears the slot and opens the
		/// chest. HidePlayedChest hides the chest later, when the animation closes.
		/// </summary>
		private void ShowChestFlyAnimations(UserChest userChest)
		{
            _playingChest = GetChestFromSlot(userChest);

			var chestContentContext = new ChestContentContext(TalentService);
			chestContentContext.Configure(userChest, _gameCurrency.Soft.Value);

			// With no chest in the slot or no animation context, nothing else happens and the slot
			// is not cleared.
			if (_playingChest == null || ChestRewardAnimationHandler == null)
				return;

			// The animation starts 0.15 units above the chest's world position.
			ChestRewardAnimationHandler.Show(chestContentContext, _playingChest.Obj.transform.ToUnityTransform().position + .15f * Vector3.up);

			// Removing before adding keeps exactly one HidePlayedChest handler, even if this runs
			// again before the animation closes.
			ChestRewardAnimationHandler.VisibleProperty.OnChange -= HidePlayedChest;
			ChestRewardAnimationHandler.VisibleProperty.OnChange += HidePlayedChest;

			// The slot is cleared only after the animation has the chest's position. Only the
			// reference is dropped, so the chest object lives on until HidePlayedChest hides it.
			ClearSlotWhenChestOpened(userChest);
            _playingChest.Open(false);
        }

        private void HidePlayedChest()
        {
            // OnChange fires on both show and hide; only the hide is acted on.
            if (ChestRewardAnimationHandler.Visible)
                return;

            ChestRewardAnimationHandler.VisibleProperty.OnChange -= HidePlayedChest;

            if (_playingChest != null)
                _playingChest.Hide(true);

            // The slot just freed may be a daily one, so the billboard is placed again.
            CreateAnnounceBillboard();
        }

        private void ShowCollectChestContent(UserChest userChest)
        {
            SimpleLogger.Logger.Log<ChestScreen>("ShowCollectChestContent, chest id = " + userChest.Id + ", type = " + userChest.ChestType.Name, false);

			// Only manual opens chain to the fly animation when the popup closes; auto-opened
			// chests stop at the popup.
			if (!userChest.IsAutoOpened)
				CollectChestContent.VisibleProperty.OnChange += OnCollectChestPopupClosed;

            CollectChestContent.Show(userChest);
        }

        private void OnCollectChestPopupClosed()
        {
            if (CollectChestContent.Visible)
                return;

            CollectChestContent.VisibleProperty.OnChange -= OnCollectChestPopupClosed;
            // CollectChestContent.Chest is the chest the popup was shown for.
            ShowChestFlyAnimations(CollectChestContent.Chest);
        }

        /// <summary>
        /// Refreshes the chest's data and timer, drops it from the vibration pool and empties its
        /// slot, which restarts the slot's empty effect; the chest object itself is not destroyed.
        /// </summary>
        private void ClearSlotWhenChestOpened(UserChest userChest)
        {
            Chest chest = GetChestFromSlot(userChest);
            chest.SetData(userChest, _chestManager.GetChestStatus(userChest));
            chest.SetTimeTillAvailable(_chestManager.GetTimeTillChestAvailable(userChest));

            _chestVibrationHandler.RemoveChest(chest);
            GetChestSlot(userChest).RemoveChest();
        }

		private void ReloadChest(UserChest userChest)
		{
			SimpleLogger.Logger.Log<ChestScreen>("ReloadChest, chest id = " + userChest.Id + ", type = " + userChest.ChestType.Name, false);

			// Expects a chest already in the slot, since GetChestFromSlot returns null for an
			// empty one.
			GetChestFromSlot(userChest).SetData(userChest, _chestManager.GetChestStatus(userChest));
			GetChestFromSlot(userChest).SetTimeTillAvailable(_chestManager.GetTimeTillChestAvailable(userChest));
		}

		private void ReceiveChest(UserChest userChest)
		{
            SimpleLogger.Logger.Log<ChestScreen>("ReceiveChest, chest id = " + userChest.Id + ", type = " + userChest.ChestType.Name, false);

            CreateChest(userChest);

            // A daily chest placed in slot 4 or 5 destroys the free billboard there through
            // ChestSlot.SetChest. The billboard is therefore rebuilt and moved to the next empty
            // daily slot, if any.
            if (userChest.ChestType.IsDaily)
                CreateAnnounceBillboard();
        }

		/// <summary>
		/// Refreshes the slot's chest as ReloadChest does, then starts its unlocking.
		/// </summary>
		private void ChestUnlocking(UserChest userChest)
		{
            SimpleLogger.Logger.Log<ChestScreen>("ChestUnlocking, chest id = " + userChest.Id + ", type = " + userChest.ChestType.Name, false);

			Chest chest = GetChestFromSlot(userChest);

			chest.SetData(userChest, _chestManager.GetChestStatus(userChest));
			chest.SetTimeTillAvailable(_chestManager.GetTimeTillChestAvailable(userChest));

			chest.StartUnlocking();
		}

		private void CreateChest(UserChest userChest, bool manualSlotSet = false)
		{
            // A chest already in the slot stays, and a second chest with the same SlotIndex is
            // dropped.
            if (!_chestSlotList[userChest.SlotIndex].IsEmpty)
                return;

            // When full, the log shows status Availible whatever the chest's real status is.
            if (ChestCount >= _chestManager.TotalSlotCount)
            {
                LogChestCreation(userChest, manualSlotSet, ChestLockStatusType.Availible);
                return;
            }

            ChestLockStatusType status = _chestManager.GetChestStatus(userChest);

            LogChestCreation(userChest, manualSlotSet, status);

			var chest = _kernel.Get<Chest>(new ConstructorArgument("userChest", userChest));
			// Only an unlocking chest gets its countdown at creation.
			if (status == ChestLockStatusType.Unlocking)
				chest.SetTimeTillAvailable(_chestManager.GetTimeTillChestAvailable(userChest));

			// Added to the vibration pool before the slot checks, including when manualSlotSet
			// skips placement.
			_chestVibrationHandler.AddChest(chest);

			// With manualSlotSet true, the chest is not put into any slot here.
			if (manualSlotSet)
				return;

			SetChestToSlot(userChest.SlotIndex, chest);
		}

        private static void LogChestCreation(UserChest userChest, bool manualSlotSet, ChestLockStatusType status = ChestLockStatusType.Availible)
        {
            SimpleLogger.Logger.Log<ChestScreen>(string.Format("CreateChest, id {0}, name {1} manually {2}, status {3}", userChest.Id, userChest.ChestType.Name, manualSlotSet, status), false);
        }

        private void CreateAnnounceBillboard()
        {
            // Unity reports a destroyed object as null, so a billboard destroyed when a chest took
            // its slot is not reused. The cast throws InvalidCastException if Obj is not a
            // UnityGameObject.
            if (_announceBillboard != null && ((Uniject.Impl.UnityGameObject)_announceBillboard.Obj).obj != null)
            {
                ConfigureAnnounceBillboard(_announceBillboard);
                return;
            }

            // A new billboard is fetched only when a next daily chest exists.
            if (!_chestManager.HasNextDailyChest)
                return;

            var chestBillboard = _chestBillboardManager.GetAnouncementBillboard();
            ConfigureAnnounceBillboard(chestBillboard);
        }

        /// <summary>
        /// Places the billboard on the first empty daily slot (4, then 5), with a countdown to the
        /// next daily chest. With no next daily chest it is deactivated. With no empty daily slot
        /// it is neither placed nor remembered.
        /// </summary>
        private void ConfigureAnnounceBillboard(ChestBillboard chestBillboard)
        {
            if (!_chestManager.HasNextDailyChest)
            {
                chestBillboard.Deativate();
                return;
            }

            bool hasDaily = _chestManager.HasAnyDailyChest;

			// Uses server time; for example, next chest at 12:00 and server at 11:30 gives 30
			// minutes.
			TimeSpan timeTillNextDailyChest =
				_chestManager.NextDailyChestTime.Subtract(_chestManager.ServerTime);

			var currentScreenRatio = (float)ScreenRatio.Current;
            for (int i = 0; i < _chestSlotList.Count; i++)
            {
                ChestSlot chestSlot = _chestSlotList[i];

                if (chestSlot.ChestType != ChestType.Daily || !chestSlot.IsEmpty)
                    continue;

                // With no daily chests the text is centred; otherwise slot 4 aligns right and slot
                // 5 left.
                TextAnchor textAlign = !hasDaily ? TextAnchor.MiddleCenter : i != TOTAL_CHEST_SLOTS - 1 ? TextAnchor.MiddleRight : TextAnchor.MiddleLeft;

                chestBillboard.SetTimeTillNextChest(timeTillNextDailyChest, textAlign);

                // Shift along Vector3.left: 0.15 with no daily chests and -0.025 for slot 4. Slot
                // 5 gets 0 when the screen ratio is below 1.5 and 0.1 otherwise; for example, slot
                // 5 at ratio 1.78 moves 0.1 units toward -x.
                chestSlot.SetFreeBillboard(chestBillboard, hasDaily ? i != TOTAL_CHEST_SLOTS - 1 ? -0.025f :  currentScreenRatio < 1.5f ? 0f : 0.1f : 0.15f);

                _announceBillboard = chestBillboard;
                break;
            }
        }

        private void SetChestToSlot(int slotId, Chest chest)
        {
			ChestSlot chestSlot = _chestSlotList[slotId];

            if (!chestSlot.IsEmpty)
                return;

			// A chest goes only into a slot of its own kind; a mismatch leaves it unplaced.
			bool allowPlaceVictorious = chest.UserChest.ChestType.IsVictorious && chestSlot.ChestType == ChestType.Victorious;
			bool allowPlaceDaily = chest.UserChest.ChestType.IsDaily && chestSlot.ChestType == ChestType.Daily;

			if (!allowPlaceVictorious && !allowPlaceDaily)
				return;

			chestSlot.SetChest(chest);
		}

		/// <summary>
		/// Returns null when the slot is empty.
		/// </summary>
		public Chest GetChestFromSlot([NotNull] UserChest userChest)
		{
			return _chestSlotList[userChest.SlotIndex].Chest;
		}

		public ChestSlot GetChestSlot([NotNull] UserChest userChest)
		{
			return _chestSlotList[userChest.SlotIndex];
		}

        private int ChestCount
        {
            get { return _chestSlotList.Count(s => !s.IsEmpty); }
        }

        private void GamePause(bool pause)
		{
            // Recomputes the billboard and its countdown when the game resumes.
            if (!pause)
                CreateAnnounceBillboard();
		}

        /// <summary>
        /// Destroys every slot with its chest and billboard, disposes the stream subscriptions and
        /// detaches the handlers, so Configure can run again.
        /// </summary>
        public void Destroy()
        {
			_chestVibrationHandler.StopVibration();

			foreach (ChestSlot chestSlot in _chestSlotList)
                chestSlot.Destroy();

            _chestSlotList.Clear();

            _disposables.Clear();

			NetworkManager.Instance.OnGamePause -= GamePause;
			ChestRewardAnimationHandler.VisibleProperty.OnChange -= HidePlayedChest;
			IoC.Ioc.Unregister<ChestScreen>();

            _hasSubscriptions = false;
        }

		/// <summary>
		/// Return last filled chest slot.
		/// </summary>
		public ChestSlot GetChestSlotWithChest(bool includeDaily = false)
        {
            ChestSlot chestSlot = null;

            if (_chestSlotList.Count == 0)
                return null;

            // Scans back from the last slot; without includeDaily only Victorious slots count. For
            // example, with slots 1 and 5 filled, false gives slot 1 and true gives slot 5; no
            // match returns null.
            for (int i = _chestSlotList.Count - 1; i >= 0; i--)
            {
                ChestSlot chestSlotTemp = _chestSlotList[i];

                if (chestSlotTemp.IsEmpty)
                    continue;

                if (includeDaily)
                {
                    chestSlot = chestSlotTemp;
                    break;
                }

                if (chestSlotTemp.ChestType != ChestType.Victorious)
                    continue;

                chestSlot = chestSlotTemp;
                break;
            }

            return chestSlot;
        }
	}
}
