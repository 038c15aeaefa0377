/*
 * Presents one hero in the heroes menu as a data-binding context. Each shown value lives in an
 * EZData Property<T> field and is exposed twice: as the property object for binding, and as a
 * plain getter and setter that call GetValue and SetValue. Configure copies class data and
 * localized strings from the IdleHero into those properties and rebuilds the star row; ReloadHero
 * runs it again for a new hero. SelectHero and DeSelect update the shared hero store and grid,
 * then ask the notification handler to re-check this element. HeroElementStar holds the per-star
 * state the star row binds to.
 */
using System;
using EZData;
using QuaneRel.Db.Model.Entities;
using UnityClient;
using Ninject;
using UnityEngine;
using QuaneRel.Db.Model.Entities.Static;
using Aqla.DtoHelpers;
using QuaneRel.Common.GameBalance;
using SimpleLogger;
using UnityClient.Heroes;
using UnityClient.Store;

namespace QuaneRel.UI.Menu.Heroes
{
    public class HeroElement : EZData.Context, IConfigurable
    {

        /// <summary>
        /// Not readonly because ReloadHero swaps a new hero into the same element, and Configure
        /// then derives every shown value from it.
        /// </summary>
        private IdleHero _hero;
        private readonly HeroesGridContext _heroesGrid;
        private readonly IHeroStore _heroStore;
        private readonly HeroesNotificationHandler _heroesNotificationHandler;
        private readonly Color32 MELEE_COLOR = new Color32(0, 250, 250, 255);
        private readonly Color32 RANGE_COLOR = new Color32(237, 254, 0, 255);
        private readonly Property<Boolean> _privateSelectedProperty = new Property<Boolean>();
        private readonly Property<Boolean> _privateHeroUnlockedProperty = new Property<Boolean>();
        private readonly Property<Boolean> _privateRankRequiredProperty = new Property<Boolean>();
        private readonly Property<String> _privateClassIconProperty = new Property<String>();
        private readonly Property<String> _privateClassNameProperty = new Property<String>();
        private readonly Property<String> _privateFullnameProperty = new Property<String>();
        private readonly Property<String> _privateTitleProperty = new Property<String>();
        private readonly Property<Boolean> _privateHasDeliveryStateProperty = new Property<Boolean>();
        private readonly Property<Boolean> _privateHasFitStateProperty = new Property<Boolean>();
        private readonly Property<String> _privateTierProperty = new Property<String>();
        private readonly Property<Color> _privateTierColorProperty = new Property<Color>();
        private readonly Property<Boolean> _privateMeleeProperty = new Property<Boolean>();
        private readonly Property<Animator> _privateAnimatorProperty = new Property<Animator>();
        /// <summary>
        /// Unlike the Property fields, the tip element sits in a VariableContext created with a
        /// fresh TipInteractableElement, and TipInteractable reads and replaces its Value.
        /// </summary>
        public readonly VariableContext<global::TipInteractableElement> TipInteractableEzVariableContext = new VariableContext<global::TipInteractableElement>(new global::TipInteractableElement());
        private readonly Property<int> _privateNotificationsProperty = new Property<int>();
        private readonly Property<string> _privatePassiveAbilityTitleProperty = new Property<string>();
        private readonly Property<string> _privatePassiveAbilityDescriptionProperty = new Property<string>();
        /// <summary>
        /// Filled once by InitStars and then reused, so the collection instance bound to the UI
        /// stays the same when the element is reconfigured.
        /// </summary>
        private readonly Collection<HeroElementStar> _privateStars = new Collection<HeroElementStar>();

        /// <summary>
        /// Only stores its collaborators. No property is filled until Configure runs, so a new
        /// element holds default values until then.
        /// </summary>
        public HeroElement(IdleHero hero, 
            HeroesGridContext heroesGrid,
            IHeroStore heroStore, 
            HeroesNotificationHandler heroesNotificationHandler)
        {

            _hero = hero;
            _heroesGrid = heroesGrid;
            _heroStore = heroStore;
            _heroesNotificationHandler = heroesNotificationHandler;
        }

        public IdleHero Hero
        {
            get { return _hero; }
        }

        public void Configure()
        {
            // The hero store's current hero is refreshed here only for the selected element, so
            // loading a grid of elements leaves the store pointing at the selected hero.
            if (Selected)
                _heroStore.SetCurrentHero(_hero);
            
            HeroUnlocked = _hero.Unlocked;
            // ClassIcon is the lower-cased class name, and the Fullname key is the upper-cased
            // name plus _FULLNAME. For a class named Archer that gives the icon archer and the key
            // ARCHER_FULLNAME.
            ClassIcon = _hero.Character.PublicInfo.Class.Name.ToLower();
            ClassName = _hero.Character.PublicInfo.Class.Name;
            
            Fullname = Language.Get(ClassName.ToUpper()+"_FULLNAME", "localization");
            RankRequired = _hero.NeedRankForUnlock;
            // Title joins the localized article, one space and the raw class name, so for Archer
            // it ends in " Archer".
            Title = Language.Get(@"HERO_FULLNAME_ARTICLE", "localization")+" "+ClassName;
            // Tier shows the class tier's Id as text. TierColor picks one of the two color
            // constants by the same Melee flag that is stored in Melee.
            Tier = _hero.Character.PublicInfo.Class.ClassTierInfo.Id.ToString();
            TierColor = _hero.Character.PublicInfo.Class.Melee? MELEE_COLOR : RANGE_COLOR;
            Melee = _hero.Character.PublicInfo.Class.Melee;
            // The passive-ability keys come from the hero's Name, not the class name: HOWTOPLAY_,
            // then the upper-cased Name, then _SPECTIAL_TITLE or _SPECTIAL_DESCRIPTION.
            PassiveAbilityTitle = Language.Get(@"HOWTOPLAY_" + _hero.Name.ToUpper() + "_SPECTIAL_TITLE", "localization");
            PassiveAbilityDescription = Language.Get(@"HOWTOPLAY_" + _hero.Name.ToUpper() + "_SPECTIAL_DESCRIPTION", "localization");
            SimpleLogger.Logger.Log(@"Class name = "+ClassIcon, false);
        
            // The stars are rebuilt last, from the hero's current unlock tier.
            int currentTier = _hero.CurrentUnlockTier;
            InitStars(currentTier); 
        }

        /// <summary>
        /// Marks star i (counted from 1) active when i &lt;= currentTier, over NewTiersPerClass
        /// stars taken from the shared balance data. With 5 stars and tier 2, stars 1 and 2 are
        /// active and stars 3 to 5 are not. Tier 0 leaves none active, and any tier above 5 lights
        /// all of them.
        /// </summary>
        public void InitStars(int currentTier)
        {
            // The first call creates the stars. Later calls, from ReloadHero or a repeated
            // Configure, update the existing ones in place, which relies on NewTiersPerClass still
            // matching the count created the first time.
            if (Stars.Count == 0)
            {
                for (int i = 1; i <= NetworkManager.Instance.Client.Balance.SharedCharacter.NewTiersPerClass; i++)
                {
                    HeroElementStar star = new HeroElementStar {IsActive = i <= (currentTier)};
                    Stars.Add(star);
                }
            }
            else
            {
                for (int i = 1; i <= NetworkManager.Instance.Client.Balance.SharedCharacter.NewTiersPerClass; i++)
                {
                    // GetItem is 0-based, hence i - 1 for the 1-based star number.
                    Stars.GetItem(i - 1).IsActive = i <= (currentTier);
                }
            }
        }

        /// <summary>
        /// Reuses this element for a different IdleHero. Configure re-derives every value and, if
        /// this element is selected, points the hero store at the new hero.
        /// </summary>
        public void ReloadHero(IdleHero hero)
        {
            _hero = hero;
            Configure();
        }

        /// <summary>
        /// Delegates to SelectHero, so both entry points do the same work.
        /// </summary>
        public void Select()
        {
            SelectHero();
        }

        /// <summary>
        /// The store and grid switch to this hero first, then Selected is set, and only then is the
        /// notification handler called, so it receives the element already in its selected state.
        /// </summary>
        public void SelectHero()
        {
            _heroStore.SetCurrentHero(_hero);
            _heroesGrid.ChangeHero(_hero);
            SimpleLogger.Logger.Log(@"Class name = "+ClassIcon, false);
            Selected = true;
            _heroesNotificationHandler.CheckHeroElementNotification(this);
        }

        /// <summary>
        /// Clears only the flag and leaves the hero store and grid untouched. The notification
        /// check runs after the flag changes.
        /// </summary>
        public void DeSelect()
        {
            Selected = false;
            _heroesNotificationHandler.CheckHeroElementNotification(this);
        }

        public Property<Boolean> SelectedProperty
        {
            get { return _privateSelectedProperty; }
        }

        public Boolean Selected
        {
            get { return this.SelectedProperty.GetValue(); }
            set { this.SelectedProperty.SetValue(value); }
        }

        public Property<Boolean> HeroUnlockedProperty
        {
            get { return _privateHeroUnlockedProperty; }
        }

        public Boolean HeroUnlocked
        {
            get { return this.HeroUnlockedProperty.GetValue(); }
            set { this.HeroUnlockedProperty.SetValue(value); }
        }

        public Property<Boolean> RankRequiredProperty
        {
            get { return _privateRankRequiredProperty; }
        }

        public Boolean RankRequired
        {
            get { return this.RankRequiredProperty.GetValue(); }
            set { this.RankRequiredProperty.SetValue(value); }
        }

        public Property<String> ClassIconProperty
        {
            get { return _privateClassIconProperty; }
        }

        public String ClassIcon
        {
            get { return this.ClassIconProperty.GetValue(); }
            set { this.ClassIconProperty.SetValue(value); }
        }

        public Property<String> ClassNameProperty
        {
            get { return _privateClassNameProperty; }
        }

        public String ClassName
        {
            get { return this.ClassNameProperty.GetValue(); }
            set { this.ClassNameProperty.SetValue(value); }
        }

        public Property<String> FullnameProperty
        {
            get { return _privateFullnameProperty; }
        }

        public String Fullname
        {
            get { return this.FullnameProperty.GetValue(); }
            set { this.FullnameProperty.SetValue(value); }
        }

        public Property<String> TitleProperty
        {
            get { return _privateTitleProperty; }
        }

        public String Title
        {
            get { return this.TitleProperty.GetValue(); }
            set { this.TitleProperty.SetValue(value); }
        }

        public Property<Boolean> HasDeliveryStateProperty
        {
            get { return _privateHasDeliveryStateProperty; }
        }

        public Boolean HasDeliveryState
        {
            get { return this.HasDeliveryStateProperty.GetValue(); }
            set { this.HasDeliveryStateProperty.SetValue(value); }
        }

        public Property<Boolean> HasFitStateProperty
        {
            get { return _privateHasFitStateProperty; }
        }

        public Boolean HasFitState
        {
            get { return this.HasFitStateProperty.GetValue(); }
            set { this.HasFitStateProperty.SetValue(value); }
        }

        public Property<String> TierProperty
        {
            get { return _privateTierProperty; }
        }

        public String Tier
        {
            get { return this.TierProperty.GetValue(); }
            set { this.TierProperty.SetValue(value); }
        }

        public Property<Color> TierColorProperty
        {
            get { return _privateTierColorProperty; }
        }

        public Color TierColor
        {
            get { return this.TierColorProperty.GetValue(); }
            set { this.TierColorProperty.SetValue(value); }
        }

        public Property<Boolean> MeleeProperty
        {
            get { return _privateMeleeProperty; }
        }

        public Boolean Melee
        {
            get { return this.MeleeProperty.GetValue(); }
            set { this.MeleeProperty.SetValue(value); }
        }

        public Property<Animator> AnimatorProperty
        {
            get { return _privateAnimatorProperty; }
        }

        public Animator Animator
        {
            get { return this.AnimatorProperty.GetValue(); }
            set { this.AnimatorProperty.SetValue(value); }
        }

        public global::TipInteractableElement TipInteractable
        {
            get { return this.TipInteractableEzVariableContext.Value; }
            set { this.TipInteractableEzVariableContext.Value = value; }
        }

        public Property<int> NotificationsProperty
        {
            get { return _privateNotificationsProperty; }
        }

        public int Notifications
        {
            get { return this.NotificationsProperty.GetValue(); }
            set { this.NotificationsProperty.SetValue(value); }
        }

        public Property<string> PassiveAbilityTitleProperty
        {
            get { return _privatePassiveAbilityTitleProperty; }
        }

        public string PassiveAbilityTitle
        {
            get { return this.PassiveAbilityTitleProperty.GetValue(); }
            set { this.PassiveAbilityTitleProperty.SetValue(value); }
        }

        public Property<string> PassiveAbilityDescriptionProperty
        {
            get { return _privatePassiveAbilityDescriptionProperty; }
        }

        public string PassiveAbilityDescription
        {
            get { return this.PassiveAbilityDescriptionProperty.GetValue(); }
            set { this.PassiveAbilityDescriptionProperty.SetValue(value); }
        }

        public Collection<HeroElementStar> Stars
        {
            get { return _privateStars; }
        }
    }

    /// <summary>
    /// Bindable state for one star in a HeroElement's star row. InitStars sets IsActive on each
    /// star it creates or updates.
    /// </summary>
    public class HeroElementStar: EZData.Context
    {
        /// <summary>
        /// Starts as true, though InitStars sets it explicitly for every star it creates.
        /// </summary>
        private readonly Property<bool> _privateIsActiveProperty = new Property<bool>(true);
        private readonly Property<Animator> _privateAnimatorProperty = new Property<Animator>();
        private readonly Property<bool> _privateEnableVfxProperty = new Property<bool>();

        public Property<bool> IsActiveProperty
        {
            get { return _privateIsActiveProperty; }
        }

        public bool IsActive
        {
            get { return this.IsActiveProperty.GetValue(); }
            set { this.IsActiveProperty.SetValue(value); }
        }

        public Property<Animator> AnimatorProperty
        {
            get { return _privateAnimatorProperty; }
        }

        public Animator Animator
        {
            get { return this.AnimatorProperty.GetValue(); }
            set { this.AnimatorProperty.SetValue(value); }
        }

        public Property<bool> EnableVfxProperty
        {
            get { return _privateEnableVfxProperty; }
        }

        public bool EnableVfx
        {
            get { return this.EnableVfxProperty.GetValue(); }
            set { this.EnableVfxProperty.SetValue(value); }
        }
    }
}
