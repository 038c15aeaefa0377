/*
 * Drives an armory screen: it shows one hero's armors plus a trailing colour entry, previews stat
 * changes, and runs upgrade, quick delivery and fit actions through the injected ArmorStore, which
 * reports prices, stocks and states back through the Set* methods. Hero selection rebuilds or
 * reuses the Armors list and selects its first entry. Armor and colour clicks are debounced and
 * applied in Update. Initialize must run before anything that touches _animManager, such as the
 * RequiredCharacterLevel setter or the upgrade and delivery actions. AnimationManager decides
 * whether the right-hand panel animates or changes instantly, depending on whether the armor id
 * matches the last one it saw.
 */
using System;
using EZData;
using QuaneRel.Common.GameBalance;
using QuaneRel.InGame;
using QuaneRel.Specials.Armory;
using QuaneRel.Specials.Colors;
using QuaneRel.UI.Menu.Heroes;
using Ninject;
using SimpleLogger;
using UnityClient;
using UnityClient.Common;
using Assets.Scripts.Contexts.MenuContext.Popup;
using UnityClient.Context;
using UnityClient.Flush;
using UnityClient.Heroes;
using UnityClient.Store;
using UnityClient.Store.Armors;
using UnityEngine;
using Logger = SimpleLogger.Logger;

namespace QuaneRel.Specials.Armory
{
    [Obsolete("Use HeroesScreen instead")]
    public class ArmorUpgraderContext : EZData.Context, IArmorUpgraderContext, IInitializable, IFlushable, IUpdatable, IDisposable, INotifiable
    {
        /// <summary>
        /// Both this field and the injected HeroGrid get heroSelector_OnHeroSelected attached in
        /// Initialize and detached in Dispose; SelectOn falls back to this field's CurrentHero when
        /// no hero is passed.
        /// </summary>
        private readonly HeroesGridContext _heroSelector;
        private readonly IKernel _kernel;
        private readonly INetworkManager _networkManager;

        /// <summary>
        /// The left jumper follows StockPosition and the right one follows ActivatePosition; both
        /// share VisibleProperty, so they always show and hide together.
        /// </summary>
        private readonly PopupJumper _popupJumperLeft;
        private readonly PopupJumper _popupJumperRight;

        /// <summary>
        /// Created only in Initialize; until then, the RequiredCharacterLevel setter, SelectOn and
        /// the upgrade and delivery actions would dereference null.
        /// </summary>
        private AnimationManager _animManager;

        private readonly Property<int> _privateNotificationsProperty = new Property<int>();

        [Inject]
        public FlushHandler FlushHandler { get; set; }

        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
        private readonly Property<Vector3> _privatePositionProperty = new Property<Vector3>();

        private readonly Property<string> _privateUpgradeCoinPriceProperty = new Property<string>();
        private readonly Property<string> _privateUpgradeCrystalPriceProperty = new Property<string>();

        private readonly Property<bool> _privateActiveProperty = new Property<bool>();

        private readonly Property<Vector3> _privateActivatePositionProperty = new Property<Vector3>();
        private readonly Property<Vector3> _privateStockPositionProperty = new Property<Vector3>();

        private readonly Property<bool> _privateUpgradeVisibleProperty = new Property<bool>();
        private readonly Property<bool> _privateFitVisibleProperty = new Property<bool>();

        private readonly Property<Vector3> _privateDragPanelPositionProperty = new Property<Vector3>();

        private readonly Property<int> _privateRequiredCharacterLevelProperty = new Property<int>();

        private readonly Property<string> _privateClassNameProperty = new Property<string>();
        private readonly Property<string> _privateDisplayedClassNameProperty = new Property<string>();

        private readonly Property<string> _privateLeftAnimationProperty = new Property<string>();
        private readonly Property<string> _privateRightAnimationProperty = new Property<string>();

        private readonly Property<int> _privateUpgradeStageProperty = new Property<int>();

        public ArmorUpgraderContext(
            INetworkManager networkManager, 
            HeroesGridContext heroSelector, 
            IKernel kernel,
            [Named("Left")]PopupJumper popupJumperLeft,
            [Named("Right")]PopupJumper popupJumperRight)
        {
            _networkManager = networkManager;
            _heroSelector = heroSelector;

            _kernel = kernel;

            _popupJumperLeft = popupJumperLeft;
            _popupJumperRight = popupJumperRight;

            // Both jumpers get the same delay of 500, so the two side panels move in step.
            const float jumperDelay = 500f;
            _popupJumperLeft.Delay = jumperDelay;
            _popupJumperRight.Delay = jumperDelay;

            // Subscribed in the constructor, before injection completes, so ActiveOnChange is in
            // place as soon as Active is first set; Dispose removes it.
            ActiveProperty.OnChange += ActiveOnChange;
        }

        private void upgradeSuccessor_OnActivated()
        {
        }

        private void upgradeSuccessor_OnDeactivated()
        {
        }

        private void deliverySuccessor_OnActivated()
        {
        }

        private void deliverySuccessor_OnDeactivated()
        {
        }

        private void fitSuccessor_OnActivated()
        {
        }

        private void fitSuccessor_OnDeactivated()
        {
            // Hands this context to NotifyHandler once fitting deactivates, so notification counts
            // can be refreshed.
            NotifyHandler.Notify(this);
        }

        /// <summary>
        /// Reacts to Active flips: activating re-selects and re-centers the current armor entry
        /// (only when it has a bound GameObject) and then shows the screen at the origin;
        /// deactivating hides it and triggers a notification pass.
        /// </summary>
        private void ActiveOnChange()
        {
            if (Active)
            {
                if (Armors.SelectedItem != null && Armors.SelectedItem.BindedGameObject != null)
                {
                    Armors.SelectedItem.Select();
                    CenterOnClick centerOnMovie = Armors.SelectedItem.BindedGameObject.GetComponent<CenterOnClick>();
                    // The Unity object bool operator is used, so a missing or destroyed
                    // CenterOnClick component simply skips centering.
                    if (centerOnMovie)
                    {
                        centerOnMovie.Center();
                    }
                }

                Visible = true;
                Position = Vector3.zero;
            }
            else
            {
                Visible = false;

                NotifyHandler.Notify(this);
            }
        }

        [Inject]
        public ColorPickerManager ColorPickerManager { get; set; }

        [Inject]
        public ArmorStore ArmorStore { get; set; }

        [Inject]
        public ExecutionFiber Fiber { get; set; }

        [Inject]
        public HeroesGridContext HeroGrid { get; set; }

        /// <summary>
        /// Order matters here: ArmorStore gets this context first so its callbacks can reach the
        /// Set* methods, Qualifier is assigned before NotifyHandler.Add registers this instance,
        /// and the animation manager is built last with LastArmorId -1, which SelectOn treats as
        /// "not yet seeded".
        /// </summary>
        public void Initialize()
        {
            ArmorStore.SetContext(this);

            _heroSelector.OnHeroSelected += heroSelector_OnHeroSelected;
            HeroGrid.OnHeroSelected += heroSelector_OnHeroSelected;

            _popupJumperRight.PositionProperty = ActivatePositionProperty;
            _popupJumperLeft.PositionProperty = StockPositionProperty;

            _popupJumperLeft.VisibleProperty = VisibleProperty;
            _popupJumperRight.VisibleProperty = VisibleProperty;

            _popupJumperLeft.AnimationProperty = LeftAnimationProperty;
            _popupJumperRight.AnimationProperty = RightAnimationProperty;

            Qualifier = "ArmorUpgrader";
            NotifyHandler.Add(this);

            FlushHandler.AddFlushable(this);

            _animManager = new AnimationManager
            {
                RightAnimationProperty = RightAnimationProperty,
                Fiber = Fiber,
                CurrentStage = AnimationManager.Stage.RequiredClassLevel,
                LastArmorId = -1
            };
        }

        /// <summary>
        /// When no character level is required (RequiredCharacterLevelForUpgrade is -1), the
        /// projected stock is currentStock + deltaStock, so the upgrade preview shows its gain;
        /// otherwise the projected value equals the current one, no gain is shown, and the class
        /// name is refreshed from the signed-in user's selected character.
        /// </summary>
        public void SetStocks(StockV currentStock, StockV deltaStock, StockV minStock, StockV maxStock, float deltaModifier)
        {
            Logger.Log("Current stock = " + currentStock);
            Logger.Log("Delta stock = " + deltaStock);
            Logger.Log("min stock = " + minStock);
            Logger.Log("Max stock = " + maxStock);
            if (ArmorStore.RequiredCharacterLevelSuccessor.RequiredCharacterLevelForUpgrade == -1)
            {
                Logger.Log("RequiredCharacterLevel = -1");
                CurrentStock.SetData(currentStock, currentStock + deltaStock, minStock, maxStock, deltaModifier);
            }
            else
            {
                Logger.Log("RequiredCharacterLevel != -1");
                ClassName = _networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.Class.Name.ToLower();
                CurrentStock.SetData(currentStock, currentStock, minStock, maxStock, deltaModifier);
            }

            // ReloadDelta lets the selected entry pick up the stock data just stored in
            // CurrentStock.
            if (Armors.SelectedItem != null)
            {
                Armors.SelectedItem.ReloadDelta();
            }

            UpgradeStage = ArmorStore.CurrentArmor.ItemUpgradeInfo.UpgradeStage;
        }

        /// <summary>
        /// UpgradeCoinPrice stores 0 as an empty string, so a zero price shows as blank rather than
        /// "0".
        /// </summary>
        public void SetUpgradePrice(int coins)
        {
            UpgradeCoinPrice = coins;
        }

        public void SetInstantUpgradePrice(int crystals)
        {
            UpgradeCrystalPrice = crystals;
        }

        /// <summary>
        /// The span is only logged; only the price reaches the Delivery context.
        /// </summary>
        public void SetDeliveryParameters(TimeSpan span, int deliveryPirce)
        {
            Logger.Log("Delivery span = " + span);

            Delivery.Price = deliveryPirce;
        }

        /// <summary>
        /// Assigning RequiredCharacterLevel goes through its setter, which may animate the level
        /// panel in through _animManager instead of setting the value at once.
        /// </summary>
        public void SetStates(bool canUpgrade, bool canDelivery, bool canFit, int requireClassLevelForUpgrade, bool hasUpgrades)
        {
            UpgradeVisible = canUpgrade;
            Delivery.Visible = canDelivery;
            FitVisible = canFit;
            RequiredCharacterLevel = requireClassLevelForUpgrade;
            Logger.Log("RequiredCharacterLevel = " + RequiredCharacterLevel);
        }

        public void ShowNotEnoughCurrencyPopup(Currency currency)
        {
            Debug.Log("ShowNotEnoughCurrencyPopup");
            NotEnoughCurrencyPopup.Currency = currency;
            NotEnoughCurrencyPopup.ShowNotEnoughCurrencyPopup();
        }

        /// <summary>
        /// Locked heroes are ignored entirely, so the list keeps showing the previous hero's
        /// armors.
        /// </summary>
        private void heroSelector_OnHeroSelected(IdleHero hero)
        {
            if (!hero.Unlocked)
            {
                return;
            }

            DragPanelPosition = Vector3.zero;

            Logger.Log("Armor count = " + hero.Armors.Count);
            // Existing items are reused in place rather than recreated, so bound views are kept.
            // This path is taken only when the list already holds one entry per armor plus the
            // colour entry, so GetItem(i) exists for every i.
            if (Armors.Count == hero.Armors.Count + 1)
            {

                for (int i = 0; i < hero.Armors.Count; i++)
                {
                    
                    // A fresh ArmorContext is built only as a data carrier; SetNewArmor copies it
                    // into the existing entry.
                    var newData = new ArmorContext(hero.Armors[i], hero, this, i);

                    var armorContext = Armors.GetItem(i);

                    var color = armorContext as ColorArmoryContext;
                    // If the entry at this index is the colour entry, the handler returns at once,
                    // which also skips SelectOn, enabling notification checks and the class-name
                    // update below.
                    if (color != null)
                    {
                        return;
                    }

                    armorContext.SetNewArmor(newData, hero.Name);

                    Armors.SetItem(i, armorContext);
                }
            }
            else
            {
                // Rebuild path, taken on first use or when the armor count changes. For example, 3
                // armors give entries 0, 1 and 2 plus the colour entry at index 3 (Count 4), so
                // the next hero with 3 armors takes the reuse path.
                Armors.Clear();
                int i = 0;
                foreach (Armor armor in hero.Armors)
                {
                    var data = new ArmorContext(armor, hero, this, i++);
                    Armors.Add(data);
                }

                Armors.Add(new ColorArmoryContext(ColorPickerManager, this, i++));
            }
            
            Logger.Log("Base stock = " + hero.BaseStock);
            Logger.Log("Current stock = " + hero.CurrentStock);
            Logger.Log("Max stock = " + hero.MaxStock);

            // Selecting index 0 makes the first armor current in ArmorStore and marks the first
            // list entry as selected.
            SelectOn(hero, 0);

            // From here on, Update may trigger the once-per-minute notification pass.
            canCheckNotifications = true;

            ClassName = hero.Character.PublicInfo.Class.Name.ToLower();
        }

        /// <summary>
        /// Index n is used both for hero.Armors and for the Armors list, which share positions for
        /// armor entries. The list selection runs even when the hero has no armors; in that case
        /// only an error is logged for the store side.
        /// </summary>
        public void SelectOn(IdleHero hero, int n)
        {
            if (hero == null)
            {
                hero = _heroSelector.CurrentHero;
            }

            if (hero.Armors.Count > 0)
            {
                SelectArmor(hero.Armors[n]);
            }
            else
            {
                Debug.LogError("Can't select an armor: no armor found for the current hero");
            }

            Armors.SelectItem(n);
            Armors.GetItem(n).Select();

            // The first selection seeds LastArmorId with the store's current armor, so the next
            // in/out animation for that armor counts as "same armor".
            if (_animManager.LastArmorId == -1)
            {
                _animManager.LastArmorId = ArmorStore.CurrentArmor.Id;
            }
        }

        [Inject]
        public MenuContext MenuContext { get; set; }

        /// <summary>
        /// Tracks whether the side panels and header/footer are currently hidden; each TouchPanel
        /// call flips it.
        /// </summary>
        private bool _panelsHidden;

        /// <summary>
        /// Does nothing while the screen is hidden. Otherwise it alternates between hiding the
        /// header, footer and both side tables with their "out" clips, and bringing them back with
        /// their "in" clips.
        /// </summary>
        public void TouchPanel()
        {
            if (!Visible)
                return;

            _panelsHidden = !_panelsHidden;
            if (_panelsHidden)
            {
                MenuContext.HideFooterAndHeader();
                _popupJumperLeft.DoHide(true, "menu.lefttable.out");
                _popupJumperRight.DoHide(true, "menu.righttable.out");
            }
            else
            {
                MenuContext.ShowFooterAndHeader();
                _popupJumperLeft.DoMove("menu.lefttable.in");
                _popupJumperRight.DoMove("menu.righttable.in");
            }
        }

        /// <summary>
        /// The instant-delivery price is re-read from the current armor on every timer string
        /// update, so the displayed price follows the remaining time.
        /// </summary>
        private void deliveryTimer_OnStringUpdated(string remainTime)
        {
            Delivery.Price = ArmorStore.CurrentArmor.GetInstantDeliveryGoldCost();
            Delivery.RemainTime = remainTime;
        }

        private void deliveryTimer_OnElapsed()
        {
            Logger.Log("delivery timer elapsed");
            Delivery.Visible = false;
        }

        /// <summary>
        /// Real-time stamp of the last armor or colour interaction; Update applies a pending change
        /// only once 0.1 s have passed since this stamp.
        /// </summary>
        private float selectedTime = -1f;

        /// <summary>
        /// Refreshes the stamp without queuing anything, which pushes a pending change further out.
        /// Example: ChangeArmor at 10.00 and Move at 10.05 delay the change until after 10.15.
        /// </summary>
        public void Move()
        {
            selectedTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Set by ChangeArmor and TrySelectColor, cleared by Update once the pending selection is
        /// applied.
        /// </summary>
        private bool changeArmor;

        private Armor selectedArmor;

        /// <summary>
        /// When true, the pending change selects the colour entry instead of selectedArmor.
        /// </summary>
        private bool color;

        /// <summary>
        /// Clicking the armor already pending or selected is ignored, unless colour mode is active,
        /// in which case the armor is queued again so leaving colour mode works.
        /// </summary>
        public void ChangeArmor(Armor armor)
        {
            if (selectedArmor == null || armor.Id != selectedArmor.Id || color)
            {
                color = false;
                selectedArmor = armor;
                selectedTime = Time.realtimeSinceStartup;
                changeArmor = true;
            }
        }

        /// <summary>
        /// The immediate, non-debounced path; it only tells ArmorStore which armor is current.
        /// </summary>
        public void SelectArmor(Armor armor)
        {
            ArmorStore.SetCurrentArmor(armor);
        }

        /// <summary>
        /// Queues colour selection through the same 0.1 s debounce as ChangeArmor; selectedArmor is
        /// left alone, so a later click on that same armor is still accepted.
        /// </summary>
        public void TrySelectColor()
        {
            selectedTime = Time.realtimeSinceStartup;
            color = true;
            changeArmor = true;
        }

        /// <summary>
        /// Clears the increments and delta text of all three stat specs, so the colour entry shows
        /// no stat change preview, and then opens the colour picker.
        /// </summary>
        public void SelectColor()
        {
            CurrentStock.AttackSpecContext.ValueInc = 0;
            CurrentStock.AttackSpecContext.TotalAmountDelta = string.Empty;
            CurrentStock.ArmorSpecContext.ValueInc = 0;
            CurrentStock.ArmorSpecContext.TotalAmountDelta = string.Empty;
            CurrentStock.HitPointsSpecContext.ValueInc = 0;
            CurrentStock.HitPointsSpecContext.TotalAmountDelta = string.Empty;

            ColorPickerManager.Visible = true;
        }

        [Inject]
        public FrictionlessPurchasePopup FrictionlessPurchasePopup { get; set; }

        /// <summary>
        /// With enough coins the upgrade runs and the upgrade button animates out. Otherwise the
        /// frictionless purchase popup is shown with the armor's coin price, and the store's
        /// UpgradeSuccessor is passed to it.
        /// </summary>
        public void UpgradeForCoins()
        {
            if (ArmorStore.UpgradeSuccessor.CanMakeUpgrade)
            {
                ArmorStore.UpgradeSuccessor.Upgrade();
                _animManager.PlayUpgradeOutAnimation(ArmorStore.CurrentArmor.Id, UpgradeVisibleProperty);
            }
            else
            {
                FrictionlessPurchasePopup.Show(
                    Language.Get("ARMORY_UPGRADE", "localization"),
                    Language.Get("ARMORY_UPGRADE_DESC", "localization"),
                    ArmorStore.UpgradeSuccessor,
                    Currency.Coin,
                    ArmorStore.CurrentArmor.ItemUpgradeInfo.CoinsPrice);
            }

            // This is logged after the upgrade call, so it reflects the state after any upgrade
            // just made.
            Logger.Log("ArmorUpgrader.CanMakeUpgrade = " + ArmorStore.UpgradeSuccessor.CanMakeUpgrade);
        }

        /// <summary>
        /// Mirrors UpgradeForCoins for delivery: it pays in gold with GoldInstantPrice and animates
        /// the Delivery panel's visibility out.
        /// </summary>
        public void QuickDelivery()
        {
            if (ArmorStore.DeliverySuccessor.CanMakeQuickDelivery)
            {
                ArmorStore.DeliverySuccessor.QuickDelivery();
                _animManager.PlayDeliveryOutAnimation(ArmorStore.CurrentArmor.Id, Delivery.VisibleProperty);
            }
            else
            {
                FrictionlessPurchasePopup.Show(
                    Language.Get("ARMORY_QUICKDELIVERY", "localization"),
                    Language.Get("ARMORY_QUICKDELIVERY_DESC", "localization"),
                    ArmorStore.DeliverySuccessor,
                    Currency.Gold,
                    ArmorStore.CurrentArmor.ItemUpgradeInfo.GoldInstantPrice);
            }

            Logger.Log();
        }

        /// <summary>
        /// The fit always goes through the store; the hero animation and model reload happen only
        /// while the screen is visible.
        /// </summary>
        public void FitArmor()
        {
            ArmorStore.FitSuccessor.Fit();
            if (Visible)
            {
                _heroSelector.CurrentHero.View.PlayArmorAnimation(ArmorStore.CurrentArmor);
                _heroSelector.CurrentHero.ReloadCharacter();
                Debug.LogError(">>>>>>>>>>>> FitArmor paly sound?");
            }

            Logger.Log();
        }

        private float lastTimeCheckNotification;
        
        public void Update()
        {
            // realtimeSinceStartup ignores Time.timeScale, so the 0.1 s debounce still runs while
            // the game is paused or slowed.
            if (changeArmor && Time.realtimeSinceStartup - selectedTime > 0.1f)
            {
                changeArmor = false;

                if (color)
                {
                    SelectColor();
                }
                else
                {
                    SelectArmor(selectedArmor);                    
                }
            }

            if (Delivery.Visible)
            {
                // The slider fills as delivery progresses. For example, 25% of the time remaining
                // (0.25) gives a slider value of 0.75.
                Delivery.SliderValue = 1f - ArmorStore.CurrentArmor.RemainDeliveryTimeInPercent;
            }

            if (Visible)
            {
                // The jumpers are ticked only while visible, so their movement freezes while the
                // screen is hidden.
                _popupJumperLeft.Update();
                _popupJumperRight.Update();
            }

            // This uses scaled Time.time, unlike the debounce. lastTimeCheckNotification starts at
            // 0, so the first pass fires once Time.time exceeds 60 after a hero has been selected,
            // and then at most once every 60 s.
            if (lastTimeCheckNotification + MINUTE < Time.time && canCheckNotifications)
            {
                lastTimeCheckNotification = Time.time;
                NotifyHandler.Notify(this);
            }
        }

        [Inject]
        public NotifyHandler NotifyHandler { get; set; }

        private bool canCheckNotifications;

        private const float MINUTE = 60f;

        /// <summary>
        /// Counts entries that have any notifications, not the sum of them. For example, entries
        /// with 3, 0 and 1 notifications give 2. The colour entry is iterated too, since it sits in
        /// the same ArmorContext collection.
        /// </summary>
        public void CheckNotification()
        {
            Notifications = 0;

            foreach (ArmorContext armor in Armors.Items)
            {
                armor.CheckNotification();
                Notifications += armor.Notifications > 0 ? 1 : 0;
            }

            Logger.Log("ArmorUpgrader recieved Notify: Notifications = " + Notifications);
        }

        public string Qualifier { get; set; }

        public Property<int> NotificationsProperty
        {
            get { return _privateNotificationsProperty; }
        }

        public int Notifications
        {
            get { return NotificationsProperty.GetValue(); }
            set { NotificationsProperty.SetValue(value, false); }
        }

        /// <summary>
        /// Drops the list and the injected references; any later call that reaches ArmorStore,
        /// NotifyHandler or the popups would dereference null until they are injected again.
        /// </summary>
        public void Flush()
        {
            Armors.Clear();
            ArmorStore = null;
            ColorPickerManager = null;
            FrictionlessPurchasePopup = null;
            MenuContext = null;
            NotifyHandler = null;
        }

        /// <summary>
        /// Undoes the two hero-selection subscriptions from Initialize and the ActiveProperty
        /// subscription from the constructor.
        /// </summary>
        public void Dispose()
        {
            _heroSelector.OnHeroSelected -= heroSelector_OnHeroSelected;
            HeroGrid.OnHeroSelected -= heroSelector_OnHeroSelected;

            ActiveProperty.OnChange -= ActiveOnChange;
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


        public Property<Vector3> PositionProperty
        {
            get { return _privatePositionProperty; }
        }

        public Vector3 Position
        {
            get { return PositionProperty.GetValue(); }
            set { PositionProperty.SetValue(value, false); }
        }

        public Property<string> UpgradeCoinPriceProperty
        {
            get { return _privateUpgradeCoinPriceProperty; }
        }

        /// <summary>
        /// The string property is the stored form: the getter parses it back, and a blank value
        /// reads as 0. For example, 150 is stored as "150" and read as 150, while 0 is stored as ""
        /// and read as 0.
        /// </summary>
        public int UpgradeCoinPrice
        {
            get { return string.IsNullOrEmpty(UpgradeCoinPriceProperty.GetValue()) ? 0 : Int32.Parse(UpgradeCoinPriceProperty.GetValue()); }
            set { UpgradeCoinPriceProperty.SetValue(value == 0 ? string.Empty : value.ToString(), false); }
        }

        public Property<string> UpgradeCrystalPriceProperty
        {
            get { return _privateUpgradeCrystalPriceProperty; }
        }

        public int UpgradeCrystalPrice
        {
            get { return string.IsNullOrEmpty(UpgradeCrystalPriceProperty.GetValue()) ? 0 : Int32.Parse(UpgradeCrystalPriceProperty.GetValue()); }
            set { UpgradeCrystalPriceProperty.SetValue(value == 0 ? string.Empty : value.ToString(), false); }
        }

        /// <summary>
        /// Holds one entry per hero armor in hero order, followed by one ColorArmoryContext at the
        /// end; heroSelector_OnHeroSelected relies on that layout.
        /// </summary>
        private readonly Collection<ArmorContext> _privateArmors = new Collection<ArmorContext>();

        public Collection<ArmorContext> Armors
        {
            get { return _privateArmors; }
        }

        /// <summary>
        /// The VariableContext wrapper holds the injected Delivery instance, so bindings on it
        /// follow when the instance is replaced.
        /// </summary>
        public readonly VariableContext<DeliveryContext> DeliveryEzVariableContext = new VariableContext<DeliveryContext>(null);

        [Inject]
        public DeliveryContext Delivery
        {
            get { return DeliveryEzVariableContext.Value; }
            set { DeliveryEzVariableContext.Value = value; }
        }

        /// <summary>
        /// Same wrapper for the stock context that SetStocks fills and SelectColor clears.
        /// </summary>
        public readonly VariableContext<StockContext> StockEzVariableContext = new VariableContext<StockContext>(null);

        [Inject]
        public StockContext CurrentStock
        {
            get { return StockEzVariableContext.Value; }
            set { StockEzVariableContext.Value = value; }
        }

        public Property<bool> ActiveProperty
        {
            get { return _privateActiveProperty; }
        }

        /// <summary>
        /// Private setter access, but the public ActiveProperty can still be changed from outside,
        /// and every change runs ActiveOnChange.
        /// </summary>
        private bool Active
        {
            get { return ActiveProperty.GetValue(); }
            set { ActiveProperty.SetValue(value, false); }
        }

        public Property<Vector3> ActivatePositionProperty
        {
            get { return _privateActivatePositionProperty; }
        }

        public Vector3 ActivatePosition
        {
            get { return ActivatePositionProperty.GetValue(); }
            set { ActivatePositionProperty.SetValue(value, false); }
        }

        public Property<Vector3> StockPositionProperty
        {
            get { return _privateStockPositionProperty; }
        }

        public Vector3 StockPosition
        {
            get { return StockPositionProperty.GetValue(); }
            set { StockPositionProperty.SetValue(value, false); }
        }

        public Property<bool> UpgradeVisibleProperty
        {
            get { return _privateUpgradeVisibleProperty; }
        }

        public bool UpgradeVisible
        {
            get { return UpgradeVisibleProperty.GetValue(); }
            set { UpgradeVisibleProperty.SetValue(value, false); }
        }

        public Property<bool> FitVisibleProperty
        {
            get { return _privateFitVisibleProperty; }
        }

        public bool FitVisible
        {
            get { return FitVisibleProperty.GetValue(); }
            set { FitVisibleProperty.SetValue(value, false); }
        }

        public Property<Vector3> DragPanelPositionProperty
        {
            get { return _privateDragPanelPositionProperty; }
        }

        private Vector3 DragPanelPosition
        {
            get { return DragPanelPositionProperty.GetValue(); }
            set { DragPanelPositionProperty.SetValue(value, false); }
        }

        public readonly VariableContext<NotEnoughCurrencyPopup> NotEnoughCurrencyPopupEzVariableContext = new VariableContext<NotEnoughCurrencyPopup>(null);

        [Inject]
        public NotEnoughCurrencyPopup NotEnoughCurrencyPopup
        {
            get { return NotEnoughCurrencyPopupEzVariableContext.Value; }
            set { NotEnoughCurrencyPopupEzVariableContext.Value = value; }
        }

        public Property<int> RequiredCharacterLevelProperty
        {
            get { return _privateRequiredCharacterLevelProperty; }
        }

        /// <summary>
        /// Any value other than -1 is handed to the animation manager, which sets it later or at
        /// once depending on the armor id. For -1, the current armor id is recorded as the last one
        /// and the value is stored directly. Both paths read ArmorStore.CurrentArmor, so a current
        /// armor must exist.
        /// </summary>
        public int RequiredCharacterLevel
        {
            get { return RequiredCharacterLevelProperty.GetValue(); }
            set
            {
                if (value != -1)
                {
                    _animManager.PlayRequiredClassLevelInAnimation(ArmorStore.CurrentArmor.Id, RequiredCharacterLevelProperty, value);
                }
                else
                {
                    _animManager.LastArmorId = ArmorStore.CurrentArmor.Id;
                    RequiredCharacterLevelProperty.SetValue(value, false);
                }
            }
        }

        public Property<string> ClassNameProperty
        {
            get { return _privateClassNameProperty; }
        }

        /// <summary>
        /// The value must be non-null, because the getter's result is compared right after storing
        /// it. "necromancer" is displayed as "necro"; every other name is displayed unchanged.
        /// </summary>
        public string ClassName
        {
            get { return ClassNameProperty.GetValue(); }
            set
            {
                ClassNameProperty.SetValue(value, false);
                DisplayedClassName = (!ClassName.Equals("necromancer")) ? ClassName : "necro";
            }
        }

        public Property<string> DisplayedClassNameProperty
        {
            get { return _privateDisplayedClassNameProperty; }
        }

        public string DisplayedClassName
        {
            get { return DisplayedClassNameProperty.GetValue(); }
            set { DisplayedClassNameProperty.SetValue(value, false); }
        }

        public Property<string> LeftAnimationProperty
        {
            get { return _privateLeftAnimationProperty; }
        }

        public string LeftAnimation
        {
            get { return LeftAnimationProperty.GetValue(); }
            set { LeftAnimationProperty.SetValue(value, false); }
        }

        public Property<string> RightAnimationProperty
        {
            get { return _privateRightAnimationProperty; }
        }

        public string RightAnimation
        {
            get { return RightAnimationProperty.GetValue(); }
            set { RightAnimationProperty.SetValue(value, false); }
        }

        public Property<int> UpgradeStageProperty
        {
            get { return _privateUpgradeStageProperty; }
        }

        public int UpgradeStage
        {
            get { return UpgradeStageProperty.GetValue(); }
            set { UpgradeStageProperty.SetValue(value, false); }
        }

        /// <summary>
        /// Chooses between delayed, animated transitions and instant ones by comparing the armor id
        /// it is given with LastArmorId. When they match, the change concerns the armor already on
        /// screen, so the right-hand clip is played; when they differ, visibility is switched
        /// without a clip.
        /// </summary>
        public class AnimationManager
        {
            public Property<string> RightAnimationProperty { get; set; }
            public ExecutionFiber Fiber { get; set; }

            /// <summary>
            /// -1 until SelectOn or the RequiredCharacterLevel setter seeds it;
            /// PlayRequiredClassLevelInAnimation updates it, while the upgrade, delivery and fit
            /// paths only read it.
            /// </summary>
            public int LastArmorId { get; set; }

            public Stage CurrentStage { private get; set; }
            public Stage LastStage { private get; set; }

            /// <summary>
            /// The base for the four transition players; each keeps the fiber and the shared
            /// right-animation property it was built with.
            /// </summary>
            private abstract class IPlayer
            {
                public IPlayer(ExecutionFiber fiber, Property<string> rightAnimationProperty)
                {
                    Fiber = fiber;
                    RightAnimationProperty = rightAnimationProperty;
                }

                protected ExecutionFiber Fiber { get; set; }
                protected Property<string> RightAnimationProperty { get; set; }

                public abstract void PlayAnimation(string clipIn, string clipOut, Property<bool> property, float delayInMillisec = 0f);
            }

            private class SameArmorInPlayer : IPlayer
            {
                public SameArmorInPlayer(ExecutionFiber fiber, Property<string> rightAnimationProperty) : base(fiber, rightAnimationProperty)
                {
                }

                /// <summary>
                /// Both the visibility flag and the "in" clip are applied together inside the
                /// scheduled call, after the given delay.
                /// </summary>
                public override void PlayAnimation(string clipIn, string clipOut, Property<bool> property, float delayInMillisec = 0f)
                {
                    Fiber.Schedule(delegate
                    {
                        property.SetValue(true, false);
                        RightAnimationProperty.SetValue(clipIn, false);
                    }, delayInMillisec);
                }
            }

            private class OtherArmorInPlayer : IPlayer
            {
                public OtherArmorInPlayer(ExecutionFiber fiber, Property<string> rightAnimationProperty) : base(fiber, rightAnimationProperty)
                {
                }

                /// <summary>
                /// Applies visibility and the "in" clip at once; the delay argument is ignored.
                /// </summary>
                public override void PlayAnimation(string clipIn, string clipOut, Property<bool> property, float delayInMillisec = 0f)
                {
                    property.SetValue(true, false);
                    RightAnimationProperty.SetValue(clipIn, false);
                }
            }

            private class SameArmorOutPlayer : IPlayer
            {
                public SameArmorOutPlayer(ExecutionFiber fiber, Property<string> rightAnimationProperty) : base(fiber, rightAnimationProperty)
                {
                }

                /// <summary>
                /// Starts the "out" clip right away and clears visibility only after the delay, so
                /// the element stays visible while the clip plays.
                /// </summary>
                public override void PlayAnimation(string clipIn, string clipOut, Property<bool> property, float delayInMillisec = 0f)
                {
                    RightAnimationProperty.SetValue(clipOut, false);
                    Fiber.Schedule(delegate
                    {
                        property.SetValue(false, false);
                    }, delayInMillisec);
                }
            }

            private class OtherArmorOutPlayer : IPlayer
            {
                public OtherArmorOutPlayer(ExecutionFiber fiber, Property<string> rightAnimationProperty) : base(fiber, rightAnimationProperty)
                {
                }

                /// <summary>
                /// Hides at once with no clip.
                /// </summary>
                public override void PlayAnimation(string clipIn, string clipOut, Property<bool> property, float delayInMillisec = 0f)
                {
                    property.SetValue(false, false);
                }
            }

            /// <summary>
            /// Same-armor "in" waits 700 (passed as delayInMillisec) before showing the element; a
            /// different armor shows it immediately. LastArmorId is not changed here.
            /// </summary>
            private void PlayInAnimation(int currentArmorId, string clipIn, string clipOut, Property<bool> property)
            {
                Logger.Log("currentArmorId = " + currentArmorId + ", LastArmorId = " + LastArmorId);

                IPlayer player;

                if (currentArmorId == LastArmorId)
                {
                    player = new SameArmorInPlayer(Fiber, RightAnimationProperty);
                    player.PlayAnimation(clipIn, clipOut, property, 700f);
                    Logger.Log("Same armor In, play animation "+clipIn);
                }
                else
                {
                    player = new OtherArmorInPlayer(Fiber, RightAnimationProperty);
                    player.PlayAnimation(clipIn, clipOut, property);
                    Logger.Log("Other armor In, play animation " + clipIn);
                }
            }

            /// <summary>
            /// Same-armor "out" plays the clip and hides after a delay of 500; a different armor
            /// hides immediately. LastArmorId is not changed here either.
            /// </summary>
            public void PlayOutAnimation(int currentArmorId, string clipIn, string clipOut, Property<bool> upgradeVisibleProperty)
            {
                Logger.Log("currentArmorId = " + currentArmorId + ", LastArmorId = " + LastArmorId);

                IPlayer player;

                if (currentArmorId == LastArmorId)
                {
                    player = new SameArmorOutPlayer(Fiber, RightAnimationProperty);
                    player.PlayAnimation(clipIn, clipOut, upgradeVisibleProperty, 500f);
                    Logger.Log("Same armor Out, play animation " + clipOut);

                }
                else
                {
                    player = new OtherArmorOutPlayer(Fiber, RightAnimationProperty);
                    player.PlayAnimation(clipIn, clipOut, upgradeVisibleProperty);
                    Logger.Log("Other armor Out, play animation " + clipOut);
                }
            }

            public void PlayUpgradeInAnimation(int currentArmorId, Property<bool> upgradeVisibleProperty)
            {
                PlayInAnimation(currentArmorId,
                    "menu.righttable.upgrade.upgrade.in",
                    "menu.righttable.upgrade.upgrade.out",
                    upgradeVisibleProperty);
            }

            public void PlayUpgradeOutAnimation(int currentArmorId, Property<bool> upgradeVisibleProperty)
            {
                PlayOutAnimation(currentArmorId,
                    "menu.righttable.upgrade.upgrade.in",
                    "menu.righttable.upgrade.upgrade.out",
                    upgradeVisibleProperty);
            }

            public void PlayDeliveryInAnimation(int currentArmorId, Property<bool> deliveryVisibleProperty)
            {
                PlayInAnimation(currentArmorId,
                    "menu.righttable.upgrade.delivery.in",
                    "menu.righttable.upgrade.delivery.out",
                    deliveryVisibleProperty);
            }

            public void PlayDeliveryOutAnimation(int currentArmorId, Property<bool> deliveryVisibleProperty)
            {
                PlayOutAnimation(currentArmorId,
                    "menu.righttable.upgrade.delivery.in",
                    "menu.righttable.upgrade.delivery.out",
                    deliveryVisibleProperty);
            }

            public void PlayFitInAnimation(int currentArmorId, Property<bool> fitVisibleProperty)
            {
                PlayInAnimation(currentArmorId,
                    "menu.righttable.upgrade.fit.in",
                    "menu.righttable.upgrade.fit.out",
                    fitVisibleProperty);
            }

            public void PlayFitOutAnimation(int currentArmorId, Property<bool> fitVisibleProperty)
            {
                PlayOutAnimation(currentArmorId,
                    "menu.righttable.upgrade.fit.in",
                    "menu.righttable.upgrade.fit.out",
                    fitVisibleProperty);
            }

            /// <summary>
            /// Same armor: after 600, the level value is set and the need-class-level clip plays.
            /// Different armor: the value is set at once. Either way, this armor becomes
            /// LastArmorId, so the next call for it animates. Example: LastArmorId 5, call with id
            /// 7 sets the value instantly and makes LastArmorId 7; a second call with 7 is
            /// scheduled.
            /// </summary>
            public void PlayRequiredClassLevelInAnimation(int currentArmorId, Property<int> requiredClassLevelVisibleProperty, int val)
            {
                Logger.Log("currentArmorId = " + currentArmorId + ", LastArmorId = " + LastArmorId);

                if (currentArmorId == LastArmorId)
                {
                    Fiber.Schedule(delegate
                    {
                        requiredClassLevelVisibleProperty.SetValue(val, false);
                        RightAnimationProperty.SetValue("menu.righttable.upgrade.needclasslevel.in", false);
                        Logger.Log("Play animation");
                    }, 600f);
                }
                else
                {
                    requiredClassLevelVisibleProperty.SetValue(val, false);
                    Logger.Log("Immediately visible");
                }

                LastArmorId = currentArmorId;

                CurrentStage = Stage.RequiredClassLevel;
                LastStage = CurrentStage;
            }

            public enum Stage
            {
                Upgrade,
                Delivery,
                Fit,
                RequiredClassLevel
            }
        }
    }
}
