/*
 * Backs an ability-slot purchase panel with bindable properties and a purchase command.
 * ActivateSlot compares the player's gold with Price. With enough gold it runs Do directly;
 * otherwise it opens the frictionless purchase popup and passes itself as the ICommand. Do is
 * therefore the single place where the slot is unlocked in the AbilityLibrary and the spend is
 * reported. Price, the title text and the requirement text are held in EZData properties for UI
 * binding.
 */
using System;
using EZData;
using QuaneRel.InGame;
using Ninject;
using UnityClient;
using UnityClient.Common;

namespace Abilities.Menu
{
    public class SlotPurchaserInfoPanel : Context, ICommand, IDisposable
    {
        private readonly AbilityLibrary _library;
        private readonly INetworkManager _networkManager;
        /// <summary>
        /// Wraps the slot being shown; it holds null until AbilitySlot is assigned.
        /// </summary>
        public readonly VariableContext<AbilitySlot> AbilitySlotEzVariableContext = new VariableContext<AbilitySlot>(null);
        readonly Property<int> _privatePriceProperty = new Property<int>();
        private int _slotIndexInTitle;
        readonly Property<String> _privateSlotIndexInTitleProperty = new Property<String>();
        readonly Property<String> _privateRequiredPreviousSlotToUnlockTextProperty = new Property<String>();
        readonly Property<int> _privateRequiredPreviousSlotToUnlockProperty = new Property<int>();
        readonly Property<Boolean> _privateVisibleProperty = new Property<Boolean>();


        /// <summary>
        /// Property-injected, so it is set after construction; ActivateSlot needs it whenever gold
        /// is short.
        /// </summary>
        [Inject]
        public FrictionlessPurchasePopup FrictionlessPurchasePopup { get; set; }

        public SlotPurchaserInfoPanel(AbilityLibrary library, INetworkManager networkManager)
        {
            _library = library;
            _networkManager = networkManager;
        }

        public void ActivateSlot()
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low);
            // Strict less-than, so gold equal to Price counts as enough: 50 gold with Price 50
            // goes straight to Do.
            if (_networkManager.Client.User.DbEntity.Gold < Price)
            {
                // Hands the popup this panel as the command, together with the gold currency and
                // the full Price, so the unlock can still finish through Do.
                FrictionlessPurchasePopup.Show(Language.Get("ABILITY_SLOT_UNLOCK", "localization"),
                    Language.Get("ABILITY_SLOT_UNLOCK_DESC", "localization"), this,
                    Currency.Gold, Price);
            }
            else
            {
                Do();
            }
        }

        public void Do()
        {
            // Makes no gold check of its own; ActivateSlot is the path that compares the balance
            // first.
            _library.ActivateSlot();
            // Reports the current Price, so Price must still hold this slot's cost when Do runs.
            FuseboxxManager.Instance.EventHadnler.RegisterActivateAbilitySlot(Price);
        }  

        public AbilitySlot AbilitySlot
        {
            get { return AbilitySlotEzVariableContext.Value; }
            set { AbilitySlotEzVariableContext.Value = value; }
        }

        public Property<int> PriceProperty
        {
            get { return _privatePriceProperty; }
        }

        public int Price
        {
            get { return PriceProperty.GetValue(); }
            set { PriceProperty.SetValue(value); }
        }

        public Property<String> SlotIndexInTitleProperty
        {
            get { return _privateSlotIndexInTitleProperty; }
        }

        public int SlotIndexInTitle
        {
            get { return _slotIndexInTitle; }
            set
            {
                // Keeps the raw number in a plain field and pushes the localized, formatted title
                // into the bound string property. The two stay in step only when both are set
                // through this setter.
                _slotIndexInTitle = value;
                SlotIndexInTitleProperty.SetValue(String.Format(Language.Get("ABILITIES_98", "localization"), value));
            }
        }

        public Property<String> RequiredPreviousSlotToUnlockTextProperty
        {
            get { return _privateRequiredPreviousSlotToUnlockTextProperty; }
        }

        public Property<int> RequiredPreviousSlotToUnlockProperty
        {
            get { return _privateRequiredPreviousSlotToUnlockProperty; }
        }

        public int RequiredPreviousSlotToUnlock
        {
            get { return RequiredPreviousSlotToUnlockProperty.GetValue(); }
            set
            {
                // Updates the numeric property and its formatted text together; setting either
                // property object directly leaves the other stale.
                RequiredPreviousSlotToUnlockProperty.SetValue(value);
                RequiredPreviousSlotToUnlockTextProperty.SetValue(String.Format(Language.Get("ABILITIES_97", "localization"),value));
            }
        }
        public Property<Boolean> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }

        public Boolean Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }


        public void Dispose()
        {
        }
    }
}
