/*
 * Ninject bindings for the loading scene. LoadingContext, the three popups, PopupQueue and
 * GCManager share one instance each, while each request for LoadingConnectionLostContext gets a
 * new one. Every popup receives null for its shadowPopup constructor argument.
 */
using Assets.Scripts.Contexts.MenuContext.Popup;
using QuaneRel.Socials;
using UnityClient.UI.Popups;
using Ninject.Modules;

public class LoadingModule : NinjectModule
{
    public override void Load()
    {
        Bind<LoadingContext>().ToSelf().InSingletonScope();
        
        Bind<LoadingConnectionLostContext>().ToSelf();
        Bind<DialogPopup>().ToSelf().InSingletonScope().WithConstructorArgument("shadowPopup", (Popup)null);
        Bind<FBLoginPopup>().ToSelf().InSingletonScope().WithConstructorArgument("shadowPopup", (Popup)null);
        Bind<BanPopup>().ToSelf().InSingletonScope().WithConstructorArgument("shadowPopup", (Popup)null);
        
        Bind<PopupQueue>().ToSelf().InSingletonScope();
        Bind<GCManager>().ToSelf().InSingletonScope();
    }
}
