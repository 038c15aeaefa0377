/*
 * Creates IRegularThrowable objects for pools through BaseCreator, passing the Ninject kernel on
 * and adding nothing of its own.
 */
using Ninject;
using UnityClient.PoolManager;

namespace UnityClient.GameMatch.ShootSystem.Pools
{
    public class ThrowObjectCreator : BaseCreator<IRegularThrowable>
    {
        public ThrowObjectCreator(IKernel kernel) :
            base(kernel)
        {
        }
    }
}
