/*
 * Drives the client's lifecycle from one scene object: Awake builds a Ninject kernel from the
 * game's modules, binds the UI contexts and windows, and publishes the object through the static
 * Instance. LoadMenu takes one of two paths. On the first call it starts the master connection,
 * and the authentication callback then wires the menu and match contexts. On later calls it
 * rebuilds the menu screens and lobby sound directly. StartBattle configures a match from the same
 * kernel and subscribes to game start and finish, which drive the match audio and unsubscribe
 * again. Most steps resolve services from that one kernel, so Awake has to run first.
 */
using System;
using UnityEngine;
using Ninject;
using System.Collections.Generic;
using QuaneRel;
using QuaneRel.Client;
using QuaneRel.Matching;
using UnityClient;
using UnityClient.Connection;
using UnityClient.GameMatch;
using Utils;
using Random = UnityEngine.Random;
using Logger = SimpleLogger.Logger;
using QuaneRel.Chests;
using Databases;
using UnityClient.AbilitySystem.Buffs;
using QuaneRel.Heroes.Mediators;
using Match.TextCallbacks;
using UI.Match.Hud;
using QuaneRel.UI.Menu.Heroes;
using QuaneRel.Utils.Testing;
using UnityClient.Heroes;
using QuaneRel.Contexts.TopScreen;
using Options;
using QuaneRel.Utils;
using Analytics;
using UnityClient.Management;
using UnityEngine.SceneManagement;
using Contexts.MenuContext.Lobby;
using UniRx;
using ExitGames.Client.Photon.LoadBalancing;
using UnityClient.Store;
using UnityClient.Store.IAP;
using UnityClient.Messaging;
using UnityClient.UI;
using QuaneRel.Context.Common;
using QuaneRel.Socials;
using QuaneRel.Talents;
using QuaneRel.UserInfo;
using QuaneRel.Lobby;
using Notifications;
using UnityClient.TutorialSystem;
using UnityClient.TutorialSystem.Tutorial;


public class MainEntryPoint : MonoBehaviour
{
	#region fields

    public NGUIJoystick Joystick;
    
    /// <summary>
    /// Set in Awake; a later Awake on another object overwrites it.
    /// </summary>
    static public MainEntryPoint Instance;

    public NguiDataContext RootContext;

    #region services

    /// <summary>
    /// Built once in Awake and disposed in OnApplicationQuit; most services below are resolved from
    /// it.
    /// </summary>
    private IKernel _kernel;
    private ApplicationPauseHandler _applicationPauseHandler;
    /// <summary>
    /// Assigned in StartMasterConnection, which the first LoadMenu calls.
    /// </summary>
    private MasterConnectionHandler _masterConnectionHandler;
    /// <summary>
    /// Assigned in StartMasterConnection but only configured in the delayed callback of
    /// InitScreens.
    /// </summary>
    private Analytics.AnalyticsManager _analyticsManager;
    /// <summary>
    /// Resolved in LoadMenu; StartBattle and the battle event handlers use it, so LoadMenu must
    /// have run before a battle starts.
    /// </summary>
    private INetworkManager _networkManager;
    
    /// <summary>
    /// Created in Awake before the kernel, so the same module instance goes into the kernel and
    /// later into IdleHeroViewLoader.Configure.
    /// </summary>
    private IdleHeroViewModule _idleHeroViewModule;
    private ITalentReminderControll _badgeReminder;
    /// <summary>
    /// Subscribed in InitUI and unsubscribed again in OnDestroy.
    /// </summary>
    private TalentReminderMessageHandling _badgeMessageHandling;

    private PanelOpenCloseChecker _openCloseChecker;

    #endregion

    #region final

    /// <summary>
    /// The PlayerPrefs value under this key is an index into LANGUAGES, not a language code itself.
    /// </summary>
    public const string LANGUAGES_SAVE_KEY = "LANGUAGE_CODE";
    #endregion

    /// <summary>
    /// InitUI gives slots 0 to 9 fixed contexts, so the array needs at least ten entries in that
    /// order.
    /// </summary>
    public NguiDataContext[] Screens;

    #endregion fields

    #region properties

    /// <summary>
    /// Cleared when a battle starts and consumed once by TryShowVictoryChestPopup, which nulls it
    /// after showing the chest popup.
    /// </summary>
    public MatchResults LastMatchResults { get; set; }

    public IEnumerable<UserBattleRating> LastBattleRatings { get; set; }

    /// <summary>
    /// StartBattle sets this to false once the match manager has started the battle.
    /// </summary>
    public bool MatchLoading { get; set; }
    #endregion properties
    
    readonly EntryHandler entryHandler = new EntryHandler();

    /// <summary>
    /// Must be set before StartBattle, because Init hands it to the loot manager; OnGameStarted
    /// then clears it to null.
    /// </summary>
    public QuaneRel.Client.GameService.OnGameStartRequestedArgs CurrentGameArgs { private get; set; }

    /// <summary>
    /// Example: a stored index of 1 selects LanguageCode.RU, and the default index 0 selects
    /// LanguageCode.EN.
    /// </summary>
    public int[] LANGUAGES = new int[2]{(int)LanguageCode.EN, (int)LanguageCode.RU};
    /// <summary>
    /// Holds the two-second timer subscription from InitScreens. Because it starts as an empty
    /// disposable, the timer callback can dispose it without a null check.
    /// </summary>
    private IDisposable _delayDisposable = Disposable.Empty;

    #region game config

    /// <summary>
    /// Order matters here. The battle events are subscribed first, Init then wires the loot, input,
    /// HUD and indicators, and only after that does the match manager start the battle.
    /// </summary>
    public void StartBattle()
    {
		// LoadMenu turns multi-touch off again for the menus.
		Input.multiTouchEnabled = true;

        LastMatchResults = null;

        SubscribeOnBattleEvents();
        
        _matchManager = _kernel.Get<MatchManager>();

		// Resolved only so the kernel constructs it; the result is not kept.
		_kernel.Get<BuffParticlesHandler>();

        Init();

        _matchManager.StartBattle();

        MatchLoading = false;
    }

    private void SubscribeOnBattleEvents()
    {
        _networkManager.Client.GameService.OnGameStarted += OnGameStarted;
        _networkManager.Client.GameService.OnMatchFinished += OnMatchFinished;
    }

    private void Init()
    {
        JoystickArea.singleton.thumb.Init();
            
        // Network updates are paused while the match objects are wired up and turned back on at
        // the end of this method.
        _networkManager.EnableUpdate = false;
       
        _matchManager.SetThrowablePool(BattleContainer.Instance.ThrowablePool);
        // the match's loot shows in the battle's pool, for the game whose start was requested
        var lootManager = _kernel.Get<UnityClient.GameMatch.Loot.LootManager>();
        lootManager.Pool = BattleContainer.Instance.LootPool;
        lootManager.OnGameStartRequested(CurrentGameArgs);
        _matchManager.Configure();

        _kernel.Get<IInputController>().Configure(Joystick);
        
        // main heroes warning indicator configure
        CallbackTransformContainer.Instance.InitializeWarningIndicators(_matchManager.LocalMediator.Hero.Melee);

        var hud = _kernel.Get<HudContext>();
        hud.Configure(_matchManager.LocalMediator);
        
        var testingHeroConsoleContext = _kernel.Get<TestingHeroConsoleContext>();
        testingHeroConsoleContext.Configure(_matchManager);
        
        // configure warning indicators
        var remoteHeroMediators = new List<RemoteHeroMediator>();
        // Only ranged enemies get warning indicators. A remote hero is kept when it is neither
        // melee nor friendly, so a melee enemy or a ranged ally is skipped.
        foreach (var mediator in _matchManager.RemoteMediators)
        {
            var isRemoteEnemy = !mediator.Value.Hero.Melee && !mediator.Value.Hero.Friendly;
            if (isRemoteEnemy)
            {
                remoteHeroMediators.Add(mediator.Value);
            }
        }
        
        hud.WarningIndicatorsHandler.Configure(_matchManager.LocalMediator, remoteHeroMediators);

        _networkManager.EnableUpdate = true;
    }

    private MatchManager _matchManager;

    /// <summary>
    /// Hides the connection splash, shows the HUD, and swaps the menu audio for the battle opening
    /// voice line.
    /// </summary>
    private void OnGameStarted()
    {
        
        _mainContext.ConnectionContext.ConnectionSplash.Visible = false;
        _matchContext.Hud.Visible = true;


        FuseboxxManager.Instance.EventHadnler.SetCurrentParameter(UIParameter.Match_hud);

        AudioManager.Instance.StopPlayBackGroundMusic();
        AudioManager.Instance.StopPlayAmbSound();

        // With music on, the map music waits until the opening voice line's music is disposed.
        // With music off, LateGameStart is not hooked, and no map music or ambience starts from
        // here.
        if (UnityClient.SettingsDataSerializer.Instance.SettingsData.MusicOn)
        {
            AudioManager.Instance.OnDisposeMusic += LateGameStart;
            AudioManager.Instance.PlayBattleSound(BattleSound.Battle.BattleBegunVO, true);
        }

        // Cleared once the game has started, so the start args serve the loot setup of one match
        // only.
        CurrentGameArgs = null;
    }

    private void LateGameStart()
    {
        // One-shot: it unhooks itself, so a later music disposal does not restart the map music.
        AudioManager.Instance.OnDisposeMusic -= LateGameStart;
        // Each check can overwrite the one before it, so a name containing several keys gets the
        // last match. A name containing none of them keeps MapName.None.
        MapName mapName = MapName.None;
        if(_networkManager.Client.GameService.CurrentGame.MapName.Contains("fallen_mountain"))
        {
            mapName= MapName.River;
        }

        if (_networkManager.Client.GameService.CurrentGame.MapName.Contains("ascended_temple"))
        {
            mapName = MapName.Temple;
        }

        if (_networkManager.Client.GameService.CurrentGame.MapName.Contains("forlorn_peak"))
        {
            mapName = MapName.Volcano;
        }

        if (_networkManager.Client.GameService.CurrentGame.MapName.Contains("summoners_desert"))
        {
            mapName = MapName.Egypt;
        }

        AudioManager.Instance.PlayBackGroundMusic(mapName);
        AudioManager.Instance.PlayAmbSound(mapName);

    }

    /// <summary>
    /// Resets and silences the audio, unsubscribes the battle events, and then plays the game-over
    /// voice line.
    /// </summary>
    void OnMatchFinished()
    {
        _kernel.Get<TestingHeroConsoleContext>().Release();
        // Moves the AudioManager to the scene root at the origin with no rotation; Restart does
        // the same before reloading the scene.
        AudioManager.Instance.transform.parent = null;
        AudioManager.Instance.transform.position = Vector3.zero;
        AudioManager.Instance.transform.rotation = Quaternion.identity;

        if (AudioManager.Instance.IsPlayMusic)
        { 
            AudioManager.Instance.StopPlayBackGroundMusic();
        }
        
        AudioManager.Instance.StopPlayAmbSound();
  
        // Pairs with SubscribeOnBattleEvents in StartBattle, so starting another battle does not
        // attach the handlers twice.
        UnsubscribeOnBattleEvents();
        AudioManager.Instance.PlayBattleSound(BattleSound.Battle.GameIsOverVO, true);
            
    }

    private void UnsubscribeOnBattleEvents()
    {
        _networkManager.Client.GameService.OnGameStarted -= OnGameStarted;
        _networkManager.Client.GameService.OnMatchFinished -= OnMatchFinished;
    }

    #endregion
   

    #region init

    /// <summary>
    /// Order matters here. The kernel must exist before InitUI resolves contexts, and InitUI must
    /// set _mainContext before entryHandler reads its connection context.
    /// </summary>
    void Awake()
    {
        Logger.Log<MainEntryPoint>("Awake -> begin");

        Instance = this;

        Initilizator.Instance.Initialize();
        Initilizator.Instance.InitializeLoading();

        Language.Init();
        Language.SwitchLanguage((LanguageCode)LANGUAGES[PlayerPrefs.GetInt(LANGUAGES_SAVE_KEY,0)]);

        _idleHeroViewModule = new IdleHeroViewModule();
        // Later resolutions share this kernel, and MenuViewModel receives the same instance so
        // menu code resolves from it too.
        _kernel = new StandardKernel(new UnityNinjectSettings(), 
            _idleHeroViewModule,
            new MainModule(),
            new BattleHeroModule(),
            new HeroAttackModule(),
            new CallbackModule(),
            new MatchTutorialModule(),
            new UnityModule(),
            new Uniject.Impl.LateBoundModule());
        MenuViewModel.Instance.Kernel = _kernel;

        InitUI();

        entryHandler.Initialize(_mainContext.ConnectionContext);
        
        Logger.Log<MainEntryPoint>("Awake -> end");
    }

    /// <summary>
    /// Resolves the main context, sets up the window handler and its loader, and binds contexts to
    /// the ten screen slots. It also registers several services with the IoC locator for code that
    /// uses IoC.Ioc.Resolve, as ShowStartupPopups does.
    /// </summary>
    private void InitUI()
    {
        Logger.Log<MainEntryPoint>("Init -> begin");

        TalentsUtility.Init(_kernel.Get<DatabaseProvider>());

        _mainContext = _kernel.Get<MainContext>();

        _windowsHandler = _kernel.Get<IWindowsHandler>();
        _windowsHandler.WindowLoader =
            new WindowsLoader(_windowsHandler, RootContext.transform, _kernel);

        RootContext.SetContext(_mainContext);
        // Only the first two children of the root are scanned, and only their direct children, so
        // windows nested deeper are not bound here.
        BindWindows(RootContext.transform.GetChild(0));
        BindWindows(RootContext.transform.GetChild(1));

        Screens[0].SetContext(_kernel.Get<TierInfoPopup>());
        Screens[1].SetContext(_kernel.Get<BattleInviteScreen>());

        Screens[2].SetContext(_kernel.Get<HudContext>());
        Screens[3].SetContext(_kernel.Get<TalentScreen>());

        Screens[4].SetContext(_kernel.Get<HeroesPickContext>());
        Screens[5].SetContext(_kernel.Get<OptionsContext>());
        Screens[6].SetContext(_kernel.Get<SocialBarContext>());
        Screens[7].SetContext(_kernel.Get<TopScreenContext>());
 
        Screens[8].SetContext( _kernel.Get<StatContext>());
        Screens[9].SetContext(_kernel.Get<MatchingScreenContext>());

        IoC.Ioc.Register(_kernel.Get<TutorialContext>());
 
        IoC.Ioc.Register(_kernel.Get<TutorialManager>());
        IoC.Ioc.Register(_kernel.Get<UserNamePurchaserPopup>());
        IoC.Ioc.Register(_kernel.Get<TalentService>());
        // The in-app adapter is registered as IapAdapter; if the bound IInAppAdapter has another
        // type, the as-cast yields null.
        IoC.Ioc.Register(_kernel.Get<IInAppAdapter>() as IapAdapter);

        _badgeMessageHandling = _kernel.Get<TalentReminderMessageHandling>();
        // Unsubscribing before subscribing keeps the reminders from being attached twice if this
        // runs again.
        _badgeMessageHandling.UnsubscribeReminders();
        _badgeMessageHandling.SubscribeReminders();

        _openCloseChecker = _kernel.Get<PanelOpenCloseChecker>();
        _openCloseChecker.Configure();

        Logger.Log<MainEntryPoint>("Init -> end");
    }
    #endregion init


    /// <summary>
    /// _applicationPauseHandler is only set after authentication, so pauses before that are
    /// ignored.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (_applicationPauseHandler != null)
        {
            _applicationPauseHandler.Handler(pauseStatus);
        }
    }

    #region dispose
    void OnApplicationQuit()
    {
        // OnDestroy releases the reminder subscriptions and the panel checker separately.
        _kernel.Dispose();
    }
    #endregion dispose

    #region ui

    MainContext _mainContext;
    MenuContext _menuContext;
    MatchContext _matchContext;

    /// <summary>
    /// False until the first LoadMenu. That first call starts the master connection instead of
    /// building the screens.
    /// </summary>
    bool _menuInitialized;

    IdleHeroViewLoader _idleHeroViewLoader;
    BlurEffect _blurCameraEffect;

    /// <summary>
    /// On the first call it drops the entry handler and starts the master connection; the menu
    /// screens and sound are built later in masterConnectionHandler_OnAuthenticated. On later calls
    /// it builds the screens and lobby sound straight away and hands the new blur effect to the
    /// menu context.
    /// </summary>
    public void LoadMenu(BlurEffect blurCameraEffect)
    {
        Logger.Log<MainEntryPoint>("LoadMenu -> begin");
        Input.multiTouchEnabled = false;

        _networkManager = _kernel.Get<INetworkManager>();
        _networkManager.EnableUpdate = true;
        _blurCameraEffect = blurCameraEffect;

        _idleHeroViewLoader = _kernel.Get<IdleHeroViewLoader>();
        _idleHeroViewLoader.Configure(_idleHeroViewModule);
        
        // Hooked on every call. The handler unhooks itself after the first hero load and opens the
        // main window.
        _idleHeroViewLoader.OnHeroLoaded += IdleHeroViewLoader_Instance_OnHeroLoaded;

        _badgeReminder = _kernel.Get<BadgeCounterReminder>();
        
        if (!_menuInitialized)
        {
            entryHandler.Destroy();

            StartMasterConnection();
            _menuInitialized = true;
        }
        else
        {
            InitScreens();
            InitSound();

            _menuContext.BlurCameraEffect = _blurCameraEffect;
        }

        Logger.Log<MainEntryPoint>("LoadMenu -> end, _menuInitialized = " + _menuInitialized);
    }

    public void StartMasterConnection()
    {
        Logger.Log<MainEntryPoint>("StartMasterConnection -> begin");

        // The splash stays visible until EndInitScreens hides it once the menu screens are ready.
        _mainContext.ConnectionContext.ConnectionSplash.Visible = true;

        _masterConnectionHandler = _kernel.Get<MasterConnectionHandler>();
        _masterConnectionHandler.Configure(_mainContext.ConnectionContext.ConnectionSplash);
        _masterConnectionHandler.ConnectToFuseboxx();
        
        _analyticsManager = _kernel.Get<AnalyticsManager>();
        IoC.Ioc.Register(_analyticsManager);

        // One-shot: the handler removes itself on the first authentication.
        _masterConnectionHandler.OnAuthenticated += masterConnectionHandler_OnAuthenticated;

        Logger.Log<MainEntryPoint>("StartMasterConnection -> end");
    }

    private void InitSound()
    {
        Logger.Log<MainEntryPoint>("InitSound -> begin");

        // Destroys audio sources left from earlier, applies the stored settings, and starts the
        // lobby music and ambience.
        AudioManager.Instance.DestroyUsedSources();
        AudioManager.Instance.ApplySettings(false);
        AudioManager.Instance.PlayBackGroundMusic(MapName.Lobby);
        AudioManager.Instance.PlayAmbSound(MapName.Lobby);
       
        Logger.Log<MainEntryPoint>("InitSound -> end");
    }
    
    /// <summary>
    /// Runs once after log-in. It builds the menu and match contexts, attaches them to the main
    /// context, and links the profile, league and search panels. It then configures reconnect,
    /// achievements, analytics, pause and notifications, builds the screens and lobby sound, and
    /// posts the authenticated message on the global bus.
    /// </summary>
    void masterConnectionHandler_OnAuthenticated()
    {
        Logger.Log<MainEntryPoint>("masterConnectionHandler_OnAuthenticated -> begin");
        
        _masterConnectionHandler.OnAuthenticated -= masterConnectionHandler_OnAuthenticated;
        
        _masterConnectionHandler.Flush();
        
        _menuContext = _kernel.Get<MenuContext>();
        _matchContext = _kernel.Get<MatchContext>();
        _matchContext.Configure();
        
        var disconnectSuspectingStopwatchPopup = _kernel.Get<DisconnectSuspectingStopwatchPopup>();
        disconnectSuspectingStopwatchPopup.Configure();

        _mainContext.MenuContext = _menuContext;
        _mainContext.MatchContext = _matchContext;
        _menuContext.BlurCameraEffect = _blurCameraEffect;
        // The profile is made at the start; its clan panels, league and the clans' member manager read the static data
        // and the guild, so they are joined here, after the log-in.
        var stat = _menuContext.StatPanel;
        stat.OrdenLeaderboards = _kernel.Get<QuaneRel.Profiles.Orden.OrdenProfileContext>();
        stat.EditOrden = _kernel.Get<QuaneRel.Context.Menu.Orden.EditOrdenContext>();
        stat.SearchContext = _menuContext.Search;
        var profile = stat.UserProfileContext;
        // A single OrdenMemberManager instance is shared by the profile and the search's
        // OrdenSearcher through a chained assignment, and it is configured once just below.
        profile.OrdenMemberManager = _menuContext.Search.OrdenSearcher.OrdenMemberManager = _kernel.Get<OrdenMemberManager>();
        profile.StatContext = stat;
        profile.WindowsHandler = _windowsHandler;
        profile.LeagueBoard = _menuContext.League;
        profile.OrdenMemberManager.Configure();
        profile.Configure();
        _menuContext.Search.OrdenSearcher.TableCellPopup = _kernel.Get<QuaneRel.UI.Menu.Tables.TableCellPopup>();
        _menuContext.BadgeScreen = stat.EditOrden.BadgeScreen;
        _mainContext.ReconnectManager.Configure();
        _kernel.Get<ISocialAchievementManager>().Configure();
        CustomAnalyticsHandler.Instance.Configure(_networkManager);
        // From here on, OnApplicationPause forwards pauses to this handler.
        _applicationPauseHandler = _kernel.Get<ApplicationPauseHandler>();
      
        _kernel.Get<INotificationsManager>().Configure();

        InitScreens();
        InitSound();

        Logger.Log<MainEntryPoint>("masterConnectionHandler_OnAuthenticated -> end");

        ((IMessageBusPoster)MessageBus.Global).Post(this, new MainEntryPointOnAuthenticatedMessage());
    }

    /// <summary>
    /// EndInitScreens is hooked before InitScreens starts, so the screens-inited event still
    /// reaches it if it fires during that call. Currency, talents, lobby and analytics are
    /// configured on a timer two seconds later.
    /// </summary>
    private void InitScreens()
    {
        Logger.Log<MainEntryPoint>("InitScreen -> begin");

        _mainContext.MenuContext.OnScreensInited += EndInitScreens;
        _mainContext.MenuContext.InitScreens();

        // Example: for a call at time t, these four services are configured at t plus two seconds,
        // and the subscription then disposes itself. _analyticsManager comes from
        // StartMasterConnection, so that must have run before this point.
        _delayDisposable = Observable.Timer(TimeSpan.FromSeconds(2.0)).Subscribe(_=>
        {
            _kernel.Get<IGameCurrency>().Configure();
            _kernel.Get<TalentService>().Configure();
            _mainContext.MenuContext.Lobby.Initialize();

            _analyticsManager.Configure();

            _delayDisposable.Dispose();

        });
        MonoSingleton<AssistantHelper>.Instance.InitKernel(_kernel);
        Logger.Log<MainEntryPoint>("InitScreen -> end");
    }

    /// <summary>
    /// One-shot: it unhooks itself, hides the splash, switches the application state to Menu, posts
    /// the lobby-enter message, refreshes the badge reminder data, and then shows any startup
    /// popup.
    /// </summary>
    void EndInitScreens()
    {
        _mainContext.MenuContext.OnScreensInited -= EndInitScreens;

        _mainContext.ConnectionContext.ConnectionSplash.Visible = false;
        _kernel.Get<IApplicationStateConteroller>().ChangeState(ApplicationState.Menu);

        ((IMessageBusPoster)MessageBus.Global).Post(this, new MainLobbyEnterMessage());
        
        _badgeReminder.PrepareHeroTalentInfoList();
        _badgeReminder.UpdateDataForAllUserWithoutCurrent();
        _badgeReminder.UpdateDataForCurrentUser();
        
        ShowStartupPopups();
    }

    private void IdleHeroViewLoader_Instance_OnHeroLoaded()
    {
        Logger.Log<MainEntryPoint>("IdleHeroViewLoader_Instance_OnHeroLoaded -> begin");
        _idleHeroViewLoader.OnHeroLoaded -= IdleHeroViewLoader_Instance_OnHeroLoaded;
        _windowsHandler.ShowWindowByName(WindowType.Main);
        Logger.Log<MainEntryPoint>("IdleHeroViewLoader_Instance_OnHeroLoaded -> end");

    }

    /// <summary>
    /// A tutorial that asks to skip the victory popup suppresses it. Otherwise the chest popup
    /// shows only when a match result is pending, and the end log line is written only when no
    /// popup was shown.
    /// </summary>
    private void ShowStartupPopups()
    {
        Logger.Log<MainEntryPoint>("ShowStartupPopups -> begin");
        
        var tutorialManager = IoC.Ioc.Resolve<TutorialManager>();

        if (tutorialManager != null && tutorialManager.IsNeedToIgnoreVictoryPopup)
        {
            return;
        }
        if (TryShowVictoryChestPopup()) return;

        Logger.Log<MainEntryPoint>("ShowStartupPopups -> end");
    }

    /// <summary>
    /// Returns false when no result is pending. Otherwise it shows the coins and chest from the
    /// last result, clears that result so it is not shown twice, and returns true.
    /// </summary>
    private bool TryShowVictoryChestPopup()
    {
        Logger.Log<MainEntryPoint>("TryShowVictoryChestPopup -> begin");
        
        if (this.LastMatchResults == null)
        {
            return false;
        }

        var coinsGained = this.LastMatchResults.CoinsGained;
        var chest = this.LastMatchResults.UserChest;

        var openChestPopup = _kernel.Get<VictoryChestPopup>();
        openChestPopup.Configure(LastMatchResults);
        openChestPopup.Show(coinsGained, chest);

        this.LastMatchResults = null;
        
        Logger.Log<MainEntryPoint>("TryShowVictoryChestPopup -> end");
        
        return true;
    }

    /// <summary>
    /// A chain of one-shot handlers. After the user name is registered, the FacebookHandler bonus
    /// runs; then come offers and friend requests, and once the friend request popup closes, the
    /// pending battle invites.
    /// </summary>
    void NicknameEntered()
    {
        _menuContext.UserNamePurchaser.OnUserRegisterSuccessfull -= NicknameEntered;
        _menuContext.FacebookHandler.OnBonusAfterLogin += FacebookBonusClosed;
        _menuContext.FacebookHandler.LaunchHandler();
    }

    /// <summary>
    /// The result flag is not read, so the offers and the friend request popup follow in either
    /// case.
    /// </summary>
    void FacebookBonusClosed(bool result)
    {
        _menuContext.FacebookHandler.OnBonusAfterLogin -= FacebookBonusClosed;
        _menuContext.ExtraBlock.LaunchOffers();

        _menuContext.FriendRequestPopup.OnClose += FriendRequestsProcessed;
        _menuContext.FriendRequestPopup.TryShow();
    }

    
    private void FriendRequestsProcessed()
    {
        _menuContext.FriendRequestPopup.OnClose -= FriendRequestsProcessed;
        
        var joinBattleRequestPopup = _kernel.Get<JoinBattleRequestPopup>();
        joinBattleRequestPopup.InitInvites();
        joinBattleRequestPopup.TryShowInvite();
    }
    #endregion ui
    
    public void DestroyMenu()
    {
        _menuContext.ChestScreen.Destroy();
    }

    public void Restart()
    {
		// Resets the AudioManager the same way OnMatchFinished does, stops its music and ambience,
		// destroys the objects kept across scenes, and reloads the EntryPoint scene.
		AudioManager.Instance.transform.parent = null;
		AudioManager.Instance.transform.position = Vector3.zero;
		AudioManager.Instance.transform.rotation = Quaternion.identity;

		AudioManager.Instance.StopPlayBackGroundMusic();
		AudioManager.Instance.StopPlayAmbSound();

		DoNotDestroyThis.DestroyNonDestroyable();

        SceneManager.LoadScene("EntryPoint");
    }
    
	#region OnDestroy 

	/// <summary>
	/// Releases what InitUI set up: the reminder subscriptions and the panel open/close checker.
	/// </summary>
	private void OnDestroy()
	{
        _badgeMessageHandling.UnsubscribeReminders();
        _openCloseChecker.Dispose();
    }

    #endregion
    
    private GCManager _gcManager;

    private void SubmitDataToGameCenter()
    {
        Logger.Log<MenuViewModel>("SubmitDataToGameCenter");
        var manager = _kernel.Get<AchievementHandler>();
        manager.RestoreAllAchievements(NetworkManager.Instance.Client.User.DbEntity);
        _gcManager.SubmitAchievements(manager.ReadyForSubmitAhievements, true);

        _gcManager.ReportScore(NetworkManager.Instance.Client.User.DbEntity.XP,
               Application.bundleIdentifier
               + ".playerlevel");

        // Kills and one-shots of every character are added into one total; for example, 3 kills
        // with 1 one-shot plus 2 kills with 0 one-shots reports 6.
        int totalKills = 0;
        foreach (var character in NetworkManager.Instance.Client.User.DbEntity.Characters)
        {
            totalKills += character.PublicInfo.Kills;
            totalKills += character.PublicInfo.OneShots;
        }
        _gcManager.ReportScore(totalKills,
            Application.bundleIdentifier
            + ".kills");
    }

    private IWindowsHandler _windowsHandler;

    /// <summary>
    /// Passes the shared window handler to each direct child that has a Window component; children
    /// without one are skipped.
    /// </summary>
    private void BindWindows(Transform parent)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform childTransform = parent.GetChild(i);
            Window window = childTransform.GetComponent<Window>();
            if (window != null)
            {
                window.SetWindowsHandler(_windowsHandler);
            }
        }
    }
}
