/*
 * Ninject bindings for a battle hero. The factory, hero model, attack and camera parts get fixed
 * constructor values. The HeroDummy subtype and its throw delay are chosen from the class set
 * through SetCharacterClass. Throwable and buff particle pools are taken from the battle
 * container.
 */
using ExitGames.Client.Photon;
using QuaneRel.Abilities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Heroes.Cameras;
using QuaneRel.Heroes.Dummies;
using QuaneRel.Heroes.Models;
using QuaneRel.Heroes.Shoot;
using QuaneRel.Heroes.Views;
using QuaneRel.Pools;
using Ninject.Modules;
using Ninject.Syntax;
using SimpleLogger;
using UnityClient;
using UnityClient.AbilitySystem;
using UnityClient.Common;
using UnityClient.Heroes;
using UnityClient.PoolManager;
using UnityEngine;

public class BattleHeroModule : NinjectModule
{
    /// <summary>
    /// The HeroDummy conditions read this each time a HeroDummy is resolved, not at Load. It must
    /// therefore be set before that resolution, since a null class makes the conditions throw.
    /// </summary>
    private CharacterClass _characterClass;
    private DataLoader _dataLoader;

    public void SetCharacterClass(CharacterClass characterClass)
    {
        _characterClass = characterClass;
    }

    public override void Load()
    {
        _dataLoader = DataLoader.Instance.Configure<MatchHeroModule>();

        // One factory per kernel; the bindings below without a scope create a new instance on
        // every request.
        Bind<HeroesFactory>().ToSelf().InSingletonScope()
            .WithConstructorArgument("heroModule", this);

        // The speed values are read from GlobalVariables once, when Load runs, so later changes
        // there do not reach heroes built from this binding.
        Bind<UnityClient.Heroes.Models.Hero>().ToSelf()
            .WithConstructorArgument("maxSpeed", GlobalVariables.ForwardSpeed)
            .WithConstructorArgument("initialJumpSpeed", GlobalVariables.JumpSpeed);

        Bind<MeleeHeroAttackView>().ToSelf()
            .WithConstructorArgument("maxTimeBetweenStrikes", 1.5f);

        Bind<AttackCooldownHandler>().ToSelf()
            .WithConstructorArgument("cooldownTime", 0.15f);

        // The transform data is fetched from the loader once at Load, and that same value is
        // passed to every camera built from this binding.
        Bind<BattleLocalHeroCamera>().ToSelf()
            .WithConstructorArgument("initialTransfomData", _dataLoader.GetTransformDataValue<BattleLocalHeroCamera>("initialTransfomData"));

        // Dummy type is picked by character class id, the nexus structure's by its name (it takes
        // the warrior's); other classes of id 4 or above 9 have no binding, so resolving HeroDummy
        // fails for them.
        Bind<HeroDummy>().To<WarriorDummy>().When(c => _characterClass.Name == "NexusStructure")
            .WithConstructorArgument("throwDelayInSec", 0f);

        Bind<HeroDummy>().To<WarriorDummy>().When(c => _characterClass.Id == 1)
            .WithConstructorArgument("throwDelayInSec", 0);

        Bind<HeroDummy>().To<ArcherDummy>().When(c => _characterClass.Id == 2)
            .WithConstructorArgument("throwDelayInSec", 0.3f);

        Bind<HeroDummy>().To<MageDummy>().When(c => _characterClass.Id == 3)
            .WithConstructorArgument("throwDelayInSec", 0.3f);

        Bind<HeroDummy>().To<RogueDummy>().When(c => _characterClass.Id == 5)
            .WithConstructorArgument("throwDelayInSec", 0);

        Bind<HeroDummy>().To<PriestDummy>().When(c => _characterClass.Id == 6)
            .WithConstructorArgument("throwDelayInSec", 0.3f);

        Bind<HeroDummy>().To<MonkDummy>().When(c => _characterClass.Id == 7)
            .WithConstructorArgument("throwDelayInSec", 0);

        Bind<HeroDummy>().To<HunterDummy>().When(c => _characterClass.Id == 8)
            .WithConstructorArgument("throwDelayInSec", 0.3f);

        Bind<HeroDummy>().To<PaladinDummy>().When(c => _characterClass.Id == 9)
            .WithConstructorArgument("throwDelayInSec", 0);

        Bind<AbilityParticleRepository>().ToSelf().InSingletonScope();
        Bind<HitParticlesHandler>().ToSelf().InSingletonScope();

        // ToMethod runs on each request, so callers get whatever pool BattleContainer holds at
        // that moment rather than one captured at Load.
        Bind<IThrowablePool>().ToMethod(m => BattleContainer.Instance.ThrowablePool);

        Bind<BuffParticlesPool>().ToMethod(m => BattleContainer.Instance.BuffParticlesPool);
    }
}
