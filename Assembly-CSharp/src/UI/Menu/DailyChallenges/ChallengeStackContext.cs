/*
 * Keeps the daily challenge panel in step with the server's smart challenge list and restart
 * timer. Initialize builds one ChallengeLineContext per server challenge, sorted by Id. It hands
 * the lines to ChallengesHandler and starts a one-second countdown to the next restart. After
 * that, server events drive the panel: a full restart rebuilds the lines and the countdown, while
 * a counter update patches one line and replays the progress animation once the main window is
 * showing. Every rebuild clears Missions first, so it stays empty unless the server returns at
 * least three challenges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EZData;
using QuaneRel.Client;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Utils;
using Ninject;
using Tutorial.EventSystem;
using UnityClient;
using UnityClient.Unsorted;
using UnityClient.UI;
using UniRx;
using SimpleLogger;
using UnityEngine;
using Logger = SimpleLogger.Logger;

namespace UI.Menu.DailyChallenges {
    public class ChallengeStackContext : Context, IDisposable, IInitializable, ITutorialEventObservable {
        private CompositeDisposable _timerDisposable = new CompositeDisposable();
        private IDisposable _applicationFocusDisposable = Disposable.Empty;
        private IDisposable _disposable = Disposable.Empty;
        /// <summary>
        /// Non-null only while the two-second poll for an empty challenge list runs; ReloadMissions
        /// checks it so at most one poll exists.
        /// </summary>
        private IDisposable _reloadMissionsDisposable = null;

        public readonly INetworkManager _networkManager;
        private readonly IKernel _kernel;

        public ChallengeStackContext(INetworkManager networkManager, IKernel kernel) {
            _networkManager = networkManager;
            _kernel = kernel;
        }

        [Inject]
        public ChallengeSerializationHandler ChallengeSerializationHandler { get; set; }
        [Inject]
        public ChallengesHandler ChallengesHandler { get; set; }
        [Inject]
        public IWindowsHandler WindowsHandler { get; set; }

        /// <summary>
        /// The intro runs only with exactly three loaded lines; any other count logs E4101. The
        /// remaining-time label appears 15 frames after the intro starts.
        /// </summary>
        public void TryStartChallenge() {
            if(Missions.Count == 3) {
                ChallengesHandler.ShowAllChallenges();
                Observable.TimerFrame(15).Subscribe(_ => RemainTimerVisible = true);
            } else {
                Logger.Log<ChallengeStackContext>(Logger.Level.Error, $"TryStartChallenge -> challenges count = {Missions.Count} (E4101)");
            }
        }

        /// <summary>
        /// Example with a 86400 s restart period: set at 10:00, server time 16:00 the same day
        /// gives 10:00 + 24 h - 16:00 = 18 h. With no set time, or a negative result, the full
        /// 86400 s is used. Clearing first keeps repeated calls from stacking several tickers.
        /// </summary>
        private void StartCountdown() {
            _timerDisposable.Clear();

            var remainTime = TimeSpan.FromSeconds(_networkManager.Client.StaticData.SmartChallengesRestartTimeS);
            if(_networkManager.Client.User.DbEntity.SmartChallengesWereSetAtTime.HasValue) {
                remainTime = _networkManager.Client.User.DbEntity.SmartChallengesWereSetAtTime.Value.Add(remainTime) - _networkManager.Client.ServerUtcNow;
            }
            if(remainTime.TotalSeconds < 0) {
                remainTime = TimeSpan.FromSeconds(_networkManager.Client.StaticData.SmartChallengesRestartTimeS);
            }
            Logger.Log<ChallengeStackContext>($"ChallengeStackContext -> StartCountdown, remainTime = {remainTime}");
            _leftTime = remainTime.TotalSeconds;
            RemainTime = TimerUtils.CovertTimeSpanToString(TimeSpan.FromSeconds(_leftTime));

            // Each tick lowers _leftTime by one and rebuilds the label from it; only the next
            // StartCountdown recomputes it from server time.
            Observable.Interval(TimeSpan.FromSeconds(1)).Subscribe(_ => {
                _leftTime--;
                RemainTime = TimerUtils.CovertTimeSpanToString(TimeSpan.FromSeconds(_leftTime));
            }).AddTo(_timerDisposable);
        }

        public void Initialize() {
            ReloadMissions();
            StartCountdown();
            _networkManager.Client.MasterService.SmartChallengeService.AllRestarted += AllChallengesRestarted;
            _networkManager.Client.MasterService.SmartChallengeService.ChallengeCounterUpdated += OnChallengeCounterUpdated;
        }

        /// <summary>
        /// First throws if no loaded line has the challenge's Id, so updates must belong to the
        /// current Missions.
        /// </summary>
        private void OnChallengeCounterUpdated(SmartChallengeService sender, UserSmartChallenge challenge) {
            Logger.Log<ChallengeStackContext>($"OnChallengeCounterUpdated -> Name: {challenge.SmartChallenge.Name}, counter = {challenge.SuccessCounter}, reward category = {challenge.RewardCategory}");
            var challengeLine = Missions.Items.First(i=>i.Id == challenge.Id);

            challengeLine.UserChallengeData.SuccessCounter = challenge.SuccessCounter;
            challengeLine.RewardCategory = (int)challenge.RewardCategory;
            challengeLine.InitCounterData(challenge);

            challengeLine.ReloadUserChallengeData();
            Logger.Log<ChallengeStackContext>("OnChallengeCounterUpdated -> After challenge line");

            // The subscription polls once a second and disposes itself on its first tick with a
            // current window, so each update acts once.
            var subscription = new SingleAssignmentDisposable();
            _disposable = subscription;
            subscription.Disposable = Observable.Where(Observable.Interval(TimeSpan.FromSeconds(1)), v => WindowsHandler.Current != null).Subscribe(_ => {
                // On the main window the replay runs now; otherwise the handler below is hooked,
                // at most once, for the next time the main window shows.
                if(WindowsHandler.Current.Type == WindowType.Main) {
                    Logger.Log<ChallengeStackContext>("Update challenge on main screen" + challenge.SmartChallenge.Name);
                    UpdateChallenge();
                } else if(!onWindowShowedActivated) {
                    onWindowShowedActivated = true;
                    WindowsHandler.OnWindowShowed += WindowsHandler_OnWindowShowed;
                }
                subscription.Dispose();
            });
        }

        private bool onWindowShowedActivated;
        /// <summary>
        /// One-shot: ignores other windows, then unsubscribes and clears the flag so a later update
        /// can hook it again.
        /// </summary>
        private void WindowsHandler_OnWindowShowed(WindowType windowType) {
            if(windowType != WindowType.Main) return;

            onWindowShowedActivated = false;
            WindowsHandler.OnWindowShowed -= WindowsHandler_OnWindowShowed;
            Logger.Log<ChallengeStackContext>("WindowsHandler_OnWindowShowed");
            UpdateChallenge();
        }

        /// <summary>
        /// Starts the successor chain, which ChallengesHandler skips during the intro, then stores
        /// every line's current info.
        /// </summary>
        private void UpdateChallenge() {
            ChallengesHandler.TryStartChallenge();
            foreach(var item in Missions.Items) {
                ChallengeSerializationHandler.SerializeChallenge(item.ToChallengeInfo());
            }
        }

        public event Action<int> OnMissionsReloaded;

        /// <summary>
        /// Example: zero challenges start a poll that reruns StartCountdown and this method every
        /// 2000 ms; one or two log E4102 and leave Missions empty; three or more stop the poll and
        /// build lines. A poll already running continues through a one-or-two result, since that
        /// check returns first.
        /// </summary>
        private void ReloadMissions() {
            Missions.Clear();

            List<UserSmartChallenge> missions = _networkManager.Client.MasterService.SmartChallengeService.Challenges.ToList();
            // Sorting by SmartChallenge.Id fixes which challenge lands at index 0, 1 and 2, the
            // slots ChallengesHandler animates.
            missions.Sort(new UserChallengeComparer());

            Debug.Log($"missions count = {missions.Count}");

            if(missions.Count > 0 && missions.Count < 3) {
                Logger.Log<ChallengeStackContext>(Logger.Level.Error, $"ReloadMissions -> challenges count = {missions.Count} (E4102)");
                return;
            }
            if(missions.Count ==0) {
                if(_reloadMissionsDisposable == null) {
                    _reloadMissionsDisposable = Observable.Interval(TimeSpan.FromMilliseconds(2000)).Subscribe(_ => {
                        StartCountdown();
                        ReloadMissions();
                    });
                }
                return;
            } else {
                _reloadMissionsDisposable?.Dispose();
                _reloadMissionsDisposable = null;
            }

            foreach(var mission in missions) {
                Logger.Log($"Load mission, id = {mission.SmartChallenge.Id}, descr = {mission.SmartChallenge.Name}");

                var childContext = _kernel.Get<ChallengeLineContext>();
                childContext.Configure(mission, this);
                var challengeInfo = childContext.ToChallengeInfo();

                childContext.Index = Missions.Add(childContext);

                // A changed line shows its stored values now and gets the actual ones later from
                // ChallengeReadyForCollectSuccessor; an unchanged line gets server values at once.
                if(childContext.ChallengeChanged) {
                    childContext.LoadSerializedValues();
                } else {
                    childContext.ReloadActualValues(mission);
                }
                ChallengeSerializationHandler.SerializeChallenge(challengeInfo);
            }
            // ChallengesHandler reads indexes 0 to 2, which the count checks above guarantee.
            ChallengesHandler.Configure(Missions.Items.ToList());

            OnMissionsReloaded?.Invoke(Missions.Count);
        }

        /// <summary>
        /// Lines are rebuilt before the intro is tried because TryStartChallenge needs exactly
        /// three loaded lines.
        /// </summary>
        private void AllChallengesRestarted(SmartChallengeService sender, EventArgs args) {
            ReloadMissions();
            TryStartChallenge();
            StartCountdown();
        }

        #region ITutorialEventObservable
        private readonly Subject<TutorialEventInfo> _tutorialEvent = new Subject<TutorialEventInfo>();
        public Subject<TutorialEventInfo> TutorialEvent { get { return _tutorialEvent; } }
        #endregion

        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
        public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }
        public bool Visible { get { return VisibleProperty.GetValue(); } set { VisibleProperty.SetValue(value); } }

        private readonly Collection<ChallengeLineContext> _privateMissions = new Collection<ChallengeLineContext>();
        public Collection<ChallengeLineContext> Missions { get { return _privateMissions; } }

        private readonly Property<string> _privateRemainTimeProperty = new Property<string>();
        public Property<string> RemainTimeProperty { get { return _privateRemainTimeProperty; } }
        public string RemainTime { get { return RemainTimeProperty.GetValue(); } set { RemainTimeProperty.SetValue(value); } }
        private double _leftTime;

        private readonly Property<bool> _privateRemainTimerVisibleProperty = new Property<bool>();
        public Property<bool> RemainTimerVisibleProperty { get { return _privateRemainTimerVisibleProperty; } }
        public bool RemainTimerVisible { get { return RemainTimerVisibleProperty.GetValue(); } set { RemainTimerVisibleProperty.SetValue(value); } }

        /// <summary>
        /// Ascending by SmartChallenge.Id; List.Sort is not stable, so equal Ids keep no fixed
        /// order.
        /// </summary>
        class UserChallengeComparer : IComparer<UserSmartChallenge> {
            public int Compare(UserSmartChallenge x, UserSmartChallenge y) {
                if(x.SmartChallenge.Id > y.SmartChallenge.Id) { return 1; }
                if(x.SmartChallenge.Id < y.SmartChallenge.Id) { return -1; }
                return 0;
            }
        }

        public void Dispose() {
            _applicationFocusDisposable.Dispose();
            _timerDisposable.Clear();
            _reloadMissionsDisposable?.Dispose();
            _networkManager.Client.MasterService.SmartChallengeService.AllRestarted -= AllChallengesRestarted;
            _networkManager.Client.MasterService.SmartChallengeService.ChallengeCounterUpdated -= OnChallengeCounterUpdated;
        }
    }
}
