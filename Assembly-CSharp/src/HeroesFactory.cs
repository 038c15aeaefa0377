/*
 * Builds hero mediators by rewiring a shared Ninject kernel for each hero and then resolving the
 * mediator from it. Each create call first passes the character class to the hero module. It then
 * removes the old bindings for the attack, shooting, talent and buff types and binds melee or
 * ranged implementations according to the class's Melee flag. Finally it resolves the mediator,
 * passing the actor by constructor-argument name. Bindings stay in the kernel after return, so
 * each mediator is built from whatever the most recent call wrote.
 */
using QuaneRel.Client;
using QuaneRel.Heroes.Controllers;
using QuaneRel.Heroes.Mediators;
using QuaneRel.Heroes.Views;
using Logic.AbilitySystem;
using Ninject;
using UnityClient;
using UnityClient.AbilitySystem.ActiveTalents;
using UnityClient.AbilitySystem.Buffs;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.MeleeSystem;
using UnityEngine;

public class HeroesFactory
{
    private readonly INetworkManager _networkManager;
    private readonly Ninject.IKernel _kernel;
    private readonly BattleHeroModule _heroModule;

    public HeroesFactory(INetworkManager networkManager, Ninject.IKernel kernel, BattleHeroModule heroModule)
    {
        _networkManager = networkManager;
        _kernel         = kernel;
        _heroModule     = heroModule;
    }

    public LocalHeroMediator CreateLocalMediator(QuaneRelRoomLocalActor actor, ThrowableObjectType throwableType)
    {
        // The class is handed to the hero module before any rebinding or resolution happens below.
        _heroModule.SetCharacterClass(actor.Info.Character.Class);

        // Ninject cannot resolve a service that has more than one matching binding, so every
        // service rebound below is unbound first, leaving exactly one binding per call.
        _kernel.Unbind<HeroActiveTalentsController>();
        _kernel.Unbind<HeroTalentsViewController>();
        _kernel.Unbind<HeroBuffController>();

        _kernel.Unbind<AbstractHeroAttackView>();
        _kernel.Unbind<BasicHeroAttackController>();
        _kernel.Unbind<HeroShootHandler>();

        _kernel.Unbind<IAimManager>();

        bool isMelee = actor.Info.Character.Class.Melee;

        // The melee path binds only the view and the aim manager; after the unbind above,
        // BasicHeroAttackController gets no explicit binding here.
        if (isMelee)
        {
            _kernel.Bind<AbstractHeroAttackView>().To<MeleeHeroAttackView>()
                   .WithConstructorArgument("maxTimeBetweenStrikes", 1.5f);
            _kernel.Bind<IAimManager>().To<MeleeLocalAimManager>();
        }
        else
        {
            _kernel.Bind<AbstractHeroAttackView>().To<RangeHeroAttackView>();
            _kernel.Bind<BasicHeroAttackController>().To<RangeHeroAttackController>();
            _kernel.Bind<IAimManager>().To<RangeLocalAimManager>();
        }

        // The string given to WithConstructorArgument must equal the constructor parameter's name;
        // renaming that parameter breaks this binding when the kernel resolves it.
        _kernel.Bind<HeroShootHandler>().ToSelf()
               .WithConstructorArgument("throwableType", throwableType);

        _kernel.Bind<HeroActiveTalentsController>().ToSelf();
        _kernel.Bind<HeroTalentsViewController>().ToSelf()
               .WithConstructorArgument("databasePath", "GameEntities/Databases/TalentsEffectsDatabase");
        _kernel.Bind<HeroBuffController>().ToSelf();

        // ConstructorArgument matches by parameter name, so the mediator's constructor must call
        // this parameter localActor; its other dependencies come from the bindings above.
        return _kernel.Get<LocalHeroMediator>(new Ninject.Parameters.ConstructorArgument("localActor", actor));
    }

    public RemoteHeroMediator CreateRemoteMediator(QuaneRelRoomActor actor, bool friendly, ThrowableObjectType throwableType)
    {
        _heroModule.SetCharacterClass(actor.Info.Character.Class);

        // Unlike the local path, IAimManager and HeroTalentsViewController are neither unbound nor
        // rebound here, so any bindings an earlier CreateLocalMediator call left stay in the
        // kernel.
        _kernel.Unbind<HeroActiveTalentsController>();
        _kernel.Unbind<HeroBuffController>();

        _kernel.Unbind<AbstractHeroAttackView>();
        _kernel.Unbind<BasicHeroAttackController>();
        _kernel.Unbind<HeroShootHandler>();

        bool isMelee = actor.Info.Character.Class.Melee;

        if (isMelee)
        {
            _kernel.Bind<AbstractHeroAttackView>().To<MeleeHeroAttackView>()
                   .WithConstructorArgument("maxTimeBetweenStrikes", 1.5f);
        }
        else
        {
            _kernel.Bind<AbstractHeroAttackView>().To<RangeHeroAttackView>();
            _kernel.Bind<BasicHeroAttackController>().To<RangeHeroAttackController>();
        }

        _kernel.Bind<HeroShootHandler>().ToSelf()
               .WithConstructorArgument("throwableType", throwableType);

        _kernel.Bind<HeroActiveTalentsController>().ToSelf();
        _kernel.Bind<HeroBuffController>().ToSelf();

        // Both actor and friendly are supplied by parameter name, so the remote mediator's
        // constructor must use exactly these names.
        return _kernel.Get<RemoteHeroMediator>(new Ninject.Parameters.ConstructorArgument("actor", actor),
                                               new Ninject.Parameters.ConstructorArgument("friendly", friendly));
    }
}
