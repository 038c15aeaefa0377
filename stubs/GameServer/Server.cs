// Stand-in for the game's master and game servers: answers the client's operations from in-memory state on loopback.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;
using QuaneRel;
using QuaneRel.Client.Serialization;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Services;
using QuaneRel.Events.Master;

namespace GameServer
{
    /// <summary>
    /// One connection: the peer, the user it authenticated as and, on the game endpoint, its match and actor.
    /// </summary>
    public class Session
    {
        public PeerConnection Peer;
        public bool IsGame;
        public string ClientVersion;
        public UserService User;
        public Match Match;
        public int ActorNr;

        public void Send(byte code, object contract)
        {
            var parameters = contract as Dictionary<byte, object> ?? (contract == null ? new Dictionary<byte, object>() : DataContract.Request(contract, contract.GetType()));
            try
            {
                Peer.Send(new EventData { Code = code, Parameters = parameters }, false);
            }
            catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException)
            {
                // the peer has dropped: its own thread ends its session
            }
        }
    }

    public partial class Server : IDisposable
    {
        private delegate OperationResponse Handler(Session session, OperationRequest request);

        private readonly object _lock = new object();
        private readonly Dictionary<byte, Handler> _masterHandlers = new Dictionary<byte, Handler>();
        private readonly Dictionary<byte, Handler> _gameHandlers = new Dictionary<byte, Handler>();
        private readonly Dictionary<int, UserService> _users = new Dictionary<int, UserService>();
        private readonly Dictionary<int, Session> _online = new Dictionary<int, Session>();
        private readonly List<TcpListener> _listeners = new List<TcpListener>();
        private readonly List<Session> _sessions = new List<Session>();
        private readonly Random _random = new Random();
        private int _nextId = 1;

        public StaticDataService StaticData { get; }

        /// <summary>
        /// The client version the master accepts (the command line's --client-version).
        /// </summary>
        public string RequiredClientVersion { get; set; } = QuaneRel.Properties.ServerVersion.V;

        public string MasterAddress { get; private set; }
        public string GameAddress { get; private set; }

        public Server(StaticDataService staticData)
        {
            ProtocolTypesInitializer.Initialize();
            StaticData = staticData;
            RegisterMaster();
            RegisterSocial();
            RegisterEconomy();
            RegisterMatch();
        }

        /// <summary>
        /// Listens for the master on masterEndPoint and the game endpoint on gameEndPoint (port 0: a free port).
        /// </summary>
        public void Start(IPEndPoint masterEndPoint, IPEndPoint gameEndPoint)
        {
            MasterAddress = Listen(masterEndPoint, false);
            GameAddress = Listen(gameEndPoint, true);
        }

        private string Listen(IPEndPoint endPoint, bool isGame)
        {
            var listener = new TcpListener(endPoint);
            listener.Start();
            _listeners.Add(listener);
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var tcp = listener.AcceptTcpClient();
                        new Thread(() => Serve(new Session { Peer = new PeerConnection(tcp), IsGame = isGame })) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                    // the listener was stopped
                }
                catch (ObjectDisposedException)
                {
                }
            }) { IsBackground = true }.Start();
            var bound = (IPEndPoint)listener.LocalEndpoint;
            return bound.Address + ":" + bound.Port;
        }

        private void Serve(Session session)
        {
            lock (_lock)
                _sessions.Add(session);
            try
            {
                bool encrypted;
                OperationRequest request;
                while ((request = session.Peer.Receive(out encrypted)) != null)
                {
                    lock (_lock)
                    {
                        Handler handler;
                        var handlers = session.IsGame ? _gameHandlers : _masterHandlers;
                        if (!handlers.TryGetValue(request.OperationCode, out handler))
                        {
                            Reply(session, request, Fail(-2, "Unknown operation " + request.OperationCode));
                            continue;
                        }
                        var open = request.OperationCode == 1 || (!session.IsGame && request.OperationCode >= 3 && request.OperationCode <= 6);
                        if (!open && session.User == null)
                        {
                            Reply(session, request, Fail((short)QuaneRel.Operations.ErrorCode.InvalidAuthentication, "Not authenticated"));
                            continue;
                        }
                        // a game operation after the match ended (or was left) has no match to act in
                        if (session.IsGame && !open && session.Match == null)
                        {
                            Reply(session, request, Fail(-3, "Not in a match"));
                            continue;
                        }
                        try
                        {
                            Reply(session, request, handler(session, request));
                            // what the answer must precede (e.g. the match found after the matchmaking answer)
                            _afterReply?.Invoke();
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Operation " + request.OperationCode + " failed: " + e);
                            Reply(session, request, Fail(-1, e.Message));
                        }
                        _afterReply = null;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Connection dropped: " + e.Message);
            }
            finally
            {
                lock (_lock)
                {
                    _sessions.Remove(session);
                    if (session.Match != null)
                        LeaveMatch(session);
                    else if (session.User != null && _online.TryGetValue(session.User.Id, out var current) && current == session)
                    {
                        if (session.IsGame)
                            _online.Remove(session.User.Id);
                        else
                            GoOffline(session.User);
                    }
                }
                session.Peer.Dispose();
            }
        }

        private static void Reply(Session session, OperationRequest request, OperationResponse response)
        {
            // null: the operation is one the client sends without waiting for an answer
            if (response == null)
                return;
            response.OperationCode = request.OperationCode;
            if (response.Parameters == null)
                response.Parameters = new Dictionary<byte, object>();
            session.Peer.Send(response, session.Peer.IsEncryptionAvailable);
        }

        private static OperationResponse Ok(object contract = null)
        {
            return new OperationResponse { Parameters = contract == null ? new Dictionary<byte, object>() : DataContract.Request(contract, contract.GetType()) };
        }

        private static OperationResponse Fail(short code, string message = null, object contract = null)
        {
            var response = Ok(contract);
            response.ReturnCode = code;
            response.DebugMessage = message;
            return response;
        }

        private static OperationResponse Check(bool ok, string message)
        {
            return ok ? Ok() : Fail(-3, message);
        }

        private static T Read<T>(OperationRequest request) where T : new()
        {
            return DataContract.Response<T>(request.Parameters ?? new Dictionary<byte, object>());
        }

        private DateTime Now => DateTime.UtcNow;

        private UserService FindUser(int id)
        {
            UserService user;
            return _users.TryGetValue(id, out user) ? user : null;
        }

        private User.PublishedInfo Published(User user)
        {
            var info = (User.PublishedInfo)user;
            info.IsActive = _online.ContainsKey(user.Id);
            info.IsInGame = _online.TryGetValue(user.Id, out var s) && s.IsGame;
            return info;
        }

        /// <summary>
        /// Sends an event to the user's master connection when the user is online there.
        /// </summary>
        private void Push(int userId, byte code, object contract)
        {
            Session session;
            if (_online.TryGetValue(userId, out session) && !session.IsGame)
                session.Send(code, contract);
        }

        private void PushUserData(UserService user)
        {
            Push(user.Id, (byte)EventCode.UserData, new UserDataEvent { SerializedUser = ProtocolTypesInitializer.Serialize(user) });
        }

        public void Dispose()
        {
            _tick?.Dispose();
            foreach (var listener in _listeners)
                listener.Stop();
            lock (_lock)
                foreach (var session in _sessions.ToArray())
                    session.Peer.Dispose();
        }
    }
}
