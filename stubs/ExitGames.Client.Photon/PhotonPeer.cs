// Stand-in for the Photon client peer (ExitGames.Client.Photon.PhotonPeer): a TCP connection speaking the Protocol codec.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace ExitGames.Client.Photon
{
    public enum StatusCode
    {
        /// <summary>
        /// These codes count from 1 here, while Photon's own StatusCode values lie above 1000
        /// (Connect is 1024 there), so code that logs or stores the raw numbers sees other values.
        /// </summary>
        Connect = 1,
        Disconnect,
        Exception,
        ExceptionOnConnect,
        InternalReceiveException,
        TimeoutDisconnect,
        DisconnectByServer,
        DisconnectByServerUserLimit,
        EncryptionEstablished,
        EncryptionFailedToEstablish,
    }

    public enum PeerStateValue
    {
        Disconnected,
        Connecting,
        /// <summary>
        /// There is no InitializingApplication state here, so Connecting turns straight into
        /// Connected when DispatchIncomingCommands hands out the Connect status; Photon's
        /// PeerStateValue also numbers these states differently.
        /// </summary>
        Connected,
        Disconnecting,
    }

    public enum DebugLevel
    {
        /// <summary>
        /// Photon's DebugLevel also has OFF and WARNING, and numbers INFO and ALL higher; here
        /// ERROR, INFO and ALL are 1, 2 and 3.
        /// </summary>
        ERROR = 1,
        INFO,
        ALL,
    }

    public enum ConnectionProtocol
    {
        /// <summary>
        /// TCP is the only transport here; Photon also offers UDP and WebSocket, and numbers Tcp as
        /// 1, not 0.
        /// </summary>
        Tcp,
    }

    public interface IPhotonPeerListener
    {
        void DebugReturn(DebugLevel level, string message);
        void OnOperationResponse(OperationResponse operationResponse);
        void OnStatusChanged(StatusCode statusCode);
        void OnEvent(EventData eventData);
    }

    public static class SupportClass
    {
        private static readonly Stopwatch _clock = Stopwatch.StartNew();

        /// <summary>
        /// Milliseconds on a clock that never goes back.
        /// </summary>
        public static int GetTickCount()
        {
            return (int)_clock.ElapsedMilliseconds;
        }
    }

    /// <summary>
    /// Connects to "host:port". Received messages and status changes wait in a queue until DispatchIncomingCommands hands them to
    /// the listener one by one; operations wait in a queue until SendOutgoingCommands writes them (TCP: every send is reliable,
    /// there is one channel). SendOutgoingCommands also pings every TimePingInterval ms and disconnects when nothing was received
    /// for DisconnectTimeout ms.
    /// </summary>
    public class PhotonPeer
    {
        private class Incoming
        {
            public StatusCode Status;
            public MessageKind Kind;
            public byte[] Payload;
        }

        private readonly IPhotonPeerListener _listener;
        private readonly object _lock = new object();
        private readonly object _sendLock = new object();
        private readonly Queue<Incoming> _incoming = new Queue<Incoming>();
        private readonly Queue<byte[]> _outgoing = new Queue<byte[]>();
        private TcpClient _tcp;
        private NetworkStream _stream;
        private int _connection;
        private PeerCrypto _crypto;
        private int _lastPingSent;
        private int _statsSince;
        private int _messagesSent, _bytesSent, _messagesReceived, _bytesReceived;

        /// <summary>
        /// protocolType is ignored and every connection is TCP, whereas Photon picks its transport
        /// from it.
        /// </summary>
        public PhotonPeer(IPhotonPeerListener listener, ConnectionProtocol protocolType)
        {
            if (listener == null)
                throw new ArgumentNullException("listener");
            _listener = listener;
            DisconnectTimeout = 10000;
            TimePingInterval = 1000;
            DebugOut = DebugLevel.ERROR;
        }

        public static bool RegisterType(Type customType, byte code, SerializeMethod serializeMethod, DeserializeMethod deserializeMethod)
        {
            return Protocol.RegisterType(customType, code, serializeMethod, deserializeMethod);
        }

        public int DisconnectTimeout { get; set; }
        public int TimePingInterval { get; set; }
        public DebugLevel DebugOut { get; set; }
        public bool IsSendingOnlyAcks { get; set; }
        /// <summary>
        /// Only four counters back the stats here, shown through VitalStatsToString; Photon also
        /// offers TrafficStatsIncoming, TrafficStatsOutgoing and game-level stats objects, which
        /// this stub lacks.
        /// </summary>
        public bool TrafficStatsEnabled { get; set; }
        public PeerStateValue PeerState { get; private set; }
        public bool IsEncryptionAvailable { get; private set; }
        public int RoundTripTime { get; private set; }
        public int RoundTripTimeVariance { get; private set; }
        public int TimestampOfLastSocketReceive { get; private set; }

        public int QueuedOutgoingCommands
        {
            get { lock (_lock) return _outgoing.Count; }
        }

        /// <summary>
        /// applicationName is never sent or checked here, unlike Photon, where it names the server
        /// application to connect to.
        /// </summary>
        public bool Connect(string serverAddress, string applicationName)
        {
            string host;
            int port;
            var colon = serverAddress == null ? -1 : serverAddress.LastIndexOf(':');
            if (colon <= 0 || !int.TryParse(serverAddress.Substring(colon + 1), out port))
            {
                Debug(DebugLevel.ERROR, "Connect() needs an address \"host:port\", got: " + serverAddress);
                return false;
            }
            host = serverAddress.Substring(0, colon);
            int connection;
            lock (_lock)
            {
                if (PeerState != PeerStateValue.Disconnected)
                {
                    Debug(DebugLevel.ERROR, "Connect() can be called only while disconnected, state: " + PeerState);
                    return false;
                }
                PeerState = PeerStateValue.Connecting;
                connection = ++_connection;
                _incoming.Clear();
                _outgoing.Clear();
                _crypto = null;
                IsEncryptionAvailable = false;
                RoundTripTime = 0;
                RoundTripTimeVariance = 0;
                _lastPingSent = SupportClass.GetTickCount() - TimePingInterval;
            }
            new Thread(() => Receive(connection, host, port)) { IsBackground = true, Name = "PhotonPeer " + serverAddress }.Start();
            return true;
        }

        public void Disconnect()
        {
            lock (_lock)
            {
                if (PeerState == PeerStateValue.Disconnected || PeerState == PeerStateValue.Disconnecting)
                    return;
                PeerState = PeerStateValue.Disconnecting;
                _incoming.Clear();
                Close(StatusCode.Disconnect, true);
            }
        }

        public bool EstablishEncryption()
        {
            lock (_lock)
            {
                if (PeerState != PeerStateValue.Connected || _crypto != null)
                    return false;
                _crypto = new PeerCrypto();
                _outgoing.Enqueue(Frame(MessageKind.KeyExchange, _crypto.PublicKey, false));
                return true;
            }
        }

        public bool OpCustom(OperationRequest operationRequest, bool sendReliable, byte channelId, bool encrypt)
        {
            if (encrypt && !IsEncryptionAvailable)
            {
                Debug(DebugLevel.ERROR, "OpCustom() can't encrypt before EstablishEncryption() succeeded");
                return false;
            }
            var payload = Protocol.EncodeRequest(operationRequest);
            lock (_lock)
            {
                if (PeerState != PeerStateValue.Connected)
                {
                    Debug(DebugLevel.ERROR, "OpCustom() needs a connection, state: " + PeerState);
                    return false;
                }
                _outgoing.Enqueue(Frame(MessageKind.Request, payload, encrypt));
                return true;
            }
        }

        /// <summary>
        /// Asks for a ping at the next SendOutgoingCommands, whose answer refreshes the round-trip time.
        /// </summary>
        public void FetchServerTimestamp()
        {
            // No server time is kept here; in Photon this call also refreshes
            // ServerTimeInMilliSeconds, which this stub does not have.
            lock (_lock)
                _lastPingSent = SupportClass.GetTickCount() - TimePingInterval;
        }

        /// <summary>
        /// Writes the queued operations (only the ping while IsSendingOnlyAcks); false: nothing is left to send.
        /// </summary>
        public bool SendOutgoingCommands()
        {
            var frames = new List<byte[]>();
            NetworkStream stream;
            int connection;
            lock (_lock)
            {
                if (PeerState != PeerStateValue.Connected)
                    return false;
                var now = SupportClass.GetTickCount();
                if (now - TimestampOfLastSocketReceive > DisconnectTimeout)
                {
                    PeerState = PeerStateValue.Disconnecting;
                    Close(StatusCode.TimeoutDisconnect, false);
                    return false;
                }
                if (now - _lastPingSent >= TimePingInterval)
                {
                    _lastPingSent = now;
                    frames.Add(Frame(MessageKind.Ping, BitConverter.GetBytes(now), false));
                }
                if (!IsSendingOnlyAcks)
                {
                    frames.AddRange(_outgoing);
                    _outgoing.Clear();
                }
                stream = _stream;
                connection = _connection;
            }
            try
            {
                lock (_sendLock)
                {
                    foreach (var frame in frames)
                        stream.Write(frame, 0, frame.Length);
                    stream.Flush();
                }
            }
            catch (Exception e)
            {
                Failed(connection, StatusCode.Exception, e);
            }
            // Always false here, since each call writes every queued frame; Photon's version
            // returns true while commands remain, so a loop that calls it until it returns false
            // runs only once here.
            return false;
        }

        /// <summary>
        /// Hands the next status change, response or event to the listener; false when there was none.
        /// </summary>
        public bool DispatchIncomingCommands()
        {
            Incoming item;
            lock (_lock)
            {
                if (_incoming.Count == 0)
                    return false;
                item = _incoming.Dequeue();
                if (item.Status == StatusCode.Connect)
                    PeerState = PeerStateValue.Connected;
                else if (item.Status == StatusCode.Disconnect)
                    PeerState = PeerStateValue.Disconnected;
            }
            if (item.Payload == null)
                _listener.OnStatusChanged(item.Status);
            else if (item.Kind == MessageKind.Response)
                _listener.OnOperationResponse(Protocol.DecodeResponse(item.Payload));
            else
                _listener.OnEvent(Protocol.DecodeEvent(item.Payload));
            return true;
        }

        public void TrafficStatsReset()
        {
            lock (_lock)
            {
                _statsSince = SupportClass.GetTickCount();
                _messagesSent = _bytesSent = _messagesReceived = _bytesReceived = 0;
            }
        }

        public string VitalStatsToString(bool all)
        {
            lock (_lock)
            {
                var text = string.Format("Round trip {0} ms (variance {1}), last receive {2} ms ago.", RoundTripTime, RoundTripTimeVariance,
                                         SupportClass.GetTickCount() - TimestampOfLastSocketReceive);
                if (all && TrafficStatsEnabled)
                    text += string.Format(" In {0} s: sent {1} messages ({2} bytes), received {3} messages ({4} bytes).",
                                          (SupportClass.GetTickCount() - _statsSince) / 1000, _messagesSent, _bytesSent, _messagesReceived, _bytesReceived);
                return text;
            }
        }

        private void Debug(DebugLevel level, string message)
        {
            if (level <= DebugOut)
                _listener.DebugReturn(level, message);
        }

        /// <summary>
        /// Called under _lock.
        /// </summary>
        private byte[] Frame(MessageKind kind, byte[] payload, bool encrypt)
        {
            if (encrypt)
            {
                payload = _crypto.Encrypt(payload);
                kind |= MessageKind.Encrypted;
            }
            var ms = new MemoryStream();
            Protocol.WriteFrame(ms, kind, payload);
            if (TrafficStatsEnabled)
            {
                _messagesSent++;
                _bytesSent += (int)ms.Length;
            }
            return ms.ToArray();
        }

        /// <summary>
        /// Called under _lock: ends the current connection (writing what is queued when flush) and queues the status, then Disconnect.
        /// </summary>
        private void Close(StatusCode status, bool flush)
        {
            _connection++;
            var tcp = _tcp;
            var stream = _stream;
            var frames = flush ? _outgoing.ToArray() : new byte[0][];
            _tcp = null;
            _stream = null;
            _outgoing.Clear();
            if (status != StatusCode.Disconnect)
                _incoming.Enqueue(new Incoming { Status = status });
            _incoming.Enqueue(new Incoming { Status = StatusCode.Disconnect });
            if (tcp == null)
                return;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    lock (_sendLock)
                        foreach (var frame in frames)
                            stream.Write(frame, 0, frame.Length);
                }
                catch (Exception)
                {
                    // the connection is being closed anyway
                }
                tcp.Close();
            });
        }

        private void Failed(int connection, StatusCode status, Exception e)
        {
            lock (_lock)
            {
                if (connection != _connection)
                    return;
                Debug(DebugLevel.ERROR, status + ": " + e.Message);
                PeerState = PeerStateValue.Disconnecting;
                Close(status, false);
            }
        }

        private void Receive(int connection, string host, int port)
        {
            var tcp = new TcpClient { NoDelay = true };
            try
            {
                tcp.Connect(host, port);
            }
            catch (Exception e)
            {
                tcp.Close();
                Failed(connection, StatusCode.ExceptionOnConnect, e);
                return;
            }
            NetworkStream stream;
            lock (_lock)
            {
                if (connection != _connection)
                {
                    tcp.Close();
                    return;
                }
                _tcp = tcp;
                _stream = stream = tcp.GetStream();
                TimestampOfLastSocketReceive = SupportClass.GetTickCount();
                _incoming.Enqueue(new Incoming { Status = StatusCode.Connect });
            }
            try
            {
                MessageKind kind;
                byte[] payload;
                while (Protocol.ReadFrame(stream, out kind, out payload))
                {
                    lock (_lock)
                    {
                        if (connection != _connection)
                            return;
                        Received(kind, payload);
                    }
                }
                lock (_lock)
                {
                    if (connection != _connection)
                        return;
                    PeerState = PeerStateValue.Disconnecting;
                    Close(StatusCode.DisconnectByServer, false);
                }
            }
            catch (Exception e)
            {
                Failed(connection, StatusCode.InternalReceiveException, e);
            }
        }

        /// <summary>
        /// Called under _lock for each frame of the current connection.
        /// </summary>
        private void Received(MessageKind kind, byte[] payload)
        {
            var now = SupportClass.GetTickCount();
            TimestampOfLastSocketReceive = now;
            if (TrafficStatsEnabled)
            {
                _messagesReceived++;
                _bytesReceived += payload.Length + 5;
            }
            if ((kind & MessageKind.Encrypted) != 0)
            {
                payload = _crypto.Decrypt(payload);
                kind &= ~MessageKind.Encrypted;
            }
            switch (kind)
            {
                case MessageKind.Pong:
                    // A round trip takes at least a millisecond; 0 means "not measured yet".
                    var sample = Math.Max(1, now - BitConverter.ToInt32(payload, 0));
                    if (RoundTripTime == 0)
                    {
                        RoundTripTime = sample;
                        RoundTripTimeVariance = sample / 2;
                    }
                    else
                    {
                        var difference = sample - RoundTripTime;
                        RoundTripTime += difference / 8;
                        RoundTripTimeVariance += (Math.Abs(difference) - RoundTripTimeVariance) / 4;
                    }
                    break;
                case MessageKind.KeyExchangeResponse:
                    try
                    {
                        _crypto.DeriveKey(payload);
                        IsEncryptionAvailable = true;
                        _incoming.Enqueue(new Incoming { Status = StatusCode.EncryptionEstablished });
                    }
                    catch (Exception e)
                    {
                        Debug(DebugLevel.ERROR, "Key exchange failed: " + e.Message);
                        _incoming.Enqueue(new Incoming { Status = StatusCode.EncryptionFailedToEstablish });
                    }
                    break;
                case MessageKind.Response:
                case MessageKind.Event:
                    _incoming.Enqueue(new Incoming { Kind = kind, Payload = payload });
                    break;
                default:
                    throw new InvalidDataException("Unexpected message " + kind);
            }
        }
    }
}
