/*
 * A pooled MonoBehaviour base for ability effects, typed by the settings class it reads. Configure
 * stores the settings, Settings casts them to T, and Id reads the database id from them. Setting
 * Owner hooks the hero's destroy event and its death stream. Death stops every child particle and
 * clears Activated. Destruction runs HandleRelease, which puts the transform back under its
 * original parent at local zero, unhooks the owner and clears Owner. HandlePutInCooldown and
 * HandleRelease use the transform cached in Start, so Start must have run before either is called.
 * With no owner the ability counts as being in preview mode.
 */
using System;
using System.Collections;
using QuaneRel.Db.Model.AbilitySettings;
using SimpleLogger;
using UniRx;
using UnityClient.Common;
using UnityClient.GameMatch.Abilities;
using UnityClient.Heroes.Models;
using UnityClient.PoolManager;
using UnityClient.Unsorted;
using UnityEngine;

namespace QuaneRel.Abilities
{
    public abstract class GameAbility<T> : MonoBehaviour, IGameAbility, IPoolable, IDestoyable where T : BasicAbilitySettings
    {
        Transform _cachedTr;
        protected Transform CachedTr { get { return _cachedTr; } }

        /// <summary>
        /// Filled in Awake from all child ParticleSystems; owner_OnDie stops each one.
        /// </summary>
        protected ParticleSystem[] _particles;

        /// <summary>
        /// Parent captured in Start; HandlePutInCooldown and HandleRelease move the transform back
        /// under it.
        /// </summary>
        Transform _orignParent;
        /// <summary>
        /// Subscription to the owner's death stream, created in the Owner setter and disposed in
        /// HandleRelease.
        /// </summary>
        IDisposable _dieDisposable;
        
        public bool IsPreviewMode { get { return Owner == null; } }

        public event Action OnActivated;
        public event Action OnFinished;
        public event Action OnAvailable;
        protected bool Activated { get; set; }

        protected IAbilityPool Pool;
        
		protected virtual void Awake() {
			_particles = GetComponentsInChildren<ParticleSystem>();
		}

		void Start()
        {
            // HandlePutInCooldown and HandleRelease read both fields, so they depend on Start
            // having already run.
            _cachedTr = transform;
            _orignParent = _cachedTr.parent;
        }

        Hero _owner;

        public Hero Owner
        {
            get { return _owner; }

            set
            {
                _owner = value;
                // A null value adds no hooks, so clearing Owner only resets Transformable.
                if (_owner != null)
                {
                    _owner.OnDestroyed += owner_OnDestroyed;
                    // The Where filter passes only true values, so owner_OnDie runs when the hero
                    // becomes dead.
                    _dieDisposable = Owner.IsDead
                        .Where(v => v)
                        .Subscribe(_ => owner_OnDie());
                }
                Transformable = _owner;
            }
        }

        public Hero Target { get; set; }

        public ITransformable Transformable { get; set; }

        BasicAbilitySettings _settings;

        public void Configure(BasicAbilitySettings settings)
        {
            _settings = settings;
        }

        protected void ShowRangePreview(float size)
        {
        }

        void StopRangePreview()
        {
        }

        /// <summary>
        /// This is a hard cast, so settings of another type passed to Configure throw
        /// InvalidCastException here.
        /// </summary>
        public T Settings { get { return (T) _settings; } }

        public int Id
        {
            get { return _settings.DbEntity.Id; }
        }

        /// <summary>
        /// Takes the second underscore-separated part of the GameObject name; for example,
        /// "Ability_Fire_Big" gives "Fire". The name must contain an underscore.
        /// </summary>
        public string EffectName { get { return name.Split('_')[1]; } } 
        
        public virtual void Activate() { }

        public virtual void ActivateAtTarget(Hero target) { }

        protected virtual IEnumerator Finish()
        {
            yield return null;
        }

        protected virtual IEnumerator Cooldown()
        {
            yield return null;
        }

        public virtual void HandleGet() {
            SimpleLogger.Logger.Log("Handle get", false);
        }
        
        protected virtual void HandlePutInCooldown()
        {
            _cachedTr.parent = _orignParent;
            _cachedTr.localPosition = Vector3.zero;
            SimpleLogger.Logger.Log("HandlePutInCooldown", false);
        }

        public virtual void HandleRelease()
        {
            _cachedTr.parent = _orignParent;
            _cachedTr.localPosition = Vector3.zero;
            
            // The handlers are removed through Owner, so this must run before Owner is cleared
            // below.
            if (Owner != null) {
                Owner.OnDestroyed -= owner_OnDestroyed;
                _dieDisposable.Dispose();
            }

            // A null value adds no new hooks in the setter, so a later release skips the unhook
            // block.
            Owner = null;

            StopRangePreview();
            SimpleLogger.Logger.Log("Handle release", false);
        }

        void owner_OnDie()
        {
            // _particles stays null until Awake has run.
            if (_particles != null) {
                foreach (var particle in _particles) {
                    particle.Stop();
                }
            }
            
            Activated = false;
        }

        void owner_OnDestroyed()
        {
            HandleRelease();
        }

        public void Destroy() {}
    }
}
