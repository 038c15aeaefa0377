/*
 * Spawns pooled throwables for a hero's attacks and gives each one its own ThrowableController
 * until it reaches its target, then returns it to the pool. Shoot creates the controller,
 * subscribes to its target-reached and network-damage events, throws it and files it under the
 * throwable. The target-reached handler unsubscribes, forgets and releases that throwable, then
 * raises OnTargetReached. Network damage only invokes the action set through
 * SetAttackSucceedAction. Clear releases every throwable still tracked and drops both callbacks.
 */
using System;
using System.Collections.Generic;
using QuaneRel.Heroes.Shoot;
using QuaneRel.Pools;
using SimpleLogger;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.PoolManager;
using UnityClient.Unsorted;
using Uniject;

namespace QuaneRel.Heroes.Controllers
{
    public class HeroShootHandler
    {
        /// <summary>
        /// Raised with the target after the throwable has already been released to the pool.
        /// </summary>
        public Action<IAimable> OnTargetReached;

        private readonly ThrowableSpawner _spawner;
        private readonly ThrowableObjectType _throwableType;
        /// <summary>
        /// One entry per throwable that has been thrown and has not yet reported reaching its
        /// target or been cleared.
        /// </summary>
        private readonly Dictionary<IThrowable, ThrowableController> _throwableControllers = new Dictionary<IThrowable, ThrowableController>();
        private Action _attackSucceedAction;
        private float _throwDelaySec;
        private UnityEngine.Vector3 _shootPoint;
        private Action _targetReachedAction;

        public HeroShootHandler(ThrowableSpawner spawner, ThrowableObjectType throwableType)
        {
            _spawner = spawner;
            _throwableType = throwableType;
        }

        public void Shoot(IAttacker attacker, IAimable target, ITransform shootPoint, float throwDelayInSec)
        {

            // The spawner hands back whatever the pool returns for this type.
            IThrowable throwable = _spawner.Spawn(_throwableType);

            // A null throwable is logged and skipped, so no controller is created and nothing is
            // tracked for this shot.
            if (throwable == null)
            {
                UnityEngine.Debug.LogErrorFormat("Throwable prefab of {1} is null for {0}", attacker.PlayerName, _throwableType);
                return;
            }

            Logger.Log<HeroShootHandler>(nameof(Shoot) + " -> sender " + attacker.PlayerName + ", target ActorId = " + (target != null ? target.ActorId.ToString() : "null"));

            ThrowableController controller = new ThrowableController(throwable);
            controller.OnTargetReached += ThrowableController_OnTargetReached;
            controller.OnNetworkDealDamage += ThrowableController_OnNetworkDealDamage;
            controller.Throw(attacker.Transform, target, shootPoint, throwDelayInSec);
            // Dictionary.Add throws if the same throwable instance is already tracked, so the pool
            // must not hand out an instance that is still in flight.
            _throwableControllers.Add(throwable, controller);
        }

        public void Clear()
        {
            // Each tracked controller is unsubscribed and cleared before its throwable goes back
            // to the pool.
            foreach (var throwableController in _throwableControllers)
            {
                throwableController.Value.OnTargetReached -= ThrowableController_OnTargetReached;
                throwableController.Value.OnNetworkDealDamage -= ThrowableController_OnNetworkDealDamage;
                throwableController.Value.Clear();
                _spawner.ReleaseThrowable(throwableController.Key);
            }
            // Emptied after the loop because a dictionary cannot be changed while it is being
            // enumerated.
            _throwableControllers.Clear();
            _attackSucceedAction = null;
            // Also removes every outside subscriber to OnTargetReached, so subscribers must attach
            // again after a Clear.
            OnTargetReached = null;
        }

        public void SetAttackSucceedAction(Action attackSucceedAction)
        {
            _attackSucceedAction = attackSucceedAction;
        }

        /// <summary>
        /// The damaged target is ignored; only the stored success action runs, and nothing happens
        /// if none was set.
        /// </summary>
        private void ThrowableController_OnNetworkDealDamage(IAimable target)
        {
            if(_attackSucceedAction != null)
                _attackSucceedAction();
        }

        private void ThrowableController_OnTargetReached(IThrowable throwable, IAimable target)
        {
            // The indexer throws if the throwable is no longer tracked, for example after Clear
            // has already removed it.
            _throwableControllers[throwable].OnTargetReached -= ThrowableController_OnTargetReached;
            _throwableControllers.Remove(throwable);
            // Released before the outside event is raised, so subscribers receive only the target,
            // not the throwable.
            _spawner.ReleaseThrowable(throwable);

            if(OnTargetReached != null)
                OnTargetReached(target);
        }
    }

    /// <summary>
    /// Thin wrapper that takes throwables of a requested type from an IThrowablePool and gives them
    /// back.
    /// </summary>
    public class ThrowableSpawner
    {
        private readonly IThrowablePool _pool;

        public ThrowableSpawner(IThrowablePool pool)
        {
            _pool = pool;
        }

        public IThrowable Spawn(ThrowableObjectType throwableType)
        {
            return _pool.GetByType(throwableType);
        }

        public void ReleaseThrowable(IThrowable throwable)
        {
            Logger.Log<ThrowableSpawner>(nameof(ReleaseThrowable) + " -> throwable hash code " + throwable.GetHashCode());
            // The cast requires every released throwable to be an IRegularThrowable; any other
            // implementation throws InvalidCastException here.
            _pool.Release((IRegularThrowable)throwable);
        }
    }
}
