/*
 * A message bus whose subscribers are plain sender-and-message callbacks, subscribed and
 * unsubscribed per message type.
 */
using System;

namespace UnityClient.Messaging
{
    public interface IMessageBusUnsafe : IMessageBusPoster
    {
        void Subscribe<T>(Action<object, T> callback);
        void Unsubscribe<T>(Action<object, T> callback);
    }
}
