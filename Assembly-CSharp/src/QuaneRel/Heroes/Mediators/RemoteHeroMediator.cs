/*
 * Drives a hero controlled by another player from its room actor's events. Move, melee, ranged,
 * ability, hit point and buff events feed the move controller, attack controller, HUD and talent
 * views. Each update only advances local movement and refreshes the movement view. Initialize
 * subscribes to these events and to stealth state, and keeps the dummy hidden until the first
 * respawn. Destroy undoes the subscriptions and destroys the HUD, sight controller and dummy
 * object. Friendliness is fixed at construction and passed to the hero, stealth mode and talent
 * views.
 */
using System.Collections.Generic;
using QuaneRel.Client;
using QuaneRel.Events.Game;
using QuaneRel.Heroes.Controllers;
using QuaneRel.Heroes.Dummies;
using QuaneRel.Heroes.Views;
using QuaneRel.Shared;
using QuaneRel.Utils;
using Logic.AbilitySystem;
using SlimMathExtensions;
using UniRx;
using UnityClient;
using UnityClient.AbilitySystem.ActiveTalents;
using UnityClient.AbilitySystem.Buffs;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.Heroes;
using UnityClient.Heroes.Models;
using UnityEngine;

namespace QuaneRel.Heroes.Mediators
{
    public class RemoteHeroMediator : AbstractHeroMediator
    {
        private readonly QuaneRelRoomActor _actor;
        private readonly RemoteHeroMoveController _moveController;
        private readonly RemoteHeroUnderSightController _remoteHeroUnderSightController;
        private readonly RemoteHeroHudController _heroHudController;

        /// <summary>
        /// Holds the stealth subscription made in Initialize. It is disposed in Destroy.
        /// </summary>
        private readonly CompositeDisposable _disposable;
        private readonly bool _friendly;
        /// <summary>
        /// Last known hit points, used to detect healing. Zero means no baseline yet: at start and
        /// after death.
        /// </summary>
        private int _previousHitpoints;

        public RemoteHeroMediator(Hero hero, HeroMovementView movementView,
            AbstractHeroAttackView attackView,
            HeroDamageView damageView,
            HeroDeathView deathView,
            QuaneRelRoomActor actor,
            RemoteHeroMoveController moveController,
            BasicHeroAttackController attackController,
            HeroAbilityController abilityController,
            HeroDummy dummy,
            bool friendly,
            RemoteHeroUnderSightController remoteHeroUnderSightController,
            RemoteHeroHudController heroHudController,
            HeroBuffController buffController,
            HeroActiveTalentsController activeTalentsController,
            HeroTalentsViewController talentsViewController,
            INetworkManager networkManager,
            CharacterAudioManager characterAudioManager)
            : base(hero, actor, movementView, attackView, damageView, deathView,
                attackController, abilityController, dummy,
                buffController,
                activeTalentsController,
                talentsViewController,
                networkManager,
                characterAudioManager)
        {
            _actor = actor;
            _moveController = moveController;
            _remoteHeroUnderSightController = remoteHeroUnderSightController;
            _heroHudController = heroHudController;
            _friendly = friendly;

            _disposable = new CompositeDisposable();
        }

        public RemoteHeroHudController HeroHudController => _heroHudController;

        public override void Initialize()
        {
            base.Initialize();

            _hero.Friendly = _friendly;

            _dummy.Obj.layer = LayerMask.NameToLayer("Remote player");
            _dummy.Obj.name = _actor.Name + " / Remote hero";

            _dummy.StealthMode.Configure(_friendly);
            // When stealth becomes active, the HUD and the talents view both mark the dummy as
            // hidden. Both take the inverse of the stealth flag; the HUD is hidden before its
            // visibility checks stop, since Visible is ignored while CalcVisibility is false.
            _dummy.StealthMode.IsActive.Subscribe(visible =>
            {
                Debug.Log("StealthMode Active = " + visible);
                _heroHudController.Visible = !visible;
                _heroHudController.CalcVisibility = !visible;
                _talentsViewController.DummyIsVisible = !visible;
            }).AddTo(_disposable);

            _moveController.Configure(_dummy.Transform);

            // The HUD is anchored to the dummy's billboard point. The sight controller is then
            // given the HUD's crosshair, so the HUD must be configured first.
            _heroHudController.Configure(_hero, _dummy.AnchorBillboardPoint);

            _remoteHeroUnderSightController.Configure(_hero, _heroHudController.CrosshairSight);

            _actor.OnMoved += Actor_OnMoved;
            _actor.OnOutgoingAttackMelee += Actor_OnOutgoingAttackMelee;
            _actor.OnOutgoingAttackRange += Actor_OnShoot;
            _actor.OnAbilityUsed += Actor_OnAbilityUsed;

            // The dummy stays inactive until Actor_OnRespawned turns it on.
            _dummy.UnityObject.SetActive(false);
        }

        public override void ApplyIngameSettings()
        {
        }

        public override void SetKingInfo(bool isKing)
        {
            base.SetKingInfo(isKing);
            _heroHudController.Crown = isKing;
        }

        /// <summary>
        /// Base teardown runs first, then the actor events are detached. Disposing the composite
        /// ends the stealth subscription.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            _actor.OnMoved -= Actor_OnMoved;
            _actor.OnOutgoingAttackMelee -= Actor_OnOutgoingAttackMelee;
            _actor.OnOutgoingAttackRange -= Actor_OnShoot;
            _actor.OnAbilityUsed -= Actor_OnAbilityUsed;

            _heroHudController.Destroy();
            _remoteHeroUnderSightController.Destroy();
            _dummy.Obj.Destroy();

            _disposable.Dispose();
        }

        protected override void InternalUpdate()
        {
            _moveController.UpdateLocalMovement();
            UpdateView();
        }

        protected override void Actor_OnHitPointsChanged(object sender, HitPointChangedArgs e)
        {
            base.Actor_OnHitPointsChanged(sender, e);

            _heroHudController.HandleHeroChangeHp(e.NewValue);

            // With no baseline, it is seeded from the actor's current hit points rather than zero,
            // so the first change isn't read as a large heal.
            if (_previousHitpoints == 0)
            {
                _previousHitpoints = _actor.HitPoints;
            }

            // Healing plays on regeneration or any rise. Example: baseline 80, new 95 plays it;
            // new 70 does not.
            if (e.IsRegen || e.NewValue > _previousHitpoints)
            {
                _talentsViewController.PlayHealingEffect();
            }

            _previousHitpoints = e.NewValue;
        }

        protected override void Actor_OnRespawned(QuaneRelRoomActor.RespawnedEventArgs e)
        {
            base.Actor_OnRespawned(e);

            // Shows the dummy hidden since Initialize or since death.
            _dummy.UnityObject.SetActive(true);

            _heroHudController.HandleHeroRespawn();

            // Resets the healing baseline to the respawned hit points.
            _previousHitpoints = _actor.HitPoints;

            _attackView.Reset();
        }

        protected override void Actor_OnDestroyed()
        {
            base.Actor_OnDestroyed();

            _heroHudController.HandleHeroDead();
            // Both speeds are zeroed so the dead hero stops animating movement. The zero baseline
            // makes the next hit point change reseed it.
            _moveController.CurrentSpeed = 0;
            _moveController.ExpectedSpeed = 0;
            _previousHitpoints = 0;
        }

        private void Actor_OnMoved(QuaneRelRoomActor sender, ValueChangedEventArgs<MoveEvent> e)
        {
            // The sender's transform data and velocity go to the move controller. Speed is signed
            // against the dummy's forward, as for the local hero: backward movement gives a
            // negative Velocity.
            var velocity = e.Value.Velocity.ToUnityVector3();
            _moveController.SetMoveData(sender.TransformData, velocity);

            var dot = Vector3.Dot(_dummy.Transform.Forward, velocity.normalized);
            _hero.Velocity = dot >= 0 ? velocity.magnitude : -velocity.magnitude;

            ChangeUnitySpeed(_moveController.CurrentSpeed);

            // The signed speed becomes the expected speed, after ChangeUnitySpeed has used the
            // controller's current speed.
            _moveController.ExpectedSpeed = _hero.Velocity;
        }

        private void Actor_OnOutgoingAttackMelee(OutgoingAttackMeleeEvent e)
        {
            // Remote melee attacks pass no target list. Damage isn't resolved here.
            _attackController.MakeAttack(null);
            _attackView.MakeAttack();
        }

        private void Actor_OnShoot(OutgoingAttackRangeEvent e)
        {
            // The list holds null when the target actor's Tag isn't an IAimable.
            var target = e.TargetActorNr.GetPlayerByActorNr().Tag as IAimable;
            _attackController.MakeAttack(new List<IAimable> { target });
            _attackView.MakeAttack();
        }
        
        protected override void Actor_OnAbilityUsed(QuaneRelRoomActor sender, QuaneRelRoomActor.AbilityUsedEventArgs args)
        {
            // The side is set before playing, so the effect is shown as friendly or hostile.
            _talentsViewController.IsFriendly = _friendly;
            _talentsViewController.PlayAbility(args.AbilitySettings.DbEntity.Id, _dummy, TargetPosition(args.Target));
            
            // The HUD then copies DummyIsVisible, which the stealth subscription also sets. The
            // HUD follows the talents view after an ability.
            var visible = _talentsViewController.DummyIsVisible;
            _heroHudController.Visible = visible;
            _heroHudController.CalcVisibility = visible;
        }

        private void UpdateView()
        {
            _movementView.SetSpeed(_moveController.CurrentSpeed);
            _movementView.SetRotation(_moveController.CurrentRotationAngle);
        }
        
        protected override void Actor_OnBuffActivated(ActorBuffsManager sender, ActorBuff buff)
        {
            // Unlike the local hero, there is no ignore check, no HUD entry, and a null
            // description.
            var abilityId = TalentsUtility.GetAbilityId(buff);
            _buffController.CreateController(buff, _hero, abilityId);
            _buffController.ActivateBuff(buff, null);
            
            if (TalentsUtility.IsVisualizable(buff))
            {
                _talentsViewController.IsFriendly = _friendly;
                _talentsViewController.AddBuff(abilityId);
            }
        }
        
        protected override void Actor_OnBuffDeactivated(ActorBuffsManager sender, ActorBuff args)
        {
            base.Actor_OnBuffDeactivated(sender, args);
            
            // After base handling, HUD visibility is resynced from the talents view's dummy
            // visibility.
            var visible = _talentsViewController.DummyIsVisible;
            _heroHudController.Visible = visible;
            _heroHudController.CalcVisibility = visible;
        }
    }
}
