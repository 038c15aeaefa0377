/*
 * Tracks aim targets for an owning hero. Potential targets are added and removed, the current
 * targets are listed, and a reactive target status holds the aim zone reached.
 */
using System.Collections.Generic;
using UniRx;
using UnityClient.Heroes.Models;
using UnityClient.MeleeSystem;
using UnityClient.Unsorted;

namespace UnityClient.GameMatch.ShootSystem
{
    public interface IAimManager : IDestoyable
    {
        List<IAimable> CurrentTargets { get; }

        ReactiveProperty<AimZone> TargetStatus { get; }

        void Configure(Hero owner);

        void AddPotentialTarget(IAimable target);
        void RemovePotentialTarget(IAimable target);
    }
}
