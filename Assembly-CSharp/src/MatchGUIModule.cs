/*
 * Registers the match screen's user-interface services with a Ninject kernel. Most HUD, table,
 * popup and handler classes are bound to themselves as singletons, so within one kernel every
 * consumer shares one instance of each. Interfaces are mapped to concrete classes, and ITimer
 * picks its implementation from the class that asks for it. Load sets up a DataLoader first,
 * before declaring the bindings that need configured values.
 */
using QuaneRel.InputSystem;
using QuaneRel.Management.FakeStore;
using QuaneRel.Socials;
using QuaneRel.UI.Match.Hud;
using QuaneRel.Utils.Testing;
using Ninject.Modules;
using Options;
using UI.Match;
using UI.Match.Hud;
using UI.Match.Hud.Handlers;
using UI.Match.Hud.KingIndicator;
using UI.Match.Statistics;
using UnityClient;
using UnityClient.Common;
using UnityClient.Connection.Reconnect;
using UnityClient.GameMatch;
using UnityClient.Heroes;
using UnityClient.Store;
using UnityClient.Store.IAP.Classes;
using UnityClient.Store.Purchasers;
using UI.Menu.Score;

public class MatchGUIModule : NinjectModule
{
    private DataLoader _dataLoader;

    public override void Load()
    {
        // This must run before the ILoginPopup binding below, because that binding reads
        // targetLevel from this loader while Load runs, not each time the popup is created.
        _dataLoader = DataLoader.Instance.Configure<MatchGUIModule>();

        Bind<HudAbilityManager>().ToSelf().InSingletonScope();
        Bind<MatchContext>().ToSelf().InSingletonScope();
        Bind<HeaderContext>().ToSelf().InSingletonScope();
        Bind<ScoreContext>().ToSelf().InSingletonScope();
        Bind<GameModePopup>().ToSelf().InSingletonScope();
        Bind<StatisticsTable>().ToSelf().InSingletonScope();
        Bind<MatchTableHandler>().ToSelf().InSingletonScope();
        Bind<RoundTableHandler>().ToSelf().InSingletonScope();
        Bind<InstantTableHandler>().ToSelf().InSingletonScope();
        Bind<ScoreHandler>().ToSelf().InSingletonScope();
        Bind<SimpleConnectionLostContext>().ToSelf().InSingletonScope();
        Bind<ReconnectManager>().ToSelf().InSingletonScope();
        // The binding has no scope, so the lambda runs on every resolution and returns whatever
        // MapManager.Instance holds at that moment.
        Bind<IMapManager>().ToMethod(m => MapManager.Instance);
        Bind<ILoginPopup>().To<MatchLoginPopupContext>().InSingletonScope().WithConstructorArgument("targetLevel",
            _dataLoader.GetStringValue<MatchLoginPopupContext>("targetLevel"));
        Bind<HudContext>().ToSelf().InSingletonScope();
        Bind<MatchOrRoundCompleteContext>().ToSelf().InSingletonScope();
        Bind<PauseHandler>().ToSelf().InSingletonScope();
        // Both arguments are supplied as null, so Ninject does not try to resolve networkManager
        // or optionsContext when it builds the settings screen inside a match.
        Bind<SettingsContext>().ToSelf().InSingletonScope().WithConstructorArgument("networkManager", null)
            .WithConstructorArgument("optionsContext", null);
        // The five ITimer bindings have no scope, so each requesting object gets a fresh timer.
        // The type being constructed decides which implementation it gets; for example, HudContext
        // receives a MatchTimerContext.
        Bind<ITimer>().To<RoundTimerContext>().WhenInjectedInto<RoundTableHandler>();
        Bind<ITimer>().To<MatchTimerContext>().WhenInjectedInto<HudContext>();
        Bind<ITimer>().To<ControlAreaTimer>().WhenInjectedInto<ControlAreaHandler>();
        Bind<ITimer>().To<DestroyNexusTimer>().WhenInjectedInto<DestroyNexusHandler>();
        Bind<ITimer>().To<HudAbilityTimerContext>().WhenInjectedInto<HudAbilityButtonContext>();
        Bind<TimerFiber>().ToSelf().InSingletonScope();
        Bind<BuffIconManager>().ToSelf().InSingletonScope();
        Bind<IInputController>().To<JoystickController>().InSingletonScope();

        Bind<StoreContext>().ToSelf().InSingletonScope();
        Bind<ShadowPopup>().ToSelf().InSingletonScope();
        Bind<RefillPotionPopup>().ToSelf().InSingletonScope();
        Bind<FreezePowerPopup>().ToSelf().InSingletonScope();
        // The match routes store calls through FakeStore and EmptyInAppPurchaser, the same pair
        // the menu module binds.
        Bind<IStore>().To<FakeStore>().InSingletonScope();
        Bind<IInAppPurchaser>().To<EmptyInAppPurchaser>().InSingletonScope();
        Bind<ExecutionFiber>().ToSelf().InSingletonScope();
        // WhenInjectedExactlyInto matches only these exact popup types, not their subclasses. Each
        // popup gets its own unscoped PopupJumper: TOP for the refill popup and RIGHT for the
        // freeze popup.
        Bind<PopupJumper>().ToSelf().WhenInjectedExactlyInto<RefillPotionPopup>().WithConstructorArgument("side", PopupJumper.JumpSide.TOP);
        Bind<PopupJumper>().ToSelf().WhenInjectedExactlyInto<FreezePowerPopup>().WithConstructorArgument("side", PopupJumper.JumpSide.RIGHT);

        Bind<ControlAreaHandler>().ToSelf().InSingletonScope();
        Bind<CaptureTheFlagHandler>().ToSelf().InSingletonScope();
        Bind<ProtectTheKingHandler>().ToSelf().InSingletonScope();
        Bind<KingIndicatorContext>().ToSelf().InSingletonScope();
        Bind<DestroyNexusHandler>().ToSelf().InSingletonScope();
        Bind<GCManager>().ToSelf().InSingletonScope();
        Bind<TestingHeroConsoleContext>().To<TestingHeroConsoleContext>().InSingletonScope();
    }
}
