/*
 * Switches between the ability info panel and the slot purchase panel as the library's cell and
 * slot selections change. It subscribes in Initialize rather than in its constructor, so it reacts
 * only after Initialize runs, and Dispose removes those subscriptions.
 */
using System;
using Ninject;
using EZData;
using QuaneRel.Common;
using QuaneRel.Db.Model.Entities;
using SimpleLogger;

namespace Abilities.Menu
{
    public class InfoPanel : Context, IInitializable, IDisposable
    {
        private readonly AbilityLibrary _library;

        public InfoPanel(AbilityLibrary library)
        {
            _library = library;
        }

        public void Initialize()
        {
            _library.Cells.OnSelectionChange += cells_OnSelectionChange;
            _library.Slots.OnSelectionChange += slots_OnSelectionChange;
        }

        [Inject]
        public AbilityInfoPanel AbilityInfo { get; set; }

        [Inject]
        public SlotPurchaserInfoPanel SlotPurchaserInfo { get; set; }

        void cells_OnSelectionChange()
        {
            // Both selected items are read without null checks. The ability info is shown only
            // while the slot is unlocked, the cell has RequiredClassLevel -1 and the purchase
            // panel is hidden.
            if (!_library.Slots.SelectedItem.Unlocked) return;
            if (_library.Cells.SelectedItem.RequiredClassLevel != -1) return;
            if (SlotPurchaserInfo.Visible) return;
            AbilityInfo.Visible = true;
        }

        void slots_OnSelectionChange()
        {
            // A locked slot hides the ability info and fills the purchase panel with that slot and
            // its 1-based number.
            if (!_library.Slots.SelectedItem.Unlocked)
            {
                AbilityInfo.Visible = false;
                SlotPurchaserInfo.AbilitySlot = _library.Slots.SelectedItem;
                SlotPurchaserInfo.SlotIndexInTitle = _library.Slots.SelectedItem.Index + 1;
                Logger.Log("SlotPurchaserInfo.SlotIndexInTitle = " + SlotPurchaserInfo.SlotIndexInTitle);
                Logger.Log("_library.SlotsUnlocked = " + _library.SlotsUnlocked);
                // When the chosen slot number is more than one past the unlocked count, the
                // previous slot is reported as required, otherwise 0. For example, with 2 slots
                // unlocked, slot 4 gives 3 and slot 3 gives 0.
                if (SlotPurchaserInfo.SlotIndexInTitle > _library.SlotsUnlocked + 1)
                {
                    SlotPurchaserInfo.RequiredPreviousSlotToUnlock = SlotPurchaserInfo.SlotIndexInTitle - 1;
                }
                else
                {
                    SlotPurchaserInfo.RequiredPreviousSlotToUnlock = 0;
                }
                SlotPurchaserInfo.Visible = true;
            }
            else
            {
                SlotPurchaserInfo.Visible = false;
            }
            
        }

        public void Dispose()
        {
            _library.Cells.OnSelectionChange -= cells_OnSelectionChange;
            _library.Slots.OnSelectionChange -= slots_OnSelectionChange;
        }
    }
}
