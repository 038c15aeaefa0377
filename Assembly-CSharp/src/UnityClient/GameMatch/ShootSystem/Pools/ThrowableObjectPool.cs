/*
 * A pool of IRegularThrowable objects that resets each object to zero local position and identity
 * local rotation, both when it is created and again when it is released. A reused throwable
 * therefore starts from the same local pose as a new one.
 */
using SimpleLogger;
using UnityClient.PoolManager;
using Uniject;
using UnityEngine;

namespace UnityClient.GameMatch.ShootSystem.Pools
{
    public class ThrowableObjectPool : BasePool<IRegularThrowable>
    {
        public ThrowableObjectPool(TestableGameObject obj, ICreator<IRegularThrowable> creator, int orignSize) :
            base(obj, creator, orignSize)
        {
        }

        protected override IPoolable InternalCreate()
        {
            IPoolable poolable = base.InternalCreate();
            var entity = (IRegularThrowable)poolable;
            entity.Transform.LocalPosition = Vector3.zero;
            entity.Transform.LocalRotation = Quaternion.identity;
            Logger.Log("Create entity");
            return entity;
        }

        public override void Release(IPoolable entity)
        {
            // The cast throws InvalidCastException if anything other than an IRegularThrowable is
            // released into this pool.
            var poolable = (IRegularThrowable)entity;
            poolable.Transform.LocalPosition = Vector3.zero;
            poolable.Transform.LocalRotation = Quaternion.identity;
            base.Release(entity);
            Logger.Log("Release entity");
        }
    }
}
