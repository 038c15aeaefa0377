/*
 * Base class for senders that, like the dispatchers, expose a message subject and a one-shot
 * AsyncSubject for readiness. Derived classes implement Initialize, publish themselves on
 * _initializationStream when ready, and may set Initialized, which AnalyticsSenders checks before
 * accepting them. Where only stores interests and does not apply them.
 */
using System.Collections.Generic;
using UniRx;

namespace Analytics
{
    public abstract class AnalyticsSender : ISubject<AnalyticsMessage>, System.IDisposable
    {
        protected readonly ISubject<AnalyticsMessage> _messageStream;
        protected readonly ISubject<AnalyticsSender> _initializationStream;
        protected IEnumerable<string> _interests { get; private set; }

        public bool Initialized { get; protected set; }

        protected abstract void Initialize();

        public abstract void Dispose();

        protected AnalyticsSender()
        {
            _messageStream = new Subject<AnalyticsMessage>();
            _initializationStream = new AsyncSubject<AnalyticsSender>();
        }

        public void OnCompleted()
        {
            _messageStream.OnCompleted();
        }

        public void OnError(System.Exception error)
        {
            _messageStream.OnError(error);
        }

        public void OnNext(AnalyticsMessage value)
        {
            _messageStream.OnNext(value);
        }

        public System.IDisposable Subscribe(System.IObserver<AnalyticsMessage> observer)
        {
            return _messageStream.Subscribe(observer);
        }

        /// <summary>
        /// Replaces any earlier interests and returns the same instance for chaining; it does not
        /// filter the stream, so derived classes must read _interests to use them.
        /// </summary>
        public AnalyticsSender Where(IEnumerable<string> interests)
        {
            _interests = interests;
            return this;
        }

        public System.IDisposable Subscribe(System.Action<AnalyticsSender> onNext)
        {
            // The callback is attached before Initialize, so a readiness value published during
            // Initialize still reaches it; each call runs Initialize again.
            var disposable = _initializationStream.Subscribe(onNext);
            Initialize();
            return disposable;
        }
    }
}
