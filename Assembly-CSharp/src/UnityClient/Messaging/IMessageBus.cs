namespace UnityClient.Messaging
{
    /// <summary>
    /// The bus callers hold: subscribe and unsubscribe handler objects, post messages.
    /// </summary>
    public interface IMessageBus : IMessageBusSafe
    {
    }
}
