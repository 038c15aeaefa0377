/*
 * Base class for analytics back ends. It is itself a subject, so observers push AnalyticsMessage
 * values in through OnNext and derived classes read them from _messageStream. A separate
 * AsyncSubject signals readiness: derived classes publish themselves on it and complete it once
 * their SDK is started.
 */
using UniRx;

namespace Analytics
{
    public abstract class AnalyticsDispatcher : ISubject<AnalyticsMessage>, System.IDisposable
    {
        protected readonly ISubject<AnalyticsMessage> _messageStream;
        protected readonly ISubject<AnalyticsDispatcher> _initializationStream;

        protected abstract void Initialize();

        protected abstract void SubscribeToMeessages();

        public abstract void Dispose();

        protected AnalyticsDispatcher()
        {
            _messageStream = new Subject<AnalyticsMessage>();
            _initializationStream = new AsyncSubject<AnalyticsDispatcher>();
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

        public System.IDisposable Subscribe(System.Action<AnalyticsDispatcher> onNext)
        {
            // The callback is attached before Initialize runs, so a readiness signal raised during
            // Initialize still reaches it. Each call runs Initialize again, so call it once per
            // dispatcher.
            var disposable = _initializationStream.Subscribe(onNext);
            Initialize();
            return disposable;
        }
    }
}
