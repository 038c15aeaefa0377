/*
 * A subscriber that handles messages of type T together with their sender.
 */
namespace UnityClient.Messaging
{
    public interface IHandleMessage<T>
    {
        void Handle(object sender, T message);
    }
}
