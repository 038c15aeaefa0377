/*
 * Adds nothing to BasicShootManager beyond forwarding the aim manager and spawner to it.
 */
namespace UnityClient.GameMatch.ShootSystem
{
    public class LocalShootManager : BasicShootManager
    {
        public LocalShootManager(IAimManager aimManager, Spawners.Spawner spawner) : base(aimManager, spawner)
        {
        }
    }
}
