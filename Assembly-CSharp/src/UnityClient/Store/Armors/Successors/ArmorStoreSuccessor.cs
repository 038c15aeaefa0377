using System;

namespace UnityClient.Store.Armors.Successors
{
    /// <summary>
    /// A link of the armor store's chain: the first link whose state holds for the armor is
    /// activated, the links after it are deactivated. A link is deactivated (OnDeactivated) when
    /// the armor leaves its state; choosing another armor resets it without the event.
    /// </summary>
    public abstract class ArmorStoreSuccessor : IArmorStoreSuccessor
    {
        private ArmorStoreSuccessor _successor;

        public event Action OnActivated;
        public event Action OnDeactivated;

        protected Armor Armor { get; private set; }

        protected ArmorStore Store { get; private set; }

        public bool Activated { get; private set; }

        public IArmorStoreSuccessor Successor
        {
            set { _successor = (ArmorStoreSuccessor)value; }
        }

        public void Configure(Armor armor, ArmorStore store)
        {
            if (armor != Armor)
            {
                Activated = false;
                OnArmorChanged();
            }
            Armor = armor;
            Store = store;
        }

        public void Activate()
        {
            if (!Holds)
            {
                Deactivate(false);
                if (_successor != null)
                {
                    _successor.Activate();
                }
                return;
            }

            if (_successor != null)
            {
                _successor.Deactivate(true);
            }
            if (Activated)
            {
                return;
            }
            Activated = true;
            OnStateEntered();
            if (OnActivated != null)
            {
                OnActivated();
            }
        }

        /// <summary>
        /// Whether the armor is in the state this link handles.
        /// </summary>
        protected abstract bool Holds { get; }

        protected virtual void OnStateEntered()
        {
        }

        protected virtual void OnStateLeft()
        {
        }

        protected virtual void OnArmorChanged()
        {
        }

        private void Deactivate(bool withSuccessors)
        {
            if (Activated)
            {
                Activated = false;
                OnStateLeft();
                if (OnDeactivated != null)
                {
                    OnDeactivated();
                }
            }
            if (withSuccessors && _successor != null)
            {
                _successor.Deactivate(true);
            }
        }
    }
}
