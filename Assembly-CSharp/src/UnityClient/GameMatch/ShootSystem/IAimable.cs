/*
 * Something that can be aimed at and damaged. It exposes an actor id, the current attacker, and
 * reactive death, targetability and aim-zone state. An OnDamaged event carries the attacker and
 * three further values.
 */
using System;
using UniRx;
using UnityClient.Common;
using UnityClient.MeleeSystem;
using UnityClient.Unsorted;

namespace UnityClient.GameMatch.ShootSystem
{
    public interface IAimable : ITransformable
    {
        event Action<IAttacker, int, float, int> OnDamaged;
        ReactiveProperty<bool> IsDead { get; }
        ReactiveProperty<AimZone> UnderSightAimZone { get; }
        IAttacker CurrentAttacker { get; set; }
        ReactiveProperty<bool> CanBeTargeted { get; }
        int ActorId { get; }
    }
}
