/*
 * Registers the menu scene's services with Ninject, covering the chat, social, chest, store,
 * talent, tier, profile and settings screens. Nearly every binding binds a class to itself as a
 * singleton. ExactlyStoreContext and GameFriendsLoader have no scope, so each request creates a
 * new one. The network, map and Fuseboxx managers come from their static Instance properties
 * instead of being built by the kernel. Purchases go through FakeStore and EmptyInAppPurchaser.
 */
using Assets.Scripts.Contexts.MenuContext.Popup;
using QuaneRel.Context;
using QuaneRel.Context.Common;
using QuaneRel.Contexts.TopScreen;
using QuaneRel.Contexts.UserProfile;
using QuaneRel.Contexts.UserProfile.Search;
using QuaneRel.InputSystem;
using QuaneRel.Management.FakeStore;
using QuaneRel.Profiles.Career;
using QuaneRel.Profiles.Users;
using QuaneRel.Socials;
using QuaneRel.Store;
using QuaneRel.Talents;
using QuaneRel.UI.Menu;
using QuaneRel.UI.Menu.Friends;
using QuaneRel.UI.Menu.Tables;
using QuaneRel.UI.Menu.Tiers;
using Ninject.Modules;
using Options;
using UI.Menu;
using UnityClient;
using UnityClient.Common;
using UnityClient.Connection.Reconnect;
using UnityClient.Flush;
using UnityClient.GameMatch;
using UnityClient.Heroes;
using UnityClient.Store;
using UnityClient.Store.IAP.Classes;
using UnityClient.Store.Purchasers;
using UnityClient.UI;
using QuaneRel.UI.Menu.Heroes;
using QuaneRel.Chests;

public class MenuModule : NinjectModule
{
    private DataLoader _dataLoader;

    public override void Load()
    {
        _dataLoader = DataLoader.Instance.Configure<MenuModule>();

        // This method binding has no scope. The lambda runs on each request and returns the
        // current NetworkManager.Instance, so the kernel never constructs the manager itself.
        Bind<INetworkManager>().ToMethod(m => NetworkManager.Instance);
        Bind<ConnectionLostContext>().ToSelf().InSingletonScope();
        Bind<ReconnectManager>().ToSelf().InSingletonScope();
        Bind<IWindowsHandler>().To<WindowsHandler>().InSingletonScope();
        Bind<UserCurrencyContext>().ToSelf().InSingletonScope();

        // MenuContext and the screens below are singletons, so a screen or popup injected into
        // several contexts is the same object in all of them.
        Bind<MenuContext>().ToSelf().InSingletonScope();
        Bind<WindowEventManager>().ToSelf().InSingletonScope();
		Bind<IMapManager>().ToMethod(m => MapManager.Instance);
		Bind<StatisticContext>().ToSelf().InSingletonScope();
        Bind<ProfanityScript>().ToSelf().InSingletonScope();
        Bind<ChatContext>().ToSelf().InSingletonScope();
        Bind<AbuseChatHandler>().ToSelf().InSingletonScope();
        Bind<PrivateMessagesContext>().ToSelf().InSingletonScope();
        Bind<SocialBarContext>().ToSelf().InSingletonScope();
        // gcManager is passed as null explicitly, so the ban popup does not receive the GCManager
        // singleton bound further down in this module.
        Bind<BanPopup>().ToSelf().InSingletonScope().WithConstructorArgument("gcManager", null);
        Bind<AbuseReportContext>().ToSelf().InSingletonScope();
        Bind<HeroesScreenContext>().ToSelf().InSingletonScope();
        Bind<HeroesNotificationHandler>().ToSelf().InSingletonScope();
        Bind<FrictionlessArmorUpgradePopup>().ToSelf().InSingletonScope();
        Bind<HowToPlayHeroPopup>().ToSelf().InSingletonScope();
        Bind<TeamNotificationPopup>().ToSelf().InSingletonScope();
        Bind<AccountManagement>().ToSelf().InSingletonScope();
        // The updater parameter is filled with null instead of being resolved from the kernel.
        Bind<DialogPopup>().ToSelf().InSingletonScope().WithConstructorArgument("updater", null);
        Bind<FBLoginPopup>().ToSelf().InSingletonScope();
        Bind<TableCellPopup>().ToSelf().InSingletonScope();
        Bind<ActionsPopup>().ToSelf().InSingletonScope();
        Bind<CycleCountyLanguagePopup>().ToSelf().InSingletonScope();
        Bind<CollectedPopup>().ToSelf().InSingletonScope();
        Bind<RewardHandler>().ToSelf().InSingletonScope();
        Bind<ChestManager>().ToSelf().InSingletonScope();
        Bind<ChestScreen>().ToSelf().InSingletonScope();
        Bind<VictoryChestPopup>().ToSelf().InSingletonScope();
        Bind<CollectChestContentContext>().ToSelf().InSingletonScope();
        Bind<ChestVibrationHandler>().ToSelf().InSingletonScope();
        Bind<ChestRewardAnimationContext>().ToSelf().InSingletonScope();
        Bind<ChestContext>().ToSelf().InSingletonScope();
        // PopupQueue is a singleton, so every context that takes it shares one queue.
        Bind<PopupQueue>().ToSelf().InSingletonScope();
        Bind<FrictionlessPurchaser>().ToSelf().InSingletonScope();
        Bind<FrictionlessPurchasePopup>().ToSelf().InSingletonScope();
        Bind<ShadowPopup>().ToSelf().InSingletonScope();
        Bind<IapProcessPopup>().ToSelf().InSingletonScope();
        Bind<ExtraBlockContext>().ToSelf().InSingletonScope();
		// FuseboxxManager is a concrete class bound to a method, so the kernel hands out
		// FuseboxxManager.Instance instead of building a new object.
		Bind<FuseboxxManager>().ToMethod(m => FuseboxxManager.Instance);
		Bind<UserNamePurchaser>().ToSelf().InSingletonScope();
        Bind<UserNamePurchaserPopup>().ToSelf().InSingletonScope();
        Bind<NotifyHandler>().ToSelf().InSingletonScope();
        Bind<StoreScreen>().ToSelf().InSingletonScope();
        Bind<StoreManager>().ToSelf().InSingletonScope();
        // This binding has no scope, so each injection point gets a separate ExactlyStoreContext,
        // while the StoreContext on the next line is one shared instance.
        Bind<ExactlyStoreContext>().ToSelf();
        Bind<StoreContext>().ToSelf().InSingletonScope();
        // This is the same FakeStore and EmptyInAppPurchaser pair that the match GUI module binds.
        Bind<IStore>().To<FakeStore>().InSingletonScope();
        Bind<IInAppPurchaser>().To<EmptyInAppPurchaser>().InSingletonScope();
        Bind<StatContext>().ToSelf().InSingletonScope();
        Bind<UserProfileContext>().ToSelf().InSingletonScope();
        Bind<CareerProfileContext>().ToSelf().InSingletonScope();
        Bind<PlayStylePopup>().ToSelf().InSingletonScope();
        Bind<TopScreenContext>().ToSelf().InSingletonScope();
        Bind<SearchContext>().ToSelf().InSingletonScope();
        Bind<TierManager>().ToSelf().InSingletonScope();
        Bind<TierScreen>().ToSelf().InSingletonScope();
        Bind<TierInfoPopup>().ToSelf().InSingletonScope();
        Bind<TalentService>().ToSelf().InSingletonScope();
        Bind<TalentScreen>().ToSelf().InSingletonScope();
        Bind<UpgradeTalentPopup>().ToSelf().InSingletonScope();
        Bind<TalentInfoPopup>().ToSelf().InSingletonScope();
        Bind<TalentMoveManager>().ToSelf().InSingletonScope();
        Bind<CreditsContext>().ToSelf().InSingletonScope();
        Bind<OptionsContext>().ToSelf().InSingletonScope();
        // Unlike the match GUI module, this binding overrides no constructor arguments, so
        // networkManager and optionsContext are left for Ninject to resolve normally.
        Bind<SettingsContext>().ToSelf().InSingletonScope();
        Bind<RateAppContext>().ToSelf().InSingletonScope();
        Bind<FlushHandler>().ToSelf().InSingletonScope();
        Bind<TooltipPopup>().ToSelf().InSingletonScope();
        Bind<FriendsBoardContext>().ToSelf().InSingletonScope();
        // This binding has no scope, so every consumer that asks for GameFriendsLoader gets its
        // own instance.
        Bind<GameFriendsLoader>().ToSelf();
        Bind<FriendInviteManager>().ToSelf().InSingletonScope();
        Bind<FriendRequestPopup>().ToSelf().InSingletonScope();
        Bind<BlackListContext>().ToSelf().InSingletonScope();
        Bind<FacebookFriends>().ToSelf().InSingletonScope();
        Bind<FacebookHandler>().ToSelf().InSingletonScope();
        Bind<GameCenterAccountSearcher>().ToSelf().InSingletonScope();
        Bind<FacebookAccountSearcher>().ToSelf().InSingletonScope();
        Bind<FacebookService>().ToSelf().InSingletonScope();
        Bind<GCManager>().ToSelf().InSingletonScope();
        Bind<IdleHeroViewLoader>().ToSelf().InSingletonScope();
        Bind<AchievementHandler>().ToSelf().InSingletonScope();
    }
}
