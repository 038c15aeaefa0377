/*
 * Ties the locally controlled hero to input, the camera and its network room actor. Input events
 * from the injected IInputController become speed, turning, jump, attack and block commands on the
 * hero model and view. Attack, ability, damage and kill callbacks from the base class are
 * forwarded to or taken from _localActor so the other players see them. After each respawn,
 * StartUpdate runs a per-frame loop that polls input, derives velocity from the position change,
 * throttles transform sends through _localActor.Move and updates the view. SetInputController must
 * be called by injection before respawn or destruction, because both of those use the input
 * controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.Heroes.Controllers;
using UnityClient.Heroes.Models;
using UnityClient.Heroes.Views;
using UnityClient.MeleeSystem;
using SimpleLogger;
using UniRx;
using UnityClient.Unsorted;
using UnityEngine;
using Uniject;
using UnityEngine.UI;
using ExitGames.Client.Photon.LoadBalancing;
using QuaneRel.Client;
using QuaneRel.Db.Model;
using QuaneRel.Db.Model.AbilitySettings;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Events;
using QuaneRel.Events.Game;
using QuaneRel.Heroes;
using QuaneRel.Heroes.Controllers;
using QuaneRel.Heroes.Shoot;
using QuaneRel.InGame;
using QuaneRel.Shared;
using SlimMath;
using SlimMathExtensions;
using UnityClient.GameMatch;
using UnityClient.GameMatch.GameObjects;
using Ninject;
using QuaneRel;
using UnityClient.AudioSystem;
using QuaneRel.Db.Model.EffectSettings.CustomEvents;
using static GlobalVariables;
using AttackType = QuaneRel.Events.Game.AttackType;
using SlimVector3 = SlimMath.SlimVector3;
using SimpleLogger;

namespace UnityClient.Heroes.Controllers
{
    public class LocalHeroController : AbstractHeroController
    {
        private readonly ITransform _transform;
        private readonly QuaneRelRoomLocalActor _localActor;
        private readonly IMainCamera _mainCamera;

        public float LocalSendRate = 0.1f;

        private readonly int _prepareAttackDelayFrames;

        private Action _prepareAttackAction;

        private List<QuaneRelRoomActor> _targets = new List<QuaneRelRoomActor>();
        private IInputController _inputController;

        private IDisposable _attackingDisposable = Disposable.Empty;
        private IDisposable _cancelAttackDisposable = Disposable.Empty;
        private float _fromLastSend;

        private Vector3 _sentVelocity;
        private Quaternion? _sentRotation;

        private bool _updateEnabled = true;
        private IDisposable _updateDisposable = Disposable.Empty;
        private Vector3 _velocity;
        private Vector3 _prevPos;

        /// <summary>
        /// Besides storing dependencies, puts the main camera under the hero object, tells it
        /// whether the hero is melee, and tags and layers the object as the local player.
        /// </summary>
        public LocalHeroController(TestableGameObject obj, INetworkManager networkManager, QuaneRelRoomLocalActor localActor, IHeroView view, ITransform transform, ICharacterController controller, Hero hero, IMainCamera mainCamera, IShootManager shootManager, LocalMeleeManager meleeManager,
            [Resource("GameEntities/Blood_Splatter")]
            TestableGameObject blood, ThrowableObjectType type,
            bool melee) : base(obj, networkManager, localActor, view, transform, controller, hero, shootManager, meleeManager, blood, type, true, melee)
        {
            _transform = transform;
            _mainCamera = mainCamera;
            _localActor = localActor;
            Hero.InteractWithSurface(UnityClient.AudioSystem.Surface.SurfaceType.Ground);
            _mainCamera.SetParent(obj.transform);
            _mainCamera.SetCharacterAttackType(melee);
            obj.layer = LayerMask.NameToLayer("Player");
            obj.name = _localActor.Name + "Local hero ";
            obj.transform.ToUnityTransform().tag = "Local hero";
            _prepareAttackDelayFrames = FuseboxxManager.Instance.GetHeroAttackDelay();
            FuseboxxManager.Instance.EventHadnler.RegisterBattleHeroLevelUse(_localActor.CharacterData.Character.PublicInfo.Class, _localActor.CharacterLevel);
        }

        public QuaneRelRoomLocalActor LocalActor => _localActor;

        public override void Initialize()
        {
            base.Initialize();
            _localActor.OnCustomEvent += actor_OnCustomEvent;
            // Attack charging is set up from the character's stock attack value and the cooldown
            // for its class.
            Hero.AttackPowerHandler.Configure(_localActor.Info.Character.CurrentStock.S.Attack, GetCooldownByClassId(_localActor.Info.Character.ClassId));
        }

        public override void ApplyIngameSettings()
        {
            base.ApplyIngameSettings();
            View.MovementHandler.RotationAssist.ReConfigure();
        }

        public List<IAimable> AvailableTargets
        {
            set { }
        }

        public void RemoveTargetFromAimManager(IAimable target)
        {
            // Removed from both the melee and the ranged aim managers, so neither attack mode can
            // pick the target again.
            MeleeManager.AimManager.RemovePotentialTarget(target);
            ShootManager.AimManager.RemovePotentialTarget(target);
        }

        protected override void OnPrepareAttack(bool val)
        {
            if (val)
            {
                // Only the start of preparation is reported to the actor; ending it (false) goes
                // to the base class alone.
                _localActor.TryStartAttackPreparation();
            }

            base.OnPrepareAttack(val);
        }

        protected override void Hero_OnMeleeAttack(float chargeProgress)
        {
            _localActor.MeleeAttack(new QuaneRelRoomActor[0]);
            base.Hero_OnMeleeAttack(chargeProgress);
        }

        protected override void Hero_OnMeleeAttackAtTarget(List<IAimable> targets, float chargeProgress)
        {
            // The network melee call is delayed by 7 frames, and the targets list is read only
            // when the timer fires.
            Observable.TimerFrame(7).Subscribe(_ =>
            {
                // The shared _targets list is reused, so each fired timer overwrites what the
                // previous one collected.
                _targets.Clear();
                for (int i = 0; i < targets.Count; i++)
                {
                    // The cast fails if the player found for an aimable's ActorId is not a
                    // QuaneRelRoomActor.
                    _targets.Add((QuaneRelRoomActor)GetPlayerByActorNr(targets[i].ActorId));
                }
                _localActor.MeleeAttack(_targets.ToArray());

            });


            base.Hero_OnMeleeAttackAtTarget(targets, chargeProgress);
        }

        protected override void Hero_OnAbilityUsed(BasicAbilitySettings settings, Hero target)
        {
            QuaneRelRoomActor actor = null;
            if (target != null)
            {
                // Without a target, actor stays null and the ability is sent with no target actor.
                actor = (QuaneRelRoomActor)GetPlayerByActorNr(target.ActorId);
                Logger.Log("Ability " + settings.DbEntity.Name + " used on actor " + actor.ID);
            }
            // The ability is looked up by the database id of the used settings.
            UserAbility ability = GetAbilityById(settings.DbEntity.Id);
            Logger.Log("Ability " + settings.DbEntity.Name);
            _localActor.AbilityUse(ability, actor);
            base.Hero_OnAbilityUsed(settings, target);
        }

        protected override void Actor_OnKilledSomeone(QuaneRelRoomActor sender, QuaneRelRoomActor.KilledSomeoneEventArgs args)
        {
            // The killed actor's Tag is cast to Hero; the kill is pushed to KillSomeone before Die
            // is called on it.
            IAttacker attacker = args.Someone.Tag as IAttacker;
            Hero.AttackHandler.KillSomeone.OnNext(args);
            ((Hero)attacker).Die();
        }

        protected override void Hero_OnRangeAttack(float chargeProgress)
        {
            // Actor number 0 is sent for an untargeted shot; a targeted shot sends the target's
            // ActorId.
            _localActor.Shoot(0);
            base.Hero_OnRangeAttack(chargeProgress);
        }

        protected override void Hero_OnRangeAttackAtTarget(Hero target, float chargeProgress)
        {
            _localActor.Shoot(target.ActorId);
            base.Hero_OnRangeAttackAtTarget(target, chargeProgress);
        }

        void actor_OnCustomEvent(QuaneRelRoomActor sender, CustomEventBase e)
        {
        }

        protected override void Actor_OnDamaged(DamageAppliedEvent e)
        {
            // Zero damage counts as a dodge: only Dodge is signalled, and HandleDamage is never
            // called.
            if (e.Damage == 0)
            {
                Debug.LogError("Local hero dodged");
                Hero.AttackHandler.Dodge.OnNext(true);
                return;
            }
            var attackerPlayer = GetPlayerByActorNr(e.ActorNr);
            // The attacker is null when no player has that actor number or its Tag is not an
            // IAttacker.
            IAttacker attacker = attackerPlayer != null ? attackerPlayer.Tag as IAttacker : null;
            // A missing ability id is passed as -1.
            Hero.HandleDamage(attacker, e.Damage, e.ChargeK, e.AbilityId??-1);
            // The extra ability notification fires only for ability attacks that carry an id.
            if (e.AttackType == AttackType.Ability && e.AbilityId != null)
                Hero.AttackHandler.ReceiveDamageBySomeoneAbility(attacker, (int)e.AbilityId);
        }

        protected override void Actor_OnRespawned(QuaneRelRoomActor.RespawnedEventArgs e)
        {
            base.Actor_OnRespawned(e);
            // The camera is always enabled: false | true and true | false both give true.
            _mainCamera.Enabled |= !_mainCamera.Enabled;
            _inputController.Reset();
            // The per-frame loop starts only here, so the hero does not update before its first
            // respawn.
            StartUpdate();
        }

        protected override void actor_OnDestroyed()
        {
            base.actor_OnDestroyed();
            // Stops the update loop and any pending wait for the current attack to end, and drops
            // the queued preparation.
            _updateDisposable.Dispose();
            _attackingDisposable.Dispose();
            _prepareAttackAction = null;
            _inputController.Reset();
        }

        [Inject]
        public void SetInputController(IInputController inputController)
        {
            _inputController = inputController;
            // Subscribed once here and removed in Destroy.
            _inputController.InputInfoUpdated += inputController_InputInfoUpdated;
        }

        private void inputController_InputInfoUpdated(InputInfo info)
        {
            // While updates are disabled or the hero is stunned, every input is ignored, including
            // block and attack.
            if (!_updateEnabled || Hero.Stunned) return;

            // While attacking, the hero stands still and U-turn inputs are ignored.
            if (Hero.AttackHandler.Attacking.Value)
            {
                View.MovementHandler.Speed = 0;
            }
            else
            {
                switch (info.MovementType)
                {
                    case MovementType.Forward:
                        // Forward speed scales by the input coefficient, max speed and the extra
                        // speed factor; for example, 0.5 × 4 × 1.5 gives 3. Backward speed does
                        // not use the extra factor.
                        View.MovementHandler.Speed = info.SpeedCoef *Hero.MaxSpeed*Hero.AdditionalSpeedK;
                        break;
                    case MovementType.Stop:
                        View.MovementHandler.Speed = 0;
                        break;
                    case MovementType.Backward:
                        View.MovementHandler.Speed = info.SpeedCoef * Hero.MaxSpeedBack;
                        break;
                    case MovementType.U_ROTATION_LEFT:
                        Hero.Rotate180Deg.OnNext(-1);
                        break;
                    case MovementType.U_ROTATION_RIGHT:
                        Hero.Rotate180Deg.OnNext(1);
                        break;
                }
            }

            switch (info.InputType)
            {
                case InputType.UP:
                    Hero.Jump.OnNext(1);
                    break;
                case InputType.RIGHT:
                    // Turning is suppressed while an ability is in use.
                    if (!Hero.AbilityHandler.UsingAbility.Value)
                        Hero.Move.OnNext(info.Angle);
                    break;
                case InputType.LEFT:
                    if (!Hero.AbilityHandler.UsingAbility.Value)
                        Hero.Move.OnNext(info.Angle);
                    break;
                case InputType.PREPAREATTACK:
                    // When idle, preparation starts at once, and a CancelAttack subscription
                    // resets both attack flags and drops any queued preparation.
                    if (!Hero.AttackHandler.Attacking.Value)
                    {
                        Hero.AttackHandler.PrepareAttack();
                        _cancelAttackDisposable = Hero.AttackHandler.CancelAttack.Subscribe(_ =>
                        {
                            _attackingDisposable.Dispose();
                            _cancelAttackDisposable.Dispose();
                            Hero.AttackHandler.Attacking.Value = false;
                            Hero.AttackHandler.PreparingAttack.Value = false;
                            _prepareAttackAction = null;
                        });
                    }
                    else
                    {
                        // When already attacking, preparation is queued instead and runs once
                        // Attacking turns false.
                        _prepareAttackAction = () =>
                        {
                            Hero.AttackHandler.PrepareAttack();
                        };
                        // The earlier subscription is disposed before this one replaces it; only
                        // the newest one is tracked.
                        _attackingDisposable.Dispose();
                        // Attacking is true in this branch, so the filter holds the callback until
                        // the attack ends; it then runs the queued preparation and disposes both
                        // subscriptions.
                        _attackingDisposable = Hero.AttackHandler.Attacking.Where(val => !val).Subscribe(v =>
                        {
                            if (_prepareAttackAction != null) _prepareAttackAction();
                            _attackingDisposable.Dispose();
                            _cancelAttackDisposable.Dispose();

                            
                        });
                    }
                    break;
                case InputType.ATTACK:
                    // A new attack fires only when none is running: melee or ranged by hero type,
                    // at the current charge progress, and the hero stops.
                    if (!Hero.AttackHandler.Attacking.Value)
                    {
                        if (Hero.Melee)
                            MeleeManager.MeleeAttack(Hero.AttackPowerHandler.ChargeProgress);
                        else
                            ShootManager.Shoot(ThrowableObjectType, Hero.AttackPowerHandler.ChargeProgress);

                        View.MovementHandler.Speed = 0;
                    }
                    // Pressing attack always cancels a queued preparation, even when no new attack
                    // was fired.
                    _attackingDisposable.Dispose();
                    _prepareAttackAction = null;
                    break;
                case InputType.MOVE:
                    View.MovementHandler.StartMoving();
                    break;
                case InputType.BLOCK:
                    // Block state is set in three places (network actor, view and model), and
                    // UNBLOCK clears all three.
                    _localActor.SetUsingBlock(true);
                    View.AttackHandler.Block();
                    Hero.Blocking = true;
                    break;
                case InputType.UNBLOCK:
                    _localActor.SetUsingBlock(false);
                    View.AttackHandler.Unblock();
                    Hero.Blocking = false;
                    break;
                case InputType.NONE:
                    break;
            }
        }

        public bool UpdateEnabled
        {
            set
            {
                // Gates both the input handler and the update loop, and is passed on to the view.
                _updateEnabled = value;
                View.UpdateEnabled = value;
            }
        }

        protected void StartUpdate()
        {
            // The loop skips frames while updates are disabled or the hero is dead, without
            // unsubscribing.
            _updateDisposable = Observable.EveryUpdate().Where(v => _updateEnabled && !Hero.IsDead.Value).Subscribe(_ =>
            {
                InternalUpdate();
            });
        }

        protected override void InternalUpdate()
        {
            // Input is polled first in each frame, before movement is measured.
            _inputController.UpdateInputType();
            
            _velocity = _transform.Position - _prevPos;
            _velocity /= Time.deltaTime;
            // As in LocalHeroMoveController, a squared frame velocity above 5 is treated as a jump
            // in position and zeroed.
            if (_velocity.sqrMagnitude > 5f)
            {
                _velocity = Vector3.zero;
            }
            
            _prevPos = _transform.Position;
            // When the hero is standing still, the normalised velocity is zero, so the dot product
            // is 0 and the speed is reported as +0.
            float forwardDot = Vector3.Dot(_transform.Forward, _velocity.normalized);
            
            // The speed is signed: negative when moving against the facing direction; for example,
            // backing up at 3 units/s gives -3.
            Hero.Velocity = forwardDot < 0 ? -_velocity.magnitude : _velocity.magnitude;
            Hero.MoveY = _velocity.y;
            
            _fromLastSend += Time.deltaTime;
            if (_fromLastSend > LocalSendRate)
            {
                var velocityStop = _velocity.sqrMagnitude < 0.001f;
                // Unlike LocalHeroMoveController, the second test here is true while the hero
                // stays in motion, so a moving hero sends every 0.1 s. A stopped hero sends only
                // after the velocity changes by more than 0.1, on the first frame, or after
                // turning more than 1 degree.
                if (
                    (_sentVelocity - _velocity).sqrMagnitude > 0.01f ||
                    (_sentVelocity.sqrMagnitude > 0.001f && velocityStop != true) ||
                    _sentRotation == null || Quaternion.Angle((Quaternion) _sentRotation, _transform.Rotation) > 1){
                    _fromLastSend = 0;
                    _sentVelocity = _velocity;
                    _sentRotation = _transform.Rotation;

                    // Velocities below about 0.03 units/s (squared 0.001) are sent as zero.
                    _localActor.Move(new TransformData(_transform.Position.ToSlimMathVector3(), _transform.Rotation.ToSlimMathQuaternion()), velocityStop ? new SlimVector3() : _velocity.ToSlimMathVector3());
                }
            }
            
            // The view is updated after the network step, and only on frames the loop runs.
            View.Update();
        }

        public override void Destroy()
        {
            // Subscriptions are disposed before the base teardown, then the input handler and the
            // custom-event handler are unhooked and the input controller is destroyed.
            _attackingDisposable.Dispose();
            _prepareAttackAction = null;
            _updateDisposable.Dispose();
            base.Destroy();
            _inputController.InputInfoUpdated -= inputController_InputInfoUpdated;
            _localActor.OnCustomEvent -= actor_OnCustomEvent;
            _inputController.Destroy();
        }
    }

}
