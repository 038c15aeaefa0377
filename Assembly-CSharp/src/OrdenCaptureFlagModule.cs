/*
 * Binds the core match services for the capture-the-flag mode: network access, loot, launching,
 * finishing, tracking and controller settings. Configured values come from a DataLoader set up for
 * this module at the start of Load.
 */
using QuaneRel.InputSystem;
using QuaneRel.Utils;
using Ninject.Modules;
using UnityClient;
using UnityClient.GameMatch;
using UnityClient.GameMatch.Finisher;
using UnityClient.GameMatch.Launcher;
using UnityClient.GameMatch.Loot;
using UnityClient.GameMatch.TrackingSystem;

public class OrdenCaptureFlagModule : NinjectModule
{
    private DataLoader _dataLoader;

    public override void Load()
    {
        _dataLoader = DataLoader.Instance.Configure<OrdenCaptureFlagModule>();

        Bind<INetworkManager>().ToMethod(m => NetworkManager.Instance);
        Bind<LootManager>().ToSelf().InSingletonScope();
        Bind<IMatchLauncher>().To<OrdenBattleLauncher>().InSingletonScope();
		// TargetLevel is set by property injection after the finisher is built. Its value is a
		// string read once while Load runs.
		Bind<IMatchFinisher>()
			.To<MatchFinisher>()
			.InSingletonScope()
			.WithPropertyValue("TargetLevel", _dataLoader.GetStringValue<MatchFinisher>("TargetLevel"));
		Bind<ITrackerManager>().To<TrackerManager>().InSingletonScope();
            Bind<MatchManager>().To<MatchManager>().InSingletonScope();
        // Each threshold is read from the loader with 0f passed as the second argument. All three
        // go in as constructor arguments of the single ControllerSettings instance.
        Bind<ControllerSettings>().ToSelf().InSingletonScope().
            WithConstructorArgument("maxAngle",
                _dataLoader.GetFloatValue<ControllerSettings>("maxAngle", 0f)).
            WithConstructorArgument("forwardThreshold",
                _dataLoader.GetFloatValue<ControllerSettings>("forwardThreshold", 0f)).
            WithConstructorArgument("backwardThreshold", _dataLoader.GetFloatValue<ControllerSettings>("backwardThreshold", 0f));
        Bind<ControllerSettingsContext>().ToSelf().InSingletonScope();
    }
}
