/*
 * An attack manager is configured with an owning hero and exposes that hero's aim manager.
 */
using UnityClient.GameMatch.ShootSystem;
using UnityClient.Heroes.Models;
using UnityClient.MeleeSystem;

namespace UnityClient.AttackSystem
{
    public interface IAttackManager
    {
        void Configure(Hero owner);

        IAimManager AimManager { get; }
    }
}
