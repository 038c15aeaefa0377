/*
 * Bindable view model for one talent card, combining static ability data, the player's progress
 * with it and the store pack's stock. The constructor fills the ability fields when an ability is
 * given and derives CardsLeft and CanBeUpgraded from the pack. Only when the player owns the
 * ability does it copy level and card counts and compute progress. Purchased refreshes the owned
 * data, uses up one card from the pack and recomputes progress and Locked. UpdateData refreshes
 * the owned data only. The rarity lookup sets both RarityColor and ShadowVisibility.
 */
using EZData;
using QuaneRel.Client.Store;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Utils;
using UnityEngine;

namespace QuaneRel.Store
{
    public class TalentContext : EZData.Context
    {
        private readonly Property<string> _privateNameProperty = new Property<string>();
        private readonly Property<Ability> _privateAbilityProperty = new Property<Ability>();
        private readonly Property<int> _privateLevelProperty = new Property<int>();
        private readonly Property<int> _privateCurrentCardsProperty = new Property<int>();
        private readonly Property<int> _privateRequiredCardsForUpgradeProperty = new Property<int>();
        private readonly Property<Sprite> _privateIconProperty = new Property<Sprite>();
        private readonly Property<bool> _privateIsActiveProperty = new Property<bool>();
        private readonly Property<int> _privateManaCostProperty = new Property<int>();
        private readonly Property<string> _privateRarityProperty = new Property<string>();
        private readonly Property<Animator> _privateAnimatorProperty = new Property<Animator>();
        private readonly Property<bool> _privateCanBeUpgradedProperty = new Property<bool>();
        private readonly Property<string> _privateTextColorProperty = new Property<string>();
        private readonly Property<bool> _privateShadowVisibilityProperty = new Property<bool>();
        private readonly Property<float> _privateCardsProgressProperty = new Property<float>();
        private readonly Property<int> _privateCardsLeftProperty = new Property<int>();
        private readonly Property<bool> _privateLockedProperty = new Property<bool>();
        private readonly Property<bool> _privateIsViewedProperty = new Property<bool>();

        public TalentContext(UserAbility userAbility, Ability ability, StorePackageCombined pack)
        {
            // With a null ability, Name, Rarity, IsActive and RarityColor keep their defaults.
            if (ability != null)
            {
                Ability = ability;
                Name = ability.Name;
                IsActive = ability.IsActive;
                Rarity = ability.Rarity.Name;
                RarityColor = GetRarityColor(ability.Rarity.Name);
            }

            // Negative allowed amounts are clamped to zero, so -3 becomes 0.
            CardsLeft = pack.AllowedAmount <= 0 ? 0 : pack.AllowedAmount;
            CanBeUpgraded = pack.IsPurchasable;

            Icon = TalentsUtility.GetIcon(ability);

            // For an ability the player does not own, Level, CurrentCards, CardsProgress and
            // Locked stay at their defaults. Locked is therefore false even when CardsLeft is 0.
            if (userAbility == null)
                return;

            SetData(userAbility);
            RecalculateStats();
        }

        /// <summary>
        /// Runs after this talent is bought. It uses up one card of the pack's stock, so a card
        /// with CardsLeft 1 becomes Locked.
        /// </summary>
        public void Purchased(UserAbility talent)
        {
            SetData(talent);
            CardsLeft -= 1;

            RecalculateStats();
        }

        /// <summary>
        /// Unlike Purchased, this leaves CardsLeft, CardsProgress and Locked unchanged.
        /// </summary>
        public void UpdateData(UserAbility talent)
        {
            SetData(talent);
        }

        /// <summary>
        /// Copies the level, the viewed flag and the card count from the user's ability.
        /// RequiredCardsForUpgrade is read from the next level's cost only when Level is above
        /// zero. At level 0 it keeps its previous value.
        /// </summary>
        private void SetData(UserAbility talent)
        {
            Level = talent.UpgradeLevel;
            IsViewed = talent.IsViewed;
            CurrentCards = talent.Cards;

            if (Level > 0)
                RequiredCardsForUpgrade = TalentsUtility.NextLevel(Ability, Level).CardsCost;
        }

        /// <summary>
        /// Derives the progress bar and the lock state. It relies on SetData having already set
        /// RequiredCardsForUpgrade.
        /// </summary>
        private void RecalculateStats()
        {
            // Example: 5 of 10 cards gives 0.5, and 15 of 10 clamps to 1. A requirement of 0 gives
            // 0 instead of dividing by zero.
            CardsProgress = RequiredCardsForUpgrade <= 0 ? 0 : Mathf.Clamp01((float) CurrentCards / RequiredCardsForUpgrade);
            // Locked once the pack's remaining stock reaches zero or less.
            Locked = CardsLeft <= 0;

            if (Level > 0)
                RequiredCardsForUpgrade = TalentsUtility.NextLevel(Ability, Level).CardsCost;
        }

        /// <summary>
        /// Maps a rarity name, compared in lower case, to a hex colour string. As a side effect it
        /// turns ShadowVisibility off for common and on for the other three rarities. Unknown names
        /// return an empty string and leave ShadowVisibility unchanged.
        /// </summary>
        private string GetRarityColor(string name)
        {
            string value = string.Empty;

            switch (name.ToLower())
            {
                case "common":
                    value = "FFFFFFFF";
                    ShadowVisibility = false;
                    break;
                case "rare":
                    value = "4A90E2FF";
                    ShadowVisibility = true;
                    break;
                case "epic":
                    value = "9013FEFF";
                    ShadowVisibility = true;
                    break;
                case "legendary":
                    value = "E8AC25FF";
                    ShadowVisibility = true;
                    break;
            }

            return value;
        }


        public Property<string> NameProperty
        {
            get { return _privateNameProperty; }
        }

        public string Name
        {
            get { return NameProperty.GetValue(); }
            set { NameProperty.SetValue(value); }
        }

        public Property<Ability> AbilityProperty
        {
            get { return _privateAbilityProperty; }
        }

        /// <summary>
        /// Static ability definition. SetData and RecalculateStats pass it to
        /// TalentsUtility.NextLevel.
        /// </summary>
        public Ability Ability
        {
            get { return AbilityProperty.GetValue(); }
            set { AbilityProperty.SetValue(value); }
        }

        public Property<int> LevelProperty
        {
            get { return _privateLevelProperty; }
        }

        /// <summary>
        /// At zero or below, RequiredCardsForUpgrade is not refreshed.
        /// </summary>
        public int Level
        {
            get { return LevelProperty.GetValue(); }
            set { LevelProperty.SetValue(value); }
        }

        public Property<int> CurrentCardsProperty
        {
            get { return _privateCurrentCardsProperty; }
        }

        /// <summary>
        /// Cards the player holds toward the next level, taken from UserAbility.Cards.
        /// </summary>
        public int CurrentCards
        {
            get { return CurrentCardsProperty.GetValue(); }
            set { CurrentCardsProperty.SetValue(value); }
        }

        public Property<int> RequiredCardsForUpgradeProperty
        {
            get { return _privateRequiredCardsForUpgradeProperty; }
        }

        /// <summary>
        /// Card cost of the next level. It stays 0 until a level above zero is set, which keeps
        /// CardsProgress at 0.
        /// </summary>
        public int RequiredCardsForUpgrade
        {
            get { return RequiredCardsForUpgradeProperty.GetValue(); }
            set { RequiredCardsForUpgradeProperty.SetValue(value); }
        }

        public Property<Sprite> IconProperty
        {
            get { return _privateIconProperty; }
        }

        public Sprite Icon
        {
            get { return IconProperty.GetValue(); }
            set { IconProperty.SetValue(value); }
        }

        public Property<bool> IsActiveProperty
        {
            get { return _privateIsActiveProperty; }
        }

        public bool IsActive
        {
            get { return IsActiveProperty.GetValue(); }
            set { IsActiveProperty.SetValue(value); }
        }

        public Property<int> ManaCostProperty
        {
            get { return _privateManaCostProperty; }
        }

        public int ManaCost
        {
            get { return ManaCostProperty.GetValue(); }
            set { ManaCostProperty.SetValue(value); }
        }

        public Property<string> RarityProperty
        {
            get { return _privateRarityProperty; }
        }

        public string Rarity
        {
            get { return RarityProperty.GetValue(); }
            set { RarityProperty.SetValue(value); }
        }

        public Property<Animator> AnimatorProperty
        {
            get { return _privateAnimatorProperty; }
        }

        public Animator Animator
        {
            get { return AnimatorProperty.GetValue(); }
            set { AnimatorProperty.SetValue(value); }
        }

        public Property<bool> CanBeUpgradedProperty
        {
            get { return _privateCanBeUpgradedProperty; }
        }

        /// <summary>
        /// Copied from the pack's IsPurchasable flag, not computed from card counts.
        /// </summary>
        public bool CanBeUpgraded
        {
            get { return CanBeUpgradedProperty.GetValue(); }
            set { CanBeUpgradedProperty.SetValue(value); }
        }

        public Property<string> TextColorProperty
        {
            get { return _privateTextColorProperty; }
        }

        /// <summary>
        /// Backed by TextColorProperty, so bindings to that property see the rarity colour.
        /// </summary>
        public string RarityColor
        {
            get { return TextColorProperty.GetValue(); }
            set { TextColorProperty.SetValue(value); }
        }

        public Property<bool> ShadowVisibilityProperty
        {
            get { return _privateShadowVisibilityProperty; }
        }

        public bool ShadowVisibility
        {
            get { return ShadowVisibilityProperty.GetValue(); }
            set { ShadowVisibilityProperty.SetValue(value); }
        }

        public Property<float> CardsProgressProperty
        {
            get { return _privateCardsProgressProperty; }
        }

        /// <summary>
        /// A value from 0 to 1, written only by RecalculateStats.
        /// </summary>
        public float CardsProgress
        {
            get { return CardsProgressProperty.GetValue(); }
            set { CardsProgressProperty.SetValue(value); }
        }

        public Property<int> CardsLeftProperty
        {
            get { return _privateCardsLeftProperty; }
        }

        /// <summary>
        /// Cards left to buy from the pack. It is never negative at construction, and Purchased
        /// lowers it by one.
        /// </summary>
        public int CardsLeft
        {
            get { return CardsLeftProperty.GetValue(); }
            set { CardsLeftProperty.SetValue(value); }
        }

        public Property<bool> LockedProperty
        {
            get { return _privateLockedProperty; }
        }

        /// <summary>
        /// True when CardsLeft was zero or less at the last RecalculateStats.
        /// </summary>
        public bool Locked
        {
            get { return LockedProperty.GetValue(); }
            set { LockedProperty.SetValue(value); }
        }

        public Property<bool> IsViewedProperty
        {
            get { return _privateIsViewedProperty; }
        }

        /// <summary>
        /// Copied from the user's ability by SetData. It stays false for talents the player does
        /// not own.
        /// </summary>
        public bool IsViewed
        {
            get { return IsViewedProperty.GetValue(); }
            set { IsViewedProperty.SetValue(value); }
        }
    }
}
