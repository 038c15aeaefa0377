/*
 * Restores an auth key over a short-lived connection of its own. A caller starts one operation
 * with Game Center, Google Play or Facebook credentials, and StartOperation stores the request and
 * connects the peer. On Connect, encryption is set up; on EncryptionEstablished, the client
 * version and then the stored request are sent, and the reply or a disconnect ends the operation.
 * Results are queued as delegates under _lock and run only when the caller calls ConsumeEvents. A
 * background thread pumps the peer every 100 ms and holds the client only through a weak
 * reference.
 */
using System;
using System.Globalization;
using System.Threading;
using ExitGames.Client.Photon;
using QuaneRel.Client.Serialization;
using QuaneRel.Common;
using QuaneRel.Operations.Master;
using QuaneRel.Shared;

namespace QuaneRel.Client
{
    public class AuthKeyRestorationClient : IDisposable
    {
        public enum FailureReason
        {
            NetworkProblem,
            RestorationProblem,
            WrongClientVersion,
            Cancelled,
            // Reported by callers before any request: unreadable Facebook id, Game Center not signed in.
            InvalidFacebookId,
            NotAuthenticated
        }

        private const short OkReturnCode = 0;
        /// <summary>
        /// Return code for a rejected client version; the response then carries the version the
        /// server requires.
        /// </summary>
        private const short InvalidClientVersionReturnCode = 32754;

        /// <summary>
        /// Guards the peer, _operating and _events. The update thread holds it while dispatching,
        /// so every listener callback runs under it.
        /// </summary>
        private readonly object _lock = new object();

        private readonly string _client;
        private readonly IPhotonPeer _peer;
        private readonly string _host;

        private OperationRequest _request;
        /// <summary>
        /// Set once both requests are queued, so another EncryptionEstablished does not send them
        /// again; cleared on Disconnect.
        /// </summary>
        private bool _requestSent;
        /// <summary>
        /// Pending OnFailed or OnSucceded calls, combined into one delegate chain until
        /// ConsumeEvents takes them.
        /// </summary>
        private Action _events;

        /// <summary>
        /// True from a successful StartOperation until the operation succeeds or fails. It blocks a
        /// second start and makes sure a failure is queued at most once per operation.
        /// </summary>
        private bool _operating;
        private bool _disposed;

        static AuthKeyRestorationClient()
        {
            // Forces QuaneRelClient's static setup to run first, including anything it
            // registers, before this client uses the peer.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(QuaneRelClient).TypeHandle);
        }

        public AuthKeyRestorationClient(string host, string client)
            : this(new PhotonClientPeer.Factory(), host, client)
        {
        }

        public AuthKeyRestorationClient(IPhotonPeerFactory photonPeerFactory, string host, string client)
        {
            _client = client;
            if (photonPeerFactory == null)
                throw new ArgumentNullException("photonPeerFactory");
            if (client == null)
                throw new ArgumentNullException("client");
            lock (_lock)
            {
                _host = host;

                _peer = photonPeerFactory.CreatePhotonPeer(new PeerListener(this));
                _peer.TimePingInterval = 2000;

                // The thread receives only a weak reference, so it does not keep an abandoned
                // client alive.
                new Thread(() => UpdateLoop(new WeakReference(this))) { IsBackground = true, CurrentCulture = CultureInfo.InvariantCulture }.Start();
            }
        }

        /// <summary>
        /// Runs on the update thread with _lock held, through PeerListener.
        /// </summary>
        private void OnStatusChanged(StatusCode statusCode)
        {
            switch (statusCode)
            {
                case StatusCode.Connect:
                    _peer.EstablishEncryption();
                    break;
                case StatusCode.Disconnect:
                    _requestSent = false;
                    // A disconnect during an operation reports NetworkProblem. After success or a
                    // reset, _operating is already false and nothing more is queued.
                    ResetOperationFlag(FailureReason.NetworkProblem);
                    break;
                case StatusCode.EncryptionEstablished:
                    if (_requestSent)
                        break;
                    _requestSent = false;
                    // The version request goes first without encryption. Because && stops early,
                    // the restoration request is only sent, encrypted when encryption is
                    // available, if the first send succeeded.
                    var ok =
                        _peer.OpCustom(
                            DataContract.Request((byte)OperationCode.InitializeClientVersion,
                                new InitializeClientVersionRequest { ClientVersion = QuaneRelClient.ClientVersion }),
                            true, 0, false) &&
                        _peer.OpCustom(_request, true, 0, _peer.IsEncryptionAvailable);
                    if (ok)
                    {
                        _requestSent = true;
                    }
                    else
                    {
                        // A failed send goes through the public reset, so it reports Cancelled and
                        // disconnects.
                        ResetOperation();
                    }
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Only responses to the three restore operations are handled; any other response,
        /// including the one to the version request, is ignored.
        /// </summary>
        private void OnOperationResponse(OperationResponse operationResponse)
        {
            switch (operationResponse.OperationCode)
            {
                case (byte)OperationCode.RestoreAuthKeyByGameCenter:
                case (byte)OperationCode.RestoreAuthKeyByGooglePlayService:
                case (byte)OperationCode.RestoreAuthKeyByFacebook:
                    if (operationResponse.ReturnCode != OkReturnCode)
                    {
                        if (operationResponse.ReturnCode == InvalidClientVersionReturnCode)
                        {
                            try
                            {
                                // If the version cannot be read from the response,
                                // RequiredClientVersion becomes null.
                                RequiredClientVersion =
                                    DataContract.Response<InvalidClientVersionResponse>(operationResponse.Parameters).
                                        RequiredClientVersion;
                            }
                            catch
                            {
                                RequiredClientVersion = null;
                            }
                            ResetOperation(FailureReason.WrongClientVersion);
                        }
                        else
                        {
                            ResetOperation(FailureReason.RestorationProblem);
                        }
                        break;
                    }
                    var response = DataContract.Response<RestoreAuthKeyResponse>(operationResponse.Parameters);
                    _events += () => OnSucceded.Raise(this, response);
                    // _operating is cleared first, so the following ResetOperation only
                    // disconnects and does not also queue OnFailed.
                    _operating = false;
                    ResetOperation();
                    break;
            }
        }

        /// <summary>
        /// Reset to this client's version on every StartOperation, and replaced only after a
        /// wrong-version response.
        /// </summary>
        public string RequiredClientVersion { get; private set; } = QuaneRelClient.ClientVersion;

        public event TypedEventHandler<AuthKeyRestorationClient, FailureReason> OnFailed;
        public event TypedEventHandler<AuthKeyRestorationClient, RestoreAuthKeyResponse> OnSucceded;

        /// <summary>
        /// Takes the queue under the lock but runs it outside the lock. Handlers therefore don't
        /// hold up the update thread, and events raised while they run go into a new queue for the
        /// next call.
        /// </summary>
        public void ConsumeEvents()
        {
            Action processingEvents;
            lock (_lock)
            {
                processingEvents = _events;
                _events = null;
            }
            if (processingEvents != null)
                processingEvents();
        }

        public void InitiateOperationByGameCenter(GameCenterAuthArgs args)
        {
            if (args == null)
                throw new ArgumentNullException("args");
            StartOperation(
                DataContract.Request((byte)OperationCode.RestoreAuthKeyByGameCenter, new RestoreAuthKeyByGameCenterRequest(args, _client)));
        }

        public void InitiateOperationByGooglePlayService(string idToken)
        {
            if (string.IsNullOrEmpty(idToken))
                throw new ArgumentException("idToken");
            StartOperation(
                DataContract.Request((byte)OperationCode.RestoreAuthKeyByGooglePlayService,
                    new RestoreAuthKeyByGooglePlayServiceRequest(idToken, _client)));
        }

        public void InitiateOperationByFacebook(long facebookId, string token)
        {
            if (token == null)
                throw new ArgumentNullException("token");
            StartOperation(
                DataContract.Request((byte)OperationCode.RestoreAuthKeyByFacebook, new RestoreAuthKeyByFacebookRequest(facebookId, token, _client)));
        }

        /// <summary>
        /// Holding _lock here means the update thread cannot process any status change before
        /// _request and _operating are set, even though Connect has already started. If Connect
        /// returns false, the exception leaves _operating false.
        /// </summary>
        private void StartOperation(OperationRequest request)
        {
            lock (_lock)
            {
                // Throws while an operation is running or the peer is still connected or
                // connecting.
                if (_operating || (_peer.PeerState != PeerStateValue.Disconnected && _peer.PeerState != PeerStateValue.Disconnecting))
                    throw new InvalidOperationException("Already in operation");
                RequiredClientVersion = QuaneRelClient.ClientVersion;
                if (!_peer.Connect(_host))
                    throw new ArgumentException("Wrong host or peer problem");
                _request = request;
                _operating = true;
            }
        }

        /// <summary>
        /// Cancels from outside: queues OnFailed with Cancelled if an operation was running, and
        /// always disconnects the peer.
        /// </summary>
        public void ResetOperation()
        {
            ResetOperation(FailureReason.Cancelled);
        }

        private void ResetOperation(FailureReason reason)
        {
            lock (_lock)
            {
                ResetOperationFlag(reason);
                _peer.Disconnect();
            }
        }

        /// <summary>
        /// Queues a failure only while an operation is running, so repeated resets or disconnects
        /// report once.
        /// </summary>
        private void ResetOperationFlag(FailureReason reasonIfError)
        {
            if (_operating)
            {
                _operating = false;
                _events += () => OnFailed.Raise(this, reasonIfError);
            }
        }

        /// <summary>
        /// Takes a strong reference only for one pass. It exits when the client has been collected
        /// or disposed, otherwise it drains all incoming commands, then all outgoing ones.
        /// </summary>
        private static void UpdateLoop(WeakReference r)
        {
            while (true)
            {
                var client = (AuthKeyRestorationClient)r.Target;
                if (client == null)
                    return;

                lock (client._lock)
                {
                    if (client._disposed)
                        break;
                    while (client._peer.DispatchIncomingCommands())
                        ;
                    while (client._peer.SendOutgoingCommands())
                        ;
                }
                client = null; // Release the strong reference so the garbage collector can do it's job.
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Writes every message except INFO level to the console.
        /// </summary>
        private void DebugReturn(DebugLevel level, string message)
        {
            if (level != DebugLevel.INFO)
                Console.WriteLine(message);
        }

        /// <summary>
        /// Forwards peer callbacks to the client. OnEvent throws, because events are not handled on
        /// this connection.
        /// </summary>
        private class PeerListener : IPhotonPeerListener
        {
            private readonly AuthKeyRestorationClient _client;

            public PeerListener(AuthKeyRestorationClient client)
            {
                if (client == null)
                    throw new ArgumentNullException("client");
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
                throw new InvalidOperationException("Unhandled event " + eventData);
            }
        }

        /// <summary>
        /// Cancels any running operation, queuing OnFailed that is delivered only if ConsumeEvents
        /// is called afterwards. It then marks the client disposed, so the update thread stops on
        /// its next pass.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                ResetOperation();
                _disposed = true;
            }
        }


    }
}
