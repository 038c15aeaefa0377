/*
 * Runs the full character level-up presentation on the score screen. SetData places the hero
 * camera for the selected class and screen shape, reads balance and stock data, and gives the
 * attack, armor and health handlers their current values and before/after caps. Start needs
 * SetAnimator to have run first, and it plays the intro animation. Animation events from the
 * dispatcher then start each handler in turn, and each handler's IsDone triggers the next spec
 * animation. After health the outro plays, IsDone is set, and Close hides the panel when the outro
 * raises its disable event.
 */
using System;
using EZData;
using JetBrains.Annotations;
using Ninject;
using SimpleLogger;
using UI.Menu.Score.Successors;
using UniRx;
using UnityClient;
using UnityClient.Common;
using UnityEngine;
using QuaneRel.Common.GameBalance;
using QuaneRel.Db.Model.Entities;

namespace UI.Menu.Score.Successors
{
    public class CharacterLevelUpController : LevelUpController
    {
        /// <summary>
        /// The three handlers animate attack, armor and health in that order. Each one is started
        /// by SpecAnimationFinished once its spec animation raises the dispatcher's disable event.
        /// </summary>
        [Inject] public SpecContextCharacterUpHandler AttackHandler { get; set; }
        [Inject] public SpecContextCharacterUpHandler ArmorHandler { get; set; }
        [Inject] public SpecContextCharacterUpHandler HealthHandler { get; set; }

        private readonly INetworkManager _networkManager;
        /// <summary>
        /// The handler that SpecAnimationFinished starts next. StartAnimation and the IsDone
        /// subscriptions set it just before they trigger the matching spec animation.
        /// </summary>
        private SpecContextCharacterUpHandler _currentHandler;
        /// <summary>
        /// IsDone turns true when the health handler finishes, and FinishAnimation closes the panel
        /// only after that. IsActive stays true from Start until Close.
        /// </summary>
        public ReactiveProperty<bool> IsDone = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool> IsActive = new ReactiveProperty<bool>(false);
        private readonly CompositeDisposable _disaposable = new CompositeDisposable();
        /// <summary>
        /// SetData fills these, and SpecSuccessor reads them later to work out the level and XP
        /// span shown in the reward popup.
        /// </summary>
        protected CharacterClassBalance CharacterBalance { get; private set; }
        protected int CurrentCharacterXp { get; private set; }
        [Inject] public ScoreFiber Fiber { get; set; }

        public CharacterLevelUpController(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }
        /// <summary>
        /// The success callback is not kept: the base receives null, so base.OnCollect only starts
        /// Successor.
        /// </summary>
        public override void SetData(int oldLevel, int newLevel,
                                     Action success = null)
        {
            base.SetData(oldLevel, newLevel, null);

            // The aspect ratio picks which set of camera presets is used. For example, 1920x1080
            // gives 1.78 and uses the first set, while 1024x768 gives 1.333 and uses the second.
            if (((float)Screen.width / (float)Screen.height) > 1.34f)
            {
                switch (_networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.ClassId)
                {
                    case GameClassId.Assasin:
                        SetHeroCameraPosition(new Vector3(-40f, 128f, -480f));
                        break;
                    case GameClassId.Archer:
                        SetHeroCameraPosition(new Vector3(-28f, 128f, -420f));
                        break;
                    case GameClassId.Sorcerer:
                        SetHeroCameraPosition(new Vector3(-38f, 138f, -72f));
                        break;
                    // Warrior and any class not listed share the default placement.
                    case GameClassId.Warrior:
                    default:
                        SetHeroCameraPosition(new Vector3(-20f, 128f, -512f));
                        break;
                }
            }
            else
            {
                switch (_networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.ClassId)
                {
                    case GameClassId.Assasin:
                        SetHeroCameraPosition(new Vector3(-68f, 138f, -168f));
                        break;
                    case GameClassId.Archer:
                        SetHeroCameraPosition(new Vector3(-48f, 144f, -168f));
                        break;
                    case GameClassId.Sorcerer:
                        SetHeroCameraPosition(new Vector3(-68f, 152f, 128f));
                        break;
                    case GameClassId.Warrior:
                    default:
                        SetHeroCameraPosition(new Vector3(-32f, 138f, -256f));
                        break;
                }
            }


            CharacterLevelUpPopup.SetClassImageAndName(_networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.Class.Name);

            CurrentCharacterXp = _networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.XP;
            // CharacterBalance is looked up by the class object and kept for the reward popup. The
            // local balance below is looked up by class id and is used only for the stock values
            // in this method.
            CharacterBalance =
                _networkManager.Client.Balance.Player.Class(_networkManager.Client.User.DbEntity.SelectedCharacter
                                                                          .PublicInfo.Class);
            CharacterClassBalance characterClassBalance =
                _networkManager.Client.Balance.Player.Class(_networkManager.Client.User.DbEntity.SelectedCharacter
                                                                          .PublicInfo.ClassId);
            StockV maxCurrentCap =
                characterClassBalance.GetCharacterMaxStock(_networkManager.Client.User,
                                       _networkManager.Client.User.DbEntity.SelectedCharacter,
                                       _networkManager.Client.ServerUtcNow, false);

            // The caps before the match come from ScoreContext, so they must already be recorded
            // there when this runs.
            StockV maxCapBeforeMatch = ScoreContext.MaxCapBeforeMatch;

            // previousStock is only logged here. The handlers start from currentStock, whereas
            // CharacterSpecsController starts them from the stock before the match.
            StockV previousStock = ScoreContext.CharacterStockBeforeMatch;
            StockV currentStock =
                characterClassBalance.GetCharacterCurrentStock(
                    _networkManager.Client.User, _networkManager.Client.User.DbEntity.SelectedCharacter,
                    _networkManager.Client.ServerUtcNow, false);

            Logger.Log("previousStock = " + previousStock);
            Logger.Log("maxCurrentCap = " + maxCurrentCap);
            // Each handler gets the spec context it writes to, its starting value, the cap before
            // the match, and the current cap it counts up to.
            AttackHandler.SetData(CharacterLevelUpPanel.CurrentStock.AttackSpecContext, currentStock.Attack,
                                  maxCapBeforeMatch.Attack, maxCurrentCap.Attack);
            ArmorHandler.SetData(CharacterLevelUpPanel.CurrentStock.ArmorSpecContext, currentStock.Armor,
                                 maxCapBeforeMatch.Armor, maxCurrentCap.Armor);
            HealthHandler.SetData(CharacterLevelUpPanel.CurrentStock.HitPointsSpecContext, currentStock.InitialHitPoints,
                                  maxCapBeforeMatch.InitialHitPoints, maxCurrentCap.InitialHitPoints);

            // The Successor links follow the order Attack, Armor, Health, then SpecSuccessor. In
            // this class the sequence is advanced by the IsDone subscriptions in StartAnimation.
            AttackHandler.Successor = ArmorHandler;
            ArmorHandler.Successor = HealthHandler;
            HealthHandler.Successor = new SpecSuccessor(this, Fiber);
        }

        private void SetHeroCameraPosition(Vector3 newLocalPosition)
        {
            CharacterLevelUpPanel.SetCameraPosition(newLocalPosition);
        }

        /// <summary>
        /// This is the step after the three specs. It shows the reward popup when the level went
        /// up; otherwise it hands control to the controller's own Successor.
        /// </summary>
        private class SpecSuccessor : ISuccessor
        {
            private readonly CharacterLevelUpController _characterLevelUpCointroller;
            private readonly ScoreFiber _fiber;
            public SpecSuccessor(CharacterLevelUpController characterLevelUpCointroller, ScoreFiber fiber)
            {
                _characterLevelUpCointroller = characterLevelUpCointroller;
                _fiber = fiber;
            }

            public void Start()
            {
                if (_characterLevelUpCointroller.NewLevel > _characterLevelUpCointroller.OldLevel)
                {
                    // The popup shows the level derived from current XP rather than NewLevel,
                    // along with the XP needed for the next level. Collecting the reward goes
                    // through OnCollect.
                    MenuViewModel.Instance.Schedule(() =>
                    {
                        int level = _characterLevelUpCointroller.CharacterBalance.GetCurrentLevelByXP(_characterLevelUpCointroller.CurrentCharacterXp);
                        int xpDelta = _characterLevelUpCointroller.CharacterBalance.GetXPDeltaToNextLevel(level);
                        _characterLevelUpCointroller.CharacterLevelUpPopup.ShowReward(_characterLevelUpCointroller.Reward,
                                                                                      level,
                                                                                      _characterLevelUpCointroller.CurrentCharacterXp,
                                                                                      xpDelta,
                                                                                      _characterLevelUpCointroller.OnCollect);
                    }, 1000);
                }
                else if (_characterLevelUpCointroller.Successor != null)
                {
                    // Without a level gain no popup appears and nothing calls OnCollect, so the
                    // controller's Successor is started directly here.
                    _characterLevelUpCointroller.Successor.Start();
                }
            }
            public void Update()
            {

            }

            public ISuccessor Successor { get; set; }
        }

        protected override int Reward
        {
            // This is the gold granted per class level. StartAnimation also copies it onto the
            // panel, and SpecSuccessor passes it to the popup.
            get { return _networkManager.Client.StaticData.GoldPerClassLevel; }
        }

        [Inject] public CharacterSpecsPanel CharacterLevelUpPanel { get; set; }
        [Inject] public CharacterLevelUpPopup CharacterLevelUpPopup { get; set; }

        /// <summary>
        /// The spec sequence begins only when the intro animation raises EnableTrigger.
        /// </summary>
        public override void Start()
        {
            IsActive.Value = true; 
            _dispatcher.EnableTrigger += StartAnimation;
            // FinishAnimation also receives the first spec animation's disable event. In that case
            // it detaches itself and does nothing, because IsDone is still false. It is attached
            // again for the outro.
            _dispatcher.DisableTrigger += FinishAnimation;

            // Layer 1 is weighted in for the level-up and weighted out again in Close.
            _animator.SetLayerWeight(1, 1);
            _animator.SetTrigger("levelUpIn");
            EntitiesRepository.Instance.CurrentHero.View.PlayLevelUpAnimation();
        }

        private void StartAnimation()
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.LevelUpWinJingle);
            // Detaching here makes this a one-shot handler for the intro event.
            this._dispatcher.EnableTrigger -= this.StartAnimation;

            CharacterLevelUpPanel.Reward = _networkManager.Client.StaticData.GoldPerClassLevel;

            CharacterLevelUpPanel.Title = "Character level up!";
            CharacterLevelUpPanel.HeroCamera.enabled = true;

            // ShowSpecs shows the reward area when Reward is positive, but it is hidden again
            // straight afterwards, so the panel opens with the specs only.
            CharacterLevelUpPanel.ShowSpecs(OldLevel, NewLevel);
            CharacterLevelUpPanel.VisibleReward = false;

            // Each IsDone subscription advances the sequence. It names the next handler, arms
            // SpecAnimationFinished for that animation's disable event, and triggers the
            // animation.
            AttackHandler.IsDone.Where(v => v).Subscribe(v =>
                                                         {
                                                             _currentHandler = ArmorHandler;
                                                             _dispatcher.DisableTrigger += SpecAnimationFinished;
                                                             _animator.SetLayerWeight(3, 1);
                                                             _animator.SetTrigger("defence.in");
                                                         });
            ArmorHandler.IsDone.Where(v => v).Subscribe(v =>
                                                        {
                                                            _currentHandler = HealthHandler;
                                                            _dispatcher.DisableTrigger += SpecAnimationFinished;
                                                            _animator.SetLayerWeight(3, 1);
                                                            _animator.SetTrigger("health.in");
                                                        });
            // After health finishes, this arms FinishAnimation, triggers the outro and sets
            // IsDone. As a result, the outro's disable event closes the panel.
            HealthHandler.IsDone.Where(v => v).Subscribe(v =>
                                                         {
                                                             this._dispatcher.DisableTrigger += FinishAnimation;
                                                             this._animator.SetLayerWeight(3, 1);
                                                             this._animator.SetTrigger("levelUpOut");
                                                             this.IsDone.Value = true;
                                                         });

            // The chain starts with the attack animation, and the attack handler runs only after
            // that animation's disable event.
            _currentHandler = AttackHandler;
            _dispatcher.DisableTrigger += SpecAnimationFinished;
            _animator.SetLayerWeight(3, 1);
            _animator.SetTrigger("attack.in");

        }

        /// <summary>
        /// One-shot bridge between an animation's disable event and the handler chosen for it.
        /// </summary>
        private void SpecAnimationFinished()
        {
            _dispatcher.DisableTrigger -= SpecAnimationFinished;
            _currentHandler.Start();
        }

        private void Close()
        {
            _animator.SetLayerWeight(1, 0);
            IsActive.Value = false;
            // Hiding the panel also switches off its level-up and reward visuals through the
            // Visible setter.
            CharacterLevelUpPanel.Visible = false;
            CharacterLevelUpPanel.HeroCamera.enabled = false;
            _disaposable.Clear();
        }

        private void FinishAnimation()
        {
            _dispatcher.DisableTrigger -= FinishAnimation;
            if (IsDone.Value)
            {
                Close();
            }
        }
        /// <summary>
        /// Defers the base behaviour, which starts Successor, by a delay of 1000 on the score
        /// fiber.
        /// </summary>
        protected override void OnCollect()
        {
            Fiber.Schedule(base.OnCollect, 1000);
        }
    }
}
