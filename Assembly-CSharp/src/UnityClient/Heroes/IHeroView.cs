/*
 * The in-match hero view. It can be updated, handles animator events and can be destroyed. It is
 * given a transform, a hero, and ability and buff indices, and its updating can be switched off.
 * It exposes color, attack and movement handlers, and it plays respawn and death.
 */
using UnityClient.Common;
using UnityClient.Heroes.Models;
using UnityClient.Heroes.Views.Handlers;
using UnityClient.Unsorted;

namespace UnityClient.Heroes
{
    public interface IHeroView : IUpdatable, IAnimatorEventHandler, IDestoyable
    {
        void SetTransform(Uniject.ITransform transform);
        void SetHero(Hero hero);
        void SetAbilityIndex(int abilityIndex);
        void SetBuffIndex(int buffIndex);

        IColorHandler ColorHandler { get; }
        BaseAttackViewHandler AttackHandler { get; }
        MovementHandler MovementHandler { get; }

        void Respawn();
        void Die();
        bool UpdateEnabled { set; }
    }
}
