/*
 * Routes SynchronizationContext callbacks to QuaneRelClient.Schedule. Post queues the callback and
 * returns at once; Send queues it and blocks until it has run.
 */
using System.Threading;

namespace QuaneRel.Client
{
    public class ClientSynchronizationContext : SynchronizationContext
    {
        public QuaneRelClient Client { get; }

        public ClientSynchronizationContext(QuaneRelClient client)
        {
            Client = client;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Client.Schedule(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            // The event is set in a finally block, so Send returns even when the callback throws.
            // The exception is not passed back to the caller.
            var ev = new ManualResetEvent(false);
            Client.Schedule(() =>
            {
                try
                {
                    d(state);
                }
                finally
                {
                    // ReSharper disable once AccessToDisposedClosure
                    ev.Set();
                }
            });
            ev.WaitOne();
            ev.Close();
        }

        /// <summary>
        /// The copy is a new context bound to the same client.
        /// </summary>
        public override SynchronizationContext CreateCopy()
        {
            return new ClientSynchronizationContext(Client);
        }
    }
}
