/*
 * Drives the info panel for the ability picked in the ability library, exposing bound values
 * (price, icon, info, boost flags) for the view and showing or hiding itself as the library's cell
 * selection, slot selection and equip state change. Boosting asks the library to flip the doubled
 * state, and only the library's callback flips IsDouble, plays the freeboost animator triggers and
 * raises OnBoosted. The free boost path runs in two steps: CheckFreeBoostAvailable asks the ad
 * manager whether the reward zone has an ad, and ShowAdForFreeBoost shows it and waits for its
 * outcome events. A completed reward then asks the server to boost the user ability before
 * doubling it. Most of this reads _abilitySettings and _userAbility, which only SetAbilitySettings
 * fills.
 */
using System;
using Abilities.Menu;
using EZData;
using QuaneRel.Abilities;
using QuaneRel.Common;
using QuaneRel.Db.Model.Entities;
using QuaneRel.FuseboxxAds;
using QuaneRel.Heroes.Abilities;
using QuaneRel.Utils;
using Ninject;
using SimpleLogger;
using UnityClient;

namespace Abilities.Menu
{
    public class AbilityInfoPanel : Context, IDisposable
    {
        private readonly AbilityLibrary _library;
        private readonly INetworkManager _networkManager;
        private readonly AdManager _adManager;

        [Inject]
        public AbilityInfoFactory AbilityInfoFactory { get; set; }

        private ComplexAbilitySettings _abilitySettings;
        private UserAbility _userAbility;

        public AbilityInfoPanel(AbilityLibrary library, INetworkManager networkManager, AdManager adManager)
        {
            _library = library;
            _networkManager = networkManager;
            _adManager = adManager;
            // These library subscriptions keep this panel referenced by the library until Dispose
            // removes them.
            _library.OnAbilityEquipped += library_OnAbilityEquipped;
            _library.Cells.OnSelectionChange += cells_OnSelectionChange;
            _library.Slots.OnSelectionChange += slots_OnSelectionChange;
        }

        void library_OnAbilityEquipped(int abilityId, bool equipped)
        {
            // Hides the panel when an ability is unequipped and the selected slot is left without
            // settings. Slots.SelectedItem is read without a null check, so a slot must be
            // selected whenever this event fires.
            if (!equipped && _library.Slots.SelectedItem.AbilitySettings == null)
            {
                Visible = false;
            }
        }

        public ComplexAbilitySettings AbilitySettings
        {   
            get
            {
                return _abilitySettings;
            }
        }

        void cells_OnSelectionChange()
        {
            // Reacts only while the selected slot is unlocked and the selected cell, if there is
            // one, has RequiredClassLevel -1. Any other level returns before the reload.
            if (!_library.Slots.SelectedItem.Unlocked) return;
            if (_library.Cells.SelectedItem != null && _library.Cells.SelectedItem.RequiredClassLevel != -1) return;
            ReloadAbilitySettings();
        }
        
        void slots_OnSelectionChange()
        {
            // Unlike the cell handler, this one checks for a missing slot selection before reading
            // Unlocked.
            if (_library.Slots.SelectedItem == null || !_library.Slots.SelectedItem.Unlocked)
            {
                return;
            }
            ReloadAbilitySettings();
        }

        private bool _out = false;
        /// <summary>
        /// Returns early when the new settings share the current DbEntity.Id, so picking the same
        /// ability again keeps the current info and IsDouble. Otherwise it caches the matching user
        /// ability by entity id, then sets Price from OnePriceCoins, the info, the icon and
        /// IsDouble. The settings argument is dereferenced before any check.
        /// </summary>
        private void SetAbilitySettings(ComplexAbilitySettings settings, bool doubled)
        {
            if (_abilitySettings != null)
            {
                if (_abilitySettings.DbEntity.Id == settings.DbEntity.Id) return;
            }
            _abilitySettings = settings;
            _userAbility = _library.GetUserAbilityByEntityId(_abilitySettings.DbEntity.Id);
            Price = settings.DbEntity.OnePriceCoins;
            AbilityInfo = AbilityInfoFactory.Create(settings, false);
            AbilityIcon = TextureLoader.LoadAbilitySpriteByHeroName(_abilitySettings.DbEntity.Class.Name, _abilitySettings.DbEntity.Name);
            IsDouble = doubled;

            Logger.Log("Type = " + AbilityUtils.GetAbilityTypeBySettings(_abilitySettings));
        }

        public void ReloadAbilitySettings()
        {
            // A missing or empty cell hides the panel and stops.
            if (_library.Cells.SelectedItem == null || _library.Cells.SelectedItem.IsEmpty)
            {
                Visible = false;
                return;
            }

            // An unequipped cell also hides the panel, but the method goes on to log the ability
            // name.
            if (!_library.Cells.SelectedItem.Equipped)
            {
                Visible = false;
            }

            UnityEngine.Debug.Log("ReloadAbilitySettings " + _library.Cells.SelectedItem.AbilitySettings.DbEntity.Name);
            if (!TutorialDataHandler.AllTutorialCompleted) return;
        }

        [Inject]
        public PriceEntity PriceEntity { get; set; }

        public event Action<bool> OnBoosted;

        /// <summary>
        /// Requests the opposite of the current IsDouble from the library. IsDouble changes only
        /// inside the callback, so it keeps its old value until the library invokes it. The method
        /// needs loaded ability settings.
        /// </summary>
        public void ToogleBoost()                                                                       
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low, false, false);
            FuseboxxManager.Instance.EventHadnler.RegisterBattleHeroAbliity(_abilitySettings.DbEntity, "enhance_gems");            
            _library.SetAbilityDoubledById(_abilitySettings.DbEntity.Id, !IsDouble, () => 
            {
                IsDouble = !IsDouble;
                Logger.Log<AbilityInfoPanel>("IsDouble = " + IsDouble + ", FreeBoostAvailable = " + FreeBoostAvailable);
                // While a free boost is offered, boosting plays freeboost.out and unboosting plays
                // freeboost.in. The opposite trigger is reset first so that a pending one does not
                // fire afterwards.
                if (IsDouble && FreeBoostAvailable)
                {
                    _library.Animator.ResetTrigger("freeboost.in");
                    _library.Animator.SetTrigger("freeboost.out");
                    _out = true;
                }
                if (!IsDouble && FreeBoostAvailable)
                {
                    _library.Animator.ResetTrigger("freeboost.out");
                    _library.Animator.SetTrigger("freeboost.in");
                    _out = false;
                }
                if (OnBoosted != null)
                {
                    OnBoosted(IsDouble);
                }
            });
        }

        /// <summary>
        /// Returns without changing anything when no ability is loaded. Otherwise
        /// FreeBoostAvailable is either cleared right away or set later by AdAvailability once the
        /// ad manager answers.
        /// </summary>
        public void CheckFreeBoostAvailable()
        {
            if (_abilitySettings == null)
            {
                return;
            }
            // An ability that already used its video boost returns early with
            // FreeBoostAvailable cleared.
            if (_userAbility.HasRewardedVideoFreeBoost)
            {
                UnityEngine.Debug.Log("userAbility " + _abilitySettings.DbEntity.Name + " HasRewardedVideoFreeBoost");
                FreeBoostAvailable = false;
                return;
            }
            // The free boost is also withheld when the reward service cannot count rewarded
            // videos.
            if (!_networkManager.Client.MasterService.ExternalRewardService.CanCountRewardedVideo)
            {
                UnityEngine.Debug.Log("CanCountRewardedVideo = false");
                FreeBoostAvailable = false;
                return;
            }
            UnityEngine.Debug.Log("CheckFreeBoostAvailable");
            // The handler is subscribed before the zone check, so an answer raised during that
            // call is still caught. AdAvailability removes it again.
            _adManager.AdAvailable += AdAvailability;
            _adManager.CheckZoneAvailable(AdZone.REWARDS_ABILITYBOOST);
        }

        void AdAvailability(AdZone adZone, bool adAvailable)
        {
            // Answers for other zones are ignored and leave the handler subscribed.
            if (adZone != AdZone.REWARDS_ABILITYBOOST) return;
            UnityEngine.Debug.Log("AdAvailability, adAvailable" + adAvailable + ", zone = " + adZone);
            FreeBoostAvailable = adAvailable;
            _adManager.AdAvailable -= AdAvailability;
            // Only a positive answer plays freeboost.in. A negative one just clears the flag.
            if (FreeBoostAvailable)
            {
                _library.Animator.ResetTrigger("freeboost.out");
                _library.Animator.SetTrigger("freeboost.in");
                _out = false;
            }
        }

        /// <summary>
        /// Subscribes three outcome handlers before showing the ad. Whichever matching outcome
        /// arrives first (forbidden, closed, or a completed EnhanceAbility reward) removes all
        /// three.
        /// </summary>
        public void ShowAdForFreeBoost()
        {
            FuseboxxManager.Instance.EventHadnler.RegisterBattleHeroAbliity(_abilitySettings.DbEntity, "enhance_ad");
            _adManager.AdForbidden += AdForbidden;
            _adManager.AdClosed += AdClosed;
            _adManager.OnRewardedAdCompleted += OnRewardedAdCompleted;
            _adManager.TryShowAdByZone(AdZone.REWARDS_ABILITYBOOST, false);
        }

        void AdForbidden(AdZone zone)
        {
            if (zone != AdZone.REWARDS_ABILITYBOOST) return;
            UnityEngine.Debug.Log("Ad Forbidden");
            _adManager.AdForbidden -= AdForbidden;
            _adManager.AdClosed -= AdClosed;
            _adManager.OnRewardedAdCompleted -= OnRewardedAdCompleted;
        }

        void AdClosed(AdZone zone)
        {
            if (zone != AdZone.REWARDS_ABILITYBOOST) return;
            UnityEngine.Debug.Log("Ad Closed");
            _adManager.AdForbidden -= AdForbidden;
            _adManager.AdClosed -= AdClosed;
            _adManager.OnRewardedAdCompleted -= OnRewardedAdCompleted;
        }

        void OnRewardedAdCompleted(FuseMisc.RewardedInfo rewardedInfo)
        {
            // A completed reward for any other item leaves all three handlers subscribed.
            if (!rewardedInfo.RewardItem.Equals("EnhanceAbility"))
            {
                UnityEngine.Debug.Log("OnRewardedAdCompleted, Not EnhanceAbility");
                return;
            }
            UnityEngine.Debug.Log("Ad OnRewardedAdCompleted, reward " + rewardedInfo.RewardAmount);
            _adManager.AdForbidden -= AdForbidden;
            _adManager.AdClosed -= AdClosed;
            _adManager.OnRewardedAdCompleted -= OnRewardedAdCompleted;
            

            // Nothing changes until the server confirms the boost, with HasResult and Result both
            // true. On success the free boost offer is hidden, the crystal price is set to 0
            // before the library recomputes its total cost, and the doubled state is toggled like
            // ToogleBoost but without raising OnBoosted.
            _networkManager.Client.MasterService.ExternalRewardService.BoostAbilityForVideo(_userAbility).OnReceived += res =>
            {
                if (res.HasResult && res.Result)
                {
                    FreeBoostAvailable = false;
                    _library.Animator.ResetTrigger("freeboost.in");
                    _library.Animator.SetTrigger("freeboost.out");
                    _out = true;
                    PriceEntity.CrystalPrice = 0;
                    _library.CalculateTotalCost();
                    _library.SetAbilityDoubledById(_abilitySettings.DbEntity.Id, !IsDouble, () =>
                    {
                        IsDouble = !IsDouble;
                    });
                }
                else
                {
                    // A failed or empty server result only logs an error and leaves every flag as
                    // it was.
                    Logger.Log(Logger.Level.Error, "BoostAbilityForVideo failed, ability = " + _abilitySettings.DbEntity.Name + "(E4401)");
                }
            };
        }

        #region Implementation of IDisposable

        /// <summary>
        /// Removes only the constructor's library subscriptions. The ad manager handlers
        /// unsubscribe themselves when their zone or reward arrives.
        /// </summary>
        public void Dispose()
        {
            _library.OnAbilityEquipped -= library_OnAbilityEquipped;
            _library.Cells.OnSelectionChange -= cells_OnSelectionChange;
            _library.Slots.OnSelectionChange -= slots_OnSelectionChange;
        }

        #endregion

        [Variable]
        public BasicAbilityInfo AbilityInfo { get; set; }

        [Property]
        public int Price { get; set; }

        [Property]
        public bool BoostVisible { get; set; }

        [Property]
        public bool FreeBoostAvailable { get; set; }

        [Property]
        public bool IsDouble { get; set; }

        [Inject]
        public Tutorial.TutorialDataHandler TutorialDataHandler { get; set; }

        /// <summary>
        /// Backing store for Visible, which also lets bindings observe it directly.
        /// </summary>
        public Property<bool> VisibleProperty { get; } = new Property<bool>();

        [Property]
        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            // Every set, even one to the same value, recomputes BoostVisible. It is true only when
            // settings are loaded and tutorial phase 2 is Completed.
            set
            {
                VisibleProperty.SetValue(value);
                BoostVisible = AbilitySettings != null && TutorialDataHandler.IsPhase2Completed == Tutorial.PhaseResult.Completed;
            }
        }

        [Property]
        public UnityEngine.Sprite AbilityIcon { get; set; }
    }
}
