/*
 * Shows itself whenever the library's selected slot is locked and hides itself otherwise. The type
 * is marked obsolete in favor of SlotPurchaserInfoPanel, and only slot selection changes drive it.
 */
using Abilities.Menu;
using EZData;
using SimpleLogger;
using System;

[Obsolete("Use SlotPurchaserInfoPanel instead")]
public class AbilitySlotUnlockPopup : Context, IDisposable
{      
    private readonly AbilityLibrary _library;

	public AbilitySlotUnlockPopup(AbilityLibrary library)
	{
	    _library = library;
	    _library.Slots.OnSelectionChange += slots_OnSelectionChanged;
	}

    void slots_OnSelectionChanged()     
    {
        // The check covers the cell selection and the slot selection that the next line reads.
        if (_library.Cells.SelectedItem == null || _library.Slots.SelectedItem == null) return;                                    
        Visible = !_library.Slots.SelectedItem.Unlocked;
    }

    [Property]
    public bool Visible { get; set; }

    [Property]
    public string Description { get; set; }

    /// <summary>
    /// Sets Unlocked on the currently selected slot and logs its index. No library or network call
    /// is made here.
    /// </summary>
    public void Unlock()
    {
        _library.Slots.SelectedItem.Unlocked = true;                    
        Logger.Log("Unlock slot, index =  " + _library.Slots.SelectedIndex);
    }

    public void Cancel()
    {
        // Moves the library's slot selection back to the first slot.
        _library.Slots.SelectItem(0);
    }

    #region Implementation of IDisposable

    public void Dispose()
    {
        // Removes the constructor's only subscription.
        _library.Slots.OnSelectionChange -= slots_OnSelectionChanged;
    }

    #endregion
}
