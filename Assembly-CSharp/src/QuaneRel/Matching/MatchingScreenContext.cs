/*
 * Drives a matchmaking screen through four title states (searching, found, matchmaking, loading)
 * held in `_states`. Showing the screen resets the states to their head, subscribes to network
 * client events and fills six player places from lobby slots and player add/remove events. When
 * the client reaches Joined, it shows randomized ratings and advances a state. A game-start
 * request advances again, and a three-second timer then reaches loading, which starts the match.
 * Hiding the screen unsubscribes and resets everything, and `Drop` cancels or leaves the lobby,
 * then returns to the menu.
 */
using System.Linq;
using UniRx;

namespace QuaneRel.Matching {
	public class MatchingScreenContext : EZData.Context, Ninject.IInitializable, System.IDisposable {
		const string SHEET = "localization";
		const string MATCHMAKING_SEARCHING = "MATCHMAKING_SEARCHING";
		const string MATCHMAKING_FOUND = "MATCHMAKING_FOUND";
		const string MATCHMAKING_MATCHMAKING = "MATCHMAKING_MATCHMAKING";
		const string MATCHMAKING_LOADING = "MATCHMAKING_LOADING";

		/// <summary>
		/// The team count is how many lobby slots are read when searching starts; the room count is
		/// how many places every loop resets or updates.
		/// </summary>
		const int MAX_PLAYERS_IN_TEAM = 3;
		const int MAX_PLAYERS_IN_ROOM = 6;

		/// <summary>
		/// Entries reported by PlayerAdded, kept at most one per RoomSlot; they feed the
		/// minimum-rating calculation and the analytics event.
		/// </summary>
		readonly System.Collections.Generic.List<QuaneRel.Events.Master.MatchingRoomPlayersEvent.Element> _players;
		/// <summary>
		/// Filled by Initialize in the order Place1 to Place6, so a RoomSlot value indexes straight
		/// into this list.
		/// </summary>
		readonly System.Collections.Generic.List<MatchingPlayerContext> _playerPlaces;
		readonly UnityClient.INetworkManager _networkManager;
		readonly UnityClient.UI.IWindowsHandler _windowsHandler;
		readonly global::ConnectionContext _connectionContext;
		readonly Analytics.AnalyticsManager _analytics;
		readonly UnityClient.Management.IApplicationStateConteroller _stateConteroller;

		/// <summary>
		/// Half-width of the displayed rating window built in OnStateChangedHandler.
		/// </summary>
		public int RATING_GAP = 75;
		/// <summary>
		/// Null until Configure runs from Initialize.
		/// </summary>
		QuaneRel.Collections.ReactiveForwardLinkedList<string> _states;
		/// <summary>
		/// These start as Disposable.Empty, so disposing one before it is assigned does nothing.
		/// </summary>
		System.IDisposable _droppingDisposable = UniRx.Disposable.Empty;
		System.IDisposable _mapAppearDisposable = UniRx.Disposable.Empty;
		System.IDisposable _statusDisposable = UniRx.Disposable.Empty;
		/// <summary>
		/// Holds the state-driven subscriptions from Configure; only Dispose releases them, so they
		/// survive hiding and reshowing.
		/// </summary>
		readonly UniRx.CompositeDisposable _disposable = new UniRx.CompositeDisposable();
		System.IDisposable _timerDisposable = UniRx.Disposable.Empty;

		public MatchingScreenContext(
				UnityClient.INetworkManager networkManager, 
				UnityClient.UI.IWindowsHandler windowsHandler, 
				ConnectionContext connectionContext,
				Analytics.AnalyticsManager analytics,
				UnityClient.Management.IApplicationStateConteroller stateConteroller) {
			this._networkManager = networkManager;
			this._windowsHandler = windowsHandler;
			this._connectionContext = connectionContext;
			this._analytics = analytics;
			this._stateConteroller = stateConteroller;
			
			this._players = new System.Collections.Generic.List<QuaneRel.Events.Master.MatchingRoomPlayersEvent.Element>();
			this._playerPlaces = new System.Collections.Generic.List<MatchingPlayerContext>();
			
			// VisibilityHandler uses _states and _playerPlaces, which Initialize sets up, so
			// Initialize must run before Visible first becomes true.
			VisibleProperty.OnChange += this.VisibilityHandler;
			IoC.Ioc.Register(this);
		}

		/// <summary>
		/// The six place contexts arrive by property injection; Initialize reads them after
		/// injection, so all six must be set by then.
		/// </summary>
		public readonly EZData.VariableContext<MatchingPlayerContext> MatchingPlayerPlace1EzVariableContext = new EZData.VariableContext<MatchingPlayerContext>(null);

		[Ninject.Inject]
		public MatchingPlayerContext MatchingPlayerPlace1 {
			get {
				return MatchingPlayerPlace1EzVariableContext.Value;
			}
			set {
				MatchingPlayerPlace1EzVariableContext.Value = value;
			}
		}

		public readonly EZData.VariableContext<MatchingPlayerContext> MatchingPlayerPlace2EzVariableContext = new EZData.VariableContext<MatchingPlayerContext>(null);

		[Ninject.Inject]
		public MatchingPlayerContext MatchingPlayerPlace2 {
			get {
				return MatchingPlayerPlace2EzVariableContext.Value;
			}
			set {
				MatchingPlayerPlace2EzVariableContext.Value = value;
			}
		}

		public readonly EZData.VariableContext<MatchingPlayerContext> MatchingPlayerPlace3EzVariableContext = new EZData.VariableContext<MatchingPlayerContext>(null);

		[Ninject.Inject]
		public MatchingPlayerContext MatchingPlayerPlace3 {
			get {
				return MatchingPlayerPlace3EzVariableContext.Value;
			}
			set {
				MatchingPlayerPlace3EzVariableContext.Value = value;
			}
		}

		public readonly EZData.VariableContext<MatchingPlayerContext> MatchingPlayerPlace4EzVariableContext = new EZData.VariableContext<MatchingPlayerContext>(null);

		[Ninject.Inject]
		public MatchingPlayerContext MatchingPlayerPlace4 {
			get {
				return MatchingPlayerPlace4EzVariableContext.Value;
			}
			set {
				MatchingPlayerPlace4EzVariableContext.Value = value;
			}
		}

		public readonly EZData.VariableContext<MatchingPlayerContext> MatchingPlayerPlace5EzVariableContext = new EZData.VariableContext<MatchingPlayerContext>(null);

		[Ninject.Inject]
		public MatchingPlayerContext MatchingPlayerPlace5 {
			get {
				return MatchingPlayerPlace5EzVariableContext.Value;
			}
			set {
				MatchingPlayerPlace5EzVariableContext.Value = value;
			}
		}

		public readonly EZData.VariableContext<MatchingPlayerContext> MatchingPlayerPlace6EzVariableContext = new EZData.VariableContext<MatchingPlayerContext>(null);

		[Ninject.Inject]
		public MatchingPlayerContext MatchingPlayerPlace6 {
			get {
				return MatchingPlayerPlace6EzVariableContext.Value;
			}
			set {
				MatchingPlayerPlace6EzVariableContext.Value = value;
			}
		}

		/// <summary>
		/// Each bindable value pairs a backing EZData.Property with a plain accessor. TimerVisible,
		/// DropVisible and MapInfoVisible start as true.
		/// </summary>
		readonly EZData.Property<bool> _privateVisibleProperty = new EZData.Property<bool>();

		public EZData.Property<bool> VisibleProperty {
			get {
				return this._privateVisibleProperty;
			}
		}

		public bool Visible {
			get {
				return VisibleProperty.GetValue();
			}
			set {
				VisibleProperty.SetValue(value, false);
			}
		}

		readonly EZData.Property<string> _privateTimerProperty = new EZData.Property<string>();

		public EZData.Property<string> TimerProperty {
			get {
				return this._privateTimerProperty;
			}
		}

		public string Timer {
			get {
				return TimerProperty.GetValue();
			}
			set {
				TimerProperty.SetValue(value, false);
			}
		}

		readonly EZData.Property<bool> _privateTimerVisibleProperty = new EZData.Property<bool>(true);

		public EZData.Property<bool> TimerVisibleProperty {
			get {
				return this._privateTimerVisibleProperty;
			}
		}

		public bool TimerVisible {
			get {
				return TimerVisibleProperty.GetValue();
			}
			set {
				TimerVisibleProperty.SetValue(value, false);
			}
		}

		readonly EZData.Property<UnityEngine.Texture2D> _privateLoadingSplashProperty = new EZData.Property<UnityEngine.Texture2D>();

		public EZData.Property<UnityEngine.Texture2D> LoadingSplashProperty {
			get {
				return this._privateLoadingSplashProperty;
			}
		}

		public UnityEngine.Texture2D LoadingSplash {
			get {
				return LoadingSplashProperty.GetValue();
			}
			set {
				LoadingSplashProperty.SetValue(value, false);
			}
		}

		readonly EZData.Property<UnityEngine.Sprite> _privateMapSplashProperty = new EZData.Property<UnityEngine.Sprite>();

		public EZData.Property<UnityEngine.Sprite> MapSplashProperty {
			get {
				return this._privateMapSplashProperty;
			}
		}

		public UnityEngine.Sprite MapSplash {
			get {
				return MapSplashProperty.GetValue();
			}
			set {
				MapSplashProperty.SetValue(value, false);
			}
		}

		readonly EZData.Property<UnityEngine.Sprite> _privateHeroSplashProperty = new EZData.Property<UnityEngine.Sprite>();

		public EZData.Property<UnityEngine.Sprite> HeroSplashProperty {
			get {
				return this._privateHeroSplashProperty;
			}
		}

		public UnityEngine.Sprite HeroSplash {
			get {
				return HeroSplashProperty.GetValue();
			}
			set {
				HeroSplashProperty.SetValue(value, false);
			}
		}

		readonly EZData.Property<string> _privateGamemodeProperty = new EZData.Property<string>();

		public EZData.Property<string> GamemodeProperty {
			get {
				return this._privateGamemodeProperty;
			}
		}

		public string Gamemode {
			get {
				return GamemodeProperty.GetValue();
			}
			set {
				GamemodeProperty.SetValue(value, false);
			}
		}

		readonly EZData.Property<string> _privateMapnameProperty = new EZData.Property<string>();

		public EZData.Property<string> MapnameProperty {
			get {
				return this._privateMapnameProperty;
			}
		}

		public string Mapname {
			get {
				return MapnameProperty.GetValue();
			}
			set {
				MapnameProperty.SetValue(value, false);
			}
		}

		readonly EZData.Property<UnityEngine.Animator> _privateAnimatorProperty = new EZData.Property<UnityEngine.Animator>();

		public EZData.Property<UnityEngine.Animator> AnimatorProperty {
			get {
				return this._privateAnimatorProperty;
			}
		}

		public UnityEngine.Animator Animator {
			get {
				return AnimatorProperty.GetValue();
			}
			set {
				AnimatorProperty.SetValue(value, false);
			}
		}

		readonly EZData.Property<bool> _privateDropVisibleProperty = new EZData.Property<bool>(true);

		public EZData.Property<bool> DropVisibleProperty {
			get {
				return this._privateDropVisibleProperty;
			}
		}

		public bool DropVisible {
			get {
				return DropVisibleProperty.GetValue();
			}
			set {
				DropVisibleProperty.SetValue(value, false);
			}
		}

		readonly EZData.Property<string> _privateTitleProperty = new EZData.Property<string>();

		public EZData.Property<string> TitleProperty {
			get {
				return this._privateTitleProperty;
			}
		}

		public string Title {
			get {
				return TitleProperty.GetValue();
			}
			set {
				TitleProperty.SetValue(value, false);
			}
		}

		readonly EZData.Property<bool> _privateMapInfoVisibleProperty = new EZData.Property<bool>(true);

		public EZData.Property<bool> MapInfoVisibleProperty {
			get {
				return this._privateMapInfoVisibleProperty;
			}
		}

		public bool MapInfoVisible {
			get {
				return MapInfoVisibleProperty.GetValue();
			}
			set {
				MapInfoVisibleProperty.SetValue(value, false);
			}
		}

		/// <summary>
		/// When true, the state pipeline ignores every state and OnGameStartRequested loads the
		/// match itself; Clear resets it to false.
		/// </summary>
		public bool InstantLoading { get; set; }

		/// <summary>
		/// On show without instant loading, returning to the head re-runs the searching setup and
		/// the title. On hide, the subscriptions go first so no event lands on places that Clear is
		/// resetting.
		/// </summary>
		void VisibilityHandler() {
			if (Visible) {
				if (!this.InstantLoading) {
					this._states.ToHead();
					this._connectionContext.InputBlocker = false;
					LoadingSplash = QuaneRel.Utils.TextureLoader.LoadSplash();
				}
				Subscribe();
			} else {
				Unsubscribe();
				Clear();
				this._timerDisposable.Dispose();
			}
		}

		/// <summary>
		/// Pairs with Unsubscribe, which removes these same five handlers; each show adds them
		/// once.
		/// </summary>
		public void Subscribe() {
			this._networkManager.Client.OnStateChangedHandler += OnStateChangedHandler;
			this._networkManager.Client.GameService.OnGameStartRequested += OnGameStartRequested;
			this._networkManager.Client.MasterService.MatchmakingService.PlayerAdded += OnPlayerAdded;
			this._networkManager.Client.MasterService.MatchmakingService.PlayerRemoved += OnPlayerRemoved;
			this._networkManager.Client.GameService.OnGameStarted += OnGameStarted;
		}

		/// <summary>
		/// The timers and the host-state watcher are disposed here too, so none can tick or force a
		/// drop while the screen is hidden.
		/// </summary>
		public void Unsubscribe() {
			this._timerDisposable.Dispose();
			this._mapAppearDisposable.Dispose();
			this._statusDisposable.Dispose();
			this._networkManager.Client.OnStateChangedHandler -= OnStateChangedHandler;
			this._networkManager.Client.GameService.OnGameStartRequested -= OnGameStartRequested;
			this._networkManager.Client.GameService.OnGameStarted -= OnGameStarted;
			this._networkManager.Client.MasterService.MatchmakingService.PlayerAdded -= OnPlayerAdded;
			this._networkManager.Client.MasterService.MatchmakingService.PlayerRemoved -= OnPlayerRemoved;
		}

		/// <summary>
		/// Runs once after injection; the add order fixes the place indices that RoomSlot and the
		/// loops rely on.
		/// </summary>
		public void Initialize() {
			this._playerPlaces.Add(MatchingPlayerPlace1);
			this._playerPlaces.Add(MatchingPlayerPlace2);
			this._playerPlaces.Add(MatchingPlayerPlace3);
			this._playerPlaces.Add(MatchingPlayerPlace4);
			this._playerPlaces.Add(MatchingPlayerPlace5);
			this._playerPlaces.Add(MatchingPlayerPlace6);
			Configure();
		}

		void Configure() {
			// Next steps forward through this order. The client reaching Joined moves searching to
			// found, a game-start request moves on to matchmaking, and a timer reaches loading.
			this._states = new QuaneRel.Collections.ReactiveForwardLinkedList<string>(
				new string[] { MATCHMAKING_SEARCHING, MATCHMAKING_FOUND, MATCHMAKING_MATCHMAKING, MATCHMAKING_LOADING }
			);
			// All state reactions share this filter, so with InstantLoading set none of the
			// branches below react.
			System.IObservable<string> stateObs = this._states.Where(_ => !this.InstantLoading);
			// The title is the localized text for the state key, upper-cased.
			stateObs.Select(state => Language.Get(state, SHEET).ToUpper()).Do(title => { this.Title = title; }).Subscribe().AddTo(this._disposable);
			// Searching switches the application state, resets the places, fills the local team,
			// starts host watching and restarts the countdown.
			stateObs.Where(state => state == MATCHMAKING_SEARCHING)
				.Do(_ => this._stateConteroller.ChangeState(UnityClient.Management.ApplicationState.MatchMacking))
				.Do(_ => ConfigureTeamPlayers())
				.Do(_ => ConfigureHostObserving())
				.Do(_ => ConfigurTimerView())
				.Subscribe().AddTo(this._disposable);
			// Matchmaking shows the map, then after three seconds advances to loading; the handle
			// is kept so Drop and Clear can stop that step.
			stateObs.Where(state => state == MATCHMAKING_MATCHMAKING)
				.Do(_ => ConfigurMatchmakingView())
				.Do(_ => this._mapAppearDisposable = UniRx.Observable.Timer(System.TimeSpan.FromSeconds(3)).Subscribe(t => this._states.Next()))
				.Subscribe().AddTo(this._disposable);
			// Loading disposes the pending timer so it cannot advance again, then starts the match
			// load.
			stateObs.Where(state => state == MATCHMAKING_LOADING)
				.Do(_ => this._mapAppearDisposable.Dispose())
				.Do(_ => this._stateConteroller.LoadMatch())
				.Subscribe().AddTo(this._disposable);
		}

		void ConfigurTimerView() {
			UpdateTimer(-1);
			// The countdown shows MatchTimeout + 1 at once. Then Interval yields 0, 1, 2 and so on
			// each second. With MatchTimeout 32 the display reads 33, 32, …, 0, and at 0
			// TimerVisible turns false and the subscription disposes itself.
			this._timerDisposable = 
				UniRx.Observable.Interval(System.TimeSpan.FromMilliseconds(1000))
				.Do(UpdateTimer)
				.Where(_ => !TimerVisible)
				.Subscribe(_ => this._timerDisposable.Dispose());
		}

		void UpdateTimer(long t) {
			// Seconds left equal MatchTimeout minus the tick value, so tick -1 gives one more than
			// the timeout.
			int secs = this.MatchTimeout - UnityEngine.Mathf.RoundToInt(t);
			Timer = System.String.Format("{0:D}", secs);
			TimerVisible = secs > 0;
		}

		/// <summary>
		/// Needs CurrentGame and Animator to be set, since the map comes from the current game's
		/// map name and the animator flag is set unguarded.
		/// </summary>
		void ConfigurMatchmakingView() {
			var map = GetMap();
			Gamemode = QuaneRel.Utils.MatchUtils.GetGameModeByMap(map);
			Mapname = QuaneRel.Utils.MatchUtils.GetMapNameByMap(map);
			this.Animator.SetBool("in", true);
			this.MapSplash = QuaneRel.Utils.TextureLoader.LoadMapSplashByName(map.NonUniqueName);
			this.HeroSplash = QuaneRel.Utils.TextureLoader.LoadHeroBigSprite(CurrentCharacter.ClassId);
			for (int i = 0; i < MAX_PLAYERS_IN_ROOM; i++) _playerPlaces[i].SetMatchedStatus();
			MapInfoVisible = true;
		}

		void ConfigureTeamPlayers() {
			// All six places are reset first, so the three opponent places keep searching until
			// PlayerAdded fills them.
			for (int i = 0; i < MAX_PLAYERS_IN_ROOM; i++) _playerPlaces[i].SetSearchingStatus();
			for (int i = 0; i < MAX_PLAYERS_IN_TEAM; i++) InitLobbyPlayer(i);
		}

		void ConfigureHostObserving() {
			// Only a non-host watches the lobby: when the host returns the lobby to AcceptingPlayers, this
			// client cancels too through the forced drop.
			if (IsHost) return;
			// The previous watcher is disposed before replacing it, so repeated searching states
			// do not stack watchers.
			this._statusDisposable.Dispose();
			this._statusDisposable = this.CurrentLobby
				.ObserveEveryValueChanged(x => x.State)
				.Where(x => x == QuaneRel.MasterServer.LobbyMatchmaking.Core.Core.LobbyStateEnum.AcceptingPlayers)
				.Subscribe(_ => {
					Drop(true);
				});
		}

		/// <summary>
		/// Reads the lobby slot at this index, so the current lobby must have at least that many
		/// slots.
		/// </summary>
		public void InitLobbyPlayer(int index) {
			var info = GetPlayerInfo(index);
			SimpleLogger.Logger.Log<MatchingScreenContext>($"InitLobbyPlayer, index = {index}, isValid = {info.IsValid}");
			var place = _playerPlaces[index];
			if (info.IsValid)
			{
				place.SetUserFoundStatus(info);
			}
			else
			{
				place.SetSearchingStatus();
			}
		}

		void OnGameStarted() {
			this.Animator.SetBool("in", false);
			// Closes the current window, then destroys the menu, after turning off the same "in"
			// animator flag as Clear.
			this._windowsHandler.Current.Close(null);
			global::MainEntryPoint.Instance.DestroyMenu();
		}

		/// <summary>
		/// Brings every place and flag back to the pre-search look and stops both timers; the
		/// Animator must be set, as it is used unguarded.
		/// </summary>
		void Clear() {
			DropVisible = true;
			for (int i = 0; i < MAX_PLAYERS_IN_ROOM; i++) _playerPlaces[i].Reset();
			_players.Clear();
			MapInfoVisible = false;
			this.InstantLoading = false;
			this.Animator.SetBool("in", false);
			this._mapAppearDisposable.Dispose();
			this._timerDisposable.Dispose();
		}

		/// <summary>
		/// The visibility hook is removed first, so the cleanup below cannot trigger
		/// VisibilityHandler again.
		/// </summary>
		public void Dispose() {
			VisibleProperty.OnChange -= VisibilityHandler;
			this._droppingDisposable.Dispose();
			this._disposable.Dispose();
			Unsubscribe();
			Clear();
		}

		void OnStateChangedHandler(object sender, QuaneRel.Client.ValueChangedEventArgs<QuaneRel.Client.ClientState> e) {
			if (e.Value != QuaneRel.Client.ClientState.Joined) return;
			this._networkManager.Client.OnStateChangedHandler -= OnStateChangedHandler;
			// Runs only once per visible session: the handler unsubscribes itself on the first
			// Joined state, so later state changes cannot reshuffle the shown ratings. Min throws
			// if no entry in _players has a valid user, so at least one valid player must have
			// been added before the client reaches Joined.
			int baseRating = this._players.Where(x => x.User.IsValid).Min(x => x.User.Rating) + RATING_GAP;
			// Example: a lowest valid rating of 1000 gives baseRating 1075 and maxRating 925, so
			// each shown rating is drawn between 925 and 1075. A lowest rating of 50 would give
			// -25, which is raised to 0.
			int gap = this.RATING_GAP * 2;
			int maxRating = baseRating - gap;
			if (maxRating < 0) maxRating = 0;
			// Sorting by team groups the teams across places. The i-th sorted player goes to place
			// i, so the count must not exceed the six places.
			var players = this._players.OrderBy(x => x.Team).ToList();
			int start = players.Count;
			var ratings = new global::Contexts.MenuContext.Lobby.UserBattleRating[start];
			for (int i = 0; i < start; i++) {
				var current = this._playerPlaces[i];
				current.SetMixingStatus();
				// The random rating is what the place stores and what is recorded in
				// LastBattleRatings, not the player's real rating.
				current.SetPlayer(players[i], UnityEngine.Random.Range(baseRating, maxRating));
				ratings[i] = new global::Contexts.MenuContext.Lobby.UserBattleRating(current.UserId, current.Rating);
			}
			global::MainEntryPoint.Instance.LastBattleRatings = ratings;
			this._analytics.MatchEvent.MatchmakingComplete(this._players);
			// Once the match is found the drop control is hidden; Clear shows it again.
			DropVisible = false;
			this._states.Next();

		}

		void OnGameStartRequested(object sender, QuaneRel.Client.GameService.OnGameStartRequestedArgs args) {
			// The arguments are stored before advancing, and the menu is destroyed before the
			// match load below.
			global::MainEntryPoint.Instance.CurrentGameArgs = args;
			global::MainEntryPoint.Instance.DestroyMenu();
			var map = GetMap();
			SimpleLogger.Logger.Log<MatchingScreenContext>($"OnGameStartRequested, map name = {map.Name}, game mode = {map.GameType}");
			this._states.Next();
			// With InstantLoading the state pipeline ignores Next, so the match load is started
			// directly here instead of through the loading state.
			if (!this.InstantLoading) return;
			this._mapAppearDisposable.Dispose();
			this._stateConteroller.LoadMatch();
		}

		void OnPlayerAdded(object sender, QuaneRel.Shared.EventArg<QuaneRel.Events.Master.MatchingRoomPlayersEvent.Element> args) {
			int id = args.Data.User.Id;
			var roomSlot = args.Data.RoomSlot;
			SimpleLogger.Logger.Log<MatchingScreenContext>($"OnPlayerAdded -> player {args.Data.Nickname}, id = {id}, valid = {args.Data.User.IsValid}");
			// The place is updated even when the slot is already listed; only the list keeps the
			// first entry per RoomSlot.
			this._playerPlaces[roomSlot].SetUserFoundStatus(args.Data);
			bool canAdd = this._players.All(x => x.RoomSlot != roomSlot);
			if (canAdd) this._players.Add(args);
		}

		void OnPlayerRemoved(object sender, QuaneRel.Shared.EventArg<QuaneRel.Events.Master.MatchingRoomPlayersEvent.Element> args) {
			int id = args.Data.User.Id;
			SimpleLogger.Logger.Log<MatchingScreenContext>($"OnPlayerRemoved -> player {args.Data.Nickname}, id = {id}, valid = {args.Data.User.IsValid}");
			// Removal is by user id, and First throws if no place shows that id, so the removed
			// player must have been shown.
			this._players.RemoveAll(x => x.User.Id == id);
			this._playerPlaces.First(x => x.UserId == id).SetSearchingStatus();
		}

		public void Drop() {
			Drop(false);
		}

		/// <summary>
		/// Stopping the map timer first keeps a drop from being followed by the loading step.
		/// </summary>
		void Drop(bool forceCancel) {
			var dropping = DropOperation(forceCancel);
			this._mapAppearDisposable.Dispose();
			// A locally known false result fails at once; any other result waits for the server
			// reply, which counts as success only when it has a result and it is true.
			if (dropping.ComputedLocally && !dropping.Result) {
				DroppingHandler();
				return;
			}
			this._droppingDisposable = 
			UniRx.Observable.FromEvent<IOperationResult<bool>>(h => dropping.OnReceived += h, h => dropping.OnReceived -= h)
				.Select(res => res.HasResult && res.Result)
				.Subscribe(DroppingHandler);
		}

		IOperationResult<bool> DropOperation(bool forceCancel) {
			// Without a lobby, the result is a local false, so Drop goes straight to the failure
			// path.
			if (this.CurrentLobby == null) return new OperationResult<bool>(false);
			// A forced cancel is sent by a non-host too, when the host has reopened the lobby to
			// players.
			if (IsHost || forceCancel) 
			{
				SimpleLogger.Logger.Log<MatchingScreenContext>("Drop -> LocalPlayer is the Host");
				return this.CurrentLobby.CancelMatchmaking();
			}
			SimpleLogger.Logger.Log<MatchingScreenContext>("Leave -> LocalPlayer leave the lobby");
			return this._networkManager.Client.MasterService.LobbyService.LeaveLobby();
		}

		void DroppingHandler(bool success = false) {
			// Disconnecting, returning to the previous window and switching to the menu happen
			// whether the drop succeeded or not; success only changes the log line.
			this._droppingDisposable.Dispose();
			this._networkManager.Client.Disconnect();
			this._windowsHandler.OpenPreviousWindow(0f);
			this._stateConteroller.ChangeState(UnityClient.Management.ApplicationState.Menu);

			if (success) {
				SimpleLogger.Logger.Log<MatchingScreenContext>(IsHost ? "Drop -> successfull" : "Leave -> Leave lobby successfull");
				return;
			}
			SimpleLogger.Logger.Log<MatchingScreenContext>(SimpleLogger.Logger.Level.Error, IsHost ? "Drop -> failed" : "Leave -> Leave lobby failed");
		}

		QuaneRel.Db.Model.Entities.User.PublishedInfo GetPlayerInfo(int index) {
			// Throws if there is no service or lobby, unlike the null-guarded CurrentLobby below.
			return this._networkManager.Client.MasterService.LobbyService.CurrentLobby.Slots.Slots[index].PlacedUser;
		}

		QuaneRel.Db.Model.Entities.Static.Map GetMap() {
			string mapName = this._networkManager.Client.GameService.CurrentGame.MapName;
			return this._networkManager.Client.StaticData.Maps[mapName];
		}

		QuaneRel.Db.Model.Entities.CharacterPublicInfoHolder CurrentCharacter => this._networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo;
		int MatchTimeout {
			get {
				int timeout = this._networkManager.Client.StaticData.MatchingTimeout2;
				// The static value is scaled by 0.001 and raised by 2: 30000 gives 32 seconds.
				return UnityEngine.Mathf.RoundToInt(timeout * 0.001f + 2);
			}
		}

		/// <summary>
		/// Without a lobby service, the client counts as not being the host.
		/// </summary>
		bool IsHost => LobbyService != null && LobbyService.IsHost;

		[JetBrains.Annotations.CanBeNull]
		QuaneRel.Client.LobbyMatchmaking.LobbyService LobbyService => this._networkManager.Client.MasterService.LobbyService;
		[JetBrains.Annotations.CanBeNull]
		QuaneRel.Client.LobbyMatchmaking.Lobby CurrentLobby => LobbyService == null ? null : LobbyService.CurrentLobby;
	}
}
