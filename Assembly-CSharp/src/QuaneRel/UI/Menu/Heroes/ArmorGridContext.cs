/*
 * Holds the armor slots of one hero and decides which one starts selected. SelectHero builds the
 * slots from the Ninject kernel on its first run and reconfigures the same slots for each later
 * hero, then auto-selects one without a tap sound. Each slot calls back into DeselectAll and
 * SelectArmor when chosen, and Dispose destroys every slot so its store event handlers are
 * detached.
 */
namespace QuaneRel.UI.Menu.Heroes
{
    using System;
    using System.Linq;
    using EZData;
    using Ninject;
    using Ninject.Parameters;
    using UnityClient;
    using UnityClient.Heroes;
    using UnityEngine;
    using Utils;

    public class ArmorGridContext : Context, IDisposable
    {
        private readonly INetworkManager _networkManager;

        private readonly IKernel _kernel;

        private HeroesScreenContext _heroesScreen;

        private readonly Collection<ArmorElement> _privateArmors = new Collection<ArmorElement>();

        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

        [Inject]
        public HeroesNotificationHandler HeroesNotificationHandler { get; set; }

        public ArmorGridContext(INetworkManager networkManager, IKernel kernel)
        {
            _networkManager = networkManager;
            _kernel = kernel;
        }

        public void Configure(HeroesScreenContext heroesScreen)
        {
            _heroesScreen = heroesScreen;
        }

        /// <summary>
        /// Locked heroes only hide the grid; the slots keep their previous configuration.
        /// </summary>
        public void SelectHero(IdleHero hero)
        {
            Visible = hero.Unlocked;
            if (!Visible)
                return;

            SimpleLogger.Logger.Log("Hero armor count = " + hero.Armors.Count);
            SimpleLogger.Logger.Log("Grid armor count = " + Armors.Count);

            var updatingArmorIndex = -1;

            // after first run
            if (Armors.Count > 0)
            {
                // Reuses existing slots by position, so the grid must already hold at least as
                // many slots as this hero has armors.
                for (var index = 0; index < hero.Armors.Count; index++)
                {
                    var armor = hero.Armors[index];

                    var armorElement = Armors.GetItem(index);
                    armorElement.Configure(armor, this, index);

                    SimpleLogger.Logger.Log("Armor " + armor.Title + ", armor.IsReadyForUpgrade = " + armor.IsReadyForUpgrade + ", armor.IsReadyForQuickDelivery = " + armor.IsReadyForQuickDelivery + ", armor.IsReadyForFit = " + armor.IsReadyForFit);

                    if (updatingArmorIndex == -1)
                    {
                        // The first armor that is not ready for upgrade but is ready for quick
                        // delivery or for fit is picked; e.g. armors (upgrade-ready),
                        // (delivery-ready), (fit-ready) give index 1.
                        updatingArmorIndex = (armor.IsReadyForUpgrade || !armor.IsReadyForQuickDelivery && !armor.IsReadyForFit) ? -1 : index;
                    }

                    HeroesNotificationHandler.CheckArmorElementNotification(armorElement);
                }
            }
            // while first run
            else
            {
                var i = 0;
                foreach (var armor in hero.Armors)
                {
                    // Slots come from the kernel so their [Inject] properties are filled before
                    // Configure.
                    var armorElement = _kernel.Get<ArmorElement>();

                    armorElement.Configure(armor, this, i++);
                    var index = Armors.Add(armorElement);

                    if (updatingArmorIndex == -1)
                    {
                        // Same pick rule as above; i was already incremented, so i - 1 is this
                        // armor's index.
                        updatingArmorIndex = (armor.IsReadyForUpgrade || !armor.IsReadyForQuickDelivery && !armor.IsReadyForFit) ? -1 : i - 1;
                    }

                    SimpleLogger.Logger.Log("Armor " + armor.Title + ", armor.IsReadyForUpgrade = " + armor.IsReadyForUpgrade + ", armor.IsReadyForQuickDelivery = " + armor.IsReadyForQuickDelivery + ", armor.IsReadyForFit = " + armor.IsReadyForFit);
                }
            }

            SimpleLogger.Logger.Log("Base stock = " + hero.BaseStock);
            SimpleLogger.Logger.Log("Current stock = " + hero.CurrentStock);
            SimpleLogger.Logger.Log("Max stock = " + hero.MaxStock);

            updatingArmorIndex = (updatingArmorIndex < 0) ? -1 : updatingArmorIndex;

            SimpleLogger.Logger.Log("updatingArmorIndex = " + updatingArmorIndex);

            // With no armor in delivery or fit, the slot at index 3 is selected, which needs at
            // least four slots.
            if (updatingArmorIndex >= 0)
            {
                Armors.GetItem(updatingArmorIndex).SelectArmor(false);
            }
            else
            {
                Armors.GetItem(3).SelectArmor(false);
            }
        }

        public int CurrentArmor { get; private set; }

        /// <summary>
        /// Called by a slot from SelectArmor after it has set itself selected; records the index
        /// and selects that item in the bound collection.
        /// </summary>
        public void SelectArmor(int index)
        {
            CurrentArmor = index;
            Armors.SelectItem(index);
        }

        public void DeselectAll()
        {
            foreach (var armor in Armors.Items)
            {
                armor.DeSelect();
            }
        }

        /// <summary>
        /// The selected slot is fully reconfigured with its reloaded armor, which also re-registers
        /// it with its store; other slots only reload their store state.
        /// </summary>
        public void ReloadArmorsState()
        {
            for (int i = 0; i < Armors.Count; i++)
            {
                var armorElement = Armors.GetItem(i);
                
                if (armorElement.Selected)
                {
                    armorElement.Armor.Reload();

                    armorElement.Configure(armorElement.Armor, this, i);
                }
                else
                {
                    armorElement.ReloadStates();
                }
            }
        }

        public Collection<ArmorElement> Armors {
            get { return _privateArmors; }
        }

        public Property<bool> VisibleProperty {
            get { return _privateVisibleProperty; }
        }

        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }

        public void Dispose()
        {
            foreach (var armorElement in Armors.Items)
            {
                armorElement.Destroy();
            }
        }
    }
}
