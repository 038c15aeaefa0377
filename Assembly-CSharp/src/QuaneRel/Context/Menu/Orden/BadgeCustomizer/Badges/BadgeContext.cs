/*
 * Holds one guild badge as bindable state. It keeps the Badge entity, three child contexts and a
 * premium sprite. The base child holds a frame and two coloured patterns, and the other two hold
 * the ornament and the blazon. Configure pushes the entity's values into the children, and
 * SynchContextToBadge writes them back, so edits made through the children reach the entity only
 * after a sync. Both calls need Badge, Base, Ornament and Blazon to be set first. Equals compares
 * two badges by sprite identity, and Copy moves one badge's state into another's existing
 * children.
 */
using EZData;
using QuaneRel.Db.Model.Entities.Static;
using UnityClient;
using UnityEngine;

namespace QuaneRel.Context.Menu.Orden.BadgeCustomizer.Badges
{

    public class BadgeContext : EZData.Context, IConfigurable
    {
        public BadgeContext(Badge badge)
        {
            Badge = badge;
        }
        
        public Badge Badge { get; set; }

        /// <summary>
        /// Reads every field from Badge into the child contexts and throws if Badge, Base, Ornament
        /// or Blazon is null. IsPremium is derived here rather than read, so a badge whose Premium
        /// sprite is null gets IsPremium false.
        /// </summary>
        public void Configure()
        {
            Base.Frame = Badge.Frame;
            Base.Pattern1 = Badge.Pattern1.Sprite;
            Base.ColorPattern1 = Badge.Pattern1.Color;
            Base.Pattern2 = Badge.Pattern2.Sprite;
            Base.ColorPattern2 = Badge.Pattern2.Color;
            Ornament.Icon = Badge.Ornament.Sprite;
            Ornament.Color = Badge.Ornament.Color;
            Blazon.Icon = Badge.Blazon.Sprite;
            Blazon.Color = Badge.Blazon.Color;
            PremiumSprite = Badge.Premium;
            IsPremium = PremiumSprite != null;
        }

        /// <summary>
        /// Writes the child values back into the Badge's own sub-objects in place, so anything else
        /// holding this Badge sees the change. Info is cleared last, so after a sync the badge has
        /// no preset info until it is assigned again.
        /// </summary>
        public void SynchContextToBadge()
        {
            Badge.Frame = Base.Frame;
            Badge.Pattern1.Sprite = Base.Pattern1;
            Badge.Pattern1.Color = Base.ColorPattern1;
            Badge.Pattern2.Sprite = Base.Pattern2;
            Badge.Pattern2.Color = Base.ColorPattern2;
            Badge.Ornament.Sprite = Ornament.Icon;
            Badge.Ornament.Color = Ornament.Color;
            Badge.Blazon.Sprite = Blazon.Icon;
            Badge.Blazon.Color = Blazon.Color;
            Badge.Premium = PremiumSprite;
            Info = null;
        }

        public GuildBadgePresetInfo Info { get; set; }

        /// <summary>
        /// Each bindable value is stored in an EZData Property holder, and the plain property only
        /// forwards to GetValue and SetValue.
        /// </summary>
        private readonly Property<int> _privateIndexProperty = new Property<int>();
        public Property<int> IndexProperty { get { return _privateIndexProperty; } }
        public int Index
        {
            get { return IndexProperty.GetValue(); }
            set { IndexProperty.SetValue(value); }
        }

        /// <summary>
        /// The child contexts sit inside VariableContext wrappers, and Base, Ornament and Blazon
        /// read or replace the wrapped value.
        /// </summary>
        public readonly VariableContext<BaseContext> BaseEzVariableContext = new VariableContext<BaseContext>();
        public BaseContext Base
        {
            get { return BaseEzVariableContext.Value; }
            set { BaseEzVariableContext.Value = value; }
        }

        public readonly VariableContext<OrnamentContext> OrnamentEzVariableContext = new VariableContext<OrnamentContext>();
        public OrnamentContext Ornament
        {
            get { return OrnamentEzVariableContext.Value; }
            set { OrnamentEzVariableContext.Value = value; }
        }

        public readonly VariableContext<BlazonContext> BlazonEzVariableContext = new VariableContext<BlazonContext>();
        public BlazonContext Blazon
        {
            get { return BlazonEzVariableContext.Value; }
            set { BlazonEzVariableContext.Value = value; }
        }
        
        private readonly Property<Sprite> _privatePremiumSpriteProperty = new Property<Sprite>();
        public Property<Sprite> PremiumSpriteProperty { get { return _privatePremiumSpriteProperty; } }
        public Sprite PremiumSprite
        {
            get { return PremiumSpriteProperty.GetValue(); }
            set { PremiumSpriteProperty.SetValue(value); }
        }
        
        private readonly Property<bool> _privateIsPremiumProperty = new Property<bool>();
        public Property<bool> IsPremiumProperty { get { return _privateIsPremiumProperty; } }
        public bool IsPremium
        {
            get { return IsPremiumProperty.GetValue(); }
            set { IsPremiumProperty.SetValue(value); }
        }

        /// <summary>
        /// Returns false if either side is null. Two badges that share the same premium sprite
        /// instance are equal at once, whatever their parts. Otherwise base, ornament and blazon
        /// must all match through IsEqualTo. Those checks compare sprites only, so badges that
        /// differ only in colour count as equal.
        /// </summary>
        public static bool Equals(BadgeContext badge1, BadgeContext badge2)
        {
            if (badge1 == null || badge2 == null)
                return false;

            if( badge1.PremiumSprite != null && badge2.PremiumSprite != null && badge1.PremiumSprite.GetInstanceID() == badge2.PremiumSprite.GetInstanceID())
                return true;

            return
                badge1.Base.IsEqualTo(badge2.Base) && 
                badge1.Ornament.IsEqualTo(badge2.Ornament) &&
                badge1.Blazon.IsEqualTo(badge2.Blazon);
        }

        /// <summary>
        /// Writes into the target's existing child contexts instead of replacing them, so the
        /// target must already have Base, Ornament and Blazon. Badge is assigned by reference, so
        /// afterwards both contexts edit the same entity.
        /// </summary>
        public static void Copy(BadgeContext badge, BadgeContext source)
        {
            badge.Base.Frame = source.Base.Frame;
            badge.Base.Pattern1 = source.Base.Pattern1;
            badge.Base.ColorPattern1 = source.Base.ColorPattern1;
            badge.Base.Pattern2 = source.Base.Pattern2;
            badge.Base.ColorPattern2 = source.Base.ColorPattern2;
            badge.Ornament.Icon = source.Ornament.Icon;
            badge.Ornament.Color = source.Ornament.Color;
            badge.Blazon.Icon = source.Blazon.Icon;
            badge.Blazon.Color = source.Blazon.Color;
            badge.Badge = source.Badge;
            badge.Info = source.Info;
            badge.PremiumSprite = source.PremiumSprite;
            badge.IsPremium = source.IsPremium;
        }
    }
}
