/*
 * Drives the lobby screen: it mirrors the server-side lobby (slots, invites, ready states, host)
 * into bindable properties and three player-slot views, and starts matches. Configure must be
 * called first, since it hooks the lobby-change event from which everything else follows. On each
 * new lobby it re-subscribes to that lobby's slot, invite, property and player-info events, and
 * each of those rebuilds the slots through InitializeSlots. Without a lobby the view falls back to
 * a solo layout where the local user fills slot 1. Battle creates a lobby when none exists,
 * confirms ready, requests a PVP game and opens the matching screen, retrying once after leaving
 * the lobby if the start fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EZData;
using Ninject;
using IoC;
using Analytics;
using UnityEngine;
using SimpleLogger;
using UniRx;
using UnityClient;
using UnityClient.Messaging;
using UnityClient.UI;
using QuaneRel.Chests;
using QuaneRel.Client.LobbyMatchmaking;
using QuaneRel.Db.Model.Entities;
using QuaneRel.InGame;
using QuaneRel.MasterServer.LobbyMatchmaking.Core;
using QuaneRel.Matching;
using QuaneRel.Shared;
using QuaneRel.MasterServer.LobbyMatchmaking.Core.Slots;
using Character = QuaneRel.Db.Model.Entities.Character;
using Core = QuaneRel.MasterServer.LobbyMatchmaking.Core.Core;
using Logger = SimpleLogger.Logger;
using User = QuaneRel.Db.Model.Entities.User;

namespace QuaneRel.Lobby
{
    /// <summary>
    /// Acts as the data context for the lobby UI. Each public bool or int is exposed both as a
    /// plain property and as its underlying Property, so UI bindings can observe the changes.
    /// </summary>
    public class LobbyContext : EZData.Context, IDisposable
    {
        /// <summary>
        /// Holds the subscriptions that watch the local user's nickname and selected character. It
        /// is cleared at the start of every slot rebuild, so the watches exist only from one
        /// InitializeDefaultSlots call until the next rebuild.
        /// </summary>
        private readonly CompositeDisposable _updateUserDisposables = new CompositeDisposable();
        private readonly INetworkManager _networkManager;
        private readonly DialogPopup _dialogPopup;
        private readonly IWindowsHandler _windowsHandler;
        private readonly TeamNotificationPopup _teamNotificationPopup;
        private readonly ConnectionContext _connectionContext;
        private readonly ChestScreen _chestScreen;
        private readonly AnalyticsManager _analytics;
        /// <summary>
        /// Mirrors PlayerSlot1..3 by index, so handlers that get a slot index can reach the
        /// matching view directly.
        /// </summary>
        private List<PlayerSlot> _uiSlots = new List<PlayerSlot>(3);
        private readonly MatchingScreenContext _matchingScreenContext;
        /// <summary>
        /// Set by the first failed match start and cleared by the next result, so a failure
        /// triggers only one leave-and-retry cycle.
        /// </summary>
        private bool _alreadyFailed;

        private readonly Property<bool> _privateIsHostProperty = new Property<bool>();

        public readonly VariableContext<PlayerSlot> PlayerSlot1EzVariableContext = new VariableContext<PlayerSlot>(null);
        public readonly VariableContext<PlayerSlot> PlayerSlot2EzVariableContext = new VariableContext<PlayerSlot>(null);
        public readonly VariableContext<PlayerSlot> PlayerSlot3EzVariableContext = new VariableContext<PlayerSlot>(null);

        /// <summary>
        /// Starts at 1, counting only the local player. Join and leave events then move it up or
        /// down by one.
        /// </summary>
        private readonly Property<int> _privatePlayerTotalAmountProperty = new Property<int>(1);
        private readonly Property<bool> _privateCancelAvailableProperty = new Property<bool>();
        /// <summary>
        /// Starts true, so the local player can press Battle before any lobby exists.
        /// </summary>
        private readonly Property<bool> _privateBattleAvailableProperty = new Property<bool>(true);
        private readonly Property<bool> _privateReadyAvailableProperty = new Property<bool>();
        private readonly Property<bool> _privateWaitingForOtherPlayersReadyProperty = new Property<bool>(false);
        private readonly Property<bool> _privateAdultProperty = new Property<bool>();

        public LobbyContext(
            INetworkManager networkManager,
            DialogPopup dialogPopup,
            IWindowsHandler windowsHandler,
            TeamNotificationPopup teamNotificationPopup,
            ConnectionContext connectionContext,
            ChestScreen chestScreen,
            AnalyticsManager analytics,
            MatchingScreenContext matchingScreenContext)
        {
            _networkManager = networkManager;
            _dialogPopup = dialogPopup;
            _windowsHandler = windowsHandler;
            _teamNotificationPopup = teamNotificationPopup;
            _connectionContext = connectionContext;
            _chestScreen = chestScreen;
            _analytics = analytics;
            _matchingScreenContext = matchingScreenContext;

            // Adult is the inverse of the stored under-age setting.
            Adult = !SettingsDataSerializer.Instance.SettingsData.UnderAge;

            // These three placeholders must be added before the injected PlayerSlot setters run,
            // because the setters assign _uiSlots[0..2] by index, and on an empty list that
            // assignment throws.
            _uiSlots.Add(null); //PlayerSlot1
            _uiSlots.Add(null); //PlayerSlot2
            _uiSlots.Add(null); //PlayerSlot3

            // Registers this instance with Ioc, and Dispose removes it.
            Ioc.Register(this);
        }

        /// <summary>
        /// Must be called once before lobby events can reach this context. No other member attaches
        /// the lobby-change handler.
        /// </summary>
        public void Configure()
        {
            _networkManager.Client.MasterService.LobbyService.CurrentLobbyChanged += CurrentLobbyChanged;
        }

        /// <summary>
        /// Handles both joining or switching lobbies and leaving one. A non-null NewValue rebuilds
        /// the slots and sets the buttons from host status. A kick or a null NewValue resets to the
        /// solo layout. A kick can arrive together with a non-null NewValue, in which case the
        /// slots are built and then reset to solo.
        /// </summary>
        void CurrentLobbyChanged(object sender, LobbyService.CurrentLobbyChangedArgs args)
        {
            if (args.NewValue != null)
            {
                // Detaching first, from the lobby the service currently holds, stops Subscribe
                // from adding a second copy of each handler to a lobby that already has them.
                Unsubscribe();
                Subscribe();

                InitializeSlots();

                IsHost = args.NewValue.Host.Id == _networkManager.Client.User.DbEntity.Id;
                Logger.Log<LobbyContext>($"CurrentLobbyChanged -> lobby state {args.NewValue.State}, you are host = {IsHost}");

                // The host gets only Battle. A guest gets only Ready, and Cancel appears once
                // ready is confirmed.
                if (IsHost)
                {
                    BattleAvailable = true;
                    CancelAvailable = ReadyAvailable = false;
                }
                else
                {
                    BattleAvailable = false;
                    CancelAvailable = false;
                    ReadyAvailable = true;
                }
            }

            if (args.WasKicked)
            {
                LobbyLeft(true);
                _dialogPopup.Init(() => true, DialogPopup.ButtonColor.BLUE);
                _dialogPopup.Show("You kicked",
                    "you have been kicked from the team", true);
            }
            else if (args.NewValue == null)
            {
                LobbyLeft(false);
            }
        }

        /// <summary>
        /// Restores the no-lobby state: the local user alone in slot 1, with only Battle enabled.
        /// </summary>
        private void LobbyLeft(bool wasKicked)
        {
            if (wasKicked)
                Logger.Log<LobbyContext>("LobbyLeft -> you have been kicked from lobby");
            else
                Logger.Log<LobbyContext>("LobbyLeft -> you left lobby");

            InitializeDefaultSlots();

            BattleAvailable = true;
            WaitingForOtherPlayersReady = ReadyAvailable = CancelAvailable = false;
        }

        /// <summary>
        /// True while the service holds a lobby. Many branches below use it to mean "in a team" as
        /// opposed to "solo".
        /// </summary>
        public bool IsInitialized => _networkManager.Client.MasterService.LobbyService.CurrentLobby != null;

        public void Initialize()
        {
            if (!IsInitialized)
                InitializeDefaultSlots();
        }

        /// <summary>
        /// Asks the server for a lobby and reports through callbacks. On success it subscribes to
        /// the new lobby's events before running successor. On failure, or an empty result, it
        /// releases the input blocker that Battle set, then runs failer.
        /// </summary>
        private void CreateLobby(Action successor = null, Action failer = null)
        {
            var createLobbyOperation = _networkManager.Client.MasterService.LobbyService.CreateLobby(3);

            createLobbyOperation.OnReceived += res =>
            {
                if (res.HasResult && res.Result)
                {
                    Subscribe();
                    successor?.Invoke();
                }
                else
                {
                    Logger.Log<LobbyContext>(Logger.Level.Error, "Lobby creating failed");
                    _connectionContext.InputBlocker = false;
                    failer?.Invoke();
                }
            };
        }

        /// <summary>
        /// Assumes CurrentLobby is non-null; callers use it only after a lobby change with a value,
        /// or after a successful create. Every handler attached here is detached in Unsubscribe, so
        /// the two lists must be kept in step.
        /// </summary>
        private void Subscribe()
        {
            _networkManager.Client.MasterService.LobbyService.CurrentLobby.Slots.PlayerPlaced += OnPlayerJoined;
            _networkManager.Client.MasterService.LobbyService.CurrentLobby.Slots.PlayerRemoved += OnPlayerLeft;
            _networkManager.Client.MasterService.LobbyService.CurrentLobby.Slots.SlotPlayerStateChanged += SlotPlayerStateChanged;

            _networkManager.Client.MasterService.LobbyService.CurrentLobby.Invites.InviteAdded += InviteAdded;
            _networkManager.Client.MasterService.LobbyService.CurrentLobby.Invites.InviteRemoved += InviteRemoved;

            _networkManager.Client.MasterService.LobbyService.CurrentLobby.PropertyChanged += CurrentLobby_PropertyChanged;

            _networkManager.Client.MasterService.LobbyService.CurrentLobby.PlayersTracking.NicknameChanged += PlayersTracking_PlayerInfoChanged;
            _networkManager.Client.MasterService.LobbyService.CurrentLobby.PlayersTracking.CharacterSelected += PlayersTracking_PlayerInfoChanged;
        }

        /// <summary>
        /// Nickname and character changes share this handler. It only re-applies the slot's user to
        /// the view with that index, and ignores indexes outside 0..2.
        /// </summary>
        private void PlayersTracking_PlayerInfoChanged(object sender, LobbySlot slot)
        {
            switch (slot.Index)
            {
                case 0: PlayerSlot1.SetUser(slot.PlacedUser); break;
                case 1: PlayerSlot2.SetUser(slot.PlacedUser); break;
                case 2: PlayerSlot3.SetUser(slot.PlacedUser); break;
            }

            Logger.Log<LobbyContext>($"PlayersTracking_NicknameChanged -> lobby slot {(int) slot.Index}, user nickname = {slot.PlacedUser.Nickname}, selected character {slot.PlacedUser.SelectedCharacter.Class.Name}");
        }

        /// <summary>
        /// Only guests react here. When the lobby state becomes DelegatedToMatchmaking, a guest
        /// opens the matching screen. The host opens it instead from StartMatchmaingHandler after
        /// its own start request succeeds.
        /// </summary>
        private void CurrentLobby_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            bool isGuest = _networkManager.Client.MasterService.LobbyService.CurrentLobby.Host.Id != _networkManager.Client.User.DbEntity.Id;

            if (isGuest)
            {
                if (e.PropertyName.Equals("State"))
                {
                    if (_networkManager.Client.MasterService.LobbyService.CurrentLobby.State == Core.LobbyStateEnum.DelegatedToMatchmaking)
                    {
                        Logger.Log<LobbyContext>($"CurrentLobby_PropertyChanged -> lobby state {Core.LobbyStateEnum.DelegatedToMatchmaking}");
                        _windowsHandler.ShowWindowByName(WindowType.MatchingScreen);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the solo layout. The two watches below poll the local user entity, and the
        /// IsInitialized filter means they refresh slot 1 only while no lobby exists. For example,
        /// a nickname change made after startup still updates slot 1 while solo.
        /// </summary>
        private void InitializeDefaultSlots()
        {
            _updateUserDisposables.Clear();

            //Nickname that has been set up not at initialization update
            _networkManager.Client.User.DbEntity
                .ObserveEveryValueChanged(u => u.Nickname)
                .Where(v => !IsInitialized)
                .Subscribe(_ => { PlayerSlot1.SetUser(_networkManager.Client.User.DbEntity); })
                .AddTo(_updateUserDisposables);

            //Character level that has been set up not at initialization update
            _networkManager.Client.User.DbEntity
                .ObserveEveryValueChanged(u => u.SelectedCharacter)
                .Where(v => !IsInitialized)
                .Subscribe(_ => PlayerSlot1.SetUser(_networkManager.Client.User.DbEntity))
                .AddTo(_updateUserDisposables);

            var playerId = _networkManager.Client.User.DbEntity.Id;
            // Builds a local-only slot at index 0. The local player is treated as both host and
            // local player, so slot 1 renders as the host's own slot.
            var slot = new LobbySlot(0, SlotMode.PlaceForPlayer, _networkManager.Client.User.DbEntity, SlotPlayerState.NotReadyYet);
            PlayerSlot1.Configure(slot, hostId: playerId, localPlayerId: playerId);

            PlayerSlot2.ConfigureAsEmpty();
            PlayerSlot3.ConfigureAsEmpty();
        }

        /// <summary>
        /// Rebuilds all three slot views from the lobby's slots and pending invites. It then works
        /// out whether the host is waiting for guests, and whether Battle is allowed. An empty slot
        /// list leaves the views as they were.
        /// </summary>
        private void InitializeSlots()
        {
            _updateUserDisposables.Clear();

            var slots = _networkManager.Client.MasterService.LobbyService.CurrentLobby.Slots.Slots;
            if (slots.Count == 0)
                return;

            var hostId = _networkManager.Client.MasterService.LobbyService.CurrentLobby.Host.Id;
            var playerId = _networkManager.Client.User.DbEntity.Id;

            // Invites fill the slots that have no valid player, in order, until they run out.
            // After that, the remaining slots are configured from the lobby slot as is. For
            // example, slots [host, null, null] with one invite A give: i=0 shows the host; i=1
            // shows A (j becomes 1); i=2 takes the Configure branch with a null slot, because j
            // equals the invite count.
            var invited = _networkManager.Client.MasterService.LobbyService.CurrentLobby.Invites.Invites.ToArray();
            int j = 0;

            for (int i = 0; i <= 2; i++)
            {
                if ((slots[i] != null && slots[i].PlacedUser.IsValid) || j == invited.Count())
                {
                    // The callback passed here resets the view to the solo layout through
                    // LobbyLeft(false).
                    _uiSlots[i].Configure(slots[i], localPlayerId: playerId, hostId: hostId, () => LobbyLeft(false));
                }
                else
                {
                    _uiSlots[i].ConfigureAsInvited(invited[j], localPlayerId: playerId, hostId: hostId);
                    j++;
                }
            }

            Logger.Log<LobbyContext>($"InitializeSlots, localPlayerId = {playerId}, hostId = {hostId}");

            IsHost = playerId == hostId;
            // The host waits when any occupied guest slot has a player state other than 0. Battle
            // is then disabled until every occupied guest slot is back at 0. For example, slot 2
            // occupied at state 0 and slot 3 empty gives Waiting false and Battle true. A guest
            // always gets false for both.
            WaitingForOtherPlayersReady = IsHost && (
                                              !PlayerSlot2.Empty && PlayerSlot2.PlayerState != 0 ||
                                              !PlayerSlot3.Empty && PlayerSlot3.PlayerState != 0);
            BattleAvailable = IsHost && !WaitingForOtherPlayersReady;

            Logger.Log<LobbyContext>($"InitializeSlots, WaitingForOtherPlayersReady = {WaitingForOtherPlayersReady}, BattleAvailable = {BattleAvailable}");
        }

        /// <summary>
        /// Updates one slot's ready state in place instead of doing a full rebuild, then recomputes
        /// the host's waiting and Battle flags the same way InitializeSlots does.
        /// </summary>
        private void SlotPlayerStateChanged(object sender, LobbySlots.SlotArgs args)
        {
            PlayerSlot slot = _uiSlots[args.Slot.Index];
            // The new state is copied only when the view's current state is within 0..2. For a
            // view in any other state, only the flags below are recomputed.
            if ((int) slot.PlayerState >= 0 && (int) slot.PlayerState <= 2)
            {
                slot.PlayerState = (int) args.Slot.PlayerState;
            }

            Logger.Log<LobbyContext>($"SlotPlayerStateChanged, slot index = {args.Slot.Index}, player state = {args.Slot.PlayerState}, {(int)args.Slot.PlayerState}");

            WaitingForOtherPlayersReady = IsHost && (
                                              !PlayerSlot2.Empty && PlayerSlot2.PlayerState != 0 ||
                                              !PlayerSlot3.Empty && PlayerSlot3.PlayerState != 0);
            BattleAvailable = IsHost && !WaitingForOtherPlayersReady;

            Logger.Log<LobbyContext>($"SlotPlayerStateChanged, WaitingForOtherPlayersReady = {WaitingForOtherPlayersReady}, BattleAvailable = {BattleAvailable}");
        }

        /// <summary>
        /// Counts the join, then rebuilds every slot rather than patching the single slot named in
        /// the event.
        /// </summary>
        private void OnPlayerJoined(object sender, LobbySlots.SlotArgs args)
        {
            Logger.Log<LobbyContext>(
                $"OnPlayerJoined -> user {args.Slot.PlacedUser.Nickname} joined in slot {args.Slot.Index}");
            PlayerTotalAmount++;

            InitializeSlots();
        }

        /// <summary>
        /// Mirrors OnPlayerJoined. PlayerTotalAmount relies on each join and leave event arriving
        /// exactly once.
        /// </summary>
        private void OnPlayerLeft(object sender, LobbySlots.PlayerRemovedSlotArgs args)
        {
            Logger.Log<LobbyContext>(
                $"OnPlayerRemoved -> user {args.Slot.PlacedUser.Nickname} removed from slot {args.Slot.Index}");
            PlayerTotalAmount--;

            InitializeSlots();
        }

        /// <summary>
        /// Rebuilds the slots so the invitee shows in a free slot, and queues a team notification
        /// naming the invited user.
        /// </summary>
        private void InviteAdded(object sender, EventArg<User.PublishedInfo> args)
        {
            Logger.Log<LobbyContext>($"InviteAdded -> user " + args.Data.Nickname);

            InitializeSlots();
            _teamNotificationPopup.AddNotificationToQueue(args.Data, TeamNotificationPopup.TeamNotificationType.UserInvited);
        }

        private void InviteRemoved(object sender, LobbyInvites.InviteRemovedArgs args)
        {
            Logger.Log<LobbyContext>($"InviteRemoved -> user " + args.User.Nickname);

            InitializeSlots();
        }

        /// <summary>
        /// Sends a ready confirmation. Only a successful reply swaps the Ready button for Cancel. A
        /// failure is logged and leaves both buttons as they were.
        /// </summary>
        public void Ready()
        {
            var res = _networkManager.Client.MasterService.LobbyService.ConfirmReady();

            res.OnReceived += res1 =>
            {
                if (res1.HasResult && res1.Result)
                {
                    Logger.Log<LobbyContext>("Ready -> ConfirmReady successfull");
                    ReadyAvailable = false;
                    CancelAvailable = true;
                }
                else
                {
                    Logger.Log<LobbyContext>(Logger.Level.Error, "Ready -> ConfirmReady failed");
                }
            };
        }

        /// <summary>
        /// The reverse of Ready. On success, Ready becomes available again and Cancel is hidden.
        /// </summary>
        public void CancelReady()
        {
            var res = _networkManager.Client.MasterService.LobbyService.CancelReady();

            res.OnReceived += res1 =>
            {
                if (res1.HasResult && res1.Result)
                {
                    Logger.Log<LobbyContext>("CancelReady -> CancelReady successfull");
                    ReadyAvailable = true;
                    CancelAvailable = false;
                }
                else
                {
                    Logger.Log<LobbyContext>(Logger.Level.Error, "CancelReady -> CancelReady failed");
                }
            };
        }

        /// <summary>
        /// Blocks input for the whole start sequence. Each failure path below releases the block;
        /// success leaves it set while the matching screen opens. When no lobby exists, a lobby is
        /// created first and matchmaking continues only if that succeeds.
        /// </summary>
        public void Battle()
        {
            _connectionContext.InputBlocker = true;
            MessageBus.Global.Post(this, new BattleButtonTapMessage());
            if (!IsInitialized)
            {
                CreateLobby(StartMatchmakingAsHost);
            }
            else
            {
                StartMatchmakingAsHost();
            }
        }

        /// <summary>
        /// The host confirms ready before requesting the game. A failed confirmation stops here and
        /// releases input without calling the start handler.
        /// </summary>
        void StartMatchmakingAsHost()
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.ClickFight, SoundPriority.High, true);
            LobbyService lobbyService = _networkManager.Client.MasterService.LobbyService;
            lobbyService.ConfirmReady().OnReceived += res =>
            {
                if (res.HasResult && res.Result)
                {
                    // Requests a PVP game with its second argument set to false, and sends the
                    // outcome to the shared start handler.
                    _networkManager.Client.MasterService.GetStartGame(GameMode.PVP, false).OnReceived += res1 => { StartMatchmaingHandler(res1.HasResult && res1.Result); };
                }
                else
                {
                    Logger.Log<LobbyContext>(Logger.Level.Error, "Battle -> StartMatchmaking failed");
                    _connectionContext.InputBlocker = false;
                }
            };
        }

        public void StartTutorialMatch()
        {
            StartTutorialMatchLobby();
        }

        /// <summary>
        /// Sets instant loading before sending the request, so the flag is already in place when
        /// the matching screen opens on success.
        /// </summary>
        void StartTutorialMatchLobby()
        {
            _matchingScreenContext.InstantLoading = true;
            _networkManager.Client.MasterService.StartGame(new[] { GameMode.Tutorial }, null, false).OnReceived += res1 =>
            {
                StartMatchmaingHandler(res1.HasResult && res1.Result);
            };
        }

        void ShowTutorialDebugInfo(bool result)
        {
            StartMatchmaingHandler(result);
            UnityEngine.Debug.LogFormat("StartTutorialMatch - Tutorial Match Started, result: {0}", result);
        }

        /// <summary>
        /// A success closes the chest-unlock popup, records the press-battle analytics event only
        /// when in a lobby, and opens the matching screen. On a first failure it leaves the lobby
        /// and calls Battle again, which creates a new lobby. A second consecutive failure stops
        /// retrying and releases input.
        /// </summary>
        void StartMatchmaingHandler(bool success)
        {
            if (success)
            {
                _alreadyFailed = false;
                Logger.Log<LobbyContext>("Battle -> StartMatchmaking successfull");

                _chestScreen.UnlockChestPopup.Close();
                if (IsInitialized)
                {
                    _analytics.MatchEvent.PressBattle();
                }

                _windowsHandler.ShowWindowByName(WindowType.MatchingScreen);
            }
            else
            {
                Logger.Log<LobbyContext>(Logger.Level.Error, "Battle -> StartMatchmaking failed");
                if (_alreadyFailed)
                {
                    _connectionContext.InputBlocker = false;
                    _alreadyFailed = false;
                }
                else
                {
                    _alreadyFailed = true;
                    _networkManager.LeaveLobby(Battle);
                }
            }
        }

        /// <summary>
        /// Does nothing without a current lobby. The handlers are detached from whatever lobby the
        /// service holds now, so it must run before the service's lobby reference moves on, or the
        /// old lobby keeps its handlers.
        /// </summary>
        private void Unsubscribe()
        {
            if (_networkManager.Client.MasterService.LobbyService.CurrentLobby != null)
            {
                _networkManager.Client.MasterService.LobbyService.CurrentLobby.Slots.PlayerPlaced -= OnPlayerJoined;
                _networkManager.Client.MasterService.LobbyService.CurrentLobby.Slots.PlayerRemoved -= OnPlayerLeft;
                _networkManager.Client.MasterService.LobbyService.CurrentLobby.Slots.SlotPlayerStateChanged -= SlotPlayerStateChanged;

                _networkManager.Client.MasterService.LobbyService.CurrentLobby.Invites.InviteAdded -= InviteAdded;
                _networkManager.Client.MasterService.LobbyService.CurrentLobby.Invites.InviteRemoved -= InviteRemoved;

                _networkManager.Client.MasterService.LobbyService.CurrentLobby.PropertyChanged -= CurrentLobby_PropertyChanged;

                _networkManager.Client.MasterService.LobbyService.CurrentLobby.PlayersTracking.NicknameChanged -= PlayersTracking_PlayerInfoChanged;
                _networkManager.Client.MasterService.LobbyService.CurrentLobby.PlayersTracking.CharacterSelected -= PlayersTracking_PlayerInfoChanged;
            }
        }

        /// <summary>
        /// Unregisters from Ioc, detaches the lobby events and empties the slot index list. The
        /// Configure subscription and the user watches are left attached.
        /// </summary>
        public void Dispose()
        {
            Ioc.Unregister<LobbyContext>();

            Unsubscribe();
            _uiSlots.Clear();
        }

        public Property<bool> IsHostProperty => _privateIsHostProperty;
        public bool IsHost
        {
            get => IsHostProperty.GetValue();
            set => IsHostProperty.SetValue(value);
        }
        /// <summary>
        /// Property-injected by Ninject. Each setter also stores the view in _uiSlots at its index,
        /// which keeps the index-based handlers pointing at the same object the UI binds to.
        /// </summary>
        [Inject]
        public PlayerSlot PlayerSlot1
        {
            get => PlayerSlot1EzVariableContext.Value;
            set
            {
                PlayerSlot1EzVariableContext.Value = value;
                _uiSlots[0] = value;
            }
        }
        [Inject]
        public PlayerSlot PlayerSlot2
        {
            get => PlayerSlot2EzVariableContext.Value;
            set
            {
                PlayerSlot2EzVariableContext.Value = value;
                _uiSlots[1] = value;
            }
        }
        [Inject]
        public PlayerSlot PlayerSlot3
        {
            get => PlayerSlot3EzVariableContext.Value;
            set
            {
                PlayerSlot3EzVariableContext.Value = value;
                _uiSlots[2] = value;
            }
        }
        public Property<int> PlayerTotalAmountProperty => _privatePlayerTotalAmountProperty;
        public int PlayerTotalAmount
        {
            get => PlayerTotalAmountProperty.GetValue();
            set => PlayerTotalAmountProperty.SetValue(value);
        }
        public Property<bool> CancelAvailableProperty => _privateCancelAvailableProperty;
        public bool CancelAvailable
        {
            get => CancelAvailableProperty.GetValue();
            set => CancelAvailableProperty.SetValue(value);
        }
        public Property<bool> BattleAvailableProperty => _privateBattleAvailableProperty;
        public bool BattleAvailable
        {
            get => BattleAvailableProperty.GetValue();
            set => BattleAvailableProperty.SetValue(value);
        }
        public Property<bool> ReadyAvailableProperty => _privateReadyAvailableProperty;
        public bool ReadyAvailable
        {
            get => ReadyAvailableProperty.GetValue();
            set => ReadyAvailableProperty.SetValue(value);
        }
        public Property<bool> WaitingForOtherPlayersReadyProperty => _privateWaitingForOtherPlayersReadyProperty;
        public bool WaitingForOtherPlayersReady
        {
            get => WaitingForOtherPlayersReadyProperty.GetValue();
            set => WaitingForOtherPlayersReadyProperty.SetValue(value);
        }
        public Property<bool> AdultProperty => _privateAdultProperty;
        public bool Adult
        {
            get => AdultProperty.GetValue();
            set => AdultProperty.SetValue(value);
        }
    }
}
