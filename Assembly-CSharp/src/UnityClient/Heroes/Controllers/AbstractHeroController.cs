/*
 * Binds one networked room actor to a client-side Hero model and its view. The constructor copies
 * actor data such as info and mana into the Hero and attaches the view and the blood effect.
 * Initialize then subscribes to actor events, which update the Hero, and to Hero streams and
 * events, which drive the view's movement, attack, ability, buff, damage and death animations.
 * Subclasses handle kills, incoming damage and their own update step. Destroy detaches handlers,
 * disposes the stream subscriptions, then destroys the view, the Hero and the game object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using QuaneRel.Client;
using QuaneRel.Db.Model.AbilitySettings;
using QuaneRel.Events.Game;
using QuaneRel.Shared;
using Ninject;
using SimpleLogger;
using UnityClient.AbilitySystem.Buffs;
using UnityClient.AudioSystem;
using UnityClient.AudioSystem.Surface;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.Heroes.Models;
using UnityClient.MeleeSystem;
using UnityClient.Unsorted;
using UniRx;
using Uniject;
using UnityEngine;
using SurfaceType = UnityClient.AudioSystem.Surface.SurfaceType;
using Logger = SimpleLogger.Logger;

namespace UnityClient.Heroes.Controllers
{
    public abstract class AbstractHeroController : TestableComponent, IHeroController, IInitializable, IHitReceiver, IDestoyable
    {
        private readonly Hero _hero;
        private readonly IHeroView _view;
        private readonly ITransform _transform;
        private readonly QuaneRelRoomActor _actor;
        private readonly bool _melee;
        private readonly IShootManager _shootManager;
        private readonly MeleeManager _meleeManager;
        private readonly INetworkManager _networkManager;
        private CharacterAudioManager _characterAudioManager;

        /// <summary>
        /// Holds every UniRx subscription made in Initialize; Destroy clears them in one step.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        protected abstract void Actor_OnKilledSomeone(QuaneRelRoomActor sender, QuaneRelRoomActor.KilledSomeoneEventArgs args);
        protected abstract void Actor_OnDamaged(DamageAppliedEvent e);
        protected abstract void InternalUpdate();

        protected AbstractHeroController(TestableGameObject obj,
            INetworkManager networkManager,
            QuaneRelRoomActor actor,
            IHeroView view,
            ITransform transform,
            ICharacterController controller,
            Hero hero,
            IShootManager shootManager,
            MeleeManager meleeManager,
            [Resource("GameEntities/Blood_Splatter")]TestableGameObject blood,
            ThrowableObjectType type,
            bool friendly,
            bool melee) : base(obj)
        {
            _networkManager = networkManager;
            _hero = hero;
            _actor = actor;
            _transform = transform;
            _melee = melee;
            _shootManager = shootManager;
            _meleeManager = meleeManager;

            ThrowableObjectType = type;
            // Friendly, Transform and Info are set here, before Initialize, so they are already in
            // place when the view and managers are configured.
            _hero.Friendly = friendly;
            _hero.Transform = _transform;
            _hero.Info = _actor.Info;
            // Seeds the mana properties from the actor so the Hero shows current values before any
            // mana change event arrives; those handlers are attached only in Initialize.
            _hero.MaxMana.Value = _actor.MaxMana;
            _hero.ManaCurrent.Value = _actor.ManaCurrent;
            _hero.ManaRegen.Value = _actor.ManaRegen;

            _view = view;
            _view.SetTransform(_transform);
            _view.MovementHandler.SetController(controller);

            // Parents the blood splatter object under this hero's object so it follows the hero.
            blood.transform.Parent = obj.transform;
        }

        public Hero Hero
        {
            get { return _hero; }
        }

        public IHeroView View
        {
            get { return _view; }
        }

        protected QuaneRelRoomActor Actor
        {
            get { return _actor; }
        }

        public IShootManager ShootManager
        {
            get { return _shootManager; }
        }

        protected MeleeManager MeleeManager
        {
            get { return _meleeManager; }
        }

        public ThrowableObjectType ThrowableObjectType { get; set; }

        /// <summary>
        /// Should run once after construction; a second call would register every event handler and
        /// stream subscription twice.
        /// </summary>
        public virtual void Initialize()
        {
            _view.SetHero(_hero);
            // Stores the Hero on the actor's Tag so code holding only the actor can reach the
            // model.
            _actor.Tag = _hero;
            _hero.PlayerName = _actor.Name;
            _hero.CharacterClassId = _hero.CharacterClassId = _actor.Info.Character.ClassId;

            // Actor events feed the Hero model; the handlers below copy hit points, mana, speed,
            // buffs and pushes into it.
            _actor.OnIncomingDamage += Actor_OnDamaged;
            _actor.OnRespawned += Actor_OnRespawned;
            _actor.OnHitPointsChanged += actor_OnHitPointsChanged;
            _actor.OnDestroyed += actor_OnDestroyed;

            _actor.Buffs.OnBuffActivated += actor_OnBuffActivated;
            _actor.Buffs.OnBuffDeactivated += actor_OnBuffDeactivated;

            _actor.OnKilledSomeone += Actor_OnKilledSomeone;

            _actor.OnPushed += actor_OnPushed;

            _actor.OnMaxSpeedChanged += actor_OnMaxSpeedChanged;

            _actor.OnMaxManaChanged += actor_OnMaxManaChanged;
            _actor.OnManaRgenChanged += actor_OnManaRgenChanged;
            _actor.OnManaCurrentChanged += actor_OnManaCurrentChanged;

            _hero.Move
                .Subscribe(Hero_OnMove)
                .AddTo(_disposables);

            _hero.Jump
                .Subscribe(hero_OnJump)
                .AddTo(_disposables);

            // MegaJump is split by value: true starts the view's mega jump, false stops it.
            _hero.MegaJump
                .Where(v => v)
                .Subscribe(hero_OnMegaJump)
                .AddTo(_disposables);
            
            _hero.MegaJump
                 .Where(v => !v)
                 .Subscribe(hero_OnStopMegaJump)
                 .AddTo(_disposables);

            _hero.Push
                .Subscribe(hero_OnPush)
                .AddTo(_disposables);

            _hero.AttackHandler.PreparingAttack
                .Subscribe(OnPrepareAttack)
                .AddTo(_disposables);

            // Attack, ability, buff and hit notifications are plain C# events rather than streams,
            // so Destroy removes each one by hand.
            _hero.AttackHandler.OnMeleeAttack += Hero_OnMeleeAttack;
            _hero.AttackHandler.OnMeleeAttackAtTarget += Hero_OnMeleeAttackAtTarget;
            _hero.AttackHandler.OnRangeAttackAtTarget += Hero_OnRangeAttackAtTarget;
            _hero.AttackHandler.OnRangeAttack += Hero_OnRangeAttack;

            _hero.AbilityHandler.OnAbilityUsed += Hero_OnAbilityUsed;
            _hero.AbilityHandler.OnAbilityStopped += hero_OnAbilityStopped;

            _hero.BuffHandler.OnBuffActivated += hero_OnBuffActivated;
            _hero.BuffHandler.OnBuffDeactivated += hero_OnBuffDeactivated;

            _hero.OnHit += hero_OnHit;
            _hero.OnDamaged += hero_OnDamaged;


            // Only true values reach hero_OnDie; IsDead turning false does nothing here.
            _hero.IsDead
                .Where(v => v)
                .Subscribe(_ => hero_OnDie())
                .AddTo(_disposables);

            _hero.King
                .Subscribe(SetKing)
                .AddTo(_disposables);


            _meleeManager.Configure(_hero);
            _shootManager.Configure(_hero);
            // The shoot manager's spawner delay is copied from the view's attack handler.
            _shootManager.Spawner.Delay = _view.AttackHandler.SpawnThrowableDelay;
            _hero.Configure(_actor);

            _hero.InteractWithSurface(SurfaceType.Ground);
        }

        /// <summary>
        /// _characterAudioManager is never assigned in the code shown; while it is unset, this call
        /// and the ones in Destroy are skipped.
        /// </summary>
        public virtual void ApplyIngameSettings()
        {
            if (_characterAudioManager != null)
            {
                _characterAudioManager.Configure();
            }
        }

        /// <summary>
        /// Empty hook that subclasses override to react to each King value.
        /// </summary>
        protected virtual void SetKing(bool isKing)
        {
        }

        /// <summary>
        /// Using an ability cancels any attack in progress: it clears the attacking and preparing
        /// flags, resets the charge power to 0, then passes the ability's database id to the view
        /// as its animation index.
        /// </summary>
        protected virtual void Hero_OnAbilityUsed(BasicAbilitySettings settings, Hero target)
        {
            Hero.AttackHandler.Attacking.Value = false;
            Hero.AttackHandler.PreparingAttack.Value = false;
            Hero.AttackPowerHandler.CurrentPower.Value = 0;
            _view.SetAbilityIndex(settings.DbEntity.Id);
        }

        private void Hero_OnMove(float angle)
        {
            // Divides the angle by 180, so 90 stores 0.5 and 180 stores 1.
            _hero.Rotation01 = angle / 180;
            _view.MovementHandler.Move(angle);
        }

        private void hero_OnJump(float jumpSpeed) 
        {
            _view.MovementHandler.Jump();
        }

        private void hero_OnMegaJump(bool val)
        {
            _view.MovementHandler.MegaJump();
        }

        private void hero_OnStopMegaJump(bool val)
        {
            _view.MovementHandler.StopMegaJump();
        }

        private void hero_OnPush(bool val) 
        {
            _view.MovementHandler.Push();
        }

        /// <summary>
        /// True starts the prepare animation and false stops it.
        /// </summary>
        protected virtual void OnPrepareAttack(bool val)
        {
            if (val)
            {
                _view.AttackHandler.PrepareAttack();
            }
            else
            {
                _view.AttackHandler.StopPrepareAttack();
            }
        }

        /// <summary>
        /// The melee animations play only for melee heroes, while the ranged handlers below play
        /// whatever _melee holds.
        /// </summary>
        protected virtual void Hero_OnMeleeAttack(float chargeProgress)
        {
            if (_melee)
            {
                _view.AttackHandler.Attack(chargeProgress);
            }
        }

        private void hero_OnAbilityStopped()
        {
            // Index 0 clears the ability animation; buff deactivation uses 0 the same way.
            _view.SetAbilityIndex(0);
        }

        private void hero_OnBuffActivated(BasicBuff buff)
        {
            Logger.Log("buff = " + buff.SharedSettings.Name);
            // Only buffs with a positive animator parameter change the view on activation, but
            // deactivation always resets the index to 0.
            if (buff.BuffActivateAnimatorParameter > 0)
            {
                _view.SetBuffIndex(buff.BuffActivateAnimatorParameter);
            }
        }

        private void hero_OnBuffDeactivated(BasicBuff buff)
        {
            Logger.Log("buff = " + buff.SharedSettings.Name);
            _view.SetBuffIndex(0);
        }

        protected virtual void Hero_OnMeleeAttackAtTarget(List<IAimable> targets, float chargeProgress)
        {
            if (_melee)
            {
                _view.AttackHandler.Attack(chargeProgress);
            }
        }

        protected virtual void Hero_OnRangeAttack(float chargeProgress)
        {
            _view.AttackHandler.Attack(chargeProgress);
        }

        protected virtual void Hero_OnRangeAttackAtTarget(Hero target, float chargeProgress)
        {
            _view.AttackHandler.Attack(chargeProgress);
        }

        private void hero_OnHit(IHitReceiver receiver)
        {
            // Looks up the hit hero's player in the current room only to log its id.
            Player player = GetPlayerByActorNr(receiver.Hero.ActorId);
            SimpleLogger.Logger.Log("actor has been hitted, " + player.ID);
        }

        /// <summary>
        /// The dot product is below 0.2 when the attacker is roughly in front of or beside this
        /// hero rather than behind it, and that flag is passed to the damage animation; without an
        /// attacker the flag is false.
        /// </summary>
        private void hero_OnDamaged(IAttacker attacker, int damage, float chargeK, int abilityId)
        {
            _view.AttackHandler.HandleDamage(abilityId, attacker != null && GetDot(attacker.Transform) < 0.2);
        }

        private void hero_OnDie()
        {
            _hero.AttackHandler.Reset();
            _view.Die();
        }

        /// <summary>
        /// Returns the dot product of this hero's forward vector with the vector from the attacker
        /// to the hero, not normalized, so it grows with distance. With forward (0,0,1) and the
        /// hero at the origin, an attacker at (0,0,-2) behind gives 2, and one at (0,0,3) ahead
        /// gives -3.
        /// </summary>
        private float GetDot(ITransform attaker)
        {
            float dotRes;

            Vector3 diffVector = _transform.Position - attaker.Position;
            dotRes = Vector3.Dot(_transform.Forward, diffVector);

            return dotRes;
        }

        private void actor_OnMaxManaChanged(object sender, ValueChangedEventArgs<int> e)
        {
            _hero.MaxMana.Value = e.Value;
        }

        private void actor_OnManaRgenChanged(object sender, ValueChangedEventArgs<int> e)
        {
            _hero.ManaRegen.Value = e.Value;
        }

        private void actor_OnManaCurrentChanged(object sender, ValueChangedEventArgs<int> e)
        {
            _hero.ManaCurrent.Value = e.Value;
        }

        private void actor_OnMaxSpeedChanged(object sender, ValueChangedExEventArgs<float> e)
        {
            // The multiplier is the new max speed over the speed stored at respawn; for example, 6
            // over 5 gives 1.2.
            Hero.AdditionalSpeedK = e.Value / Hero.InitialActorSpeed;
        }

        private void actor_OnPushed(object sender)
        {
            // An actor push is passed on through the Hero's Push stream, which Initialize routes
            // to the view's Push animation.
            _hero.Push.OnNext(true);
        }

        /// <summary>
        /// The view resets first, then HP and position. The speed baseline is re-read from the
        /// actor's current MaxSpeed and the multiplier is set back to 1, so speed changes from
        /// before death do not carry over.
        /// </summary>
        protected virtual void Actor_OnRespawned(QuaneRelRoomActor.RespawnedEventArgs e)
        {
            _view.Respawn();
            _hero.SetInitialHp(e.HitPoints);
            _hero.Respawn(e.Transform);
            _hero.SetInitialActorSpeed(_actor.MaxSpeed);
            _hero.AdditionalSpeedK = 1;
        }

        private void actor_OnHitPointsChanged(object sender, HitPointChangedArgs e)
        {
            _hero.Hp.Value = e.NewValue;
        }

        private void actor_OnBuffActivated(ActorBuffsManager sender, ActorBuff args)
        {
            _hero.BuffHandler.ActivateBuff(args);
        }

        private void actor_OnBuffDeactivated(ActorBuffsManager sender, ActorBuff args)
        {
            _hero.BuffHandler.DeactivateBuff(args);
        }

        protected virtual void actor_OnDestroyed()
        {
            // Destruction of the actor is handled as the hero's death.
            _hero.Die();
            Logger.Log("Hero die");
        }

        protected Player GetPlayerByActorNr(int actorNr)
        {
            // Casts the client's current game to a Photon Room and looks the player up by actor
            // number.
            var currentGame = (Room)_networkManager.Client.GameService.CurrentGame;
            return currentGame.GetPlayer(actorNr);
        }

        protected QuaneRel.Db.Model.Entities.UserAbility GetAbilityById(int dbEntityId)
        {
            // Enumerable.First throws when the user has no ability with a matching id.
            return _networkManager.Client.User.DbEntity.Abilities.First(ua => ua.AbilityId.Value == dbEntityId);
        }

        protected float GetCooldownByClassId(int classId)
        {
            // Scales the class's AttackPreparationMaxTime by 0.001, so 1500 becomes 1.5; the
            // lookup uses the actor's own class id.
            return _networkManager.Client.StaticData.Classes[_actor.Info.Character.ClassId].AttackPreparationMaxTime * 0.001f;
        }

        /// <summary>
        /// Destroys both aim managers; Destroy below does not call this, so it is invoked
        /// separately.
        /// </summary>
        public void DestroyAimManagers()
        {
            _meleeManager.AimManager.Destroy();
            _shootManager.AimManager.Destroy();
        }

        /// <summary>
        /// Handlers are removed and subscriptions disposed before the view and Hero are destroyed,
        /// so Hero streams and actor events stop reaching the view once it is torn down.
        /// </summary>
        public virtual void Destroy()
        {
            if (_characterAudioManager != null)
            {
                _characterAudioManager.RemoveAudioSources();
            }
            _actor.OnIncomingDamage -= Actor_OnDamaged;
            _actor.OnRespawned -= Actor_OnRespawned;

            _actor.OnHitPointsChanged -= actor_OnHitPointsChanged;
            _actor.OnDestroyed -= actor_OnDestroyed;

            _actor.Buffs.OnBuffActivated -= actor_OnBuffActivated;
            _actor.Buffs.OnBuffDeactivated -= actor_OnBuffDeactivated;

            _actor.OnKilledSomeone -= Actor_OnKilledSomeone;
            _actor.OnMaxSpeedChanged -= actor_OnMaxSpeedChanged;

            _actor.OnMaxManaChanged -= actor_OnMaxManaChanged;
            _actor.OnManaRgenChanged -= actor_OnManaRgenChanged;
            _actor.OnManaCurrentChanged -= actor_OnManaCurrentChanged;

            _disposables.Clear();

            _hero.AbilityHandler.OnAbilityUsed -= Hero_OnAbilityUsed;

            _hero.AttackHandler.OnMeleeAttack -= Hero_OnMeleeAttack;
            _hero.AttackHandler.OnMeleeAttackAtTarget -= Hero_OnMeleeAttackAtTarget;
            _hero.AttackHandler.OnRangeAttackAtTarget -= Hero_OnRangeAttackAtTarget;
            _hero.AttackHandler.OnRangeAttack -= Hero_OnRangeAttack;

            _hero.AbilityHandler.OnAbilityStopped -= hero_OnAbilityStopped;

            _hero.BuffHandler.OnBuffActivated -= hero_OnBuffActivated;
            _hero.BuffHandler.OnBuffDeactivated -= hero_OnBuffDeactivated;

            _hero.OnHit -= hero_OnHit;
            _hero.OnDamaged -= hero_OnDamaged;

            if (_characterAudioManager != null)
            {
                _characterAudioManager.Destroy();
            }

            _view.Destroy();
            _hero.Destroy();

            // The game object is destroyed only when one is attached.
            if (Obj != null)
            {
                Obj.Destroy();
            }

            Logger.Log("Dispose local controller");
        }
    }
}
