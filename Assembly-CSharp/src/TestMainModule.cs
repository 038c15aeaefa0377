/*
 * Ninject module that binds TutorialContext and TutorialManager to themselves, with one shared
 * instance of each per kernel.
 */
using Ninject.Modules;
using UnityClient.TutorialSystem.Tutorial;

public class TestMainModule : NinjectModule
{
    public override void Load()
    {
        Bind<TutorialContext>().ToSelf().InSingletonScope();
        Bind<TutorialManager>().ToSelf().InSingletonScope();
    }
}
