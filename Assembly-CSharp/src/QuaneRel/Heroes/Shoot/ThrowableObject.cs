/*
 * Pooled projectile component. The pool parents it with SetInitialParent, and a shooter sets
 * owner, target and delay with Configure. Throw then hands the flight to a new ThrowableController
 * and relays its arrival through OnTargetReached. Play starts the object's effects. HandleRelease
 * stops and clears them and puts the object back under its initial parent at local zero, ready for
 * the next use.
 */
using System;
using Uniject;
using Uniject.Impl;
using QuaneRel.Heroes.Models;
using UnityClient.Heroes.Models;
using SimpleLogger;
using UnityClient.PoolManager;
using UnityClient.GameMatch.ShootSystem;
using UnityEngine;

namespace QuaneRel.Heroes.Shoot
{
    public class ThrowableObject : MonoBehaviour, IRegularThrowable
    {
        [SerializeField]
        protected UnityClient.GameMatch.ShootSystem.ThrowableObjectType _type;
        [SerializeField]
        protected float _minVelocity;
        [SerializeField]
        protected float _maxVelocity;

        [SerializeField]
        protected ParticleSystem[] _particles;
        [SerializeField]
        protected Animation _animation;

        public UnityClient.GameMatch.ShootSystem.ThrowableObjectType Type
        {
            get { return _type; }
        }

        public float MinVelocity
        {
            get { return _minVelocity; }
        }

        public float MaxVelocity
        {
            get { return _maxVelocity; }
        }

        /// <summary>
        /// The parent to return to on release. HandleRelease reads its name, so SetInitialParent
        /// must run before the first release.
        /// </summary>
        private Transform _initialParent;
        private float _delay;

        public event Action OnTargetReached;

        public Hero Owner { get; private set; }

        public IAimable Target { get; private set; }

        public Vector3 Position
        {
            get { return _transform.Position; }
        }

        /// <summary>
        /// Created in Awake, so Position and Transform cannot be used before Awake has run.
        /// </summary>
        private ITransform _transform;
        public ITransform Transform
        {
            get { return _transform; }
        }

        protected void Awake()
        {
            _transform = new UnityTransform(gameObject);

            // Inspector references take priority; components are looked up only when the field was
            // left empty.
            if (_animation == null)
            {
                _animation = GetComponent<Animation>();
            }

            if (_particles == null || _particles.Length == 0)
            {
                _particles = GetComponentsInChildren<ParticleSystem>();
            }
        }

        public void SetInitialParent(Transform parent)
        {
            _initialParent = parent;
            _transform.ToUnityTransform().SetParent(parent);
            _transform.LocalPosition = Vector3.zero;
            SimpleLogger.Logger.Log<ThrowableObject>("HandleRelease -> hash code = " + this.GetHashCode() + ", initialParent = " + _initialParent.name);
        }

        public void HandleGet()
        {
        }

        /// <summary>
        /// Only stores values for the next Throw; nothing moves until Throw is called.
        /// </summary>
        public void Configure(Hero owner, IAimable target, float delay = 0f, float chargingProgress = 0f)
        {
            Owner = owner;
            Target = target;
            _delay = delay;
        }

        /// <summary>
        /// Flies from the owner's shoot point to the target set by Configure.
        /// </summary>
        public void Throw()
        {
            // Each throw gets its own controller and handler. The controller's throwable and
            // target arguments are dropped, so subscribers learn only that the target was reached.
            var controller = new ThrowableController(this);
            controller.OnTargetReached += (throwable, target) =>
            {
                if (OnTargetReached != null)
                    OnTargetReached();
            };
            // Owner and Target must already be set by Configure. When the hero has no shoot point,
            // the flight starts from the owner's transform.
            controller.Throw(Owner.Transform, Target, Owner.ShootPoint ?? Owner.Transform, _delay);
        }

        public void Play()
        {
            if (_particles != null)
            {
                for (var i = 0; i < _particles.Length; i++)
                {
                    _particles[i].Play();
                }
            }

            if (_animation != null)
            {
                _animation.Play();
            }
        }

        public void HandleRelease()
        {
            SimpleLogger.Logger.Log<ThrowableObject>("HandleRelease -> hash code = " + this.GetHashCode() + ", initialParent = " + _initialParent.name);
            if (_particles != null)
            {
                SimpleLogger.Logger.Log<ThrowableObject>("HandleRelease -> hash code = " + this.GetHashCode() + ", clear particles");
                for (var i = 0; i < _particles.Length; i++)
                {
                    // Clear removes particles already emitted, so a reused object does not show
                    // effects left over from its previous flight.
                    _particles[i].Stop();
                    _particles[i].Clear();
                }
            }

            if (_animation != null)
            {
                _animation.Stop();
            }

            // Returns the object to where SetInitialParent placed it.
            _transform.ToUnityTransform().SetParent(_initialParent);
            _transform.LocalPosition = Vector3.zero;
        }
    }
}
