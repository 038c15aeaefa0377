/*
 * Tracks which lobby the client is in and wraps the lobby operations sent to the server.
 * CreateLobby and LeaveLobby bracket their requests with Add and Remove on a counter shared with
 * UserInvitesService, and that counter backs IsEnteringOrLeavingLobby. Confirming or cancelling
 * ready switches the master service's matching state when the server answers Ok. CurrentLobby is
 * replaced or cleared by LobbyChanged events, and other events are offered to UserInvitesService
 * and then to the current lobby. A client state change away from an authenticated or joining
 * master connection clears the lobby and resets the counter.
 */
using System;
using ExitGames.Client.Photon;
using QuaneRel.Client.Guild;
using QuaneRel.MasterServer.LobbyMatchmaking.Core.Core;
using QuaneRel.Operations.Master;
using QuaneRel.Operations.Shared;
using QuaneRel.Shared;
using QuaneRel.Client.Serialization;
using QuaneRel.Events.Master;
#pragma warning disable 1591

namespace QuaneRel.Client.LobbyMatchmaking
{
    public class LobbyService : IPhotonEventsHandler
    {
        private readonly QuaneRelClient _client;

        public Lobby CurrentLobby { get; private set; }

        public event EventHandlerEx<CurrentLobbyChangedArgs> CurrentLobbyChanged;

        public UserInvitesService UserInvitesService { get; }

        public bool IsHost => CurrentLobby?.Host.Id == _client.User?.Id;

        /// <summary>
        ///     Gets a value, indicating whether the client is currently entering or
        ///     leaving a lobby.
        /// </summary>
        public bool IsEnteringOrLeavingLobby => (bool) _isEnteringOrLeavingLobby;

        private readonly BooleanCounter _isEnteringOrLeavingLobby = new BooleanCounter();
        
        public LobbyService(QuaneRelClient client)
        {
            if (client == null)
                throw new ArgumentNullException("client");
            _client = client;
            // Subscribing here lets a server switch or state change clear CurrentLobby even when
            // no LobbyChanged event arrives.
            _client.OnStateChangedHandler += _client_OnStateChangedHandler;
            // The same counter instance is handed over, so UserInvitesService works on the flag
            // exposed by IsEnteringOrLeavingLobby.
            UserInvitesService = new UserInvitesService(_isEnteringOrLeavingLobby, client);
        }

        public IOperationResult<bool> CreateLobby(int slots)
        {
            // The counter is raised before sending and lowered in the response chain, so the flag
            // covers the whole round trip of the request.
            _isEnteringOrLeavingLobby.Add();
            return _client.RequestAsync(OperationCode.LobbyCreate, 
                new GenericRequest<int>(slots), false).Chain(
                x =>
                {
                    _isEnteringOrLeavingLobby.Remove();
                }).ChainAsOkOrError();
        }

        public IOperationResult<bool> ConfirmReady()
        {
            return _client.RequestAsync(OperationCode.LobbyConfirmReady, null, false)
                .Chain(x =>
                {
                    // A null response counts as failure. Only an Ok return code marks the client
                    // as matching, and the same bool becomes the operation's result.
                    var loobyStarted = x?.ReturnCode == (int) ErrorCode.Ok;
                    if (loobyStarted)
                        _client.MasterService.SetInMatching();
                    return loobyStarted;
                });
        }

        public IOperationResult<bool> CancelReady()
        {
            return _client.RequestAsync(OperationCode.LobbyCancelReady, null, false)
                .Chain(x =>
                {
                    var loobyStartCanceled = x?.ReturnCode == (int) ErrorCode.Ok;
                    if (loobyStartCanceled)
                        _client.MasterService.ResetInMatching();
                    return loobyStartCanceled;
                });
        }

        public IOperationResult<bool> LeaveLobby()
        {
            _isEnteringOrLeavingLobby.Add();
            return _client.RequestAsync(OperationCode.LobbyLeave, null, false)
                .Chain(x =>
                {
                    _isEnteringOrLeavingLobby.Remove();
                    // Matching state is reset only when the server accepted the leave request; the
                    // counter is lowered either way.
                    if (x.ReturnCode == (int)ErrorCode.Ok)
                        _client.MasterService.ResetInMatching();
                    return x;
                }).ChainAsOkOrError();
        }

        public IOperationResult<bool> SendChatMessage(string message)
        {
            return _client.RequestAsync(
                OperationCode.LobbyChatMessage,
                new ChatMessageRequest(message, ChatMessageType.Lobby), true).ChainAsOkOrError();
        }

        bool IPhotonEventsHandler.TryHandleEvent(EventData photonEvent)
        {
            var code = (EventCode) photonEvent.Code;
            switch (code)
            {
                case EventCode.LobbyChanged:
                {
                    // A payload with more than one parameter carries a full lobby description.
                    // Anything else is read as a single bool saying whether this client was
                    // kicked, and the lobby is then cleared.
                    if (photonEvent.Parameters.Count > 1)
                    {
                        var ev = photonEvent.Event<LobbyChangedEvent>();
                        // A new Lobby is built on every such event instead of updating the
                        // previous one, and subscribers receive the new instance in the event
                        // args.
                        CurrentLobby = new Lobby(_client, this, (LobbyInfoValue) ev.Info,
                            _client.ConfigureUserInfo(ev.Host, false), ev.State,
                            (LobbyMatchmakingPropertiesValue) ev.MatchmakingProperties);
                        CurrentLobbyChanged?.Invoke(this, new CurrentLobbyChangedArgs(CurrentLobby));
                        break;
                    }

                    var wasKicked = photonEvent.Event<GenericEvent<bool>>().Value;
                    CurrentLobby = null;
                    CurrentLobbyChanged?.Invoke(this, new CurrentLobbyChangedArgs(wasKicked));
                    break;
                }

                default:
                {
                    // Unhandled codes go to UserInvitesService first and then to the current
                    // lobby. The || stops at the first handler that accepts. With no lobby and no
                    // match in the invites service, the event is reported unhandled.
                    return ((IPhotonEventsHandler)UserInvitesService).TryHandleEvent(photonEvent) ||
                           (CurrentLobby != null && ((IPhotonEventsHandler)CurrentLobby).TryHandleEvent(photonEvent));
                }
            }

            return true;
        }

        void IPhotonEventsHandler.HandleUpdate()
        {
        }

        private void _client_OnStateChangedHandler(object sender, ValueChangedEventArgs<ClientState> e)
        {
            // The lobby survives only while connected to the master server in the Authenticated or
            // Joining state; any other server or state clears it.
            if (!(_client.Server == QuaneRelClient.ServerConnection.MasterServer &&
                 (e.Value == ClientState.Authenticated || e.Value == ClientState.Joining)))
            {
                if (CurrentLobby != null)
                {
                    CurrentLobby = null;
                    // Reported as not kicked, since the lobby was dropped because of the client
                    // state rather than by the lobby itself.
                    CurrentLobbyChanged?.Invoke(this, new CurrentLobbyChangedArgs(false));
                }
                // Resetting the counter here discards any Add still waiting for its matching
                // Remove, so the flag cannot stay raised after the state change.
                _isEnteringOrLeavingLobby.Reset();
            }
        }
        #region Enternal structs

        public struct CurrentLobbyChangedArgs
        {
            public bool WasKicked { get; }

            public Lobby NewValue { get; }

            public CurrentLobbyChangedArgs(Lobby newValue)
            {
                // Zeroing the whole struct first assigns every field. Args built from a lobby
                // therefore have WasKicked false, and args built from a bool have NewValue null.
                this = new CurrentLobbyChangedArgs();
                NewValue = newValue;
            }

            public CurrentLobbyChangedArgs(bool wasKicked)
            {
                this = new CurrentLobbyChangedArgs();
                WasKicked = wasKicked;
            }
        }

        #endregion
    }
}
