/*
 * Builds pools from the Ninject kernel and keeps them in lookup tables: by throwable type for
 * throwables, and by element type for AddPool. The Add methods return the repository so calls can
 * be chained, and each new pool's object is renamed after its key.
 */
using QuaneRel.Utils;
using Ninject;
using SimpleLogger;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityClient.PoolManager;

namespace UnityClient.GameMatch.ShootSystem.Spawners
{
    public class PoolRepository
    {
        private readonly IKernel _kernel;

        private readonly Dictionary<ThrowableObjectType, IPool> _throwablePools =
            new Dictionary<ThrowableObjectType, IPool>();

        private readonly Dictionary<int, IPool> _abilityPools = new Dictionary<int, IPool>();

        private readonly Dictionary<Type, IPool> _pools = new Dictionary<Type, IPool>(); 

        public PoolRepository(IKernel kernel)
        {
            _kernel = kernel;
        }

        public PoolRepository AddThrowablePool(ThrowableObjectType type)
        {
            var pool = _kernel.Get<BasePool<IRegularThrowable>>();
            Logger.Log("Add throwable pool");
            pool.Obj.name = "pool " + type;
            // Dictionary.Add throws ArgumentException if a pool for this type was already added.
            _throwablePools.Add(type, pool);
      

            return this;
        }

        public IPool GetAbilityPool(int abilityId)
        {
            // First throws InvalidOperationException when no pool has this id, rather than
            // returning null.
            return _abilityPools.First((p) => p.Key == abilityId).Value;
        }

        public IPool GetThrowablePool(ThrowableObjectType type)
        {
            return _throwablePools.First((p) => p.Key.Equals(type)).Value;
        }

        public PoolRepository AddPool<T>() where T : IPoolable
        {
            var pool = _kernel.Get<BasePool<T>>();

            Type type = typeof(T);

            Logger.Log("Add pool of type " + type);

            pool.Obj.name = "pool " + type;
            _pools.Add(type, pool);

            return this;
        }

        public IPool GetPool<T>() where T : IPoolable
        {
            // Matches on the exact type T; as with the other getters, a missing entry makes First
            // throw.
            return _pools.First((p) => p.Key.Equals(typeof(T))).Value;
        }
    }
}
