/*
 * Represents one selectable base option in the badge customizer: a frame and two patterns with
 * their colours, filled from a Base entity by Configure. Selecting it reports a UI event, asks the
 * screen to clear the other bases, marks itself selected and copies its sprites into the base of
 * the badge being customized. BadgeScreen and CustomBadge, with its Base, must be assigned before
 * Select is called. IsEqualTo provides the sprite-identity check that BadgeContext.Equals relies
 * on.
 */
using EZData;
using UnityEngine;

namespace QuaneRel.Context.Menu.Orden.BadgeCustomizer.Badges
{
    public class BaseContext : EZData.Context
    {
        #region Contexts

        public CustomBadgeScreenContext BadgeScreen { get; set; }
        
        private Base _base;
        public Base Base { get { return _base; } }
        
        /// <summary>
        /// Keeps the entity and copies its frame, pattern sprites and colours into the bindable
        /// properties. It returns this so creation and setup can be chained, as in new
        /// BaseContext().Configure(base).
        /// </summary>
        public BaseContext Configure(Base @base)
        {
            _base = @base;
            Frame = _base.Frame;
            Pattern1 = _base.Pattern1.Sprite;
            ColorPattern1 = _base.Pattern1.Color;
            Pattern2 = _base.Pattern2.Sprite;
            ColorPattern2 = _base.Pattern2.Color;
            return this;
        }
        
        public CustomBadgeContext CustomBadge { get; set; }
        #endregion

        #region Methods
        
        public void Select()
        {
            // The event name uses a one-based number, so Index 0 sends "base_1".
            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("base_" + (Index + 1));
            // The screen's deselect runs before Selected is set to true, so any reset it applies
            // is overridden for this context.
            BadgeScreen.DeSelectBases();
            Selected = true;
            
            Copy(CustomBadge.Base, this);
        }

        public void DeSelect()
        {
            Selected = false;            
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

        private readonly Property<Sprite> _privateFrameProperty = new Property<Sprite>();
        public Property<Sprite> FrameProperty { get { return _privateFrameProperty; } }
        public Sprite Frame
        {
            get { return FrameProperty.GetValue(); }
            set { FrameProperty.SetValue(value); }
        }

        private readonly Property<Sprite> _privatePattern1Property = new Property<Sprite>();
        public Property<Sprite> Pattern1Property { get { return _privatePattern1Property; } }
        public Sprite Pattern1
        {
            get { return Pattern1Property.GetValue(); }
            set { Pattern1Property.SetValue(value); }
        }

        private readonly Property<Color> _privateColorPattern1Property = new Property<Color>();
        public Property<Color> ColorPattern1Property { get { return _privateColorPattern1Property; } }
        public Color ColorPattern1
        {
            get { return ColorPattern1Property.GetValue(); }
            set { ColorPattern1Property.SetValue(value); }
        }

        private readonly Property<Sprite> _privatePattern2Property = new Property<Sprite>();
        public Property<Sprite> Pattern2Property { get { return _privatePattern2Property; } }
        public Sprite Pattern2
        {
            get { return Pattern2Property.GetValue(); }
            set { Pattern2Property.SetValue(value); }
        }

        private readonly Property<Color> _privateColorPattern2Property = new Property<Color>();
        public Property<Color> ColorPattern2Property { get { return _privateColorPattern2Property; } }
        public Color ColorPattern2
        {
            get { return ColorPattern2Property.GetValue(); }
            set { ColorPattern2Property.SetValue(value); }
        }

        private readonly Property<bool> _privateSelectedProperty = new Property<bool>();
        public Property<bool> SelectedProperty { get { return _privateSelectedProperty; } }
        public bool Selected
        {
            get { return SelectedProperty.GetValue(); }
            set { SelectedProperty.SetValue(value); }
        }

        /// <summary>
        /// Copies the frame and both pattern sprites only, so the target's pattern colours stay as
        /// they were.
        /// </summary>
        private void Copy(BaseContext b, BaseContext source)
        {
            b.Frame = source.Frame;
            b.Pattern1 = source.Pattern1;
            b.Pattern2 = source.Pattern2;
        }

        /// <summary>
        /// Compares the frame and both patterns by Unity instance ID when both sides have a sprite.
        /// Otherwise it uses ==, which is true only when both sides are null. Colours are not
        /// compared, and other must not be null.
        /// </summary>
        public bool IsEqualTo(BaseContext other)
        {
            return (Frame != null && other.Frame != null ? Frame.GetInstanceID() == other.Frame.GetInstanceID() : Frame == other.Frame) &&
                   (Pattern1 != null && other.Pattern1 != null ? Pattern1.GetInstanceID() == other.Pattern1.GetInstanceID() : Pattern1 == other.Pattern1) &&
                   (Pattern2 != null && other.Pattern2 != null ? Pattern2.GetInstanceID() == other.Pattern2.GetInstanceID() : Pattern2 == other.Pattern2);
        }

        #endregion
    }
}
