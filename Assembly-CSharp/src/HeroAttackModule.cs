/*
 * Picks shoot and aim managers by the class that receives them. Local and remote hero controllers
 * get local and remote shoot managers, and each shoot or melee manager gets its own kind of aim
 * manager. The spawner's delay is read from a DataLoader configured for MatchHeroModule.
 */
using Ninject.Modules;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.GameMatch.ShootSystem.Spawners;
using UnityClient.Heroes.Controllers;
using UnityClient.MeleeSystem;

public class HeroAttackModule : NinjectModule
{
    private DataLoader _dataLoader;

    public HeroAttackModule()
    { }

    public override void Load()
    {
        _dataLoader = DataLoader.Instance.Configure<MatchHeroModule>();

        Bind<Spawner>().ToSelf().WithConstructorArgument("delay", _dataLoader.GetIntValue<Spawner>("delay", 0));
        // WhenInjectedExactlyInto matches only that exact controller type; the aim bindings below
        // use WhenInjectedInto, which Ninject also applies to subclasses.
        Bind<IShootManager>().To<LocalShootManager>().WhenInjectedExactlyInto<LocalHeroController>();
        Bind<IShootManager>().To<RemoteShootManager>().WhenInjectedExactlyInto<RemoteHeroController>();

        // The singleton scope makes every LocalShootManager share one RangeLocalAimManager, while
        // the unscoped remote aim bindings give each remote manager a fresh one.
        Bind<IAimManager>().To<RangeLocalAimManager>().WhenInjectedInto<LocalShootManager>().InSingletonScope();
        Bind<IAimManager>().To<RemoteAimManager>().WhenInjectedInto<RemoteShootManager>();

        Bind<IAimManager>().To<RemoteAimManager>().WhenInjectedInto<RemoteMeleeManager>();

        Bind<IAimManager>().To<MeleeLocalAimManager>().WhenInjectedInto<LocalMeleeManager>().InSingletonScope();
    }
}
