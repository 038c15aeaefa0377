/*
 * Root binding context holding the match, menu, connection and loading-bar contexts in EZData
 * variable contexts. The network manager comes through the constructor. ConnectionContext,
 * ReconnectManager and LoadingBar are set by Ninject property injection after construction, so
 * they are not available inside the constructor. MatchContext and MenuContext carry no [Inject]
 * and have to be assigned by other code.
 */
using EZData;
using QuaneRel.Client.Serialization;
using UnityClient.Connection.Reconnect;
using Ninject;
using UnityClient;

public class MainContext : Context
{
    public readonly VariableContext<MatchContext> MatchContextEzVariableContext = new VariableContext<MatchContext>();
    public MatchContext MatchContext { get { return MatchContextEzVariableContext.Value; } set { MatchContextEzVariableContext.Value = value; } }

    /// <summary>
    /// The only variable context here created with an explicit null initial value.
    /// </summary>
    public readonly VariableContext<MenuContext> MenuContextEzVariableContext = new VariableContext<MenuContext>(null);
    public MenuContext MenuContext { get { return MenuContextEzVariableContext.Value; } set { MenuContextEzVariableContext.Value = value; } }

    private readonly INetworkManager _networkManager;

    public readonly VariableContext<ConnectionContext> ConnectionContextEzVariableContext = new VariableContext<ConnectionContext>();
    [Inject] public ConnectionContext ConnectionContext { get { return ConnectionContextEzVariableContext.Value; } set { ConnectionContextEzVariableContext.Value = value; } }

    [Inject] public ReconnectManager ReconnectManager { get; set; }

    public MainContext(INetworkManager networkManager)
    {
        _networkManager = networkManager;
    }

    public readonly VariableContext<LoadingBarContext> LoadingBarEzVariableContext = new VariableContext<LoadingBarContext>();
    [Inject] public LoadingBarContext LoadingBar { get { return LoadingBarEzVariableContext.Value; } set { LoadingBarEzVariableContext.Value = value; } }


}
