/*
 * A MeleeManager for the local hero that adds nothing to the base behaviour.
 */
using UnityClient.GameMatch.ShootSystem;

namespace UnityClient.MeleeSystem
{
    public class LocalMeleeManager : MeleeManager
    {
        public LocalMeleeManager(IAimManager aimManager) : base(aimManager)
        {
        }
    }
}
