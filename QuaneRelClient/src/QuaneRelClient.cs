/*
 * Runs one user's network session: it connects to a master server, authenticates, moves to a game
 * server when asked and back again, and routes responses and events to the registered services.
 * All traffic goes through a single peer guarded by _peerLock. Update, driven by the optional loop
 * thread or by the caller, takes UpdateLock and then _peerLock, runs scheduled actions, ticks
 * handlers, dispatches incoming commands and sends outgoing ones. Peer status callbacks move the
 * ClientState machine in OnStatusChanged, which also chains the disconnect-then-connect hop
 * between servers. One of the Connect... methods must be called first; after that, Connect
 * reconnects with the stored request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Aqla;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using QuaneRel.Client.Guild;
using QuaneRel.Operations.Game;
using QuaneRel.Operations.Master;
using QuaneRel.Client.Serialization;
using JetBrains.Annotations;
using QuaneRel.Client.Friends;
using QuaneRel.Common.Cheats;
using QuaneRel.Common.GameBalance;
using QuaneRel.Db.Model;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Services;
using QuaneRel.Operations;
using QuaneRel.Operations.Shared;
using QuaneRel.Shared;
using Lite.Operations;
using static QuaneRel.Client.Serialization.DataContract;
using Game = QuaneRel.Operations.Game;
using Master = QuaneRel.Operations.Master;
using User = QuaneRel.Db.Model.Entities.User;
using DataMemberAttribute = QuaneRel.Client.Serialization.DataMemberAttribute;

namespace QuaneRel.Client
{
    public class QuaneRelClient: IDisposable
    {
        /// <summary>
        /// Averages the last ten sampled round trip times and skips zero slots that are not yet
        /// filled. Samples of 100 and 120 plus eight zeros give 110. When every slot is zero,
        /// DefaultIfEmpty supplies a single 0, so the result is 0 rather than an exception.
        /// </summary>
        public int RoundTripTime
        {
            get
            {
                return (int)_roundTripTimes.Where(t => t != 0).DefaultIfEmpty().Average();
            }
        }

        /// <summary>
        /// Caps in milliseconds for the receive timeout computed in Update, one per server type.
        /// The computed value is first lowered to these caps and then raised to the Min values
        /// below.
        /// </summary>
        public int MasterPingTimeoutMax { get; set; } = 20000;
        public int GamePingTimeoutMax { get; set; } = 7000;
        public int MasterPingTimeoutMin { get; set; } = 4000;
        public int GamePingTimeoutMin { get; set; } = 4000;

        /// <summary>
        /// Sent to the master in InitializeClientVersion before authentication. It is also the
        /// value RequiredClientVersion starts from and returns to on each master connect.
        /// </summary>
        public static readonly string ClientVersion;

        /// <summary>
        /// Registers the protocol types once, before any instance exists, so every request and
        /// response can be serialized from the first connect.
        /// </summary>
        static QuaneRelClient()
        {
            ProtocolTypesInitializer.Initialize();
            ClientVersion = "1.15.0.47";
            Console.WriteLine("Client version: " + ClientVersion);
        }

        /// <summary>
        /// Guards _toDo, the combined delegate of actions queued by Schedule and drained once per
        /// Update.
        /// </summary>
        private readonly object _toDoLock = new object();
        /// <summary>
        /// Master handlers see events only while connected to the master, and game handlers see
        /// them otherwise. Shared handlers always get first chance at an event. All three lists get
        /// HandleUpdate on every Update, whichever server is connected.
        /// </summary>
        private readonly List<IPhotonEventsHandler> _masterEventsHandlers = new List<Guild.IPhotonEventsHandler>();
        private readonly List<IPhotonEventsHandler> _gameEventsHandlers = new List<Guild.IPhotonEventsHandler>();
        private readonly List<IPhotonEventsHandler> _sharedEventsHandlers = new List<Guild.IPhotonEventsHandler>();
        public UserService User { get; internal set; }
        public event Action OnUserDataUpdated;

        internal void RaiseOnUserDataUpdated()
        {
            if (OnUserDataUpdated != null)
                OnUserDataUpdated();
        }

        public StaticDataService StaticData
        {
            get;
            internal set;
        }

        /// <summary>
        /// Null until StaticData has been set.
        /// </summary>
        public BalanceService Balance => StaticData == null ? null : StaticData.GameBalance;

        public ChatService Chat
        {
            get;
            private set;
        }

        public MasterService MasterService
        {
            get;
        }

        public GameService GameService
        {
            get;
        }

        /// <summary>
        /// Local UTC shifted by the offset measured at master authentication. If the server
        /// timestamp was 5 s ahead of the local clock, the offset is +5 s and every read adds it.
        /// </summary>
        public DateTime ServerUtcNow { get { return DateTime.UtcNow.Add(_utcCurrentToServerTimeDiff); } }

        public string MasterServerAddress { get { return _connectionArguments.Host; }}

        public QuaneRelClient(ConnectionArguments connectionArguments, bool noNearestGameServerCheck, bool collectNetworkStats = true)
            : this(new PhotonClientPeer.Factory(), connectionArguments, noNearestGameServerCheck, collectNetworkStats)
        {
        }

        /// <summary>
        /// Callers can hold this lock to keep Update from running. It is always taken before
        /// _peerLock, both here in the constructor and in Update, so the two locks are acquired in
        /// one fixed order.
        /// </summary>
        public readonly object UpdateLock = new object();
        private readonly object _peerLock = new object();
        public QuaneRelClient(IPhotonPeerFactory photonPeerFactory, ConnectionArguments connectionArguments, bool noNearestGameServerCheck, bool collectNetworkStats = true, bool skipQueueWarnings = false)
        {
            if (photonPeerFactory == null)
                throw new ArgumentNullException("photonPeerFactory");

            // Both locks are held for the whole setup. The loop thread started below therefore
            // blocks on UpdateLock until every field, including the timer, is assigned.
            lock (UpdateLock)
            lock (_peerLock)
            {
                _responsesHandlingQueue = new ResponsesHandlingQueue(skipQueueWarnings);
                _context = new ClientSynchronizationContext(this);
                _connectionArguments = connectionArguments;
                MasterService = new MasterService(this, noNearestGameServerCheck, photonPeerFactory);
                GameService = new GameService(this);
                _peer = photonPeerFactory.CreatePhotonPeer(new PeerListener(this));
                // The services are initialized only after the peer exists, while their
                // constructors ran before it was created.
                MasterService.Initialize();
                GameService.Initialize();
                LeaveLobbyOnNextConnect = true;

                Console.WriteLine("QuaneRelClient created");

                // The chat service is registered as shared, so it sees events on both servers
                // before the server-specific handlers do.
                RegisterEventHandler(Chat = new ChatService(this), RegisterHandlerType.Shared);
                // Without the loop thread the caller must call Update itself. Marking the loop as
                // already stopped lets CloseThreaded complete at once.
                if (connectionArguments.CreateGameLoopThread)
                {
                    new Thread(UpdateLoop)
                        {
                            IsBackground = true,
                            CurrentCulture = CultureInfo.CurrentCulture,
                        }
                        .Start();
                }
                else
                    _isUpdateLoopStopped = true;

                if (collectNetworkStats)
                {
                    _peer.TrafficStatsEnabled = true;
                    _peer.TrafficStatsReset();
                }

                // Fires every 100 ms, starting after 100 ms, so acknowledgements keep flowing when
                // Update stalls; see SendAcks.
                _acksTimer = new Timer(state => SendAcks(), null, 100, 100);

            }
        }

        /// <summary>
        /// Uninitialized counts as not connecting, so a freshly built client passes
        /// ThrowIfCantMakeNewConnection.
        /// </summary>
        private bool IsConnectedOrConnecting
        {
            get { return State != ClientState.Disconnected && State != ClientState.Uninitialized; }
        }

        /// <summary>
        /// Sends a register request on the first master connection. On success the stored request
        /// is replaced by an authenticate request carrying the returned token, so later reconnects
        /// authenticate instead of registering again. The result carries that token, the user's
        /// published info and the level.
        /// </summary>
        public IOperationResult<RestoreAuthKeyResponse> ConnectWithRegister(string country, string client, string cheaterStartCheatCode = null)
        {
            ThrowIfCantMakeNewConnection();
            _masterAuthRequest = new RegisterRequest
            {
                Client = client,
                Country = country,
                ConfigurationPairs = _connectionArguments.ConfigurationPairs,
                DevicePushToken = _connectionArguments.DeviceToken,
                ClientType = _connectionArguments.ClientType,
                CheaterStartCheatCode = cheaterStartCheatCode
            };
            // Until a first authentication succeeds, Connect replays this whole call instead of
            // reusing the stored request.
            _reconnectFirstConnectionMethod = () => ConnectWithRegister(country, client, cheaterStartCheatCode);
            _masterAuthResponseHandler = new OperationResult<OperationResponse>();
            // The chained result completes when the master Authenticate response reaches
            // OnOperationResponse. If the connection drops first, it completes with return code
            // -1.
            var result = _masterAuthResponseHandler.Chain(r =>
            {
                _masterAuthResponseHandler = null;
                if (r.ReturnCode != 0)
                {
                    // Clearing the request on failure makes a later Connect throw until a
                    // Connect... method is called again.
                    _masterAuthRequest = null;
                    HandleAuthenticateResponse(r);
                    return null;
                }
                var authResponse = Response<AuthenticateResponse>(r.Parameters);
                _masterAuthRequest = new AuthenticateRequest
                {
                    AuthToken = authResponse.NewToken,
                    ConfigurationPairs = _connectionArguments.ConfigurationPairs,
                    DevicePushToken = _connectionArguments.DeviceToken
                };
                _wasAuthenticated = true;
                _reconnectFirstConnectionMethod = null;
                HandleAuthenticateResponse(r);
                return new RestoreAuthKeyResponse(authResponse.NewToken, new User.PublishedInfo((User)User), User.DbEntity.Level);
            });
            ConnectToMaster();
            return result;
        }

        /// <summary>
        /// Authenticates with an existing token. IsClientFirstConnection starts true and is cleared
        /// after the first successful master authentication, so reconnects send it as false.
        /// </summary>
        public IOperationResult<bool> ConnectWithAuthenticate(byte[] token)
        {
            if (token == null)
                throw new ArgumentNullException("token");
            ThrowIfCantMakeNewConnection();
            _masterAuthRequest = new AuthenticateRequest
            {
                AuthToken = token,
                ConfigurationPairs = _connectionArguments.ConfigurationPairs,
                DevicePushToken = _connectionArguments.DeviceToken,
                ClientType = _connectionArguments.ClientType,
                IsClientFirstConnection = true
            };
            _reconnectFirstConnectionMethod = () => ConnectWithAuthenticate(token);
            var result = SetupMasterAuthResponseHandler();
            ConnectToMaster();
            return result;
        }

        /// <summary>
        /// Same flow as ConnectWithAuthenticate, but with a device key. This request is not an
        /// AuthenticateRequest, so neither the first-connection flag nor the cached static data
        /// stamp is ever applied to it.
        /// </summary>
        public IOperationResult<bool> ConnectWithLegacyAuthenticate(string deviceAuthKey)
        {
            ThrowIfCantMakeNewConnection();
            _masterAuthRequest = new AuthenticateLegacyRequest
            {
                DeviceAuthKey = deviceAuthKey,
                ConfigurationPairs = _connectionArguments.ConfigurationPairs,
                DevicePushToken = _connectionArguments.DeviceToken,
                ClientType = _connectionArguments.ClientType
            };
            _reconnectFirstConnectionMethod = () => ConnectWithLegacyAuthenticate(deviceAuthKey);
            var result = SetupMasterAuthResponseHandler();
            ConnectToMaster();
            return result;
        }

        /// <summary>
        /// One instance serves one user. Once authenticated, even after a later disconnect, any new
        /// Connect... call throws; reconnect with Connect instead.
        /// </summary>
        private void ThrowIfCantMakeNewConnection()
        {
            if (IsConnectedOrConnecting || _wasAuthenticated)
                throw new InvalidOperationException("Already connecting or previously connected, use different instance for another user");
        }

        /// <summary>
        /// Shared result handler for the token and legacy paths; it yields true only for return
        /// code 0. Failures still go through HandleAuthenticateResponse, so DisconnectedCause is
        /// set and the client disconnects.
        /// </summary>
        private IOperationResult<bool> SetupMasterAuthResponseHandler()
        {
            _masterAuthResponseHandler = new OperationResult<OperationResponse>();
            return _masterAuthResponseHandler.Chain(r =>
            {
                _masterAuthResponseHandler = null;
                if (r.ReturnCode != 0)
                {
                    HandleAuthenticateResponse(r);
                    return false;
                }
                _wasAuthenticated = true;
                _reconnectFirstConnectionMethod = null;
                HandleAuthenticateResponse(r);
                return true;
            });
        }

        /// <summary>
        /// Milliseconds since the last socket receive. Update sets it only while that gap exceeds
        /// half the current timeout by more than 2000 ms. It is null otherwise, on every fresh
        /// Update, and when the acks-only mode starts.
        /// </summary>
        public int? DisconnectSuspectingStopwatch { get; private set; }

        public static void CrashToDesktop()
        {
            MethodInfo methodInfo;
            try
            {
                methodInfo = typeof(QuaneRelClient).GetMethod("CrashToDesktop");
            }
            catch
            {
                CrashToDesktop();
                throw new InvalidOperationException("Should never return");
            }
            methodInfo.Invoke(null, null);
        }

        /// <summary>
        /// Runs on the timer thread. TryEnter skips the tick while Update or a sender holds the
        /// peer, instead of blocking the timer thread.
        /// </summary>
        private void SendAcks()
        {
            if (!Monitor.TryEnter(_peerLock))
                return;
            try
            {
                // The peer switches to acks-only mode only after more than 500 ms without an
                // Update, or before the first Update. The next Update switches it back and starts
                // a timeout grace period.
                if (_lastUpdate == null || _lastUpdate.ElapsedMilliseconds > 500)
                {
                    if (!_peer.IsSendingOnlyAcks)
                    {
                        _peer.IsSendingOnlyAcks = true;
                        DisconnectSuspectingStopwatch = null;
                        Console.WriteLine("UpdatePaused - sending acks");
                    }
                    _peer.SendOutgoingCommands();
                }
            }
            finally
            {
                Monitor.Exit(_peerLock);
            }
        }

        /// <summary>
        /// Queued actions run on the next Update under UpdateLock, in the order they were queued.
        /// They are combined into one delegate, so an exception in one skips the rest of that batch
        /// and goes to HandleUpdateException.
        /// </summary>
        public void Schedule(Action toDo)
        {
            if (_closed)
                throw new InvalidOperationException("Close called");
            lock (_toDoLock)
                _toDo += toDo;
        }

        /// <summary>
        /// Any value outside the three enum members throws ArgumentException.
        /// </summary>
        internal void RegisterEventHandler(IPhotonEventsHandler handler, RegisterHandlerType type)
        {
            switch (type)
            {
                case RegisterHandlerType.Master:
                    _masterEventsHandlers.Add(handler);
                    break;
                case RegisterHandlerType.Game:
                    _gameEventsHandlers.Add(handler);
                    break;
                case RegisterHandlerType.Shared:
                    _sharedEventsHandlers.Add(handler);
                    break;
                default:
                    throw new ArgumentException("type");
            }
        }

        internal enum RegisterHandlerType
        {
            Master,
            Game,
            Shared,
        }

        /// <summary>
        /// The first handler that reports the event as handled wins; later handlers in the list
        /// never see it.
        /// </summary>
        private static bool TryHandleEvent(EventData photonEvent, List<Guild.IPhotonEventsHandler> handlers)
        {
            for (var i = 0; i < handlers.Count; i++)
            {
                if (handlers[i].TryHandleEvent(photonEvent))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Reached from DispatchIncomingCommands inside Update through PeerListener. Shared
        /// handlers are tried first, then the list for the current server. Events nobody claims are
        /// only logged.
        /// </summary>
        private void OnEvent(EventData photonEvent)
        {
            StatsTotalEventsReceived++;

            if (TryHandleEvent(photonEvent, _sharedEventsHandlers) ||
                TryHandleEvent(photonEvent, Server == ServerConnection.MasterServer ? _masterEventsHandlers : _gameEventsHandlers))
                return;

            Console.WriteLine("UNHANDLED EVENT " + photonEvent);
        }

        public event EventHandler<ValueChangedEventArgs<StatusCode>> OnStatusChangedHandler;
        public event EventHandler<ValueChangedEventArgs<ClientState>> OnStateChangedHandler;

        /// <summary>
        /// Authenticated and Joining count as transitional only on the game server, where the
        /// client is still on its way to Joined. On the master they are resting states.
        /// </summary>
        public bool IsInTransitionalState
        {
            get
            {
                switch (State)
                {
                    case ClientState.ConnectingToMasterserver:
                    case ClientState.ConnectedToMaster:
                    case ClientState.DisconnectingFromMasterserver:
                    case ClientState.ConnectingToGameserver:
                    case ClientState.ConnectedToGameserver:
                    case ClientState.DisconnectingFromGameserver:
                    case ClientState.Disconnecting:
                        return true;
                    case ClientState.Authenticated:
                    case ClientState.Joining:
                        return Server == ServerConnection.GameServer;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Assigning the current value does nothing, so the log and the event fire only on real
        /// changes. Reaching Authenticated flushes the traffic stats when they are enabled.
        /// </summary>
        public ClientState State
        {
            get { return _state; }
            protected internal set {
                if (_state != value)
                {
                    _state = value;
                    bool trafficStatsEnabled;
                    lock (_peerLock)
                        trafficStatsEnabled = _peer.TrafficStatsEnabled;
                    if (trafficStatsEnabled && value == ClientState.Authenticated)
                        FlushStats("Network stats for authentication on " + Server + ": " + _peer.VitalStatsToString(true));
                    Console.WriteLine("new state: " + value);
                    if (OnStateChangedHandler != null)
                        OnStateChangedHandler(this, new ValueChangedEventArgs<ClientState>(value));
                }
            }
        }

        /// <summary>
        /// Main pump. For the duration of the call it installs the client's synchronization
        /// context, so continuations posted from callbacks go to _context; the previous context is
        /// restored in finally.
        /// </summary>
        public void Update()
        {
            var previousContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(_context);
            try
            {
                lock (UpdateLock)
                {
                    lock (_peerLock)
                    {
                        DisconnectSuspectingStopwatch = null;
                        // There are three cases on entry: returning from acks-only mode, a gap
                        // over 1000 ms without that mode ever being entered, or a normal tick. The
                        // first two start a 10 s grace period in which the receive timeout is not
                        // checked, because the gap came from the pause and not from the network.
                        if (_peer.IsSendingOnlyAcks)
                        {
                            Console.WriteLine("UpdateUnpaused");
                            _peer.IsSendingOnlyAcks = false;
                            _noTimeoutPoint = StopwatchInt.StartNew();
                        }
                        else if (_lastUpdate != null && _lastUpdate.ElapsedMilliseconds > 1000)
                        {
                            Console.WriteLine("ERROR! SetUpdatePaused was not called, pause: " + _lastUpdate.ElapsedMilliseconds);
                            _noTimeoutPoint = StopwatchInt.StartNew();
                        }
                        else if (_peer.PeerState == PeerStateValue.Connected)
                        {
                            // Worked example on the game server with round trip 100 and variance
                            // 20. The expected timeout is 2000+300+120 = 2420, below the 7000 cap,
                            // so timeout becomes 2420. Suspicion is reported once the gap exceeds
                            // 1210+2000 = 3210 ms. The floor then raises timeout to 4000, and the
                            // client disconnects only when the gap passes 24000 ms.
                            if (_noTimeoutPoint == null || _noTimeoutPoint.ElapsedMilliseconds > 10000)
                            {
                                var lastReceive = _peer.TimestampOfLastSocketReceive;
                                var now = SupportClass.GetTickCount();
                                // A timestamp of zero means nothing has been received yet, and a
                                // timestamp not earlier than now gives no measurable gap; both
                                // skip the check.
                                if (lastReceive != 0 && lastReceive < now)
                                {
                                    var timeout = Server == ServerConnection.MasterServer ? MasterPingTimeoutMax : GamePingTimeoutMax;
                                    var sinceLastReceive = now - lastReceive;
                                    var expectedTimeout = 2000 + _peer.RoundTripTime * 3 + _peer.RoundTripTimeVariance * 6;
                                    if (expectedTimeout < timeout)
                                        timeout = expectedTimeout;
                                    var minTimeout = Server == ServerConnection.MasterServer ? MasterPingTimeoutMin : GamePingTimeoutMin;
                                    DisconnectSuspectingStopwatch = sinceLastReceive - timeout * 0.5f > 2000f ? sinceLastReceive : (int?)null;
                                    if (timeout < minTimeout)
                                        timeout = minTimeout;
                                    if (sinceLastReceive > timeout + 20000)
                                    {
                                        DisconnectSuspectingStopwatch = null;
                                        Console.WriteLine("TIMEOUT DISCONNECT, NETWORK PROBLEM? Last receive was " + sinceLastReceive +
                                                          " ms ago, roundtrip time = " + _peer.RoundTripTime +
                                                          ", variance = " + _peer.RoundTripTimeVariance);
                                        // The cause is set before disconnecting so the status
                                        // callbacks that follow keep it; HandleOtherStatus leaves
                                        // this particular cause in place.
                                        DisconnectedCause = DisconnectCause.ClientCustomTimeoutDisconnect;
                                        _peer.Disconnect();
                                    }
                                }
                            }
                        }

                        // Restarts the measure of time since the last Update, which SendAcks and
                        // the pause check read.
                        if (_lastUpdate == null)
                            _lastUpdate = StopwatchInt.StartNew();
                        else
                        {
                            _lastUpdate.Reset();
                            _lastUpdate.Start();
                        }
                    }

                    Action toDo;
                    // The queue is swapped out under its lock and run outside it. Actions may call
                    // Schedule without blocking, and anything they queue waits for the next
                    // Update.
                    lock (_toDoLock)
                    {
                        toDo = _toDo;
                        _toDo = null;
                    }
                    if (toDo != null)
                        toDo();

                    foreach (var handler in _masterEventsHandlers)
                        handler.HandleUpdate();
                    foreach (var handler in _gameEventsHandlers)
                        handler.HandleUpdate();
                    foreach (var handler in _sharedEventsHandlers)
                        handler.HandleUpdate();

                    // Drains every queued incoming command. Responses, events and status changes
                    // are all delivered synchronously here through PeerListener.
                    while (_peer.DispatchIncomingCommands())
                    {
                    }

                    // While authenticated on the master, sends are held back for 1000 ms after any
                    // send that had queued commands. On the game server, or in any other state,
                    // every Update sends.
                    if (_lastPeerUpdate == null || Server == ServerConnection.GameServer || State != ClientState.Authenticated || _lastPeerUpdate.ElapsedMilliseconds > 1000)
                    {
                        lock (_peerLock)
                        {
                            if (_peer.HasQueuedOutgoingCommands)
                            {
                                if (_lastPeerUpdate == null)
                                    _lastPeerUpdate = StopwatchInt.StartNew();
                                else
                                {
                                    _lastPeerUpdate.Reset();
                                    _lastPeerUpdate.Start();
                                }
                            }
                            while (_peer.SendOutgoingCommands())
                            {
                            }
                        }
                    }

                    // Shifts the ten-sample history by one slot, dropping the oldest, and stores
                    // the current round trip time at index 0 for RoundTripTime.
                    for (var i = _roundTripTimes.Length - 1; i > 0; i--)
                        _roundTripTimes[i] = _roundTripTimes[i - 1];
                    _roundTripTimes[0] = _peer.RoundTripTime;
                }

                // A reconnect that Connect queued during the capacity-full wait is retried here
                // once the 10 s have passed. If the retry is refused, it throws into
                // HandleUpdateException.
                if (_masterReconnectQueued && !ShouldWaitBeforeMasterReconnect && !Connect())
                    throw new InvalidOperationException("Can't do queued reconnect");
            }
            catch (Exception e)
            {
                // Update returns normally only when a subscriber handled the exception or the
                // editor was paused; otherwise the exception is rethrown.
                if (HandleUpdateException(e))
                    return;
                throw;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previousContext);
            }
        }

        private readonly ResponsesHandlingQueue _responsesHandlingQueue;


        internal ResponsesHandlingQueue ResponsesHandlingQueue
        {
            get { return _responsesHandlingQueue; }
        }

        /// <summary>
        /// Count of requests still waiting for responses; Reset on a disconnect empties it.
        /// </summary>
        public int RequestsInProcess
        {
            get { return _responsesHandlingQueue.QueuedCount; }
        }

        public int LastResponseWaitTime
        {
            get { return ResponsesHandlingQueue.LastResponseWaitTime; }
        }

        /// <summary>
        /// True after construction and cleared after the first master Authenticate send. It
        /// supplies the AutoLeaveLobby value for that send only.
        /// </summary>
        internal bool LeaveLobbyOnNextConnect { get; set; }

        /// <summary>
        /// Prevents a second authenticate on the same connection; it is cleared on every Disconnect
        /// status.
        /// </summary>
        private bool _authenticateSent;
        private ClientState _state;
        /// <summary>
        /// Stored by ConnectToGame and read when the game-server connection authenticates.
        /// </summary>
        private long _gameServerAuthCode;
        private string _gameServerAddress;
        private DisconnectCause _disconnectedCause;

        /// <summary>
        /// Called on the Update thread through PeerListener for each peer status change. Most
        /// failure cases overwrite DisconnectedCause only when IsReplacable holds for the current
        /// cause, so an earlier specific cause survives later generic ones. The status event fires
        /// in finally, carrying the possibly rewritten code.
        /// </summary>
        private void OnStatusChanged(StatusCode statusCode)
        {
            // After DisconnectWithTimeout, the next status, whatever it is, is reported and
            // handled once as TimeoutDisconnect.
            if (_isDisconnectWithTimeoutRequested)
            {
                _isDisconnectWithTimeoutRequested = false;
                statusCode = StatusCode.TimeoutDisconnect;
            }
            try
            {
                Console.WriteLine("new status: " + statusCode);
                // Every status change restarts the 10 s grace period of the receive timeout check
                // in Update.
                _noTimeoutPoint = StopwatchInt.StartNew();
                switch (statusCode)
                {
                    case StatusCode.Connect:
                        // Both checks run in turn, but at most one matches, because the first one
                        // moves State on to ConnectedToGameserver.
                        if (State == ClientState.ConnectingToGameserver)
                        {
                            if (_peer.DebugOut >= DebugLevel.ALL)
                                DebugReturn(DebugLevel.ALL, "Connected to gameserver.");

                            State = ClientState.ConnectedToGameserver;
                            Server = ServerConnection.GameServer;
                        }
                        if (State == ClientState.ConnectingToMasterserver)
                        {
                            if (_peer.DebugOut >= DebugLevel.ALL)
                                DebugReturn(DebugLevel.ALL, "Connected to masterserver.");

                            State = ClientState.ConnectedToMaster;
                            Server = ServerConnection.MasterServer;
                        }
                        // Encryption is requested on every connect, and authentication waits for
                        // the EncryptionEstablished status.
                        lock (_peerLock)
                            _peer.EstablishEncryption();
                        break;
                    case StatusCode.Disconnect:
                        // Pending request callbacks are dropped, since their responses can no
                        // longer arrive on this connection.
                        _responsesHandlingQueue.Reset();
                        bool trafficStatsEnabled;
                        lock (_peerLock)
                            trafficStatsEnabled = _peer.TrafficStatsEnabled;
                        if (trafficStatsEnabled)
                        {
                            // Stats are labelled by the stage just finished. Leaving the master or
                            // heading to a game means lobby traffic; leaving a game or heading
                            // back to the master means game traffic.
                            switch (State)
                            {
                                case ClientState.DisconnectingFromMasterserver:
                                case ClientState.ConnectingToGameserver:
                                    FlushStats("Network stats in lobby: ");
                                    break;
                                case ClientState.ConnectingToMasterserver:
                                case ClientState.DisconnectingFromGameserver:
                                    FlushStats("Network stats in game: ");
                                    break;
                                default:
                                    if (Server == ServerConnection.MasterServer)
                                        FlushStats("Network stats on master server: ");
                                    else if (Server == ServerConnection.GameServer)
                                        FlushStats("Network stats on game server: ");
                                    break;
                            }
                        }
                        _authenticateSent = false;

                        // Server still names the server just left. A planned hop needs a
                        // replaceable cause and one of the two DisconnectingFrom states set by
                        // DisconnectToReconnect; any other disconnect ends in Disconnected.
                        var isDisconnectingToReconnect = DisconnectedCause.IsReplacable() &&
                                                         (State == ClientState.DisconnectingFromGameserver ||
                                                          State == ClientState.DisconnectingFromMasterserver);
                        if (isDisconnectingToReconnect && Server == ServerConnection.GameServer)
                        {
                            lock (_peerLock)
                                _peer.Disconnect();
                            // not handled by connect for a guild purposes, ClientState.DisconnectingFromGameserver is transient
                            ConnectToMaster();
                        } else if (isDisconnectingToReconnect && Server == ServerConnection.MasterServer)
                        {
                            // Leaving the master for a game connects to the address stored by
                            // ConnectToGame. Server switches only when the Connect status arrives.
                            lock (_peerLock)
                                _peer.Disconnect();
                            ConnectToGameServer();

                        } else
                        {
                            State = ClientState.Disconnected;
                            // A connect attempt that never finished authentication completes its
                            // pending result with return code -1, which then runs the normal
                            // failure path.
                            if (_masterAuthResponseHandler != null)
                            {
                                _masterAuthResponseHandler.Result = new OperationResponse
                                {
                                    DebugMessage = "Can't connect",
                                    OperationCode = (byte)Master.OperationCode.Authenticate,
                                    ReturnCode = -1
                                };
                            }
                        }
                        break;
                    case StatusCode.EncryptionEstablished:
                        // On the master, InitializeClientVersion is sent first. Authenticate is
                        // queued right after it, only if that first send was accepted, without
                        // waiting for a response.
                        if (!_authenticateSent)
                        {
                            if (Server == ServerConnection.MasterServer)
                            {
                                _authenticateSent = false;
                                if (OpCustom(Master.OperationCode.InitializeClientVersion, new InitializeClientVersionRequest { ClientVersion = ClientVersion }))
                                {
                                    var autoLeaveLobby = _masterAuthRequest.AutoLeaveLobby;
                                    // AutoLeaveLobby is replaced for this one send and restored in
                                    // finally, so the stored request keeps its own value for later
                                    // reconnects.
                                    _masterAuthRequest.AutoLeaveLobby = LeaveLobbyOnNextConnect;
                                    // When static data is already loaded, an AuthenticateRequest
                                    // tells the server the timestamp of the cached copy.
                                    if (StaticData != null)
                                    {
                                        var authenticateRequest = _masterAuthRequest as AuthenticateRequest;
                                        if (authenticateRequest != null)
                                            authenticateRequest.CachedStaticDataFrom = StaticData.SerializedForClientAt;
                                    }
                                    LeaveLobbyOnNextConnect = false;

                                    try
                                    {
                                        if (OpCustom(Master.OperationCode.Authenticate, _masterAuthRequest, true, true))
                                            _authenticateSent = true;
                                    }
                                    finally
                                    {
                                        _masterAuthRequest.AutoLeaveLobby = autoLeaveLobby;
                                    }
                                }
                            }
                            else
                            {
                                // Game-server authentication uses the code from ConnectToGame and
                                // the user's database id, so User must already be set by master
                                // authentication.
                                _authenticateSent = OpCustom(Game.OperationCode.Authenticate,
                                                               new GameAuthenticateRequest
                                                               {
                                                                   AuthCode = _gameServerAuthCode,
                                                                   UserDbId = User.DbEntity.Id
                                                               }, true, true);
                            }


                            if (!_authenticateSent)
                                DebugReturn(DebugLevel.ERROR, "Error Authenticating! Did not work. Check log output and OpAuthenticate return code.");
                        }
                        break;
                    case StatusCode.EncryptionFailedToEstablish:
                        Disconnect();
                        break;
                    case StatusCode.DisconnectByServerUserLimit:
                        DebugReturn(DebugLevel.ERROR, "The Photon license's CCU Limit was reached. Server rejected this connection. Wait and re-try.");
                        if (DisconnectedCause.IsReplacable())
                            DisconnectedCause = DisconnectCause.DisconnectByServerUserLimit;
                        State = ClientState.Disconnected;
                        break;
                    case StatusCode.ExceptionOnConnect:
                        if (DisconnectedCause.IsReplacable())
                            DisconnectedCause = DisconnectCause.ExceptionOnConnect;
                        State = ClientState.Disconnected;
                        break;
                    case StatusCode.DisconnectByServer:
                        // A server disconnect during a planned leave from the game server is
                        // handled as an ordinary status, so the hop handled in the Disconnect case
                        // is not turned into Disconnected here.
                        if (State != ClientState.DisconnectingFromGameserver)
                        {
                            if (DisconnectedCause.IsReplacable())
                                DisconnectedCause = DisconnectCause.DisconnectByServer;
                            State = ClientState.Disconnected;
                        }
                        else
                            HandleOtherStatus();
                        break;
                    case StatusCode.TimeoutDisconnect:
                        if (DisconnectedCause.IsReplacable())
                            DisconnectedCause = DisconnectCause.TimeoutDisconnect;
                        State = ClientState.Disconnected;
                        break;
                    case StatusCode.Exception:
                    case StatusCode.InternalReceiveException:
                        if (DisconnectedCause.IsReplacable())
                            DisconnectedCause = DisconnectCause.Exception;
                        State = ClientState.Disconnected;
                        break;
                    default:
                        HandleOtherStatus();
                        break;
                }
            } finally
            {
                if (OnStatusChangedHandler != null)
                    OnStatusChangedHandler(this, new ValueChangedEventArgs<StatusCode>(statusCode));
            }
        }

        private void HandleOtherStatus()
        {
            // handle most common connection errors (like no connection to the server) and return to caller
            PeerStateValue peerState;
            lock (_peerLock)
                peerState = _peer.PeerState;
            if (peerState == PeerStateValue.Disconnecting || peerState == PeerStateValue.Disconnected)
            {
                // States that are already disconnecting or disconnected are left alone, so a
                // planned hop or an explicit disconnect is not recast as a failure.
                if (_state != ClientState.Disconnected && _state != ClientState.Disconnecting && _state != ClientState.DisconnectingFromGameserver && _state != ClientState.DisconnectingFromMasterserver)
                {
                    if (DisconnectedCause != DisconnectCause.ClientCustomTimeoutDisconnect)
                        DisconnectedCause = DisconnectCause.Exception;
                    State = ClientState.Disconnected;
                }
            }
        }

        /// <summary>
        /// Every response goes to MasterService.HandleAuth first. Then a callback registered
        /// through RequestAsync may claim it; only unclaimed responses reach the logging and the
        /// switch below.
        /// </summary>
        private void OnOperationResponse(OperationResponse operationResponse)
        {
            StatsTotalResponsesReceived++;

            MasterService.HandleAuth(operationResponse);

            if (_responsesHandlingQueue.TryHandle(operationResponse))
                return;

            if (operationResponse.ReturnCode != 0)
                Console.WriteLine("WARNING! Response with non zero return code: " + operationResponse.ToStringFull());
            else
                Console.WriteLine( "Response: " + operationResponse.ToStringFull());

            if (Server == ServerConnection.MasterServer)
            {
                switch (operationResponse.OperationCode)
                {
                    case (byte)Master.OperationCode.Authenticate:
                        // While a Connect... result is pending, it receives the response and runs
                        // HandleAuthenticateResponse itself. Otherwise, as on reconnects, the
                        // response is handled directly.
                        if (_masterAuthResponseHandler != null)
                            _masterAuthResponseHandler.Result = operationResponse;
                        else
                            HandleAuthenticateResponse(operationResponse);
                        break;
                }
            } else
            {
                switch (operationResponse.OperationCode)
                {
                    case (byte) Game.OperationCode.Authenticate:
                        // A successful game authentication carries the join data, so the game is
                        // entered before State becomes Joined.
                        if (HandleAuthenticateResponse(operationResponse))
                        {
                            var response = Response<JoinResponse>(operationResponse.Parameters);
                            GameService.HandleEnteringGame(response);
                            State = ClientState.Joined;
                        } else
                        {
                            DebugReturn(DebugLevel.ERROR, "Join failed on GameServer. Changing back to MasterServer.");
                            if (operationResponse.ReturnCode == ErrorCode.GameDoesNotExist)
                                DebugReturn(DebugLevel.INFO, "Most likely the game became empty during the switch to GameServer.");
                        }
                        break;
                    case (byte) Game.OperationCode.Leave:
                        GameService.HandleMatchFinished();
                        break; 
                }
            }
        }


        /// <summary>
        /// On any non-zero code it returns false and tears the connection down. On the game server
        /// it reports the join failure and hops back to the master; on the master it disconnects.
        /// Codes not listed below leave DisconnectedCause unchanged.
        /// </summary>
        private bool HandleAuthenticateResponse(OperationResponse operationResponse)
        {
            if (operationResponse.ReturnCode != ErrorCode.Ok)
            {
                switch (operationResponse.ReturnCode)
                {
                    case ErrorCode.InvalidAuthentication:
                        Console.WriteLine("InvalidAuth, DebugMessage: " + operationResponse.DebugMessage);
                        DisconnectedCause = DisconnectCause.InvalidAuthentication;
                        break;
                    case ErrorCode.InvalidAuthenticationVersion:
                        Console.WriteLine("InvalidAuth, check version, DebugMessage: " + operationResponse.DebugMessage);
                        try
                        {
                            RequiredClientVersion = Response<InvalidClientVersionResponse>(operationResponse.Parameters)
                                .RequiredClientVersion;
                            Console.WriteLine("Required version " + RequiredClientVersion);
                        }
                        catch
                        {
                            RequiredClientVersion = null;
                        }
                        DisconnectedCause = DisconnectCause.InvalidAuthenticationVersion;
                        break;
                    case ErrorCode.InvalidAuthenticationRegistrationCountry:
                        Console.WriteLine("InvalidAuth, country not specified or invalid, DebugMessage: " + operationResponse.DebugMessage);
                        DisconnectedCause = DisconnectCause.InvalidAuthenticationRegistrationCountry;
                        break;
                    case ErrorCode.InvalidAuthenticationBan:
                        Console.WriteLine("InvalidAuth, ban, DebugMessage: " + operationResponse.DebugMessage);
                        DisconnectedCause = DisconnectCause.Ban;
                        // The cause is set before BanExpiration because the DisconnectedCause
                        // setter clears the expiration for every cause except Ban.
                        BanExpiration = Response<AuthenticateBanResponse>(operationResponse.Parameters).ExpirationAt;
                        break;
                    case ErrorCode.InvalidAuthenticationUserTemporarilyUnavailable:
                        Console.WriteLine("UserTemporarilyUnavailable, DebugMessage: " + operationResponse.DebugMessage);
                        DisconnectedCause = DisconnectCause.UserTemporarilyUnavailable;
                        break;
                    case ErrorCode.ServerCapacityIsFull:
                        Console.WriteLine("ServerCapacityIsFull, DebugMessage: " + operationResponse.DebugMessage);
                        DisconnectedCause = DisconnectCause.ServerCapacityIsFull;
                        break;
                }

                if (Server == ServerConnection.GameServer)
                {
                    HandleJoinFailed(operationResponse.ReturnCode);
                    DisconnectToReconnect();
                }
                else
                {
                    State = ClientState.Disconnecting;
                    Disconnect();
                }
                return false;
            }

            if (Server == ServerConnection.MasterServer)
            {
                var authRequest = _masterAuthRequest as AuthenticateRequest;
                if (authRequest != null)
                    authRequest.IsClientFirstConnection = false;
                // The offset is the server timestamp minus local now, measured only on the master;
                // ServerUtcNow adds it back.
                _utcCurrentToServerTimeDiff = DateTime.FromBinary(Response<AuthenticateResponse>(operationResponse.Parameters).UtcTimestamp).Subtract(DateTime.UtcNow);
            }
            State = ClientState.Authenticated;
            return true;
        }

        public delegate void ErrorCodeHandler(object sender, short errorCode);

        public event ErrorCodeHandler OnJoinGameFailed;

        internal void HandleJoinFailed(short returnCode)
        {
            if (OnJoinGameFailed != null)
                OnJoinGameFailed(this, returnCode);
        }

        /// <summary>
        /// Allowed only on the master while Authenticated or already Joining. It stores the target
        /// and then disconnects; the Disconnect status connects to the game server, and
        /// EncryptionEstablished sends the game authentication.
        /// </summary>
        internal void ConnectToGame(string serverAddress, long authCode)
        {
            if (Server != ServerConnection.MasterServer || (State != ClientState.Joining && State != ClientState.Authenticated))
                throw new InvalidOperationException();
            
            State = ClientState.Joining;
            _gameServerAddress = serverAddress;
            _gameServerAuthCode = authCode;
            _noTimeoutPoint = StopwatchInt.StartNew();
            DisconnectToReconnect();
        }

        internal IOperationResult<OperationResponse> RequestAsync(SharedOperationCodes operationCode, Operation operation = null,
                                                           bool encrypt = false)
        {
            return RequestAsync((byte) operationCode, operation, encrypt);
        }

        internal IOperationResult<OperationResponse> RequestAsync(Game.OperationCode operationCode, Operation operation = null, bool encrypt = false)
        {
            if (Server != ServerConnection.GameServer)
                throw new InvalidOperationException("Not connected to game server");
            return RequestAsync((byte)operationCode, operation, encrypt);
        }

        internal IOperationResult<OperationResponse> RequestAsync(Master.OperationCode operationCode, Operation operation = null,
                                                           bool encrypt = false)
        {
            if (Server != ServerConnection.MasterServer)
                throw new InvalidOperationException("Not connected to master server");
            return RequestAsync((byte)operationCode, operation, encrypt);
        }

        /// <summary>
        /// If the peer refuses the send, the returned result is already complete with a null
        /// response. Otherwise a callback keyed by the operation code is added to the queue and
        /// sets the result when TryHandle matches a response.
        /// </summary>
        internal IOperationResult<OperationResponse> RequestAsync(byte operationCode, Operation operation = null,
                                                           bool encrypt = false)
        {
            if ((operation != null ? OpCustom(operationCode, operation, true, encrypt) : OpCustom(operationCode, true, encrypt)) == false)
                return new OperationResult<OperationResponse>((OperationResponse)null);

            var ret = new OperationResult<OperationResponse>();
            ResponsesHandlingQueue[operationCode] +=
                (rr) => { ret.Result = rr; };
            return ret;
        }

        /// <summary>
        /// Counts only requests the peer accepted. Encryption is used only when requested and
        /// available on the peer; otherwise the request goes unencrypted.
        /// </summary>
        internal bool OpCustom(byte code, Operation operation, bool reliable = true, bool encrypt = false)
        {
            lock (_peerLock)
            {
                var result = _peer.OpCustom(Request(code, operation), reliable, 0, encrypt && _peer.IsEncryptionAvailable);
                if (result)
                    StatsTotalRequestsSent++;
                return result;
            }
        }

        internal bool OpCustom(byte code, bool reliable = true, bool encrypt = false)
        {
            lock (_peerLock)
            {
                var result = _peer.OpCustom(Request(code), reliable, 0, encrypt && _peer.IsEncryptionAvailable);
                if (result)
                    StatsTotalRequestsSent++;
                return result;
            }
        }


        internal bool OpCustom(Master.OperationCode code, Operation operation, bool reliable = true, bool encrypt = false)
        {
            EnsureConnectedToMaster(code);
            return OpCustom((byte) code, operation, reliable, encrypt);
        }

        internal bool OpCustom(Game.OperationCode code, Operation operation, bool reliable = true, bool encrypt = false)
        {
            EnsureConnectedToGame(code);
            return OpCustom((byte)code, operation, reliable, encrypt);
        }

        internal bool OpCustom(Master.OperationCode code, bool reliable = true, bool encrypt = false)
        {
            EnsureConnectedToMaster(code);
            return OpCustom((byte) code, reliable, encrypt);
        }

        internal bool OpCustom(Game.OperationCode code, bool reliable = true, bool encrypt = false)
        {
            EnsureConnectedToGame(code);
            return OpCustom((byte)code, reliable, encrypt);
        }

        /// <summary>
        /// Off the game server, sending is still allowed in ConnectedToMaster, Authenticated or
        /// Joined; every other state throws.
        /// </summary>
        private void EnsureConnectedToGame(Game.OperationCode code)
        {
            if (Server != ServerConnection.GameServer)
            {
                var canSend = State == ClientState.ConnectedToMaster
                              || State == ClientState.Authenticated
                              || State == ClientState.Joined;
                if (!canSend)
                    throw new InvalidOperationException("Not connected to game server");
            }
        }

        private void EnsureConnectedToMaster(Master.OperationCode code)
        {
            // On master, Authenticate and InitializeClientVersion require ConnectedToMaster. Every
            // other operation requires Authenticated, or Joining while a matchmaking request is pending.
            var authOp = code == Master.OperationCode.Authenticate || code == Master.OperationCode.InitializeClientVersion;
            // For example, Authenticate in ConnectedToMaster passes, an ordinary operation in
            // Joining passes, and Authenticate in Authenticated throws.
            if (Server != ServerConnection.MasterServer || (State != (authOp ? ClientState.ConnectedToMaster : ClientState.Authenticated) && (authOp || State != ClientState.Joining)))
                throw new InvalidOperationException("Not connected to master server");
        }

        /// <summary>
        /// Shared codes skip the server check and go to whichever server is connected.
        /// </summary>
        internal bool OpCustom(SharedOperationCodes code, bool reliable = true, bool encrypt = false)
        {
            return OpCustom((byte) code, reliable, encrypt);
        }

        internal bool OpCustom(SharedOperationCodes code, Operation operation, bool reliable = true, bool encrypt = false)
        {
            return OpCustom((byte) code, operation, reliable, encrypt);
        }

        /// <summary>
        /// Setting ServerCapacityIsFull starts the 10 s reconnect wait that Connect and Update
        /// consult.
        /// </summary>
        public DisconnectCause DisconnectedCause
        {
            get { return _disconnectedCause; }
            protected set
            {
                if (value == DisconnectCause.ServerCapacityIsFull)
                    _noReconnectTimerFrom = StopwatchInt.StartNew();
                _disconnectedCause = value;
                if (value != DisconnectCause.Ban)
                    BanExpiration = null;
            }
        }

        /// <summary>
        /// True for 10000 ms after the last capacity-full cause was set.
        /// </summary>
        private bool ShouldWaitBeforeMasterReconnect
        {
            get
            {
                return _noReconnectTimerFrom != null && _noReconnectTimerFrom.ElapsedMilliseconds < 10*1000;
            }
        }

        public DateTime? BanExpiration { get; internal set; }

        /// <summary>
        /// Set on the Connect status, so it names the server of the current connection or of the
        /// one just closed.
        /// </summary>
        public ServerConnection Server { get; private set; }

        private TimeSpan _utcCurrentToServerTimeDiff;
        private readonly IPhotonPeer _peer;
        private ConnectionArguments _connectionArguments;
        private readonly ClientSynchronizationContext _context;
        /// <summary>
        /// The ten newest round trip times, newest at index 0, filled by Update.
        /// </summary>
        private readonly int[] _roundTripTimes = new int[10];
        private Timer _acksTimer;
        private StopwatchInt _lastUpdate;
        private StopwatchInt _lastPeerUpdate;
        private StopwatchInt _noTimeoutPoint;
        private Action _toDo;
        private bool _masterReconnectQueued;
        private StopwatchInt _noReconnectTimerFrom;
        private bool _isDisconnectWithTimeoutRequested;

        public event Action<string> OnNetworkStatsFlush;

        /// <summary>
        /// The request sent on every master connection; after a successful registration it is
        /// replaced with a token authentication.
        /// </summary>
        private Operations.Master.AuthenticateRequestBase _masterAuthRequest;
        private Action _reconnectFirstConnectionMethod;
        private bool _wasAuthenticated;
        private OperationResult<OperationResponse> _masterAuthResponseHandler;

        public int StatsTotalRequestsSent { get; private set; }

        public int StatsTotalResponsesReceived { get; private set; }

        public int StatsTotalEventsReceived { get; private set; }

        public string RequiredClientVersion { get; private set; } = ClientVersion;

        /// <summary>
        /// Returns false if already connected or connecting. During the capacity wait it only
        /// queues the reconnect for Update and still returns true. Before the first authentication
        /// it replays the original Connect... call; after that it reuses the stored request.
        /// </summary>
        public bool Connect()
        {
            if (_masterAuthRequest == null)
                throw new InvalidOperationException("Use ConnectWithAuthentication or ConnectWithRegister first");

            if (State != ClientState.Disconnected && State != ClientState.Uninitialized)
                return false;

            if (ShouldWaitBeforeMasterReconnect)
            {
                _masterReconnectQueued = true;
                return true;
            }
            _masterReconnectQueued = false;

            if (_reconnectFirstConnectionMethod != null)
            {
                _reconnectFirstConnectionMethod();
                return true;
            }
            return ConnectToMaster();
        }

        /// <summary>
        /// Clears the cause and restarts the timeout grace period before connecting.
        /// RequiredClientVersion is reset and ConnectingToMasterserver entered only when the peer
        /// accepts the connect.
        /// </summary>
        private bool ConnectToMaster()
        {
            DisconnectedCause = DisconnectCause.None;
            _noTimeoutPoint = StopwatchInt.StartNew();
            bool result;
            lock(_peerLock)
                result = _peer.Connect(_connectionArguments.Host);
            if (result)
            {
                RequiredClientVersion = ClientVersion;
                State = ClientState.ConnectingToMasterserver;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Disconnecting is set before the peer call, so the Disconnect status ends in Disconnected
        /// rather than a server hop.
        /// </summary>
        public void Disconnect()
        {
            State = ClientState.Disconnecting;
            lock (_peerLock)
                _peer.Disconnect();
        }

        /// <summary>
        /// The DisconnectingFrom state chosen here is what the Disconnect status case reads to
        /// start the hop to the other server.
        /// </summary>
        internal void DisconnectToReconnect()
        {
            State = Server == ServerConnection.MasterServer
                        ? ClientState.DisconnectingFromMasterserver
                        : ClientState.DisconnectingFromGameserver;
            lock (_peerLock)
                _peer.Disconnect();
        }

        /// <summary>
        /// Only causes for which IsReplacable is false are allowed, so the status callbacks that
        /// follow keep this cause.
        /// </summary>
        internal void DisconnectWithCause(DisconnectCause cause)
        {
            if (cause.IsReplacable())
                throw new InvalidOperationException("Cause should be not replacable");
            DisconnectedCause = cause;
            lock (_peerLock)
                _peer.Disconnect();
        }

        internal void DisconnectWithTimeout()
        {
            _isDisconnectWithTimeoutRequested = true;
            lock (_peerLock)
                _peer.Disconnect();
        }

        /// <summary>
        /// Like ConnectToMaster, but it leaves DisconnectedCause and RequiredClientVersion
        /// untouched.
        /// </summary>
        private bool ConnectToGameServer()
        {
            Thread.MemoryBarrier();
            bool result;
            lock(_peerLock)
                result = _peer.Connect(_gameServerAddress);
            if (result)
            {
                State = ClientState.ConnectingToGameserver;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stats are read and reset under the peer lock, so each report covers only the traffic
        /// since the previous flush.
        /// </summary>
        private void FlushStats(string text)
        {
            string vital;
            lock (_peerLock)
            {
                vital = text + _peer.VitalStatsToString(true);
                _peer.TrafficStatsReset();
            }
            Console.WriteLine(vital);
            if (OnNetworkStatsFlush != null)
                OnNetworkStatsFlush(vital);
        }

        /// <summary>
        /// Sleeps 10 ms between Updates. The stop flag is checked right after each Update, so a
        /// stop needs no extra sleep. The finally runs on any exit, including an exception rethrown
        /// by Update; it marks the loop stopped and runs the callback CloseThreaded registered.
        /// </summary>
        private void UpdateLoop()
        {
            try
            {
                do
                {
                    lock (UpdateLock)
                        Update();
                    if (_updateLoopStopRequested)
                        break;
                    Thread.Sleep(10);
                } while (!_updateLoopStopRequested);
            } finally
            {
                Action onStop;
                lock (_updateLoopStopLock)
                {
                    onStop = _onUpdateLoopStop;
                    _isUpdateLoopStopped = true;
                }
                if (onStop != null)
                    onStop();
            }
        }

        public IOperationResult<Boolean> Cheat(CheatBase cheat, string code)
        {
            return RequestAsync(SharedOperationCodes.Cheat,
                                new CheatRequest(cheat, code), true).ChainAsOkOrError();
        }

        /// <summary>
        /// Configures the info against static data. An inactive user borrows the online, in-game
        /// and team flags from the matching friend entry when that entry is active, unless
        /// bypassed.
        /// </summary>
        public User.PublishedInfo ConfigureUserInfo(User.PublishedInfo user, bool bypassTakingFriendOnlineStatus = false)
        {
            user.Configure(StaticData);
            if (!bypassTakingFriendOnlineStatus && user.IsValid && !user.IsActive)
            {
                var friend = MasterService.FriendService.FriendWatcher.Friends.FirstOrDefault(x => x.User.Id == user.Id).User;
                if (friend.IsValid && friend.IsActive)
                {
                    user.IsActive = true;
                    user.IsInGame = friend.IsInGame;
                    user.IsWithTeam = friend.IsWithTeam;
                }
            }
            return user;
        }

        /// <summary>
        /// INFO messages are dropped; every other level goes to the console.
        /// </summary>
        internal void DebugReturn(DebugLevel level, string message)
        {
            if (level == DebugLevel.INFO)
                return;
            Console.WriteLine(message);
        }

        /// <summary>
        /// call while client is not updating
        /// </summary>
        public void Dispose()
        {
            // This only raises the flag; the loop exits after its current Update.
            _updateLoopStopRequested = true;
            Disconnect();
            _acksTimer.Dispose();
        }

        private readonly object _updateLoopStopLock = new object();
        private volatile bool _updateLoopStopRequested;
        private bool _isUpdateLoopStopped;
        private Action _onUpdateLoopStop;
        private volatile bool _closed;

        /// <summary>
        /// Disconnects, stops the loop and makes Schedule throw from now on. The result completes
        /// at once if the loop has stopped or never ran; otherwise it completes from UpdateLoop's
        /// finally. The shared lock ensures the callback is either added before the loop reads it
        /// or not needed at all.
        /// </summary>
        public IOperationResult<Empty> CloseThreaded()
        {
            Disconnect();
            _updateLoopStopRequested = true;
            _closed = true;
            lock (_updateLoopStopLock)
            {
                if (_isUpdateLoopStopped)
                    return new OperationResult<Empty>(default(Empty));
                var ret = new OperationResult<Empty>();
                _onUpdateLoopStop += () => ret.Result = default(Empty);
                return ret;
            }
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        private void Dummy()
        {
            ((IEnumerable<KeyValuePair<PropertyInfo, DataMemberAttribute>>)new KeyValuePair<PropertyInfo, DataMemberAttribute>[0]).GetEnumerator().GetType();
            ((IEnumerable<KeyValuePair<object, DataMemberAttribute>>)new KeyValuePair<object, DataMemberAttribute>[0]).GetEnumerator().GetType();
            ((IEnumerable<KeyValuePair<FieldInfo, DataMemberAttribute>>)new KeyValuePair<FieldInfo, DataMemberAttribute>[0]).GetEnumerator().GetType();
        }

        public class UpdateExceptionHandlingArgs
        {
            public UpdateExceptionHandlingArgs([NotNull] Exception exception)
            {
                Exception = exception;
            }

            [NotNull]
            public Exception Exception { get; private set; }

            /// <summary>
            /// If event handler handled the exception it may set this flag to prevent further exception handling in client
            /// </summary>
            public bool Handled { get; set; }
        }

        public event TypedEventHandler<QuaneRelClient, UpdateExceptionHandlingArgs> OnUpdateExceptionHandling;

        /// <returns>True if don't need to break</returns>
        private bool HandleUpdateException(Exception e)
        {
            // Subscribers go first, and a subscriber that throws is ignored. Next comes logging
            // through Unity: in the editor the player is paused and the exception swallowed; in a
            // running player the client records ClientException and disconnects before the
            // exception is rethrown. Outside Unity the exception is simply rethrown.
            var args = new UpdateExceptionHandlingArgs(e);
            try
            {
                OnUpdateExceptionHandling.Raise(this, args);
                if (args.Handled)
                    return true;
            } catch
            {
                // do not protect state if handler failed
            }

            var isUnity = false;
            var isEditor = false;
            try
            {
                LogErrorAndCheckUnity(e, out isUnity, out isEditor);
            }
            catch
            {
                // if hook of application logging fails we still need to protect state
            }
            if (isUnity)
            {
                if (isEditor)
                {
                    BreakUnity();
                    return true;
                }
                DisconnectedCause = DisconnectCause.ClientException;
                Disconnect();
            }
            return false;
        }

        /// <summary>
        /// Unity calls sit in separate non-inlined methods, so a failure to load Unity types
        /// surfaces at the call site inside the caller's try.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LogErrorAndCheckUnity(Exception e, out bool isUnity, out bool isEditor)
        {
            UnityEngine.Debug.LogError(e);
            isUnity = UnityEngine.Application.isPlaying;
            isEditor = UnityEngine.Application.isEditor;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void BreakUnity()
        {
            UnityEngine.Debug.Break();
        }

        /// <summary>
        /// Forwards every peer callback to the client's private handlers. These run on whichever
        /// thread calls DispatchIncomingCommands, which is inside Update.
        /// </summary>
        private class PeerListener: IPhotonPeerListener
        {
            private readonly QuaneRelClient _client;

            public PeerListener(QuaneRelClient client)
            {
                if (client == null) throw new ArgumentNullException("client");
                _client = client;
            }

            public void DebugReturn(DebugLevel level, string message)
            {
                _client.DebugReturn(level, message);
            }

            public void OnOperationResponse(OperationResponse operationResponse)
            {
                _client.OnOperationResponse(operationResponse);
            }

            public void OnStatusChanged(StatusCode statusCode)
            {
                _client.OnStatusChanged(statusCode);
            }

            public void OnEvent(EventData eventData)
            {
                _client.OnEvent(eventData);
            }
        }

        public enum ServerConnection
        {
            MasterServer,
            GameServer
        }
    }
}
