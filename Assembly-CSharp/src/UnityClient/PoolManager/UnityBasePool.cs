/*
 * A MonoBehaviour base for pools whose items come from the subclass. Awake calls
 * InitAavailableObjects once and sets MaxSize to the number of items returned. Get moves the first
 * available item into InUse. Unlike BasePool it never creates items, and when none are left it
 * logs an error and returns default(T). Release moves an item back, and Initialize returns every
 * in-use item.
 */
using System.Collections.Generic;
using SimpleLogger;
using UnityEngine;
using Logger = SimpleLogger.Logger;

namespace UnityClient.PoolManager
{
    public abstract class UnityBasePool<T> : MonoBehaviour  where T : IPoolable
    {

        private List<T> _available;
        private int _maxSize;
        protected abstract List<T> InitAavailableObjects();

        protected List<T> Available { get { return _available; } }
        private readonly List<T> _inUse = new List<T>();
        public List<T> InUse { get { return _inUse; } }

        public int MaxSize { get { return _maxSize; } }

        protected UnityBasePool() { }

        /// <summary>
        /// Subclasses that override Awake must call this base method; otherwise _available stays
        /// null and Get and Release throw.
        /// </summary>
        protected virtual void Awake()
        {
            _available = InitAavailableObjects();
            _maxSize = _available.Count;
        }

        protected virtual T Get()
        {
            if (_available.Count != 0)
            {
                var getted = _available[0];
                _inUse.Add(getted);
                _available.RemoveAt(0);
                getted.HandleGet();
                Logger.Log("Get poolable");
                return getted;
            }

            Logger.Log(Logger.Level.Error,"There is no available items");
            // For a reference-type T this is null, so callers must check the result before using
            // it.
            return default(T);
        }

        /// <summary>
        /// Membership is not checked, so releasing an item that was never handed out still adds it
        /// to Available.
        /// </summary>
        public virtual void Release(T entity)
        {
            _available.Add(entity);
            _inUse.Remove(entity);
            entity.HandleRelease();
            Logger.Log("Release poolable");
        }
        /// <summary>
        /// Returns every in-use item to the pool. It walks a copy of _inUse, since Release
        /// removes from _inUse.
        /// </summary>
        public virtual void Initialize()
        {
            foreach (var poolable in _inUse.ToArray())
            {
                Release(poolable);
            }
        }


    }
}
