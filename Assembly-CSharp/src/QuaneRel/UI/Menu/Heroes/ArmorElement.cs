/*
 * Drives one armor slot of the heroes menu as a data-binding context: ArmorGridContext creates
 * each ArmorElement, calls Configure with an armor and a grid index, and the element then
 * registers itself and that armor with its ArmorStore. The store's delivery, fit, upgrade and
 * required-level successors raise events that the element handles to start delivery timers, mark
 * the active armor on the shared HeroesScreenContext and refresh notifications. User actions
 * (select, upgrade, quick delivery, fit) are routed to those successors, or to purchase popups
 * when they cannot proceed. Everything shown to the view goes through Property and VariableContext
 * members, and Destroy must run to detach the store event handlers.
 */
namespace QuaneRel.UI.Menu.Heroes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using EZData;
    using QuaneRel.Common.GameBalance;
    using QuaneRel.InGame;
    using QuaneRel.Specials.Armory;
    using QuaneRel.Utils;
    using UnityClient.Context;
    using UnityClient.Heroes;
    using UnityClient.Store;
    using UnityClient.Store.Armors;
    using UnityClient.Unsorted;
    using UniRx;
    using Ninject;
    using Aqla.DtoHelpers;
    using UnityEngine;
    /// <summary>
    /// One selectable armor slot; the same instance can be reconfigured with a different armor when
    /// the grid switches hero.
    /// </summary>
    public class ArmorElement : Context, IArmorUpgraderContext, IDestoyable
    {
        private readonly ArmorStore _armorStore;

        /// <summary>
        /// The armor currently shown in this slot; replaced on every Configure.
        /// </summary>
        private Armor _armor;

        private ArmorGridContext _armorGrid;
        private HeroesScreenContext _heroesScreen;

        /// <summary>
        /// Position of this slot in the grid; passed back to ArmorGridContext.SelectArmor and used
        /// in the analytics event name in UpgradeForCoins.
        /// </summary>
        private int _index;

        /// <summary>
        /// Cleared by Configure and filled only by InitSpec, so after reconfiguring, SelectArmor
        /// falls back to the camera call until InitSpec runs again.
        /// </summary>
        private MenuSpec spec;

        private IDisposable _applicationFocusDisposable = Disposable.Empty;

        /// <summary>
        /// Starts as Disposable.Empty so the first Dispose before a new price interval is a no-op;
        /// holds at most one running 10-second price refresh.
        /// </summary>
        private IDisposable _deliveryPriceDisposable = Disposable.Empty;

        private readonly Property<bool> _privateSelectedProperty = new Property<bool>();

        private readonly Property<string> _privateNameProperty = new Property<string>();
        
        private readonly Property<KeyValuePair<string, string>> _privateIconProperty = new Property<KeyValuePair<string, string>>();

        public readonly VariableContext<DeliveryContext> DeliveryEzVariableContext = new VariableContext<DeliveryContext>(null);

        public readonly VariableContext<HeroStockContext> CurrentStockEzVariableContext = new VariableContext<HeroStockContext>(null);

        private readonly Property<int> _privateUpgradeStageProperty = new Property<int>();

        private readonly Property<string> _privateCurrentDeltaProperty = new Property<string>();
        
        private readonly Property<string> _privateUpgradeCoinPriceProperty = new Property<string>();

        private readonly Property<bool> _privateUpgradeVisibleProperty = new Property<bool>();

        private readonly Property<bool> _privateNoUpgradesProperty = new Property<bool>();

        private readonly Property<bool> _privateFitVisibleProperty = new Property<bool>();

        private readonly Property<int> _privateRequiredCharacterLevelProperty = new Property<int>();

        public readonly VariableContext<TipInteractableElement> TipInteractableEzVariableContext = new VariableContext<TipInteractableElement>(new TipInteractableElement());

        private readonly Property<Animator> _privateAnimatorProperty = new Property<Animator>();

        private readonly Property<bool> _privateUpgradeVFXEnableProperty = new Property<bool>();

        private readonly Property<bool> _privateQuickDeliveryVFXEnableProperty = new Property<bool>();

        private readonly Property<bool> _privateFitVFXEnableProperty = new Property<bool>();

        private readonly Property<int> _privateNotificationsProperty = new Property<int>();
        
        private readonly Property<bool> _privateNotificationsVisibleProperty = new Property<bool>();

        /// <summary>
        /// Subscribes to the store's successor events here; Destroy removes exactly the same
        /// handlers, so the two lists must be kept in step.
        /// </summary>
        public ArmorElement(ArmorStore armorStore, HeroesScreenContext heroesScreen)
        {
            _armorStore = armorStore;
            _heroesScreen = heroesScreen;

            _armorStore.DeliverySuccessor.OnActivated += deliverySuccessor_OnActivated;
            _armorStore.DeliverySuccessor.OnDeactivated += deliverySuccessor_OnDeactivated;
            _armorStore.DeliverySuccessor.OnUpgradeFinished += OnUpgradeFinished;

            _armorStore.FitSuccessor.OnActivated += fitSuccessor_OnActivated;
            _armorStore.FitSuccessor.OnUpgradeFinished += OnUpgradeFinished;

            _armorStore.UpgradeSuccessor.OnActivated += Reload;
            _armorStore.RequiredCharacterLevelSuccessor.OnActivated += Reload;
        }

        public ArmorStore ArmorStore
        {
            get { return _armorStore; }
        }

        public Armor Armor
        {
            get { return _armor; }
        }

        [Inject]
        public DeliveryContext Delivery
        {
            get { return DeliveryEzVariableContext.Value; }
            set { DeliveryEzVariableContext.Value = value; }
        }

        [Inject]
        public ArmorTimeHandler TimerHandler { get; set; }

        [Inject]
        public HeroesNotificationHandler HeroesNotificationHandler { get; set; }

        [Inject]
        public HeroStockContext CurrentStock
        {
            get { return CurrentStockEzVariableContext.Value; }
            set { CurrentStockEzVariableContext.Value = value; }
        }

        public Property<int> UpgradeStageProperty
        {
            get { return _privateUpgradeStageProperty; }
        }

        public int UpgradeStage
        {
            get { return UpgradeStageProperty.GetValue(); }
            set { UpgradeStageProperty.SetValue(value); }
        }

        public Property<string> CurrentDeltaProperty
        {
            get { return _privateCurrentDeltaProperty; }
        }

        /// <summary>
        /// Fills the bound delta text from the next upgrade's stat gain, or clears it when the
        /// armor has no upgrades left.
        /// </summary>
        public void SetCurrentDelta(Armor armor)
        {
            if (armor.NoUpgrades)
            {
                CurrentDeltaProperty.SetValue(string.Empty);
                return;
            }

            var itemUpgradeInfo = armor.ItemUpgradeInfo;
            Ref<StockV> deltaStock = itemUpgradeInfo.DeltaStock;
            // When the next upgrade adds nothing to any of the three stats, the previous upgrade's
            // delta is shown instead.
            if (deltaStock.S.Attack == 0 && deltaStock.S.Armor == 0 && deltaStock.S.HitPoints == 0)
                deltaStock = armor.PreviousItemUpgradeInfo.DeltaStock;

            // The three checks overwrite each other, so if several stats are positive the last one
            // wins: Attack 2.6 and HitPoints 10 end as "+10 Health", and alone Attack 2.6 gives
            // "+3 Attack".
            if (deltaStock.S.Attack > 0)
                CurrentDeltaProperty.SetValue("+" + Mathf.RoundToInt(deltaStock.S.Attack) + " Attack");
            if (deltaStock.S.Armor > 0)
                CurrentDeltaProperty.SetValue("+" + Mathf.RoundToInt(deltaStock.S.Armor) + " Armor");
            if (deltaStock.S.HitPoints > 0)
                CurrentDeltaProperty.SetValue("+" + Mathf.RoundToInt(deltaStock.S.HitPoints) + " Health");
        }

        public Property<string> UpgradeCoinPriceProperty
        {
            get { return _privateUpgradeCoinPriceProperty; }
        }

        /// <summary>
        /// Price is kept as text for the view: setting 150 stores "150", setting 0 stores an empty
        /// string, and reading an empty string gives back 0.
        /// </summary>
        public int UpgradeCoinPrice
        {
            get
            {
                var price = UpgradeCoinPriceProperty.GetValue();
                return string.IsNullOrEmpty(price) ? 0 : int.Parse(price);
            }
            set { UpgradeCoinPriceProperty.SetValue(value == 0 ? string.Empty : value.ToString()); }
        }

        public Property<bool> UpgradeVisibleProperty
        {
            get { return _privateUpgradeVisibleProperty; }
        }

        public bool UpgradeVisible
        {
            get { return UpgradeVisibleProperty.GetValue(); }
            // Showing is delayed by 7 Update frames through a UniRx frame timer, while hiding is
            // applied at once; the getter keeps returning the old value until the timer fires.
            set
            {
                if (value)
                {
                    Observable.TimerFrame(7, FrameCountType.Update).Subscribe(_ => UpgradeVisibleProperty.SetValue(value));
                }
                else
                    UpgradeVisibleProperty.SetValue(value);
            }
        }

        public Property<bool> NoUpgradesProperty
        {
            get { return _privateNoUpgradesProperty; }
        }

        public bool NoUpgrades
        {
            get { return NoUpgradesProperty.GetValue(); }
            set { NoUpgradesProperty.SetValue(value); }
        }

        public Property<bool> FitVisibleProperty
        {
            get { return _privateFitVisibleProperty; }
        }

        public bool FitVisible
        {
            get { return FitVisibleProperty.GetValue(); }
            // Same delayed-show, immediate-hide rule as UpgradeVisible: true lands 7 Update frames
            // later.
            set
            {
                if (value)
                {
                    Observable.TimerFrame(7, FrameCountType.Update).Subscribe(_ => FitVisibleProperty.SetValue(value));
                }
                else
                    FitVisibleProperty.SetValue(value);
            }
        }

        public Property<int> RequiredCharacterLevelProperty
        {
            get { return _privateRequiredCharacterLevelProperty; }
        }

        public int RequiredCharacterLevel
        {
            get { return RequiredCharacterLevelProperty.GetValue(); }
            set { RequiredCharacterLevelProperty.SetValue(value); }
        }

        public TipInteractableElement TipInteractable
        {
            get { return TipInteractableEzVariableContext.Value; }
            set { TipInteractableEzVariableContext.Value = value; }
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

        public Property<bool> UpgradeVFXEnableProperty
        {
            get { return _privateUpgradeVFXEnableProperty; }
        }

        public bool UpgradeVFXEnable
        {
            get { return UpgradeVFXEnableProperty.GetValue(); }
            set { UpgradeVFXEnableProperty.SetValue(value); }
        }

        public Property<bool> QuickDeliveryVFXEnableProperty
        {
            get { return _privateQuickDeliveryVFXEnableProperty; }
        }

        public bool QuickDeliveryVFXEnable
        {
            get { return QuickDeliveryVFXEnableProperty.GetValue(); }
            set { QuickDeliveryVFXEnableProperty.SetValue(value); }
        }

        public Property<bool> FitVFXEnableProperty
        {
            get { return _privateFitVFXEnableProperty; }
        }

        public bool FitVFXEnable
        {
            get { return FitVFXEnableProperty.GetValue(); }
            set { FitVFXEnableProperty.SetValue(value); }
        }

        public Property<int> NotificationsProperty
        {
            get { return _privateNotificationsProperty; }
        }

        public int Notifications
        {
            get { return NotificationsProperty.GetValue(); }
            set { NotificationsProperty.SetValue(value); }
        }

        public Property<bool> NotificationsVisibleProperty
        {
            get { return _privateNotificationsVisibleProperty; }
        }

        public bool NotificationsVisible
        {
            get { return NotificationsVisibleProperty.GetValue(); }
            set { NotificationsVisibleProperty.SetValue(value); }
        }

        /// <summary>
        /// Resets this slot for a (possibly different) armor; the grid calls it both on first build
        /// and when it reuses slots for another hero.
        /// </summary>
        public void Configure(Armor armor, ArmorGridContext armorGrid, int index)
        {
            spec = null;
            _armor = armor;
            _armorGrid = armorGrid;
            _index = index;
            InternalUpdateArmor();
        }

        /// <summary>
        /// Hands this element and its armor to the store, then builds the display name and icon key
        /// from the owner's class name and the armor title.
        /// </summary>
        private void InternalUpdateArmor()
        {
            _armorStore.SetContext(this);
            _armorStore.SetCurrentArmor(_armor);

            var kind = _armor.Owner.Character.PublicInfo.Class.Name.ToLower();

            // Localization key is CLASS_TITLE in upper case, e.g. class "Mage" and title "Hood"
            // give "MAGE_HOOD"; a missing translation shows "#Hood#" instead.
            var name = Language.Get(kind.ToUpper() + "_" + _armor.Title.ToUpper(), "localization");

            Name = !string.IsNullOrEmpty(name) ? name : "#" + _armor.Title + "#";

            // Icon is a pair of sprite name and atlas name, e.g. "mage_hood" in "avatars_specs".
            Icon = new KeyValuePair<string, string>(kind.ToLower() + "_" + _armor.Title.ToLower(), "avatars_specs");

            SimpleLogger.Logger.Log("className = " + kind + ", armor = " + _armor.Title.ToLower());
        }

        /// <summary>
        /// Looks up the menu spec by the lowercase armor title; when none is found, spec stays null
        /// and selection uses the camera fallback.
        /// </summary>
        public void InitSpec()
        {
            spec = MenuSpecs.singleton.Spec(_armor.Title.ToLower());
            if (spec != null)
            {
                spec.Init(this);
            }
        }

        /// <summary>
        /// Plays the click only when SelectArmor actually changed the selection.
        /// </summary>
        public void Select()
        {
            if (SelectArmor())
            {
                AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low);
            }
        }

        /// <summary>
        /// Returns true only when this slot was not already selected; isUserTap false is used by
        /// the grid's automatic selection to skip the tab sound.
        /// </summary>
        public bool SelectArmor(bool isUserTap = true)
        {
            // The camera/spec step runs on every call while the heroes screen is visible, even
            // when the slot is already selected and the method returns false below.
            if (_heroesScreen.Visible)
            {
                if (spec == null)
                {
                    ObserveCamera.singleton.Spec(false, null, false);
                }
                else
                {
                    spec.Spec();
                }
            }

            if (Selected)
                return false;

            // Deselects every slot first so only one stays selected; this slot is not yet
            // selected, so it only gets the "out" animator state.
            _armorGrid.DeselectAll();

            Selected = true;
            NotificationsVisible = false;

            SimpleLogger.Logger.Log();

            // Store stock is refreshed after Selected is true, because SetStocks ignores calls for
            // unselected slots.
            _armorStore.UpdateStock();
            _armorGrid.SelectArmor(_index);

            if (isUserTap)
            {
                AudioManager.Instance.PlayUISound(MenuSound.UI.HeroBodyPartTab, SoundPriority.High);
            }

            return true;
        }

        /// <summary>
        /// The notification badge hidden on selection comes back only when there are pending
        /// notifications.
        /// </summary>
        public void DeSelect()
        {
            SimpleLogger.Logger.Log();

           Selected = false;

           if (Notifications > 0)
           {
               NotificationsVisible = true;
           }
        }

        public Property<bool> SelectedProperty
        {
            get { return _privateSelectedProperty; }
        }

        public bool Selected
        {
            get { return SelectedProperty.GetValue(); }
            // Each change also drives the Animator bools, so Animator must be set before Selected
            // is changed.
            set
            {
                SelectedProperty.SetValue(value);
                if (!value)
                {
                    Animator.SetBool("in", false);
                    Animator.SetBool("max_in", false);
                    Animator.SetBool("out", true);
                }
                else
                {
                    // A fully upgraded armor enters with "max_in" instead of "in".
                    if (!_armor.NoUpgrades)
                        Animator.SetBool("in", true);
                    else
                        Animator.SetBool("max_in", true);

                    Animator.SetBool("out", false);
                }
            }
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

        public Property<KeyValuePair<string, string>> IconProperty
        {
            get { return _privateIconProperty; }
        }

        public KeyValuePair<string, string> Icon
        {
            get { return IconProperty.GetValue(); }
            set { IconProperty.SetValue(value); }
        }

        /// <summary>
        /// Sets the instant-delivery price once, then replaces any running refresh with one that
        /// recomputes it from the armor every 10 seconds; the remaining time is only logged.
        /// </summary>
        public void SetDeliveryParameters(TimeSpan remainDeliveryTime, int deliveryPrice)
        {
            SimpleLogger.Logger.Log("Delivery span = " + remainDeliveryTime);
            Delivery.Price = deliveryPrice;

            _deliveryPriceDisposable.Dispose();
            _deliveryPriceDisposable = Observable.Interval(TimeSpan.FromSeconds(10)).Subscribe(_ =>
            {
                Delivery.Price = _armor.GetInstantDeliveryGoldCost();
            });
        }

        /// <summary>
        /// Only the selected slot fills the shared stock preview; other slots return without
        /// touching it.
        /// </summary>
        public void SetStocks(StockV currentStock, StockV deltaStock, StockV minStock, StockV maxStock, float deltaModifier)
        {
            if (!Selected)
                return;

            SimpleLogger.Logger.Log("Current stock = " + currentStock);
            SimpleLogger.Logger.Log("Delta stock = " + deltaStock);
            SimpleLogger.Logger.Log("min stock = " + minStock);
            SimpleLogger.Logger.Log("Max stock = " + maxStock);

            // A preview gain is shown only when no character level is required (-1) and upgrades
            // remain: current Attack 40 with delta 5 previews 40 to 45, otherwise the target
            // equals the current stock.
            if (_armorStore.RequiredCharacterLevelSuccessor.RequiredCharacterLevelForUpgrade == -1 && !_armorStore.NoUpgradesSuccessor.NoUpgrades)
            {
                SimpleLogger.Logger.Log("RequiredCharacterLevel = -1");
                CurrentStock.SetData(currentStock, currentStock + deltaStock, minStock, maxStock, deltaModifier);
            }
            else
            {
                SimpleLogger.Logger.Log("RequiredCharacterLevel != -1");
                 CurrentStock.SetData(currentStock, currentStock, minStock, maxStock, deltaModifier);
            }
        }

        [Inject]
        public FrictionlessPurchasePopup FrictionlessPurchasePopup { get; set; }

        [Inject]
        public FrictionlessArmorUpgradePopup FrictionlessArmorUpgradePopup { get; set; }

        /// <summary>
        /// Either shows the upgrade popup for an armor that is already active on the heroes screen,
        /// or upgrades this armor or asks to buy coins.
        /// </summary>
        public void UpgradeForCoins()
        {
            // Event name uses the 1-based slot, e.g. index 0 sends "upgrade1".
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("upgrade" + (_index + 1));

            Animator.SetTrigger("updgrade_press");
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low);

            // While any armor is active (set by delivery or fit activation), pressing upgrade
            // opens the popup for that active armor, and the method returns without upgrading this
            // one.
            if (_heroesScreen.ActiveArmor.Value != null)
            {
                // The active armor is looked up among this grid's slots only when it belongs to
                // the same character class; otherwise obj stays null.
                ArmorElement obj = _heroesScreen.ActiveArmor.Value.Owner.Character.PublicInfo.ClassId != _armor.Owner.Character.PublicInfo.ClassId ? null
                    : _armorGrid.Armors.Items.First(a => a.Armor.Id == _heroesScreen.ActiveArmor.Value.Id);

                Action callback = null;
                if (obj != null)
                {
                    SimpleLogger.Logger.Log("armorElement = " + obj.Armor.Title);
                    // For a slot in this grid: reload it, make it the store's current armor, then
                    // run the finish sequence if it shares this armor's owner, or just clear the
                    // timer.
                    callback = () =>
                            {
                                obj.Armor.Reload();
                                obj.ArmorStore.SetCurrentArmor(obj.Armor);

                                if (obj.Armor.Owner.Index == _armor.Owner.Index)
                                    OnUpgradeFinished();
                                else
                                    TimerHandler.Clear(true);

                                HeroesNotificationHandler.CheckArmorElementNotification(obj);
                                HeroesNotificationHandler.CheckHeroMenuNotifications();
                            };
                }
                else
                {
                    if (_heroesScreen.ActiveArmor.Value != null)
                    {
                        HeroesNotificationHandler.ReloadHeroElementNotification(_heroesScreen.ActiveArmor.Value.Owner);
                    }

                    // For an armor outside this grid: clear the active armor, refresh menu
                    // notifications and stop the timer.
                    callback = () =>
                    {
                        _heroesScreen.ActiveArmor.Value = null;
                        HeroesNotificationHandler.CheckHeroMenuNotifications();
                        TimerHandler.Clear(true);
                    };
                }
                // The timer handler is passed only when the active armor is in this grid and has
                // the same owner as this slot; otherwise null.
                FrictionlessArmorUpgradePopup.Show(_heroesScreen.ActiveArmor.Value, callback,
                    obj == null || obj.Armor.Owner.Index != _armor.Owner.Index ? null : TimerHandler);
                return;
            }

            if (!_armorStore.UpgradeSuccessor.CanMakeUpgrade)
            {
                FrictionlessPurchasePopup.Show(Language.Get("ARMORY_UPGRADE", "localization"),
                                               Language.Get("ARMORY_UPGRADE_DESC", "localization"),
                                               _armorStore.UpgradeSuccessor, Currency.Coin,
                                               _armorStore.CurrentArmor.ItemUpgradeInfo.CoinsPrice
                    );
            }
            else
            {
                // Setting false before true forces the bound value through a change on every
                // press, even if it was left true.
                if (_armorStore.UpgradeSuccessor.CanPurchase)
                {
                    UpgradeVFXEnable = false;
                    UpgradeVFXEnable = true;
                }

                // Upgrade runs whenever CanMakeUpgrade is true; the VFX is reset above only when
                // CanPurchase is also true.
                _armorStore.UpgradeSuccessor.Upgrade();
                AudioManager.Instance.PlayUISound(MenuSound.UI.UpgradeSpec, SoundPriority.High);
            }

            SimpleLogger.Logger.Log("ArmorUpgrader.CanMakeUpgrade = " + _armorStore.UpgradeSuccessor.CanMakeUpgrade);
        }

        /// <summary>
        /// Both sounds play before the check, so they play even when a gold purchase popup is shown
        /// instead.
        /// </summary>
        public void QuickDelivery()
        {
            Animator.SetTrigger("delivery_press");
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low);

            AudioManager.Instance.PlayUISound(MenuSound.UI.InstantDelivery, SoundPriority.High);

            if (_armorStore.DeliverySuccessor.CanMakeQuickDelivery)
            {
                _armorStore.DeliverySuccessor.QuickDelivery();

                QuickDeliveryVFXEnable = false;
                QuickDeliveryVFXEnable = true;
            }
            else
            {
                FrictionlessPurchasePopup.Show(Language.Get("ARMORY_QUICKDELIVERY", "localization"),
                                               Language.Get("ARMORY_QUICKDELIVERY_DESC", "localization"),
                                               _armorStore.DeliverySuccessor, Currency.Gold,
                                               _armorStore.CurrentArmor.ItemUpgradeInfo.GoldInstantPrice
                    );
            }

            SimpleLogger.Logger.Log();
        }

        /// <summary>
        /// Runs when the delivery or fit successor reports the upgrade done: stops the timer,
        /// clears the active armor and reloads the armor before notifications are checked.
        /// </summary>
        private void OnUpgradeFinished()
        {
            TimerHandler.Clear(true);
            _heroesScreen.ShowCompleteEffect();
            _heroesScreen.SetActiveArmor(null);
            
            _armor.Reload();
            HeroesNotificationHandler.CheckArmorElementNotification(this);

            // The owner's armor animation is started 20 Update frames later, after the reload and
            // effect above.
            Observable.TimerFrame(20, FrameCountType.Update).Subscribe(_ =>
            {
                _armor.Owner.View.PlayArmorAnimation(_armor);
            });
        }

        public void FitArmor()
        {
            Animator.SetTrigger("fit_press");

            // False then true so the fit effect's bound value changes on every press.
            FitVFXEnable = false;
            FitVFXEnable = true;

            _armorStore.FitSuccessor.Fit();
        }

        /// <summary>
        /// Delivery started: sets the price, starts the 10-second refresh, marks this armor active
        /// on the heroes screen and counts down its remaining delivery time.
        /// </summary>
        private void deliverySuccessor_OnActivated()
        {
            Delivery.Price = _armorStore.CurrentArmor.GetInstantDeliveryGoldCost();

            SetCurrentDelta(_armor);

            _deliveryPriceDisposable.Dispose();
            _deliveryPriceDisposable = Observable.Interval(TimeSpan.FromSeconds(10)).Subscribe(_ =>
            {
                Delivery.Price = _armor.GetInstantDeliveryGoldCost();
            });

            Reload();

            Debug.Log("RemainTime = " + _armor.RemainDeliveryTime);
            _heroesScreen.SetActiveArmor(_armor);
            // The Delivery remain-time property is registered with the timer before Start so the
            // countdown is shown from the first tick.
            TimerHandler.AddProperty(Delivery.RemainTimeProperty);
            TimerHandler.Start(_armor.RemainDeliveryTime);

            SimpleLogger.Logger.Log("RemainTime = " + _armor.RemainDeliveryTime);
        }

        /// <summary>
        /// Delivery timer elapsed: hides the delivery block and closes any open upgrade popup for
        /// it.
        /// </summary>
        private void deliverySuccessor_OnDeactivated()
        {
            SimpleLogger.Logger.Log("delivery timer elapsed");
            Delivery.Visible = false;
            FrictionlessArmorUpgradePopup.ClosePopup();
            HeroesNotificationHandler.CheckArmorElementNotification(this);
        }

        /// <summary>
        /// Fit became available: reload the armor and make it the active armor on the heroes
        /// screen.
        /// </summary>
        private void fitSuccessor_OnActivated()
        {
            _armor.Reload();
            _heroesScreen.SetActiveArmor(_armor);
            HeroesNotificationHandler.CheckArmorElementNotification(this);
        }

        /// <summary>
        /// Applies the button states computed by the store; the delivery block shares this slot's
        /// Animator.
        /// </summary>
        public void SetStates(bool canUpgrade, bool canDelivery, bool canFit, int requireClassLevelForUpgrade, bool noUpgrades)
        {
            Delivery.SetAnimator(Animator);

            UpgradeVisible = canUpgrade;
            FitVisible = canFit;

            // The delivery block is shown only while the fit button is hidden.
            if (!FitVisible)
                Delivery.Visible = canDelivery;
            else
                Delivery.Visible = false;

            RequiredCharacterLevel = requireClassLevelForUpgrade;
            NoUpgrades = noUpgrades;

            // Armor is reloaded before its upgrade stage is read, and the stage is shown 1-based:
            // stored 0 displays as 1.
            _armor.Reload();

            UpgradeStage = _armor.Entity.UpgradeStage + 1;

            SetCurrentDelta(_armor);

            SimpleLogger.Logger.Log("UpgradeStage = " + UpgradeStage);
            SimpleLogger.Logger.Log("RequiredCharacterLevel = " + RequiredCharacterLevel + ", class = " + _armor.Owner.Name);
        }

        /// <summary>
        /// A price of 0 clears the price text (see UpgradeCoinPrice).
        /// </summary>
        public void SetUpgradePrice(int coins)
        {
            UpgradeCoinPrice = coins;
        }

        public void SetInstantUpgradePrice(int crystals)
        {
        }

        /// <summary>
        /// Used by the grid for unselected slots: the store reloads this armor without
        /// reconfiguring the slot.
        /// </summary>
        public void ReloadStates()
        {
            _armorStore.ReloadArmor(_armor);
        }

        /// <summary>
        /// Removes every handler added in the constructor, then disposes the timer handler and the
        /// price refresh; the grid calls this from its Dispose.
        /// </summary>
        public void Destroy()
        {
            _armorStore.DeliverySuccessor.OnActivated -= deliverySuccessor_OnActivated;
            _armorStore.DeliverySuccessor.OnDeactivated -= deliverySuccessor_OnDeactivated;
            _armorStore.DeliverySuccessor.OnUpgradeFinished -= OnUpgradeFinished;

            _armorStore.FitSuccessor.OnActivated -= fitSuccessor_OnActivated;
            _armorStore.FitSuccessor.OnUpgradeFinished -= OnUpgradeFinished;

            _armorStore.UpgradeSuccessor.OnActivated -= Reload;
            _armorStore.RequiredCharacterLevelSuccessor.OnActivated -= Reload;
            
            TimerHandler.Destroy();
            _deliveryPriceDisposable.Dispose();
        }

        private void Reload()
        {
            SimpleLogger.Logger.Log();
        }
    }

    /// <summary>
    /// Adds no members; it gives the armor timer its own type for injection into
    /// ArmorElement.TimerHandler.
    /// </summary>
    public class ArmorTimeHandler : TimerHandler
    {
    }
}
