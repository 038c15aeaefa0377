/*
 * Drives the tutorial flow from the user's server-side tutorial records. On lobby entry it
 * registers trigger checkers for each unfinished tutorial. It then decides whether to resume a
 * saved local state, restart a partly done tutorial at its server step, or wait. Triggered
 * tutorial types go into a queue and start one at a time whenever no tutorial is running. The
 * TutorialController runs the steps and raises step and completion events. Those handlers save the
 * controller state to local storage and report to the master service when the client is
 * Authenticated or Disconnected. _managerStatus is the shared gate: while it is InProgress,
 * nothing new starts.
 */
using System;
using System.Collections.Generic;
using IoC;
using Iesi.Collections.Generic;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Shared;
using UnityClient.Messaging;
using UnityClient.Unsorted;
using UnityEngine;
using Analytics;

namespace UnityClient.TutorialSystem.Tutorial
{
    /// <summary>
    /// The constructor wires the controller events, the checker event and the global bus messages;
    /// Destroy removes the same subscriptions.
    /// </summary>
    public class TutorialManager : IHandleMessage<MainLobbyEnterMessage>, IHandleMessage<ReloadGameAfterPauseMessage>, IDestoyable
    {
        /// <summary>
        /// Static data name loaded by PrepareTutorialData when no local state file exists yet.
        /// </summary>
        private const string _FIRST_TUTORIAL_NAME = "Ftue";
        /// <summary>
        /// None after construction or a reload, InProgress from PrepareStaticData until loading
        /// fails or the tutorial completes, Waiting when nothing runs, TutorialCompleted once every
        /// server record is finished.
        /// </summary>
        internal enum TutorialManagerStatus
        {
            None,
            TutorialCompleted,
            InProgress,
            Waiting
        }

        /// <summary>
        /// Backing field for the lazy _networkManager property, filled from NetworkManager.Instance
        /// on first use.
        /// </summary>
        private INetworkManager _networkManagerContain;
        private TutorialManagerStatus _managerStatus;
        private TutorialState _tutorialState;
        private bool _isFtueCompleted;
        /// <summary>
        /// Queue of triggered tutorial types in arrival order. TutorialChecker_OnTutorialTriggered
        /// rejects duplicates, and BeginReadyToStartTutorial takes the head.
        /// </summary>
        private List<TutorialType> _readyToStartTutorials = new List<TutorialType>();
        private readonly TutorialTriggerChecker _tutorialChecker;
        private readonly TutorialController _controller = new TutorialController();
        private bool _isNeedToIgnoreVictoryPopup;
        /// <summary>
        /// Makes PrepareTutorialCheckers run once per lobby session. The reload handler resets it
        /// together with the checker's dictionary, which matters because that dictionary's Add
        /// throws on a repeated tutorial type.
        /// </summary>
        private bool _isTutorialCheckersInitialized;
        /// <summary>
        /// Types finished by CheckForLastStep, whose triggers PrepareTutorialCheckers then skips.
        /// Entries are only ever added, so a type stays skipped for this object's lifetime.
        /// </summary>
        private readonly List<TutorialType> _silentlyCompletedTutorials = new List<TutorialType>();

        /// <summary>
        /// The parameter shares the field's name, hence the this. prefix. Subscribing here means
        /// the events are wired before any lobby message can arrive.
        /// </summary>
        public TutorialManager(TutorialTriggerChecker _tutorialChecker)
        {
            this._tutorialChecker = _tutorialChecker;
            Subscribe();
        }

        #region Properties

        /// <summary>
        /// Keeps retrying NetworkManager.Instance on every access for as long as the result is
        /// null.
        /// </summary>
        private INetworkManager _networkManager
        {
            get
            {
                if (_networkManagerContain == null)
                {
                    CheckForNetworkManager();
                }
                return _networkManagerContain;
            }
        }

        /// <summary>
        /// True only after CheckTutorialStatus found every record on the user's server entity
        /// finished.
        /// </summary>
        public bool IsTutorialComplete
        {
            get
            {
                return _managerStatus == TutorialManagerStatus.TutorialCompleted;
            }
        }

        public bool IsTutorialInProgress
        {
            get
            {
                return _managerStatus == TutorialManagerStatus.InProgress;
            }
        }

        public bool IsFtueCompleted
        {
            get { return _isFtueCompleted; }
        }

        public bool IsNeedToIgnoreVictoryPopup
        {
            get { return _isNeedToIgnoreVictoryPopup; }
        }

        public int CurrentStep { get { return _controller.CurrentStep; } }
        public string CurrentName { get { return _controller.CurrentName; } }

        #endregion
        #region Interface implementations

        /// <summary>
        /// Checkers are built before the status check. A condition checked on init can fire during
        /// registration, queue a tutorial and start it through CheckTutorialStatus. The following
        /// call then returns early because the status is InProgress.
        /// </summary>
        public void Handle(object sender, MainLobbyEnterMessage message)
        {
            Debug.LogFormat("[TutorialManager] MainLobbyEnterMessage Handle - OK");
            PrepareTutorialCheckers();
            CheckTutorialStatus(true);
        }

        /// <summary>
        /// The state is saved before the controller is disposed. Resetting the flag and the status
        /// lets the next lobby entry register the checkers again from scratch. The ready queue is
        /// kept as it is.
        /// </summary>
        public void Handle(object sender, ReloadGameAfterPauseMessage message)
        {
            Debug.LogFormat("[TutorialManager] ReloadGameAfterPauseMessage Handle - OK");
            if (_managerStatus == TutorialManagerStatus.InProgress)
            {
                SaveCurrentState();
            }

            _controller.Dispose();
            _tutorialChecker.RemoveAllConditionChecker();
            _isTutorialCheckersInitialized = false;
            _managerStatus = TutorialManagerStatus.None;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Takes the oldest queued type. Callers must ensure the list is not empty, because index 0
        /// of an empty list throws ArgumentOutOfRangeException.
        /// </summary>
        private void BeginReadyToStartTutorial()
        {
            TutorialType tutType = _readyToStartTutorials[0];
            _readyToStartTutorials.Remove(tutType);
            StartNewTutorial(tutType);
        }
        #endregion

        #region Public
        public void SetIgnoreVictoryPopup(bool ignore)
        {
            _isNeedToIgnoreVictoryPopup = ignore;
        }

        public void Configure (AssistantHelper assistantHelper)
        {
            _controller.PrepareTutorialData(assistantHelper);
        }

        /// <summary>
        /// Starts through the local state file path in PrepareTutorialData and leaves
        /// _managerStatus untouched.
        /// </summary>
        public void StartTutorial()
        {
            Debug.LogFormat("[TutorialManager] StartTutorial - OK");
            bool isTutorial = PrepareTutorialData();
            if(isTutorial)
            {
                _controller.StartCurrentTutorial();
            }
            else
            {
                Debug.LogFormat("[TutorialManager] Tutorial completed - OK");
            }
        }

        public bool IsNeedToShowTutorial()
        {
            return true;
        }

        /// <summary>
        /// Scans the server records; false when the type has no record or its record is not
        /// finished.
        /// </summary>
        public bool IsTutorialTypeComplete(TutorialType tutorialType)
        {
            var tutorials = _networkManager.Client.User.DbEntity.Tutorials;
            foreach (var userTutorial in tutorials)
            {
                if (userTutorial.TutorialType == tutorialType && userTutorial.IsFinished)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// With a state file present, it loads the saved state and the static data named after it,
        /// and returns false if the state is passed. Without a file, it loads the Ftue data and
        /// hands the controller whatever _tutorialState currently holds, which may be null.
        /// </summary>
        private bool PrepareTutorialData()
        {
            TutorialStaticData data = null;
            if (TutorialStorageManager.IsTutorialStateExist())
            {
                _tutorialState = TutorialStorageManager.LoadTutorialState();
                data = TutorialStorageManager.LoadTutorialStaticData(_tutorialState.Name);
                if (_tutorialState != null && _tutorialState.IsPassed)
                {
                    return false;
                }
            }
            else
            {
                data = TutorialStorageManager.LoadTutorialStaticData(_FIRST_TUTORIAL_NAME);
            }

            _controller.PrepareTutorialData(_tutorialState, data);
            return true;
        }

        /// <summary>
        /// Stops the controller first, then drops every subscription made in Subscribe.
        /// </summary>
        public void Destroy()
        {
            if (_controller == null) { return; }
            _controller.Destroy();
            Unsubscribe();
        }

        #endregion

        #region Unsubscribe/Subscribe
       
        private void Subscribe()
        {
            _controller.OnStepComplete += OnTutorialStepComplete;
            _controller.OnTutorialComplete += OnTutorialComplete;
            _tutorialChecker.OnTutorialTriggered += TutorialChecker_OnTutorialTriggered;
            MessageBus.Global.Subscribe<ReloadGameAfterPauseMessage>(this);
            MessageBus.Global.Subscribe<MainLobbyEnterMessage>(this);
        }

        private void SubscribeForNetwork()
        {
            if (_networkManager.Client.MasterService != null)
            {
                UnsubscribeFromNetwork();
                Debug.LogFormat("[TutorialManager] SubscribeForNetwork - OK");
            }
        }

        private void UnsubscribeFromNetwork()
        {
            if (_networkManager.Client.MasterService != null)
            {
                Debug.LogFormat("[TutorialManager] UnsubscribeFromNetwork - OK");
            }
        }

        private void Unsubscribe()
        {
            _controller.OnStepComplete -= OnTutorialStepComplete;
            _controller.OnTutorialComplete -= OnTutorialComplete;
            _tutorialChecker.OnTutorialTriggered -= TutorialChecker_OnTutorialTriggered;
            MessageBus.Global.Unsubscribe<ReloadGameAfterPauseMessage>(this);
            MessageBus.Global.Unsubscribe<MainLobbyEnterMessage>(this);
        }

        #endregion
        #region Events Handlers

        /// <summary>
        /// A type already in the queue is ignored. Otherwise it is queued and CheckTutorialStatus
        /// starts it at once, unless a tutorial is running; in that case it waits for the next
        /// status check.
        /// </summary>
        private void TutorialChecker_OnTutorialTriggered(TutorialType tutorialType)
        {
            if (_readyToStartTutorials.Contains(tutorialType))
            {
                Debug.LogFormat("[TutorialManager] TutorialChecker_OnTutorialTriggered - Trying to add existing tutorial, {0}", tutorialType);
            }
            else
            {
                Debug.LogFormat("[TutorialManager] TutorialChecker_OnTutorialTriggered - OK, tutorialType: {0}", tutorialType);
                _readyToStartTutorials.Add(tutorialType);
                CheckTutorialStatus();
            }
        }

        /// <summary>
        /// The step is sent to the server only in the Authenticated or Disconnected client state. The
        /// local state is saved in every case, so progress survives a restart.
        /// </summary>
        private void OnTutorialStepComplete(TutorialType id, int step)
        {
            if (_networkManager.Client.State == QuaneRel.Client.ClientState.Authenticated
                || _networkManager.Client.State == QuaneRel.Client.ClientState.Disconnected
                )
            {
                _networkManager.Client.MasterService.SetTutorialStep(id, step);
            }
            SaveCurrentState();
        }

        /// <summary>
        /// Removing the checker first keeps this type from triggering again. Waiting reopens the
        /// gate, and the local save and TutorialCompleteMessage happen in every client state. Only
        /// the server reply in SendTutorialFinished goes on to check for the next tutorial.
        /// </summary>
        private void OnTutorialComplete(TutorialType id)
        {
            _tutorialChecker.RemoveConditionChecker(id);
            if (_networkManager.Client.State == QuaneRel.Client.ClientState.Authenticated
                || _networkManager.Client.State == QuaneRel.Client.ClientState.Disconnected
                )
            {
                // The next tutorial is checked only after the server confirms. A refused request is
                // not sent again.
                SendTutorialFinished(id);
            }

            _managerStatus = TutorialManagerStatus.Waiting;
            SaveCurrentState();
            MessageBus.Global.Post(this, new TutorialCompleteMessage(id));
        }

        /// <summary>
        /// On a positive reply it runs CheckTutorialStatus, which may start a queued tutorial, then
        /// sends analytics and posts a second message. A missing or false result does nothing.
        /// </summary>
        private void SendTutorialFinished(TutorialType id)
        {
            _networkManager.Client.MasterService.SetTutorialFinished(id).OnReceived += (res) =>
            {
                if (res.HasResult && res.Result)
                {
                    CheckTutorialStatus();
                    SendAnalytics(id);
                    MessageBus.Global.Post(this, new TutorialCompleteVithResponseMessage(id));
                }
            };
        }

        /// <summary>
        /// Unlike OnTutorialComplete, this neither saves local state nor posts a message, and it
        /// ignores the server reply.
        /// </summary>
        private void CompleteTutorialSilent(TutorialType id)
        {
            _tutorialChecker.RemoveConditionChecker(id);
            if (!_silentlyCompletedTutorials.Contains(id)) { _silentlyCompletedTutorials.Add(id); }
            if (_networkManager.Client.State == QuaneRel.Client.ClientState.Authenticated
                || _networkManager.Client.State == QuaneRel.Client.ClientState.Disconnected
                )
            {
                _networkManager.Client.MasterService.SetTutorialFinished(id);
            }
        }

        /// <summary>
        /// Analytics go out only for the Ftue type.
        /// </summary>
        private void SendAnalytics(TutorialType id)
        {
            if (id == TutorialType.Ftue)
            {
                Ioc.Resolve<AnalyticsManager>().TutorialEvent.FirstTimeUser(TAStep.Complete);
            }
        }

        #endregion

        #region Tutorial Flow

        /// <summary>
        /// Replaces the field with the controller's current state, so the field and the file hold
        /// the same state afterwards.
        /// </summary>
        private void SaveCurrentState()
        {
            _tutorialState = _controller.GetState();
            TutorialStorageManager.SaveTutorialState(_tutorialState);
        }

        /// <summary>
        /// A queued trigger wins over everything else once nothing is in progress. Only a lobby
        /// entry passes true; it resumes an unpassed local state or the first server record with a
        /// step above 0. For example, with no state file and Ftue unfinished at server step 3,
        /// StartNewTutorial resumes Ftue at step 3. When no record qualifies, only an error is
        /// logged and the status keeps its old value.
        /// </summary>
        public void CheckTutorialStatus(bool needToStartTutorial = false)
        {
            if (_managerStatus == TutorialManagerStatus.InProgress)
            {
                return;
            }

            if (_readyToStartTutorials.Count > 0)
            {
                BeginReadyToStartTutorial();
                return;
            }

            SubscribeForNetwork();
            CheckForFtueCompleted();
            bool isTutorialComplete = CheckForTutorialCompleteStatus();
            if (isTutorialComplete)
            {
                _managerStatus = TutorialManagerStatus.TutorialCompleted;
            }
            else
            {
                if (needToStartTutorial)
                {
                    bool isTutorialStateExist = TutorialStorageManager.IsTutorialStateExist();
                    if (isTutorialStateExist)
                    {
                        _tutorialState = TutorialStorageManager.LoadTutorialState();
                        if (_tutorialState.IsPassed)
                        {
                            _managerStatus = TutorialManagerStatus.Waiting;
                        }
                        else
                        {
                            ContinueTutorial();
                        }
                    }
                    else
                    {
                        UserTutorial userTutorial = GetFirstNotCompleteTutorial();
                        if (userTutorial != null)
                        {
                            StartNewTutorial(userTutorial);
                        }
                        else
                        {
                            Debug.LogError("[TutorialManager] Tutorial Static Data is broken or does not exist");
                        }
                    }
                }
                else
                {
                    _managerStatus = TutorialManagerStatus.Waiting;
                }
            }
        }

        /// <summary>
        /// Resumes at the server's step with no local state passed in.
        /// </summary>
        private void StartNewTutorial(UserTutorial userTutorial)
        {
            Debug.LogFormat("[TutorialManager] StartNewTutorial - OK, userTutorial: {0}", userTutorial.TutorialType);

            var data = PrepareStaticData(userTutorial.TutorialType.ToString());
            if (data == null) { return; }

            _controller.PrepareTutorialData(null, data, false, userTutorial.Step);
            _controller.StartCurrentTutorial();
        }

        /// <summary>
        /// A triggered tutorial starts without a saved state or a given step.
        /// </summary>
        private void StartNewTutorial(TutorialType tutorialType)
        {
            var data = PrepareStaticData(tutorialType.ToString());
            if (data == null) { return; }

            _controller.PrepareTutorialData(null, data);
            _controller.StartCurrentTutorial();
        }

        /// <summary>
        /// Resumes from the loaded local state, whose Name selects the static data.
        /// </summary>
        private void ContinueTutorial()
        {
            var data = PrepareStaticData(_tutorialState.Name);
            if (data == null) { return; }

            _controller.PrepareTutorialData(_tutorialState, data, false);
            _controller.StartCurrentTutorial();
        }

        /// <summary>
        /// The status becomes InProgress before loading so the gate is closed during the start. It
        /// falls back to Waiting on failure so a later check can still start something. For
        /// example, "Ftue" loads the Resources asset Tutorial/TutorialData/Ftue.
        /// </summary>
        private TutorialStaticData PrepareStaticData(string tutorialType)
        {
            _managerStatus = TutorialManagerStatus.InProgress;
            TutorialStaticData data = TutorialStorageManager.LoadTutorialStaticData(tutorialType);
            if (data == null)
            {
                Debug.LogErrorFormat("[TutorialManager] StartNewTutorial: error, can not load static data: {0}", tutorialType);
                _managerStatus = TutorialManagerStatus.Waiting;
                return null;
            }
            return data;
        }

        /// <summary>
        /// An empty set returns true, so a user with no tutorial records counts as complete.
        /// </summary>
        private bool CheckForTutorialCompleteStatus()
        {
            Iesi.Collections.Generic.ISet<UserTutorial> tutorials = _networkManager.Client.User.DbEntity.Tutorials;
            foreach (var userTutorial in tutorials)
            {
                if (!userTutorial.IsFinished)
                {
                    Debug.LogFormat("[TutorialManager] CheckForTutorialCompleteStatus - OK, completed: {0}", false);
                    return false;
                }
            }
            Debug.LogFormat("[TutorialManager] CheckForTutorialCompleteStatus - OK, completed: {0}", true);
            return true;
        }

        /// <summary>
        /// Records still at step 0 are skipped, so a tutorial never begun on the server starts only
        /// through its trigger. The set's iteration order decides which record counts as first.
        /// </summary>
        private UserTutorial GetFirstNotCompleteTutorial()
        {
            var tutorials = _networkManager.Client.User.DbEntity.Tutorials;
            foreach (var userTutorial in tutorials)
            {
                if (!userTutorial.IsFinished && userTutorial.Step > 0)
                {
                    Debug.LogFormat("[TutorialManager] GetFirstNotCompleteTutorial - OK, UserTutorial: {0}, step: {1}", userTutorial.TutorialType, userTutorial.Step);
                    return userTutorial;
                }
            }
            Debug.LogFormat("[TutorialManager] GetFirstNotCompleteTutorial - OK, UserTutorial: {0}", "null");
            return null;
        }

        /// <summary>
        /// Reset before the scan so the flag follows the latest server record rather than an
        /// earlier result.
        /// </summary>
        private void CheckForFtueCompleted()
        {
            Iesi.Collections.Generic.ISet<UserTutorial> tutorials = _networkManager.Client.User.DbEntity.Tutorials;
            _isFtueCompleted = false;
            foreach (UserTutorial userTutorial in tutorials)
            {
                if (userTutorial.TutorialType == TutorialType.Ftue && userTutorial.IsFinished)
                {
                    _isFtueCompleted = true;
                    break;
                }
            }
            Debug.LogFormat("[TutorialManager] CheckForFtueCompleted - OK, _isFtueCompleted: {0}", _isFtueCompleted);
        }

        private void CheckForNetworkManager()
        {
            _networkManagerContain = NetworkManager.Instance;
        }

        private UserTutorial GetUserTutorialByType(TutorialType type)
        {
            UserTutorial result = null;
            Iesi.Collections.Generic.ISet<UserTutorial> tutorials = _networkManager.Client.User.DbEntity.Tutorials;
            foreach (UserTutorial userTutorial in tutorials)
            {
                if (userTutorial.TutorialType == type)
                {
                    result = userTutorial;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Tutorials whose trigger data fails to load are skipped. Because the flag is set after
        /// the loop, they are not retried until a reload resets it.
        /// </summary>
        private void PrepareTutorialCheckers()
        {
            if (_isTutorialCheckersInitialized) { return; }
            var tutorials = _networkManager.Client.User.DbEntity.Tutorials;
            foreach (var userTutorial in tutorials)
            {
                if (!userTutorial.IsFinished)
                {
                    var data = TutorialStorageManager.LoadTutorialTriggerStaticData(userTutorial.TutorialType.ToString());
                    if (data == null)
                    {
                        Debug.LogErrorFormat("[TutorialManager] PrepareTutorialCheckers: error, can not load trigger static data: {0}", userTutorial.TutorialType);
                        continue;
                    }
                    // A server step at or past the last step means only the final step is left. If
                    // that step is marked as skippable, the tutorial is finished silently and its
                    // trigger is not registered.
                    if (userTutorial.Step > 1) { CheckForLastStep(userTutorial); }
                    if (_silentlyCompletedTutorials.Contains(userTutorial.TutorialType)) { continue; }
                    Debug.LogFormat("[TutorialManager] PrepareTutorialCheckers: add Tutorial: {0}, step: {1}", userTutorial.TutorialType, userTutorial.Step);
                    _tutorialChecker.AddTutorialTriggerData(data);
                }
            }
            _isTutorialCheckersInitialized = true;
        }

        /// <summary>
        /// For example, with StepAmount 5 and server step 5, index 4 is read; if that step is
        /// skippable, the tutorial is finished silently. A server step of 3 does nothing.
        /// TutorialSteps must hold at least StepAmount entries.
        /// </summary>
        private void CheckForLastStep(UserTutorial tutorial)
        {
            TutorialStaticData data = TutorialStorageManager.LoadTutorialStaticData(tutorial.TutorialType.ToString());
            if (data != null && tutorial.Step >= data.StepAmount)
            {
                int laststep = data.StepAmount - 1;
                SingleStepStaticData last = data.TutorialSteps[laststep];
                if (last.SkipThisStep)
                {
                    CompleteTutorialSilent(tutorial.TutorialType);
                }
            }
        }
      
        #endregion
    }
}
