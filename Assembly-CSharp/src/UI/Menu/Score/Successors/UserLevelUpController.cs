/*
 * Runs the player rank-up sequence on the score screen. It places the hero camera, plays the
 * panel's intro and outro, and fills the attack, armor and hit-point bars one after another.
 * SetData works out each stat's values before and after the match and hands them to three
 * SpecContextUserUpHandler instances. After Start, the animation dispatcher's EnableTrigger and
 * DisableTrigger events drive the steps, and each handler's IsDone triggers the next stat's
 * animation. When the health handler finishes, IsDone is set and a later DisableTrigger closes the
 * panel.
 */
using System;
using System.Linq;
using QuaneRel.Common.GameBalance;
using Ninject;
using SimpleLogger;
using UnityClient;
using UnityClient.Common;
using UnityEngine;
using UniRx;

namespace UI.Menu.Score.Successors
{
    public class UserLevelUpController : LevelUpController
    {
        private readonly INetworkManager _networkManager;
        /// <summary>
        /// The handler that SpecAnimationFinished starts next. The IsDone subscriptions in
        /// StartAnimation advance it from attack to armor to health.
        /// </summary>
        private SpecContextUserUpHandler _currentHandler;

        /// <summary>
        /// Set when the health bar is done. FinishAnimation closes the panel only while this is
        /// true.
        /// </summary>
        public ReactiveProperty<bool> IsDone = new ReactiveProperty<bool>(false);

        /// <summary>
        /// True from Start until Close.
        /// </summary>
        public ReactiveProperty<bool> IsActive = new ReactiveProperty<bool>(false);

        private readonly CompositeDisposable _disaposable = new CompositeDisposable();

        public UserLevelUpController(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        [Inject]
        public SpecContextUserUpHandler AttackHandler { get; set; }

        [Inject]
        public SpecContextUserUpHandler ArmorHandler { get; set; }

        [Inject]
        public SpecContextUserUpHandler HealthHandler { get; set; }

        protected PlayerBalance PlayerBalance { get; private set; }

        protected int CurrentPlayerXp { get; private set; }

        [Inject]
        public ScoreFiber Fiber { get; set; }

        /// <summary>
        /// Must run before Start, because each handler reads its spec context when the animation
        /// chain starts it.
        /// </summary>
        public override void SetData(int oldLevel, int newLevel, Action success = null)
        {
            base.SetData(oldLevel, newLevel, success);

            // Aspect ratio test: 16:9 gives 1.78 and takes the first set of camera positions,
            // while 4:3 gives 1.33 and takes the second. Within each set, the selected character's
            // class id picks the position.
            if ((float)Screen.width / (float)Screen.height > 1.34f)
            {
                switch (_networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.ClassId)
                {
                    case 7:
                        SetHeroCameraPosition(new Vector3(-28, 128, -420));
                        break;
                    case 9:
                        SetHeroCameraPosition(new Vector3(-38, 138, -72));
                        break;
                    case 2:
                        SetHeroCameraPosition(new Vector3(-40, 128, -480));
                        break;
                    default:
                        SetHeroCameraPosition(new Vector3(-20, 128, -512));
                        break;
                }
            }
            else
            {
                switch (_networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.ClassId)
                {
                    case 7:
                        SetHeroCameraPosition(new Vector3(-48, 144, -168));
                        break;
                    case 9:
                        SetHeroCameraPosition(new Vector3(-68, 152, 128));
                        break;
                    case 2:
                        SetHeroCameraPosition(new Vector3(-68, 138, -168));
                        break;
                    default:
                        SetHeroCameraPosition(new Vector3(-32, 138, -256));
                        break;
                }
            }

            // Kept for SpecSuccessor, which reads the balance and XP to fill the level-up popup.
            PlayerBalance = _networkManager.Client.Balance.Player;
            CurrentPlayerXp = _networkManager.Client.User.DbEntity.XP;

            var characterBalance = _networkManager.Client.Balance.Player.Class(_networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.ClassId);
            // Current and maximum stock are computed for the selected character at server time,
            // and the pre-match values come from ScoreContext. Each handler therefore animates
            // from the pre-match value to the current one, as a share of the new maximum.
            var currentStock = characterBalance.GetCharacterCurrentStock((QuaneRel.Db.Model.Entities.User)_networkManager.Client.User, _networkManager.Client.User.DbEntity.SelectedCharacter, _networkManager.Client.ServerUtcNow, false);
            var currentMaxStock = characterBalance.GetCharacterMaxStock((QuaneRel.Db.Model.Entities.User)_networkManager.Client.User, _networkManager.Client.User.DbEntity.SelectedCharacter, _networkManager.Client.ServerUtcNow, false);
            var prevMaxStock = ScoreContext.MaxCapBeforeMatch;
            var prevStock = ScoreContext.CharacterStockBeforeMatch;
            
            SimpleLogger.Logger.Log("currentStock = "+currentStock, false);
            SimpleLogger.Logger.Log("maxCurrentCap = "+currentMaxStock, false);
            SimpleLogger.Logger.Log("prev attack = "+prevStock.Attack, false);
            SimpleLogger.Logger.Log("attack cap = "+currentMaxStock.Attack, false);
            AttackHandler.SetData(CharacterSpecsPanel.CurrentStock.AttackSpecContext, prevStock.Attack, currentStock.Attack, prevMaxStock.Attack, currentMaxStock.Attack);
            ArmorHandler.SetData(CharacterSpecsPanel.CurrentStock.ArmorSpecContext, prevStock.Armor, currentStock.Armor, prevMaxStock.Armor, currentMaxStock.Armor);
            HealthHandler.SetData(CharacterSpecsPanel.CurrentStock.HitPointsSpecContext, prevStock.InitialHitPoints, currentStock.InitialHitPoints, prevMaxStock.InitialHitPoints, currentMaxStock.InitialHitPoints);
        }

        private void SetHeroCameraPosition(Vector3 newLocalPosition)
        {
            CharacterSpecsPanel.SetCameraPosition(newLocalPosition);
        }

        /// <summary>
        /// The gold reward per level from static data. StartAnimation shows the same value on the
        /// panel, and SpecSuccessor passes it to the popup.
        /// </summary>
        protected override int Reward
        {
            get
            {
                return _networkManager.Client.StaticData.GoldPerLevel;
            }
        }

        [Inject]
        public CharacterSpecsPanel CharacterSpecsPanel { get; set; }

        [Inject]
        public LevelUpPopup LevelUpPopup { get; set; }

        /// <summary>
        /// Both dispatcher handlers are attached before the intro trigger is set. FinishAnimation
        /// is already attached here, but it closes nothing until IsDone is true.
        /// </summary>
        public override void Start()
        {
            IsActive.Value = true;
            _dispatcher.EnableTrigger += StartAnimation;
            _dispatcher.DisableTrigger += FinishAnimation;
            _animator.SetLayerWeight(1, 1f);
            _animator.SetTrigger("levelUpIn"); // start animation

            UnityClient.EntitiesRepository.Instance.CurrentHero.View.PlayLevelUpAnimation();
        }

        /// <summary>
        /// Removes itself first, so a repeated EnableTrigger does not build the sequence again.
        /// </summary>
        private void StartAnimation()
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.LevelUpWinJingle, SoundPriority.High, false, false);
            _dispatcher.EnableTrigger -= StartAnimation;

            CharacterSpecsPanel.Reward = _networkManager.Client.StaticData.GoldPerLevel;

            CharacterSpecsPanel.ShowSpecs(OldLevel, NewLevel);
            CharacterSpecsPanel.Title = "Player Rank UP!";
            CharacterSpecsPanel.HeroCamera.enabled = true;

            // Chain: the end of attack.in fires DisableTrigger, and SpecAnimationFinished starts
            // AttackHandler. Its IsDone points _currentHandler at armor and plays defence.in,
            // whose end starts ArmorHandler, and so on to health. The Where drops the initial
            // false that a ReactiveProperty emits on subscribe.
            AttackHandler.IsDone.Where(v => v).Subscribe(v =>
            {
                _currentHandler = ArmorHandler;
                _dispatcher.DisableTrigger += SpecAnimationFinished;
                _animator.SetLayerWeight(3, 1f);
                _animator.SetTrigger("defence.in");
            });
            ArmorHandler.IsDone.Where(v => v).Subscribe(v =>
            {

                _currentHandler = HealthHandler;
                _dispatcher.DisableTrigger += SpecAnimationFinished;
                _animator.SetLayerWeight(3, 1f);
                _animator.SetTrigger("health.in");
            });

            // FinishAnimation is attached again here because the copy attached in Start has
            // already removed itself on the DisableTrigger that started the attack bar.
            HealthHandler.IsDone.Where(v => v).Subscribe(v =>
            {
                _dispatcher.DisableTrigger += FinishAnimation;
                _animator.SetLayerWeight(3, 1f);
                _animator.SetTrigger("levelUpOut");
                IsDone.Value = true;
            });

            // Set before the attack.in trigger, so the first DisableTrigger starts the attack bar.
            _currentHandler = AttackHandler;

            _dispatcher.DisableTrigger += SpecAnimationFinished;
            // The dispatcher starts the loop sound, and each handler stops it when its bar stops
            // filling or has nothing to fill.
            _dispatcher.StartPlayProgressSound += StartPlayProgressSound;
            
            _animator.SetLayerWeight(3, 1f);
            _animator.SetTrigger("attack.in");
        }

        /// <summary>
        /// After the bars, opens the level-up popup if the level rose, scheduled on the fiber with
        /// a delay argument of 1000. The popup gets the reward, current level, current XP,
        /// next-level XP total and the OnCollect callback. If the level did not rise, it hands
        /// straight on to the controller's own Successor.
        /// </summary>
        private class SpecSuccessor : ISuccessor, IUpdatable
        {
            private readonly UserLevelUpController _userLevelUpCointroller;
            private readonly ScoreFiber _fiber;

            public SpecSuccessor(UserLevelUpController userLevelUpCointroller, ScoreFiber fiber)
            {
                _userLevelUpCointroller = userLevelUpCointroller;
                _fiber = fiber;
            }

            public void Start()
            {
                if(_userLevelUpCointroller.NewLevel > _userLevelUpCointroller.OldLevel)
                {
                    _fiber.Schedule(() =>
                    {
                        var currentLevel = _userLevelUpCointroller.PlayerBalance.GetCurrentLevelByXP(_userLevelUpCointroller.CurrentPlayerXp);
                        var deltaLevel = _userLevelUpCointroller.PlayerBalance.GetXPDeltaToNextLevel(currentLevel);
                        // This is the absolute XP total needed to reach the next level: the XP at
                        // which the current level starts plus the XP span of that level.
                        var nextLevel = deltaLevel + _userLevelUpCointroller.PlayerBalance.GetMinXPForLevel(currentLevel);
                        _userLevelUpCointroller.LevelUpPopup.ShowInfo(_userLevelUpCointroller.Reward, currentLevel, _userLevelUpCointroller.CurrentPlayerXp, nextLevel, _userLevelUpCointroller.OnCollect);
                    }, 1000);
                }
                else
                {
                    if (_userLevelUpCointroller.Successor != null)
                    {
                        _userLevelUpCointroller.Successor.Start();
                    }
                }
            }

            public void Update()
            {
            }

            public ISuccessor Successor { get; set; }
        }
        
        private void StartPlayProgressSound()
        {
           AudioManager.Instance.PlayLoopUISound(MenuSound.UI.LevelUpProgressBarLoop);
        }

        /// <summary>
        /// Removes itself before starting the handler, so one DisableTrigger starts one handler.
        /// The IsDone subscriptions attach it again for the next stat.
        /// </summary>
        private void SpecAnimationFinished()
        {
            _dispatcher.DisableTrigger -= SpecAnimationFinished;
            _currentHandler.Start();
        }

        /// <summary>
        /// Undoes Start: sets layer 1 weight back to 0, clears IsActive, hides the panel and
        /// camera, removes the sound handler and disposes anything held in _disaposable.
        /// </summary>
        private void Close()
        {
            _animator.SetLayerWeight(1, 0f);
            IsActive.Value = false;
            CharacterSpecsPanel.Visible = false;
            CharacterSpecsPanel.HeroCamera.enabled = false;
            _dispatcher.StartPlayProgressSound -= StartPlayProgressSound;
            _disaposable.Clear();
        }

        /// <summary>
        /// Removes itself whatever IsDone holds, so an early DisableTrigger detaches it without
        /// closing.
        /// </summary>
        private void FinishAnimation()
        {
            _dispatcher.DisableTrigger -= FinishAnimation;
            if (IsDone.Value)
            {
                Close();
            }
        }
    }
}
