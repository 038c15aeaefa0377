/*
 * Turns a talent's owned record and its static Ability definition into bindable display values
 * such as level, description, card progress, mana cost, rarity colour and upgrade state.
 * ConfigureUnlocked derives everything from a UserAbility plus an Ability, substituting
 * placeholders when either is null. ConfigureLocked fills only what a talent that is not yet owned
 * shows, and sets its tier. Both finish in Configure, which stores the Ability and the
 * rarity-based fields. A non-null UserAbility marks an owned talent, and SetEmpty clears it.
 */
using System;
using EZData;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Utils;
using SimpleLogger;
using UnityEngine;
using Logger = SimpleLogger.Logger;

namespace QuaneRel.Talents
{
    public class TalentContext : EZData.Context
    {
        /// <summary>
        /// Placeholder names used when ConfigureUnlocked gets no Ability, and the rarity name
        /// stored when an Ability has no Rarity.
        /// </summary>
        private const string NAME_NULL = "NULL";
        private const string NAME_NULL_CLASS = "NULL_CLASS";
        private const string NULL_RARITY = "NULL_RARITY";

        private readonly Property<string> _privateNameProperty = new Property<string>();
        private readonly Property<string> _privateDescriptionProperty = new Property<string>();
        private readonly Property<int> _privateLevelProperty = new Property<int>();
        private readonly Property<Sprite> _privateIconProperty = new Property<Sprite>();
        private readonly Property<int> _privateUpgradeAvailableProperty = new Property<int>();
        private readonly Property<bool> _privateIsActiveProperty = new Property<bool>();
        private readonly Property<int> _privateCurrentCardsProperty = new Property<int>();
        private readonly Property<int> _privateRequiredCardsForUpgradeProperty = new Property<int>();
        private readonly Property<float> _privateCardsProgressProperty = new Property<float>();
        private readonly Property<int> _privateManaCostProperty = new Property<int>();
        private readonly Property<int> _privateTierProperty = new Property<int>();
        private readonly Property<string> _privateRarityProperty = new Property<string>();
        private readonly Property<bool> _privateEquippedProperty = new Property<bool>();
        private readonly Property<string> _privateRarityColourProperty = new Property<string>();
        private readonly Property<bool> _privateLockedProperty = new Property<bool>();
        private readonly Property<bool> _privateShadowVisibilityProperty = new Property<bool>();
        private readonly Property<bool> _privateIsViewedProperty = new Property<bool>();

        /// <summary>
        /// Values stored as int in UpgradeAvailable: 0 at max level, 1 when enough cards are held,
        /// and -1 when there are too few cards or the talent is locked.
        /// </summary>
        [Flags]
        private enum UpgradeState
        {
            MaxLevel  = 0,
            Available = 1,
            NotAvailable = -1,
        }

        public TalentContext() { }

        /// <summary>
        /// Set only by ConfigureUnlocked and cleared by SetEmpty.
        /// </summary>
        public UserAbility UserAbility { get; private set; }
        public Ability Ability { get; private set; }

        public void ConfigureUnlocked(UserAbility userAbility, Ability ability)
        {
            if (userAbility == null)
            {
                // A missing record is logged and replaced by a default UserAbility so the reads
                // below still have an object.
                Logger.Log<TalentContext>(Logger.Level.Error, "user ability == NULL");
                userAbility = new UserAbility();
            }
            UserAbility = userAbility;
            Level = userAbility.UpgradeLevel;
            CurrentCards = userAbility.Cards;
            // Equipped mirrors UserAbility.IsSelected.
            Equipped = userAbility.IsSelected;

            if (ability == null)
            {
                Logger.Log<TalentContext>(Logger.Level.Error, "actual ability == NULL");
                // Placeholder Ability for a missing definition. Its null Rarity becomes
                // NULL_RARITY in Configure, and with no definition there is no cost to look up, so
                // RequiredCardsForUpgrade is 0.
                ability = new Ability
                {
                    Name = NAME_NULL,
                    Rarity = null,
                    Class = new CharacterClass()
                    {
                        Name = NAME_NULL_CLASS,
                        Id = 0
                    }
                };
                RequiredCardsForUpgrade = 0;
            }
            else
            {
                // Cost of the level after the current one, looked up with the Level assigned
                // above.
                RequiredCardsForUpgrade = TalentsUtility.NextLevel(ability, Level).CardsCost;
            }
            // Mana cost comes from the active data for the current Level, or 0 when
            // TryGetLevelActive returns null.
            AbilityActiveLevel nextLevel = ability.TryGetLevelActive(Level);
            ManaCost = nextLevel == null ? 0 : nextLevel.ManaCost;
            // Progress toward the next level, clamped to 0..1. For example, 3 of 10 cards gives
            // 0.3 and 15 of 10 gives 1, while a required count of 0 or less gives 0 instead of
            // dividing by it.
            CardsProgress = RequiredCardsForUpgrade <= 0 ? 0 : Mathf.Clamp01((float)CurrentCards / RequiredCardsForUpgrade);

            // Must follow the assignments of Level, CurrentCards and RequiredCardsForUpgrade,
            // which it reads.
            SetUpgradeAvailability(ability);
            Description = ability.GetDescription(Level, TalentsUtility.TalentDescType.LONG);
            Locked = false;

            Configure(ability);
            UpdateViewedData(userAbility.IsViewed);
        }

        /// <summary>
        /// Locked talents show level 1 and its description, are never upgradeable and carry their
        /// tier. Cards, mana cost, Equipped and UserAbility are left as they were.
        /// </summary>
        public void ConfigureLocked(Ability ability, int tier)
        {
            Locked = true;
            Level = 1;
            Description = ability.GetDescription(1, TalentsUtility.TalentDescType.LONG);
            UpgradeAvailable = (int)UpgradeState.NotAvailable;
            Tier = tier;

            Configure(ability);
        }

        /// <summary>
        /// Shared tail of both configure paths: it stores the Ability and derives the name, active
        /// flag, rarity name, rarity colour and icon from it.
        /// </summary>
        private void Configure(Ability ability)
        {
            Ability = ability;
            Name = ability.Name;
            IsActive = ability.IsActive;
            // After this line Rarity is never null, so the ToLower call in GetRarityColour always
            // has a string.
            Rarity = ability.Rarity == null ? NULL_RARITY : ability.Rarity.Name;
            RarityColour = GetRarityColour(Rarity);
            Icon = ability.GetIcon();
        }

        /// <summary>
        /// Example: with a next level present and 10 cards required, 12 held gives Available and 8
        /// held gives NotAvailable. Without a next level the result is MaxLevel regardless of
        /// cards.
        /// </summary>
        private void SetUpgradeAvailability(Ability ability)
        {
            if (!ability.HasNextLevel(Level))
            {
                UpgradeAvailable = (int)UpgradeState.MaxLevel;
                return;
            }
            UpgradeAvailable = RequiredCardsForUpgrade <= CurrentCards ? (int)UpgradeState.Available : (int)UpgradeState.NotAvailable;
        }

        /// <summary>
        /// Drops only UserAbility; Ability and the display values stay. TalentInfoPopup.Show treats
        /// a null UserAbility as a locked talent.
        /// </summary>
        public void SetEmpty()
        {
            UserAbility = null;
        }

        public void UpdateViewedData(bool viewed)
        {
            IsViewed = viewed;
        }

        /// <summary>
        /// Matches the rarity name after ToLower, so case does not matter, and sets
        /// ShadowVisibility: off for common and on for the other three listed rarities. Any other
        /// name, including NULL_RARITY, falls through the switch, returning the initial value and
        /// leaving ShadowVisibility unchanged.
        /// </summary>
        private string GetRarityColour(string name)
        {
            string hex = string.Empty;
            switch (name.ToLower())
            {
                case "common":
                    hex = "FFFFFFFF";
                    ShadowVisibility = false;
                    break;
                case "rare":
                    hex = "4A90E2FF";
                    ShadowVisibility = true;
                    break;
                case "epic":
                    hex = "9013FEFF";
                    ShadowVisibility = true;
                    break;
                case "legendary":
                    hex = "E8AC25FF";
                    ShadowVisibility = true;
                    break;
            }
            return hex;
        }

        #region MVVM properties

        public Property<string> NameProperty { get { return _privateNameProperty; } }

        public string Name
        {
            get { return NameProperty.GetValue(); }
            set { NameProperty.SetValue(value); }
        }

        /// <summary>
        /// Computed on each read; true only for an unlocked talent whose UpgradeAvailable equals
        /// Available.
        /// </summary>
        public bool IsUpgradeAvailable { get { return !Locked && UpgradeAvailable == (int)UpgradeState.Available; } }

        public Property<string> DescriptionProperty { get { return _privateDescriptionProperty; } }

        public string Description
        {
            get { return DescriptionProperty.GetValue(); }
            set { DescriptionProperty.SetValue(value); }
        }

        public Property<int> LevelProperty { get { return _privateLevelProperty; } }

        public int Level
        {
            get { return LevelProperty.GetValue(); }
            set { LevelProperty.SetValue(value); }
        }

        public Property<Sprite> IconProperty { get { return _privateIconProperty; } }

        public Sprite Icon
        {
            get { return IconProperty.GetValue(); }
            set { IconProperty.SetValue(value); }
        }

        public Property<int> UpgradeAvailableProperty { get { return _privateUpgradeAvailableProperty; } }

        /// <summary>
        /// Holds an UpgradeState value as an int.
        /// </summary>
        public int UpgradeAvailable
        {
            get { return UpgradeAvailableProperty.GetValue(); }
            set { UpgradeAvailableProperty.SetValue(value); }
        }

        public Property<bool> IsActiveProperty { get { return _privateIsActiveProperty; } }

        public bool IsActive
        {
            get { return IsActiveProperty.GetValue(); }
            set { IsActiveProperty.SetValue(value); }
        }

        public Property<int> CurrentCardsProperty { get { return _privateCurrentCardsProperty; } }

        public int CurrentCards
        {
            get { return CurrentCardsProperty.GetValue(); }
            set { CurrentCardsProperty.SetValue(value); }
        }

        public Property<int> RequiredCardsForUpgradeProperty { get { return _privateRequiredCardsForUpgradeProperty; } }

        public int RequiredCardsForUpgrade
        {
            get { return RequiredCardsForUpgradeProperty.GetValue(); }
            set { RequiredCardsForUpgradeProperty.SetValue(value); }
        }

        public Property<float> CardsProgressProperty { get { return _privateCardsProgressProperty; } }

        public float CardsProgress
        {
            get { return CardsProgressProperty.GetValue(); }
            set { CardsProgressProperty.SetValue(value); }
        }

        public Property<int> ManaCostProperty { get { return _privateManaCostProperty; } }

        public int ManaCost
        {
            get { return ManaCostProperty.GetValue(); }
            set { ManaCostProperty.SetValue(value); }
        }

        public Property<int> TierProperty { get { return _privateTierProperty; } }

        public int Tier
        {
            get { return TierProperty.GetValue(); }
            set { TierProperty.SetValue(value); }
        }

        public Property<string> RarityProperty { get { return _privateRarityProperty; } }

        public string Rarity
        {
            get { return RarityProperty.GetValue(); }
            set { RarityProperty.SetValue(value); }
        }

        public Property<bool> EquippedProperty { get { return _privateEquippedProperty; } }

        public bool Equipped
        {
            get { return EquippedProperty.GetValue(); }
            set { EquippedProperty.SetValue(value); }
        }

        public Property<string> RarityColourProperty { get { return _privateRarityColourProperty; } }

        public string RarityColour
        {
            get { return RarityColourProperty.GetValue(); }
            set { RarityColourProperty.SetValue(value); }
        }

        public Property<bool> LockedProperty { get { return _privateLockedProperty; } }

        public bool Locked
        {
            get { return LockedProperty.GetValue(); }
            set { LockedProperty.SetValue(value); }
        }

        public Property<bool> ShadowVisibilityProperty { get { return _privateShadowVisibilityProperty; } }

        public bool ShadowVisibility
        {
            get { return ShadowVisibilityProperty.GetValue(); }
            set { ShadowVisibilityProperty.SetValue(value); }
        }

        public Property<bool> IsViewedProperty { get { return _privateIsViewedProperty; } }

        public bool IsViewed
        {
            get { return IsViewedProperty.GetValue(); }
            set { IsViewedProperty.SetValue(value); }
        }

        #endregion
    }
}
