/*
 * Drives one selectable footer button for a hero's armor piece, exposing bindable label, icon,
 * colors, position and a notification badge. Init subscribes to PositionProperty, so each position
 * change measures the button against the center of the enclosing FooterGridLayoutGroup. A button
 * within half a cell of that center tells the shared ArmorUpgraderContext to move, switch armor
 * and mark this index in its Armors collection. Select clears every item in that collection before
 * marking this one, so only one stays selected. The label carries a green "+N" gain from the
 * armor's next upgrade, and Dispose removes the position handler.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EZData;
using DG.Tweening;
using Ninject;
using QuaneRel.Client;
using SimpleLogger;
using UnityClient;
using UnityClient.Common;
using UnityClient.Store;
using UnityClient.Store.Armors;
using UnityClient.Heroes;
using UnityClient.Purchases;
using UnityClient.Flush;
using QuaneRel.Common.GameBalance;

namespace QuaneRel.Specials.Armory
{
    /// <summary>
    /// Button state for a single armor: cai is its index in the upgrader's Armors collection, and
    /// selected records whether it is the current one.
    /// </summary>
    [Obsolete("Use ArmorElement instead")]
    public class ArmorContext : EZData.Context, INotifiable, IDisposable
    {
        public string Qualifier { get; set; }
        private const string TEXT_COLOR_NORMAL = "#C5C5C5";
        private const string TEXT_COLOR_PRESSED = "#ce1ae1";
        private const string TOTAL_DELTA_COLOR = "#00ff00";

        private const string BUTTON_SPRITE_NAME = "btn_footer";
        private const string PRESSED_SPRITE_TYPE = "_pressed";
        private const string NORMAL_SPRITE_TYPE = "_normal";
        private const string ACTIVE_SPRITE_TYPE = "_activated";
        private const string NORMAL_BACKGROUND_TYPE = "_activated";

        private const string AUDIO_PREFIX = "Armory";

        private Color32 ICON_COLOR_NORMAL = new Color32(255, 255, 255, 255);
        private Color32 ICON_COLOR_ACTIVE = new Color32(205, 50, 230, 255);
        /// <summary>
        /// Alpha 51 of 255 makes the idle button about 20% opaque, while the pressed button is the
        /// same opaque purple as the active icon.
        /// </summary>
        private Color32 BUTTON_COLOR_NORMAL = new Color32(255, 255, 255, 51);
        private Color32 BUTTON_COLOR_PRESSED = new Color32(205, 50, 230, 255);

        protected string BtnName { get; set; }
        protected string IconBaseName { get; set; }

        protected ArmorUpgraderContext _armorUpgrader;
        private string _audioSource;

        private Armor _armor;
        protected int cai;
        private bool _init;

        /// <summary>
        /// Key is the sprite base name "&lt;hero&gt;_&lt;armor&gt;" and value is
        /// "specs_&lt;hero&gt;", both lowercase; the constructor and SetNewArmor set it.
        /// </summary>
        private readonly Property<KeyValuePair<string, string>> _privateIconProperty = new Property<KeyValuePair<string, string>>();
        public Property<KeyValuePair<string, string>> IconProperty { get { return _privateIconProperty; } }
        
        public KeyValuePair<string, string> Icon
        {
            get { return IconProperty.GetValue(); }
            set { IconProperty.SetValue(value); }
        }

        private readonly Property<string> _privateIconNameProperty = new Property<string>();
        public Property<string> IconNameProperty { get { return _privateIconNameProperty; } }
        public string IconName
        {
            get { return IconNameProperty.GetValue(); }
            set { IconNameProperty.SetValue(value); }
        }

        private readonly Property<string> _privateBackgroundNameProperty = new Property<string>();
        public Property<string> BackgroundNameProperty { get { return _privateBackgroundNameProperty; } }
        public string BackgroundName
        {
            get { return BackgroundNameProperty.GetValue(); }
            set { BackgroundNameProperty.SetValue(value); }
        }

        private readonly Property<string> _privateNameProperty = new Property<string>();

        public Property<string> NameProperty { get { return _privateNameProperty; } }

        public string Name
        {
            get { return NameProperty.GetValue(); }
            set { NameProperty.SetValue(value); }
        }

        private readonly Property<Color> _privateIconColorProperty = new Property<Color>();
        public Property<Color> IconColorProperty { get { return _privateIconColorProperty; } }
        public Color IconColor
        {
            get { return IconColorProperty.GetValue(); }
            set { IconColorProperty.SetValue(value); }
        }

        private readonly Property<Color> _privateButtonColorProperty = new Property<Color>();
        public Property<Color> ButtonColorProperty { get { return _privateButtonColorProperty; } }
        public Color ButtonColor
        {
            get { return ButtonColorProperty.GetValue(); }
            set { ButtonColorProperty.SetValue(value); }
        }

        public readonly VariableContext<global::TipInteractableElement> TipInteractableEzVariableContext = new VariableContext<global::TipInteractableElement>(new global::TipInteractableElement());

        public global::TipInteractableElement TipInteractable
        {
            get { return TipInteractableEzVariableContext.Value; }
            set { TipInteractableEzVariableContext.Value = value; }
        }

        /// <summary>
        /// Every name comes from the lowercase hero name and armor title. Hero "Knight" with armor
        /// "Helm" gives IconBaseName "knight_helm", the label key "KNIGHT_HELM" and the audio path
        /// "Armory/Knight/armory_knight_helm", whose folder keeps the hero name's case.
        /// </summary>
        public ArmorContext(Armor armor, IdleHero hero, ArmorUpgraderContext armorUpgrader, int id)
        {
            cai = id;
            _armor = armor;
            _armorUpgrader = armorUpgrader;
            

            IconBaseName = hero.Name.ToLower() + '_' + _armor.Title.ToLower();
            Icon = new KeyValuePair<string, string>(IconBaseName, "specs_" + hero.Name.ToLower());
            BtnName = Language.Get(IconBaseName.ToUpper());

            // Init reads IconBaseName and BtnName, so it has to run after they are set.
            Init();

            _audioSource = AUDIO_PREFIX + '/' + hero.Name + '/' + (AUDIO_PREFIX + '_' + hero.Name + '_' + _armor.Title).ToLower();
        }

        /// <summary>
        /// Leaves armor and names unset; ColorArmoryContext uses this constructor and sets its own
        /// names before it calls Init.
        /// </summary>
        public ArmorContext() { }
        
        protected void Init()
        {
            Name = GetStringByTextAndColor(BtnName, TEXT_COLOR_NORMAL);
            IconName = IconBaseName + NORMAL_SPRITE_TYPE;
            ButtonColor = BUTTON_COLOR_NORMAL;
            PositionProperty.OnChange += positionProperty_OnChange;

        }

        /// <summary>
        /// The item is active when its x lies strictly within half a grid cell of the layout
        /// group's center. Cell width 200 and center x 500 give the open range 400–600, so x 560
        /// (distance 60) is active and x 610 is not. Without a FooterGridLayoutGroup parent the
        /// half width stays 0, no position is active and a selected item is deselected.
        /// </summary>
        private void positionProperty_OnChange()
        {
            float gridX = 0;
            float gridW = 0;
            
            if (!_init) {
                var layoutGroup = BindedGameObject.GetComponentInParent<FooterGridLayoutGroup>();
                if (layoutGroup != null) {
                    gridW = layoutGroup.cellSize.x / 2;
                    gridX = layoutGroup.center.position.x;
                }
            }

            var dist = Mathf.Abs(Position.x - gridX);
            

            var active = dist < gridW;

            // Selection follows position only while the upgrader is visible; when it is hidden, a
            // selected item is deselected even when centered. Move runs on every change while
            // centered, but Select runs only when the item is not already selected.
            if (active && _armorUpgrader.Visible) {
                _armorUpgrader.Move();

                if (!selected)
                    Select();
            } else if (selected)
                DeSelect();
        }

        /// <summary>
        /// Rebuilds the label, including the upgrade gain, in the color that matches the current
        /// selection state.
        /// </summary>
        public void ReloadDelta()
        {
            Name = GetName(BtnName, !selected ? TEXT_COLOR_NORMAL : TEXT_COLOR_PRESSED); 
        }

        /// <summary>
        /// The gain is 0 while RequiredCharacterLevelForUpgrade is anything but -1; otherwise it
        /// adds GetDPS to the armor and initial hit point deltas. DPS 2, armor delta 3 and hit
        /// point delta 5 give a green "+10" suffix; a total of 0 or less shows only the name.
        /// </summary>
        protected virtual string GetName(string btnName, string nameColor)
        {
            var deltaStock = _armor.ItemUpgradeInfo.DeltaStock.S;
            var attack = deltaStock.Attack;

            var dps = GetDPS(attack, _armor.Owner.CurrentStock.Stamina);

            SimpleLogger.Logger.Log(btnName + ", deltaStock.Attack = " + deltaStock.Attack + ", Stamina = " + _armor.Owner.CurrentStock.Stamina +
                ", dps = " + dps);

            var totalDelta = _armor.RequiredCharacterLevelForUpgrade != -1
                ? 0
                : dps + deltaStock.Armor + deltaStock.InitialHitPoints;

            return totalDelta > 0 ? GetStringByTextAndColor(btnName, nameColor) + " " + GetStringByTextAndColor("+" + totalDelta, TOTAL_DELTA_COLOR) : GetStringByTextAndColor(btnName, nameColor);
        }

        /// <summary>
        /// Equal to round(attack * stamina / 3600): attack 120 with stamina 60 gives an interval of
        /// 60 and a DPS of 2. A stamina of 0 makes the float interval infinite, so the result is 0
        /// and nothing throws.
        /// </summary>
        public static int GetDPS(float attack, float stamina)
        {
            var dtime = 3600 / stamina;
            var dps = Mathf.RoundToInt(attack / dtime);
            return dps;
        }

        /// <summary>
        /// Rebinds this button to another context's armor and rebuilds label, sprite name, icon and
        /// audio path for heroName. The label is drawn in the normal color, and the selection
        /// colors are left as they are.
        /// </summary>
        public virtual void SetNewArmor(ArmorContext armorContext, string heroName)
        {
            _armor = armorContext._armor;

            IconBaseName = heroName.ToLower() + '_' + _armor.Title.ToLower();
            BtnName = Language.Get(IconBaseName.ToUpper());

            Name = GetName(BtnName, TEXT_COLOR_NORMAL);
            IconName = IconBaseName + NORMAL_SPRITE_TYPE;
            
            Icon = new KeyValuePair<string, string>(heroName.ToLower() + '_' + _armor.Title.ToLower(), "specs_" + heroName.ToLower());

            _audioSource = AUDIO_PREFIX + '/' + heroName + '/' + (AUDIO_PREFIX + '_' + heroName + '_' + _armor.Title).ToLower();
        }

        /// <summary>
        /// The upgrader switches armor first, then every item, this one included, is deselected.
        /// For that reason selected and the pressed visuals can only be set afterwards.
        /// </summary>
        public virtual void Select()
        {
            _armorUpgrader.ChangeArmor(_armor);

            foreach (var a in _armorUpgrader.Armors.Items) {
                a.DeSelect();
            }

            _armorUpgrader.Armors.SelectItem(cai);

            selected = true;
            InternalSelect();
        }

        protected void InternalSelect()
        {
            IconColor = ICON_COLOR_ACTIVE;
            ButtonColor = BUTTON_COLOR_PRESSED;
            BackgroundName = "btn_footer" + ACTIVE_SPRITE_TYPE;
            Name = GetName(BtnName, TEXT_COLOR_PRESSED);
        }

        /// <summary>
        /// Plays this armor's clip, but only while the upgrader is visible.
        /// </summary>
        public void PlaySound()
        {
            if (!_armorUpgrader.Visible)
                return;

            ItemsSoundManager.Instance.PlaySound(_audioSource);
        }

        /// <summary>
        /// Clears the selection flag and restores the normal icon, button and label colors; Select
        /// calls this on every item, this one included.
        /// </summary>
        public virtual void DeSelect()
        {
            selected = false;
            IconColor = ICON_COLOR_NORMAL;
            ButtonColor = BUTTON_COLOR_NORMAL;
            BackgroundName = "btn_footer" + ACTIVE_SPRITE_TYPE;
            Name = GetName(BtnName, TEXT_COLOR_NORMAL);
        }

        /// <summary>
        /// Shared by every GetStringByTextAndColor call on this instance. Each call copies its text
        /// out with ToString before the next call clears the builder, so GetName can join two
        /// results.
        /// </summary>
        private StringBuilder _colorTextBuilder = new StringBuilder();

        /// <summary>
        /// Wraps text in a rich-text color tag: ("Helm", "#C5C5C5") gives
        /// "&lt;color=#C5C5C5&gt;Helm&lt;/color&gt;".
        /// </summary>
        protected string GetStringByTextAndColor(string text, string colorHext)
        {
            _colorTextBuilder.Length = 0;
            _colorTextBuilder.Append("<color=").Append(colorHext).Append(">").Append(text).Append("</color>");

            return _colorTextBuilder.ToString();
        }

        protected bool selected;

        /// <summary>
        /// Detaches the handler Init added, so later position changes no longer select or deselect
        /// this button.
        /// </summary>
        public void Dispose()
        {
            PositionProperty.OnChange -= positionProperty_OnChange;
        }

        private readonly Property<Vector3> _privatePositionProperty = new Property<Vector3>();

        public Property<Vector3> PositionProperty { get { return _privatePositionProperty; } }

        public Vector3 Position
        {
            get { return PositionProperty.GetValue(); }
            set { PositionProperty.SetValue(value); }
        }

        /// <summary>
        /// The badge is 1 only when the armor is ready for fit and not ready for upgrade; every
        /// other combination gives 0.
        /// </summary>
        public virtual void CheckNotification()
        {
            Notifications = 0;
            Notifications = (!_armor.IsReadyForFit || _armor.IsReadyForUpgrade) ? 0 : 1;
        }

        private readonly Property<int> _privateNotificationsProperty = new Property<int>();

        public Property<int> NotificationsProperty { get { return _privateNotificationsProperty; } }

        public int Notifications
        {
            get { return NotificationsProperty.GetValue(); }
            set { NotificationsProperty.SetValue(value); }
        }
    }
}
