/*
 * Makes pool items of type T by resolving each one from the Ninject kernel, using its binding for
 * T.
 */
using Ninject;

namespace UnityClient.PoolManager
{
    public class BaseCreator<T> : ICreator<T> where T : IPoolable
    {
        private readonly IKernel _kernel;

        public BaseCreator(IKernel kernel)
        {
            _kernel = kernel;
        }

        public T Create()
        {
            return _kernel.Get<T>();
        }
    }
}
