/*
 * Drives a hero's Animator from game state and hands movement and attack work to injected
 * handlers. The constructor wraps the Unity object and its animator. Initialize, SetTransform and
 * SetHero then wire the color, attack and movement handlers to those and to the Hero model.
 * Ability and buff indices are written to animator integers. Each is cleared again either by a
 * HeroFinishAbilityStateMachine exit callback or by a per-frame poll of the base layer, and the
 * ability path also restores the hero's ability flags and MaxSpeed. Die, UpdateEnabled and Destroy
 * tear these pieces down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Ninject;
using UnityClient.Common;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.Unsorted;
using UnityEngine;
using QuaneRel.Heroes.Views;
using UnityClient.AbilitySystem;
using UnityClient.Heroes.Models;
using UnityClient.Heroes.Views.Handlers;
using UnityClient.Heroes.AnimatorListeners;
using Uniject;
using Uniject.Impl;
using UniRx;
using UniRx.Triggers;

namespace UnityClient.Heroes.Views
{
    public abstract class AbstractHeroView : TestableComponent, IInitializable, IHeroView, IAnimatorEventHandler, IDestoyable
    {
        private const int BASE_LAYER_INDEX = 0;
        private const int DIE_LAYER_INDEX = 2;
        
        private readonly ITransform _objTr;
        private readonly IAnimator _animator;
        private readonly UnityGameObject _unityObj;

        private ITransform _transform;
        private Hero _hero;
        /// <summary>
        /// Scratch copy of the base-layer state, written by both the ability poll and the buff poll
        /// before they check its tag.
        /// </summary>
        private AnimatorStateInfo _stateInfo;
        
        /// <summary>
        /// Holds the state-exit subscriptions made in Initialize; Destroy clears it.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private readonly List<HeroFinishAbilityStateMachine> _finishAbilityStateMachines = new List<HeroFinishAbilityStateMachine>();

        /// <summary>
        /// Both start as Disposable.Empty, so Die, Destroy and the Set*Index methods can dispose
        /// them before any poll has started.
        /// </summary>
        private IDisposable _abilityDisposable = Disposable.Empty;
        private IDisposable _buffDisposable = Disposable.Empty;
        
        private readonly Queue<UnityGameObject> _vfxs = new Queue<UnityGameObject>();

        protected AbstractHeroView(TestableGameObject obj)
            :base(obj)
        {
            // The cast throws InvalidCastException for any other TestableGameObject, so this view
            // works only with Unity-backed objects.
            _unityObj = (UnityGameObject)obj;
            _objTr = obj.transform;
            _animator = new UnityAnimator(_unityObj.obj);
            
            // Registers this view to receive the animator events that MatchHeroAnimatorListener
            // forwards.
            _unityObj.AddAnimatorEventListener<MatchHeroAnimatorListener>(this);
        }

        protected UnityGameObject UnityObj
        {
            get { return _unityObj; }
        }

        [Inject]
        public BaseAttackViewHandler AttackHandler { get; set; }
        [Inject]
        public IColorHandler ColorHandler { get; set; }
        [Inject]
        public MovementHandler MovementHandler { get; set; }

        public virtual void Initialize()
        {
            ColorHandler.Configure(_unityObj);

            // Collects every HeroFinishAbilityStateMachine on the controller; when at least one
            // exists, SetAbilityIndex relies on their exit callbacks instead of polling.
            var behaviours = _animator.GetBehaviours();
            foreach (var stateMachineBehaviour in behaviours)
            {
                var finishAbilityStateMachine = stateMachineBehaviour as HeroFinishAbilityStateMachine;
                if (finishAbilityStateMachine != null)
                {
                    _finishAbilityStateMachines.Add(finishAbilityStateMachine);
                }
            }

            foreach (var finishAbilityStateMachine in _finishAbilityStateMachines)
            {
                // Leaving a finish-ability state clears Ab_activate and undoes what
                // SetAbilityIndex set: abilities unlocked, UsingAbility false, MaxSpeed back to
                // OrignMaxSpeed. _hero is read at that moment, so SetHero must have run by then.
                finishAbilityStateMachine.OnStateExitAsObservable().Subscribe(_ =>
                {
                    _animator.SetInteger("Ab_activate", 0);
                    _hero.AbilityHandler.CanUseAbilities.Value = true;
                    _hero.AbilityHandler.UsingAbility.Value = false;
                    _hero.MaxSpeed = _hero.OrignMaxSpeed;
                }).AddTo(_disposables);
            }
        }

        public IAudioHolder AudioHolder { get; set; }

        /// <summary>
        /// The view's object is parented under the given transform. The attack handler is
        /// configured with the view's own transform and the movement handler with the parent, and
        /// both share this view's animator.
        /// </summary>
        public void SetTransform(ITransform transform)
        {
            _transform = transform;
            _objTr.Parent = _transform;
            AttackHandler.Configure(_objTr, _animator);
            MovementHandler.Configure(_transform, _animator);
        }

        public ITransform ShootPoint { get; set; }

        public Hero Hero
        {
            get { return _hero; }
        }

        public void SetHero(Hero hero)
        {
            _hero = hero;
            if (hero.IsLocal)
            {
                _unityObj.layer = 10;
            }
            if (ShootPoint != null)
            {
                // ShootPoint is copied only when set, so otherwise the hero keeps the ShootPoint
                // it already has.
                _hero.ShootPoint = ShootPoint;
            }
            AttackHandler.Owner = _hero;
            MovementHandler.Owner = _hero;

            if (hero.IsLocal)
            {
                RPGCamera.singleton.Initialize(hero);
            }
        }

        /// <summary>
        /// Locks abilities and sets MaxSpeed to 0 for the length of the ability animation. An index
        /// of 0 or less starts no polling and leaves a running one in place.
        /// </summary>
        public void SetAbilityIndex(int abilityIndex)
        {
            Debug.Log("Ab_activate: " + abilityIndex);
            _animator.SetInteger("Ab_activate", abilityIndex);
            _hero.AbilityHandler.CanUseAbilities.Value = false;
            _hero.AbilityHandler.UsingAbility.Value = true;
            _hero.MaxSpeed = 0;
            // With finish state machines present, the exit callbacks subscribed in Initialize do
            // the unlocking, so no poll is started.
            if (_finishAbilityStateMachines.Count > 0 || abilityIndex <= 0)
            {
                return;
            }
            // Any earlier poll is dropped before the new one replaces it, so at most one ability
            // poll runs at a time.
            _abilityDisposable.Dispose();

            _abilityDisposable = Observable.EveryUpdate()
                .Where(x => abilityIndex > 0)
                .Subscribe(_ =>
                {
                    // The check runs only while the base layer is in a transition. On the first
                    // such frame whose current state is tagged Ability, Ab_activate is zeroed,
                    // speed restored and abilities unlocked.
                    if (!_animator.IsInTransition(BASE_LAYER_INDEX))
                    {
                        return;
                    }

                    _stateInfo = _animator.GetCurrentAnimatorStateInfo(BASE_LAYER_INDEX);

                    if (!_stateInfo.IsTag("Ability"))
                    {
                        return;
                    }

                    _animator.SetInteger("Ab_activate", 0);
                    _hero.MaxSpeed = _hero.OrignMaxSpeed;

                    _hero.AbilityHandler.CanUseAbilities.Value = true;
                    _hero.AbilityHandler.UsingAbility.Value = false;

                    // The poll disposes itself, so it acts at most once per SetAbilityIndex call.
                    _abilityDisposable.Dispose();
            });
        }

        /// <summary>
        /// Same polling pattern as SetAbilityIndex, but for Buff_activate and the Buff tag, with no
        /// ability lock or speed change. The previous poll is always disposed first, so an index of
        /// 0 or less cancels a pending one after writing the parameter.
        /// </summary>
        public void SetBuffIndex(int buffIndex)
        {
            _animator.SetInteger("Buff_activate", buffIndex);

            _buffDisposable.Dispose();
            if (buffIndex <= 0)
            {
                return;
            }

            _buffDisposable = Observable.EveryUpdate()
                .Where(x => buffIndex > 0)
                .Subscribe(_ =>
                {
                    if (!_animator.IsInTransition(BASE_LAYER_INDEX))
                    {
                        return;
                    }

                    _stateInfo = _animator.GetCurrentAnimatorStateInfo(BASE_LAYER_INDEX);

                    if (!_stateInfo.IsTag("Buff"))
                    {
                        return;
                    }

                    _animator.SetInteger("Buff_activate", 0);

                    _buffDisposable.Dispose();
                });
        }

        /// <summary>
        /// A null or empty slotName parents the effect to the hero root; otherwise it goes to the
        /// child found by that name. Local rotation, position and scale are reset so the effect
        /// sits exactly on the slot at unit scale.
        /// </summary>
        public void SetVFXToSlot(UnityGameObject vfx, String slotName)
        {
            var curSlot = String.IsNullOrEmpty(slotName) ? _unityObj.transform : _unityObj.transform.FindChild(slotName);
            vfx.transform.Parent = curSlot;
            vfx.transform.LocalRotation = Quaternion.identity;
            vfx.transform.LocalPosition = Vector3.zero;
            vfx.transform.localScale = Vector3.one;
        }

        public void Respawn()
        {
            MovementHandler.CollisionDetected = true;
            _animator.SetBool("Die", false);
        }

        /// <summary>
        /// Disables the controller, stops movement, sets Die and zeroes both activation parameters.
        /// Disposing both polls keeps them from writing the parameters or hero flags after death.
        /// </summary>
        public void Die()
        {
            MovementHandler.CollisionDetected = false;
            MovementHandler.Reset();
            _animator.SetBool("Die", true);
            _animator.SetInteger("Ab_activate", 0);
            _animator.SetInteger("Buff_activate", 0);
            _abilityDisposable.Dispose();
            _buffDisposable.Dispose();
            AttackHandler.Reset();
        }
        
        /// <summary>
        /// Write-only. Setting it to false also resets the attack handler, so no attack state
        /// survives the pause.
        /// </summary>
        public bool UpdateEnabled
        {
            set
            {
                MovementHandler.UpdateEnabled = value;
                if (!value)
                {
                    AttackHandler.Reset();
                }
            }
        }
        
        public void Update()
        {
            MovementHandler.Update();
        }

        /// <summary>
        /// Disposes both polls and the attack handler, unhooks the movement handler from its hero
        /// and drops the state-exit subscriptions.
        /// </summary>
        public void Destroy()
        {
            _abilityDisposable.Dispose();
            _buffDisposable.Dispose();
            AttackHandler.Dispose();
            MovementHandler.Clear();
            _disposables.Clear();
        }
    }
}
