/*
 * An object pool that fills itself with items from an ICreator and lends them out, keeping each
 * item in either an available list or an in-use list. Initialize must run before the pool has
 * anything ready to lend. Every item is told about its change of state through HandleGet or
 * HandleRelease.
 */
using System.Collections.Generic;
using Ninject;
using SimpleLogger;
using Uniject;

namespace UnityClient.PoolManager
{
    public class BasePool<T> : TestableComponent, IInitializable, IPool where T : IPoolable
    {
        private readonly List<IPoolable> _available = new List<IPoolable>();
        private readonly List<IPoolable> _inUse = new List<IPoolable>();
        private readonly ICreator<T> _creator;

        /// <summary>
        /// This starts at the requested size and grows by one each time Get has to create an item.
        /// </summary>
        private int _size;

        public BasePool(TestableGameObject obj, ICreator<T> creator, int orignSize) : base(obj)
        {
            _creator = creator;
            _size = orignSize;
        }

        public int MaxSize
        {
            get { return _size; }
        }

        public void Initialize()
        {
            for (int i = 0; i < _size; i++)
            {
                _available.Add(InternalCreate());
            }
        }

        protected virtual IPoolable InternalCreate()
        {
            Logger.Log("Create poolable");
            var instance = _creator.Create();
            return instance;
        }

        /// <summary>
        /// Takes the first available item, or creates a new one when none is left. For example, a
        /// pool of size 2 after Initialize creates a third item on the third Get, and MaxSize
        /// becomes 3.
        /// </summary>
        public virtual IPoolable Get()
        {
            IPoolable getted;
            if (_available.Count != 0)
            {
                getted = _available[0];
                _inUse.Add(getted);
                _available.RemoveAt(0);
            }
            else
            {
                getted = InternalCreate();
                _size++;
                _inUse.Add(getted);
            }
            getted.HandleGet();
            Logger.Log("Get poolable");
            return getted;
        }

        /// <summary>
        /// Membership is not checked, so releasing the same item twice puts it in _available twice.
        /// </summary>
        public virtual void Release(IPoolable entity)
        {
            _available.Add(entity);
            _inUse.Remove(entity);
            entity.HandleRelease();
            Logger.Log("Release poolable");
        }
    }
}
