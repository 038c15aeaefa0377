using UnityClient.PoolManager;

namespace UnityClient.GameMatch.ShootSystem
{
    /// <summary>
    /// Pooled projectile of a regular ranged attack.
    /// </summary>
    public interface IRegularThrowable : IThrowable, IPoolable
    {
    }
}
