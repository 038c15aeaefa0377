/*
 * A MeleeManager for remote heroes that only passes the aim manager to the base constructor.
 */
using UnityClient.GameMatch.ShootSystem;
using UnityClient.GameMatch.ShootSystem.Spawners;

namespace UnityClient.MeleeSystem
{
    public class RemoteMeleeManager : MeleeManager
    {
        public RemoteMeleeManager(IAimManager aimManager)
            : base(aimManager)
        {
        }
    }
}
