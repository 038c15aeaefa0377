/*
 * Shows one idle hero at a time by giving its view either the visible or the hidden transform
 * data. Showing a hero first hides the current one, and added heroes start hidden.
 */
using System;
using System.Collections.Generic;
using QuaneRel.InGame;
using SimpleLogger;

namespace UnityClient.Heroes
{
    [Obsolete( "Use IdleHeroViewLoader instead" )]
    public class IdleHeroVisibilityManager
    {
        private readonly TransformData _visibleTransformData;
        private readonly TransformData _hideTransformData;

        private IdleHero _current;
        private readonly List<IdleHero> _heroes = new List<IdleHero>();

        public IdleHeroVisibilityManager(TransformData visibleTransformData, TransformData hideTransformData)
        {
            _visibleTransformData = visibleTransformData;
            _hideTransformData = hideTransformData;
        }

        public void AddHero(IdleHero hero)
        {
            HideHero(hero);
            _heroes.Add(hero);
        }

        public void ShowHero(IdleHero hero)
        {
            if (_current != null)
            {
                HideHero(_current);
            }
            // Does not require the hero to have been added through AddHero.
            hero.View.TransformData = _visibleTransformData;
            _current = hero;
            Logger.Log("Show hero " + hero.Name, false);
        }

        public void HideHero(IdleHero hero)
        {
            hero.View.TransformData = _hideTransformData;
        }

        /// <summary>
        /// Forgets the current hero and the list without moving them, so a shown hero keeps the
        /// visible transform data.
        /// </summary>
        public void Reset()
        {
            _current = null;
            _heroes.Clear();
        }
    }
}
