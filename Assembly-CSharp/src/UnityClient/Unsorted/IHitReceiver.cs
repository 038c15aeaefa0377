/*
 * Something that can be hit, exposing the hero behind it.
 */
using UnityClient.Heroes.Models;
using UnityEngine;

namespace UnityClient.Unsorted
{
    public interface IHitReceiver
    {
        Hero Hero { get; }
    }
}
