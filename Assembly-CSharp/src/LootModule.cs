/*
 * Binds each of the five loot types to itself without a scope, so every request builds a new
 * instance.
 */
using Match.Loot;
using Ninject.Modules;

public class LootModule : NinjectModule
{
    public LootModule()
    {
    }

    public override void Load()
    {
        Bind<Coin>().To<Coin>();
        Bind<Crystal>().To<Crystal>();
        Bind<ExperiencePoint>().To<ExperiencePoint>();
        Bind<Potion>().To<Potion>();
        Bind<Life>().To<Life>();
    }
}
