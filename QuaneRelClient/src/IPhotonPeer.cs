/*
 * Abstracts the Photon peer behind interfaces: connecting, encryption, pumping outgoing and
 * incoming commands, traffic stats and sending operations. Code written against these interfaces
 * isn't tied to one peer class.
 */
using ExitGames.Client.Photon;

namespace QuaneRel.Client
{
    public interface IPhotonPeer
    {
        void TrafficStatsReset();
        bool Connect(string serverAddress);
        void Disconnect();

        bool EstablishEncryption();
        bool SendOutgoingCommands();
        bool DispatchIncomingCommands();

        bool IsEncryptionAvailable { get; }
        bool IsSendingOnlyAcks { get; set; }
        bool TrafficStatsEnabled { get; set; }

        int RoundTripTime { get; }
        DebugLevel DebugOut { get; set; }
        PeerStateValue PeerState { get; }
        bool HasQueuedOutgoingCommands { get; }
        int TimePingInterval { get; set; }

        string VitalStatsToString(bool all);
        int TimestampOfLastSocketReceive { get; }
        int RoundTripTimeVariance { get; }

        /// <summary>
        /// Sends an operation request with its reliability, channel and encryption choices, and
        /// returns whether it was queued.
        /// </summary>
        bool OpCustom(OperationRequest operationRequest, bool sendReliable, byte channelId, bool encrypt);
    }

    public interface IPhotonPeerFactory
    {
        /// <summary>
        /// Each peer is created bound to the listener that will receive its callbacks.
        /// </summary>
        IPhotonPeer CreatePhotonPeer(IPhotonPeerListener listener);
    }
}
