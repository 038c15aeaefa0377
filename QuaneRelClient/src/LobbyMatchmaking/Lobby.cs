/*
 * Client-side model of a matchmaking lobby that keeps its state, host and matchmaking properties
 * in step with Photon events. It raises PropertyChanged only when one of them actually changes.
 * Start and cancel requests go through the client only while the owning LobbyService reports this
 * instance as its current lobby; otherwise they return a false result without contacting the
 * server. Events the lobby does not handle itself are passed in turn to the player tracking, slot
 * and invite helpers built in the constructor.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ExitGames.Client.Photon;
using QuaneRel.Client.Guild;
using static QuaneRel.Client.Serialization.DataContract;
using QuaneRel.Db.Model.Entities.Static;
using static QuaneRel.Db.Model.Entities.User;
using QuaneRel.Events.Master;
using QuaneRel.InGame;
using QuaneRel.MasterServer.LobbyMatchmaking.Core.Core;
using QuaneRel.Operations.Master;

namespace QuaneRel.Client.LobbyMatchmaking
{
    public class Lobby : IPhotonEventsHandler, INotifyPropertyChanged
    {
        private readonly QuaneRelClient _client;
        private LobbyStateEnum _state;
        private PublishedInfo _host;
        private LobbyMatchmakingPropertiesValue _matchmakingProperties;
        private readonly LobbyService _lobbyService;

        public LobbyStateEnum State
        {
            get { return _state; }
            private set
            {
                // Repeated events carrying the same state are ignored, so subscribers are not
                // notified for no change.
                if(value == _state) return;
                _state = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null if creator has left
        /// </summary>
        public PublishedInfo Host
        {
            get { return _host; }
            internal set
            {
                // Equality is checked through the incoming value's Equals, so a host event
                // repeating the current host raises no notification.
                if(value.Equals(_host)) return;
                _host = value;
                OnPropertyChanged();
            }
        }

        public LobbyInfoValue Info { get; }

        public LobbyMatchmakingPropertiesValue MatchmakingProperties
        {
            get { return _matchmakingProperties; }
            private set
            {
                if(value.Equals(_matchmakingProperties)) return;
                _matchmakingProperties = value;
                OnPropertyChanged();
            }
        }

        public Lobby(QuaneRelClient client, LobbyService lobbyService, LobbyInfoValue info, PublishedInfo host, LobbyStateEnum state, LobbyMatchmakingPropertiesValue matchmakingProperties)
        {
            if(client == null) throw new ArgumentNullException("client");
            if (lobbyService == null) throw new ArgumentNullException("lobbyService");
            _client = client;
            Info = info;
            // No handler can be subscribed yet, so these setter calls only store the initial
            // values.
            Host = host;
            State = state;
            _lobbyService = lobbyService;
            MatchmakingProperties = matchmakingProperties;
            // The helpers are created after the lobby's own properties are set; PlayersTracking
            // also gets a reference to this lobby.
            Slots = new LobbySlots(client);
            Invites = new LobbyInvites(client);
            PlayersTracking = new PlayersTracking(this, client);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public LobbySlots Slots { get; }

        public LobbyInvites Invites { get; }

        public PlayersTracking PlayersTracking { get; }

        /// <summary>
        /// Only host can start
        /// Game server is created using rules set by host
        /// Client should provide GameServerInfo or some gamemode names
        /// Server then tries to create game using game server from GameServerInfo, or chooses one using gamemode and players
        /// If operation succeeded, Event about game starting will be sent to lobby members. After this, lobby transitions to "InGame" state
        /// </summary>
        public IOperationResult<bool> StartMatchmaking(GameMode[] gameTypes, Map map = null, bool debugFast = false)
        {
            // All argument checks throw before any request is sent; the map is optional, but a
            // given map must be active, and only its name is sent.
            if (gameTypes == null) throw new ArgumentNullException("gameTypes");
            if (gameTypes.Length == 0) throw new ArgumentException("Value cannot be an empty collection.", "gameTypes");
            if (map != null && !map.IsActive) throw new ArgumentException("Map should be active!", "map");
            // A lobby object the service no longer holds as current cannot start matchmaking and
            // gets a false result instead.
            if (_lobbyService.CurrentLobby != this) return new OperationResult<bool>(false);
            return
                _client.RequestAsync(OperationCode.JoinRandomGame, new JoinRandomGameRequest(gameTypes, map?.Name, _client.MasterService.GetPreferredGameServers(), debugFast),
                    false).ChainAsOkOrError();
        }

        /// <summary>
        /// Only host can stop
        /// </summary>
        public IOperationResult<bool> CancelMatchmaking()
        {
            if (_lobbyService.CurrentLobby != this) return new OperationResult<bool>(false);
            return _client.RequestAsync(OperationCode.LobbyCancelMatchmaking, null, false).ChainAsOkOrError();
        }

        bool IPhotonEventsHandler.TryHandleEvent(EventData photonEvent)
        {
            // The raw event code is cast to EventCode so it can be matched against the lobby cases
            // below.
            var code = (EventCode) photonEvent.Code;
            switch (code)
            {
                //received when someone joins/has left for another lobby. Also may occur when someone loses connection in lobby or reconnects, or gets disqualified from lobby
                case EventCode.LobbyStateChanged:
                    State = photonEvent.Event<GenericEnumEvent<LobbyStateEnum>>().Value;
                    break;
                case EventCode.LobbyStateChangedWithData:
                    var value = photonEvent.Event<LobbyStateChangedWithDataEvent>();
                    // Properties are assigned before State, so a handler reacting to the State
                    // change already sees the new properties.
                    MatchmakingProperties = value.Data;
                    State = value.State;
                    break;
                case EventCode.LobbyHostChanged:
                    // The published host info is passed through the client's ConfigureUserInfo
                    // before it replaces the current host.
                    Host = _client.ConfigureUserInfo(photonEvent.Event<GenericEvent<PublishedInfo>>().Value);
                    break;
                default:
                    // The helpers are tried in order and the first one that accepts the event
                    // stops the chain; if none accepts it, false is returned.
                    return ((IPhotonEventsHandler)PlayersTracking).TryHandleEvent(photonEvent) || Slots.TryHandleEvent(photonEvent) ||
                           ((IPhotonEventsHandler)Invites).TryHandleEvent(photonEvent);
            }
            // Each lobby-level case above counts as handled.
            return true;
        }

        void IPhotonEventsHandler.HandleUpdate()
        {
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName supplies the calling property's name, so a change made in the State
            // setter is reported as "State".
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
