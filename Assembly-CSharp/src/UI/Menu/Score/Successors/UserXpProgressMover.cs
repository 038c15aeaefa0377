/*
 * Animates an XP gain on a level header. XpProgressMover holds the shared stepping logic, and
 * UserXpProgressMover supplies the player's level table. SetData records the initial XP and the
 * gain and shows the initial level. Start computes a fixed step and either finishes at once for a
 * zero gain or emits MoveStarted. Each Update call then adds one step and refreshes the header;
 * once the total is reached it shows the exact total, emits MoveFinished, sets IsDone and starts
 * the Successor.
 */
using UnityClient;
using UnityClient.Common;
using UnityEngine;
using EZData;
using Ninject;
using SimpleLogger;
using QuaneRel.Common.GameBalance;
using UniRx;

namespace UI.Menu.Score.Successors
{
    /// <summary>
    /// Subclasses decide how XP maps to the displayed level and what the old and new levels are.
    /// </summary>
    public abstract class XpProgressMover : ISuccessor, IUpdatable
    {
        private readonly INetworkManager _networkManager;

        /// <summary>
        /// Level progress is shown on a scale from 0 to 100.
        /// </summary>
        protected const float MAX_SLIDER_VALUE = 100;
        private int _initialXp;
        private int _gainXp;
        private int _levelUpXp;
        private bool _updated;
        private float _time;
        private float _currentXp;
        private float _incrementPerFrame;

        protected abstract void UpdateLevelInHeader(int xp);
        public abstract int OldLevel { get; }
        public abstract int NewLevel { get; }
        protected abstract int GetXPToNextLevelByCurrentXp(int currentXp);

        private readonly ISubject<bool> _moveStarted = new Subject<bool>();

        private readonly ISubject<int> _moveFinished = new Subject<int>();

        protected readonly ISubject<int> _gainNewLevel = new Subject<int>();

        private readonly CompositeDisposable _disposable = new CompositeDisposable();

        public ReactiveProperty<bool> IsDone = new ReactiveProperty<bool>(false);

        public XpProgressMover(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        public ISubject<bool> MoveStarted
        {
            get
            {
                return _moveStarted;
            }
        }

        public ISubject<int> MoveFinished
        {
            get
            {
                return _moveFinished;
            }
        }

        public ISubject<int> GainNewLevel
        {
            get
            {
                return _gainNewLevel;
            }
        }

        /// <summary>
        /// Subclasses call this from their own SetData after preparing what UpdateLevelInHeader
        /// needs, because the header is refreshed here straight away.
        /// </summary>
        protected void SetData(int initialXp, int gainXp, float time)
        {
            _initialXp = initialXp;
            _gainXp = gainXp;
            _time = time;
            IsDone.Value = false;

            UpdateLevelInHeader(initialXp);
        }

        protected bool LevelIncreased
        {
            get
            {
                return OldLevel < NewLevel;
            }
        }

        public void Start()
        {
            IsDone.Value = false;
            // The step is based on Time.fixedDeltaTime and taken once per Update call. Example: a
            // gain of 100 with fixedDeltaTime 0.02 and time 2 gives 1 XP per call, so 100 calls at
            // any frame rate.
            _incrementPerFrame = (_gainXp * Time.fixedDeltaTime) / _time;
            _currentXp = _initialXp;
            if (_gainXp == 0)
            {
                // A zero gain emits the final value and hands on at once, and MoveStarted is never
                // emitted.
                _moveFinished.OnNext(_initialXp + _gainXp);
                IsDone.Value = true;
                if (Successor != null)
                {
                    Successor.Start();
                }
            }
            else
            {
                _moveStarted.OnNext(true);
            }
        }

        public void Update()
        {
            // While below the total, one step is added and the truncated value is shown. The total
            // itself is written only in the else branch.
            if (_currentXp < _initialXp + _gainXp)
            {
                _currentXp += _incrementPerFrame;

                UpdateLevelInHeader((int)_currentXp);
            }
            else
            {

                UpdateLevelInHeader(_initialXp + _gainXp);
                _moveFinished.OnNext(_initialXp + _gainXp);
                IsDone.Value = true;
                _disposable.Clear();
                if (Successor != null)
                {
                    Successor.Start();
                }
            }
        }

        public ISuccessor Successor { get; set; }
    }

    public class UserXpProgressMover : XpProgressMover
    {
        private PlayerBalance _playerBalance;
        private UserLevelContext _levelContext;
        private readonly INetworkManager _networkManager;
        int _oldLevel;
        int _newLevel;

        public UserXpProgressMover(INetworkManager networkManager) : base(networkManager)
        {
            _networkManager = networkManager;
        }

        public void SetData(UserLevelContext levelContext, int initialXp, int gainXp, float time)
        {
            _playerBalance = NetworkManager.Instance.Client.Balance.Player;
            _levelContext = levelContext;
            // Both levels come from the player balance, so LevelIncreased is true when the gain
            // crosses at least one level boundary.
            _oldLevel = _playerBalance.GetCurrentLevelByXP(initialXp);
            _newLevel = _playerBalance.GetCurrentLevelByXP(initialXp + gainXp);
            // Seeding the context with the old level means UpdateLevelInHeader, called by the base
            // SetData with the initial XP, sees no level change.
            _levelContext.Level = _oldLevel;

            SetData(initialXp, gainXp, time);
        }

        public override int OldLevel
        {
            get
            {
                return _oldLevel;
            }
        }

        public override int NewLevel
        {
            get
            {
                return _newLevel;
            }
        }

        protected override int GetXPToNextLevelByCurrentXp(int currentXp)
        {
            return _networkManager.Client.Balance.Player.GetXPDeltaToNextLevelByCurrentXp(currentXp);
        }

        protected override void UpdateLevelInHeader(int xp)
        {            
            // When the computed level differs from the one shown, GainNewLevel is completed.
            var newLevel = _playerBalance.GetCurrentLevelByXP(xp);
            if(_levelContext.Level != newLevel)
            {
                _gainNewLevel.OnCompleted();
            }
            _levelContext.Level = newLevel;
            // Progress is the XP gained inside the current level over that level's span, scaled to
            // 100. Example: a level that starts at 200 with a span of 100, at xp 250, gives 50.
            _levelContext.LevelProgress = MAX_SLIDER_VALUE * (xp - _playerBalance.GetMinXPForLevel(_levelContext.Level)) / _playerBalance.GetXPDeltaToNextLevel(_levelContext.Level);
            SimpleLogger.Logger.Log("Xp = " + xp + ", Level = " + _levelContext.Level + ", LevelProgress = " + _levelContext.LevelProgress, false);
        }
    }
}
