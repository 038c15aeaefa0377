/*
 * A pool that hands out poolable items, takes them back and has a maximum size.
 */
namespace UnityClient.PoolManager
{
    public interface IPool
    {
        IPoolable Get();

        void Release(IPoolable entity);
        int MaxSize { get; }
    }
}
