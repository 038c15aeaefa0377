/*
 * Binds the hero-related types for a match and chooses the hero view class from the character
 * class stored on this module. Hero, its strike and cooldown handlers and the views have no scope,
 * so each resolution builds a new object. The ability, buff and particle services are shared
 * singletons. SetCharacterClass must be called before an IHeroView is resolved, because every view
 * condition reads _characterClass at the moment of the request.
 */
using QuaneRel.Abilities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Heroes.Views;
using Ninject.Modules;
using System;
using UnityClient;
using UnityClient.AbilitySystem;
using UnityClient.AbilitySystem.Buffs;
using UnityClient.Heroes;
using UnityClient.Heroes.Models;
using UnityClient.Heroes.Views;
using UnityClient.Heroes.Views.Handlers;

public class MatchHeroModule : NinjectModule
{
    private CharacterClass _characterClass;
    private DataLoader _dataLoader;

    /// <summary>
    /// Replaces the class that the IHeroView conditions compare against. Later resolutions then
    /// pick the view for the new class without reloading the module.
    /// </summary>
    public void SetCharacterClass(CharacterClass characterClass)
    {
        _characterClass = characterClass;
    }

    public override void Load()
    {
        _dataLoader = DataLoader.Instance.Configure<MatchHeroModule>();

         // The factory receives this module object itself, so it holds the same instance whose
         // _characterClass the view conditions read.
         Bind<HeroesFactory>().ToSelf().InSingletonScope().WithConstructorArgument("heroModule", this);

        Bind<Hero>().ToSelf().WithConstructorArgument("maxSpeed", GlobalVariables.ForwardSpeed).WithConstructorArgument("initialJumpSpeed", GlobalVariables.JumpSpeed);
        Bind<IColorHandler>().To<ColorHandler>();
        Bind<StrikeHandler>().ToSelf().WithConstructorArgument("maxTimeBetweenStrikes", 1.5f).WithConstructorArgument("minChargingTime", 0.6f);
        Bind<AttackCooldownHandler>().ToSelf().WithConstructorArgument("cooldownTime", 0.15f);

        // Each condition compares the class name with case-sensitive ordinal Equals. A name that
        // matches none of these nine entries leaves no active IHeroView binding. A null
        // _characterClass throws when a condition runs.
        Bind<IHeroView>().To<KnightView>().When(c => _characterClass.Name.Equals("Warrior")).WithConstructorArgument("spawnThrowableDelay", 0);
        Bind<IHeroView>().To<ArcherView>().When(c => _characterClass.Name.Equals("Archer")).WithConstructorArgument("spawnThrowableDelay", 0.3f);
        Bind<IHeroView>().To<MageView>().When(c => _characterClass.Name.Equals("Mage")).WithConstructorArgument("spawnThrowableDelay", 0.3f);
        Bind<IHeroView>().To<NecromancerView>().When(c => _characterClass.Name.Equals("Necromancer")).WithConstructorArgument("spawnThrowableDelay", 0.5f);
        Bind<IHeroView>().To<RogueView>().When(c => _characterClass.Name.Equals("Rogue")).WithConstructorArgument("spawnThrowableDelay", 0);
        Bind<IHeroView>().To<PriestView>().When(c => _characterClass.Name.Equals("Priest")).WithConstructorArgument("spawnThrowableDelay", 0.3f);
        Bind<IHeroView>().To<MonkView>().When(c => _characterClass.Name.Equals("Monk")).WithConstructorArgument("spawnThrowableDelay", 0);
		Bind<IHeroView>().To<HunterView>().When(c => _characterClass.Name.Equals("Hunter")).WithConstructorArgument("spawnThrowableDelay", 0.3f);
		Bind<IHeroView>().To<PaladinView>().When(c => _characterClass.Name.Equals("Paladin")).WithConstructorArgument("spawnThrowableDelay", 0);
		
        Bind<InstantStatManager>().ToSelf().InSingletonScope();
        Bind<AbilityFactory>().ToSelf().InSingletonScope();
        Bind<BuffFactory>().ToSelf().InSingletonScope();
        Bind<BuffParticlesHandler>().ToSelf().InSingletonScope();
        Bind<AbilityParticleRepository>().ToSelf().InSingletonScope();
        Bind<HitParticlesHandler>().ToSelf().InSingletonScope();
        Bind<BuffParticlesPool>().ToSelf().InSingletonScope();
    }
}
