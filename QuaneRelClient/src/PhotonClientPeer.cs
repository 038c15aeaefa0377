/*
 * Adapts Photon's PhotonPeer to the IPhotonPeer interface, so code that asks an IPhotonPeerFactory
 * for a peer gets a TCP connection with a 5000 ms disconnect timeout. Most members forward
 * directly to the wrapped peer. The caller's listener is wrapped in a private Listener that relays
 * every callback unchanged except for one case. When encryption becomes established, it first asks
 * the peer to fetch the server timestamp, then passes the status on. Nothing here runs by itself:
 * the caller must keep calling SendOutgoingCommands and DispatchIncomingCommands for traffic and
 * callbacks to flow.
 */
using System;
using ExitGames.Client.Photon;

namespace QuaneRel.Client
{
    public class PhotonClientPeer : IPhotonPeer
    {
        /// <summary>
        /// Created once in the constructor and never replaced; every member of this class reads
        /// through it.
        /// </summary>
        private readonly PhotonPeer _peer;

        public class Factory : IPhotonPeerFactory
        {
            public IPhotonPeer CreatePhotonPeer(IPhotonPeerListener listener)
            {
                return new PhotonClientPeer(listener);
            }
        }

        public PhotonClientPeer(IPhotonPeerListener listener)
        {
            if (listener == null) throw new ArgumentNullException("listener");
            // The wrapper gets a back-reference to this instance because its status handler needs
            // the wrapped peer.
            _peer = new PhotonPeer(new Listener(listener, this), ConnectionProtocol.Tcp) { DisconnectTimeout = 5000 };
        }

        private class Listener : IPhotonPeerListener
        {
            private readonly IPhotonPeerListener _listener;
            /// <summary>
            /// Used only to reach the outer class's private peer when the encryption status
            /// arrives.
            /// </summary>
            private readonly PhotonClientPeer _peer;

            public Listener(IPhotonPeerListener listener, PhotonClientPeer peer)
            {
                _listener = listener;
                _peer = peer;
            }

            public void DebugReturn(DebugLevel level, string message)
            {
                _listener.DebugReturn(level, message);
            }

            public void OnOperationResponse(OperationResponse operationResponse)
            {
                _listener.OnOperationResponse(operationResponse);
            }

            public void OnStatusChanged(StatusCode statusCode)
            {
                // The timestamp fetch is requested before the caller's listener sees the status,
                // so it is issued whatever the caller does in response.
                if (statusCode == StatusCode.EncryptionEstablished)
                {
                    _peer._peer.FetchServerTimestamp();
                }
                _listener.OnStatusChanged(statusCode);
            }

            public void OnEvent(EventData eventData)
            {
                _listener.OnEvent(eventData);
            }
        }

        public void TrafficStatsReset()
        {
            _peer.TrafficStatsReset();
        }

        public bool Connect(string serverAddress)
        {
            // Passes an empty string as the second argument of the wrapped Connect; the return
            // value is the wrapped peer's result.
            return _peer.Connect(serverAddress, "");
        }

        public void Disconnect()
        {
            _peer.Disconnect();
        }

        public bool EstablishEncryption()
        {
            return _peer.EstablishEncryption();
        }

        public bool SendOutgoingCommands()
        {
            // Returns the wrapped peer's result unchanged, so callers can drive the send loop as
            // they would with PhotonPeer directly.
            return _peer.SendOutgoingCommands();
        }

        public bool DispatchIncomingCommands()
        {
            return _peer.DispatchIncomingCommands();
        }

        public bool IsEncryptionAvailable
        {
            get { return _peer.IsEncryptionAvailable; }
        }

        public bool IsSendingOnlyAcks
        {
            get { return _peer.IsSendingOnlyAcks; }
            set { _peer.IsSendingOnlyAcks = value; }
        }

        public bool TrafficStatsEnabled
        {
            get { return _peer.TrafficStatsEnabled; }
            set { _peer.TrafficStatsEnabled = value; }
        }

        public int RoundTripTime
        {
            get { return _peer.RoundTripTime; }
        }

        public int RoundTripTimeVariance
        {
            get { return _peer.RoundTripTimeVariance; }
        }

        public bool HasQueuedOutgoingCommands
        {
            // Reduces the wrapped peer's queued command count to a flag: any count above zero is
            // true.
            get { return _peer.QueuedOutgoingCommands > 0; }
        }

        public int TimePingInterval
        {
            get { return _peer.TimePingInterval; }
            set { _peer.TimePingInterval = value; }
        }

        public string VitalStatsToString(bool all)
        {
            return _peer.VitalStatsToString(all);
        }

        public int TimestampOfLastSocketReceive
        {
            get { return _peer.TimestampOfLastSocketReceive; }
        }


        public DebugLevel DebugOut
        {
            get { return _peer.DebugOut; }
            set { _peer.DebugOut = value; }
        }

        public bool OpCustom(OperationRequest operationRequest, bool sendReliable, byte channelId, bool encrypt)
        {
            // All four arguments pass through unchanged, so reliability, channel and encryption
            // are chosen entirely by the caller.
            return _peer.OpCustom(operationRequest, sendReliable, channelId, encrypt);
        }

        public PeerStateValue PeerState
        {
            get
            {
                return _peer.PeerState;
            }
        }
    }
}
