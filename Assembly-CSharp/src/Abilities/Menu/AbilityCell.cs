/*
 * Holds the display state for one cell of an ability grid as observable EZData properties: icon,
 * price, level lock, disabled, equipped and selected flags. The constructor and SetNewAbilityCell
 * fill that state from an ability's database entry and the player's record for it. They compare
 * the selected hero's level with the ability's required class level, then call CheckEquip only
 * when the ability is not locked. The constructor subscribes to the library's cell selection event
 * and Destroy removes that handler. If the settings are null, the cell is empty.
 */
using EZData;
using UnityClient.Unsorted;

namespace Abilities.Menu
{
    using QuaneRel.Common;
    using QuaneRel.Db.Model.Entities;
    using QuaneRel.Utils;
    using SimpleLogger;
    using System;
    using UnityEngine;
    using Logger = SimpleLogger.Logger;

    public class AbilityCell : Context, IDestoyable
	{
		/// <summary>
		/// Holds the price the cell shows; the PriceEntity property reads and writes its Value.
		/// </summary>
		public readonly VariableContext<PriceEntity> PriceEntityEzVariableContext;
		private ComplexAbilitySettings _abilitySettings;
		private readonly AbilityLibrary _library;
		private UserAbility _userAbility;

		public AbilityCell(ComplexAbilitySettings abilitySettings, UserAbility userAbility, AbilityLibrary library)
		{
			// Every backing Property is created before any property setter runs below, because
			// each setter calls SetValue on its backing object.
			this.PriceEntityEzVariableContext = new VariableContext<PriceEntity>(new PriceEntity());
			this._privateSelectedProperty = new Property<bool>();
			this._privateIconProperty = new Property<Sprite>();
			this._privateIsEmptyProperty = new Property<bool>();
			this._privateDisableProperty = new Property<bool>();
			this._privateRequiredClassLevelProperty = new Property<int>();
			this._privateEquippedProperty = new Property<bool>();
			this.TipInteractableEzVariableContext = new VariableContext<TipInteractableElement>(new TipInteractableElement());
			this._privateBlurProperty = new Property<bool>();
			this._privateAnimatorProperty = new Property<Animator>();
			this._privateVfxEnabledProperty = new Property<bool>();
			this._abilitySettings = abilitySettings;
			this._userAbility = userAbility;
			this._library = library;
			// A value of -1 means the ability is not level-locked. An empty cell keeps -1.
			this.RequiredClassLevel = -1;
			this.Icon = null;
			if (abilitySettings != null)
			{
				// The sprite is looked up by the ability's class name and ability name. A missing
				// sprite is only logged and the cell still builds.
				this.Icon = TextureLoader.LoadAbilitySpriteByHeroName(this._abilitySettings.DbEntity.Class.Name, this._abilitySettings.DbEntity.Name);
				if (this.Icon == null)
				{
					Debug.LogError("Ability cell icon = null");
				}
				this.PriceEntity = new PriceEntity();
				this.PriceEntity.CoinPrice = this._abilitySettings.DbEntity.OnePriceCoins;
				this.PriceEntity.CrystalPrice = this._abilitySettings.DbEntity.OnePriceGold;
				// For example, a hero at level 5 with an ability needing level 8 gives 8, so
				// Disable is true and Equipped is false. At hero level 10 the result is -1, and
				// CheckEquip decides both flags.
				this.RequiredClassLevel = ((this._library.SelectedHero.Character.PublicInfo.Level < abilitySettings.DbEntity.RequiresClassLevel) ? abilitySettings.DbEntity.RequiresClassLevel : -1);
				this.Disable = (this.RequiredClassLevel > 0);
				if (this.RequiredClassLevel == -1)
				{
					this.CheckEquip();
				}
				else
				{
					this.Equipped = false;
				}
				Logger.Log("Ability, " + abilitySettings.DbEntity.Name + ", RequiredClassLevel = " + this.RequiredClassLevel, false);
			}
			// Every cell listens to the shared selection event, so each one updates its own
			// Selected flag when any cell is picked. Destroy removes this handler.
			this._library.Cells.OnSelectionChange += new SelectionChangeDelegate(this.cells_OnSelectionChange);
			this.IsEmpty = (abilitySettings == null);
		}

		public UserAbility UserAbility
		{
			get
			{
				return this._userAbility;
			}
		}

		/// <summary>
		/// The early returns leave Selected unchanged when the current slot is locked, nothing is
		/// picked, or the picked cell is level-locked or equipped. In those cases the previous
		/// highlight stays. Otherwise only the cell whose Index matches SelectedIndex, and which is
		/// neither empty nor equipped, becomes selected. For example, with SelectedIndex 3, only
		/// cell 3 turns true.
		/// </summary>
		private void cells_OnSelectionChange()
		{
			if (!this._library.Slots.SelectedItem.Unlocked)
			{
				return;
			}
			if (this._library.Cells.SelectedItem == null)
			{
				return;
			}
			if (this._library.Cells.SelectedItem.RequiredClassLevel != -1)
			{
				return;
			}
			if (this._library.Cells.SelectedItem.Equipped)
			{
				return;
			}
			this.Selected = (this._library.Cells.SelectedIndex == this.Index && !this.IsEmpty && !this.Equipped);
			if (this.Selected)
			{
				Logger.Log("Cell Index = " + this.Index + ", Selected = " + this.Selected, false);
			}
		}

		/// <summary>
		/// Compared against the library's SelectedIndex in cells_OnSelectionChange, and copied from
		/// the source cell in SetNewAbilityCell.
		/// </summary>
		public int Index { get; set; }

		public ComplexAbilitySettings AbilitySettings
		{
			get
			{
				return this._abilitySettings;
			}
		}

		public PriceEntity PriceEntity
		{
			get
			{
				return this.PriceEntityEzVariableContext.Value;
			}
			set
			{
				this.PriceEntityEzVariableContext.Value = value;
			}
		}

		/// <summary>
		/// Loads another cell's data into this cell, so existing bindings to these properties stay
		/// in place. Unlike the constructor, it edits the existing PriceEntity instead of replacing
		/// it, and it clears Selected when the ability is locked.
		/// </summary>
		public void SetNewAbilityCell(AbilityCell cell)
		{
			this.Index = cell.Index;
			this._abilitySettings = cell.AbilitySettings;
			this._userAbility = cell.UserAbility;
			if (cell.AbilitySettings != null)
			{
				this.Icon = TextureLoader.LoadAbilitySpriteByHeroName(this._abilitySettings.DbEntity.Class.Name, this._abilitySettings.DbEntity.Name);
				if (this.Icon == null)
				{
					Debug.LogError("Ability cell icon = null");
				}
				// Mutates the current price object in place, so the VariableContext keeps the same
				// instance.
				this.PriceEntity.CoinPrice = this._abilitySettings.DbEntity.OnePriceCoins;
				this.PriceEntity.CrystalPrice = this._abilitySettings.DbEntity.OnePriceGold;
				this.RequiredClassLevel = ((this._library.SelectedHero.Character.PublicInfo.Level < this._abilitySettings.DbEntity.RequiresClassLevel) ? this._abilitySettings.DbEntity.RequiresClassLevel : -1);
				this.Disable = (this.RequiredClassLevel > 0);
				if (this.RequiredClassLevel == -1)
				{
					this.CheckEquip();
				}
				else
				{
					this.Equipped = false;
				}
				if (this.RequiredClassLevel > 0)
				{
					this.Selected = false;
				}
				Logger.Log("Ability, " + this._abilitySettings.DbEntity.Name + ", RequiredClassLevel = " + this.RequiredClassLevel, false);
				this.IsEmpty = false;
				return;
			}
			// The empty branch clears the icon and zeroes both prices. RequiredClassLevel,
			// Disable, Equipped and Selected keep whatever values they had before.
			this.IsEmpty = true;
			this.Icon = null;
			this.PriceEntity.CoinPrice = 0;
			this.PriceEntity.CrystalPrice = 0;
		}

		/// <summary>
		/// An equipped ability is both disabled and marked equipped, and an unequipped one is
		/// neither. This reads _userAbility directly, so callers reach it only when settings exist
		/// and the ability is not level-locked.
		/// </summary>
		public void CheckEquip()
		{
			bool disable = this._userAbility.IsSelected;
			this.Disable = disable;
			this.Equipped = disable;
		}

		private readonly Property<bool> _privateSelectedProperty;

		public Property<bool> SelectedProperty
		{
			get
			{
				return this._privateSelectedProperty;
			}
		}

		public bool Selected
		{
			get
			{
				return this.SelectedProperty.GetValue();
			}
			set
			{
				this.SelectedProperty.SetValue(value, false);
			}
		}

		private readonly Property<Sprite> _privateIconProperty;

		public Property<Sprite> IconProperty
		{
			get
			{
				return this._privateIconProperty;
			}
		}

		public Sprite Icon
		{
			get
			{
				return this.IconProperty.GetValue();
			}
			set
			{
				this.IconProperty.SetValue(value, false);
			}
		}

		private readonly Property<bool> _privateIsEmptyProperty;

		public Property<bool> IsEmptyProperty
		{
			get
			{
				return this._privateIsEmptyProperty;
			}
		}

		public bool IsEmpty
		{
			get
			{
				return this.IsEmptyProperty.GetValue();
			}
			set
			{
				this.IsEmptyProperty.SetValue(value, false);
			}
		}

		private readonly Property<bool> _privateDisableProperty;

		public Property<bool> DisableProperty
		{
			get
			{
				return this._privateDisableProperty;
			}
		}

		public bool Disable
		{
			get
			{
				return this.DisableProperty.GetValue();
			}
			set
			{
				this.DisableProperty.SetValue(value, false);
			}
		}

		private readonly Property<int> _privateRequiredClassLevelProperty;

		public Property<int> RequiredClassLevelProperty
		{
			get
			{
				return this._privateRequiredClassLevelProperty;
			}
		}

		public int RequiredClassLevel
		{
			get
			{
				return this.RequiredClassLevelProperty.GetValue();
			}
			set
			{
				this.RequiredClassLevelProperty.SetValue(value, false);
			}
		}

		private readonly Property<bool> _privateEquippedProperty;

		public Property<bool> EquippedProperty
		{
			get
			{
				return this._privateEquippedProperty;
			}
		}

		public bool Equipped
		{
			get
			{
				return this.EquippedProperty.GetValue();
			}
			set
			{
				this.EquippedProperty.SetValue(value, false);
			}
		}

		/// <summary>
		/// Holds the tooltip element for this cell; the TipInteractable property reads and writes
		/// its Value.
		/// </summary>
		public readonly VariableContext<TipInteractableElement> TipInteractableEzVariableContext;

		public TipInteractableElement TipInteractable
		{
			get
			{
				return this.TipInteractableEzVariableContext.Value;
			}
			set
			{
				this.TipInteractableEzVariableContext.Value = value;
			}
		}

		private readonly Property<bool> _privateBlurProperty;

		public Property<bool> BlurProperty
		{
			get
			{
				return this._privateBlurProperty;
			}
		}

		public bool Blur
		{
			get
			{
				return this.BlurProperty.GetValue();
			}
			set
			{
				this.BlurProperty.SetValue(value, false);
			}
		}

		private readonly Property<Animator> _privateAnimatorProperty;

		public Property<Animator> AnimatorProperty
		{
			get
			{
				return this._privateAnimatorProperty;
			}
		}

		public Animator Animator
		{
			get
			{
				return this.AnimatorProperty.GetValue();
			}
			set
			{
				this.AnimatorProperty.SetValue(value, false);
			}
		}

		private readonly Property<bool> _privateVfxEnabledProperty;

		public Property<bool> VfxEnabledProperty
		{
			get
			{
				return this._privateVfxEnabledProperty;
			}
		}

		public bool VfxEnabled
		{
			get
			{
				return this.VfxEnabledProperty.GetValue();
			}
			set
			{
				this.VfxEnabledProperty.SetValue(value, false);
			}
		}

		public event Action OnSelect;

		/// <summary>
		/// Plays the click sound, then raises OnSelect if anything is subscribed. It does not set
		/// Selected itself; that flag changes only through the library's selection event.
		/// </summary>
		public void Select()
		{
			AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low, false, false);
			if (this.OnSelect != null)
			{
				this.OnSelect();
			}
			Logger.Log();
		}

		public void Destroy()
		{
			this.Icon = null;
			// Removing a new delegate built from the same instance method matches the one added in
			// the constructor, because delegate equality compares target and method.
			this._library.Cells.OnSelectionChange -= new SelectionChangeDelegate(this.cells_OnSelectionChange);
		}
	}
}
