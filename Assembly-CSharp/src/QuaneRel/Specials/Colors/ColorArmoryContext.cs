/*
 * Provides a color-preset tab in the armory footer and the picker list behind it.
 * ColorArmoryContext reuses the armor button, but when selected it asks the upgrader to pick a
 * color instead of an armor, and when deselected it hides the manager. ColorPickerManager holds
 * one ColorPicker per preset, previews the chosen preset on the selected hero's view and shows its
 * price. After a purchase it shows the time left on the owned preset, refreshed through an
 * injected timer. It follows hero selection and upgrader visibility through events wired in
 * Initialize and removed in Dispose, and puts the hero's owned preset back on the view when it is
 * hidden.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using EZData;
using Ninject;
using QuaneRel.Client;
using QuaneRel.Db.Model.Entities.Static;
using SimpleLogger;
using UnityClient;
using UnityClient.Purchases;
using UnityClient.Flush;
using QuaneRel.UI.Menu.Heroes;
using UnityClient.Heroes;

namespace QuaneRel.Specials.Colors
{
    /// <summary>
    /// Footer button for the color tab. It has no armor, so it uses the parameterless base
    /// constructor and overrides the members that would read one.
    /// </summary>
    [Obsolete("Not used now")]
    public class ColorArmoryContext : Specials.Armory.ArmorContext
    {
        private readonly ColorPickerManager _colorManager;
        protected int Id;

        public ColorArmoryContext(ColorPickerManager colorManager, Specials.Armory.ArmorUpgraderContext armorUpgrader, int id)
        {
            Id = id;
            _colorManager = colorManager;
            _armorUpgrader = armorUpgrader;

            IconBaseName = "spec_color";
            Icon = new KeyValuePair<string, string>(IconBaseName, "Specs");
            BtnName = "Colors";
            

            Init();
        }

        /// <summary>
        /// No upgrade gain applies here, so the label is just the colored name.
        /// </summary>
        protected override string GetName(string btnName, string nameColor)
        {
            return GetStringByTextAndColor(btnName, nameColor);
        }

        /// <summary>
        /// Every item, this one included, is deselected first. Unlike the armor button, this one
        /// sets selected before SelectItem and requests no armor change; InternalSelect then
        /// applies the pressed visuals.
        /// </summary>
        public override void Select()
        {
            foreach (var a in _armorUpgrader.Armors.Items) {
                a.DeSelect();
            }

            selected = true;
            _armorUpgrader.Armors.SelectItem(Id);
            _armorUpgrader.TrySelectColor();
            InternalSelect();
        }

        /// <summary>
        /// The base DeSelect also clears selected and restores the normal colors. Hiding the
        /// manager then lets its visibility handler put the hero's owned preset back on the view.
        /// </summary>
        public override void DeSelect()
        {
            selected = false;
            base.DeSelect();
            _colorManager.Visible = false;
        }

        /// <summary>
        /// Left empty, so Notifications keeps its default and no armor state is read.
        /// </summary>
        public override void CheckNotification()
        {

        }
    }

    /// <summary>
    /// One selectable entry for a color preset, created by ColorPickerManager.AddPreset; Color
    /// starts as white.
    /// </summary>
    public class ColorPicker : EZData.Context
    {
        private readonly CharacterColorPreset _preset;
        private readonly ColorPickerManager _colorManager;

        public ColorPicker(CharacterColorPreset preset, ColorPickerManager colorManager)
        {
            _preset = preset;
            _colorManager = colorManager;

            Color = UnityEngine.Color.white;
        }

        public CharacterColorPreset Preset { get { return _preset; } }

        /// <summary>
        /// Deselects every picker in the manager, itself included, then marks itself and passes its
        /// preset to SelectColorPreset, which previews it and updates the price.
        /// </summary>
        public void Select()
        {
            Debug.LogError("Select");

            foreach (var p in _colorManager.ColorPickers.Items) {
                p.DeSelect();
            }

            Selected = true;
            _colorManager.SelectColorPreset(_preset);
        }

        public void DeSelect()
        {
            Selected = false;
        }

        private readonly Property<Color> _privateColorProperty = new Property<Color>();

        public Property<Color> ColorProperty { get { return _privateColorProperty; } }

        public Color Color
        {
            get { return ColorProperty.GetValue(); }
            set { ColorProperty.SetValue(value); }
        }

        private readonly Property<bool> _privateSelectedProperty = new Property<bool>(false);

        public Property<bool> SelectedProperty { get { return _privateSelectedProperty; } }

        public bool Selected
        {
            get { return SelectedProperty.GetValue(); }
            set { SelectedProperty.SetValue(value); }
        }
    }

    [Obsolete("Not used now")]
    public class ColorPickerManager : EZData.Context, IInitializable, IDisposable
    {
        private readonly INetworkManager _networkManager;
        private readonly VirtualPurchaser _purchaser;
        private readonly Specials.Armory.ArmorUpgraderContext _armorUpgrader;

        /// <summary>
        /// Timer and the other [Inject] properties are null until injection. Initialize and Dispose
        /// both read HeroSelector and Timer, so both need injection done first.
        /// </summary>
        public readonly VariableContext<UnityClient.Common.ITimer> TimerEzVariableContext = new VariableContext<UnityClient.Common.ITimer>(null);
        [Inject] public UnityClient.Common.ITimer Timer { get { return TimerEzVariableContext.Value; } set { TimerEzVariableContext.Value = value; } }

        private IdleHero _selectedHero;

        public ColorPickerManager(INetworkManager networkManager, VirtualPurchaser purchaser, Specials.Armory.ArmorUpgraderContext armorUpgrader)
        {
            _networkManager = networkManager;
            _purchaser = purchaser;
            _armorUpgrader = armorUpgrader;
        }

        /// <summary>
        /// Index maps each preset id to its position in ColorPickers; Dictionary.Add throws if the
        /// same preset id is added twice.
        /// </summary>
        public void AddPreset(CharacterColorPreset preset)
        {
            SimpleLogger.Logger.Log("preset id = " + preset.Id);
            var id = ColorPickers.Add(new ColorPicker(preset, this));
            Index.Add(preset.Id, id);
        }

        /// <summary>
        /// Id of the preset being shown. It is -1 until a hero or preset is selected, and 0
        /// whenever the character reports no preset id.
        /// </summary>
        private int colorId = -1;
        private Dictionary<int, int> Index = new Dictionary<int, int>();

        [Inject]
        public HeroesGridContext HeroSelector { get; set; }

        [Inject]
        public FlushHandler FlushHandler { get; set; }

        /// <summary>
        /// Ninject calls this after injection, and every handler added here is removed again in
        /// Dispose.
        /// </summary>
        public void Initialize()
        {
            HeroSelector.OnHeroSelected += heroSelectorContext_OnHeroSelected;
            _armorUpgrader.VisibleProperty.OnChange += armorUpgrader_visibleProperty_OnChange;

            _purchaser.OnPurchaseCompleted += purchaser_OnPurchaseCompleted;
            _purchaser.OnPurchaseFailed += purchaser_OnPurchaseFailed;

            VisibleProperty.OnChange += visibleProperty_OnChange;
            Timer.OnElapsed += RefreshTimeRemains;
        }

        /// <summary>
        /// Whenever the upgrader's visibility changes, this panel copies the hero selector's
        /// visibility.
        /// </summary>
        private void armorUpgrader_visibleProperty_OnChange()
        {
            Visible = HeroSelector.Visible;
        }

        /// <summary>
        /// Needs a hero from OnHeroSelected. On show, the picker for the owned preset (0 when there
        /// is none) is found through Index, which throws KeyNotFoundException if no picker was
        /// added for that id; selecting it runs SelectColorPreset. On hide, the owned preset goes
        /// back on the hero view, which discards any preview.
        /// </summary>
        private void visibleProperty_OnChange()
        {
            if (Visible) {
                var hexColor = _selectedHero.Character.PublicInfo.GetColorPresetId();
                colorId = hexColor ?? 0;
                var picker = ColorPickers.GetItem(Index[colorId]);
                picker.Select();
                Timer.EnableStringReloading = false;
            } else {
                var hexColor = _selectedHero.Character.PublicInfo.GetColorPresetId();
                colorId = hexColor ?? 0;
                _selectedHero.View.SetPreset(colorId, _selectedHero.Character.PublicInfo.Class.Name.ToLower());
                SimpleLogger.Logger.Log("hexColor = " + hexColor + ", colorId = " + colorId);
            }
        }

        /// <summary>
        /// Remembers the hero and shows its owned preset, or preset 0 when it has none.
        /// </summary>
        private void heroSelectorContext_OnHeroSelected(IdleHero hero)
        {
            _selectedHero = hero;
            var hexColor = _selectedHero.Character.PublicInfo.GetColorPresetId();
            colorId = hexColor ?? 0;

            var colorClassName = _selectedHero.Character.PublicInfo.Class.Name.ToLower();
            _selectedHero.View.SetPreset(colorId, colorClassName);
        }

        /// <summary>
        /// Reloads both the selector's current hero and the remembered hero, marks the preset as
        /// owned and recomputes the time left.
        /// </summary>
        private void purchaser_OnPurchaseCompleted(QuaneRel.Client.Purchases.ITransaction tr)
        {
            HeroSelector.CurrentHero.ReloadCharacter();
            _selectedHero.ReloadCharacter();
            Activated = true;
            RefreshTimeRemains();
            SimpleLogger.Logger.Log();
        }

        private void purchaser_OnPurchaseFailed(QuaneRel.Client.Purchases.ITransaction tr)
        {
            SimpleLogger.Logger.Log();
        }

        /// <summary>
        /// Buys the preset at colorId, the one last previewed, for the selected hero; the result
        /// arrives through the purchase events subscribed in Initialize.
        /// </summary>
        public void Activate()
        {
            _purchaser.Purchase<QuaneRel.Client.Purchases.Products.IProduct>(new QuaneRel.Client.Purchases.Adapters.CharacterColorAdapter(_selectedHero.Character, _networkManager.Client.StaticData.CharacterColorPresets[colorId]));

            SimpleLogger.Logger.Log();
        }

        /// <summary>
        /// The coin price takes precedence over the gold price: CoinsPrice 0 and GoldPrice 50 give
        /// Price 50 with Gem true. With both at 0, Price is 0 and Gem keeps its previous value.
        /// Activated is true only when this preset is the one the character owns.
        /// </summary>
        public void SelectColorPreset(QuaneRel.Db.Model.Entities.Static.CharacterColorPreset preset)
        {
            SimpleLogger.Logger.Log("preset id = " + preset.Id);
            colorId = preset.Id;
            _selectedHero.View.SetPreset(colorId, _selectedHero.Character.PublicInfo.Class.Name.ToLower());
            if (preset.CoinsPrice > 0) {
                Price = preset.CoinsPrice;
                Gem = false;
            } else if (preset.GoldPrice > 0) {
                Price = preset.GoldPrice;
                Gem = true;
            } else
                Price = 0;

            Activated = colorId == (_selectedHero.Character.PublicInfo.GetColorPresetId() ?? 0);
            if (Activated)
                RefreshTimeRemains();
        }

        /// <summary>
        /// RefreshTimeRemains calls this and is also the Timer.OnElapsed handler, so each elapse
        /// runs the timer again for one minute.
        /// </summary>
        public void RefreshTimer()
        {
            Timer.Run(new TimeSpan(0, 1, 0));
        }

        /// <summary>
        /// With preset 0 or no end time, TimeRemains and SliderValue keep their previous values.
        /// </summary>
        public void RefreshTimeRemains()
        {
            RefreshTimer();
            if (colorId == 0)
                return;

            var when = _selectedHero.Character.PublicInfo.ColorEndAt;
            if (when == null)
                return;
            var span = when.Value - DateTime.Now;
            if (span < TimeSpan.Zero)
                span = TimeSpan.Zero;
            // The span is formatted as total hours and minutes, so 26h30m shows as "26h 30m". A
            // past end time is shown as zero.
            TimeRemains = string.Format("{0:00}h {1:00}m", (int)span.TotalHours, span.Minutes);

            var maxMinutes = _networkManager.Client.StaticData.CharacterColorPresets[colorId].DurationHours;
            var leftHours = (int)span.TotalHours;

            Debug.Log(string.Format("maxMinutes: {0}, leftHours: {1} span: {2}", maxMinutes, leftHours, span));

            // The slider is whole hours left divided by DurationHours: 12h40m left of 24 hours
            // gives 12/24 = 0.5. A DurationHours of 0 makes this float division infinite or NaN
            // rather than throwing.
            SliderValue = (float)leftHours / (float)maxMinutes;
        }

        private readonly Property<int> _privatePriceProperty = new Property<int>();

        public Property<int> PriceProperty { get { return _privatePriceProperty; } }

        public int Price
        {
            get { return PriceProperty.GetValue(); }
            set { PriceProperty.SetValue(value); }
        }

        private readonly Property<bool> _privateGemProperty = new Property<bool>();

        public Property<bool> GemProperty { get { return _privateGemProperty; } }

        /// <summary>
        /// True when the shown price is GoldPrice, false when it is CoinsPrice.
        /// </summary>
        public bool Gem
        {
            get { return GemProperty.GetValue(); }
            set { GemProperty.SetValue(value); }
        }

        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

        public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }

        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }

        private readonly Collection<ColorPicker> _privateColorPickers = new Collection<ColorPicker>();

        public Collection<ColorPicker> ColorPickers { get { return _privateColorPickers; } }

        private readonly Property<bool> _privateActivatedProperty = new Property<bool>();

        public Property<bool> ActivatedProperty { get { return _privateActivatedProperty; } }

        /// <summary>
        /// True when the previewed preset is the owned one; a completed purchase also sets it.
        /// </summary>
        public bool Activated
        {
            get { return ActivatedProperty.GetValue(); }
            set { ActivatedProperty.SetValue(value); }
        }

        private readonly Property<string> _privateTimeRemainsProperty = new Property<string>();

        public Property<string> TimeRemainsProperty { get { return _privateTimeRemainsProperty; } }

        public string TimeRemains
        {
            get { return TimeRemainsProperty.GetValue(); }
            set { TimeRemainsProperty.SetValue(value); }
        }

        private readonly Property<float> _privateSliderValueProperty = new Property<float>();

        public Property<float> SliderValueProperty { get { return _privateSliderValueProperty; } }

        public float SliderValue
        {
            get { return SliderValueProperty.GetValue(); }
            set { SliderValueProperty.SetValue(value); }
        }

        [Inject]
        public global::MenuContext MenuContext { get; set; }

        public void Dispose()
        {
            HeroSelector.OnHeroSelected -= heroSelectorContext_OnHeroSelected;
            _purchaser.OnPurchaseCompleted -= purchaser_OnPurchaseCompleted;
            _purchaser.OnPurchaseFailed -= purchaser_OnPurchaseFailed;

            VisibleProperty.OnChange -= visibleProperty_OnChange;
            _armorUpgrader.VisibleProperty.OnChange -= armorUpgrader_visibleProperty_OnChange;

            Timer.OnElapsed -= RefreshTimeRemains;
        }
    }
}
