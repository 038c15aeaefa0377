/*
 * A message bus whose subscribers are typed handler objects, subscribed and unsubscribed per
 * message type.
 */
namespace UnityClient.Messaging
{
    public interface IMessageBusSafe : IMessageBusPoster
    {
        void Subscribe<T>(IHandleMessage<T> subscriber);
        void Unsubscribe<T>(IHandleMessage<T> subscriber);
    }
}
