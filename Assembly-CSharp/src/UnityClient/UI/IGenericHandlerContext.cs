/*
 * Registers entities of type T and updates them.
 */
namespace UnityClient.UI
{
    public interface IGenericHandlerContext<T>
    {
        void Register(T entity);

        void Update(T entity);
    }
}
