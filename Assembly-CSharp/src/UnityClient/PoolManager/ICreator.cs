/*
 * Factory that produces poolable items of type T.
 */
namespace UnityClient.PoolManager
{
    public interface ICreator<out T> where T : IPoolable
    {
        T Create();
    }
}
