/*
 * Tracks a hero's advancement tier on the heroes screen. Configure reads the current hero's tier,
 * flags whether it equals the per-class tier count from balance data, and sizes the Stars
 * collection to one star per tier up to the next one. When TierPurchaser reports a successful
 * purchase, the hero is reloaded and the stars are resized, with new stars animated.
 * OpenAdvancement logs an event and opens either the crystals popup, when the hero is at max level
 * in its tier, or the advancement popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EZData;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.UI.Menu.Heroes.Advancement;
using QuaneRel.Utils;
using UnityClient;
using UnityEngine;

namespace QuaneRel.UI.Menu.Heroes.Advancement
{
    public class AdvancementHandlerContext : EZData.Context, IDisposable
    {
        private readonly INetworkManager _networkManager;
        /// <summary>
        /// Read once in the constructor from balance data; later balance changes are not picked up.
        /// </summary>
        private readonly int _characterTierCount;
        private readonly TierPurchaser _tierPurchaser;
        private readonly HeroesScreenContext _heroesScreen;

        private readonly EZData.Property<bool> _privateHeroHasMaxTierProperty = new EZData.Property<bool>();

        private readonly Collection<HeroElementStar> _privateStars = new Collection<HeroElementStar>();

        public AdvancementHandlerContext(INetworkManager networkManager, HeroesScreenContext heroesScreen, TierPurchaser tierPurchaser)
        {
            _networkManager = networkManager;
            _heroesScreen = heroesScreen;
            _characterTierCount = _networkManager.Client.Balance.SharedCharacter.NewTiersPerClass;

            _tierPurchaser = tierPurchaser;

            _tierPurchaser.OnTierPurchaseSuccessfull += OnTierPurchaseSuccessfull;
        }

        [Ninject.Inject]
        public UnlockTierForCrystalsPopup UnlockTierForCrystalsPopup { get; set; }

        [Ninject.Inject]
        public AdvancementPopupContext AdvancementPopup { get; set; }

        public void Configure()
        {
            int currentTier = _heroesScreen.HeroesGrid.CurrentHero.CurrentUnlockTier;
            InitVisible(currentTier);

            Debug.Log("currentTier = " + currentTier + ", hero " + _heroesScreen.HeroesGrid.CurrentHero.Name);

            int nextTier = currentTier + 1;
            InitSlots(nextTier);
        }

        private void InitVisible(int currentTier)
        {
            // Exact equality, so only a tier equal to the count is treated as the maximum.
            HeroHasMaxTier = currentTier == _characterTierCount;
        }

        /// <summary>
        /// Brings Stars to exactly nextTier entries, doing nothing at max tier. Example: current
        /// tier 2 gives nextTier 3. An empty collection gets three stars, while a collection of
        /// five loses its last two.
        /// </summary>
        private void InitSlots(int nextTier, bool play = false)
        {
            if (HeroHasMaxTier)
                return;

            // The first fill never animates, even when play is true. After it Count equals
            // nextTier, so the next block is skipped.
            if (Stars.Count == 0)
            {
                for (int i = 1; i <= nextTier; i++)
                {
                    Stars.Add(new HeroElementStar
                    {
                        IsActive = true
                    });
                }
            }

            if (Stars.Count < nextTier)
            {
                for (int i = Stars.Count; i < nextTier; i++)
                {
                    HeroElementStar star = new HeroElementStar
                    {
                        IsActive = true
                    };

                    Stars.Add(star);

                    // Only stars added after a purchase play the trigger and enable their VFX.
                    if (play)
                    {
                        star.Animator.SetTrigger("play");
                        star.EnableVfx = true;
                    }
                }
            }


            if (Stars.Count > nextTier)
            {
                Debug.Log("Stars.Count = " + Stars.Count + ", nextTier = " + nextTier);

                // Removes from the end. Index i - 1 is the last element on each pass.
                for (int i = Stars.Count; i > nextTier; i--)
                {
                    Stars.Remove(i - 1);
                }
            }
        }

        /// <summary>
        /// True only when the hero's XP equals the last XP value before the level after the tier's
        /// max level. Example: tier max level 20 with level 21 starting at 5000 XP gives maxXP
        /// 4999.
        /// </summary>
        public bool CurrentHeroHasMaxXpInTier
        {
            get
            {
                int tier = _heroesScreen.HeroesGrid.CurrentHero.Character.PublicInfo.NewTierMaxNr;
                int maxTierLevel = _networkManager.Client.Balance.SharedCharacter.GetNewTierInfo(tier).MaxLevel;

                int maxXP = _networkManager.Client.Balance.Player.Class(_heroesScreen.HeroesGrid.CurrentHero.Character.PublicInfo.Class).GetMinXPForLevel(maxTierLevel + 1) - 1;

                return _heroesScreen.HeroesGrid.CurrentHero.Character.PublicInfo.XP == maxXP;
            }
        }

        public void OpenAdvancement()
        {
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("advance");
            if (BalanceUtils.CharacterReachedfMaxLevelInTier(_networkManager, _heroesScreen.HeroesGrid.CurrentHero.Character))
            {
                UnlockTierForCrystalsPopup.Show();
                return;
            }

            AdvancementPopup.Show();
        }

        /// <summary>
        /// tierNr is treated as the new current tier. The character class argument is not used
        /// here.
        /// </summary>
        private void OnTierPurchaseSuccessfull(int tierNr, CharacterClass characterClass)
        {
            _heroesScreen.HeroesGrid.CurrentHero.ReloadCharacter();
            InitVisible(tierNr);
            InitSlots(tierNr + 1, true);
        }


        #region properties

        public EZData.Property<bool> HeroHasMaxTierProperty
        {
            get { return this._privateHeroHasMaxTierProperty; }
        }

        public bool HeroHasMaxTier
        {
            get { return this.HeroHasMaxTierProperty.GetValue(); }
            set { this.HeroHasMaxTierProperty.SetValue(value); }
        }

        public Collection<HeroElementStar> Stars
        {
            get { return this._privateStars; }
        }
        #endregion


        /// <summary>
        /// Removes the purchase subscription made in the constructor.
        /// </summary>
        public void Dispose()
        {
            _tierPurchaser.OnTierPurchaseSuccessfull -= OnTierPurchaseSuccessfull;
        }
    }
}
