/*
 * A step in a chain of armor store handlers. It is configured with an armor and a store, linked to
 * a successor and activated. It exposes whether it is active and has events for activation and
 * deactivation.
 */
using System;

namespace UnityClient.Store.Armors.Successors
{
    public interface IArmorStoreSuccessor
    {
        event Action OnActivated;
        event Action OnDeactivated;

        void Configure(Armor armor, ArmorStore store);

        IArmorStoreSuccessor Successor { set; }
        void Activate();
        bool Activated { get; }
    }
}
