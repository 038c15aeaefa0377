/*
 * Registers entities of type T.
 */
namespace UnityClient.Unsorted
{
    public interface IRegistrator<T>
    {
        void Register(T entity);
    }
}
