/*
 * Keeps only the senders that report Initialized and fans each message out to all of them in the
 * order they were added. Disposing the collection disposes every held sender.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Analytics
{
    public class AnalyticsSenders: System.IDisposable
    {
        private readonly List<AnalyticsSender> _senders;
        private readonly bool _logEnabled;

        public AnalyticsSenders(bool logEnabled = false)
        {
            _senders = new List<AnalyticsSender>();
            _logEnabled = logEnabled;
        }

        public void Dispose()
        {
            foreach (var sender in _senders)
            {
                sender.Dispose();
            }
        }

        internal void Add(AnalyticsSender sender)
        {
            // With logging on, the log states whether the sender was kept; a sender that is not
            // yet Initialized is dropped and is not retried later.
            if (_logEnabled)
                Debug.LogFormat(sender.Initialized ? "{0} was added to the scope." : "{0} was not added to the scope.", sender.GetType().Name);
            if(sender.Initialized)
                _senders.Add(sender);
        }

        public void SendMessage(AnalyticsMessage message)
        {
            // An empty collection sends nothing.
            foreach (var sender in _senders)
            {
                sender.OnNext(message);
            }
        }
    }
}
