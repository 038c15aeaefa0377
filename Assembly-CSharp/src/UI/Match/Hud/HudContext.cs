/*
 * Binds the in-match HUD state to the UI through EZData properties and variable contexts, and
 * connects the local hero and game-service events to the HUD widgets and handlers. The managers
 * come through the constructor, and the widget handlers come in through injected properties. The
 * calls must run in this order: InitialConfigure, then Configure with the local hero mediator,
 * which ends in InternalConfigure. OnGameStarted hooks respawn and starts the network-driven match
 * clock. OnMatchFinished hides the HUD, decides Winner and tears down the teams, timer and
 * abilities. Destroy detaches the damage and joystick handlers and stops the callbacks, crosshair,
 * timer, connection status and team panel.
 */
using QuaneRel.Heroes;
using QuaneRel.Heroes.Mediators;
using QuaneRel.InGame;
using QuaneRel.UI.Match.Hud;
using Ninject;
using UnityClient;
using UI.Match.Hud.Crosshair;
using UI.Match.Hud.Handlers;
using Match.TextCallbacks.Attack;
using Match.TextCallbacks.Loot;
using Tutorial.Match;
using UI.Match.Hud;
using UnityClient.Common;
using UnityClient.GameMatch;
using UnityClient.Heroes;
using UnityClient.Heroes.Models;
using UnityClient.Heroes.Weapons;
using UnityClient.Unsorted;
using UI;
using QuaneRel.Events.Game;
using QuaneRel.Socials;
using UnityEngine;
using UnityEngine.SceneManagement;
using UniRx;
using UI.Match.Hud.WarningIndicators;
using QuaneRel.Utils;

namespace UI.Match.Hud
{
    public class HudContext : EZData.Context, IUpdatable
    {
        private readonly string YELLOW_COLOR = "[FFFF00]";
        /// <summary>
        /// BLUE_COLOR and RED_COLOR are bare hex strings because Configure passes them through
        /// ColorUtils.HexToColor to colour the two score displays.
        /// </summary>
        private readonly string BLUE_COLOR = "80C6FFFF";
        private readonly string RED_COLOR = "FF8282FF";
        private readonly string WHITE_COLOR = "[FFFFFF]";


        /// <summary>
        /// Snapshot of the user's XP, read from the user's DbEntity when InternalConfigure runs.
        /// </summary>
        private int _initialXp;
        private Vector3 LootPos = new Vector3(-0.1f, 0.65f, -0.3f);
        private Vector3 LootScale = new Vector3(0.5f, 0.5f, 0.5f);
        private float timeToShowLoot = 0.7f;
        private readonly INetworkManager _networkManager;
        private readonly GCManager _gcManager;
        private readonly MatchManager _matchManager;
        /// <summary>
        /// Set only by Configure. Attack, the damage, respawn and match-finish handlers,
        /// InternalConfigure and Destroy all dereference it, so none of them may run before
        /// Configure.
        /// </summary>
        private LocalHeroMediator _localMediator;
        [Inject]
        public AttackCallback AttackCallback { get; set; }
        [Inject]
        public CommonCallback CommonCallback { get; set; }
        [Inject]
        public MissTargetCallback MissTargetCallback { get; set; }
        [Inject]
        public DodgeCallback DodgeCallback { get; set; }
        [Inject]
        public NoTargetCallback NoTargetCallback { get; set; }
        [Inject]
        public HitAmountCallback HitAmountCallback { get; set; }
        [Inject]
        public LootPickupCallback LootPickupCallback { get; set; }
        [Inject]
        public BuffIconManager BuffIconManager { get; set; }
        [Inject]
        public IInputController InputController { get; set; }
        [Inject]
        public HudAbilityManager AbilityManager { get; set; }
        [Inject]
        public HpStaminaBarHandler HpStaminaBarHandler { get; set; }
        [Inject]
        public HoldIndicatorContext HoldIndicator { get; set; }
        [Inject]
        public HudTutorialManager TutorialManager { get; set; }
        [Inject]
        public PauseHandler PauseHandler { get; set; }
        /// <summary>
        /// Unlike the plain injected properties, these store their value in the matching
        /// EzVariableContext field below. Injection therefore fills that context's Value, and the
        /// context is what is exposed for binding.
        /// </summary>
        [Inject]
        public MatchTimerContext MatchTimer
        {
            get { return MatchTimerEzVariableContext.Value; }
            set { MatchTimerEzVariableContext.Value = value; }
        }
        [Inject]
        public CaptureTheFlagHandler CaptureTheFlagHandler
        {
            get { return CaptureTheFlagHandlerEzVariableContext.Value; }
            set { CaptureTheFlagHandlerEzVariableContext.Value = value; }
        }
        [Inject]
        public ProtectTheKingHandler ProtectTheKingHandler
        {
            get { return ProtectTheKingHandlerEzVariableContext.Value; }
            set { ProtectTheKingHandlerEzVariableContext.Value = value; }
        }
        [Inject]
        public CTFPopupContext CTFPopup
        {
            get { return CTFPopupEzVariableContext.Value; }
            set { CTFPopupEzVariableContext.Value = value; }
        }
        [Inject]
        public DestroyNexusHandler DestroyNexusHandler { get; set; }
        [Inject]
        public ControlAreaHandler ControlAreaHandler { get; set; }
        [Inject]
        public WarningIndicatorsHandler WarningIndicatorsHandler { get; set; }
        [Inject]
        public HudTeamsContext HudTeamsContext { get; set; }
        [Inject]
        public GameModePopup GameModePopup
        {
            get { return GameModePopupEzVariableContext.Value; }
            set { GameModePopupEzVariableContext.Value = value; }
        }

        /// <summary>
        /// The variable contexts start with a null Value. Field initializers run before the
        /// constructor, so each context already exists when property injection later assigns
        /// through the setters above.
        /// </summary>
        public readonly EZData.VariableContext<CaptureTheFlagHandler> CaptureTheFlagHandlerEzVariableContext = new EZData.VariableContext<CaptureTheFlagHandler>(null);
        public readonly EZData.VariableContext<MatchTimerContext> MatchTimerEzVariableContext = new EZData.VariableContext<MatchTimerContext>(null);
        public readonly EZData.VariableContext<ProtectTheKingHandler> ProtectTheKingHandlerEzVariableContext = new EZData.VariableContext<ProtectTheKingHandler>(null);
        public readonly EZData.VariableContext<CTFPopupContext> CTFPopupEzVariableContext = new EZData.VariableContext<CTFPopupContext>(null);
        public readonly EZData.VariableContext<GameModePopup> GameModePopupEzVariableContext = new EZData.VariableContext<GameModePopup>(null);

        private readonly UniRx.CompositeDisposable _disposable = new UniRx.CompositeDisposable();

        /// <summary>
        /// Every bindable value here follows one pattern. A private EZData.Property holds the
        /// value, a public accessor returns it for bindings and OnChange handlers, and a typed
        /// wrapper reads and writes it through GetValue and SetValue.
        /// </summary>
        private readonly EZData.Property<string> _privateNameProperty = new EZData.Property<string>();
        public EZData.Property<string> NameProperty
        {
            get
            {
                return _privateNameProperty;
            }
        }
        public string Name
        {
            get
            {
                return NameProperty.GetValue();
            }
            set
            {
                NameProperty.SetValue(value, false);
            }
        }

        /// <summary>
        /// Holds the GameModeCommon value of the current game, cast to int by Configure.
        /// </summary>
        private readonly EZData.Property<int> _privateGameTypeProperty = new EZData.Property<int>();
        public EZData.Property<int> GameTypeProperty
        {
            get
            {
                return _privateGameTypeProperty;
            }
        }
        public int GameType
        {
            get
            {
                return GameTypeProperty.GetValue();
            }
            set
            {
                // Every assignment is logged, including one that repeats the current value.
                Debug.LogFormat("[HudContext] - GameType: {0}!!!!", value);
                GameTypeProperty.SetValue(value, false);
            }
        }

        private readonly EZData.Property<bool> _privateAttackButtonVisibleProperty = new EZData.Property<bool>();
        public EZData.Property<bool> AttackButtonVisibleProperty
        {
            get
            {
                return _privateAttackButtonVisibleProperty;
            }
        }
        public bool AttackButtonVisible
        {
            get
            {
                return AttackButtonVisibleProperty.GetValue();
            }
            set
            {
                AttackButtonVisibleProperty.SetValue(value, false);
            }
        }

        private readonly EZData.Property<bool> _privateVisibleProperty = new EZData.Property<bool>();
        public EZData.Property<bool> VisibleProperty
        {
            get
            {
                return _privateVisibleProperty;
            }
        }
        public bool Visible
        {
            get
            {
                return VisibleProperty.GetValue();
            }
            set
            {
                VisibleProperty.SetValue(value, false);
            }
        }

        private readonly EZData.Property<bool> _privateCommonElementsVisibleProperty = new EZData.Property<bool>();
        public EZData.Property<bool> CommonElementsVisibleProperty
        {
            get
            {
                return _privateCommonElementsVisibleProperty;
            }
        }
        public bool CommonElementsVisible
        {
            get
            {
                return CommonElementsVisibleProperty.GetValue();
            }
            set
            {
                CommonElementsVisibleProperty.SetValue(value, false);
            }
        }

        /// <summary>
        /// After InternalConfigure subscribes ShowJoystik_OnChange, each change here is pushed to
        /// JoystickArea.
        /// </summary>
        private readonly EZData.Property<bool> _privateShowJoystikProperty = new EZData.Property<bool>();
        public EZData.Property<bool> ShowJoystikProperty
        {
            get
            {
                return _privateShowJoystikProperty;
            }
        }
        public bool ShowJoystik
        {
            get
            {
                return ShowJoystikProperty.GetValue();
            }
            set
            {
                ShowJoystikProperty.SetValue(value, false);
            }
        }

        /// <summary>
        /// Configure fills this through InternalConfigure with the weapon texture for the local
        /// hero's class id.
        /// </summary>
        private readonly EZData.Property<Texture2D> _privateAttackBtnIconProperty = new EZData.Property<Texture2D>();
        public EZData.Property<Texture2D> AttackBtnIconProperty
        {
            get
            {
                return _privateAttackBtnIconProperty;
            }
        }
        public Texture2D AttackBtnIcon
        {
            get
            {
                return AttackBtnIconProperty.GetValue();
            }
            set
            {
                AttackBtnIconProperty.SetValue(value, false);
            }
        }

        private readonly EZData.Property<bool> _privateHideByTutorialProperty = new EZData.Property<bool>();
        public EZData.Property<bool> HideByTutorialProperty
        {
            get
            {
                return _privateHideByTutorialProperty;
            }
        }
        public bool HideByTutorial
        {
            get
            {
                return HideByTutorialProperty.GetValue();
            }
            set
            {
                HideByTutorialProperty.SetValue(value, false);
            }
        }

        private readonly EZData.Property<string> _privateTipTextProperty = new EZData.Property<string>();
        public EZData.Property<string> TipTextProperty
        {
            get
            {
                return _privateTipTextProperty;
            }
        }
        public string TipText
        {
            get
            {
                return TipTextProperty.GetValue();
            }
            set
            {
                TipTextProperty.SetValue(value, false);
            }
        }

        private readonly EZData.Property<bool> _privateTipVisibleProperty = new EZData.Property<bool>();
        public EZData.Property<bool> TipVisibleProperty
        {
            get
            {
                return _privateTipVisibleProperty;
            }
        }
        public bool TipVisible
        {
            get
            {
                return TipVisibleProperty.GetValue();
            }
            set
            {
                TipVisibleProperty.SetValue(value, false);
            }
        }

        /// <summary>
        /// Both scores are reset to 0 in Configure. In flag mode the score properties themselves
        /// are handed to CaptureTheFlagHandler.
        /// </summary>
        private readonly EZData.Property<int> _privateFriendlyTeamScoreProperty = new EZData.Property<int>();
        public EZData.Property<int> FriendlyTeamScoreProperty
        {
            get
            {
                return _privateFriendlyTeamScoreProperty;
            }
        }
        public int FriendlyTeamScore
        {
            get
            {
                return FriendlyTeamScoreProperty.GetValue();
            }
            set
            {
                FriendlyTeamScoreProperty.SetValue(value, false);
            }
        }

        private readonly EZData.Property<int> _privateOpponentTeamScoreProperty = new EZData.Property<int>();
        public EZData.Property<int> OpponentTeamScoreProperty
        {
            get
            {
                return _privateOpponentTeamScoreProperty;
            }
        }
        public int OpponentTeamScore
        {
            get
            {
                return OpponentTeamScoreProperty.GetValue();
            }
            set
            {
                OpponentTeamScoreProperty.SetValue(value, false);
            }
        }

        /// <summary>
        /// Chosen in Configure from the local hero's team id, so the two score colours are always
        /// opposite.
        /// </summary>
        private readonly EZData.Property<Color> _privateFriendlyTeamScoreColorProperty = new EZData.Property<Color>();
        public EZData.Property<Color> FriendlyTeamScoreColorProperty
        {
            get
            {
                return _privateFriendlyTeamScoreColorProperty;
            }
        }
        public Color FriendlyTeamScoreColor
        {
            get
            {
                return FriendlyTeamScoreColorProperty.GetValue();
            }
            set
            {
                FriendlyTeamScoreColorProperty.SetValue(value, false);
            }
        }

        private readonly EZData.Property<Color> _privateOpponentTeamScoreColorProperty = new EZData.Property<Color>();
        public EZData.Property<Color> OpponentTeamScoreColorProperty
        {
            get
            {
                return _privateOpponentTeamScoreColorProperty;
            }
        }
        public Color OpponentTeamScoreColor
        {
            get
            {
                return OpponentTeamScoreColorProperty.GetValue();
            }
            set
            {
                OpponentTeamScoreColorProperty.SetValue(value, false);
            }
        }

        /// <summary>
        /// Written only in OnMatchFinished. A tie, for example 2 to 2, makes it false.
        /// </summary>
        private readonly EZData.Property<bool> _privateWinnerProperty = new EZData.Property<bool>();
        public EZData.Property<bool> WinnerProperty
        {
            get
            {
                return _privateWinnerProperty;
            }
        }
        public bool Winner
        {
            get
            {
                return WinnerProperty.GetValue();
            }
            set
            {
                WinnerProperty.SetValue(value, false);
            }
        }

        /// <summary>
        /// Configure hands the value held here at that moment to MatchTimer. The Animator must
        /// therefore be assigned before Configure, or the timer keeps the earlier value.
        /// </summary>
        private readonly EZData.Property<Animator> _privateAnimatorProperty = new EZData.Property<Animator>();
        public EZData.Property<Animator> AnimatorProperty
        {
            get
            {
                return _privateAnimatorProperty;
            }
        }
        public Animator Animator
        {
            get
            {
                return AnimatorProperty.GetValue();
            }
            set
            {
                AnimatorProperty.SetValue(value, false);
            }
        }

        /// <summary>
        /// Started in Configure and stopped in Destroy.
        /// </summary>
        [Inject]
        public ConnectionStatusContext ConnectionStatus
        {
            get { return ConnectionStatusEzVariableContext.Value; }
            set { ConnectionStatusEzVariableContext.Value = value; }
        }
        public readonly EZData.VariableContext<ConnectionStatusContext> ConnectionStatusEzVariableContext = new EZData.VariableContext<ConnectionStatusContext>(null);


        private readonly EZData.Property<bool> _privatePauseButtonVisibleProperty = new EZData.Property<bool>();
        public EZData.Property<bool> PauseButtonVisibleProperty
        {
            get
            {
                return _privatePauseButtonVisibleProperty;
            }
        }
        public bool PauseButtonVisible {
            get
            {
                return PauseButtonVisibleProperty.GetValue();
            }
            set
            {
                PauseButtonVisibleProperty.SetValue(value, false);
            }
        }

        /// <summary>
        /// Only stores the managers. Handlers and contexts arrive later through property injection,
        /// so nothing else is usable until injection and the configure calls have run.
        /// </summary>
        public HudContext(INetworkManager networkManager, MatchManager matchManager, GCManager gcManager)
        {
            _networkManager = networkManager;
            _gcManager = gcManager;
            _matchManager = matchManager;
        }

        /// <summary>
        /// Damage feedback is shown only for positive damage, while the local hero is alive, and
        /// when there is an attacker that still has a transform. A zero-damage hit or a hit on a dead hero shows
        /// nothing.
        /// </summary>
        private void localHero_OnDamaged(IAttacker attacker, int damage, float chargeK, int abilityId = -1)
        {
            if (damage > 0 && !_localMediator.Hero.IsDead.Value && attacker != null && attacker.Transform != null)
            {
                // The charge factor is kept within 0.1 to 1. For example, 0 becomes 0.1, 1.5
                // becomes 1 and 0.6 stays 0.6. The last argument is true for attackers that are
                // not melee.
                float chargeKK = Mathf.Clamp(chargeK, 0.1f, 1f);
                UIDamageManager.instance.OnDamage(attacker.Transform.ToUnityTransform(), chargeKK, !attacker.Melee);
            }
        }

        public void Pause()
        {
            // The UI parameter is set before the "pause" event is registered, so the event is
            // recorded under Match_pause. Only then is the pause panel shown.
            FuseboxxManager.Instance.EventHadnler.SetCurrentParameter(UIParameter.Match_pause);
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("pause");
            PauseHandler.Visible = true;
        }

        public void Attack()
        {
            // Attack presses are ignored while the local hero is using an ability.
            if (_localMediator.Hero.AbilityHandler.UsingAbility.Value)
                return;
 
            InputController.Attack();

        }

        /// <summary>
        /// Runs once per frame through the EveryUpdate subscription made in InitialConfigure. It
        /// advances the queued attack texts and the hit-amount display.
        /// </summary>
        public void Update()
        {
            AttackCallback.TextCallbackQueue.Update();
            HitAmountCallback.Update();
        }

        /// <summary>
        /// Subscribes to game start and match end once and runs Update every frame. Nothing in this
        /// class unsubscribes, so calling this twice would double the handlers.
        /// </summary>
        public void InitialConfigure()
        {
            PauseHandler.Configure();
            AbilityManager.Configure();
            _networkManager.Client.GameService.OnGameStarted += OnGameStarted;
            _networkManager.Client.GameService.OnMatchFinished += OnMatchFinished;
            Observable.EveryUpdate().Subscribe(_ => Update());
		}

		/// <summary>
		/// Expects InitialConfigure to have run and the game service's CurrentGame to be set. The
		/// shared widgets and both text callbacks are prepared first. Then only the handler for the
		/// current mode is configured. For a mode that is none of flag, Ptk, CastleDefense or
		/// ControlArea, no mode handler is configured.
		/// </summary>
		public void Configure(LocalHeroMediator localMediator)
        {            
			_localMediator = localMediator;
            UIDamageManager.instance.Initialize();
            GameModePopup.Configure();
            ConnectionStatus.Start();
            HudTeamsContext.Configure();

            AttackCallback.Configure(_localMediator.Hero);
            // CommonCallback gets both mode handlers whatever the current mode is.
            CommonCallback.Configure(_matchManager, CaptureTheFlagHandler, ProtectTheKingHandler);
            GameModeCommon currentGameMode = _networkManager.Client.GameService.CurrentGame.GameType.ToCommon();

            if(currentGameMode == GameModeCommon.Flag)
            {
                CaptureTheFlagHandler.Configure(_localMediator.Hero, FriendlyTeamScoreProperty, OpponentTeamScoreProperty);
            }
            if(currentGameMode == GameModeCommon.Ptk)
            {
                ProtectTheKingHandler.Configure();
            }
            if(currentGameMode == GameModeCommon.CastleDefense)
            {
                DestroyNexusHandler.Configure(this, _localMediator.Hero);
            }
            if(currentGameMode == GameModeCommon.ControlArea)
            {
                ControlAreaHandler.Configure(_localMediator.Hero);
            }

            // GameType is assigned after the mode handlers are set up.
            GameType = (int)currentGameMode;
            FriendlyTeamScore = 0;
            OpponentTeamScore = 0;

            // Team id 1 shows its own score in blue and the opponents in red. Any other team id,
            // for example 2, swaps them.
            FriendlyTeamScoreColor = localMediator.Hero.TeamId == 1 ? ColorUtils.HexToColor(BLUE_COLOR) : ColorUtils.HexToColor(RED_COLOR);
            OpponentTeamScoreColor = localMediator.Hero.TeamId == 1 ? ColorUtils.HexToColor(RED_COLOR) : ColorUtils.HexToColor(BLUE_COLOR);
            MatchTimer.SetAnimator(Animator);

            // InternalConfigure is called last because it reads the _localMediator that was set at
            // the top of this method.
            InternalConfigure();
		}

        /// <summary>
        /// The respawn hook is added on game start and removed on match finish, so each match adds
        /// it once. The match clock starts with the match.
        /// </summary>
        private void OnGameStarted()
        {          
            _localMediator.Hero.OnRespawned += localHero_OnRespawned;
            MatchTimer.StartMatchTimerUsingNetworkManager();
        }

        private void localHero_OnRespawned()
        {
            // Recentres the crosshair and shows the HUD again; the HUD is hidden at match end.
            ComplexCrosshairHandler.Instance.ResetPosition();
            Visible = true;
        }

        private void OnMatchFinished()
        {
            Visible = false;
            // Winner is computed before the team panel and timer are torn down, so it uses the
            // scores as they stood at the end.
            Winner = FriendlyTeamScore > OpponentTeamScore;
            HudTeamsContext.Destroy();
            // Detaching here pairs with OnGameStarted, so a later match adds the respawn handler
            // only once.
            _localMediator.Hero.OnRespawned -= localHero_OnRespawned;
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("Match_end");
            // Clears the end-of-timer animation flag on the HUD's Animator. MatchTimer.Clear then
            // does the same on the animator it was given.
            Animator.SetBool("end_matchtimer", false);
            AudioManager.Instance.PlayBattleSound(BattleSound.Battle.GameIsOverVO, true);
            MatchTimer.Clear();
            AbilityManager.Destroy();
            ComplexCrosshairHandler.Instance.Reset();
        }

        /// <summary>
        /// Ties the damage indicator, buff icons, crosshair, HP and stamina bar and hold indicator
        /// to the local hero. It also subscribes the damage handler that Destroy later removes.
        /// </summary>
        private void InternalConfigure()
        {
            UIDamageManager.instance.target = _localMediator.Hero.Transform.ToUnityTransform();

            _localMediator.Hero.OnDamaged += localHero_OnDamaged;
            BuffIconManager.SetOwner(_localMediator.Hero);
            ComplexCrosshairHandler.Instance.Configure(_localMediator);
            HpStaminaBarHandler.SetOwner(_localMediator.Hero);
            HoldIndicator.SetOwner(_localMediator.Hero);

            AttackBtnIcon = TextureLoader.LoadWeaponTextureByHeroName(_localMediator.Hero.Info.Character.ClassId);
            _initialXp = _networkManager.Client.User.DbEntity.XP;

            // Falls back to the localized STUB_NICKNAME text when the nickname is null or empty.
            Name = !string.IsNullOrEmpty(_networkManager.Client.User.DbEntity.Nickname) ? _networkManager.Client.User.DbEntity.Nickname : Language.Get("STUB_NICKNAME", "localization");
            // Destroy removes this handler. Running Configure twice without Destroy in between
            // would attach it twice.
            ShowJoystikProperty.OnChange += ShowJoystik_OnChange;
        }

        private void ShowJoystik_OnChange()
        {
            // Reads the new value through the wrapper property, so the joystick always matches
            // ShowJoystik.
            JoystickArea.singleton.SetJoystickVisibility(ShowJoystik);
        }

        /// <summary>
        /// Only _localMediator.Hero is null-checked. _localMediator itself must have been set by
        /// Configure.
        /// </summary>
        public void Destroy()
        {
            CTFPopup.Clear();
            ShowJoystikProperty.OnChange -= ShowJoystik_OnChange;

            CommonCallback.Destroy();
            AttackCallback.Destroy();
            ComplexCrosshairHandler.Instance.Destroy();
            // The damage handler is removed only while the hero still exists. A null hero has no
            // handler left to detach.
            if (_localMediator.Hero != null)
            {
                _localMediator.Hero.OnDamaged -= localHero_OnDamaged;
            }

            MatchTimer.Clear();
            ConnectionStatus.Stop();
            HudTeamsContext.Destroy();

            _disposable.Dispose();
        }
    }
}
