/*
 * Shows the remaining match time as mm:ss, updated once a second, and plays sound cues and sets
 * the end_matchtimer animator flag near the end. It has two start modes. The network-driven one
 * re-reads the game's MatchEndTimer on every tick, and the local one counts down from a given
 * time. Both reset the once-only cue flags and replace any running tick subscription; Clear stops
 * it. SetAnimator must be called before any start or Clear, since all of them use _animator.
 */
using System;
using System.Linq;
using UI;
using UI.Match.Hud;
using UI.Menu;
using UniRx;
using UnityClient;
using UnityClient.Common;
using UnityEngine;

namespace UI.Match.Hud
{
    public class MatchTimerContext : EZData.Context
    {
        private readonly INetworkManager _networkManager;

        private DateTime _dateTime;
        /// <summary>
        /// Once-only guards for the two voice cues, reset by each start method.
        /// </summary>
        private bool _isTimeIsRunningOutVOPlay;
        private bool _isCountDownVOPlay;
        private Animator _animator;
        private System.IDisposable _matchTimerDisposable = UniRx.Disposable.Empty;

        public MatchTimerContext(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        public void SetAnimator(Animator animator)
        {
            _animator = animator;
        }

        public void StartMatchTimerUsingNetworkManager()
        {
            _isTimeIsRunningOutVOPlay = false;
            _isCountDownVOPlay = false;
            _animator.SetBool("end_matchtimer", false);

            // DateTime.MinValue plus the milliseconds acts as a duration for formatting. For
            // example, 125000 ms shows "02:05". Because mm is minutes within the hour, 3660000 ms
            // shows "01:00".
            _dateTime = DateTime.MinValue.AddMilliseconds(_networkManager.Client.GameService.CurrentGame.MatchEndTimer);
            Timer = _dateTime.ToString("mm:ss");

            _matchTimerDisposable.Dispose();
            _matchTimerDisposable = UniRx.Observable.Interval(TimeSpan.FromMilliseconds(1000))
                .Where(v => _networkManager.Client.GameService.CurrentGame != null)
                .Subscribe(t =>
                    {
                        _dateTime = DateTime.MinValue.AddMilliseconds(_networkManager.Client.GameService.CurrentGame.MatchEndTimer);
                        Timer = _dateTime.ToString("mm:ss");
                        
                        CheckTimer(_networkManager.Client.GameService.CurrentGame.MatchEndTimer);
                    });
        }

        /// <summary>
        /// Does not read the server time, but it still ticks only while the game service has a
        /// current game.
        /// </summary>
        public void StartMatchTimer(int matchTime)
        {
            _isTimeIsRunningOutVOPlay = false;
            _isCountDownVOPlay = false;
            _animator.SetBool("end_matchtimer", false);

            _dateTime = DateTime.MinValue.AddMilliseconds(matchTime);
            Timer = _dateTime.ToString("mm:ss");

            _matchTimerDisposable.Dispose();
            _matchTimerDisposable = UniRx.Observable.Interval(TimeSpan.FromMilliseconds(1000))
                .Where(v => _networkManager.Client.GameService.CurrentGame != null)
                .Subscribe(t =>
                    {
                        // Local countdown; it holds at zero, since subtracting past
                        // DateTime.MinValue throws.
                        _dateTime = _dateTime - DateTime.MinValue >= TimeSpan.FromSeconds(1)
                            ? _dateTime.Subtract(TimeSpan.FromSeconds(1))
                            : DateTime.MinValue;
                        Timer = _dateTime.ToString("mm:ss");

                        // Passes the remaining local time in milliseconds, so the cues follow the
                        // local countdown.
                        CheckTimer((int)(_dateTime - DateTime.MinValue).TotalMilliseconds);
                    });
        }

        /// <summary>
        /// Both cue thresholds are inclusive. At or below 11000 ms, the running-out voice plays
        /// once and the animator flag is set. At or below 6000 ms, the countdown voice plays once,
        /// and the respawn-countdown sound plays on each tick from 6000 down to 1000 ms. A local
        /// countdown in whole seconds therefore plays that sound six times and not at 0.
        /// </summary>
        private void CheckTimer(int timeInMs)
        {
            if (timeInMs <= 11000 && !_isTimeIsRunningOutVOPlay)
            {
                _isTimeIsRunningOutVOPlay = true;
                AudioManager.Instance.PlayBattleSound(BattleSound.Battle.TimeIsRunningOutVO, true);
            }

            if (timeInMs <= 6000)
            {
                if (!_isCountDownVOPlay)
                {
                    _isCountDownVOPlay = true;
                    AudioManager.Instance.PlayBattleSound(BattleSound.Battle.CountDownVO, true);
                }

                if (timeInMs >= 1000)
                {
                    AudioManager.Instance.PlayBattleSound(BattleSound.Battle.RespawnCountDown, true);
                }
            }

            // Set again on every tick at or below 11 seconds. Only the start methods and Clear
            // turn it off.
            if (timeInMs <= 11000)
            {
                _animator.SetBool("end_matchtimer", true);
            }
        }

        private readonly EZData.Property<string> _privateTimerProperty = new EZData.Property<string>();
        public EZData.Property<string> TimerProperty
        {
            get
            {
                return _privateTimerProperty;
            }
        }
        public string Timer
        {
            get
            {
                return TimerProperty.GetValue();
            }
            set
            {
                TimerProperty.SetValue(value, false);
            }
        }

        /// <summary>
        /// Stops ticking and clears the animator flag. The voice-cue guards stay set until the next
        /// start.
        /// </summary>
        public void Clear()
        {
            _matchTimerDisposable.Dispose();
            _animator.SetBool("end_matchtimer", false);
        }
    }
}
