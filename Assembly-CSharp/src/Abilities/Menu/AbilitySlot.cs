/*
 * Represents one ability equipment slot as a bound view model. Through the library's slot
 * selection event each slot tracks whether it is the selected one, and through cell selection the
 * selected, unlocked slot equips the chosen cell's ability. Equipping and unequipping go through
 * the library by ability id, while SetAbilitySettings updates only this slot's own name, icon and
 * Boosted flag. Destroy removes the subscriptions made in the constructor.
 */
using DG.Tweening;
using Abilities.Menu;
using EZData;
using QuaneRel.Common;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Heroes.Abilities;
using QuaneRel.Utils;
using Ninject;
using Ninject.Modules;
using SimpleLogger;
using UnityClient;
using UnityClient.Unsorted;
using UnityEngine;
using Logger = SimpleLogger.Logger;

namespace Abilities.Menu
{
    public class AbilitySlot : Context, IDestoyable
    {
        private readonly AbilityLibrary _library;
        private ComplexAbilitySettings _abilitySettings;
        private int _requiredPlayerLevel;

        private readonly Vector3 SELECTED_SCALE = Vector3.one * 1.2f;

        public AbilitySlot(AbilityLibrary library)
        {
            _library = library;
            _library.Cells.OnSelectionChange += cells_OnSelectionChange;
            _library.Slots.OnSelectionChange += slots_OnSelectionChange;
        }

        void slots_OnSelectionChange()
        {
            // Every slot receives this event and compares its own Index with the library's
            // SelectedIndex, so only matching slots become Selected.
            Selected = _library.Slots.SelectedIndex == Index;
            Logger.Log("Index = " + Index + ", Selected = " + Selected);
        }


        void cells_OnSelectionChange()
        {
            // The guards limit the reaction to the selected, unlocked slot, and only for a
            // non-empty cell whose RequiredClassLevel is -1 and whose ability AbilityIsInSlot
            // reports as not yet placed.
            if (!Unlocked) return;                                                                          
            if (_library.Cells.SelectedItem == null) return;
            if (_library.Cells.SelectedItem.IsEmpty) return;
            if (_library.AbilityIsInSlot(_library.Cells.SelectedItem.AbilitySettings.DbEntity)) return;
            if (_library.Cells.SelectedItem.RequiredClassLevel != -1) return;
            if (_library.Slots.SelectedIndex != Index) return;

            var ua = _library.Cells.SelectedItem.UserAbility;
            // Any ability already in this slot is unequipped first. If it has the same id as the
            // chosen cell, the method returns right after that unequip.
            if (_abilitySettings != null)
            {
                _library.SetAbilityEquippedById(_abilitySettings.DbEntity.Id, false);
                if (_abilitySettings.DbEntity.Id == _library.Cells.SelectedItem.AbilitySettings.DbEntity.Id) return;
            }

            // A cell without a UserAbility equips nothing and only clears Boosted.
            if (_library.Cells.SelectedItem.UserAbility != null)
            {
                Logger.Log(_library.GetAbilityById(ua.AbilityId.Value).Name);
                _library.SetAbilityEquippedById(ua.AbilityId.Value, true);

                AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low, false, false);
                AudioManager.Instance.PlayUISound(MenuSound.UI.InsertAbilitySlot, SoundPriority.High, false, false);

                Logger.Log("Index = " + Index + ", Ability = " + _library.GetAbilityById(_library.Cells.SelectedItem.UserAbility.AbilityId.Value).Name);
            }
            else
            {
                Boosted = false;
            }

            Logger.Log();
        }

        public int Index { get; set; }

        public ComplexAbilitySettings AbilitySettings
        {
            get
            {
                return _abilitySettings;
            }
        }

        /// <summary>
        /// Rebuilds Name on every call from the localized format and the 1-based slot number, so
        /// Index 0 gives 1. Null settings clear the icon, and since boosted defaults to false,
        /// emptying a slot also clears Boosted.
        /// </summary>
        public void SetAbilitySettings(ComplexAbilitySettings settings, bool boosted = false)
        {
            _abilitySettings = settings;
            Name = string.Format(Language.Get("ABILITY_SLOT_NUMBER", "localization"), Index + 1);
            if (settings != null)
            {
                Logger.Log(settings.DbEntity.Name);
                Icon = TextureLoader.LoadAbilitySpriteByHeroName(_abilitySettings.DbEntity.Class.Name, _abilitySettings.DbEntity.Name);
            }
            else
            {
                Icon = null;
            }

            Boosted = boosted;
        }

        [Property]
        public bool Unlocked { get; set; }

        public Property<string> RequiredPlayerLevelProperty { get; } = new Property<string>();

        [Property]
        public int RequiredPlayerLevel { 
            get
            {
                return _requiredPlayerLevel;
            }
            set
            {
                _requiredPlayerLevel = value;
                // Each set also refreshes the localized text property with the level filled into
                // its format.
                RequiredPlayerLevelProperty.SetValue(string.Format(Language.Get("ABILITIES_99", "localization"), value));
            }
        }

        [Property]
        public bool CanUnlock { get; set; }

        [Property]
        public int UnlockPrice { get; set; }

        [Property]
        public Sprite Icon { get; set; }

        [Property]
        public string Name { get; set; }

        [Variable]
        public TipInteractableElement TipInteractable { get; set; }

        [Property]
        public bool Boosted { get; set; }

        [Property]
        public bool Blur { get; set; }

        #region Selecting

        public event System.Action OnSelect;

        /// <summary>
        /// A click on the slot that is already selected and holds an ability unequips it through
        /// the library and empties the slot. Any other click raises OnSelect, and if the slot is
        /// empty it also hides the library's ability info panel.
        /// </summary>
        public void Select()
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low, false, false);
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("slot" + (Index + 1));
            if (_abilitySettings != null && Selected)
            {
                _library.SetAbilityEquippedById(_abilitySettings.DbEntity.Id, false);
                SetAbilitySettings(null);
                AudioManager.Instance.PlayUISound(MenuSound.UI.OutAbilitySlot, SoundPriority.High, false, false);
            }
            else
            {
                if (OnSelect != null)
                {
                    OnSelect();
                }
                if (_abilitySettings == null)
                {
                    _library.InfoPanel.AbilityInfo.Visible = false;
                }
            }
            Logger.Log();
        }

        #endregion

        [Property]
        public bool Selected { get; set; }

        [Property]
        public Animator Animator { get; set; }                              

        [Property]
        public bool VfxEnabled { get; set; }

        /// <summary>
        /// Copies only the Index from the other slot. Settings, flags and subscriptions are left
        /// unchanged.
        /// </summary>
        public void SetNewSlot(AbilitySlot slot)
        {
            Index = slot.Index;
        }

        /// <summary>
        /// Clears the icon and removes both library subscriptions. After this the slot no longer
        /// reacts to selection changes.
        /// </summary>
        public void Destroy()
        {
            Icon = null;

            _library.Cells.OnSelectionChange -= cells_OnSelectionChange;
            _library.Slots.OnSelectionChange -= slots_OnSelectionChange;
        }
    }
}
