/*
 * Builds a fixed set of event senders and routes their messages to three analytics dispatchers,
 * each with its own set of accepted event names. Initialize creates the dispatchers and wraps the
 * senders in EventName filters for each one. Only when a dispatcher reports it is ready are those
 * filtered streams subscribed to its OnNext. Because the senders are plain subjects, a message
 * emitted before a dispatcher is ready is not delivered to it. Configure then emits a few startup
 * events, once per manager.
 */
using System.Collections.Generic;
using System.Linq;
using Analytics.Adjust;
using Analytics.Events;
using Analytics.Flury;
using Analytics.FuseboxxAPI;
using Ninject;
using JetBrains.Annotations;
using UniRx;
using UnityClient;

namespace Analytics
{
    [UsedImplicitly]
    public class AnalyticsManager : IInitializable, System.IDisposable, IConfigurable
    {
        private static class ANDROID_API_KEYS
        {
            public const string FLURRY = "FLURRY_ANDROID_API_KEY";
            public const string ADJUST = "ADJUST_ANDROID_APP_TOKEN";
        }

        private static class IOS_API_KEYS
        {
            public const string FLURRY = "FLURRY_IOS_API_KEY";
            public const string ADJUST = "ADJUST_IOS_APP_TOKEN";
        }

        /// <summary>
        /// These accessors cast by position, so the array built in the constructor must keep this
        /// order: index 0 Match through 5 Tutorial, and 6 device info.
        /// </summary>
        public IMatchEvent MatchEvent { get { return (IMatchEvent)_senders[0]; } }
        public IChestEvent ChestEvent { get { return (IChestEvent)_senders[1]; } }
        public ISocialEvent SocialEvent { get { return (ISocialEvent)_senders[2]; } }
        public ITalentsEvent TalentsEvent { get { return (ITalentsEvent)_senders[3]; } }
        public IStoreEvent StoreEvent { get { return (IStoreEvent)_senders[4]; } }
        public ITutorialEvent TutorialEvent { get { return (ITutorialEvent)_senders[5]; } }

        private DeviceInfoEventSender DeviceInfoEvent { get { return (DeviceInfoEventSender)_senders[6]; } }

        /// <summary>
        /// Names are compared with the default case-sensitive string comparer. Chest events such as
        /// chestOpen, for example, pass only to the Fuseboxx dispatcher, because the other two sets
        /// omit them.
        /// </summary>
        private static readonly HashSet<string> FUSE_INTERESTS = new HashSet<string>
        {
            "pressBattle",
            "matchmakingComplete",
            "matchComplete",
            "mapInfo",
            "chestOpen",
            "chestReceived",
            "chestUnlockStart",
            "accountLink",
            "accountUnlink",
            "friendAdd",
            "friendResponse",
            "teamInvite",
            "teamResponse",
            "talentUnlocked",
            "talentUpgrade",
            "talentUseInBattle",
            "coins",
            "gems",
            "battleRating",
            "spendGems_storeBuyTalent",
            "spendCoins_talentUpgrade",
            "spendGems_frictionlessBuyCoins",
            "spendGems_storeBuyCoins",
            "spendGems_battleRevive",
            "spendGems_storeBuyChest",
            "spendGems_chestUnlockComplete",
            "piracyLevel",
            "makePurchase",
            "firstPurchase",
            "tutorial_firstTimeUser",
            "tutorial_firstVictory",
            "tutorial_talentUnlock",
            "tutorial_talentUpgrade",
        };

        private static readonly HashSet<string> ANJUST_INTERESTS = new HashSet<string>
        {
            "complete_tutorial",
            "become_depositor",
            "2_sessions_on_install_day",
            "day_1_retention",
            "day_7_retention",
        };

        /// <summary>
        /// Empty, so no sender message passes the filter for the Flurry dispatcher.
        /// </summary>
        private static readonly HashSet<string> FLURRY_INTERESTS = new HashSet<string>
        {
        };

        private readonly CompositeDisposable _disposable;
        private readonly AnalyticsEventSender[] _senders;
        private bool _isConfigured;

        public AnalyticsManager(IKernel kernel)
        {
            _disposable = new CompositeDisposable();
            _senders = new AnalyticsEventSender[]
            {
                new MatchEventSender(kernel),
                new ChestEventSender(kernel),
                new SocialEventSender(kernel),
                new TalentsEventSender(kernel),
                new StoreEventSender(kernel),
                new TutorialEventSender(kernel),
                new DeviceInfoEventSender(kernel)
            };
        }

        public void Dispose()
        {
            _disposable.Dispose();
        }

        public void Initialize()
        {
            ConfigureDispatcher(new FuseboxxDispatcher(), FUSE_INTERESTS);
            ConfigureDispatcher(new FlurryService(ANDROID_API_KEYS.FLURRY, IOS_API_KEYS.FLURRY), FLURRY_INTERESTS);
            ConfigureDispatcher(new AdjustDispatcher(ANDROID_API_KEYS.ADJUST, IOS_API_KEYS.ADJUST, com.adjust.sdk.AdjustEnvironment.Sandbox), ANJUST_INTERESTS);
        }

        public void Configure()
        {
            // Guard so the startup events below are sent at most once, however many times
            // Configure runs.
            if (_isConfigured)
                return;

            StoreEvent.Configure();

            SocialEvent.SecondSession();
            SocialEvent.RetentionUpdate();
            DeviceInfoEvent.SendInfo();

            _isConfigured = true;
        }

        private void ConfigureDispatcher(AnalyticsDispatcher dispatcher, IEnumerable<string> interests)
        {
            // ToList only builds the filtered observables and subscribes to nothing yet; each
            // filter captures the interests set and checks it per message.
            var senders = _senders
                .Select(sender => sender.Where(e => interests.Contains(e.EventName)))
                .ToList();

            // The readiness subscription is kept in _disposable, so Dispose detaches it;
            // AddSenders runs when the dispatcher publishes itself.
            dispatcher
                .Subscribe(s => AddSenders(senders, s))
                .AddTo(_disposable);
        }

        private static void AddSenders(IEnumerable<System.IObservable<AnalyticsMessage>> senders, AnalyticsDispatcher dispatchers)
        {
            foreach (var sender in senders)
            {
                // Each filtered sender now forwards every matching message into the dispatcher's
                // message stream.
                sender.Subscribe(dispatchers.OnNext);
            }
        }
    }
}
