/*
 * Plays a hero's attack, block and hit-reaction visuals by setting Animator parameters and
 * starting trail, charging, ray and blood effects. Configure binds the animator and effects to a
 * hero transform, and the Owner setter binds the Hero, so both must come before any attack call.
 * PrepareAttack, Attack, Block and Reset are the input side. An attack ends either through a
 * HeroFinishAttackStateMachine exit callback or, when the controller has none, through a per-frame
 * poll of the attack layers that looks for a transition named AttackFinished. Both routes clear
 * Attacking and the Strike parameter.
 */
using System;
using System.Collections.Generic;
using Ninject;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.Heroes.Models;
using UnityClient.Unsorted;
using UnityEngine;
using UnityClient.AbilitySystem;
using UnityClient.Common;
using Uniject;
using Uniject.Impl;
using UniRx;

namespace UnityClient.Heroes.Views.Handlers
{
    public class BaseAttackViewHandler
    {
        /// <summary>
        /// Animator layer indices checked by TryFinishAttack; the poll skips any layer the
        /// controller lacks.
        /// </summary>
        private const int FASTATTACK_LAYER_INDEX = 1;
        private const int BLOCK_LAYER_INDEX = 3;
        private const int POWERATTACK_LAYER_INDEX = 4;
        
        private IAnimator _animator;
        private int _fastAttackAnimSpeedMultiplier;
        private Hero _hero;
        private HeroRay _ray;
        private List<HeroFinishAttackStateMachine> _finishAttackStateMachines = new List<HeroFinishAttackStateMachine>();

        /// <summary>
        /// No-op defaults, so calls work before the ChargingVfxHandler and TrailVfxHandler setters
        /// assign real handlers.
        /// </summary>
        private IChargingVfxHandler _chargingVfxHandler = new DefaultChargingVfxHandler();
        private ITrailHandler _trailVfxHandler = new DefaultTrailHandler();
        private BloodEffect _bloodEffect;

        private IDisposable _attackDisposable = Disposable.Empty;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        /// <summary>
        /// Hashed once, so TryFinishAttack compares integers each frame.
        /// </summary>
        private readonly int _attackFinishedHash = Animator.StringToHash("AttackFinished");
        private AnimatorTransitionInfo _transitionInfo;

        public BaseAttackViewHandler()
        {

        }

        public void Configure(ITransform heroTr, IAnimator animator)
        {
            _animator = animator;
            // Collects the controller's HeroFinishAttackStateMachine behaviours; if any exist,
            // Attack starts no poll.
            var behaviours = _animator.GetBehaviours();
            foreach (var stateMachineBehaviour in behaviours)
            {
                var finishAttackStateMachine = stateMachineBehaviour as HeroFinishAttackStateMachine;
                if (finishAttackStateMachine != null)
                {
                    _finishAttackStateMachines.Add(finishAttackStateMachine);
                }
            }
            foreach (var finishAttackStateMachine in _finishAttackStateMachines)
            {
                // Leaving a finish-attack state ends the attack: Attacking false, Strike 0 and the
                // trail stopped. _hero is read at that moment, so Owner must already be set.
                finishAttackStateMachine.OnStateExitAsObservable().Subscribe(_ =>
                {
                    _hero.AttackHandler.Attacking.Value = false;
                    _animator.SetInteger("Strike", 0);
                    _trailVfxHandler.Stop();
                }).AddTo(_disposables);
            }

            // The effect handlers are configured here, so a handler assigned through the setters
            // after Configure is not configured by this method.
            _chargingVfxHandler.Configure(heroTr);
            _trailVfxHandler.Configure(heroTr);
            
            // The blood effect is instantiated under the hero only if the Blood_Hit prefab loads;
            // otherwise _bloodEffect stays null.
            var bloodHitGo = Resources.Load("GameEntities/FX/Blood_Hit");
            if (bloodHitGo != null)
            {
                GameObject bloodHit = UnityEngine.Object.Instantiate(bloodHitGo) as GameObject;

                var parent = heroTr.ToUnityTransform();
                bloodHit.transform.parent = parent;
                _bloodEffect = bloodHit.GetComponent<BloodEffect>();
            }
        }

        public virtual Hero Owner
        {
            set
            {
                _hero = value;
                // Looks up the fast-attack animation speed multiplier by the hero's class name and
                // stores it in an int field.
                _fastAttackAnimSpeedMultiplier = FuseboxxManager.Instance.GetHeroAttackAnimationSpeedFastAttackAnimSpeedMultiplier(_hero.Info.Character.Class.Name);
            }
        }

        public float SpawnThrowableDelay { get; private set; }

        
        public IChargingVfxHandler ChargingVfxHandler { set { _chargingVfxHandler = value; } }
        public ITrailHandler TrailVfxHandler { set { _trailVfxHandler = value; } }
        public HeroRay Ray { set { _ray = value; } }

        [Inject]
        public StrikeHandler StrikeHandler { get; set; }

        public void StopPrepareAttack()
        {
            if (_hero.IsLocal)
            {
                SimpleLogger.Logger.Log("StopPrepareAttack");
            }
            _animator.SetBool("PrepareAttack", false);
            _chargingVfxHandler.Finish();
        }

        public void PrepareAttack()
        {

            if (_hero.IsLocal)
            {
                SimpleLogger.Logger.Log("PrepareAttack");
            }

            // FastAttack and Strike are cleared before PrepareAttack is set, so a new charge
            // starts with no strike selected.
            _animator.SetBool("FastAttack", false);
            _animator.SetInteger("Strike", 0);
            _animator.SetBool("PrepareAttack", true);
            StrikeHandler.PrepareAttack();
            _chargingVfxHandler.Start();
        }

        public void Attack(float chargeProgress = 1)
        {
            bool fastAttack;
            // For melee, StrikeHandler picks the strike number. The attack counts as fast only for
            // a Fast strike with chargeProgress under 0.1, and above 0.8 it is a max-charge
            // attack. Example: 0.05 on a Fast strike gives FastAttack true and MaxChargeAttack
            // false; 0.9 gives FastAttack false and MaxChargeAttack true; 0.5 sets neither.
            if (_hero.Melee)
            {
                StrikeHandler.Strike();
                fastAttack = StrikeHandler.StrikeType == StrikeType.Fast && chargeProgress < 0.1f;
                _trailVfxHandler.Start(StrikeHandler.StrikeNumber);
                _animator.SetBool("FastAttack", fastAttack);
                _animator.SetInteger("Strike", StrikeHandler.StrikeNumber);
                _animator.SetBool("MaxChargeAttack", chargeProgress > 0.8f);
                _hero.StartNewStrike(StrikeHandler.StrikeNumber, chargeProgress > 0.8f);
            }
            else
            {
                // Ranged heroes always play strike 1 as a fast attack; the charge only decides the
                // max-charge flag passed to StartNewStrike.
                fastAttack = true;
                _animator.SetInteger("Strike", 1);
                _trailVfxHandler.Start(1);
                _hero.StartNewStrike(1, chargeProgress > 0.8f);
                if (_ray != null)
                {
                    // An empty CurrentTargets, or a null entry, fires the ray straight ahead.
                    var targets = _hero.AttackHandler.AimManager.CurrentTargets;
                    IAimable target = targets.Count > 0 ? targets[0] : null;
                    if (target == null)
                    {
                        _ray.transform.rotation = Quaternion.LookRotation(_hero.Transform.Forward);
                        _ray.Play();
                    }
                    else
                    {
                        // With a target, the ray plays toward the first current target's
                        // transform.
                        _ray.Play(target.Transform.ToUnityTransform());
                    }
                }
            }
            // The speed multiplier read in Owner is applied only to fast attacks.
            if (fastAttack)
            {
                _animator.SetFloat("FastAttackAnimSpeedMultiplier", _fastAttackAnimSpeedMultiplier);
            }

            // Without finish state machines, a poll runs each frame while Attacking is true and
            // checks the fast and power attack layers for the AttackFinished transition.
            if (_finishAttackStateMachines.Count == 0)
            {
                _attackDisposable = Observable.EveryUpdate().Where(x => _hero.AttackHandler.Attacking.Value).Subscribe(_ =>
                {
                    CheckFinishAttack();
                });
            }
        }

        public void HandleDamage(int abilityId, bool backhit = false)
        {
            // An abilityId of -1 marks a plain hit and plays blood; any other id plays that
            // ability's hit particle.
            if (abilityId != -1)
            {
                PlayAblityHitParticle(abilityId);
            }
            else
            {
                _bloodEffect.Play();
            }

            // The HandleDamage trigger is not set while attacking, while abilities are locked or
            // while stunned.
            if (_hero.AttackHandler.Attacking.Value || !_hero.AbilityHandler.CanUseAbilities.Value || _hero.Stunned)
            {
                return;
            }

            _animator.SetTrigger("HandleDamage");
        }
        
        private void PlayAblityHitParticle(int abilityId)
        {
            // The particle is taken from ParticlesPool by the ability's DbEntity name, and nothing
            // plays if the pool returns null. It is launched first and then attached to the hero's
            // transform.
            var particleName = _hero.AbilitySettings[abilityId].DbEntity.Name;
            var particle = ParticlesPool.Instance.GetParticleByName(particleName);
            
            if (particle != null)
            {
                particle.Launch();
                particle.SetOwnerOrTarget(_hero.Transform.ToUnityTransform());
            }
        }

        public void Block()
        {
            // Blocking also cancels a charge by clearing PrepareAttack.
            _animator.SetBool("Block", true);
            _animator.SetBool("PrepareAttack", false);
        }

        public void Unblock()
        {
            _animator.SetBool("Block", false);
        }

        public void Reset()
        {
            // Clears every attack-related animator flag, the StrikeHandler state, the charging
            // effect and the finish poll, and marks the hero as not attacking. The ray is stopped
            // and turned to face the hero's forward.
            _animator.SetBool("HandleDamage", false);
            _animator.SetBool("AttackBlocked", false);
            _animator.SetBool("Backhit", false);
            _animator.SetInteger("Strike", 0);
            StrikeHandler.Reset();
            _chargingVfxHandler.Break();
            _attackDisposable.Dispose();
            _hero.AttackHandler.Attacking.Value = false;
            _animator.SetBool("Block", false);
            _animator.SetBool("PrepareAttack", false);
            _animator.SetBool("FastAttack", false);
            if (_ray != null)
            {
                _ray.Stop();
                _ray.transform.rotation = Quaternion.LookRotation(_hero.Transform.Forward);
            }
        }

        public void Dispose()
        {
            // Unlike Reset, this leaves animator parameters untouched. It only resets
            // StrikeHandler, stops the poll and drops the state-exit subscriptions.
            StrikeHandler.Reset();
            _attackDisposable.Dispose();
            _disposables.Clear();
        }

        private void CheckFinishAttack()
        {
            TryFinishAttack(FASTATTACK_LAYER_INDEX);
            TryFinishAttack(POWERATTACK_LAYER_INDEX);
        }

        private void TryFinishAttack(int attackLayer)
        {
            // Layer indices at or past LayerCount are skipped. Example: with 4 layers (0 to 3),
            // only layer 1 is checked, since POWERATTACK_LAYER_INDEX is 4.
            if (_animator.LayerCount > attackLayer)
            {
                _transitionInfo = _animator.GetAnimatorTransitionInfo(attackLayer);
                // Only a transition whose user-set name hashes to AttackFinished ends the attack.
                // It also disposes the poll and stops the trail and the ray.
                if (_transitionInfo.userNameHash == _attackFinishedHash)
                {
                    _hero.AttackHandler.Attacking.Value = false;
                    _animator.SetInteger("Strike", 0);
                    _attackDisposable.Dispose();
                    _trailVfxHandler.Stop();
                    if (_ray != null)
                    {
                        _ray.Stop();
                    }
                }
            }
        }

    }
}
