/*
 * Binds one SplashContext per kernel, shared by everything resolved from it.
 */
using Ninject;
using Ninject.Modules;

public class SplashModule : NinjectModule
{
	public override void Load()
	{
		Bind<SplashContext>().ToSelf().InSingletonScope();
	}
}
