namespace UnityClient.Messaging
{
    /// <summary>
    /// Holds the one process-wide bus.
    /// </summary>
    public static class MessageBus
    {
        private static readonly IMessageBus _global = new StaticMessageBus();

        public static IMessageBus Global
        {
            get { return _global; }
        }
    }
}
