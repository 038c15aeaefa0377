/*
 * Registers the application-wide object graph with Ninject. This covers application state,
 * reconnect, notifications, menus and popups, heroes, chests, talents, store and purchases, social
 * and clan screens and tutorials. Three helpers then add the connection, general match and battle
 * HUD bindings. Most bindings are singletons; the unscoped ones build a new instance per request,
 * and each ToMethod binding returns an existing static Instance. Several bindings choose an
 * implementation or constructor argument by the class that receives it, and the helpers run at the
 * end of Load.
 */
using Analytics;
using Assets.Scripts.Contexts.MenuContext.Popup;
using Contexts.MenuContext.Popups.FrictionlessPurchases;
using QuaneRel.Chests;
using QuaneRel.Contexts.TopScreen;
using QuaneRel.Contexts.UserProfile.Search;
using QuaneRel.Context;
using QuaneRel.Context.Common;
using QuaneRel.InputSystem;
using QuaneRel.Lobby;
using QuaneRel.Management.FakeStore;
using QuaneRel.Matching;
using QuaneRel.Profiles.Users;
using QuaneRel.Socials;
using QuaneRel.Talents;
using QuaneRel.UI.Match.Hud;
using QuaneRel.UI.Menu.Friends;
using QuaneRel.UI.Menu.Heroes;
using QuaneRel.UI.Menu.Tiers;
using QuaneRel.UserInfo;
using QuaneRel.Utils.Testing;
using Logic.Store;
using Logic.Store.Purchasers;
using MatchItems.Traps;
using Notifications;
using Ninject.Modules;
using Options;
using UI.Match;
using UI.Match.BattleResults;
using UI.Match.Hud;
using UI.Match.Hud.Handlers;
using UI.Match.Hud.Trackers;
using UI.Match.Statistics;
using UnityClient;
using UnityClient.Connection;
using UnityClient.Connection.Interfaces;
using UnityClient.Connection.Reconnect;
using UnityClient.GameMatch;
using UnityClient.GameMatch.FlagSystem;
using UnityClient.GameMatch.Loot;
using UnityClient.GameMatch.TrackingSystem;
using UnityClient.Heroes;
using UnityClient.Management;
using UnityClient.Store;
using UnityClient.Store.IAP;
using UnityClient.Store.IAP.Classes;
using UnityClient.Store.Purchasers;
using UnityClient.TutorialSystem.Tutorial;
using UnityClient.UI;
using Connection.UI;

/// <summary>
/// Nothing is registered until Ninject calls Load on the kernel this module is loaded into.
/// </summary>
public class MainModule : NinjectModule
{
    public MainModule()
    {
        // empty constructor
    }

    public override void Load()
    {
        // Configures the shared DataLoader for MenuModule before any binding; the returned loader
        // is not kept, and the constructor arguments below are literal values.
        DataLoader.Instance.Configure<MenuModule>();

        // A singleton is built on its first request, and later requests in the same kernel get
        // that one object.
        Bind<IApplicationStateConteroller>().To<ApplicationStateConteroller>().InSingletonScope();
        // The waitMs argument is 5000 milliseconds, i.e. five seconds, and overrides any container
        // lookup for that constructor parameter.
        Bind<DisconnectSuspectingStopwatchPopup>().ToSelf().InSingletonScope()
            .WithConstructorArgument("waitMs", 5000);
        Bind<ReconnectManager>().ToSelf().InSingletonScope();
        Bind<INotificationsManager>().To<NotificationManager>().InSingletonScope();

        Bind<IWindowsHandler>().To<WindowsHandler>().InSingletonScope();

        // analytics container
        Bind<AnalyticsManager>().ToSelf().InSingletonScope();
        Bind<MainContext>().ToSelf().InSingletonScope();
        Bind<Databases.DatabaseProvider>().ToSelf().InSingletonScope();

        Bind<ConnectionContext>().ToSelf().InSingletonScope();

        Bind<UnderageContext>().ToSelf().InSingletonScope();

        Bind<UserCurrencyContext>().ToSelf().InSingletonScope();
        Bind<HeaderContext>().ToSelf().InSingletonScope();
        // Two conditional PopupJumper bindings: RefillPotionPopup gets one built with the TOP side
        // and FreezePowerPopup one with RIGHT. Neither has a scope, so each popup gets its own
        // instance, and a PopupJumper requested by any other class matches neither binding.
        Bind<PopupJumper>().ToSelf().WhenInjectedExactlyInto<RefillPotionPopup>().WithConstructorArgument("side", PopupJumper.JumpSide.TOP);
        Bind<PopupJumper>().ToSelf().WhenInjectedExactlyInto<FreezePowerPopup>().WithConstructorArgument("side", PopupJumper.JumpSide.RIGHT);

        // menu container
        Bind<MenuContext>().ToSelf().InSingletonScope();

        // EventCenter
        Bind<WindowEventManager>().ToSelf().InSingletonScope();

        //Room and main menu (Lobby screen)
        Bind<LobbyContext>().ToSelf().InSingletonScope();

        //Popup to show and accept battle invites from another user
        Bind<JoinBattleRequestPopup>().ToSelf().InSingletonScope();

        Bind<MatchingScreenContext>().ToSelf().InSingletonScope();
        Bind<BattleInviteScreen>().ToSelf().InSingletonScope();
        Bind<PlayStylePopup>().ToSelf().InSingletonScope();

        Bind<TierManager>().ToSelf().InSingletonScope();
        Bind<TierInfoPopup>().ToSelf().InSingletonScope();

        Bind<LoadingBarContext>().ToSelf().InSingletonScope();

        // Resolves to the scene-wide MapManager instance on every request; BindBattleUI replaces
        // it with an identical binding.
        Bind<IMapManager>().ToMethod(m => MapManager.Instance);
        Bind<StatisticContext>().ToSelf().InSingletonScope();
        Bind<ProfanityScript>().ToSelf().InSingletonScope();
        Bind<ChatContext>().ToSelf().InSingletonScope();
        Bind<PrivateMessagesContext>().ToSelf().InSingletonScope();

        Bind<SocialBarContext>().ToSelf().InSingletonScope();
        // The gcManager argument is fixed to null, so BanPopup does not receive the GCManager
        // singleton bound further down.
        Bind<BanPopup>().ToSelf().InSingletonScope()
            .WithConstructorArgument("gcManager", (GCManager)null);
        Bind<AbuseChatHandler>().ToSelf().InSingletonScope();
        Bind<AbuseReportContext>().ToSelf().InSingletonScope();

        Bind<HeroesPickContext>().ToSelf().InSingletonScope();
        Bind<HeroesCreator>().ToSelf().InSingletonScope();
        Bind<IHeroStore>().To<HeroStore>().InSingletonScope();
        Bind<HeroesScreenContext>().ToSelf().InSingletonScope();
        Bind<HeroesGridContext>().ToSelf().InSingletonScope();
        Bind<HeroesNotificationHandler>().ToSelf().InSingletonScope();
        Bind<IAmuletStore>().To<AmuletStore>().InSingletonScope();
        // Unconditional and unscoped, so any consumer gets a new MenuTimerContext. The exceptions
        // are consumers matched by a conditional ITimer binding in BindBattleUI, because Ninject
        // prefers a matching conditional binding over an unconditional one.
        Bind<UnityClient.Common.ITimer>().To<MenuTimerContext>();
        Bind<ILoginPopup>().To<MenuLoginPopupContext>().InSingletonScope();

        Bind<ChestManager>().ToSelf().InSingletonScope();
        Bind<ChestScreen>().ToSelf().InSingletonScope();
        Bind<VictoryChestPopup>().ToSelf().InSingletonScope();
        Bind<CollectChestContentContext>().ToSelf().InSingletonScope();
        Bind<ChestVibrationHandler>().ToSelf().InSingletonScope();
        Bind<ChestRewardAnimationContext>().ToSelf().InSingletonScope();
        Bind<ChestBillboardManager>().ToSelf().InSingletonScope();

        Bind<TalentService>().ToSelf().InSingletonScope();
        Bind<TalentScreen>().ToSelf().InSingletonScope();
        Bind<UpgradeTalentPopup>().ToSelf().InSingletonScope();
        Bind<TalentInfoPopup>().ToSelf().InSingletonScope();
        Bind<TalentMoveManager>().ToSelf().InSingletonScope();

        Bind<TeamNotificationPopup>().ToSelf().InSingletonScope();

        Bind<AccountManagement>().ToSelf().InSingletonScope();

        // No scope, so each request builds a new ExactlyStoreContext, unlike the singleton
        // StoreContext below.
        Bind<ExactlyStoreContext>().ToSelf();

        // Store instances
        Bind<StoreContext>().ToSelf().InSingletonScope();

        // The updater parameter is given null explicitly instead of being resolved from the
        // container.
        Bind<DialogPopup>().ToSelf().InSingletonScope()
            .WithConstructorArgument("updater", (object)null);

        Bind<FBLoginPopup>().ToSelf().InSingletonScope();
        Bind<RefillPotionPopup>().ToSelf().InSingletonScope();
        Bind<CycleCountyLanguagePopup>().ToSelf().InSingletonScope();

        Bind<CollectedPopup>().ToSelf().InSingletonScope();
        Bind<UI.Menu.RewardHandler>().ToSelf().InSingletonScope();
        Bind<PopupQueue>().ToSelf().InSingletonScope();

        Bind<FrictionlessPopupContext>().ToSelf().InSingletonScope();

        Bind<PopupBlockerContext>().ToSelf().InSingletonScope();
        // PurchaseProcessor has no scope, so each consumer gets its own instance.
        Bind<IPurchaseProcessor>().To<PurchaseProcessor>();
        Bind<IapProcessPopup>().ToSelf().InSingletonScope();

        Bind<ExtraBlockContext>().ToSelf().InSingletonScope();

        // The container never constructs FuseboxxManager; each request returns
        // FuseboxxManager.Instance as it is at that moment.
        Bind<FuseboxxManager>().ToMethod(m => FuseboxxManager.Instance);
        Bind<UserNamePurchaser>().ToSelf().InSingletonScope();
        Bind<UserNamePurchaserPopup>().ToSelf().InSingletonScope();

        Bind<NotifyHandler>().ToSelf().InSingletonScope();

        // Store and in-app purchase requests resolve to FakeStore and EmptyInAppPurchaser
        // singletons.
        Bind<IStore>().To<FakeStore>().InSingletonScope();
        Bind<IInAppPurchaser>().To<EmptyInAppPurchaser>().InSingletonScope();

        Bind<StatContext>().ToSelf().InSingletonScope();

        Bind<UserProfileContext>().ToSelf().InSingletonScope();
        Bind<TopScreenContext>().ToSelf().InSingletonScope();
        Bind<QuaneRel.UI.Menu.Leagues.LeagueContext>().ToSelf().InSingletonScope();
        Bind<QuaneRel.Leaderboards.Loaders.TournamentTopLoader>().ToSelf().InSingletonScope();
        Bind<SearchContext>().ToSelf().InSingletonScope();
        Bind<AboutContext>().ToSelf().InSingletonScope();
        Bind<OptionsContext>().ToSelf().InSingletonScope();
        Bind<SettingsContext>().ToSelf().InSingletonScope();
        Bind<RateAppContext>().ToSelf().InSingletonScope();
        Bind<FriendsBoardContext>().ToSelf().InSingletonScope();
        // GameFriendsLoader has no scope, so each consumer gets a new loader.
        Bind<GameFriendsLoader>().ToSelf();
        Bind<FriendInviteManager>().ToSelf().InSingletonScope();
        Bind<FriendRequestPopup>().ToSelf().InSingletonScope();
        Bind<BlackListContext>().ToSelf().InSingletonScope();

        // clans: the profile's clan panels, their badge screens, the members' manager and the clans' events
        Bind<QuaneRel.Profiles.Orden.OrdenEventManager>().ToSelf().InSingletonScope();
        Bind<OrdenMemberManager>().ToSelf().InSingletonScope();
        Bind<QuaneRel.UI.Menu.Tables.TableCellPopup>().ToSelf().InSingletonScope();
        Bind<QuaneRel.Profiles.Orden.OrdenProfileContext>().ToSelf().InSingletonScope();
        Bind<QuaneRel.Context.Menu.Orden.EditOrdenContext>().ToSelf().InSingletonScope();
        Bind<QuaneRel.Context.Menu.Orden.BadgeCustomizer.BadgeScreenContext>().ToSelf().InSingletonScope();
        Bind<QuaneRel.Context.Menu.Orden.BadgeCustomizer.CustomBadgeScreenContext>().ToSelf().InSingletonScope();
        Bind<QuaneRel.Context.Menu.Orden.BadgeCustomizer.SelectPresetBadgeContext>().ToSelf().InSingletonScope();
        Bind<QuaneRel.Context.Menu.Orden.BadgeCustomizer.BadgeColorPicker>().ToSelf().InSingletonScope();

        Bind<FacebookFriends>().ToSelf().InSingletonScope();
        Bind<FacebookHandler>().ToSelf().InSingletonScope();

        Bind<FacebookService>().ToSelf().InSingletonScope();
        Bind<GCManager>().ToSelf().InSingletonScope();

        Bind<ISocialManager>().To<GooglePlayGamesController>().InSingletonScope();
        Bind<ISocialAchievementManager>().To<SocialAchievementManager>().InSingletonScope();

        Bind<IdleHeroViewLoader>().ToSelf().InSingletonScope();

        Bind<AchievementHandler>().ToSelf().InSingletonScope();

        // Binding a type to itself with To is the same as ToSelf.
        Bind<TestingHeroConsoleContext>().To<TestingHeroConsoleContext>().InSingletonScope();
        Bind<TutorialManager>().ToSelf().InSingletonScope();
        Bind<TutorialContext>().ToSelf().InSingletonScope();
        Bind<TutorialTriggerChecker>().ToSelf().InSingletonScope();

        Bind<IGameCurrency>().To<GameCurrency>().InSingletonScope();
        // Passes this module's Kernel as the kernel argument, so IapAdapter receives the same
        // kernel this module is loaded into.
        Bind<IInAppAdapter>().To<IapAdapter>().InSingletonScope().WithConstructorArgument("kernel", Kernel);

        Bind<BadgeCounterReminder>().ToSelf().InSingletonScope();
        Bind<TalentReminderMessageHandling>().ToSelf().InSingletonScope();

        // Like IapAdapter, PanelOpenCloseChecker gets this module's Kernel as its kernel argument.
        Bind<PanelOpenCloseChecker>().ToSelf().InSingletonScope().WithConstructorArgument("kernel", Kernel);

        // Order matters: BindBattleUI must run after the IMapManager Bind above. Otherwise its
        // Rebind would run first, and the later Bind would leave two unconditional IMapManager
        // bindings that Ninject could not choose between.
        BindConnection();
        BindBattleGeneral();
        BindBattleUI();
    }

    /// <summary>
    /// Registers connection services: the connection manager, the network manager from its static
    /// Instance, the account searchers, the startup Facebook auth handler and the lost-connection
    /// popup.
    /// </summary>
    private void BindConnection()
    {
        Bind<IConnectionManager>().To<ConnectionManager>().InSingletonScope();
        // Unscoped ToMethod: the lambda runs on each request, so consumers get whatever
        // NetworkManager.Instance holds at that moment.
        Bind<INetworkManager>().ToMethod(m => NetworkManager.Instance);
        Bind<GameCenterAccountSearcher>().ToSelf().InSingletonScope();
        Bind<FacebookAccountSearcher>().ToSelf().InSingletonScope();
        Bind<StartupFBAuthHandler>().ToSelf().InSingletonScope();
        Bind<SocialPlatformUserController>().ToSelf().InSingletonScope();
        Bind<MasterConnectionLostPopup>().ToSelf().InSingletonScope();
    }

    /// <summary>
    /// Registers match-wide services as singletons, so each resolves to one shared instance in this
    /// kernel.
    /// </summary>
    private void BindBattleGeneral()
    {
        Bind<MatchContext>().ToSelf().InSingletonScope();
        Bind<LootManager>().ToSelf().InSingletonScope();
        Bind<ITrackerManager>().To<TrackerManager>().InSingletonScope();
        Bind<TrapManager>().ToSelf().InSingletonScope();
        Bind<MatchManager>().ToSelf().InSingletonScope();
        // Fixed tuning values (60, 0.1f, 0.1f), whereas DeathmatchModule reads the same three
        // ControllerSettings arguments from its DataLoader.
        Bind<ControllerSettings>().ToSelf().InSingletonScope()
            .WithConstructorArgument("maxAngle", 60)
            .WithConstructorArgument("forwardThreshold", 0.1f)
            .WithConstructorArgument("backwardThreshold", 0.1f);

        Bind<ControllerSettingsContext>().ToSelf().InSingletonScope();
        Bind<SurfaceHandler>().ToSelf().InSingletonScope();
        Bind<FinishMatchHandler>().ToSelf().InSingletonScope();
        Bind<FlagManager>().ToSelf().InSingletonScope();
    }

    /// <summary>
    /// Registers the battle HUD, result screens and game-mode handlers, plus two timers chosen by
    /// the handler that receives them.
    /// </summary>
    private void BindBattleUI()
    {
        //Battle general
        Bind<HudAbilityManager>().ToSelf().InSingletonScope();
        Bind<MatchResultsContext>().ToSelf().InSingletonScope();
        Bind<YouDiedContext>().ToSelf().InSingletonScope();

        //Battle UI
        Bind<GameModePopup>().ToSelf().InSingletonScope();

        Bind<ScoreHandler>().ToSelf().InSingletonScope();

        // Replaces the IMapManager binding from Load, so only one binding matches when
        // IMapManager is requested.
        Rebind<IMapManager>().ToMethod(m => MapManager.Instance);

        Bind<HudContext>().ToSelf().InSingletonScope();
        Bind<UI.Match.Hud.MatchTimerContext>().ToSelf().InSingletonScope();
        Bind<MatchOrRoundCompleteContext>().ToSelf().InSingletonScope();
        Bind<CTFPopupContext>().ToSelf().InSingletonScope();

        Bind<PauseHandler>().ToSelf().InSingletonScope();
        Bind<BuffIconManager>().ToSelf().InSingletonScope();
        // IInputController resolves to one JoystickController singleton, so all its consumers
        // share the same controller.
        Bind<IInputController>().To<JoystickController>().InSingletonScope();
        Bind<ControlAreaHandler>().ToSelf().InSingletonScope();
        // Conditional ITimer binding: ControlAreaHandler, or a subclass, since WhenInjectedInto
        // also matches derived types, receives a ControlAreaTimer instead of the MenuTimerContext
        // bound in Load. The binding is unscoped, but the handler is a singleton, so in practice
        // it gets one timer.
        Bind<UnityClient.Common.ITimer>().To<ControlAreaTimer>().WhenInjectedInto<ControlAreaHandler>();
        Bind<CaptureTheFlagHandler>().ToSelf().InSingletonScope();
        // The type argument lets the lambda return the concrete CTFFlagTracker; the lambda runs on
        // every request and returns the static Instance.
        Bind<ICTFFlagTracker>().ToMethod<CTFFlagTracker>(m => CTFFlagTracker.Instance);
        Bind<DestroyNexusHandler>().ToSelf().InSingletonScope();
        // Same pattern as the control-area timer: DestroyNexusHandler gets a DestroyNexusTimer
        // through this conditional binding rather than MenuTimerContext.
        Bind<UnityClient.Common.ITimer>().To<DestroyNexusTimer>().WhenInjectedInto<DestroyNexusHandler>();
    }
}
