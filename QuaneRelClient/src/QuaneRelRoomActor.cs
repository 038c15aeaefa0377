/*
 * Client-side mirror of one player actor in a room, kept up to date from two server inputs: cached
 * actor properties and per-actor game events. CacheProperties copies each received property into a
 * backing field and raises that property's change event. TryHandleEvent turns game events into
 * state changes and typed events, and passes unknown codes to the buffs manager. Three stopwatches
 * let getters extrapolate between updates: hit points grow by regen since the last non-regen
 * change, position moves by velocity since the last Move, and charge grows since attack
 * preparation began. HandleUpdate compares the extrapolated hit points with the last reported
 * value and raises a regen change when they differ.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using SlimMath;
using QuaneRel.Client.Serialization;
using QuaneRel.Common;
using QuaneRel.Db.Model;
using QuaneRel.Db.Model.AbilitySettings;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.EffectSettings.CustomEvents;
using QuaneRel.Shared;
using QuaneRel.Events.Game;
using QuaneRel.InGame;
using QuaneRel.Operations.Game;

namespace QuaneRel.Client
{
    /// <summary>
    /// Both despawn flags start true, so an actor counts as absent until a Spawned state event
    /// arrives.
    /// </summary>
    public class QuaneRelRoomActor : Player
    {
        private byte _teamId;
        private TransformData _transformData;
        private SlimVector3 _velocity;
        private int _hitPoints;
        private bool _isInvisible;
        private int _shieldHitPoints;
        private byte _loadingPercent;
        private int _earnedUserXP;
        private int _earnedCharacterXP;
        private int _maxHP;
        private float _hpRegen;
        private int _maxChargeTime;
        private int _manaCurrent;
        private int _maxMana;
        private int _manaRegen;
        private PublicCharacterInfo _info;
        private byte _actorType;

        /// <summary>
        /// Set on the first Spawned state and never cleared here; it appears in ToString.
        /// </summary>
        public bool IsInGame;
        
        /// <summary>
        /// Plain assignment inside the class replaces every subscriber, so OnHpChanged becomes the
        /// first handler. Calling this after construction would also remove any external
        /// subscribers.
        /// </summary>
        void ResetOnHitPointsChanged()
        {
            this.OnHitPointsChanged = OnHpChanged;
        }

        /// <summary>
        /// Runs for every hit point report, from server properties and from the regen ticks raised
        /// in HandleUpdate. A non-regen report restarts the regen clock, so later extrapolation
        /// starts from the new base value. A regen tick leaves the clock running, because
        /// restarting it would drop the regen already counted. A reported value above MaxHP raises
        /// the maximum to that value and announces the new maximum.
        /// </summary>
        private void OnHpChanged(object sender, HitPointChangedArgs e)
        {
            _prevReportedHpChanged = e.NewValue;
            if (!e.IsRegen)
            {
                _hitPointsSetAt.Reset();
                _hitPointsSetAt.Start();
            }

            if (e.NewValue > MaxHP)
            {
                _maxHP = e.NewValue;
                OnHitPointsMaxChanged?.Invoke(this, new ValueChangedEventArgs<int>(e.NewValue));
            }
        }

        public override bool IsLocal => false;
        public event EventHandler<RewardReceivedEventArgs> OnRewardReceived;
        public new QuaneRelGame Room { get { return (QuaneRelGame)base.Room; } protected internal set { base.Room = value; } }
        public bool IsPreparingAttack { get; private set; }

        /// <summary>
        /// Fraction of the full charge reached, from 0 to 1. Example: 750 ms since preparation
        /// began with MaxChargeTime 1500 gives 0.5, and 2000 ms is capped at 1. The result is 0
        /// when not preparing or before character info has arrived.
        /// </summary>
        public float PreparingAttackChargeK
        {
            get
            {
                if (!IsPreparingAttack || Info == null)
                    return 0;
                else
                    return Math.Min(((float)_preparingAttackStartedAt.ElapsedMilliseconds / MaxChargeTime), 1);
            }
        }

        public ActorType ActorType => (ActorType)_actorType;
        public byte TeamId => _teamId;
        public float MaxSpeed { get; private set; }
        public int EarnedUserXP => _earnedUserXP;
        public int EarnedCharacterXP => _earnedCharacterXP;
        public int MaxHP => _maxHP;
        public float HitPointsRegen => _hpRegen;
        public int MaxChargeTime => _maxChargeTime;
        public int UserLevel { get; private set; }
        public int CharacterLevel { get; private set; }
        public int ManaCurrent => _manaCurrent;
        public int MaxMana => _maxMana;
        public int ManaRegen => _manaRegen;

        [Obsolete("Use IsDespawned")]
        public bool IsDestroyed { get; private set;} = true;

        public bool IsDespawned { get; private set; } = true;

        public PublicCharacterInfo Info => _info;
        public string Name => Info?.User.Nickname;

        public TransformData TransformData
        {
            get { return _transformData; }
            protected set
            {
                _transformData = value;
                _transformDataSetAt.Reset();
                _transformDataSetAt.Start();
            }
        }

        /// <summary>
        /// Position extrapolated linearly from the last Move event. Example: velocity (2, 0, 0) and
        /// 500 ms since the last Move add 1 to x. Rotation is returned unchanged.
        /// </summary>
        public TransformData TransformDataNow
        {
            get
            {
                TransformData r = TransformData;
                // The stopwatch starts only through the TransformData setter, which the Move event
                // uses; before the first transform the value is returned without extrapolation.
                if (_transformDataSetAt.IsRunning)
                    r.Position += Velocity * (_transformDataSetAt.ElapsedMilliseconds / 1000f);
                return r;
            }
        }

        /// <summary>
        /// Before the first Move the stopwatch has not started, so this reads 0.
        /// </summary>
        public int TransformDataTimeSinceLastReceive => (int)_transformDataSetAt.ElapsedMilliseconds;

        public SlimVector3 Velocity
        {
            get { return _velocity; }
            protected set { _velocity = value; }
        }

        public bool IsUsingBlock { get; protected set; }
        public int ShieldHitPoints => _shieldHitPoints;

        /// <summary>
        /// Server hit points plus regen accrued since the last non-regen report. Example: base 50,
        /// regen 2.5 per second and 4000 ms elapsed give 60, capped at MaxHP. The floor of 1 keeps
        /// negative regen from showing the actor at zero. A destroyed actor, or one with no report
        /// yet, returns the raw value.
        /// </summary>
        public int HitPoints
        {
            get
            {
                if (!_hitPointsSetAt.IsRunning || IsDestroyed)
                    return _hitPoints;
                else
                    return Math.Max(1, Math.Min((int)(_hitPoints + (_hitPointsSetAt.ElapsedMilliseconds * 0.001f * HitPointsRegen)), MaxHP));
            }
        }

        public bool IsInvisible => _isInvisible;

        /// <summary>
        /// A regen tick is raised only when regen is nonzero and the extrapolated value differs
        /// from the last reported one. OnHpChanged records each reported value, so whole-point
        /// changes are announced once each, not on every update.
        /// </summary>
        protected internal override void HandleUpdate()
        {
            base.HandleUpdate();

            if (!IsDestroyed && Math.Abs(HitPointsRegen) > float.Epsilon && _prevReportedHpChanged != HitPoints)
                OnHitPointsChanged?.Invoke(this, new HitPointChangedArgs(HitPoints, true));
        }

        public byte LoadingPercent => _loadingPercent;

        public event Action<RespawnedEventArgs> OnRespawned;
        public event Action OnDestroyed;
        public event Action OnDespawned;

        /// <summary>
        /// Only the despawned-to-spawned transition raises OnRespawned, so a repeated Spawned state
        /// has no further effect. MaxHP is raised to the current hit points first, so a spawn with
        /// more hit points than the known maximum still reports a consistent pair.
        /// </summary>
        void ActorSpawned()
        {
            IsInGame = true;
            if(IsDespawned)
            {
                if(_maxHP < _hitPoints)
                    _maxHP = _hitPoints;

                IsDestroyed = IsDespawned = false;
                OnRespawned?.Invoke(new RespawnedEventArgs(_transformData, HitPoints));
            }
        }

        /// <summary>
        /// The guard means a second Killed state raises nothing. InterruptGameActivities also marks
        /// the actor despawned, so a Despawned state after a kill raises no OnDespawned.
        /// </summary>
        void ActorDestroyed()
        {
            if(!IsDestroyed)
            {
                InterruptGameActivities();
                OnDestroyed?.Invoke();
            }
        }

        void ActorDespawned()
        {
            if(!IsDespawned)
            {
                InterruptGameActivities();
                OnDespawned?.Invoke();
            }
        }

        /// <summary>
        /// Shared teardown for kill and despawn. It cancels attack preparation, sets both absence
        /// flags and clears blocking. The block change is announced only when blocking was on.
        /// </summary>
        void InterruptGameActivities()
        {
            IsPreparingAttack = false;
            OnAttackPreparingInterrupted.Raise(this);
            IsDespawned = IsDestroyed = true;
            if (IsUsingBlock)
            {
                IsUsingBlock = false;
                InvokeOnIsUsingBlockChanged();
            }
        }

        public ActorBuffsManager Buffs { get; }
        public event TypedEventHandler<QuaneRelRoomActor, ValueChangedEventArgs<MoveEvent>> OnMoved;
        public event Action<object> OnJumped, OnJumpStopped;
        public event EventHandlerEx<HitPointChangedArgs> OnHitPointsChanged;
        public event EventHandlerEx<HealReceivedEvent> OnIncomingHealed;
        public event EventHandlerEx<HealReceivedEvent> OnOutgoingHealed;
        public event EventHandler<ValueChangedEventArgs<int>> OnShieldHitPointsChanged;
        public event EventHandler<ValueChangedEventArgs<bool>> OnIsInvisibleChanged;
        public event EventHandler<ValueChangedEventArgs<int>> OnHitPointsMaxChanged;
        public event EventHandler<ValueChangedEventArgs<float>> OnHitPointsRegenChanged;
        public event EventHandler<ValueChangedEventArgs<int>> OnMaxChargeTimeChanged;
        public event EventHandler<ValueChangedEventArgs<byte>> OnLoadingPercentChanged;
        public event EventHandler<ValueChangedExEventArgs<int>> OnEarnedUserXPChanged;
        public event EventHandler<ValueChangedExEventArgs<int>> OnEarnedCharacterXPChanged;

        public event Action<OutgoingAttackMeleeEvent> OnOutgoingAttackMelee;
        public event Action<OutgoingAttackRangeEvent> OnOutgoingAttackRange;
        public event Action<DamageAppliedEvent> OnOutgoingDamage;
        public event Action<DamageAppliedEvent> OnIncomingDamage;
        public event EventHandlerEx<DamageEvadedEvent> OnOutgoingDamageEvaded;
        public event EventHandlerEx<DamageEvadedEvent> OnIncomingDamageEvaded;
        public event EventHandler<ValueChangedExEventArgs<float>> OnMaxSpeedChanged;
        public event EventHandler<ValueChangedEventArgs<bool>> OnIsUsingBlockChanged;
        public event TypedEventHandler<QuaneRelRoomActor, CustomEventBase> OnCustomEvent;
        public event TypedEventHandler<QuaneRelRoomActor> OnAttackPreparingStarted;
        public event TypedEventHandler<QuaneRelRoomActor> OnAttackPreparingInterrupted;
        public event EventHandler<ValueChangedEventArgs<int>> OnManaCurrentChanged;
        public event EventHandler<ValueChangedEventArgs<int>> OnMaxManaChanged;
        public event EventHandler<ValueChangedEventArgs<int>> OnManaRgenChanged;

        protected void InvokeOnIsUsingBlockChanged()
        {
            OnIsUsingBlockChanged?.Invoke(this, new ValueChangedEventArgs<bool>(IsUsingBlock));
        }

        public event Action<PushEvent> OnPushed;
        public event TypedEventHandler<QuaneRelRoomActor, AbilityUsedEventArgs> OnAbilityUsed;
        public event TypedEventHandler<QuaneRelRoomActor, KilledSomeoneEventArgs> OnKilledSomeone;

        /// <summary>
        /// Started at construction. Only the span since the latest AttackPreparingStarted matters,
        /// because that event resets it.
        /// </summary>
        private readonly Stopwatch _preparingAttackStartedAt = Stopwatch.StartNew();

        /// <summary>
        /// Runs only after the first Move, through the TransformData setter.
        /// </summary>
        readonly Stopwatch _transformDataSetAt = new Stopwatch();

        /// <summary>
        /// Started by the first non-regen hit point report. Until then HitPoints returns the raw
        /// value.
        /// </summary>
        private readonly Stopwatch _hitPointsSetAt = new Stopwatch();

        /// <summary>
        /// The internal hit point handler is wired before anything else, so it precedes any
        /// external subscriber. The XP handlers keep Info in step with the earned XP deltas.
        /// </summary>
        protected internal QuaneRelRoomActor(int actorNr, QuaneRelClient client)
            : base(actorNr, client)
        {
            ResetOnHitPointsChanged();
            Buffs = new ActorBuffsManager(this);
            OnEarnedUserXPChanged += QuaneRelRoomActor_OnEarnedUserXPChanged;
            OnEarnedCharacterXPChanged += QuaneRelRoomActor_OnEarnedCharacterXPChanged;
        }

        /// <summary>
        /// Adds only the change, not the total. Example: earned user XP going from 100 to 140 adds
        /// 40 to Info.User.XP. Changes that arrive while Info is null are not applied here.
        /// </summary>
        void QuaneRelRoomActor_OnEarnedUserXPChanged(object sender, ValueChangedExEventArgs<int> e)
        {
            if (Info == null)
                return;

            int diff = (e.Value - e.Prev);
            var u = Info.User;
            u.XP += diff;
            Info.User = u;
        }

        /// <summary>
        /// Same delta rule for character XP, applied to Info.Character.
        /// </summary>
        void QuaneRelRoomActor_OnEarnedCharacterXPChanged(object sender, ValueChangedExEventArgs<int> e)
        {
            if (Info == null)
                return;

            int diff = (e.Value - e.Prev);
            var c = Info.Character;
            c.XP += diff;
            Info.Character = c;
        }

        /// <summary>
        /// An empty or null batch is ignored entirely. Character info is read before the earned XP
        /// keys, so in one batch the XP already earned is added to the new info first. The earned
        /// XP handlers then add only the delta from this batch. The hit point read passes false as
        /// the regen flag, so OnHpChanged restarts the regen clock from the new value.
        /// </summary>
        protected internal override void CacheProperties(Dictionary<object, object> properties)
        {
            if (properties == null || properties.Count == 0)
                return;

            base.CacheProperties(properties);

            if(ReadPropertyValue(properties, ActorParameter.PublicCharacterInfo, ref _info))
            {
                var u = Client.ConfigureUserInfo(_info.User, false);
                _info.User = u;
                _info.Character.Configure(Client.StaticData);

                // Levels are copied out here, so they keep the values from the info as received
                // even if XP later changes.
                UserLevel = _info.User.Level;
                CharacterLevel = _info.Character.Level;

                u.XP += EarnedUserXP;
                Info.Character.XP += EarnedCharacterXP;
            }
            ReadPropertyValue(properties, ActorParameter.TeamId, ref _teamId);
            
            if(ReadPropertyValue(properties, ActorParameter.HitPoints, ref _hitPoints))
                OnHitPointsChanged?.Invoke(this, new HitPointChangedArgs(_hitPoints, false));

            ReadPropertyValue(properties, ActorParameter.Shield, ref _shieldHitPoints, OnShieldHitPointsChanged);
            ReadPropertyValue(properties, ActorParameter.IsInvisible,     ref _isInvisible,      OnIsInvisibleChanged);
            ReadPropertyValue(properties, ActorParameter.MaxHP,    ref _maxHP,            OnHitPointsMaxChanged);
            ReadPropertyValue(properties, ActorParameter.HPRegen,  ref _hpRegen,          OnHitPointsRegenChanged);
            ReadPropertyValue(properties, ActorParameter.ChargeAttackMaximumTime,   ref _maxChargeTime,    OnMaxChargeTimeChanged);
            ReadPropertyValue(properties, ActorParameter.LoadingPercent,  ref _loadingPercent,   OnLoadingPercentChanged);
            ReadPropertyValue(properties, ActorParameter.EarnedUserXP,    ref _earnedUserXP,       OnEarnedUserXPChanged);
            ReadPropertyValue(properties, ActorParameter.EarnedCharacterXP, ref _earnedCharacterXP, OnEarnedCharacterXPChanged);

            // mana
            ReadPropertyValue(properties, ActorParameter.ManaCurrent,    ref _manaCurrent,    OnManaCurrentChanged);
            ReadPropertyValue(properties, ActorParameter.ManaMax,       ref _maxMana,        OnMaxManaChanged);
            ReadPropertyValue(properties, ActorParameter.ManaRegen,        ref _manaRegen,        OnManaRgenChanged);

            ReadPropertyValue(properties, ActorParameter.ActorType, ref _actorType);
        }

        /// <summary>
        /// Stores the value when GetPropertyValue reports the parameter present, logs it through
        /// ToString, and tells the caller whether it was read.
        /// </summary>
        protected bool ReadPropertyValue<T>(Dictionary<object, object> properties, ActorParameter parameter, ref T field)
        {
            if (GetPropertyValue(properties, parameter, ref field))
            {
                Console.WriteLine($"{this} - {parameter} received: {field}");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Raises the event with the new value only when the parameter was read. The full memory
        /// fence sits between the field write and the handler call.
        /// </summary>
        void ReadPropertyValue<T>(Dictionary<object, object> properties, ActorParameter parameter, ref T field, EventHandler<ValueChangedEventArgs<T>> ev)
        {
            if(GetPropertyValue(properties, parameter, ref field))
            {
                System.Threading.Thread.MemoryBarrier();
                ev?.Invoke(this, new ValueChangedEventArgs<T>(field));
            }
        }

        /// <summary>
        /// Captures the old value before the read, so handlers get both ends of the change for
        /// computing deltas.
        /// </summary>
        void ReadPropertyValue<T>(Dictionary<object, object> properties, ActorParameter parameter, ref T field, EventHandler<ValueChangedExEventArgs<T>> ev)
        {
            var prev = field;
            if (GetPropertyValue(properties, parameter, ref field))
            {
                System.Threading.Thread.MemoryBarrier();
                ev?.Invoke(this, new ValueChangedExEventArgs<T>(prev, field));
            }
        }

        /// <summary>
        /// Last hit point value passed to OnHpChanged. HandleUpdate compares against it to avoid
        /// repeated regen ticks.
        /// </summary>
        int _prevReportedHpChanged;

        /// <summary>
        /// Returns true for each code handled here. Any other code goes to the buffs manager, and
        /// its result is returned, so the caller learns whether anyone consumed the event.
        /// </summary>
        protected internal override bool TryHandleEvent(EventData photonEvent)
        {
            Events.Game.EventCode eventCode = (Events.Game.EventCode)photonEvent.Code;
            switch (eventCode)
            {
                case Events.Game.EventCode.RewardReceived:
                    RewardReceivedEvent receivedEvent = DataContract.Event<RewardReceivedEvent>(photonEvent);
                    // The related actor is null when that number is not in the room.
                    QuaneRelRoomActor relatedActor = (QuaneRelRoomActor)Room.PlayersDictionary.GetValueOrDefault(receivedEvent.RelatedActorNr);
                    OnRewardReceived?.Invoke(this, new RewardReceivedEventArgs(receivedEvent, relatedActor));
                    break;
                case Events.Game.EventCode.Custom:
                    CustomSagaEvent evCustomEvent = DataContract.Event<CustomSagaEvent>(photonEvent);
                    CustomEventBase cEvent = evCustomEvent.Data.Value;
                    OnCustomEvent.Raise(this, cEvent);
                    break;
                case Events.Game.EventCode.AbilityUsed:
                    AbilityUsedEvent aue = DataContract.Event<AbilityUsedEvent>(photonEvent);
                    // The ability event is dropped when the target is not in the room. A target
                    // number of 0 is passed on as a null target.
                    if (aue.TargetActorNr == 0 || Room.PlayersDictionary.ContainsKey(aue.TargetActorNr))
                    {
                        // The ability settings come from static data by id, and only the Normal
                        // settings are passed on, with the upgrade level kept separately.
                        ComplexAbilitySettings abs = Client.StaticData.Abilities[aue.AbilityId];
                        OnAbilityUsed.Raise(this, new AbilityUsedEventArgs(
                            aue.TargetActorNr == 0 ? null : (QuaneRelRoomActor)Room.PlayersDictionary[aue.TargetActorNr], abs.Normal, aue.UpgradeLevel));
                    }
                    break;
                case Events.Game.EventCode.AttackPreparingStarted:
                    DataContract.Event<AttackPreparingStartedEvent>(photonEvent);
                    IsPreparingAttack = true;
                    // Resetting marks the start of the charge that PreparingAttackChargeK
                    // measures.
                    _preparingAttackStartedAt.Reset();
                    _preparingAttackStartedAt.Start();
                    OnAttackPreparingStarted.Raise(this);
                    break;
                case Events.Game.EventCode.AttackPreparingCancelled:
                    DataContract.Event<AttackPreparingCancelledEvent>(photonEvent);
                    IsPreparingAttack = false;
                    OnAttackPreparingInterrupted.Raise(this);
                    break;
                case Events.Game.EventCode.Kill:
                    {
                        KillEvent e = DataContract.Event<KillEvent>(photonEvent);
                        // ignore for removed actors
                        if (Room.PlayersDictionary.ContainsKey(e.ReceiverActorNr))
                        {
                            // The membership check above guarantees a non-null actor, which the
                            // event args constructor requires.
                            OnKilledSomeone.Raise(this, new KilledSomeoneEventArgs((QuaneRelRoomActor)Room.PlayersDictionary[e.ReceiverActorNr], e));
                        }
                        break;
                    }
                case Events.Game.EventCode.MaxSpeedChanged:
                    {
                        var evMSC = DataContract.Event<MaxSpeedChangedEvent>(photonEvent);
                        // The previous speed is captured before overwriting, so listeners get both
                        // values.
                        var prev = MaxSpeed;
                        MaxSpeed = evMSC.MaxSpeed;
                        OnMaxSpeedChanged?.Invoke(this, new ValueChangedExEventArgs<float>(prev, MaxSpeed));
                    }
                    break;
                case Events.Game.EventCode.IsUsingBlockChanged:
                    {
                        var evIUBC = DataContract.Event<IsUsingBlockChangedEvent>(photonEvent);
                        IsUsingBlock = evIUBC.IsUsingBlock;
                        InvokeOnIsUsingBlockChanged();
                    }
                    break;
                case Events.Game.EventCode.Move:
                    {
                        var evMove = DataContract.Event<MoveEvent>(photonEvent);
                        // Only the yaw is carried by the event. Rotation is rebuilt around the
                        // vertical axis from the packed angle. Going through the setter restarts
                        // the extrapolation clock.
                        TransformData = new TransformData(evMove.Position, SlimQuaternion.Unity3dEuler(0, AnglePacker.Unpack(evMove.YAngle), 0));
                        // The velocity is stored after the transform, so TransformDataNow pairs
                        // the new position with the new velocity.
                        _velocity = evMove.Velocity;
                        OnMoved?.Invoke(this, new ValueChangedEventArgs<MoveEvent>(evMove));
                    }
                    break;
                case Events.Game.EventCode.HealReceived:
                    {
                        var evHealed = DataContract.Event<HealReceivedEvent>(photonEvent);
                        // This actor is the heal receiver. The source, if named and still in the
                        // room, also gets the outgoing heal event.
                        OnIncomingHealed?.Invoke(this, evHealed);
                        if (evHealed.SourceActorNr.HasValue)
                        {
                            var src = (QuaneRelRoomActor)Room.GetPlayer(evHealed.SourceActorNr.Value);
                            if(src != null)
                                src.OnOutgoingHealed?.Invoke(src, evHealed);
                        }
                    }
                    break;
                case Events.Game.EventCode.Jump:
                    // Jump, attack, damage and push events are ignored while the actor is
                    // destroyed.
                    if (!IsDestroyed)
                        OnJumped?.Invoke(this);
                    break;
                case Events.Game.EventCode.JumpStopped:
                    if (!IsDestroyed)
                        OnJumpStopped?.Invoke(this);
                    break;
                case Events.Game.EventCode.OutgoingAttackMelee:
                    if (!IsDestroyed)
                    {
                        // Firing the attack ends preparation, but no interrupted event is raised.
                        IsPreparingAttack = false;
                        OnOutgoingAttackMelee?.Invoke(DataContract.Event<OutgoingAttackMeleeEvent>(photonEvent));
                    }
                    break;
                
                case Events.Game.EventCode.DamageApplied:
                    if (!IsDestroyed)
                    {
                        var evDamage = DataContract.Event<DamageAppliedEvent>(photonEvent);
                        // This actor is the damage source. A receiver number of 0 skips the
                        // incoming side, and a receiver no longer in the room is skipped by the
                        // null check.
                        OnOutgoingDamage?.Invoke(evDamage);
                        if (evDamage.ReceiverActorNr != 0)
                            ((QuaneRelRoomActor)Room.GetPlayer(evDamage.ReceiverActorNr))?.OnIncomingDamage?.Invoke(evDamage);
                    }
                    break;
                case Events.Game.EventCode.DamageEvaded:
                    if (!IsDestroyed)
                    {
                        var evDamageEvaded = DataContract.Event<DamageEvadedEvent>(photonEvent);
                        // Mirrors the damage case: this actor is the evader's opponent, and the
                        // receiver gets the incoming evade event when present.
                        OnOutgoingDamageEvaded?.Invoke(this, evDamageEvaded);
                        if (evDamageEvaded.ReceiverActorNr != 0)
                        {
                            var receiver = (QuaneRelRoomActor)Room.GetPlayer(evDamageEvaded.ReceiverActorNr);
                            if (receiver != null)
                                receiver.OnIncomingDamageEvaded?.Invoke(receiver, evDamageEvaded);
                        }
                    }
                    break;
                case Events.Game.EventCode.Push:
                    if (!IsDestroyed)
                        OnPushed?.Invoke(DataContract.Event<PushEvent>(photonEvent));
                    break;
                case Events.Game.EventCode.OutgoingAttackRange:
                    if (!IsDestroyed)
                    {
                        // As with melee, firing ends preparation without an interrupted event.
                        IsPreparingAttack = false; 
                        var evAttackRange = DataContract.Event<OutgoingAttackRangeEvent>(photonEvent);
                        OnOutgoingAttackRange?.Invoke(evAttackRange);
                    }
                    break;
                case Events.Game.EventCode.SpawnStateChanged:
                    var evSpawnState = DataContract.Event<ActorSpawnStateChangedEvent>(photonEvent);
                    switch (evSpawnState.State)
                    {
                        case ActorSpawnStateChangedEvent.SpawnStateType.Despawned:
                            ActorDespawned();
                            break;
                        case ActorSpawnStateChangedEvent.SpawnStateType.Killed:
                            ActorDestroyed();
                            break;
                        case ActorSpawnStateChangedEvent.SpawnStateType.Spawned:
                            ActorSpawned();
                            break;
                        default:
                            // An unknown spawn state throws instead of being ignored, so the
                            // caller sees it.
                            throw new InvalidOperationException("Invalid state " + evSpawnState.State);
                    }
                    break;
                default:
                    // Buff-related events are handled by the buffs manager, which was created in
                    // the constructor.
                    return Buffs.TryProcessEvent(photonEvent);
            }
            return true;
        }

        public override string ToString()
        {
            // A missing name, which happens before character info arrives, prints as Guest. The
            // logging in ReadPropertyValue uses this text.
            return $"{Name ?? "Guest"} - {base.ToString()}, MD = {Info?.MatchingDescriminator}, ig:{IsInGame.ToString()}";
        }

        /// <summary>
        /// The related player may be null when that actor is not in the room.
        /// </summary>
        public class RewardReceivedEventArgs : EventArgs
        {
            public RewardReceivedEvent Data { get; }
            public QuaneRelRoomActor RelatedPlayer { get; }
            public RewardReceivedEventArgs(RewardReceivedEvent data, QuaneRelRoomActor relatedPlayer)
            {
                Data = data;
                RelatedPlayer = relatedPlayer;
            }
        }

        public struct RespawnedEventArgs
        {
            public TransformData Transform { get; }
            public int HitPoints { get; }

            public RespawnedEventArgs(TransformData transform, int hitPoints)
            {
                // Assigning default first makes the struct definitely assigned before its
                // auto-properties are set.
                this = default(RespawnedEventArgs);
                Transform = transform;
                HitPoints = hitPoints;
            }
        }

        public struct AbilityUsedEventArgs
        {
            /// <summary>
            /// Null when the ability had no target actor number.
            /// </summary>
            public QuaneRelRoomActor Target { get; }
            public BasicAbilitySettings AbilitySettings { get; }
            public int UpgradeLevel { get; }

            public AbilityUsedEventArgs(QuaneRelRoomActor target, BasicAbilitySettings abilitySettings, int upgradeLevel)
            {
                this = default(AbilityUsedEventArgs);
                Target = target;
                AbilitySettings = abilitySettings;
                UpgradeLevel = upgradeLevel;
            }
        }

        public struct KilledSomeoneEventArgs
        {
            public QuaneRelRoomActor Someone { get; }
            public KillEvent Data { get; }

            /// <summary>
            /// Both arguments must be non-null. The Kill handler only builds this after finding the
            /// receiver in the room.
            /// </summary>
            public KilledSomeoneEventArgs(QuaneRelRoomActor killed, KillEvent data)
            {
                this = default(KilledSomeoneEventArgs);
                if(killed == null) throw new ArgumentNullException(nameof(killed));
                if(data == null) throw new ArgumentNullException(nameof(data));
                Data = data;
                Someone = killed;
            }
        }
    }
}
