/*
 * Defines the flag events a hero takes part in (pick up, drop, return and capture) and a
 * destroyable hero controller that receives hits and exposes a view.
 */
using Ninject;
using UniRx;
using UnityClient.Heroes.Models;
using UnityClient.Heroes.Views;
using UnityClient.Unsorted;
using Uniject;

namespace UnityClient.Heroes
{
    public enum FlagHeroEvent
    {
        PickUp,
        Drop,
        Return,
        Capture
    }
    public interface IHeroController : IHitReceiver, IDestoyable
    {
        IHeroView View { get; }
    }
}
