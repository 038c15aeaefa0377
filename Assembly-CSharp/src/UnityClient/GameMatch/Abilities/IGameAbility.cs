/*
 * A pooled, destroyable ability used in a match. It has an owner hero, a target hero and a
 * transformable to follow, and is configured from basic ability settings before being activated by
 * the caller. It exposes an id and an effect name, and has events for activation, finishing and
 * becoming available again.
 */
using System;
using QuaneRel.Db.Model.AbilitySettings;
using UnityClient.Common;
using UnityClient.Heroes.Models;
using UnityClient.PoolManager;
using UnityClient.Unsorted;

namespace UnityClient.GameMatch.Abilities
{
    public interface IGameAbility : IPoolable, IDestoyable
    {
        Hero Owner { get; set; }
        Hero Target { get; set; }
        ITransformable Transformable { get; set; }

        event Action OnActivated;
        event Action OnFinished;
        event Action OnAvailable;

        void Configure(BasicAbilitySettings settings);
        
        int Id { get; }
        string EffectName { get; }
        void Activate();
    }
}
