using System;
using EZData;
using Ninject;
using Ninject.Parameters;
using UnityClient;
using UnityClient.Heroes;

namespace QuaneRel.UI.Menu.Heroes
{
    /// <summary>
    /// Grid of all heroes of the heroes screen, filled on first show from the heroes made for the
    /// user; tracks the hero picked in it.
    /// </summary>
    public class HeroesGridContext : EZData.Context
    {
        private readonly HeroesCreator _heroesCreator;
        private readonly IKernel _kernel;
        private readonly Collection<HeroElement> _privateHeroElements = new Collection<HeroElement>();
        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

        public HeroesGridContext(HeroesCreator heroesCreator, IKernel kernel)
        {
            _heroesCreator = heroesCreator;
            _kernel = kernel;
            VisibleProperty.OnChange += visibleProperty_OnChange;
        }

        /// <summary>
        /// Raised for an unlocked hero only; OnAnyHeroSelected for every pick.
        /// </summary>
        public event Action<IdleHero> OnHeroSelected;
        public event Action<IdleHero> OnAnyHeroSelected;

        public IdleHero CurrentHero { get; private set; }

        public Collection<HeroElement> HeroElements
        {
            get { return _privateHeroElements; }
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

        private void visibleProperty_OnChange()
        {
            if (Visible && HeroElements.Count == 0 && _heroesCreator.Heroes != null)
            {
                Fill();
            }
        }

        /// <summary>
        /// One element per hero, in the creator's order; the user's current hero starts picked.
        /// </summary>
        private void Fill()
        {
            HeroElement selected = null;
            foreach (var hero in _heroesCreator.Heroes.Values)
            {
                var element = _kernel.Get<HeroElement>(new ConstructorArgument("hero", hero), new ConstructorArgument("heroesGrid", this));
                element.Configure();
                HeroElements.Add(element);
                if (hero == EntitiesRepository.Instance.CurrentHero || selected == null)
                {
                    selected = element;
                }
            }
            if (selected != null)
            {
                selected.SelectHero();
            }
        }

        public void ChangeHero(IdleHero hero)
        {
            for (int i = 0; i < HeroElements.Count; i++)
            {
                var element = HeroElements.GetItem(i);
                if (element.Hero == hero)
                {
                    HeroElements.SelectItem(i);
                }
                else if (element.Selected)
                {
                    element.DeSelect();
                }
            }

            CurrentHero = hero;
            if (hero.Unlocked)
            {
                EntitiesRepository.Instance.CurrentHero = hero;
                if (OnHeroSelected != null)
                {
                    OnHeroSelected(hero);
                }
            }
            if (OnAnyHeroSelected != null)
            {
                OnAnyHeroSelected(hero);
            }
        }

        /// <summary>
        /// A class unlocked outside the grid, by a reward: its hero is unlocked and redrawn.
        /// </summary>
        public void UnlockHero(int classId)
        {
            foreach (var element in HeroElements.Items)
            {
                if (element.Hero.ClassId == classId)
                {
                    element.Hero.Unlock();
                    element.ReloadHero(element.Hero);
                }
            }
        }
    }
}
