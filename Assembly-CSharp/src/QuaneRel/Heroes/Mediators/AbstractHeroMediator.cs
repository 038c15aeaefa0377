/*
 * Connects a networked room actor to the local Hero model, its scene dummy and its views.
 * Initialize copies the actor's state into the hero, points the views and controllers at the
 * dummy, and subscribes to actor and attack-view events. Destroy removes those same subscriptions
 * and tears the views and controllers down. The handlers push actor changes (mana, speed, hit
 * points, visibility, buffs, damage, death, respawn) into the hero and its views. StartUpdate runs
 * the subclass's InternalUpdate once per frame while the hero can act, and StopUpdate ends that
 * loop and resets the views.
 */
using System;
using QuaneRel.Client;
using QuaneRel.Events.Game;
using QuaneRel.Heroes.Controllers;
using QuaneRel.Heroes.Dummies;
using QuaneRel.Heroes.Views;
using QuaneRel.InGame;
using QuaneRel.Shared;
using QuaneRel.Utils;
using Logic.AbilitySystem;
using Ninject;
using UnityClient;
using UnityClient.AbilitySystem.ActiveTalents;
using UnityClient.AbilitySystem.Buffs;
using UnityClient.AudioSystem;
using UnityClient.Heroes.Models;
using UnityClient.Unsorted;
using UnityEngine;
using UniRx;
using SimpleLogger;

namespace QuaneRel.Heroes.Mediators
{
    /// <summary>
    /// Subclasses supply ApplyIngameSettings and the per-frame InternalUpdate. They can extend the
    /// virtual event handlers, which stay attached from Initialize until Destroy.
    /// </summary>
    public abstract class AbstractHeroMediator : IInitializable
    {
        protected readonly Hero _hero;

        protected readonly HeroMovementView _movementView;
        protected readonly AbstractHeroAttackView _attackView;
        protected readonly HeroDamageView _damageView;
        protected readonly HeroDeathView _deathView;

        protected readonly BasicHeroAttackController _attackController;
        protected readonly HeroAbilityController _abilityController;
        protected readonly HeroTalentsViewController _talentsViewController;

        private readonly QuaneRelRoomActor _actor;
        protected readonly HeroDummy _dummy;
        private readonly INetworkManager _networkManager;
        private readonly CharacterAudioManager _characterAudioManager;
        protected readonly HeroBuffController _buffController;
        protected readonly HeroActiveTalentsController _heroActiveTalentsController;
        /// <summary>
        /// Starts as Disposable.Empty so StopUpdate, which Destroy and the death handler call, can
        /// dispose it before StartUpdate has ever run.
        /// </summary>
        private IDisposable _updateDisposable = Disposable.Empty;

        protected AbstractHeroMediator(Hero hero, QuaneRelRoomActor actor, HeroMovementView movementView,
            AbstractHeroAttackView attackView, HeroDamageView damageView, HeroDeathView deathView,
            BasicHeroAttackController attackController, HeroAbilityController abilityController,
            HeroDummy dummy,
            HeroBuffController buffController, HeroActiveTalentsController activeTalentsController,
            HeroTalentsViewController talentsViewController,
            INetworkManager networkManager, CharacterAudioManager characterAudioManager)
        {
            _hero = hero;
            _actor = actor;
            _movementView = movementView;
            _attackView = attackView;
            _damageView = damageView;
            _deathView = deathView;
            _attackController = attackController;
            _abilityController = abilityController;

            _dummy = dummy;
            _buffController = buffController;
            _heroActiveTalentsController = activeTalentsController;
            _talentsViewController = talentsViewController;
            _networkManager = networkManager;
            _characterAudioManager = characterAudioManager;
        }

        public Hero Hero { get { return _hero; }}
        /// <summary>
        /// StartUpdate sets this to true and StopUpdate sets it to false. The per-frame filter
        /// checks it on every frame, so clearing it pauses InternalUpdate even before the
        /// subscription is disposed.
        /// </summary>
        public bool UpdateEnabled { get; protected set; }

        public abstract void ApplyIngameSettings();
        protected abstract void InternalUpdate();

        public virtual void Initialize()
        {
            // Transform is assigned both before and after Configure(_actor), so the hero ends up
            // with the dummy's transform even if Configure replaces it.
            _hero.Transform = _dummy.Transform;
            _hero.Configure(_actor);
            _hero.Transform = _dummy.Transform;
            _dummy.Configure(_actor);

            // Info must be set here, before the speed multiplier lookup below reads
            // _hero.Info.Character.Class.Name.
            _hero.Info = _actor.Info;
            _hero.MaxMana.Value = _actor.MaxMana;
            _hero.ManaCurrent.Value = _actor.ManaCurrent;
            _hero.ManaRegen.Value = _actor.ManaRegen;

            _actor.Tag = _hero;
            _hero.PlayerName = _actor.Name;
            _hero.CharacterClassId = _hero.CharacterClassId = _actor.Info.Character.ClassId;


            _movementView.Configure(_dummy);
            _attackView.Configure(_dummy);
            _damageView.Configure(_dummy);
            _deathView.Configure(_dummy);
            // Every handler attached in this method is detached again in Destroy. A new
            // subscription added here needs a matching removal there, or the actor keeps calling
            // into a destroyed mediator.
            _attackView.OnAttackFinihed += AttackView_OnAttackFinihed;
            _attackView.OnAttackStarted += AttackView_OnAttackStarted;

            // The fast-attack animation multiplier is looked up by the hero's class name through
            // the FuseboxxManager singleton.
            _attackView.SetFastAttackAnimSpeedMultiplier(FuseboxxManager.Instance.GetHeroAttackAnimationSpeedFastAttackAnimSpeedMultiplier(_hero.Info.Character.Class.Name));
            _attackController.Configure(_hero, _dummy);

            _hero.InteractWithSurface(UnityClient.AudioSystem.Surface.SurfaceType.Ground);

            _actor.OnOutgoingDamage += Actor_OnOutcomingDamage;
            _actor.OnIncomingDamage += Actor_OnDamaged;
            _actor.OnRespawned += Actor_OnRespawned;
            _actor.OnHitPointsChanged += Actor_OnHitPointsChanged;
            _actor.OnDestroyed += Actor_OnDestroyed;
            _actor.Buffs.OnBuffActivated += Actor_OnBuffActivated;
            _actor.Buffs.OnBuffDeactivated += Actor_OnBuffDeactivated;
            _actor.OnKilledSomeone += Actor_OnKilledSomeone;

            _actor.OnMaxSpeedChanged += Actor_OnMaxSpeedChanged;
            _actor.OnMaxManaChanged += Actor_OnMaxManaChanged;
            _actor.OnManaRgenChanged += Actor_OnManaRgenChanged;
            _actor.OnManaCurrentChanged += Actor_OnManaCurrentChanged;
            _actor.OnIsInvisibleChanged += Actor_OnIsVisibilityChanged;
            _actor.OnAbilityUsed += Actor_OnAbilityUsed;

            _characterAudioManager.Owner = _dummy;
            _characterAudioManager.Configure();

            // Without a network manager, the active-talent controllers are never configured or
            // created and the talents view is not configured. Destroy still calls Destroy on both
            // of them.
            if (_networkManager == null)
            {
                Debug.LogError("Cannot correct set network manager");
            }
            else
            {
                _heroActiveTalentsController.Configure(_networkManager, _hero);
                _heroActiveTalentsController.CreateControllers(_actor.Info.SelectedAbilities);
                _talentsViewController.Configure(_networkManager, _dummy);
            }
        }

        public virtual void SetKingInfo(bool isKing)
        {
            _hero.King.Value = isKing;
        }

        public virtual void Destroy()
        {
            _attackView.OnAttackFinihed -= AttackView_OnAttackFinihed;
            _attackView.OnAttackStarted -= AttackView_OnAttackStarted;

            // Ends the per-frame loop before the handlers are detached. StopUpdate also resets the
            // views.
            StopUpdate();
            _actor.OnOutgoingDamage -= Actor_OnOutcomingDamage;
            _actor.OnIncomingDamage -= Actor_OnDamaged;
            _actor.OnRespawned -= Actor_OnRespawned;
            _actor.OnHitPointsChanged -= Actor_OnHitPointsChanged;
            _actor.OnDestroyed -= Actor_OnDestroyed;
            _actor.Buffs.OnBuffActivated -= Actor_OnBuffActivated;
            _actor.Buffs.OnBuffDeactivated -= Actor_OnBuffDeactivated;
            _actor.OnKilledSomeone -= Actor_OnKilledSomeone;

            _actor.OnMaxSpeedChanged -= Actor_OnMaxSpeedChanged;
            _actor.OnMaxManaChanged -= Actor_OnMaxManaChanged;
            _actor.OnManaRgenChanged -= Actor_OnManaRgenChanged;
            _actor.OnManaCurrentChanged -= Actor_OnManaCurrentChanged;
            _actor.OnIsInvisibleChanged -= Actor_OnIsVisibilityChanged;
            _actor.OnAbilityUsed -= Actor_OnAbilityUsed;

            _attackController.Clear();
            ResetViews();
            _attackView.Destroy();
            _talentsViewController.Destroy();
            _heroActiveTalentsController.Destroy();
        }

        public void StartUpdate()
        {
            UpdateEnabled = true;
            // The Where predicate is checked every frame, so the subscription stays alive while
            // the hero is dead or stunned and only InternalUpdate is skipped. Only StopUpdate
            // disposes the subscription.
            _updateDisposable = Observable.EveryUpdate()
                .Where(
                    v =>
                        UpdateEnabled && !_hero.IsDead.Value && !_hero.Stunned &&
                        !_hero.MovementStunned)
                .Subscribe(_ => InternalUpdate());
        }

        public virtual void StopUpdate()
        {
            UpdateEnabled = false;
            _updateDisposable.Dispose();
            ResetViews();
        }

        /// <summary>
        /// The speed is mapped to a movement type. For example, 0.5 gives Step, 0.2 or any negative
        /// value gives Idle (0.2 is not greater than 0.2), and 1.0 or more gives Run. The raw speed
        /// is stored unchanged afterwards.
        /// </summary>
        protected void ChangeUnitySpeed(float speed)
        {
            if (speed > 0.2f && speed < 1.0f)
            {
                _hero.MovementType.Value = MoveType.Step;
            }
            else if (speed < 1.0f)
            {
                _hero.MovementType.Value = MoveType.Idle;
            }
            else
            {
                _hero.MovementType.Value = MoveType.Run;
            }
            _hero.UnitySpeed.Value = speed;
        }

        /// <summary>
        /// Restores the hero in order: hit points, position, character controller, respawn visuals,
        /// speed from the actor's MaxSpeed with the second argument 0, talent views, and finally
        /// the per-frame loop. Updates resume only after the hero is fully reset.
        /// </summary>
        protected virtual void Actor_OnRespawned(QuaneRelRoomActor.RespawnedEventArgs e)
        {
            SimpleLogger.Logger.Log<AbstractHeroMediator>("player " + _hero.PlayerName + " respawned in position " + e.Transform,false);
            _hero.SetInitialHp(e.HitPoints);
            _hero.Respawn(e.Transform);
            _dummy.CharacterController.Enabled = true;
            _deathView.ShowRespawn(e.Transform);
            _hero.ConfigureSpeed(_actor.MaxSpeed, 0f);
            _talentsViewController.Reset();
            StartUpdate();
        }

        /// <summary>
        /// Disables the character controller and clears pending attacks before the death view is
        /// shown. StopUpdate already clears UpdateEnabled and resets the views, and both are done
        /// again here.
        /// </summary>
        protected virtual void Actor_OnDestroyed()
        {
            SimpleLogger.Logger.Log<AbstractHeroMediator>("player " + _hero.PlayerName + " died",false);
            _hero.Die();
            _characterAudioManager.OnDie();
            _dummy.CharacterController.Enabled = false;
            _attackController.Clear();
            _deathView.ShowDeath();
            StopUpdate();
            UpdateEnabled = false;
            ResetViews();
        }

        /// <summary>
        /// Forwards the kill to the hero's attack handler stream, so subscribers there react to it.
        /// </summary>
        protected virtual void Actor_OnKilledSomeone(QuaneRelRoomActor sender,
            QuaneRelRoomActor.KilledSomeoneEventArgs args)
        {
            _hero.AttackHandler.KillSomeone.OnNext(args);
        }

        protected virtual void Actor_OnDamaged(DamageAppliedEvent e)
        {
            // If the damage source has left or its Tag is not an IAttacker, attacker is null and is
            // still passed to HandleDamage.
            var attackerActor = e.ActorNr.GetPlayerByActorNr();
            IAttacker attacker = attackerActor != null ? attackerActor.Tag as IAttacker : null;
            _characterAudioManager.OnDamaged();
            // The ability name and the talent effect are shown only when the damage is an ability
            // hit that carries an AbilityId. The id is used as a key into _hero.AbilitySettings.
            if (e.AttackType == AttackType.Ability && e.AbilityId != null)
            {
                string name = _hero.AbilitySettings[e.AbilityId.Value].DbEntity.Name;
                _damageView.ShowAbilityDamage(name);
                _talentsViewController.PlayAbility(e.AbilityId.Value, false, Vector3.zero);
            }
            else
            {
                _damageView.ShowRegularDamage();
            }
            // When no ability id is present, -1 is passed in its place.
            _hero.HandleDamage(attacker, e.Damage, e.ChargeK, e.AbilityId ?? -1);

        }

        /// <summary>
        /// Empty here, so subclasses can react to damage the actor deals.
        /// </summary>
        protected virtual void Actor_OnOutcomingDamage(DamageAppliedEvent e)
        {
        }

        /// <summary>
        /// The new HP is stored first, so both HP update-controller checks, which are told whether
        /// this change is regeneration, run against the current value.
        /// </summary>
        protected virtual void Actor_OnHitPointsChanged(object sender, HitPointChangedArgs e)
        {
            _hero.Hp.Value = e.NewValue;
            CheckHPUpdateControllerStatus(e.IsRegen);
            CheckHPUpdateControllerUpdate(e.IsRegen);
        }

        /// <summary>
        /// dy points from the attacker to the hero, so the result is positive when the attacker is
        /// behind the hero. For example, a hero at the origin facing +z with the attacker at
        /// (0,0,-2) gives dy = (0,0,2) and a dot product of 2.
        /// </summary>
        private float GetDot(IAttacker attacker)
        {
            Vector3 dy = _hero.Position - attacker.Transform.Position;
            float dot = Vector3.Dot(_hero.ForwardDirection, dy);
            return dot;
        }

        private void Actor_OnMaxManaChanged(object sender, ValueChangedEventArgs<int> e)
        {
            _hero.MaxMana.Value = e.Value;
        }

        private void Actor_OnManaRgenChanged(object sender, ValueChangedEventArgs<int> e)
        {
            _hero.ManaRegen.Value = e.Value;
        }

        protected virtual void Actor_OnManaCurrentChanged(object sender, ValueChangedEventArgs<int> e)
        {
            _hero.ManaCurrent.Value = e.Value;
        }

        /// <summary>
        /// A max-speed change reconfigures the hero's speed with 0 as the second argument, the same
        /// call the respawn handler makes.
        /// </summary>
        private void Actor_OnMaxSpeedChanged(object sender, ValueChangedExEventArgs<float> e)
        {
            _hero.ConfigureSpeed(e.Value, 0f);
        }

        /// <summary>
        /// Clears the controller's Attacking flag when the attack animation reports it has
        /// finished.
        /// </summary>
        private void AttackView_OnAttackFinihed()
        {
            _attackController.Attacking.Value = false;
        }

        private void AttackView_OnAttackStarted()
        {
            _characterAudioManager.OnAttack(); 
        }

        private void ResetViews()
        {
            _movementView.Reset();
            _attackView.Reset();
            _damageView.Reset();
            _deathView.Reset();
        }

        /// <summary>
        /// Empty here, so subclasses can handle buff activation.
        /// </summary>
        protected virtual void Actor_OnBuffActivated(ActorBuffsManager sender, ActorBuff buff)
        {
        }

        /// <summary>
        /// Every deactivated buff goes to the buff controller. Only buffs with a visual
        /// representation are also removed from the talents view, keyed by their ability id.
        /// </summary>
        protected virtual void Actor_OnBuffDeactivated(ActorBuffsManager sender, ActorBuff args)
        {
            _buffController.DeactivateBuff(args);
            if (! args.IsVisualizable())
                return;
            _talentsViewController.RemoveBuff(args.GetAbilityId());
        }

        protected virtual void Actor_OnAbilityUsed(QuaneRelRoomActor sender,
            QuaneRelRoomActor.AbilityUsedEventArgs e)
        {
        }

        /// <summary>
        /// A true value turns the dummy's stealth mode on and false turns it off.
        /// </summary>
        private void Actor_OnIsVisibilityChanged(object sender, ValueChangedEventArgs<bool> valueChangedEventArgs)
        {
            bool value = valueChangedEventArgs.Value;
            if (value)
            {
                _dummy.StealthMode.Activate();
            }
            else
            {
                _dummy.StealthMode.Deactivate();
            }
        }

        /// <summary>
        /// Together with the next method, this passes the regen flag straight through to the hero.
        /// </summary>
        private void CheckHPUpdateControllerStatus(bool isRegen)
        {
            _hero.CheckHPUpdateControllerStatus(isRegen);
        }

        private void CheckHPUpdateControllerUpdate(bool isRegen)
        {
            _hero.CheckHPUpdateControllerUpdate(isRegen);
        }

        /// <summary>
        /// Returns Vector3.zero for a null target or for this mediator's own actor.
        /// TransformDataNow is used unless it equals a default TransformData, in which case
        /// TransformData is used. Its position components are then copied into a Unity Vector3.
        /// </summary>
        protected Vector3 TargetPosition(QuaneRelRoomActor target)
        {
            if (target == null || target.ID == _actor.ID)
                return Vector3.zero;
            var td = target.TransformDataNow;
            if (default(TransformData).Equals(td))
                td = target.TransformData;
            return new Vector3(td.Position.X, td.Position.Y, td.Position.Z);
        }
    }
}
