/*
 * Binds the in-match tutorial types: the manager, three step handlers given fixed world-space
 * arrow positions, a Totem with maxHealth 500, the tip arrow, and the shared TutorialDataHandler
 * instance.
 */
using UnityEngine;
using Ninject;
using Tutorial.Match;
using Ninject.Modules;
using Tutorial.EventSystem;
using Tutorial;
using UnityClient;

public class MatchTutorialModule: NinjectModule
{
    public override void Load()
    {
        Bind<MatchTutorialManager>().ToSelf().InSingletonScope();
        // WelcomeHandler and HudTutorialManager have no scope, so each request gets a new object.
        Bind<WelcomeHandler>().ToSelf();
        Bind<MovementHandler>().ToSelf().InSingletonScope()
            .WithConstructorArgument("arrowPosition", new Vector3(-6.38f, -0.144f, -10.13f));
        Bind<ApproachTotemHandler>().ToSelf().InSingletonScope()
            .WithConstructorArgument("arrowPosition", new Vector3(-0.01f, 0.219f, 13.768f));
        Bind<KillEnemyHandler>().ToSelf().InSingletonScope()
            .WithConstructorArgument("arrowPosition", new Vector3(-0.01f, 2f, 20.815f));
        Bind<Totem>().ToSelf().InSingletonScope()
            .WithConstructorArgument("maxHealth", 500);
        Bind<TipArrow>().ToSelf().InSingletonScope();
        Bind<HudTutorialManager>().ToSelf();

        // Resolves to the existing static instance on every request.
        Bind<TutorialDataHandler>().ToMethod(m => { return TutorialDataHandler.Instance; });

    }
}
