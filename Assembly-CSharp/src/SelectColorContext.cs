/*
 * Runs the hero colour-preset panel: AddPreset fills a card collection indexed by preset id, the
 * HeroSelector event supplies the hero, and showing the panel centres and previews the card for
 * the hero's current preset. SelectColorPreset sets the price, the currency flag and whether the
 * chosen preset is the hero's current one. Activate buys it through VirtualPurchaser, and a
 * completed purchase reloads the character and refreshes the remaining-time text and slider.
 * Initialize uses the injected HeroSelector, FlushHandler and Timer, so it must run after
 * injection. It registers the handlers that Dispose removes and binds the right PopupJumper to
 * this context's position, visibility and animation properties.
 */
using System;
using System.Collections.Generic;
using EZData;
using QuaneRel.Client.Purchases;
using QuaneRel.Client.Purchases.Adapters;
using QuaneRel.Client.Purchases.Products;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.UI.Menu.Heroes;
using Ninject;
using Ninject.Modules;
using UnityClient;
using UnityClient.Common;
using UnityClient.Flush;
using UnityClient.Purchases;
using UnityEngine;
using UnityClient.Heroes;

public class SelectColorContext : Context, IInitializable, IDisposable, IFlushable
{
    /// <summary>
    /// Used only to reach the client's static colour-preset data, both for the purchase and for the
    /// duration in RefreshTimeRemains.
    /// </summary>
    private readonly INetworkManager _networkManager;
    /// <summary>
    /// Purchase results come back through its completed and failed events, which are wired in
    /// Initialize.
    /// </summary>
    private readonly VirtualPurchaser _purchaser;

    /// <summary>
    /// Found once, the first time the panel becomes visible; SelectColorPreset calls CenterOn on
    /// it, so selecting a preset needs the panel to have been shown once.
    /// </summary>
    private UICenterOnChild centerer;

    /// <summary>
    /// It animates the right table in and out and is bound to this context's properties in
    /// Initialize.
    /// </summary>
    private readonly PopupJumper _popupJumperRight;

    [Inject]
    public HeroesGridContext HeroSelector { get; set; }

    [Inject]
    public FlushHandler FlushHandler { get; set; }

    /// <summary>
    /// Guards the one-time centerer lookup.
    /// </summary>
    private bool init;

    /// <summary>
    /// Set by the hero-selected event; the visibility, selection, purchase and timer code all
    /// dereference it, so a hero must be selected first.
    /// </summary>
    private UnityClient.Heroes.IdleHero _selectedHero;

    /// <summary>
    /// Maps a preset Id to its position in the card collection; AddPreset fills it and Flush clears
    /// it.
    /// </summary>
    private Dictionary<int, int> Index = new Dictionary<int, int>();

    private readonly Property<int> _privatePriceProperty = new Property<int>();
    private readonly Property<bool> _privateGemProperty = new Property<bool>();
    private readonly Property<bool> _privateRightActivationProperty = new Property<bool>();
    private readonly Property<bool> _privateRightVisibleProperty = new Property<bool>();
    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
    private readonly Collection<ColorPresetContext> _privateColorPresets = new Collection<ColorPresetContext>();
    private readonly Property<Vector3> _privateActivatePositionProperty = new Property<Vector3>();
    private readonly Property<bool> _privateActivatedProperty = new Property<bool>();
    private readonly Property<string> _privateTimeRemainsProperty = new Property<string>();
    private readonly Property<float> _privateSliderValueProperty = new Property<float>();
    /// <summary>
    /// Backing store for the Timer property.
    /// </summary>
    public readonly VariableContext<ITimer> TimerEzVariableContext = new VariableContext<ITimer>(null);
    private readonly Property<bool> _privateActiveProperty = new Property<bool>();
    private readonly Property<string> _privateRightAnimationProperty = new Property<string>();

    /// <summary>
    /// Active and RightActivation changes are hooked here, before Initialize, so the right table
    /// reacts to them from construction on; Dispose unhooks both.
    /// </summary>
    public SelectColorContext(INetworkManager networkManager, VirtualPurchaser purchaser, [Named("Left")] PopupJumper popupJumperLeft, [Named("Right")] PopupJumper popupJumperRight)
    {
        _networkManager = networkManager;
        _purchaser = purchaser;

        float moveDuration = 500;

        _popupJumperRight = popupJumperRight;
        _popupJumperRight.Delay = moveDuration;

        ActiveProperty.OnChange += activeProperty_OnChange;
        RightActivationProperty.OnChange += rightActivationProperty_OnChange;
    }

    /// <summary>
    /// Turning Active on only raises Visible, which runs visibleProperty_OnChange; turning it off
    /// hides the right table with the "menu.righttable.out" animation but leaves Visible unchanged.
    /// </summary>
    private void activeProperty_OnChange()
    {
        if (Active == true)
        {
            Visible = true;
        }
        else
        {
            _popupJumperRight.DoHide(false, "menu.righttable.out");
            
        }
    }

    /// <summary>
    /// SelectColorPreset opens the right table by setting RightActivation, and RefreshTimeRemains
    /// closes it when the preset id is 0.
    /// </summary>
    private void rightActivationProperty_OnChange()
    {
        if (RightActivation)
        {
            _popupJumperRight.DoMove("menu.righttable.in");
        }
        else
        {
            _popupJumperRight.DoHide(true, "menu.righttable.out");
        }
    }

    /// <summary>
    /// The position returned by Add is stored per Id, so for a first preset with Id 7, Index[7] is
    /// 0; a repeated Id makes Dictionary.Add throw after the card is already in the collection.
    /// </summary>
    public void AddPreset(CharacterColorPreset preset)
    {
        int index = _privateColorPresets.Add(new ColorPresetContext(preset, this));
        Index.Add(preset.Id, index);
    }

    /// <summary>
    /// Timer.OnElapsed calls RefreshTimeRemains, which restarts the timer, so once started the
    /// remaining time is refreshed about every minute.
    /// </summary>
    public void Initialize()
    {
        FlushHandler.AddFlushable(this);

        HeroSelector.OnHeroSelected += heroSelectorContext_OnHeroSelected;
        _purchaser.OnPurchaseCompleted += purchaser_OnPurchaseCompleted;
        _purchaser.OnPurchaseFailed += purchaser_OnPurchaseFailed;

        VisibleProperty.OnChange += visibleProperty_OnChange;

        _popupJumperRight.PositionProperty = ActivatePositionProperty;
        _popupJumperRight.VisibleProperty = VisibleProperty;
        _popupJumperRight.AnimationProperty = RightAnimationProperty;

        Timer.OnElapsed += RefreshTimeRemains;
    }

    /// <summary>
    /// On show: moves the right table in with no animation name, reads the hero's preset id (null
    /// counts as 0) and selects that card. Index must therefore hold that id, including 0 when the
    /// hero has none. On hide: re-applies the hero's own preset so that a previewed preset does not
    /// stay on the hero view.
    /// </summary>
    private void visibleProperty_OnChange()
    {
        if (Visible)
        {
            _popupJumperRight.DoMove(string.Empty);

            if (init == false)
            {
                init = true;
                // GameObject.Find only finds active objects, so the named panel must be active in
                // the scene at this point.
                centerer = GameObject.Find("Panel - Select Color").GetComponentInChildren<UICenterOnChild>();
            }

            int? colorId = _selectedHero.Character.PublicInfo.GetColorPresetId();

            if (colorId.HasValue)
            {
                this.colorId = colorId.Value;
            }
            else
            {
                this.colorId = 0;
            }

            ColorPresetContext presetContext = _privateColorPresets.GetItem(Index[this.colorId]);
            SelectColorPreset(presetContext.Preset);

            Timer.EnableStringReloading = false;
        }
        else
        {
            int? colorId = _selectedHero.Character.PublicInfo.GetColorPresetId();

            this.colorId = colorId.HasValue ? colorId.Value : 0;

            _selectedHero.View.SetPreset(this.colorId, _selectedHero.Character.PublicInfo.Class.Name.ToLower());
        }


    }

    /// <summary>
    /// Stores the hero, applies its current preset (0 when it has none) and passes the lower-cased
    /// class name to every card.
    /// </summary>
    private void heroSelectorContext_OnHeroSelected(IdleHero hero)
    {
        _selectedHero = hero;

        int? colorId = _selectedHero.Character.PublicInfo.GetColorPresetId();

        this.colorId = colorId.HasValue ? colorId.Value : 0;

        string characterClassName = _selectedHero.Character.PublicInfo.Class.Name.ToLower();
        _selectedHero.View.SetPreset(this.colorId, characterClassName);

        for (int i = 0, n = ColorPresets.Count; i < n; i++)
        {
            ColorPresetContext preset = ColorPresets.GetItem(i);
            preset.OnHeroSelected(characterClassName);
        }
    }

    /// <summary>
    /// Reloads both the HeroSelector's current hero and the stored selection, then marks the preset
    /// active and refreshes the time text.
    /// </summary>
    private void purchaser_OnPurchaseCompleted(ITransaction tr)
    {
        HeroSelector.CurrentHero.ReloadCharacter();
        _selectedHero.ReloadCharacter();

        Activated = true;
        RefreshTimeRemains();

        SimpleLogger.Logger.Log();
    }

    private void purchaser_OnPurchaseFailed(ITransaction tr)
    {
        SimpleLogger.Logger.Log();
    }

    /// <summary>
    /// Buys the preset whose id is in colorId, that is the one last selected or read from the hero,
    /// looked up in static data by that id.
    /// </summary>
    public void Activate()
    {
        _purchaser.Purchase<IProduct>(new CharacterColorAdapter(_selectedHero.Character, _networkManager.Client.StaticData.CharacterColorPresets[colorId]));

        SimpleLogger.Logger.Log();
    }

    [Inject]
    public MenuContext MenuContext { get; set; }

    /// <summary>
    /// Acts only while the panel is visible: each touch flips _panelsHidden, which either hides the
    /// menu footer, header and right table or shows them again.
    /// </summary>
    public void TouchPanel()
    {

        if (Visible)
        {
            _panelsHidden = !_panelsHidden;
            if (_panelsHidden)
            {
                //Hide footer and head
                MenuContext.HideFooterAndHeader();
                _popupJumperRight.DoHide(true, "menu.righttable.out");
            }
            else
            {
                //Show footer and head
                MenuContext.ShowFooterAndHeader();
                _popupJumperRight.DoMove("menu.righttable.in");
            }
        }
    }

    /// <summary>
    /// Holds -1 until a hero or a preset sets it; 0 stands for a hero with no preset id, because
    /// every read of GetColorPresetId maps null to 0.
    /// </summary>
    int colorId = -1;

    /// <summary>
    /// Centres the card and previews the preset on the hero, then prices it. A positive CoinsPrice
    /// wins with Gem false; otherwise GoldPrice is used with Gem true. So CoinsPrice 0 and
    /// GoldPrice 50 give Price 50 and Gem true.
    /// </summary>
    public void SelectColorPreset(CharacterColorPreset preset)
    {
        colorId = preset.Id;
        centerer.CenterOn(_privateColorPresets.GetItem(Index[colorId]).BindedGameObject.transform);
        _selectedHero.View.SetPreset(colorId, _selectedHero.Character.PublicInfo.Class.Name.ToLower());

        if (preset.CoinsPrice > 0)
        {
            Price = preset.CoinsPrice;
            Gem = false;
        }
        else
        {
            Price = preset.GoldPrice;
            Gem = true;
        }

        RightActivation = true;
        // True only when this preset is the hero's current one, with no id counting as 0; if so
        // the remaining time is refreshed, otherwise RightVisible is set.
        Activated = colorId == (_selectedHero.Character.PublicInfo.GetColorPresetId() ?? 0);
        if (Activated)
        {
            RefreshTimeRemains();
        }
        else
        {
            RightVisible = true;
        }


    }

    /// <summary>
    /// Restarts Timer for one minute; its OnElapsed handler calls RefreshTimeRemains, which calls
    /// this again, so the cycle repeats.
    /// </summary>
    public void RefreshTimer()
    {
        Timer.Run(new TimeSpan(0, 1, 0));
    }

    /// <summary>
    /// Always restarts the timer first. With colorId 0 the right table is closed and nothing else
    /// changes. With no ColorEndAt, the text and slider keep their old values.
    /// </summary>
    public void RefreshTimeRemains()
    {
        RefreshTimer();

        if (colorId == 0)
        {
            RightActivation = false;
            return;
        }

        DateTime? endTime = _selectedHero.Character.PublicInfo.ColorEndAt;


        if (!endTime.HasValue)
        {
            return;
        }

        TimeSpan span = endTime.Value - DateTime.Now;
        if (span < TimeSpan.Zero)
        {
            span = TimeSpan.Zero;
        }

        // The span is shown as total hours and minutes. For example, 26h 5m shows as "26h 05m".
        // A passed end time shows as zero.
        TimeRemains = string.Format("{0:00}h {1:00}m", (int)span.TotalHours, span.Minutes);

        // The slider value is whole hours left divided by DurationHours: 26h 40m left of 48 gives
        // 26/48, about 0.54, and less than one hour left gives 0.
        var maxMinutes = _networkManager.Client.StaticData.CharacterColorPresets[colorId].DurationHours;

        var leftHours = (int)span.TotalHours;

        Debug.Log(string.Format("maxMinutes: {0}, leftHours: {1} span: {2}", maxMinutes, leftHours, span));

        SliderValue = (float) leftHours/ (float) maxMinutes;
    }

    /// <summary>
    /// Registered with FlushHandler in Initialize.
    /// </summary>
    public void Flush()
    {
        // Icons are cleared before the collection is emptied, so the preset cards drop their
        // icons. Index is cleared too, so presets can be added again.
        foreach (ColorPresetContext colorPreset in ColorPresets.Items)
        {
            colorPreset.Icon = null;
        }

        ColorPresets.Clear();
        Index.Clear();
    }

    /// <summary>
    /// Removes all six handlers added by the constructor and Initialize; the jumper property
    /// bindings stay in place.
    /// </summary>
    public void Dispose()
    {
        ActiveProperty.OnChange -= activeProperty_OnChange;
        RightActivationProperty.OnChange -= rightActivationProperty_OnChange;

        HeroSelector.OnHeroSelected -= heroSelectorContext_OnHeroSelected;
        _purchaser.OnPurchaseCompleted -= purchaser_OnPurchaseCompleted;
        _purchaser.OnPurchaseFailed -= purchaser_OnPurchaseFailed;

        VisibleProperty.OnChange -= visibleProperty_OnChange;

        Timer.OnElapsed -= RefreshTimeRemains;
    }

    #region Price

    /// <summary>
    /// Each bound value in these regions has a read-only Property&lt;T&gt; for bindings and a
    /// wrapper that reads it with GetValue and writes it with SetValue(value, false).
    /// </summary>
    public Property<int> PriceProperty
    {
        get { return _privatePriceProperty; }
    }

    public int Price
    {
        get { return PriceProperty.GetValue(); }
        set { PriceProperty.SetValue(value, false); }
    }

    #endregion

    #region Gem

    public Property<bool> GemProperty
    {
        get { return _privateGemProperty; }
    }

    public bool Gem
    {
        get { return GemProperty.GetValue(); }
        set { GemProperty.SetValue(value, false); }
    }

    #endregion

    #region RightActivation

    public Property<bool> RightActivationProperty
    {
        get { return _privateRightActivationProperty; }
    }

    public bool RightActivation
    {
        get { return RightActivationProperty.GetValue(); }
        set { RightActivationProperty.SetValue(value, false); }
    }

    #endregion

    #region RightVisible

    public Property<bool> RightVisibleProperty
    {
        get { return _privateRightVisibleProperty; }
    }

    public bool RightVisible
    {
        get { return RightVisibleProperty.GetValue(); }
        set { RightVisibleProperty.SetValue(value, false); }
    }

    #endregion

    #region Visible

    public Property<bool> VisibleProperty
    {
        get { return _privateVisibleProperty; }
    }

    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set { VisibleProperty.SetValue(value, false); }
    }

    #endregion

    #region ColorPresets

    public Collection<ColorPresetContext> ColorPresets
    {
        get { return _privateColorPresets; }
    }

    #endregion

    #region ActivatePosition

    public Property<Vector3> ActivatePositionProperty
    {
        get { return _privateActivatePositionProperty; }
    }

    public Vector3 ActivatePosition
    {
        get { return ActivatePositionProperty.GetValue(); }
        set { ActivatePositionProperty.SetValue(value, false); }
    }

    #endregion

    #region Activated

    public Property<bool> ActivatedProperty
    {
        get { return _privateActivatedProperty; }
    }

    public bool Activated
    {
        get { return ActivatedProperty.GetValue(); }
        set { ActivatedProperty.SetValue(value, false); }
    }

    #endregion

    #region TimeRemains

    public Property<string> TimeRemainsProperty
    {
        get { return _privateTimeRemainsProperty; }
    }

    public string TimeRemains
    {
        get { return TimeRemainsProperty.GetValue(); }
        set { TimeRemainsProperty.SetValue(value, false); }
    }

    #endregion

    #region SliderValue

    public Property<float> SliderValueProperty
    {
        get { return _privateSliderValueProperty; }
    }

    public float SliderValue
    {
        get { return SliderValueProperty.GetValue(); }
        set { SliderValueProperty.SetValue(value, false); }
    }

    #endregion

    /// <summary>
    /// Initialize hooks OnElapsed on whichever timer is set at that moment, so a timer assigned
    /// later gets no handler.
    /// </summary>
    [Inject]
    public ITimer Timer
    {
        get { return TimerEzVariableContext.Value; }
        set { TimerEzVariableContext.Value = value; }
    }

    #region Active

    public Property<bool> ActiveProperty
    {
        get { return _privateActiveProperty; }
    }

    /// <summary>
    /// The wrapper is private, so other code changes activation through the public ActiveProperty.
    /// </summary>
    private bool Active
    {
        get { return ActiveProperty.GetValue(); }
        set { ActiveProperty.SetValue(value, false); }
    }

    #endregion

    #region RightAnimation

    public Property<string> RightAnimationProperty
    {
        get { return _privateRightAnimationProperty; }
    }

    public string RightAnimation
    {
        get { return RightAnimationProperty.GetValue(); }
        set { RightAnimationProperty.SetValue(value, false); }
    }

    #endregion

    /// <summary>
    /// Flipped only by TouchPanel.
    /// </summary>
    private bool _panelsHidden = false;
}
