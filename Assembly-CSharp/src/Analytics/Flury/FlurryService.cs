using UniRx;
using UnityEngine;

namespace Analytics.Flury
{
    /// <summary>
    /// Flurry dispatcher, keyed by platform; the Flurry SDK is not part of this build, so the
    /// messages it gets are written to the log.
    /// </summary>
    public class FlurryService : AnalyticsDispatcher
    {
        private readonly CompositeDisposable _disposable = new CompositeDisposable();
        private readonly string _apiKey;

        public FlurryService(string androidApiKey, string iosApiKey)
        {
            _apiKey = Application.platform == RuntimePlatform.IPhonePlayer ? iosApiKey : androidApiKey;
        }

        public override void Dispose()
        {
            _disposable.Dispose();
        }

        protected override void Initialize()
        {
            SubscribeToMeessages();
            _initializationStream.OnNext(this);
            _initializationStream.OnCompleted();
        }

        protected override void SubscribeToMeessages()
        {
            _messageStream
                .Subscribe(message => Debug.Log("Flurry " + _apiKey + ": " + message))
                .AddTo(_disposable);
        }
    }
}
