/*
 * Holds the client-side state of one hero in a match and relays its game events to subscribers.
 * Configure binds the hero to a room actor, hands the hero to its injected handlers and sets up
 * the speed limits, so it has to run after injection and before anything reads actor-backed
 * properties. Speed limits are kept in two scales: stored normal and blocking values are unscaled,
 * while MaxSpeed and MaxSpeedBack are multiplied by a factor of 100. Blocking, Respawn, Die and
 * ConfigureSpeed each rewrite MaxSpeed, so the last of them called decides the current limit. Most
 * other members re-raise .NET events or expose reactive properties that other systems push values
 * into and observe.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon.LoadBalancing;
using Ninject;
using Logic.Heroes.Models;
using QuaneRel.Client;
using QuaneRel.Common;
using QuaneRel.InGame;
using QuaneRel.Shared;
using UniRx;
using Uniject;
using UnityClient.AbilitySystem.Abilities;
using UnityClient.AbilitySystem.Buffs;
using UnityClient.AudioSystem.Surface;
using UnityClient.Common;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.GameMatch.TrackingSystem;
using UnityClient.MeleeSystem;
using UnityClient.Unsorted;
using UnityEngine;

namespace UnityClient.Heroes.Models
{
    public class Hero : 
        IAttacker, 
        IDamagable, 
        ITrackable, 
        IAimable,
        ITransformable,
        ISurfaceInteractor
    {
        #region fields
        private string _playerName;
        public readonly ReactiveProperty<MoveType> MovementType = new ReactiveProperty<MoveType>();
        public event Action<MoveType> OnMoveTypeChanged;
        
        /// <summary>
        /// Multiplier from configured speeds to the scale used by MaxSpeed and MaxSpeedBack. With a
        /// configured speed of 3, the limit becomes 300.
        /// </summary>
        private const float _TO_UNITY_VALUE = 100f;

        private const string _DEFAULT_USER_NAME_KEY = "DEFAULT_USER_NAME";
        private const string _LOCALISATION_SHEET = "localization";

        /// <summary>
        /// Picks the movement type from the speed. A speed strictly between 0.2 and 1 gives Step, a
        /// speed of 0.2 or less (negatives included) gives Idle, and 1 or more gives Run. For
        /// example, 0.5 gives Step, 0.2 gives Idle and 1.0 gives Run. MovementType is set before
        /// UnitySpeed, so observers of the type fire first.
        /// </summary>
        internal void ChangeUnitySpeed(float speed)
        {
            if (speed > 0.2f && speed < 1)
            {
                MovementType.Value = MoveType.Step;
            }
            else if (speed < 1)
            {
                MovementType.Value = MoveType.Idle;
            }
            else
            {
                MovementType.Value = MoveType.Run;
            }
            
            UnitySpeed.Value = speed;
        }
        #endregion

        #region speed
        public ReactiveProperty<float> UnitySpeed = new ReactiveProperty<float>();
        public float JumpSpeed { get; set; }
        public float AdditionalSpeedK { get; set; }
        public float MaxSpeed {get; set;}
        public float OrignMaxSpeed {get; set;}
        internal float MaxSpeedBack {get; set;}
        
        private float _normalMaxSpeed;
        private float _blockingMaxSpeed;

        private float _normalMaxSpeedBack;
        private float _blockingMaxSpeedBack;

        /// <summary>
        /// Fraction of the unscaled max speed used for both blocking speeds.
        /// </summary>
        private const float BLOCKING_COEFIFICIENT = .25f;

        #endregion
        #region hp
        private int _initialHp;
        #endregion
        #region properties
        #region public
        public int InitialHP { get { return _initialHp; } }
        public bool Friendly { get; internal set; }
        public bool Melee { get { return Actor.Info.Character.Class.Melee; } }
        public WeightType WeightType { get; internal set; }
        public float InitialActorSpeed { get; private set; }
        /// <summary>
        /// Starts false. Nothing in this class changes it, so other code sets and observes it.
        /// </summary>
        public ReactiveProperty<bool> King = new ReactiveProperty<bool>(false);
        #endregion
        #endregion
        #region methods
        /// <summary>
        /// Records only the first positive value. Once InitialActorSpeed is above zero, later calls
        /// are ignored. Respawn calls this with the current MaxSpeed, so the value recorded is
        /// whatever MaxSpeed was when the first call arrived.
        /// </summary>
        public void SetInitialActorSpeed(float initialActorSpeed)
        {
            if (this.InitialActorSpeed <= 0)
            {
                this.InitialActorSpeed = initialActorSpeed;
            }
        }
        #endregion
        #region inject
        [Inject]
        public AbilityHandler AbilityHandler { get; set; }
        [Inject]
        public BuffHandler BuffHandler { get; set; }
        [Inject]
        public LocalStatisticHandler StatisticHandler { get; set; }
        [Inject]
        public AttackHandler AttackHandler { get; set; }
        [Inject]
        public AttackPowerHandler AttackPowerHandler { get; set; }
        [Inject]
        public FlagHandler FlagHandler { get; set; }


        public bool EnoughStamina { get { return true; } }
        #endregion
        #region other
        internal void SetInitialHp(int initialHp)
        {
            _initialHp = initialHp;
        }
        #endregion
        #region GameMatch.ShootSystem.IAimable imp
        public QuaneRelRoomActor Actor { get; private set; }
        #endregion
        #region public methods
        /// <summary>
        /// Must run after the [Inject] properties are filled, because it calls all four handlers.
        /// Actor is assigned before the handlers receive the hero. The jump speed is reset to 0
        /// here.
        /// </summary>
        public void Configure(QuaneRelRoomActor actor)
        {
            Actor = actor;

            AbilityHandler.SetOwner(this);
            BuffHandler.SetOwner(this);
            StatisticHandler.Configure(this);
            FlagHandler.SetOwner(this);

            // Uses the actor's max speed as the unscaled base, so a value of 5 yields MaxSpeed
            // 500.
            ConfigureSpeed(actor.MaxSpeed ,0);
        }
        #endregion
        #region strikes
        public event Action<int, bool> OnNewStrike;

        public void StartNewStrike(int strikeNumber, bool chargeAttack)
        {
            if (OnNewStrike != null)
            {
                OnNewStrike(strikeNumber, chargeAttack);
            }
        }

        public event Action<IHitReceiver> OnHit;

        public void Hit(IHitReceiver receiver)
        {
            if (OnHit != null)
            {
                OnHit(receiver);
            }
        }
        #endregion
        #region GameMatch.ShootSystem.IAimable implementation
        public Uniject.ITransform Transform { get; internal set; }
        public Vector3 Position { get { return Transform.Position; } }

        public Uniject.ITransform ShootPoint { get; set; }

        public IShootManager ShootManager { get; set; }
        
        public Vector3 ForwardDirection { get { return Transform.ForwardDirection; } }
        
        public bool VisibleInCamera { get; set; }
        
        /// <summary>
        /// Casts Actor to Player, so the actor must be a Player or an InvalidCastException is
        /// thrown. It throws a NullReferenceException before Configure has run.
        /// </summary>
        public int ActorId { get { return ((Player)Actor).ID; } }

        public Vector3 FlagPosition { get; set; }

        private ReactiveProperty<MeleeSystem.AimZone> _underSightAimZone = new ReactiveProperty<MeleeSystem.AimZone>();
        public ReactiveProperty<MeleeSystem.AimZone> UnderSightAimZone {
            get{
                return _underSightAimZone;
            }
        }
        
        public IAimable CurrentTarget { get; set; }
        public IAttacker CurrentAttacker { get; set; }

        /// <summary>
        /// Like the other Actor-backed properties (Melee, Country, ChargeK, MaxHp), this needs
        /// Configure to have set Actor.
        /// </summary>
        public byte TeamId { get { return Actor.TeamId; } }
        public virtual bool IsLocal { get { return ((Player)Actor).IsLocal; } }

        public event Action OnAttackBlocked;

        public void AttackBlocked()
        {
            if (OnAttackBlocked != null)
            {
                OnAttackBlocked();
            }
        }
        #endregion
        #region public
        #region hp & damage
        private readonly ReactiveProperty<int> _hp = new ReactiveProperty<int>();
        public ReactiveProperty<int> Hp
        {
            get { return _hp; }
        }

        public event Action<IAttacker, int, float, int> OnDamaged;

        /// <summary>
        /// Only logs and re-raises the event. Hp is not changed here, so subscribers are
        /// responsible for applying the damage. In the log, slot 0 is the attacker name, 1 the
        /// damage, 2 the charge factor and 3 this hero's name.
        /// </summary>
        public void HandleDamage(IAttacker attacker, int damage, float chargeK, int abilityId)
        {
            Debug.LogFormat("<color=red>[AbstractHeroController] hero_OnDamaged : {0} has attack {3}, chargeK: {2},damage: {1}</color>", attacker != null ? attacker.PlayerName : null, damage, chargeK, _playerName);

            if (OnDamaged != null)
            {
                OnDamaged(attacker, damage, chargeK, abilityId);
            }
        }

        public event Action<HeroBattleStats> OnBattleStatsUpdated;

        public void HandleBattleStatsUpdate(HeroBattleStats stats)
        {
            if (OnBattleStatsUpdated != null)
            {
                OnBattleStatsUpdated(stats);
            }
        }

        public event Action OnRespawned;

        /// <summary>
        /// The transform data is used only in the log message. Speed goes back to the unscaled
        /// normal speed times 100 regardless of Blocking, and the extra speed factor is reset to 1.
        /// ForceNotify makes IsDead subscribers fire even when the value was already false. After
        /// that the tracker type and then OnRespawned are raised.
        /// </summary>
        internal void Respawn(TransformData transformData)
        {
            SetInitialActorSpeed(MaxSpeed);

            Velocity = 0f;
            MaxSpeed = _normalMaxSpeed * _TO_UNITY_VALUE;
            AdditionalSpeedK = 1f;
            IsDead.SetValueAndForceNotify(false);

            if (OnTrackerTypeChanged != null)
            {
                OnTrackerTypeChanged.Invoke(TrackerType.HeroAlive);
            }

            if (OnRespawned != null)
            {
                OnRespawned();
            }

            SimpleLogger.Logger.Log<Hero>("Actor id = " + this.ActorId + ": Respawn at point " + transformData, false);
        }

        public void HandleDamage(IAttacker attacker)
        {
            
        }
        public bool Stunned { get;set; }
        public bool AttackStunned { get;set; }
        public bool CastStunned { get;set;}
        public bool MovementStunned { get; set; }
        #endregion

        #region Death
        private readonly ReactiveProperty<bool> _isDead = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> IsDead { get { return _isDead; } }

        /// <summary>
        /// Repeated calls do nothing while IsDead is true. Velocity, MaxSpeed and Hp are zeroed
        /// before IsDead is pushed, so IsDead observers already see a stopped hero with 0 hp.
        /// </summary>
        internal void Die()
        {
            if (IsDead.Value)
            {
                return;
            }

            Velocity = 0f;
            MaxSpeed = 0f;
            Hp.Value = 0;

            IsDead.SetValueAndForceNotify(true);

            if (OnTrackerTypeChanged != null)
            {
                OnTrackerTypeChanged.Invoke(TrackerType.HeroDead);
            }
        }

        public event Action<IAttacker, int> OnKilledBySomeoneAbility;

        internal void KilledBySomeoneAbility(IAttacker attacker, int abilId)
        {
            if (OnKilledBySomeoneAbility != null)
            {
                OnKilledBySomeoneAbility(attacker, abilId);
            }
        }

        public event Action<IAttacker> OnKilledBySomeone;

        internal void KilledBySomeone(IAttacker attacker)
        {
            if (OnKilledBySomeone != null)
            {
                OnKilledBySomeone(attacker);
            }
        }
        #endregion
        #endregion

        #region movement
        public ISubject<float> Move = new Subject<float>();
        public ISubject<IAimable> NearestTarget = new Subject<IAimable>();
        public ISubject<float> Jump = new Subject<float>();
        public ISubject<bool> MegaJump = new Subject<bool>();
        public ISubject<bool> Push = new Subject<bool>();

        public ISubject<int> Rotate180Deg = new Subject<int>();
        /// <summary>
        /// Starts true, so a fresh hero can be targeted until something sets it false.
        /// </summary>
        private readonly ReactiveProperty<bool> _canBeTargeted = new ReactiveProperty<bool>(true);
        public ReactiveProperty<bool> CanBeTargeted
        {
            get
            {
                return _canBeTargeted;
            }
        }

        public float Velocity { get; internal set; }

        public float Rotation01 { get; set; }

        public float MoveY { get; set; }

        public string Country { get { return Actor.Info.User.Country; } }

        public PublicCharacterInfo Info { get; internal set; }

        public string PlayerName
        {
            get
            {
                return _playerName;
            }
            // A null or empty name is replaced with the localized default. Stats.Nick is assigned
            // the value exactly as passed, so it can be null or empty while PlayerName holds the
            // default. StatisticHandler must be injected before this setter runs.
            internal set
            {
                _playerName = !string.IsNullOrEmpty(value) ? value : Language.Get(_DEFAULT_USER_NAME_KEY, _LOCALISATION_SHEET);
                StatisticHandler.Stats.Nick = value;
            }
        }

        public int CharacterClassId { get; internal set; }

        public event Action<TrackerType> OnTrackerTypeChanged;
        #endregion
        #region public flags
        public bool Blocking { 
            get
            {
                return _blocking;
            }
            // When unblocked, the limits go back to the normal speeds times 100; a normal speed of
            // 5 gives MaxSpeed 500 and MaxSpeedBack 250. When blocking, the stored blocking speeds
            // are assigned as they are, with no multiplier.
            internal set
            {
                _blocking = value;

                MaxSpeed = !_blocking ? _normalMaxSpeed * _TO_UNITY_VALUE : _blockingMaxSpeed;
                MaxSpeedBack = !_blocking ? _normalMaxSpeedBack * _TO_UNITY_VALUE : _blockingMaxSpeedBack;
            } 
        }
        #endregion
        #region private
        private bool _blocking;

        private IDictionary<int, ComplexAbilitySettings> _abilitySettings;
        internal IDictionary<int, ComplexAbilitySettings> AbilitySettings
        {
            get { return this._abilitySettings; }
            set
            {
                this._abilitySettings = value;
            }
        }
        #endregion

        #region implement ISurfaceInteractor
        internal Action<SurfaceType> OnSurfaceTypeChanged;
        private SurfaceType _prevSurfaceType;

        /// <summary>
        /// Fires only when the surface differs from the last one seen. The first tracked value is
        /// the enum default, so a first call with that default value raises nothing.
        /// </summary>
        public void InteractWithSurface(SurfaceType surfaceType)
        {
            if (_prevSurfaceType != surfaceType)
            {
                _prevSurfaceType = surfaceType;
                if (OnSurfaceTypeChanged != null)
                {
                    OnSurfaceTypeChanged(surfaceType);
                }
            }
        }

        public event Action OnDestroyed;

        /// <summary>
        /// The ability handler is torn down before OnDestroyed subscribers run.
        /// </summary>
        internal void Destroy()
        {
            AbilityHandler.Destroy();

            if (OnDestroyed != null)
            {
                OnDestroyed();
            }
        }
        #endregion

        /// <summary>
        /// Worked example for maxSpeed 5: MaxSpeed 500, OrignMaxSpeed 500, normal speed 5, normal
        /// back speed 2.5, MaxSpeedBack 250, and blocking speeds 1.25 forward and back.
        /// </summary>
        public void ConfigureSpeed(float maxSpeed, float initialJumpSpeed)
        {
            // Only MaxSpeed, OrignMaxSpeed and MaxSpeedBack are scaled by _TO_UNITY_VALUE. The
            // stored normal and blocking speeds keep the unscaled value.
            MaxSpeed = maxSpeed * _TO_UNITY_VALUE;
            // In this class only ConfigureSpeed writes OrignMaxSpeed, so Blocking, Respawn and Die
            // leave it at the configured scaled value.
            OrignMaxSpeed = MaxSpeed;

            _normalMaxSpeed = maxSpeed;
            _normalMaxSpeedBack = maxSpeed / 2;

            MaxSpeedBack = MaxSpeed / 2;
            
            _blockingMaxSpeed = maxSpeed * BLOCKING_COEFIFICIENT;
            _blockingMaxSpeedBack = maxSpeed * BLOCKING_COEFIFICIENT;
            
            JumpSpeed = initialJumpSpeed;
            Debug.LogFormat("<color=yellow> [Hero] ctor - maxSpeed: {0}, Actor: {1}</color>", maxSpeed, "s");
        }
        #region agility
        public float ChargeK { get { return Actor.PreparingAttackChargeK; } }
        public int MaxHp { get { return Actor.MaxHP; } }
        #endregion

        #region public properties
        /// <summary>
        /// Starts false. The shown class never sets it.
        /// </summary>
        public ReactiveProperty<bool> CanUseAbilities = new ReactiveProperty<bool>();
        #endregion
        #region implementation
        #region ctor
        public Hero(float maxSpeed, float initialJumpSpeed)
        {
        }
        #endregion
        #endregion
        #region impl
        public readonly ReactiveProperty<int> MaxMana = new ReactiveProperty<int>();
        public readonly ReactiveProperty<int> ManaCurrent = new ReactiveProperty<int>();
        public readonly ReactiveProperty<int> ManaRegen = new ReactiveProperty<int>();

        public readonly ISubject<bool> ResetSpeed = new Subject<bool>();
        public readonly ISubject<bool> ResetRotation = new Subject<bool>();
        HeroHealthPointUpdateController _heroHPUpdateController;
        #endregion

        /// <summary>
        /// Owns the lifetime of the health update controller. Turning regen on creates a controller
        /// once and reuses it on later calls. Turning it off stops the controller and drops it, so
        /// the next enable builds a fresh one for the current Actor.
        /// </summary>
        public void CheckHPUpdateControllerStatus(bool isRegen)
        {
            if (isRegen)
            {
                if (_heroHPUpdateController == null)
                {
                    _heroHPUpdateController = HeroHealthPointUpdateController.Create(this.Actor, this);
                }
            }
            else
            {
                if (_heroHPUpdateController != null)
                {
                    _heroHPUpdateController.Stop();
                    _heroHPUpdateController = null;
                }
            }
        }

        /// <summary>
        /// Only pauses or resumes an existing controller and never creates one. If
        /// CheckHPUpdateControllerStatus has not created it yet, both branches do nothing. The
        /// IsActive checks keep Start and Stop from being called twice in a row.
        /// </summary>
        public void CheckHPUpdateControllerUpdate(bool isRegen)
        {
            if (isRegen)
            {
                if (_heroHPUpdateController != null && !_heroHPUpdateController.IsActive)
                {
                    _heroHPUpdateController.Start();
                }
            }
            else
            {
                if (_heroHPUpdateController != null && _heroHPUpdateController.IsActive)
                {
                    _heroHPUpdateController.Stop();
                }
            }
        }
    }
}
