/*
 * Connects the analytics message stream to the Adjust SDK. Initialize builds an AdjustConfig from
 * the stored token and environment, registers logging callbacks for event and session results, and
 * starts the SDK. It then subscribes to the message stream, so each REGULAR message becomes an
 * Adjust event whose token is the message's ParamValue. Right after starting, the parameterless
 * SessionCallbackHandler publishes this dispatcher on the initialization stream and completes it.
 * Subscribers from the base class are therefore told it is ready without waiting for any session
 * callback.
 */
using com.adjust.sdk;
using UniRx;
using UnityEngine;

namespace Analytics.Adjust
{
    public class AdjustDispatcher : AnalyticsDispatcher
    {
        private const string EVENT_RESPONSE_FORMAT = "Adjust event tracked {0}: message = {1}, eventToken = {2}";
        private const string SESSION_RESPONSE_FORMAT = "Adjust session start {0}: message = {1}";
        private const string FAILED = "failed";
        private const string SUCCESS = "successfully";

        /// <summary>
        /// Holds the message-stream subscription; after Dispose, messages no longer reach Adjust.
        /// </summary>
        private readonly CompositeDisposable _disposable = new CompositeDisposable();
        private readonly string _appToken;
        private readonly AdjustEnvironment _environment;

        public AdjustDispatcher(string androidAppToken, string iosAppToken, AdjustEnvironment environment)
        {
            _appToken = androidAppToken;
            _environment = environment;
        }

        public override void Dispose()
        {
            _disposable.Dispose();
        }

        protected override void Initialize()
        {
            var adjustConfig = new AdjustConfig(_appToken, _environment, true);
            adjustConfig.setLogLevel(AdjustLogLevel.Debug);
            adjustConfig.setEventSuccessDelegate(@event => Debug.LogFormat(EVENT_RESPONSE_FORMAT, SUCCESS, @event.Message,
                @event.EventToken), "Adjust");
            adjustConfig.setEventFailureDelegate(@event => Debug.LogFormat(EVENT_RESPONSE_FORMAT, FAILED, @event.Message,
                @event.EventToken), "Adjust");
            adjustConfig.setSessionSuccessDelegate(SessionCallbackHandler, "Adjust");
            adjustConfig.setSessionFailureDelegate(SessionFaildCallbackHandler, "Adjust");

            com.adjust.sdk.Adjust.start(adjustConfig);

            SubscribeToMeessages();
            SessionCallbackHandler();
        }

        private void SessionFaildCallbackHandler(AdjustSessionFailure @event)
        {
            Debug.LogFormat(SESSION_RESPONSE_FORMAT, FAILED, @event.Message);
            // Only a failure the SDK will not retry leads to the readiness signal here; once the
            // initialization stream has completed, a later call publishes nothing new.
            if (!@event.WillRetry)
            {
                SessionCallbackHandler();
            }
        }

        private void SessionCallbackHandler(AdjustSessionSuccess @event)
        {
            Debug.LogFormat(SESSION_RESPONSE_FORMAT, SUCCESS, @event.Message);
        }

        private void SessionCallbackHandler()
        {
            // Publishing and then completing both matter: the initialization stream is an
            // AsyncSubject, which delivers its last value only on completion and replays it to
            // later subscribers.
            _initializationStream.OnNext(this);
            _initializationStream.OnCompleted();
        }

        protected override void SubscribeToMeessages()
        {
            // ParamValue must be a string holding the Adjust event token; a non-string value makes
            // the cast throw.
            _messageStream
                .Where(message => message.EventType == AnalyticsEventType.REGULAR)
                .Do(message => Debug.Log("Adjust: " + message))
                .Select(message => (string)message.ParamValue)
                .Select(token => new AdjustEvent(token))
                .Subscribe(com.adjust.sdk.Adjust.trackEvent)
                .AddTo(_disposable);
        }
    }
}
