using System;
using QuaneRel.Client;
using UnityClient.Connection.Reconnect.Successors;

namespace UnityClient.Connection.Reconnect
{
    /// <summary>
    /// Watches the authenticated client: a lost connection starts the reconnect attempts, their
    /// failure ends in DisconnectedSuccessor, and the authentication that follows a reconnect is
    /// reported through OnAuthenticated.
    /// </summary>
    public class ReconnectManager : IConfigurable
    {
        private readonly INetworkManager _networkManager;
        private QuaneRelClient _client;
        private bool _reconnecting;

        public ReconnectManager(INetworkManager networkManager, ReconnectSuccessor reconnectSuccessor)
        {
            _networkManager = networkManager;
            ReconnectSuccessor = reconnectSuccessor;
            DisconnectedSuccessor = new DisconnectedSuccessor();
            ReconnectSuccessor.Failor = DisconnectedSuccessor;
            DisconnectedSuccessor.Successor = ReconnectSuccessor;
            ReconnectSuccessor.OnActivated += () => _reconnecting = true;
        }

        public ReconnectSuccessor ReconnectSuccessor { get; private set; }

        public DisconnectedSuccessor DisconnectedSuccessor { get; private set; }

        public event Action OnAuthenticated;

        /// <summary>
        /// Follows the current client; called after each authentication from the start screen.
        /// </summary>
        public void Configure()
        {
            if (_client != null)
            {
                _client.OnStateChangedHandler -= client_OnStateChangedHandler;
            }
            _client = _networkManager.Client;
            _client.OnStateChangedHandler += client_OnStateChangedHandler;
        }

        private void client_OnStateChangedHandler(object sender, ValueChangedEventArgs<ClientState> e)
        {
            // a ban is no lost connection: trying again can't succeed, the disconnected state shows it
            if (e.Value == ClientState.Disconnected && _client.DisconnectedCause == DisconnectCause.Ban)
            {
                DisconnectedSuccessor.Start();
            }
            else if (e.Value == ClientState.Disconnected && !ReconnectSuccessor.Activated)
            {
                ReconnectSuccessor.Start();
            }
            else if (e.Value == ClientState.Authenticated && _reconnecting)
            {
                _reconnecting = false;
                if (OnAuthenticated != null)
                {
                    OnAuthenticated();
                }
            }
        }
    }
}
