/*
 * Registers with Ninject what a deathmatch needs. The network manager is taken from its static
 * Instance, and loot, match launch and finish, tracking, the match manager, controller settings
 * and surfaces are singletons. The finisher's TargetLevel and the controller's three tuning
 * arguments are read from a DataLoader configured for this module, once, while Load runs.
 */
using QuaneRel.InputSystem;
using Ninject.Modules;
using UnityClient;
using UnityClient.GameMatch;
using UnityClient.GameMatch.Finisher;
using UnityClient.GameMatch.Launcher;
using UnityClient.GameMatch.Loot;
using UnityClient.GameMatch.TrackingSystem;

public class DeathmatchModule : NinjectModule
{
    private DataLoader _dataLoader;

    public DeathmatchModule()
    {
    }

    public override void Load()
    {
        // Must come first: the bindings below read their values through _dataLoader, which would
        // still be null without this assignment.
        _dataLoader = DataLoader.Instance.Configure<DeathmatchModule>();

        // No scope is given, so Ninject calls the lambda on every request and returns whatever
        // NetworkManager.Instance holds then.
        Bind<INetworkManager>().ToMethod(m => NetworkManager.Instance);
        Bind<LootManager>().ToSelf().InSingletonScope();
        Bind<IMatchLauncher>().To<MatchLauncher>().InSingletonScope();
        // WithPropertyValue makes Ninject set the TargetLevel property after it constructs
        // MatchFinisher, using the string read here.
        Bind<IMatchFinisher>().To<MatchFinisher>().InSingletonScope()
            .WithPropertyValue("TargetLevel", _dataLoader.GetStringValue<MatchFinisher>("TargetLevel"));
        Bind<ITrackerManager>().To<TrackerManager>().InSingletonScope();
        Bind<MatchManager>().To<MatchManager>().InSingletonScope();
        Bind<ControllerSettings>().ToSelf().InSingletonScope()
            .WithConstructorArgument("maxAngle", _dataLoader.GetFloatValue<ControllerSettings>("maxAngle", 0f))
            .WithConstructorArgument("forwardThreshold", _dataLoader.GetFloatValue<ControllerSettings>("forwardThreshold", 0f))
            .WithConstructorArgument("backwardThreshold", _dataLoader.GetFloatValue<ControllerSettings>("backwardThreshold", 0f));

        Bind<ControllerSettingsContext>().ToSelf().InSingletonScope();
        Bind<SurfaceHandler>().ToSelf().InSingletonScope();
    }
}
