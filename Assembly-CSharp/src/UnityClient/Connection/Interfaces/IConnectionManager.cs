/*
 * Manages the server connection. It connects with the existing user or a new one, reconnects, and
 * disconnects. It exposes connection state as a reactive property, and has events for a user that
 * already exists, a successful registration and a disconnect.
 */
using System;
using UniRx;

namespace UnityClient.Connection.Interfaces
{
    public interface IConnectionManager : IDisposable
    {
        string Info { get; set; }

        bool IsUserExists { get; }

        void TryConnect();
        void TryConnectWithNewUser();
        bool TryReconnect();

        void Disconnect();
        ReactiveProperty<bool> IsConnected { get; }

        event Action OnUserAlreadyExists;
        event Action OnUserRegisterSuccessfull;
        event Action OnUserDisconnected;
    }
}
