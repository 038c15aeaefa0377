/*
 * Represents one selectable blazon option: a sprite and colour taken from a Blazon entity by
 * Configure. Select reports a UI event, asks the screen to clear the other blazons, marks this one
 * selected and puts its sprite on the blazon of the badge being customized. Before Select,
 * Configure must have run and BadgeScreen and CustomBadge must be set.
 */
using EZData;
using QuaneRel.Db.Model.Entities.Static;
using UnityEngine;

namespace QuaneRel.Context.Menu.Orden.BadgeCustomizer.Badges
{
    public class BlazonContext : EZData.Context
    {
        #region Contexts

        public CustomBadgeScreenContext BadgeScreen { get; set; }
        
        private Blazon _blazon;
        public Blazon Blazon { get { return _blazon; } }

        /// <summary>
        /// Returns this so the call can be chained right after construction.
        /// </summary>
        public BlazonContext Configure(Blazon blazon)
        {
            _blazon = blazon;
            Icon = _blazon.Sprite;
            Color = _blazon.Color;
            return this;
        }
        
        public CustomBadgeContext CustomBadge { get; set; }
        
        #endregion
        
        #region Methods

        public void Select()
        {            
            // The number is one-based, so Index 0 sends "blazon_1".
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("blazon_" + (Index + 1));
            BadgeScreen.DeSelectBlazon();
            Selected = true;
            
            // Takes the sprite from the stored entity rather than from Icon, and leaves the custom
            // badge's blazon colour unchanged.
            CustomBadge.Blazon.Icon = _blazon.Sprite;
        }

        public void DeSelect()
        {
            Selected = false;            
        }

        public bool IsEqualTo(BlazonContext other)
        {
            // Equal when both icons are the same Unity object by instance ID, or when both are
            // null. Colour is ignored.
            return Icon != null && other.Icon != null ? Icon.GetInstanceID() == other.Icon.GetInstanceID() : Icon == other.Icon;
        }
        
        #endregion

        #region Properties
        
        private readonly Property<int> _privateIndexProperty = new Property<int>();
        public Property<int> IndexProperty { get { return _privateIndexProperty; } }
        public int Index
        {
            get { return IndexProperty.GetValue(); }
            set { IndexProperty.SetValue(value); }
        }

        private readonly Property<Sprite> _privateIconProperty = new Property<Sprite>();
        public Property<Sprite> IconProperty { get { return _privateIconProperty; } }
        public Sprite Icon
        {
            get { return IconProperty.GetValue(); }
            set { IconProperty.SetValue(value); }
        }

        private readonly Property<Color> _privateColorProperty = new Property<Color>();
        public Property<Color> ColorProperty { get { return _privateColorProperty; } }
        public Color Color
        {
            get { return ColorProperty.GetValue(); }
            set { ColorProperty.SetValue(value); }
        }

        private readonly Property<bool> _privateSelectedProperty = new Property<bool>();
        public Property<bool> SelectedProperty { get { return _privateSelectedProperty; } }
        public bool Selected
        {
            get { return SelectedProperty.GetValue(); }
            set { SelectedProperty.SetValue(value); }
        }
        
        #endregion
    }
}
