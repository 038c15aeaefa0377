namespace UnityClient.Messaging
{
    /// <summary>
    /// Base of the messages posted on the bus.
    /// </summary>
    public abstract class MessageBase
    {
    }
}
