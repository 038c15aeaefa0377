/*
 * Binds the player's own hero to the match. Input events set the expected speed, the rotation and
 * attacks. Each update sends movement to the local room actor, then derives the hero model's
 * signed speed and drives the movement view. Initialize must run before updates start: it wires
 * the dummy object, camera, move controller, aim manager, input and HUD events. Damage, buff,
 * ability and mana events from the actor arrive through overrides of base handlers. They become
 * HUD entries, views and battle-stat refreshes. Destroy removes the input and HUD handlers before
 * base teardown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Analytics;
using QuaneRel.Client;
using QuaneRel.Db.Model.BuffSettings;
using QuaneRel.Db.Model.EffectSettings;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Events.Game;
using QuaneRel.Heroes.Cameras;
using QuaneRel.Heroes.Controllers;
using QuaneRel.Heroes.Dummies;
using QuaneRel.Heroes.Views;
using QuaneRel.UI.Match.Hud;
using QuaneRel.Utils;
using Logic.AbilitySystem;
using Logic.Heroes.Models;
using SlimMath;
using SlimMathExtensions;
using SimpleLogger;
using UniRx;
using UnityClient;
using UnityClient.AbilitySystem.ActiveTalents;
using UnityClient.AbilitySystem.Buffs;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.Heroes;
using UnityClient.Heroes.Models;
using UnityClient.Unsorted;
using UnityEngine;
using Logger = SimpleLogger.Logger;
using SlimVector3 = SlimMath.SlimVector3;

namespace QuaneRel.Heroes.Mediators
{
    public class LocalHeroMediator : AbstractHeroMediator
    {
        private readonly QuaneRelRoomLocalActor _localActor;
        private readonly LocalHeroMoveController _moveController;
        private readonly BattleLocalHeroCamera _camera;
        private readonly LocalHeroAttackChecker _attackChecker;
        private readonly IAimManager _aimManager;
        private readonly IInputController _inputController;
        private readonly HudAbilityManager _hudAbilityManager;
        private readonly QuaneRel.Talents.TalentService _talentService;
        private readonly AnalyticsManager _analyticsManager;

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// Reused buffer of resolved target actors. Both attack paths clear it before use, so
        /// nothing carries over between attacks.
        /// </summary>
        private readonly List<QuaneRelRoomActor> _tempTargets = new List<QuaneRelRoomActor>();

        public LocalHeroMediator(Hero hero, HeroMovementView movementView,
                                 AbstractHeroAttackView attackView,
                                 HeroDamageView damageView,
                                 HeroDeathView deathView,
                                 QuaneRelRoomLocalActor localActor,
                                 LocalHeroMoveController moveController,
                                 BattleLocalHeroCamera camera,
                                 BasicHeroAttackController attackController,
                                 HeroAbilityController abilityController,
                                 LocalHeroAttackChecker attackChecker,
                                 IAimManager aimManager,
                                 IInputController inputController,
                                 HudAbilityManager hudAbilityManager,
                                 HeroDummy dummy,
                                 HeroBuffController buffController,
                                 HeroActiveTalentsController activeTalentsController,
                                 HeroTalentsViewController talentsViewController,
                                 INetworkManager networkManager,
                                 QuaneRel.Talents.TalentService talentService,
                                 AnalyticsManager analyticsManager,
                                 CharacterAudioManager characterAudioManager)
            : base(hero, localActor, movementView, attackView, damageView, deathView,
                   attackController, abilityController, dummy, buffController, activeTalentsController, talentsViewController, networkManager,
                   characterAudioManager)
        {
            _localActor = localActor;
            _moveController = moveController;
            _camera = camera;
            _attackChecker = attackChecker;
            _aimManager = aimManager;
            _inputController = inputController;
            _hudAbilityManager = hudAbilityManager;
            _talentService = talentService;
            _analyticsManager = analyticsManager;
        }

        public QuaneRelRoomLocalActor LocalActor
        {
            get { return _localActor; }
        }

        public IAimManager AimManager
        {
            get { return _aimManager; }
        }

        public override void Initialize()
        {
            base.Initialize();

            // The local hero is always friendly, and its stealth mode is configured with true,
            // unlike remote heroes whose side comes from the constructor.
            _hero.Friendly = true;

            _dummy.Obj.layer = LayerMask.NameToLayer("Player");
            _dummy.Obj.name = _localActor.Name + " / Local hero ";
            _dummy.Obj.transform.ToUnityTransform().tag = "Local hero";

            _dummy.StealthMode.Configure(true);

            // Parenting the camera to the dummy transform makes it follow the hero's visible
            // object.
            _camera.SetParent(_dummy.Transform);
            _camera.ConfigureCameraByHero(_hero);

            // The move controller needs both the transform and the CharacterController before
            // UpdateLocalMovement can move anything.
            _moveController.Configure(_dummy.Transform);
            _moveController.SetController(_dummy.CharacterController);

            _aimManager.Configure(_hero);
            _attackChecker.SetHero(_hero);

            // The attack controller calls LocalActorDealDamage when it reports a successful
            // attack. That sends the current aim targets to the room actor.
            _attackController.SetAttackSucceedAction(LocalActorDealDamage);

            // These handlers are removed in Destroy. Calling Initialize twice without Destroy
            // would attach them twice.
            _inputController.InputInfoUpdated += InputContoller_InputInfoUpdated;

            _hudAbilityManager.OnAbilityClickEvent += OnAbilityClickHandler;
            _hudAbilityManager.CreateActiveTalentsButtons(_heroActiveTalentsController.AbilityControllers);

            // Publishes the initial stats with zero damage, before any input has set an expected
            // speed.
            UpdateBattleStats();
			
            InitialAnalytics();
        }

        /// <summary>
        /// Reports each equipped passive talent to analytics once per Initialize. Active talents
        /// are reported only when clicked, in OnAbilityClickHandler.
        /// </summary>
        private void InitialAnalytics()
        {
            var passiveTalents = _talentService.GetEquippedPassiveTalents();
            foreach (var ability in passiveTalents)
            {
                _analyticsManager.TalentsEvent.TalentUseInBattle(ability);
            }
        }

        public override void StopUpdate()
        {
            base.StopUpdate();

            // Clearing the move controller on stop keeps leftover movement from being applied when
            // updates resume.
            _moveController.Clear();

            Logger.Log<LocalHeroMediator>("StopUpdate", false);
        }

        public override void ApplyIngameSettings()
        {
        }

        public void UpdateDependedTalents(bool enable)
        {
            _hudAbilityManager.UpdateDependedTalents(enable);
        }

        /// <summary>
        /// Input and HUD handlers are detached before base teardown, so no input arriving during
        /// teardown reaches a half-destroyed mediator. The HUD manager is destroyed last.
        /// </summary>
        public override void Destroy()
        {
            _inputController.InputInfoUpdated -= InputContoller_InputInfoUpdated;

            _moveController.Clear();

            _hudAbilityManager.OnAbilityClickEvent -= OnAbilityClickHandler;
            
            base.Destroy();

            _tempTargets.Clear();
            _disposables.Clear();
            _hudAbilityManager.Destroy();
        }
        
        /// <summary>
        /// Order matters. Network and local movement are computed first, so UpdateLocalActor,
        /// UpdateModel and UpdateView all read the same frame's velocity and speed.
        /// </summary>
        protected override void InternalUpdate()
        {
            _inputController.UpdateInputType();
            _moveController.UpdateNetworkMovement();
            _moveController.UpdateLocalMovement();
            UpdateLocalActor();
            UpdateModel();
            UpdateView();
        }

        protected override void Actor_OnDamaged(DamageAppliedEvent e)
        {
            // Zero damage counts as a dodge: the Dodge stream fires and no HP, view or attacker
            // handling runs.
            if (e.Damage == 0)
            {
                _hero.AttackHandler.Dodge.OnNext(true);
                return;
            }

            // The attacker is null when the actor number isn't found or its Tag isn't an
            // IAttacker. HandleDamage still receives the damage with a null attacker.
            var attackerActor = MatchUtils.GetPlayerByActorNr(e.ActorNr);
            var attacker = attackerActor != null ? attackerActor.Tag as IAttacker : null;
            // Ability damage needs both the Ability attack type and an id. An Ability hit without
            // an id is shown as regular damage.
            var isAbilityDamage = e.AttackType == AttackType.Ability && e.AbilityId != null;

            if (isAbilityDamage)
            {
                var abilityName = _hero.AbilitySettings[e.AbilityId.Value].DbEntity.Name;
                _damageView.ShowAbilityDamage(abilityName);
                _hero.AttackHandler.ReceiveDamageBySomeoneAbility(attacker, e.AbilityId.Value);
            }
            else
            {
                _damageView.ShowRegularDamage();
            }

            // The ability id becomes -1 for non-ability damage.
            _hero.HandleDamage(attacker, e.Damage, e.ChargeK, e.AbilityId ?? -1);
        }

        protected override void Actor_OnOutcomingDamage(DamageAppliedEvent e)
        {
            // Outgoing damage is folded into battle stats as the damage value. Every other refresh
            // passes 0.
            UpdateBattleStats(e.Damage);
        }

        protected override void Actor_OnRespawned(QuaneRelRoomActor.RespawnedEventArgs e)
        {
            base.Actor_OnRespawned(e);

            // Input state is reset after respawn, so input held before death isn't applied to the
            // new life.
            _inputController.Reset();

            UpdateBattleStats();

            Logger.Log<LocalHeroMediator>("Actor_OnRespawned -> UpdateEnabled = " + UpdateEnabled, false);
        }

        protected override void Actor_OnDestroyed()
        {
            base.Actor_OnDestroyed();

            _inputController.Reset();

            _moveController.Clear();

            Logger.Log<LocalHeroMediator>("Actor_OnDestroyed -> UpdateEnabled = " + UpdateEnabled, false);
        }

        /// <summary>
        /// Skipped while the checker forbids attacking or an attack is already in progress.
        /// Otherwise, in order: the animation starts, the controller gets the current targets, and
        /// the checker is told an attack started.
        /// </summary>
        private void TryMakeAttack()
        {
            if (!_attackChecker.CanMakeAttack || _attackController.Attacking.Value)
            {
                return;
            }

            _attackView.MakeAttack();
            _attackController.MakeAttack(_aimManager.CurrentTargets);
            _attackChecker.StartAttack();

            // Ranged heroes shoot only the first aimed target. Melee heroes send every aimed
            // target at once.
            if (!_hero.Melee)
            {
                TryLocalActorShoot();
            }
            else
            {
                LocalActorDealDamage();
            }
        }

        private void InputContoller_InputInfoUpdated(InputInfo info)
        {
            // Ignored entirely while updates are off or the hero is stunned: speed, rotation and
            // attacks all stay unchanged.
            if (!UpdateEnabled || _hero.Stunned)
            {
                return;
            }

            switch (info.MovementType)
            {
                // Forward speed example: SpeedCoef 0.5, MaxSpeed 6 and AdditionalSpeedK 1.2 give
                // 0.5 × 6 × 1.2 = 3.6. Backward speed uses MaxSpeedBack without the extra factor.
                // Other movement types leave ExpectedSpeed as it was.
                case MovementType.Forward:
                    _moveController.ExpectedSpeed = info.SpeedCoef * _hero.MaxSpeed * _hero.AdditionalSpeedK;
                    break;
                case MovementType.Stop:
                    _moveController.ExpectedSpeed = 0;
                    break;
                case MovementType.Backward:
                    _moveController.ExpectedSpeed = info.SpeedCoef * _hero.MaxSpeedBack;
                    break;
            }

            switch (info.InputType)
            {
                case InputType.RIGHT:

                    // Rotation input is dropped while an ability is in use. LEFT and RIGHT are
                    // handled the same way.
                    if (!_hero.AbilityHandler.UsingAbility.Value)
                    {
                        _moveController.SetRotatationAngle(info.Angle);
                    }
                    break;
                case InputType.LEFT:

                    if (!_hero.AbilityHandler.UsingAbility.Value)
                    {
                        _moveController.SetRotatationAngle(info.Angle);
                    }
                    break;
                case InputType.ATTACK:
                    TryMakeAttack();
                    break;
            }

            // Runs after every accepted input, so battle stats always reflect the latest
            // ExpectedSpeed.
            UpdateBattleStats();
        }

        /// <summary>
        /// Resolves each aim target's actor number to a room actor and sends them all in one melee
        /// call. With no targets, an empty array is sent.
        /// </summary>
        private void LocalActorDealDamage()
        {
            _tempTargets.Clear();

            for (var i = 0; i < _aimManager.CurrentTargets.Count; i++)
            {
                _tempTargets.Add((QuaneRelRoomActor)_aimManager.CurrentTargets[i].ActorId.GetPlayerByActorNr());
            }

            Logger.Log<LocalHeroMediator>("LocalActorDealDamage -> targets count = " + _tempTargets.Count, false);

            _localActor.MeleeAttack(_tempTargets.ToArray());
        }

        /// <summary>
        /// Returns false and sends nothing when no target is aimed. Otherwise it shoots the first
        /// target's actor number.
        /// </summary>
        private bool TryLocalActorShoot()
        {
            _tempTargets.Clear();

            if (_aimManager.CurrentTargets.Count == 0)
            {
                return false;
            }

            _localActor.Shoot(_aimManager.CurrentTargets[0].ActorId);
            return true;
        }

        private void UpdateLocalActor()
        {
            // Velocities with squared magnitude under 0.001 (speed under about 0.032) go out as a
            // zero vector, so tiny drift isn't sent as movement.
            var velocity = _moveController.Velocity.sqrMagnitude < 0.001f ? default(SlimVector3) : _moveController.Velocity.ToSlimMathVector3();
            _localActor.Move(_moveController.NetworkTransformData, velocity);
        }

        private void UpdateModel()
        {
            // The hero's speed is signed. A negative dot between forward and velocity direction
            // means moving backward. Example: forward (0,0,1), velocity (0,0,-2) gives dot -1 and
            // Velocity -2.
            var dot = Vector3.Dot(_hero.Transform.Forward, _moveController.Velocity.normalized);
            _hero.Velocity = dot >= 0 ? _moveController.Velocity.magnitude : -_moveController.Velocity.magnitude;
            // MoveY keeps the raw vertical velocity component.
            _hero.MoveY = _moveController.Velocity.y;

            ChangeUnitySpeed(_moveController.CurrentSpeed);
        }

        private void UpdateView()
        {
            _movementView.SetSpeed(_moveController.CurrentSpeed);
            _movementView.SetRotation(_moveController.CurrentRotationAngle);
        }

        /// <summary>
        /// Attack and defence come from the character class's base values, speed from the expected
        /// (input) speed rather than the actual one, and damage defaults to 0.
        /// </summary>
        private void UpdateBattleStats(int damage = 0)
        {
            var _class = _localActor.CharacterData.Character.PublicInfo.Class;
            var battleStats = new HeroBattleStats(_class.BaseAttack, _moveController.ExpectedSpeed, _class.BaseDefence,
                damage);

            _hero.HandleBattleStatsUpdate(battleStats);
        }

        protected override void Actor_OnBuffActivated(ActorBuffsManager sender, ActorBuff buff)
        {
            // Ignored buffs get no logging, controller, HUD entry or visual.
            if (TalentsUtility.NeedToIgnore(buff))
            {
                return;
            }

            LogBuffSettings(buff.SharedSettings);

            var abilityId = TalentsUtility.GetAbilityId(buff);
            // The buff controller is created and added to the HUD before the buff is activated
            // with its talent description.
            var buffController = _buffController.CreateController(buff, _hero, abilityId);
            _hudAbilityManager.AddBuffToHud(buffController);
            _buffController.ActivateBuff(buff, _talentService.GetBuffDescription(buff));

            // Only visualizable buffs also get a talent view effect, keyed by the ability id.
            if (TalentsUtility.IsVisualizable(buff))
            {
                _talentsViewController.AddBuff(abilityId);
            }
        }

        protected override void Actor_OnBuffDeactivated(ActorBuffsManager sender, ActorBuff args)
        {
            // The HUD entry is removed only when a controller exists for the buff's shared
            // settings. Base handling follows either way.
            var buffController = _buffController.GetBuffController(args.SharedSettings);

            if (buffController != null)
            {
                _hudAbilityManager.RemoveBuffFromHud(buffController);
            }

            base.Actor_OnBuffDeactivated(sender, args);
        }
        
        private void OnAbilityClickHandler(UserAbility ability)
        {
            var talent = _talentService.GetTalentEntity(ability);

            // A target is passed only for talents that need a locked target. Others are used with
            // a null target.
            var target = talent.NeedLockedTarget ? _localActor.FocusingTarget : null;
            _localActor.AbilityUse(ability, target);
            
            _analyticsManager.TalentsEvent.TalentUseInBattle(ability);
        }

        protected override void Actor_OnAbilityUsed(QuaneRelRoomActor sender, QuaneRelRoomActor.AbilityUsedEventArgs e)
        {
            _heroActiveTalentsController.UseAbility(e.AbilitySettings);

            // Self-targeted abilities play at Vector3.zero instead of a looked-up position.
            var target = e.Target == _localActor ? Vector3.zero : TargetPosition(e.Target);
            _talentsViewController.PlayAbility(e.AbilitySettings.DbEntity.Id, _dummy, target);
        }

        protected override void Actor_OnManaCurrentChanged(object sender, ValueChangedEventArgs<int> e)
        {
            base.Actor_OnManaCurrentChanged(sender, e);

            // Each mana change makes the HUD recheck talent costs against the new mana value.
            _hudAbilityManager.CheckTalentManacost(e.Value);
        }

        private void LogBuffSettings(BasicBuffSettings settings)
        {
            var log =
                $"Actor_OnBuffActivated -> actor hp = {_localActor.HitPoints}, maxHP = {_localActor.MaxHP}, Buff = {settings.Name} IsVisible = {settings.InvisibleToClient}";

            Logger.Log<LocalHeroMediator>(log, false);

            // Only effects that are StatsChangeEffectSettings are logged. Other effect types are
            // filtered out by the failed cast.
            var statsChanges = settings
                              .Effects
                              .Select(s => s as StatsChangeEffectSettings)
                              .Where(s => s != null);

            foreach (var statsChange in statsChanges)
            {
                Logger.Log<LocalHeroMediator>($"ShowBuffAdditionalInfo -> AddK {statsChange.AddK}", false);
            }
        }
    }
}
