/*
 * Ties the hero grid and the armor grid into one screen. The constructor configures the armor grid
 * and the notification handler with this context and makes every hero pick, locked or not, select
 * that hero in the armor grid. It also passes the screen's visibility on to the hero grid, which
 * fills itself the first time it is shown. The active armor is published both as a value and as a
 * stream. The completion effect's end is timed on a fixed delay, not on the animation.
 */
using System;
using EZData;
using UniRx;
using UnityClient.Store.Armors;
using UnityEngine;

namespace QuaneRel.UI.Menu.Heroes
{
    /// <summary>
    /// Heroes screen: the hero grid, the armor grid of the picked hero, and the armor being
    /// delivered or fitted.
    /// </summary>
    public class HeroesScreenContext : EZData.Context
    {
        /// <summary>
        /// This is the delay between the animator trigger and OnArmorCompleteAnimationFinished. It
        /// is not read from the animation clip, so it must be kept in step with the clip by hand.
        /// </summary>
        private const float COMPLETE_EFFECT_SECONDS = 2f;

        public readonly VariableContext<HeroesGridContext> HeroesGridEzVariableContext = new VariableContext<HeroesGridContext>(null);
        public readonly VariableContext<ArmorGridContext> ArmorsGridEzVariableContext = new VariableContext<ArmorGridContext>(null);
        /// <summary>
        /// Created here with its own instance and exposed without a setter, so it is never null.
        /// </summary>
        public readonly VariableContext<global::TipInteractableElement> InteractableAttributesEzVariableContext = new VariableContext<global::TipInteractableElement>(new global::TipInteractableElement());

        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
        private readonly Property<Animator> _privateAnimatorProperty = new Property<Animator>();
        private readonly Property<bool> _privateBattleButtonVisibleProperty = new Property<bool>();
        private readonly Property<int> _privateNotificationsProperty = new Property<int>();

        private readonly ReactiveProperty<Armor> _activeArmor = new ReactiveProperty<Armor>();
        private readonly Subject<Armor> _activeArmorSbj = new Subject<Armor>();

        public HeroesScreenContext(HeroesGridContext heroesGrid, ArmorGridContext armorsGrid, HeroesNotificationHandler notificationHandler)
        {
            HeroesGrid = heroesGrid;
            ArmorsGrid = armorsGrid;
            armorsGrid.Configure(this);
            notificationHandler.Configure(this, heroesGrid);
            // Subscribes to OnAnyHeroSelected rather than OnHeroSelected, so the armor grid also
            // follows a locked hero.
            heroesGrid.OnAnyHeroSelected += armorsGrid.SelectHero;
            // Showing the screen also shows the hero grid, and that is what makes the hero grid
            // fill on its first show.
            VisibleProperty.OnChange += () => HeroesGrid.Visible = Visible;
        }

        public event Action OnArmorCompleteAnimationStarted;
        public event Action OnArmorCompleteAnimationFinished;

        public HeroesGridContext HeroesGrid
        {
            get { return HeroesGridEzVariableContext.Value; }
            private set { HeroesGridEzVariableContext.Value = value; }
        }

        public ArmorGridContext ArmorsGrid
        {
            get { return ArmorsGridEzVariableContext.Value; }
            private set { ArmorsGridEzVariableContext.Value = value; }
        }

        public global::TipInteractableElement InteractableAttributes
        {
            get { return InteractableAttributesEzVariableContext.Value; }
        }

        /// <summary>
        /// The armor being delivered or fitted, null when none is.
        /// </summary>
        public ReactiveProperty<Armor> ActiveArmor
        {
            get { return _activeArmor; }
        }

        /// <summary>
        /// Emits each armor set through SetActiveArmor.
        /// </summary>
        public Subject<Armor> ActiveArmorSbj
        {
            get { return _activeArmorSbj; }
        }

        public void SetActiveArmor(Armor armor)
        {
            // The value is set before the subject emits, so a subject subscriber that reads
            // ActiveArmor sees the new armor. A ReactiveProperty skips a value equal to its
            // current one, but the subject emits on every call, including a repeated armor or
            // null.
            _activeArmor.Value = armor;
            _activeArmorSbj.OnNext(armor);
        }

        /// <summary>
        /// Plays the upgrade-complete effect and reports its start and its end.
        /// </summary>
        public void ShowCompleteEffect()
        {
            if (OnArmorCompleteAnimationStarted != null)
            {
                OnArmorCompleteAnimationStarted();
            }
            // The Animator property must be assigned before this runs.
            Animator.SetTrigger("complete");
            // The timer emits once, so the finished event comes two seconds after the started one.
            Observable.Timer(TimeSpan.FromSeconds(COMPLETE_EFFECT_SECONDS)).Subscribe(_ =>
            {
                if (OnArmorCompleteAnimationFinished != null)
                {
                    OnArmorCompleteAnimationFinished();
                }
            });
        }

        public Property<bool> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }

        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value, false); }
        }

        public Property<Animator> AnimatorProperty
        {
            get { return _privateAnimatorProperty; }
        }

        public Animator Animator
        {
            get { return AnimatorProperty.GetValue(); }
            set { AnimatorProperty.SetValue(value, false); }
        }

        public Property<bool> BattleButtonVisibleProperty
        {
            get { return _privateBattleButtonVisibleProperty; }
        }

        public bool BattleButtonVisible
        {
            get { return BattleButtonVisibleProperty.GetValue(); }
            set { BattleButtonVisibleProperty.SetValue(value, false); }
        }

        public Property<int> NotificationsProperty
        {
            get { return _privateNotificationsProperty; }
        }

        public int Notifications
        {
            get { return NotificationsProperty.GetValue(); }
            set { NotificationsProperty.SetValue(value, false); }
        }
    }
}
