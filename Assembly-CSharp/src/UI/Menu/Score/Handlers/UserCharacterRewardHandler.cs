/*
 * Plays the post-match score screen as a chain of reward elements, each counting up one statistic
 * while two progress movers fill the user and character XP bars. Init configures every element
 * from the match results and hooks its Started event to a reward method that gives the movers that
 * step's XP and names the element to run next; the chain goes Place, Kills, Deaths, Assists,
 * OneShotKills, Coins, Crystals, Potions, UserXp, TotalXP. InitUnirx adds per-frame loops that
 * drive the current element and both movers, pause them while level-up or character-lock panels
 * are active, and advance to the next element once everything reports done. The running XP totals
 * are carried from step to step through the movers' MoveFinished events. Callers set MatchResults
 * and Score, call Init, then Start.
 */
using System;
using System.Linq;
using EZData;
using QuaneRel;
using QuaneRel.Common.GameBalance;
using QuaneRel.InGame;
using Ninject;
using SimpleLogger;
using Tutorial;
using UI.Menu.Score.Successors;
using UniRx;
using UnityClient;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UI.Menu.Score.Handlers
{
    public class UserCharacterRewardHandler
    {
        private readonly INetworkManager _networkManager;

        /// <summary>
        /// Reads the balance tables once. The class balance belongs to the selected character, so
        /// it matches the character whose XP is shown, and CalcMaxRewardXp later uses it to cap
        /// rewards.
        /// </summary>
        public UserCharacterRewardHandler(INetworkManager networkManager)
        {
            _networkManager = networkManager;
            _matchBalance = _networkManager.Client.StaticData.GameBalance.Match;
            _playerBalance = _networkManager.Client.StaticData.GameBalance.Player;
            _characterBalance = _networkManager.Client.StaticData.GameBalance.SharedCharacter;
            _characterClassBalance = _networkManager.Client.Balance.Player.Class(_networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.Class);
        }
        
		/// <summary>
		/// Both must be set before Init, which reads them straight away. They have no public
		/// getter.
		/// </summary>
		public MatchResults MatchResults { private get; set; }
        public ScoreContext Score { private get; set; }
        /// <summary>
        /// Ninject fills the properties marked Inject after construction, so none of them may be
        /// used in the constructor.
        /// </summary>
        [Inject]
        public UserXpProgressMover UserXpProgressMover { get; set; }
        [Inject]
        public ScoreRewardElement UserXp { get; set; }
        [Inject]
        public ScoreRewardElement Coins { get; set; }
        [Inject]
        public ScoreRewardElement Crystals { get; set; }
        [Inject]
        public ScoreRewardElement Potions { get; set; }
        
        [Inject]
        public ScoreRewardElement Place { get; set; }
        
        [Inject]
        public CharacterSpecsPanel CharacterSpecsPanel { get; set; }
            
        /// <summary>
        /// Bound through EZData. Init sets it to a team or round label by game mode.
        /// </summary>
        private readonly Property<string> _privatePlaceTextProperty = new Property<string>();
        public Property<string> PlaceTextProperty { get { return _privatePlaceTextProperty; } }
        
        public string PlaceText
        {
            get { return PlaceTextProperty.GetValue(); }
            set { PlaceTextProperty.SetValue(value); }
        }
        
        [Inject]
        public ScoreRewardElement TotalXP { get; set; }
        
        public int GainedUserXp { private get; set; }
        [Inject]
        public TutorialDataHandler TutorialDataHandler { get; set; }
        public int GainedCharacterXp { private get; set; }

        [Inject]
        public ScoreRewardElement Kills { get; set; }

        [Inject]
        public ScoreRewardElement Assists { get; set; }

        [Inject]
        public ScoreRewardElement OneShotKills { get; set; }

        [Inject]
        public ScoreRewardElement Deaths { get; set; }

        [Inject]
        public CharacterXpProgressMover CharacterXpProgressMover { get; set; }



        private readonly Property<bool> _privateIsHighestScoreProperty = new Property<bool>();

        public Property<bool> IsHighestScoreProperty { get { return _privateIsHighestScoreProperty; } }

        public bool IsHighestScore
        {
            get { return IsHighestScoreProperty.GetValue(); }
            set { IsHighestScoreProperty.SetValue(value); }
        }
        /// <summary>
        /// Owns every subscription made in Init and InitUnirx. It is disposed when TotalXP finishes
        /// moving, which stops all the per-frame loops at once.
        /// </summary>
        private readonly CompositeDisposable _commonDisposable = new CompositeDisposable();

        /// <summary>
        /// Running XP totals that the next step starts from. They begin at the pre-match XP and are
        /// replaced with each mover's result on MoveFinished, so 4800 plus a 200 Place reward makes
        /// the Kills step start at 5000.
        /// </summary>
        private int _userInitialReward;
        private int _characterInitialReward;

        private int _characterXpRewardForPlace;

        /// <summary>
        /// Set by each reward method when its element starts. The update loop switches to it only
        /// after the current element and both bars are done, and it is null after TotalXP, which
        /// ends the chain.
        /// </summary>
        private ScoreRewardElement _nextElement;
        
        /// <summary>
        /// The element now counting up. Each change of value re-hooks MoveStarted and MoveFinished
        /// in InitUnirx.
        /// </summary>
        private readonly ReactiveProperty<ScoreRewardElement> _currentElement = new ReactiveProperty<ScoreRewardElement>();

        /// <summary>
        /// User level from the stored profile. It is the target level of the user level-up panel.
        /// </summary>
        private int _playerLevel;

        private Animator _animator;
        private AnimationEventsDispatcher _dispatcher;

        private readonly MatchBalance _matchBalance;
        private readonly PlayerBalance _playerBalance;
        private readonly CharacterBalance _characterBalance;
        private readonly CharacterClassBalance _characterClassBalance;

        public void Init()
        {
            // Score must already carry its Animator. The level-up controllers later receive this
            // animator and its event dispatcher.
            _animator = Score.Animator;
            _dispatcher = _animator.GetComponent<AnimationEventsDispatcher>();
            Logger.Log(
                "MatchResults.UserXPBeforeMatch = " + MatchResults.UserXPBeforeMatch + ", MatchResults.CharacterXPBeforeMatch = " + MatchResults.CharacterXPBeforeMatch + ", MatchResults.PreviousMaxUserXPForMatch = " + MatchResults.PreviousMaxUserXPForMatch );

            Logger.Log(
                "MatchResults.MyStats.UserXP = " + MatchResults.MyStats.UserXP + ", MatchResults.MyStats.CharacterXP = " + MatchResults.MyStats.CharacterXP);
            _playerLevel = _networkManager.Client.User.DbEntity.Level;

            //  user and character level
            _userInitialReward = ScoreContext.UserXpBeforeMatch;
            _characterInitialReward = ScoreContext.CharacterXpBeforeMatch;

            var userLevel = _playerBalance.GetCurrentLevelByXP(_userInitialReward);
            var characterLevel = _characterClassBalance.GetCurrentLevelByXP(_characterInitialReward);
            // The lock handler gets the character level worked out from the XP before the match.
            Score.CharacterLockHandler.Configure(characterLevel);

            // The selected character's current stock sets the maximum of each spec bar on the
            // specs panel, rounded to whole numbers, so an attack of 12.6 shows 13.
            var currentClass = _networkManager.Client.Balance.Player.Class(_networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.ClassId);
            var currentStock = currentClass.GetCharacterCurrentStock(_networkManager.Client.User, _networkManager.Client.User.DbEntity.SelectedCharacter, _networkManager.Client.ServerUtcNow);
            
            CharacterSpecsPanel.CurrentStock.AttackSpecContext.MaxAmount = Mathf.RoundToInt(currentStock.Attack);
            CharacterSpecsPanel.CurrentStock.ArmorSpecContext.MaxAmount = Mathf.RoundToInt(currentStock.Armor);
            CharacterSpecsPanel.CurrentStock.HitPointsSpecContext.MaxAmount = Mathf.RoundToInt(currentStock.InitialHitPoints);

            Logger.Log(">>>>>> Init : \n Kills: " + MatchResults.MyStats.Kills + "\n Assists" + MatchResults.MyStats.Assists + "\n OneShot" + MatchResults.MyStats.OneShotKills + "\n Deaths" + MatchResults.MyStats.Deaths + "\n UserXp" + MatchResults.MyStats.UserXPOnlyLoot+"\n Character locked "+Score.CharacterLockHandler.Locked);


            Place.Visible = false;
            // Place runs first and is the only element configured with the final place at both
            // ends and the third argument true. The other elements count up from 0.
            Place.Configure(MatchResults.MyStats.Place, MatchResults.MyStats.Place, true);
            Place.SetAnimator(Score.Animator, ScoreAnimationState.LevelsAndPositionlIn);
            // Each element's Started event runs its reward method, which loads that step's XP into
            // the movers and picks the next element.
            Place.Started.Subscribe(_ =>
            {
                PlaceReward();
            }).AddTo(_commonDisposable);


            
            // The kills count includes one-shot kills, so 3 kills and 2 one-shot kills show 5.
            // One-shot kills also get their own element later.
            Kills.Configure(0, MatchResults.MyStats.Kills + MatchResults.MyStats.OneShotKills, false);
            Kills.SetAnimator(Score.Animator, ScoreAnimationState.KillsIn);
            Kills.Started.Subscribe(_ =>
            {
                KillsReward();
            }).AddTo(_commonDisposable);

            Deaths.Configure(0, MatchResults.MyStats.Deaths, false);
            Deaths.SetAnimator(Score.Animator, ScoreAnimationState.DeathsIn);
            Deaths.Started.Subscribe(_ =>
            {
                DeathReward();
            }).AddTo(_commonDisposable);
            
            Assists.Configure(0, MatchResults.MyStats.Assists, false);
            Assists.SetAnimator(Score.Animator, ScoreAnimationState.AssistsIn);
            Assists.Started.Subscribe(_ =>
            {
                AssistsReward();
            }).AddTo(_commonDisposable);
            
            OneShotKills.Configure(0, MatchResults.MyStats.OneShotKills, false);
            OneShotKills.SetAnimator(Score.Animator, ScoreAnimationState.OneShotKillsIn);
            OneShotKills.Started.Subscribe(_ =>
            {
                OneShotKillsReward();
            }).AddTo(_commonDisposable);
            
            // Coins count up to CoinsGained, and Crystals below count up to GoldGained.
            Coins.Configure(0, MatchResults.CoinsGained, false);
            Coins.SetAnimator(Score.Animator, ScoreAnimationState.CoinsIn);
            Coins.Started.Subscribe(_ =>
            {
                CoinsReward();
            }).AddTo(_commonDisposable);

            Crystals.Configure(0, MatchResults.GoldGained, false);
            Crystals.SetAnimator(Score.Animator, ScoreAnimationState.CrystalsIn);
            Crystals.Started.Subscribe(_ =>
            {
                CrystalsReward();
            }).AddTo(_commonDisposable);

            Potions.Configure(0, MatchResults.PotionsGained, false);
            Potions.SetAnimator(Score.Animator, ScoreAnimationState.PotionsIn);
            Potions.Started.Subscribe(_ =>
            {
                PotionsReward();
            }).AddTo(_commonDisposable);
            
            // Counts only loot XP, while TotalXP below counts the full user XP of the match.
            UserXp.Configure(0, MatchResults.MyStats.UserXPOnlyLoot, false);
            UserXp.SetAnimator(Score.Animator, ScoreAnimationState.UserXpIn);
            UserXp.Started.Subscribe(_ =>
            {
                UserXpPReward();
            }).AddTo(_commonDisposable);
            
            TotalXP.Configure(0, MatchResults.MyStats.UserXP, false);
            TotalXP.SetAnimator(Score.Animator, ScoreAnimationState.TotalXPIn);
            TotalXP.Started.Subscribe(_ =>
            {
                TotalXPReward();
            }).AddTo(_commonDisposable);
            // End of the chain: when TotalXP finishes, the score screen is asked for offers and
            // the high score, the scroll sound stops and every subscription ends.
            TotalXP.MoveFinished.Subscribe(_ =>
            {
                Logger.Log("OK! SEQUENCE COMPLETE!");

                Score.TryShowOffers();

                Score.TryShowHighScore();

                AudioManager.Instance.StopLoopSound(MenuSound.UI.LevelUpNumberScroll);

                _commonDisposable.Dispose();

            }).AddTo(_commonDisposable);

            // Puts both bars at the pre-match XP before any element runs.
            InitProgressBars();
            
            // Place is the first element. Start starts it after InitUnirx has hooked its events.
            _currentElement.Value = Place;

            // The one-versus-one modes share the default case, so they show "Round position"
            // like any mode not listed.
            switch (MapManager.Instance.Current.GameMode)
            {
                case GameMode.FFA2v2:
                case GameMode.FFA3v3:
                case GameMode.Mob2v2:
                case GameMode.Mob3v3:
                case GameMode.Coop2v2:
                case GameMode.Coop3v3:
                case GameMode.HighScore:
                    PlaceText = "Team position";
                    break;
                case GameMode.FFA1v1:
                case GameMode.HR:
                case GameMode.Ranked1v1:
                default:
                    PlaceText = "Round position";
                    break;
            }
        }

        private void InitProgressBars()
        {
            // A gain of 0 only places each bar at its starting XP, with the fixed frame time as
            // the time step.
            int initialXp = ScoreContext.UserXpBeforeMatch;
            UserXpProgressMover.SetData(Score.UserXpLevel, initialXp, 0, Time.fixedDeltaTime);
            
            int initialXpC = ScoreContext.CharacterXpBeforeMatch;
            CharacterXpProgressMover.SetData(Score.CharacterClassLevel, initialXpC, 0, Time.fixedDeltaTime);
        }

        /// <summary>
        /// Builds the per-frame driving loops. Start calls it once, before the first element
        /// starts.
        /// </summary>
        public void InitUnirx()
        {
            // Advance loop: each frame it waits until no level-up panel is active and both bars
            // and the current element report done, then starts the element the last reward method
            // chose. With no next element it does nothing, so after TotalXP it idles until the
            // composite is disposed.
            Observable.EveryUpdate()
                .Where(x => !Score.UserLevelUpController.IsActive.Value && !Score.CharacterLevelUpController.IsActive.Value)
                .Where(y => UserXpProgressMover.IsDone.Value && CharacterXpProgressMover.IsDone.Value && _currentElement.Value.IsDone.Value)
                .Subscribe(x =>
                {
                    if (_nextElement != null)
                    {
                        _currentElement.Value = _nextElement;
                        _currentElement.Value.Start();
                    }
                })
                .AddTo(_commonDisposable);
            
            IDisposable curElementStartDisposable = Disposable.Empty;
            IDisposable currentElementDisposable = Disposable.Empty;
            
            // Each new current element gets its own hooks. When it starts moving, the scroll sound
            // loops, both bars start and a per-frame loop updates the element; when it finishes,
            // that loop and the start hook are released and the sound stops.
            _currentElement.ObserveEveryValueChanged(x => x.Value).Subscribe(val =>
            {
                curElementStartDisposable = val.MoveStarted.Subscribe(_ =>
                {
                    AudioManager.Instance.PlayLoopUISound(MenuSound.UI.LevelUpNumberScroll);
                    
                    UserXpProgressMover.Start();
                    CharacterXpProgressMover.Start();
                    
                    // Updates pause while the lock handler or either level-up controller is
                    // active, so counting resumes where it stopped once the panel closes.
                    currentElementDisposable = Observable.EveryUpdate()
                        .Where(x => !Score.CharacterLockHandler.IsActive.Value && !Score.UserLevelUpController.IsActive.Value && !Score.CharacterLevelUpController.IsActive.Value)
                        .Subscribe(temp1 =>
                        {
                            _currentElement.Value.Update();
                        });
                        
                });
                    
                // This hook is kept in the composite and disposed only at the end of the sequence.
                val.MoveFinished.Subscribe(res =>
                {
                    currentElementDisposable.Dispose();
                    curElementStartDisposable.Dispose();

                    AudioManager.Instance.StopLoopSound(MenuSound.UI.LevelUpNumberScroll);

                })
                .AddTo(_commonDisposable);
                
            }).AddTo(_commonDisposable);
            
            // The user bar updates every frame from its MoveStarted until its MoveFinished, under
            // the same pause rule as the elements.
            IDisposable userXpProgressMoverDisposable = Disposable.Empty;
                UserXpProgressMover.MoveStarted.Subscribe(_ =>
            {
                userXpProgressMoverDisposable = Observable.EveryUpdate()
                    .Where(x => !Score.CharacterLockHandler.IsActive.Value && !Score.UserLevelUpController.IsActive.Value && !Score.CharacterLevelUpController.IsActive.Value)
                    .Subscribe(temp1 =>
                    {
                        UserXpProgressMover.Update();
                    });
            }).AddTo(_commonDisposable);

            var levelLockStart = Score.CharacterLockHandler.LockSbj.Where(v => v);
            var levelLockEnd = Score.CharacterLockHandler.LockSbj.Where(v => !v);
            var characterXpProgressMoverDisposable = Disposable.Empty;
            CharacterXpProgressMover.MoveStarted.Subscribe(_ =>
            {
                // Per-frame updates of the character bar begin one frame after its move starts.
                Observable.TimerFrame(1).Subscribe(delay =>
                {
                    characterXpProgressMoverDisposable= Observable.EveryUpdate()
                        .Where(x => !Score.CharacterLockHandler.IsActive.Value && !Score.UserLevelUpController.IsActive.Value && !Score.CharacterLevelUpController.IsActive.Value)
                        .Subscribe(temp1 =>
                        {
                            CharacterXpProgressMover.Update();
                        });
                }).AddTo(_commonDisposable);
            }).AddTo(_commonDisposable);
            
            // The finished value becomes the start of the next step's bar, so the steps add up
            // instead of each restarting from the pre-match XP.
            UserXpProgressMover.MoveFinished.Subscribe(newUserXp =>
            {
                _userInitialReward = newUserXp;
                userXpProgressMoverDisposable.Dispose();
            }).AddTo(_commonDisposable);

            CharacterXpProgressMover.MoveFinished.Subscribe(newCharacterXp =>
            {
                _characterInitialReward = newCharacterXp;
                characterXpProgressMoverDisposable.Dispose();
            }).AddTo(_commonDisposable);

            // The level-up work happens in the completion callback, and onNext does nothing. The
            // panel goes from the level at the pre-match XP to the stored profile level, then the
            // lock handler is started with the character bar's new level.
            UserXpProgressMover.GainNewLevel.Subscribe(res =>
            {
            }, () =>
            {
                var userLevel = _networkManager.Client.Balance.Player.GetCurrentLevelByXP(ScoreContext.UserXpBeforeMatch);
                
                Score.UserLevelUpController.SetAnimator(_animator, _dispatcher);
                Score.UserLevelUpController.SetData(userLevel, _playerLevel);
                Score.UserLevelUpController.Start();
                AudioManager.Instance.PlayUISound(MenuSound.UI.LevelUp, SoundPriority.High, false, false);

                var newCharacterLevel = CharacterXpProgressMover.NewLevel;
                var newUserLevel = UserXpProgressMover.NewLevel;
                    
                Score.CharacterLockHandler.Start(newCharacterLevel);
                
            }).AddTo(_commonDisposable);

            CharacterXpProgressMover.GainNewLevel.Subscribe(res =>
            {
            }, () =>
            {
                var newCharacterLevel = CharacterXpProgressMover.NewLevel;
                var newUserLevel = UserXpProgressMover.NewLevel;
                
                // The lock handler decides from the new level whether the character is locked. If
                // it is not, the character level-up panel runs from the pre-match class level to
                // the new one. If it is, the character bar stops updating, and later reward
                // methods leave that bar alone because each one checks Locked.
                Score.CharacterLockHandler.Start(newCharacterLevel);
                if (!Score.CharacterLockHandler.Locked)
                {
                    var characterLevel =  _networkManager.Client.Balance.Player.Class(_networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.Class).GetCurrentLevelByXP(ScoreContext.CharacterXpBeforeMatch);
                        
                    Score.CharacterLevelUpController.SetAnimator(_animator, _dispatcher);
                    Score.CharacterLevelUpController.SetData(characterLevel, newCharacterLevel);
                    Score.CharacterLevelUpController.Start();
                    AudioManager.Instance.PlayUISound(MenuSound.UI.LevelUp, SoundPriority.High, false, false);
                }
                else
                {
                    Logger.Log(">>> Character locked");
                    characterXpProgressMoverDisposable.Dispose();
                }
            }).AddTo(_commonDisposable);
            

        }
        
        public void Start()
        {
            
            InitUnirx();
            _currentElement.Value.Start();
        }

        public void Update()
        {

        }
        
        /// <summary>
        /// Place step: the user bar gains the match's player XP reward and, unless the character is
        /// locked, the character bar gains the character XP reward, both over Place's increment
        /// time. Neither gain is capped.
        /// </summary>
        private void PlaceReward()
        {
            UserXpProgressMover.SetData(Score.UserXpLevel, _userInitialReward, MatchResults.Reward.PlayerXP, Place.IncrementTime);

            if (!Score.CharacterLockHandler.Locked)
            {
                CharacterXpProgressMover.SetData(Score.CharacterClassLevel, _characterInitialReward, MatchResults.Reward.CharacterXP, Place.IncrementTime);
            }

            _nextElement = Kills;
        }

        /// <summary>
        /// Kills step: both bars gain the kills XP, but CalcMaxRewardXp caps the character gain so
        /// that it cannot pass the tier's level limit.
        /// </summary>
        private void KillsReward()
        {
            var multiplicableMatchRewards = _networkManager.Client.Balance.Match.GetMultiplicableMatchRewards();
            var killsXp = MatchResults.MyStats.KillsXP;

            UserXpProgressMover.SetData(Score.UserXpLevel, _userInitialReward, killsXp, Kills.IncrementTime);

            if (!Score.CharacterLockHandler.Locked)
            {
                var characterXp = MatchResults.MyStats.KillsXP;
                characterXp = CalcMaxRewardXp(_characterInitialReward, characterXp);
                CharacterXpProgressMover.SetData(Score.CharacterClassLevel, _characterInitialReward, characterXp, Kills.IncrementTime);
            }

            _nextElement = Deaths;
        }

        /// <summary>
        /// Deaths give no XP. A gain of 0 keeps both bars where they are while the count plays.
        /// </summary>
        private void DeathReward()
        {
            UserXpProgressMover.SetData(Score.UserXpLevel, _userInitialReward, 0, Deaths.IncrementTime);
            
            if (!Score.CharacterLockHandler.Locked)
            {
                CharacterXpProgressMover.SetData(Score.CharacterClassLevel, _characterInitialReward, 0, Deaths.IncrementTime);
            }
            _nextElement = Assists;
            
        }

        /// <summary>
        /// Assists step: works like the kills step, with assists XP.
        /// </summary>
        private void AssistsReward()
        {
            var multiplicableMatchRewards = _networkManager.Client.Balance.Match.GetMultiplicableMatchRewards();
            var assistsXp = MatchResults.MyStats.AssistsXP;
            UserXpProgressMover.SetData(Score.UserXpLevel, _userInitialReward, assistsXp, Assists.IncrementTime);

            if (!Score.CharacterLockHandler.Locked)
            {
                var characterXp = MatchResults.MyStats.AssistsXP;
                characterXp = CalcMaxRewardXp(_characterInitialReward, characterXp);
                CharacterXpProgressMover.SetData(Score.CharacterClassLevel, _characterInitialReward, characterXp, Assists.IncrementTime);
            }

            _nextElement = OneShotKills;
        }

        /// <summary>
        /// One-shot kills step: works like the kills step, with one-shot kill XP, and hands over to
        /// Coins.
        /// </summary>
        private void OneShotKillsReward()
        {
            var multiplicableMatchRewards = _networkManager.Client.Balance.Match.GetMultiplicableMatchRewards();
            var oneShotKills = MatchResults.MyStats.OneShotKillsXP;
            UserXpProgressMover.SetData(Score.UserXpLevel, _userInitialReward, oneShotKills, OneShotKills.IncrementTime);
            
            if (!Score.CharacterLockHandler.Locked)
            {
                var characterXp = MatchResults.MyStats.OneShotKillsXP;
                characterXp = CalcMaxRewardXp(_characterInitialReward, characterXp);
                CharacterXpProgressMover.SetData(Score.CharacterClassLevel, _characterInitialReward, characterXp, OneShotKills.IncrementTime);
            }
                
            
            _nextElement = Coins;
        }

        /// <summary>
        /// Coins, Crystals and Potions likewise add no XP and only move the chain on.
        /// </summary>
        private void CoinsReward()
        {
            UserXpProgressMover.SetData(Score.UserXpLevel, _userInitialReward, 0, Coins.IncrementTime);

            if (!Score.CharacterLockHandler.Locked)
            {
                CharacterXpProgressMover.SetData(Score.CharacterClassLevel, _characterInitialReward, 0, Coins.IncrementTime);
            }
            _nextElement = Crystals;
        }

        private void CrystalsReward()
        {
            UserXpProgressMover.SetData(Score.UserXpLevel, _userInitialReward, 0, Crystals.IncrementTime);

            if (!Score.CharacterLockHandler.Locked)
            {
                CharacterXpProgressMover.SetData(Score.CharacterClassLevel, _characterInitialReward, 0, Crystals.IncrementTime);
            }
            _nextElement = Potions;
        }
        
        private void PotionsReward()
        {
            UserXpProgressMover.SetData(Score.UserXpLevel, _userInitialReward, 0, Potions.IncrementTime);
            
            if (!Score.CharacterLockHandler.Locked)
            {
                CharacterXpProgressMover.SetData(Score.CharacterClassLevel, _characterInitialReward, 0, Potions.IncrementTime);
            }
            _nextElement = UserXp;
        }

        /// <summary>
        /// The UserXp step closes the gap to the stored profile: the user bar gains the larger of
        /// the loot XP and the stored XP minus the running total. With stored 5000 and running
        /// 4800, a loot of 150 gives 200 and a loot of 250 gives 250.
        /// </summary>
        private void UserXpPReward()
        {
            var userXPOnlyLoot = MatchResults.MyStats.UserXPOnlyLoot;
            var userXpFromDB = _networkManager.Client.User.DbEntity.XP - _userInitialReward;
            var initialProgress = userXpFromDB <= userXPOnlyLoot ? userXPOnlyLoot : userXpFromDB;
            UserXpProgressMover.SetData(Score.UserXpLevel, _userInitialReward, initialProgress, UserXp.IncrementTime);

            // The character bar gains whatever remains up to the stored character XP, never less
            // than 0. Stored 1200 with running 1150 gives 50, while running 1250 gives 0.
            var characterXpFromDB = _networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.XP - _characterInitialReward;
            
            if (!Score.CharacterLockHandler.Locked)
            {
                CharacterXpProgressMover.SetData(Score.CharacterClassLevel, _characterInitialReward, characterXpFromDB <= 0 ? 0 : characterXpFromDB, UserXp.IncrementTime);
            }
            
            _nextElement = TotalXP;
        }
        
        /// <summary>
        /// TotalXP adds no XP and clears the next element, so the advance loop has nothing to start
        /// after it.
        /// </summary>
        private void TotalXPReward()
        {
            UserXpProgressMover.SetData(Score.UserXpLevel, _userInitialReward, 0, TotalXP.IncrementTime);
                        
            if (!Score.CharacterLockHandler.Locked)
            {
                
                CharacterXpProgressMover.SetData(Score.CharacterClassLevel, _characterInitialReward, 0, TotalXP.IncrementTime);
            }
            _nextElement = null;
        }

        /// <summary>
        /// Caps a character reward at the XP where the level after the tier's maximum level begins,
        /// with the tier taken from NewTierMaxNr. With a cap of 1000, initial 900 and reward 200
        /// give 100, and initial 1050 gives 0. Initial 700 and reward 300 reach exactly 1000, so
        /// the reward of 300 comes back unchanged.
        /// </summary>
        private int CalcMaxRewardXp(int intitialXp, int rewardXp)
        {
            var connectedClass = _networkManager.Client.Balance.SharedCharacter.GetNewTierInfo(_networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.NewTierMaxNr);
            var outOfMaxLevelXP = _characterClassBalance.GetMinXPForLevel(connectedClass.MaxLevel + 1);

            if (intitialXp + rewardXp > outOfMaxLevelXP)
            {
                var localRewardXP = outOfMaxLevelXP - intitialXp;
                return localRewardXP <= 0 ? 0 : localRewardXP;
            }

            return rewardXp;
        }
    }
}
