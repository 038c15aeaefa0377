/*
 * Posts a message of any type to the bus, together with its sender.
 */
namespace UnityClient.Messaging
{
    public interface IMessageBusPoster
    {
        void Post<T>(object sender, T message);
    }
}
