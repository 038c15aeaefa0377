/*
 * Hooks for a poolable item: one for being taken and one for being released.
 */
namespace UnityClient.PoolManager
{
    public interface IPoolable
    {
        void HandleGet();
        void HandleRelease();
    }
}
