/*
 * An attacker with an actor id, a melee flag, a transform, a player name and a class id. It hits
 * receivers, exposes an OnHit event and has a reactive death flag.
 */
using System;
using UniRx;
using Uniject;

namespace UnityClient.Unsorted
{
    public interface IAttacker
    {
        int ActorId { get; }
        bool Melee { get; }
        ITransform Transform { get; }

        event Action<IHitReceiver> OnHit;
        void Hit(IHitReceiver receiver);

        ReactiveProperty<bool> IsDead { get; }
        string PlayerName { get; }
        int CharacterClassId { get; }
    }
}
