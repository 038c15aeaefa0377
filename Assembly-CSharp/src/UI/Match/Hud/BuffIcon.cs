/*
 * Configure fills the icon for one buff name: it loads the texture by that name, looks up the
 * colour by its lower-cased form, and makes the icon visible. Reset clears the name and texture
 * and hides the icon, leaving the colour as it was. BuffIconManager finds the icon to remove by
 * comparing BuffName with the deactivated buff's name.
 */
using EZData;
using QuaneRel.Utils;
using UnityEngine;

namespace UI.Match.Hud
{
    /// <summary>
    /// HUD icon of one buff on the local hero: texture and colour come from the buff's name.
    /// </summary>
    public class BuffIcon : Context
    {
        private readonly Property<Texture2D> _privateIconProperty = new Property<Texture2D>();
        private readonly Property<Color32> _privateColorProperty = new Property<Color32>();
        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

        public string BuffName { get; private set; }

        public void Configure(string buffName)
        {
            BuffName = buffName;
            Icon = TextureLoader.LoadBuffTextureByName(buffName);
            // buffName must not be null here, since ToLower is called on it. The colour lookup
            // gets the lower-cased name, while the texture lookup gets it as given.
            Color = BuffIconColorManager.GetColorForHudIcons(buffName.ToLower());
            Visible = true;
        }

        /// <summary>
        /// Empties the icon so it can show another buff.
        /// </summary>
        public void Reset()
        {
            BuffName = null;
            Icon = null;
            Visible = false;
        }

        public Property<Texture2D> IconProperty
        {
            get { return _privateIconProperty; }
        }

        public Texture2D Icon
        {
            get { return IconProperty.GetValue(); }
            set { IconProperty.SetValue(value, false); }
        }

        public Property<Color32> ColorProperty
        {
            get { return _privateColorProperty; }
        }

        public Color32 Color
        {
            get { return ColorProperty.GetValue(); }
            set { ColorProperty.SetValue(value, false); }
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
    }
}
