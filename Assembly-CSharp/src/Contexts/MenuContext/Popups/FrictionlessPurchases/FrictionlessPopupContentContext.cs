/*
 * Abstract base for the content items of the frictionless purchase popups. It holds the bindable
 * values they share: name, description, visibility, description colour, pack image and an
 * enough-currency flag. Subclasses fill their own fields and then call Configure(name,
 * description), which sets the shared text, shows the item and clears the currency flag.
 * GetRarityColor turns a rarity id into the colour string that subclasses assign to
 * DescriptionColor.
 */
using QuaneRel.InGame;
using QuaneRel.UI;
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Contexts.MenuContext.Popups.FrictionlessPurchases
{
    public abstract class FrictionlessPopupContentContext : EZData.Context
    {
        private readonly EZData.Property<string> _privateNameProperty = new EZData.Property<string>();
        private readonly EZData.Property<string> _privateDescriptionProperty = new EZData.Property<string>();
        private readonly EZData.Property<bool> _privateVisibleProperty = new EZData.Property<bool>();
        private readonly EZData.Property<string> _privateTextColorProperty = new EZData.Property<string>();
        private readonly EZData.Property<Sprite> _privatePackImageProperty = new EZData.Property<Sprite>();
        private readonly EZData.Property<bool> _privateEnoughCurrencyProperty = new EZData.Property<bool>();

        /// <summary>
        /// The constructor is protected, so only subclasses create instances.
        /// </summary>
        protected FrictionlessPopupContentContext()
        {
        }

        /// <summary>
        /// Every call sets Visible to true and EnoughCurrency to false. DescriptionColor and
        /// PackImage are left alone, so callers set those themselves.
        /// </summary>
        protected virtual void Configure(string name, string description)
        {
            Name = name;
            Description = description;
            Visible = true;
            EnoughCurrency = false;
        }

        /// <summary>
        /// Ids 1 to 4 return the strings labelled in their cases. Any other id, including 0 or a
        /// negative one, returns the same string as 1; for example, 3 returns "9013FEFF" and 7
        /// returns "FFFFFFFF".
        /// </summary>
        protected string GetRarityColor(int rarityId)
        {
            switch (rarityId)
            {
                case 1: //Common
                    return "FFFFFFFF";
                case 2: //Rare
                    return "4A90E2FF";
                case 3: //Epic
                    return "9013FEFF";
                case 4: //Legend
                    return "E8AC25FF";
                default:
                    return "FFFFFFFF";
            }
        }

        public EZData.Property<string> NameProperty
        {
            get { return _privateNameProperty; }
        }

        public string Name
        {
            get { return NameProperty.GetValue(); }
            set { NameProperty.SetValue(value); }
        }

        public EZData.Property<string> DescriptionProperty
        {
            get { return _privateDescriptionProperty; }
        }

        public string Description
        {
            get { return DescriptionProperty.GetValue(); }
            set { DescriptionProperty.SetValue(value); }
        }

        public EZData.Property<bool> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }

        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }

        /// <summary>
        /// There is no DescriptionColorProperty. DescriptionColor reads and writes this
        /// TextColorProperty instead.
        /// </summary>
        public EZData.Property<string> TextColorProperty
        {
            get { return _privateTextColorProperty; }
        }

        public string DescriptionColor
        {
            get { return TextColorProperty.GetValue(); }
            set { TextColorProperty.SetValue(value); }
        }

        public EZData.Property<Sprite> PackImageProperty
        {
            get { return _privatePackImageProperty; }
        }

        public Sprite PackImage
        {
            get { return PackImageProperty.GetValue(); }
            set { PackImageProperty.SetValue(value); }
        }

        /// <summary>
        /// Within these files EnoughCurrency is only ever set, to false, by Configure.
        /// </summary>
        public EZData.Property<bool> EnoughCurrencyProperty
        {
            get { return _privateEnoughCurrencyProperty; }
        }

        public bool EnoughCurrency
        {
            get { return EnoughCurrencyProperty.GetValue(); }
            set { EnoughCurrencyProperty.SetValue(value); }
        }
    }
}
