/*
 * Drives a hero selection screen. It keeps EZData bound properties for panel positions,
 * description, class text, attack type and stock, plus a collection of HeroContext items.
 * ChangeHero only records a pending hero; Update applies it through SelectHero once 0.2 seconds
 * have passed since the last Move call, and it also ticks the two side-panel jumpers while the
 * screen is visible. SelectHero stores the hero in the hero store, fills the bound values and
 * raises the selection events. Hiding the screen commits the choice: an unlocked hero is sent to
 * the server, and a locked one makes the list return to the last unlocked hero. Initialize reads
 * injected members, so it must run after injection, and Dispose removes the handlers that the
 * constructor and Initialize add.
 */
using EZData;
using QuaneRel;
using QuaneRel.Client;
using QuaneRel.Db.Model.Entities;
using Ninject;
using SimpleLogger;
using System;
using UnityClient;
using UnityClient.Common;
using UnityClient.Flush;
using UnityClient.Heroes;
using UnityClient.Store;
using UnityEngine;
using Logger = SimpleLogger.Logger;

[Obsolete("Use HeroesScreenContext istead")]
public class HeroSelectorContext : Context, IInitializable, IDisposable, INotifiable, IFlushable
{
    private readonly EZData.Property<bool> _privateVisibleProperty;
    private readonly EZData.Property<Vector3> _privatePositionProperty;
    private readonly EZData.Property<string> _privateDescriptionProperty;
    private readonly EZData.Property<Vector3> _privateFooterPosProperty;
    private readonly EZData.Property<Vector3> _privateStockPositionProperty;
    private readonly EZData.Property<Vector3> _privateActivatePositionProperty;
    private readonly EZData.Property<string> _privateAttackTypeProperty;
    private readonly EZData.Property<bool> _privateActiveProperty;
    private readonly EZData.Collection<HeroContext> _privateHeroes;
    private readonly EZData.Property<string> _privateHeroClassProperty;
    /// <summary>
    /// Realtime of the last Move call. It starts at -1, so a pending change made before any Move
    /// passes the 0.2 second check on the next Update.
    /// </summary>
    private float selectedTime;
    private readonly EZData.Property<bool> _privateSelectedHeroPlayableProperty;
    public readonly VariableContext<StockContext> StockEzVariableContext;
    private readonly EZData.Property<string> _privateLeftAnimationProperty;
    private readonly EZData.Property<int> _privateNotificationsProperty;
    private readonly INetworkManager _networkManager;
    private readonly IHeroStore _heroStore;
    private readonly IdleHeroVisibilityManager _visibilityManager;
    private readonly PopupJumper _popupJumperLeft;
    private readonly PopupJumper _popupJumperRight;
    /// <summary>
    /// Hero applied by SelectHero; the hide handler commits it and the bound stock is reloaded from
    /// it.
    /// </summary>
    private IdleHero _selectedHero;
    /// <summary>
    /// Set only by SelectHero for unlocked heroes; hiding the screen returns the list to this hero
    /// when the applied hero is locked.
    /// </summary>
    private IdleHero _lastUnlockedHero;
    /// <summary>
    /// True while selectedHero waits for Update to apply it.
    /// </summary>
    private bool changeHero;
    /// <summary>
    /// Pending hero recorded by ChangeHero; this is separate from _selectedHero, which holds the
    /// hero already applied.
    /// </summary>
    private IdleHero selectedHero;
    private bool _panelsHidden;

    public EZData.Property<bool> VisibleProperty
    {
        get
        {
            return this._privateVisibleProperty;
        }
    }

    public bool Visible
    {
        get
        {
            return this.VisibleProperty.GetValue();
        }
        set
        {
            this.VisibleProperty.SetValue(value, false);
        }
    }

    public EZData.Property<Vector3> PositionProperty
    {
        get
        {
            return this._privatePositionProperty;
        }
    }

    public Vector3 Position
    {
        get
        {
            return this.PositionProperty.GetValue();
        }
        set
        {
            this.PositionProperty.SetValue(value, false);
        }
    }

    public EZData.Property<string> DescriptionProperty
    {
        get
        {
            return this._privateDescriptionProperty;
        }
    }

    public string Description
    {
        get
        {
            return this.DescriptionProperty.GetValue();
        }
        set
        {
            this.DescriptionProperty.SetValue(value, false);
        }
    }

    public EZData.Property<Vector3> FooterPosProperty
    {
        get
        {
            return this._privateFooterPosProperty;
        }
    }

    public Vector3 FooterPos
    {
        get
        {
            return this.FooterPosProperty.GetValue();
        }
        set
        {
            this.FooterPosProperty.SetValue(value, false);
        }
    }

    public EZData.Property<Vector3> StockPositionProperty
    {
        get
        {
            return this._privateStockPositionProperty;
        }
    }

    public Vector3 StockPosition
    {
        get
        {
            return this.StockPositionProperty.GetValue();
        }
        set
        {
            this.StockPositionProperty.SetValue(value, false);
        }
    }

    public EZData.Property<Vector3> ActivatePositionProperty
    {
        get
        {
            return this._privateActivatePositionProperty;
        }
    }

    public Vector3 ActivatePosition
    {
        get
        {
            return this.ActivatePositionProperty.GetValue();
        }
        set
        {
            this.ActivatePositionProperty.SetValue(value, false);
        }
    }

    public EZData.Property<string> AttackTypeProperty
    {
        get
        {
            return this._privateAttackTypeProperty;
        }
    }

    public string AttackType
    {
        get
        {
            return this.AttackTypeProperty.GetValue();
        }
        set
        {
            this.AttackTypeProperty.SetValue(value, false);
        }
    }

    public EZData.Property<bool> ActiveProperty
    {
        get
        {
            return this._privateActiveProperty;
        }
    }

    private bool Active
    {
        get
        {
            return this.ActiveProperty.GetValue();
        }
        set
        {
            this.ActiveProperty.SetValue(value, false);
        }
    }

    public HeroSelectorContext(INetworkManager networkManager, IHeroStore heroStore, IdleHeroVisibilityManager visibilityManager, [Named("Left")] PopupJumper popupJumperLeft, [Named("Right")] PopupJumper popupJumperRight)
    {
        this._privateVisibleProperty = new EZData.Property<bool>();
        this._privatePositionProperty = new EZData.Property<Vector3>();
        this._privateDescriptionProperty = new EZData.Property<string>();
        this._privateFooterPosProperty = new EZData.Property<Vector3>();
        this._privateStockPositionProperty = new EZData.Property<Vector3>();
        this._privateActivatePositionProperty = new EZData.Property<Vector3>();
        this._privateAttackTypeProperty = new EZData.Property<string>();
        this._privateActiveProperty = new EZData.Property<bool>();
        this._privateHeroes = new EZData.Collection<HeroContext>();
        this._privateHeroClassProperty = new EZData.Property<string>();
        this.selectedTime = -1f;
        this._privateSelectedHeroPlayableProperty = new EZData.Property<bool>();
        this.StockEzVariableContext = new VariableContext<StockContext>((StockContext) null);
        this._privateLeftAnimationProperty = new EZData.Property<string>();
        this._privateNotificationsProperty = new EZData.Property<int>();
        this._networkManager = networkManager;
        this._heroStore = heroStore;
        this._visibilityManager = visibilityManager;
        this._popupJumperLeft = popupJumperLeft;
        this._popupJumperRight = popupJumperRight;
        // Both jumpers get the same delay so the two side panels move in step.
        float jumperDelay = 500f;
        this._popupJumperLeft.Delay = jumperDelay;
        this._popupJumperRight.Delay = jumperDelay;
        // Changing Active sets Visible, which fires the second handler. Activating the screen
        // therefore also runs the show branch of visibleProperty_OnChange.
        this.ActiveProperty.OnChange += new NotifyPropertyChanged(this.activeProperty_OnChange);
        this.VisibleProperty.OnChange += new NotifyPropertyChanged(this.visibleProperty_OnChange);
    }

    /// <summary>
    /// On activation it centers the list on the selected item's game object, which requires a
    /// selected item with a CenterOnClick component, then shows the screen at the origin.
    /// Deactivation only hides the screen and leaves the commit work to the Visible handler.
    /// </summary>
    private void activeProperty_OnChange()
    {
        if (this.Active)
        {
            this.Heroes.SelectedItem.BindedGameObject.GetComponent<CenterOnClick>().Center();
            this.Visible = true;
            this.Position = Vector3.zero;
        }
        else
            this.Visible = false;
    }

    private void visibleProperty_OnChange()
    {
        // On hide, the notification pass runs first so counts are refreshed before the choice is
        // committed.
        if (!this.Visible)
        {
            this.NotifyHandler.Notify((INotifiable) this);
            if (this._selectedHero.Unlocked)
            {
                this._selectedHero.ReloadCharacter();
                // The reply arrives later through OnReceived, and the lambda reads _selectedHero
                // at that time. If the selection changed in between, the name in the error log is
                // the newer hero's.
                this._networkManager.Client.MasterService.SelectCharacter(this._selectedHero.Character).OnReceived += res =>
            {
                if (res.Result)
                    this.NotifyHandler.Notify("ArmorUpgrader");
                else
                    Logger.Log(SimpleLogger.Logger.Level.Error, "Cannot select " + this._selectedHero.Name + " (E4401)", false);
            };
                // The delegate is copied to a local before the null check so a handler removed in
                // between cannot leave a null call. OnAnyHeroSelected is raised here only for an
                // unlocked hero.
                Action<IdleHero> onAnyHeroSelectedEventHandler = this.OnAnyHeroSelected;
                if (onAnyHeroSelectedEventHandler == null)
                    return;
                onAnyHeroSelectedEventHandler(this._selectedHero);
            }
            else
            {
                // Both the collection's selection and the item's own Select are updated so the
                // list and the item agree.
                this.Heroes.SelectItem(this._lastUnlockedHero.Index);
                this.Heroes.GetItem(this._lastUnlockedHero.Index).Select();
            }
        }
        else
        {
            if (this._selectedHero == null)
                return;
            // On show, only the stock is refreshed; nothing happens before any hero has been
            // applied.
            this.ReloadSelectedHeroStock(this._selectedHero);
        }
    }

    [Inject]
    public HeroUnlockerContext HeroUnlocker { get; set; }

    [Inject]
    public FlushHandler FlushHandler { get; set; }

    /// <summary>
    /// Wires the jumpers to this context. The left jumper follows StockPosition and the right
    /// follows ActivatePosition; both share VisibleProperty, so hiding the screen hides both. The
    /// right jumper's animation comes from HeroUnlocker. Qualifier is set before the context
    /// registers with NotifyHandler.
    /// </summary>
    public void Initialize()
    {
        this._popupJumperLeft.PositionProperty = this.StockPositionProperty;
        this._popupJumperRight.PositionProperty = this.ActivatePositionProperty;
        this._popupJumperLeft.VisibleProperty = this.VisibleProperty;
        this._popupJumperRight.VisibleProperty = this.VisibleProperty;
        this._popupJumperLeft.AnimationProperty = this.LeftAnimationProperty;
        this._popupJumperRight.AnimationProperty = this.HeroUnlocker.RightAnimationProperty;
        this.FlushHandler.AddFlushable(this);
        this.Qualifier = "HeroSelector";
        this.NotifyHandler.Add(this);
        this._networkManager.Client.OnStateChangedHandler += new EventHandler<ValueChangedEventArgs<ClientState>>(this.StateChanged);
    }

    public void Update()
    {
        // Acts as a debounce. For example, Move at 10.0 and ChangeHero at 10.1: an Update at 10.15
        // sees 0.15, which is not above 0.2, and waits; an Update at 10.25 sees 0.25 and applies
        // the hero. Each further Move pushes the change back again. The flag is cleared before
        // SelectHero runs.
        if (this.changeHero && Time.realtimeSinceStartup - this.selectedTime > 0.2f)
        {
            this.changeHero = false;
            this.SelectHero(this.selectedHero);
        }
        if (!this.Visible)
            return;
        this._popupJumperLeft.Update();
        this._popupJumperRight.Update();
    }

    public IdleHero CurrentHero
    {
        get
        {
            return this._selectedHero;
        }
    }

    /// <summary>
    /// Requires a hero to have been applied, because _selectedHero is null until SelectHero has
    /// run.
    /// </summary>
    public Character SelectedCharacter
    {
        get
        {
            return this._selectedHero.Character;
        }
    }

    public int AddHero(HeroContext heroContext)
    {
        return this.Heroes.Add(heroContext);
    }

    public EZData.Collection<HeroContext> Heroes
    {
        get
        {
            return this._privateHeroes;
        }
    }

    public event Action<IdleHero> OnHeroSelected;

    public event Action<IdleHero> OnAnyHeroSelected;

    [Inject]
    public HeaderContext HeaderContext { get; set; }

    public EZData.Property<string> HeroClassProperty
    {
        get
        {
            return this._privateHeroClassProperty;
        }
    }

    public string HeroClass
    {
        get
        {
            return this.HeroClassProperty.GetValue();
        }
        set
        {
            this.HeroClassProperty.SetValue(value, false);
        }
    }

    public void Move()
    {
        this.selectedTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Compares by Index with the pending hero, not the applied one, and only marks the change;
    /// Update performs it later.
    /// </summary>
    public void ChangeHero(IdleHero hero)
    {
        if (this.selectedHero != null && hero.Index == this.selectedHero.Index)
            return;
        this.selectedHero = hero;
        this.changeHero = true;
    }

    /// <summary>
    /// A null hero is ignored. The hero store is updated for every hero, locked or not, and
    /// HeroClass becomes the name followed by "'s" and a line break.
    /// </summary>
    public void SelectHero(IdleHero hero)
    {
        if (hero == null)
            return;
        this._heroStore.SetCurrentHero(hero);
        this.HeroClass = hero.Name + "'s\n";
        if (hero.Unlocked)
            this._lastUnlockedHero = hero;
        if (hero.Unlocked)
        {
            this.Heroes.SelectItem(hero.Index);
            // The localization key is built from the upper-cased name; "Warrior" gives
            // "HERO_WARRIOR_DESCRIPTION".
            this.Description = Language.Get("HERO_" + hero.Name.ToUpper() + "_DESCRIPTION", "localization");
            this.ReloadSelectedHeroStock(hero);
            Logger.Log("Current stock = " + hero.CurrentStock, false);
            this.SelectedHeroPlayable = hero.IsPlayable;
            // OnHeroSelected is raised inside UpdateHeroInfoWhenSelectedAndPlayable before
            // _selectedHero is reassigned below. Its handlers receive the new hero as the argument
            // while CurrentHero still returns the previous one.
            if (hero.IsPlayable)
                this.UpdateHeroInfoWhenSelectedAndPlayable(hero);
            this._selectedHero = hero;
            // "Melee" when the hero's class is melee, otherwise "Range".
            this.AttackType = !this._selectedHero.Character.PublicInfo.Class.Melee ? "Range" : "Melee";
            // When the user has no selected character on the server, a hero named "Warrior" is
            // sent as the selection; the reply is not awaited here.
            if (this._networkManager.Client.User.DbEntity.SelectedCharacter == null)
            {
                if (hero.Name.Equals("Warrior"))
                    this._networkManager.Client.MasterService.SelectCharacter(hero.Character);
            }
        }
        else
        {
            // A locked hero is shown with its description and stock, but it is marked unplayable,
            // gets no server call and does not become the last unlocked hero.
            this.Heroes.SelectItem(hero.Index);
            this.Description = Language.Get("HERO_" + hero.Name.ToUpper() + "_DESCRIPTION", "localization");
            this.ReloadSelectedHeroStock(hero);
            Logger.Log("Current stock = " + hero.CurrentStock, false);
            this._selectedHero = hero;
            this.SelectedHeroPlayable = false;
            this.AttackType = !this._selectedHero.Character.PublicInfo.Class.Melee ? "Range" : "Melee";
        }
        // OnAnyHeroSelected is raised for both locked and unlocked heroes.
        Action<IdleHero> anyHeroSelectedEventHandler = this.OnAnyHeroSelected;
        if (anyHeroSelectedEventHandler == null)
            return;
        anyHeroSelectedEventHandler(this._selectedHero);
    }

    /// <summary>
    /// Sets the repository's current hero and reloads the character before raising OnHeroSelected,
    /// so handlers see fresh character data. It then logs the class name and id.
    /// </summary>
    private void UpdateHeroInfoWhenSelectedAndPlayable(IdleHero hero)
    {
        EntitiesRepository.Instance.CurrentHero = hero;
        hero.ReloadCharacter();
        Action<IdleHero> heroSelectedEventHandler = this.OnHeroSelected;
        if (heroSelectedEventHandler != null)
            heroSelectedEventHandler(hero);
        Logger.Log(string.Concat(new object[4]
    {
      "Select hero ",
      hero.Character.PublicInfo.Class.Name,
      ", id = ",
      hero.Character.PublicInfo.ClassId
    }), false);
    }

    private void ReloadSelectedHeroStock(IdleHero hero)
    {
        // Fills the injected StockContext from the hero's stock values, passing CurrentStock in
        // the first two slots.
        this.CurrentStock.SetData(hero.CurrentStock, hero.CurrentStock, hero.BaseStock, hero.MaxStock, 0.0f);
    }

    [Inject]
    public MenuContext MenuContext { get; set; }

    /// <summary>
    /// Each touch while visible flips between hiding both side panels together with the header and
    /// footer, and bringing all of them back. _panelsHidden keeps its value while the screen is hidden,
    /// so the next touch continues from the last state.
    /// </summary>
    public void TouchPanel()
    {
        if (!this.Visible)
            return;
        this._panelsHidden = !this._panelsHidden;
        if (this._panelsHidden)
        {
            this.MenuContext.HideFooterAndHeader();
            this._popupJumperLeft.DoHide(true, "menu.lefttable.out");
            this._popupJumperRight.DoHide(true, "menu.righttable.out");
        }
        else
        {
            this.MenuContext.ShowFooterAndHeader();
            this._popupJumperLeft.DoMove("menu.lefttable.in");
            this._popupJumperRight.DoMove("menu.righttable.in");
        }
    }

    /// <summary>
    /// Unlocks and reloads the applied hero rather than the argument; only the playable flag is
    /// read from the argument. It raises OnHeroSelected through
    /// UpdateHeroInfoWhenSelectedAndPlayable, then notifies so the counts are recomputed.
    /// </summary>
    private void hero_OnHeroUnlocked(IdleHero hero)
    {
        this._selectedHero.Unlock();
        this._selectedHero.ReloadCharacter();
        this.UpdateHeroInfoWhenSelectedAndPlayable(this._selectedHero);
        this.SelectedHeroPlayable = hero.IsPlayable;
        this.NotifyHandler.Notify((INotifiable) this);
        Logger.Log("Hero has been purchased", false);
    }

    [Inject]
    public ILoginPopup LoginPopup { get; set; }

    public EZData.Property<bool> SelectedHeroPlayableProperty
    {
        get
        {
            return this._privateSelectedHeroPlayableProperty;
        }
    }

    public bool SelectedHeroPlayable
    {
        get
        {
            return this.SelectedHeroPlayableProperty.GetValue();
        }
        set
        {
            this.SelectedHeroPlayableProperty.SetValue(value, false);
        }
    }

    /// <summary>
    /// The injected StockContext is kept inside StockEzVariableContext, so bindings through that
    /// variable context follow a replacement.
    /// </summary>
    [Inject]
    public StockContext CurrentStock
    {
        get
        {
            return this.StockEzVariableContext.Value;
        }
        set
        {
            this.StockEzVariableContext.Value = value;
        }
    }

    public EZData.Property<string> LeftAnimationProperty
    {
        get
        {
            return this._privateLeftAnimationProperty;
        }
    }

    public string LeftAnimation
    {
        get
        {
            return this.LeftAnimationProperty.GetValue();
        }
        set
        {
            this.LeftAnimationProperty.SetValue(value, false);
        }
    }

    [Inject]
    public NotifyHandler NotifyHandler { get; set; }

    public EZData.Property<int> NotificationsProperty
    {
        get
        {
            return this._privateNotificationsProperty;
        }
    }

    public int Notifications
    {
        get
        {
            return this.NotificationsProperty.GetValue();
        }
        set
        {
            this.NotificationsProperty.SetValue(value, false);
        }
    }

    /// <summary>
    /// Counts heroes that have at least one notification, not the total. For example, heroes with
    /// 2, 0 and 5 notifications give 2. Each HeroContext is refreshed before it is counted, and the
    /// count is reset first.
    /// </summary>
    public void CheckNotification()
    {
        this.Notifications = 0;
        foreach (HeroContext current in this.Heroes.Items)
        {
            current.CheckNotification();
            this.Notifications = this.Notifications + (current.Notifications <= 0 ? 0 : 1);
        }
        Logger.Log("HeroSelector recieved Notify: Notifications = " + this.Notifications, false);
    }

    public string Qualifier { get; set; }

    private void StateChanged(object sender, ValueChangedEventArgs<ClientState> e)
    {
        // Only a change to Authenticated triggers a notification refresh; other state changes are
        // ignored.
        if (e.Value != ClientState.Authenticated)
            return;
        Logger.Log("notifyeng!", false);
        this.NotifyHandler.Notify((INotifiable)this);
    }

    /// <summary>
    /// Empties the hero list and drops the injected HeroUnlocker, MenuContext and NotifyHandler.
    /// Event subscriptions stay in place; only Dispose removes them.
    /// </summary>
    public void Flush()
    {
        this.Heroes.Clear();
        this.HeroUnlocker = null;
        this.MenuContext = null;
        this.NotifyHandler = null;
    }

    /// <summary>
    /// A new delegate built from the same target and method compares equal to the one added, so
    /// each -= removes the handler added in the constructor or in Initialize.
    /// </summary>
    public void Dispose()
    {
        this.ActiveProperty.OnChange -= new NotifyPropertyChanged(this.activeProperty_OnChange);
        this.VisibleProperty.OnChange -= new NotifyPropertyChanged(this.visibleProperty_OnChange);
        this._networkManager.Client.OnStateChangedHandler -= new EventHandler<ValueChangedEventArgs<ClientState>>(this.StateChanged);
    }
}
