/*
 * Represents one remote player's hero by turning room-actor network events into calls on the hero
 * model and its view. Initialize subscribes the actor events, and Destroy unsubscribes the same
 * set. Move events store a target transform and velocity. A per-frame loop, started on respawn and
 * paused while the hero is dead or stunned, eases the transform toward that target. Damage and
 * kill events are also reported to the local hero as hits, misses, assists or its own death, so
 * SetLocalHero must be called before those events arrive.
 */
using System;
using System.Diagnostics;
using System.Linq;
using ExitGames.Client.Photon.LoadBalancing;
using QuaneRel.Client;
using QuaneRel.Client.Serialization;
using QuaneRel.Events.Game;
using QuaneRel.InGame;
using QuaneRel.Shared;
using Ninject;
using SlimMath;
using SlimMathExtensions;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.Heroes.Models;
using UnityClient.MeleeSystem;
using UnityClient.Unsorted;
using UnityEngine;
using Uniject;
using UniRx;
using Debug = UnityEngine.Debug;
using Logger = SimpleLogger.Logger;
using Random = UnityEngine.Random;

namespace UnityClient.Heroes.Controllers
{
    public class RemoteHeroController : AbstractHeroController, IRemoteHeroController
    {
        private readonly IRemoteHeroInfoBillboard _infoBillboard;

        private readonly Stopwatch _timeReceived = Stopwatch.StartNew();

        private readonly ITransform _transform;

        private Hero _localHero;

        public RemoteHeroController(
            TestableGameObject obj,
            INetworkManager networkManager,
            QuaneRelRoomActor actor,
            IHeroView view,
            ITransform transform,
            ICharacterController controller,
            Hero hero,
            IRemoteHeroInfoBillboard infoBillboard,
            IShootManager shootManager,
            RemoteMeleeManager meleeManager,
            ThrowableObjectType type,
            [Resource("GameEntities/Blood_Splatter")] TestableGameObject blood,
            [Resource("AnchorBillboardPoint")] TestableGameObject anchorBullboardPoint,
            bool friendly,
            bool melee)
            : base(obj, networkManager, actor, view, transform, controller, hero, shootManager, meleeManager, blood,
                type, friendly, melee)
        {
            _transform = transform;

            _infoBillboard = infoBillboard;

            // Parenting the anchor under the hero transform makes the billboard anchor move with
            // the hero.
            anchorBullboardPoint.transform.Parent = Hero.Transform;
            _infoBillboard.SetAnchorPoint(anchorBullboardPoint.transform);

            obj.layer = LayerMask.NameToLayer("Remote player");
            obj.name = Actor.Name + "Remote hero ";
        }

        public IRemoteHeroInfoBillboard InfoBillboard
        {
            get { return _infoBillboard; }
        }

        public override void Initialize()
        {
            base.Initialize();

            Hero.CharacterClassId = Actor.Info.Character.ClassId;

            // Every handler added here is removed in Destroy; the two lists must stay in step, or
            // a destroyed controller keeps receiving actor events.
            Actor.OnAttackPreparingStarted += Actor_OnAttackPreparingStarted;
            Actor.OnAttackPreparingInterrupted += Actor_OnAttackPreparingInterrupted;
            Actor.OnMoved += actor_OnMoved;
            Actor.OnOutgoingAttackMelee += Actor_OnOutgoingAttackMelee;
            Actor.OnOutgoingAttackRange += actor_OnShoot;
            Actor.OnIsUsingBlockChanged += actor_OnIsUsingBlockChanged;
            Actor.OnAbilityUsed += actor_OnAbilityUsed;
        }

        public void SetLocalHero(Hero localHero)
        {
            _localHero = localHero;
            // The billboard is bound to this remote hero, not to the local one.
            InfoBillboard.SetHero(Hero);
        }

        protected override void SetKing(bool isKing)
        {
            _infoBillboard.Crown = isKing;
        }

        private Vector3 _newPos;
        private Quaternion _newRot;
        private Vector3 _velocity;

        private void actor_OnMoved(QuaneRelRoomActor sender, ValueChangedEventArgs<MoveEvent> e)
        {
            var transformData = sender.TransformData;

            _newPos = transformData.Position.ToUnityVector3();
            _newRot = transformData.Rotation.ToUnityQuaternion();


            const float teleportSqrDistance = 10;
            // Gaps of at least the square root of 10, about 3.16 units, snap the transform instead
            // of easing it there.
            if ((_transform.Position - _newPos).sqrMagnitude >= teleportSqrDistance)
                _transform.Position = _newPos;

            _velocity = e.Value.Velocity.ToUnityVector3();
            var dot = Vector3.Dot(_transform.Forward, _velocity.normalized);

            // Speed is signed: it is negative when moving against the facing. Facing +z with
            // velocity (0,0,-3) gives dot -1 and Velocity -3.
            Hero.Velocity = dot < 0 ? -_velocity.magnitude : _velocity.magnitude;
            View.MovementHandler.Speed = Hero.Velocity;

            // Restarting the stopwatch makes CalcDistFromVel measure time since this packet.
            _timeReceived.Reset();
            _timeReceived.Start();
        }

        protected override void Actor_OnKilledSomeone(QuaneRelRoomActor sender,
            QuaneRelRoomActor.KilledSomeoneEventArgs args)
        {
            // When the victim is the local player, the local hero is told who killed it, including
            // the ability when one was used.
            if (args.Someone.IsLocal)
            {
                if (args.Data.IsKilledByAbility)
                    _localHero.KilledBySomeoneAbility(Hero, args.Data.UsedAbility);
                else
                    _localHero.KilledBySomeone(Hero);
            }

            if (args.Data.KillAssisters != null && args.Data.KillAssisters.Length > 0)
                for (var i = 0; i < args.Data.KillAssisters.Length; i++)
                {
                    // The loop stops at the first match, so the local hero gets at most one assist
                    // notification per kill.
                    if (args.Data.KillAssisters[i] == _localHero.ActorId)
                    {
                        _localHero.AttackHandler.AssistKill.OnNext(args);
                        break;
                    }
                }

            var someoneTag = args.Someone.Tag as IAttacker;

            // The killer's handler is notified before Die is called on the victim.
            Hero.AttackHandler.KillSomeone.OnNext(args);

            ((Hero)someoneTag).Die();
        }

        private void Actor_OnAttackPreparingStarted(QuaneRelRoomActor sender, EventArgs args)
        {
            Hero.AttackHandler.PrepareAttack();
        }

        private void Actor_OnAttackPreparingInterrupted(QuaneRelRoomActor sender, EventArgs args)
        {
            Hero.AttackHandler.PreparingAttack.Value = false;
        }

        private void Actor_OnOutgoingAttackMelee(OutgoingAttackMeleeEvent e)
        {
            Hero.AttackHandler.MeleeAttack(e.ChargeK);
        }

        private void actor_OnShoot(OutgoingAttackRangeEvent e)
        {
            // A nonzero target that no longer resolves to a player drops the shot; otherwise the
            // shot is replayed with the stored throwable type and charge.
            if (e.TargetActorNr != 0)
            {
                var targetPlayer = GetPlayerByActorNr(e.TargetActorNr);
                if (targetPlayer == null)
                    return;
                var targetHero = targetPlayer.Tag as Hero;

                ShootManager.Shoot(ThrowableObjectType, e.ChargeK);
            }
            else
                ShootManager.Shoot(ThrowableObjectType, e.ChargeK);
        }

        private void actor_OnIsUsingBlockChanged(object sender, ValueChangedEventArgs<bool> e)
        {
            // The model flag is set before the view animation switches.
            Hero.Blocking = e.Value;
            if (e.Value)
            {
                View.AttackHandler.Block();
            }
            else
            {
                View.AttackHandler.Unblock();
            }
        }

        protected override void Actor_OnDamaged(DamageAppliedEvent e)
        {
            // Zero damage counts as a miss: it is reported only when the local hero made the
            // attack, and no damage is applied.
            if (e.Damage == 0) //miss
            {
                if (e.ActorNr == _localHero.ActorId)
                {
                    _localHero.AttackHandler.MissTarget.OnNext(Hero);
                    Debug.LogError("local hero miss target " + Hero.ActorId);
                }

                return;
            }

            // The attacker is looked up by actor number; an actor that has left, or one without an
            // attacker tag, gives a null attacker.
            var attackerPlayer = GetPlayerByActorNr(e.ActorNr);
            var attacker = attackerPlayer != null ? attackerPlayer.Tag as IAttacker : null;

            if (e.AttackType == AttackType.Ability)
            {
                // Ability damage is reported only when an ability id came with the event.
                if (e.AbilityId.HasValue)
                    Hero.AttackHandler.ReceiveDamageBySomeoneAbility(attacker, e.AbilityId.Value);
            }

            // Only melee and ranged hits by the local hero count as its own hits.
            if (attacker != null && attacker.ActorId == _localHero.ActorId)
            {
                if ((e.AttackType == AttackType.Melee) || (e.AttackType == AttackType.Range))
                {
                    _localHero.AttackHandler.HitSomeone(Hero, e.ChargeK, e.Damage);
                }
            }

            // Without an ability id, -1 is passed as the ability.
            Hero.HandleDamage(attacker, e.Damage, e.ChargeK, e.AbilityId ?? -1);
        }

        private void actor_OnAbilityUsed(QuaneRelRoomActor sender, QuaneRelRoomActor.AbilityUsedEventArgs args)
        {
            if (args.Target == null)
            {
                // A null target means an untargeted use.
                Hero.AbilityHandler.UseAbility(args.AbilitySettings, null);
                return;
            }

            var targetHero = args.Target.Tag as Hero;
            // A target without a Hero tag is logged, but the ability is still used, with a null
            // target.
            if (targetHero == null)
                Debug.LogError("targetHero == null when try to use ability " + args.AbilitySettings.DbEntity.Name);
            Hero.AbilityHandler.UseAbility(args.AbilitySettings, targetHero);
        }

        protected override void Actor_OnRespawned(QuaneRelRoomActor.RespawnedEventArgs e)
        {
            base.Actor_OnRespawned(e);

            // Per-frame movement begins only after a respawn.
            StartUpdate();
        }

        protected override void actor_OnDestroyed()
        {
            base.actor_OnDestroyed();
            _updateDisposable.Dispose();
        }

        #region update

        protected void StartUpdate()
        {
            // The filter is checked every frame, so while the hero is dead or stunned the
            // subscription stays but movement pauses, and it resumes without subscribing again.
            _updateDisposable = Observable.EveryUpdate()
                .Where(v => !Hero.IsDead.Value && !Hero.Stunned && !Hero.MovementStunned)
                .Subscribe(_ => { InternalUpdate(); });
        }

        /// <summary>
        /// for disable update when IsDead
        /// </summary>
        private IDisposable _updateDisposable = Disposable.Empty;

        protected override void InternalUpdate()
        {
            var newMove = _newPos + CalcDistFromVel();

            var oldY = newMove.y;
            newMove = Vector3.Lerp(NullY(_transform.Position), NullY(newMove), LerpPosition * Time.deltaTime);
            newMove.y = Mathf.Lerp(_transform.Position.y, oldY, LerpPositionVertical * Time.deltaTime);

            _transform.Position = newMove;

            // The animation gets the current and target rotations before the slerp, so it sees the
            // whole remaining turn.
            View.MovementHandler.SetAnimationRotation(_transform.Rotation, _newRot);
            _transform.Rotation = Quaternion.Slerp(_transform.Rotation, _newRot, LerpRotation * Time.deltaTime);

            // The view is updated after the transform has moved.
            View.Update();
        }

        protected static Vector3 NullY(Vector3 v)
        {
            v.y = 0;
            return v;
        }

        private const float LerpPosition = 2;
        private const float LerpPositionVertical = 2;
        private const float LerpRotation = 5;
        private const float TeleportSqrDistance = 10;

        private Vector3 CalcDistFromVel()
        {
            // Velocity (2,0,0) with 250 ms since the last move event gives an offset of (0.5,0,0).
            return _velocity * (_timeReceived.ElapsedMilliseconds / 1000f);
        }

        #endregion

        public override void Destroy()
        {
            base.Destroy();

            DestroyAimManagers();

            Actor.OnAttackPreparingStarted -= Actor_OnAttackPreparingStarted;
            Actor.OnAttackPreparingInterrupted -= Actor_OnAttackPreparingInterrupted;
            Actor.OnMoved -= actor_OnMoved;
            Actor.OnOutgoingAttackMelee -= Actor_OnOutgoingAttackMelee;
            Actor.OnOutgoingAttackRange -= actor_OnShoot;
            Actor.OnIsUsingBlockChanged -= actor_OnIsUsingBlockChanged;
            Actor.OnAbilityUsed -= actor_OnAbilityUsed;

            // The update loop is disposed so no frame runs after teardown; the billboard and the
            // game object are destroyed last.
            _updateDisposable.Dispose();

            _infoBillboard.Destroy();
            if (Obj != null)
            {
                Obj.Destroy();
            }

            Logger.Log("Dispose remote controller", false);
        }
    }
}
