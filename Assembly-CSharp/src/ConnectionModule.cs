/*
 * Ninject bindings for the connection layer. The connection manager, account searchers, auth
 * handler, user controller and lost-connection popup are each one instance per kernel. The network
 * manager is taken from its static instance.
 */
using Connection.UI;
using Ninject.Modules;
using UnityClient;
using UnityClient.Connection;
using UnityClient.Connection.Interfaces;

public class ConnectionModule : NinjectModule
{
    public override void Load()
    {
        Bind<IConnectionManager>().To<ConnectionManager>().InSingletonScope();
        Bind<INetworkManager>().ToMethod(m => NetworkManager.Instance);
        Bind<GameCenterAccountSearcher>().ToSelf().InSingletonScope();
        Bind<FacebookAccountSearcher>().ToSelf().InSingletonScope();
        Bind<StartupFBAuthHandler>().ToSelf().InSingletonScope();
        Bind<SocialPlatformUserController>().ToSelf().InSingletonScope();
        Bind<MasterConnectionLostPopup>().ToSelf().InSingletonScope();
    }
}
