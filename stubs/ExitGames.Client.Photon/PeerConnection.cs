// Stand-in for the server end of a Photon connection: what the game's server stand-in uses to speak the same Protocol.
using System;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// One accepted client. Receive is called from one thread; Send may be called from any.
    /// </summary>
    public class PeerConnection : IDisposable
    {
        private readonly TcpClient _tcp;
        private readonly NetworkStream _stream;
        private readonly object _sendLock = new object();
        private PeerCrypto _crypto;

        public PeerConnection(TcpClient tcp)
        {
            _tcp = tcp;
            _tcp.NoDelay = true;
            _stream = tcp.GetStream();
        }

        public bool IsEncryptionAvailable
        {
            get { return _crypto != null; }
        }

        /// <summary>
        /// Blocks until the client's next operation; pings and the key exchange are answered here. Null when the client has gone.
        /// </summary>
        public OperationRequest Receive(out bool encrypted)
        {
            MessageKind kind;
            byte[] payload;
            while (Protocol.ReadFrame(_stream, out kind, out payload))
            {
                encrypted = (kind & MessageKind.Encrypted) != 0;
                if (encrypted)
                {
                    payload = _crypto.Decrypt(payload);
                    kind &= ~MessageKind.Encrypted;
                }
                switch (kind)
                {
                    case MessageKind.Ping:
                        Write(MessageKind.Pong, payload, false);
                        break;
                    case MessageKind.KeyExchange:
                        var crypto = new PeerCrypto();
                        try
                        {
                            crypto.DeriveKey(payload);
                        }
                        catch (CryptographicException)
                        {
                            // an empty key tells the client that the exchange failed
                            Write(MessageKind.KeyExchangeResponse, new byte[0], false);
                            break;
                        }
                        Write(MessageKind.KeyExchangeResponse, crypto.PublicKey, false);
                        _crypto = crypto;
                        break;
                    case MessageKind.Request:
                        return Protocol.DecodeRequest(payload);
                    default:
                        throw new InvalidDataException("Unexpected message " + kind);
                }
            }
            encrypted = false;
            return null;
        }

        public void Send(OperationResponse response, bool encrypt)
        {
            Write(MessageKind.Response, Protocol.EncodeResponse(response), encrypt);
        }

        public void Send(EventData eventData, bool encrypt)
        {
            Write(MessageKind.Event, Protocol.EncodeEvent(eventData), encrypt);
        }

        private void Write(MessageKind kind, byte[] payload, bool encrypt)
        {
            if (encrypt)
            {
                payload = _crypto.Encrypt(payload);
                kind |= MessageKind.Encrypted;
            }
            lock (_sendLock)
                Protocol.WriteFrame(_stream, kind, payload);
        }

        public void Dispose()
        {
            _tcp.Close();
        }
    }
}
