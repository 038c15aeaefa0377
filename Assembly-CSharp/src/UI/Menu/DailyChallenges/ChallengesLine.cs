/*
 * Plays the progress animation for the three challenge lines in a fixed order, after a staggered
 * intro. Configure links six steps into a chain: a counter step and then a ready-for-collect step
 * per line, top line first, with each step starting its Successor when done. TryStartChallenge
 * starts the first step unless the intro is still running. A counter step on a changed line fills
 * its counter, updates the progress text and fades the slider blur, while unchanged lines are
 * offset out and skipped at once. ShowAllChallenges brings the lines in from bottom to top and
 * starts the chain when the top line's in-animation exits.
 */
using System;
using EZData;
using QuaneRel.Db.Model.Entities;
using Ninject;
using UI.Menu.Score;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityClient.Common;
using UnityClient.Unsorted;

namespace UI.Menu.DailyChallenges {
    /// <summary>
    /// One counter step for a single line; MoveStarted fires as the fill begins so
    /// ChallengesHandler can offset in the lines below.
    /// </summary>
    public class ChallengeCounterSuccessor : ISuccessor, IUpdatable {
        private readonly ChallengeLineContext _challengeLine;
        private readonly ISubject<bool> _moveStarted = new Subject<bool>();

        IDisposable _alphaDisposable = Disposable.Empty;
        CompositeDisposable _disposables = new CompositeDisposable();

        public ChallengeCounterSuccessor(ChallengeLineContext challengeLine) {
            _challengeLine = challengeLine;
        }

        public ISubject<bool> MoveStarted { get { return _moveStarted; } }

        /// <summary>
        /// An unchanged line is offset out and the chain moves on in the same call. Otherwise the
        /// fill starts 12 frames after the active animator flag is set, and each counter value
        /// updates Progress, e.g. 3 with Max 5 reads "3/5".
        /// </summary>
        public void Start() {
            if(!_challengeLine.ChallengeChanged) {
                SimpleLogger.Logger.Log<ChallengeCounterSuccessor>($"challenge {_challengeLine.UserChallengeData.SmartChallenge.Name} has not been changed");
                _challengeLine.OffsetOut();
                if(Successor != null) Successor.Start();
                return;
            }

            _moveStarted.OnNext(true);
            _challengeLine.Animator.SetBool("challenge.line.active", true);
            AudioManager.Instance.PlayUISound(MenuSound.UI.ChallActive, SoundPriority.Low);

            _challengeLine.Counter.ValueIntUpdated.Subscribe(val => {
                _challengeLine.Progress = $"{val}/{_challengeLine.Max}";
            }).AddTo(_disposables);

            // The successor starts as soon as the counter stops, so the next step overlaps this
            // line's fade-out.
            _challengeLine.Counter.MoveFinished.Subscribe(_ => {
                if(Successor != null) Successor.Start();
                AudioManager.Instance.StopLoopSound(MenuSound.UI.ChallProgressLoop);
                //hide
                _alphaDisposable = Observable.EveryUpdate().Subscribe(__ => {
                    // Alpha falls by 15 per second, so from 1 it hits zero in about a fifteenth of
                    // a second, roughly four frames at 60 fps; the clamp ends the fade.
                    _challengeLine.SliderBlurAplpha -= Time.deltaTime * 15f;
                    if(_challengeLine.SliderBlurAplpha <= 0) {
                        _challengeLine.SliderBlurAplpha = 0;
                        _challengeLine.Animator.SetBool("challenge.line.active", false);
                        _challengeLine.UpdatePreviousChallengeInfo();
                        _alphaDisposable.Dispose();
                        // Clearing ends the counter and timer subscriptions, so a later Start on
                        // this line subscribes afresh instead of adding duplicates.
                        _disposables.Clear();
                    }
                });
            }).AddTo(_disposables);

            Observable.TimerFrame(12, FrameCountType.Update).Subscribe(_ => {
                _challengeLine.SliderBlurAplpha = 1;
                _challengeLine.Counter.Start();
            }).AddTo(_disposables);
        }

        public void Update() {
        }

        public ISuccessor Successor { get; set; }
    }

    /// <summary>
    /// Second step per line: refreshes user data; for a changed line it applies actual values after
    /// 2 frames and passes control on after 12, otherwise it passes on at once.
    /// </summary>
    public class ChallengeReadyForCollectSuccessor : ISuccessor, IUpdatable {
        private readonly ChallengeLineContext _challengeLine;

        public ChallengeReadyForCollectSuccessor(ChallengeLineContext challengeLine) {
            _challengeLine = challengeLine;
        }

        public void Start() {
            _challengeLine.ReloadUserChallengeData();
            if(_challengeLine.ChallengeChanged) {
                Observable.TimerFrame(2, FrameCountType.Update).Subscribe(_ => {
                    _challengeLine.ReloadActualValues(_challengeLine.UserChallengeData);
                });
                Observable.TimerFrame(12, FrameCountType.Update).Subscribe(_ => {
                    if(Successor != null) Successor.Start();
                });
            } else if(Successor != null) Successor.Start();
        }

        public void Update() {
        }

        public ISuccessor Successor { get; set; }
    }

    /// <summary>
    /// Configure must run before ShowAllChallenges, which indexes _challengeLines directly.
    /// </summary>
    public class ChallengesHandler : IDestoyable {
        private ChallengeCounterSuccessor _challenge1CounterSuccessor;
        private ChallengeReadyForCollectSuccessor _challenge1ReadyForCollectSuccessor;

        private ChallengeCounterSuccessor _challenge2CounterSuccessor;
        private ChallengeReadyForCollectSuccessor _challenge2ReadyForCollectSuccessor;

        private ChallengeCounterSuccessor _challenge3CounterSuccessor;
        private ChallengeReadyForCollectSuccessor _challenge3ReadyForCollectSuccessor;

        private System.Collections.Generic.List<ChallengeLineContext> _challengeLines;

        private readonly AudioManager _audioManager;
        /// <summary>
        /// Frames between intro starts of consecutive lines: bottom at frame 0, middle at 3, top at
        /// 6.
        /// </summary>
        private const int _delayBetweenChallengesFrames = 3;
        /// <summary>
        /// True from ShowAllChallenges until the top line's in-animation exits; TryStartChallenge
        /// does nothing meanwhile, so counter updates cannot start the chain mid-intro.
        /// </summary>
        private bool _showingChallengesInAnimation = false;
        private readonly CompositeDisposable _disposable = new CompositeDisposable();

        public ChallengesHandler() {
            _audioManager = AudioManager.Instance;
        }

        public void Configure(System.Collections.Generic.List<ChallengeLineContext> challengeLines) {
            SimpleLogger.Logger.Log<ChallengesHandler>("Configure");
            _challengeLines = challengeLines;

            _challenge1CounterSuccessor = new ChallengeCounterSuccessor(_challengeLines[0]);
            _challenge1ReadyForCollectSuccessor = new ChallengeReadyForCollectSuccessor(_challengeLines[0]);
            _challenge2CounterSuccessor = new ChallengeCounterSuccessor(_challengeLines[1]);
            _challenge2ReadyForCollectSuccessor = new ChallengeReadyForCollectSuccessor(_challengeLines[1]);
            _challenge3CounterSuccessor = new ChallengeCounterSuccessor(_challengeLines[2]);
            _challenge3ReadyForCollectSuccessor = new ChallengeReadyForCollectSuccessor(_challengeLines[2]);

            _challenge1CounterSuccessor.Successor = _challenge1ReadyForCollectSuccessor;

            _challenge1ReadyForCollectSuccessor.Successor = _challenge2CounterSuccessor;
            _challenge2CounterSuccessor.Successor = _challenge2ReadyForCollectSuccessor;

            _challenge2ReadyForCollectSuccessor.Successor = _challenge3CounterSuccessor;
            _challenge3CounterSuccessor.Successor = _challenge3ReadyForCollectSuccessor;

            // When the top line starts filling, both lines below are offset in; when the middle
            // starts, only the bottom one is.
            _challenge1CounterSuccessor.MoveStarted.Subscribe(_ => {
                _challengeLines[1].OffsetIn();
                _challengeLines[2].OffsetIn();
            });

            _challenge2CounterSuccessor.MoveStarted.Subscribe(_ => {
                _challengeLines[2].OffsetIn();
            });
        }

        /// <summary>
        /// Each line gets its in-trigger and becomes Visible two frames later, so bottom shows at
        /// frame 2, middle at 5 and top at 8.
        /// </summary>
        public void ShowAllChallenges() {
            _showingChallengesInAnimation = true;

            SimpleLogger.Logger.Log<ChallengesHandler>("ShowAllChallenges");
            _audioManager.PlayUISound(MenuSound.UI.ChallAppear, SoundPriority.Low);
            Observable.TimerFrame(0, FrameCountType.Update).Subscribe(_ => {
                _challengeLines[2].Animator.SetTrigger("challenge.line.in");
                Observable.TimerFrame(2, FrameCountType.Update).Subscribe(_2 => {
                    _challengeLines[2].Visible = true;
                }).AddTo(_disposable);
            }).AddTo(_disposable);
            // Registers the line's UI event, then sets OnCollect to null, which drops every
            // handler on that line, not only this one.
            _challengeLines[2].OnCollect += () => {
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("challenge_3_bottom");
                _challengeLines[2].OnCollect = null;
            };

            Observable.TimerFrame(_delayBetweenChallengesFrames, FrameCountType.Update).Subscribe(_ => {
                _challengeLines[1].Animator.SetTrigger("challenge.line.in");
                Observable.TimerFrame(2, FrameCountType.Update).Subscribe(_2 => {
                    _challengeLines[1].Visible = true;
                }).AddTo(_disposable);
            }).AddTo(_disposable);
            _challengeLines[1].OnCollect += () => {
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("challenge_2_middle");
                _challengeLines[1].OnCollect = null;
            };

            Observable.TimerFrame(_delayBetweenChallengesFrames * 2, FrameCountType.Update).Subscribe(_ => {
                // The state-exit subscription is made before the top line's trigger is set; each
                // exit clears the intro flag and tries the chain.
                var stateMachine = _challengeLines[0].Animator.GetBehaviour<ChallengeFinishLineInStateMachine>();
                stateMachine.OnStateExitAsObservable().Subscribe(_2 => {
                    _showingChallengesInAnimation = false;
                    TryStartChallenge();
                }).AddTo(_disposable);

                _challengeLines[0].Animator.SetTrigger("challenge.line.in");

                Observable.TimerFrame(2, FrameCountType.Update).Subscribe(_2 => {
                    _challengeLines[0].Visible = true;
                }).AddTo(_disposable);
            }).AddTo(_disposable);

            _challengeLines[0].OnCollect += () => {
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("challenge_1_top");
                _challengeLines[0].OnCollect = null;
            };
        }

        /// <summary>
        /// A null first step means Configure has not run, as when ReloadMissions stopped short of
        /// three lines.
        /// </summary>
        public void TryStartChallenge() {
            if(_showingChallengesInAnimation) return;

            if(_challenge1CounterSuccessor != null) {
                SimpleLogger.Logger.Log<ChallengesHandler>("TryStartChallenge");
                _challenge1CounterSuccessor.Start();
            } else {
                SimpleLogger.Logger.Log<ChallengesHandler>(SimpleLogger.Logger.Level.Error, "challenge1CounterSuccessor = null, Apparently challenges count < 3");
            }
        }

        /// <summary>
        /// Self-removing collect handlers: each unsubscribes itself from its line's OnCollect and
        /// registers that line's UI event.
        /// </summary>
        private void RegisterCollectEventChallenge_0() {
            _challengeLines[0].OnCollect -= RegisterCollectEventChallenge_0;
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("challenge_1_top");
        }

        private void RegisterCollectEventChallenge_1() {
            _challengeLines[1].OnCollect -= RegisterCollectEventChallenge_1;
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("challenge_2_middle");
        }

        private void RegisterCollectEventChallenge_2() {
            _challengeLines[2].OnCollect -= RegisterCollectEventChallenge_2;
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("challenge_3_bottom");
        }

        /// <summary>
        /// Disposes the pending intro timers and the state-exit subscription.
        /// </summary>
        public void Destroy() {
            _disposable.Clear();
        }
    }
}
