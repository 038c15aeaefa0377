/*
 * Bindable view model for one character's summary row: class icon, level, name, tier, unlock
 * state, star list, and play-time text with a bar value. Most values are EZData properties whose
 * wrappers write straight through. Two setters carry logic: ClassLevel blanks non-positive levels,
 * and Selected also recolors the level text. ClassId and Lifetime are plain properties with no
 * bindable holder.
 */
using EZData;
using QuaneRel.UI.Menu.Heroes;
using UnityEngine;

namespace QuaneRel.Profiles
{
    public class StatBriefCharacter : EZData.Context
    {
        /// <summary>
        /// Plain values; setting them raises no property change for views.
        /// </summary>
        public int ClassId { get; set; }

        public int Lifetime { get; set; }

        #region ezvariables
        
        /// <summary>
        /// Each holder is readonly, so a view bound to it keeps working while values change; the
        /// wrapper below reads and writes through it.
        /// </summary>
        private readonly Property<string>        _privateClassIconProperty = new Property<string>();

        public Property<string> ClassIconProperty
        {
            get { return this._privateClassIconProperty; }
        }

        public string ClassIcon
        {
            get { return this.ClassIconProperty.GetValue(); }
            set { this.ClassIconProperty.SetValue(value, false); }
        }

        private readonly Property<string>        _privateClassLevelProperty = new Property<string>();

        public Property<string> ClassLevelProperty
        {
            get { return this._privateClassLevelProperty; }
        }

        public string ClassLevel
        {
            get { return this.ClassLevelProperty.GetValue(); }
            set
            {
                // Non-empty input is parsed as an int and kept only if positive: "5" stays "5",
                // while "0" or "-3" becomes an empty string, as do null and "". Text that is not a
                // whole number makes int.Parse throw a FormatException.
                if(!string.IsNullOrEmpty(value) && int.Parse(value) > 0)
                {
                    this.ClassLevelProperty.SetValue(value, false);
                } else
                {
                    this.ClassLevelProperty.SetValue(string.Empty, false);
                }
            }
        }

        private readonly Property<bool>        _privateSelectedProperty = new Property<bool>();

        public Property<bool> SelectedProperty
        {
            get { return this._privateSelectedProperty; }
        }

        public bool Selected
        {
            get { return this.SelectedProperty.GetValue(); }
            set
            {
                this.SelectedProperty.SetValue(value, false);
                // Setting Selected also sets the level color: yellow when true, grey when false.
                ClassLevelColor = value;
            }
        }

        private readonly Property<bool>        _privateIsMeleeProperty = new Property<bool>();

        public Property<bool> IsMeleeProperty
        {
            get { return this._privateIsMeleeProperty; }
        }

        public bool IsMelee
        {
            get { return this.IsMeleeProperty.GetValue(); }
            set { this.IsMeleeProperty.SetValue(value, false); }
        }

        private readonly Property<int>         _privateTierProperty = new Property<int>();

        public Property<int> TierProperty
        {
            get { return this._privateTierProperty; }
        }

        public int Tier
        {
            get { return this.TierProperty.GetValue(); }
            set { this.TierProperty.SetValue(value, false); }
        }

        private readonly Property<Color>       _privateClassLevelColorProperty = new Property<Color>();

        public Property<Color> ClassLevelColorProperty
        {
            get { return _privateClassLevelColorProperty; }
        }
        
        private bool ClassLevelColor
        {
            // Reads back as true only when the stored color is exactly Color.yellow, so any other
            // color, including grey, reads false.
            get { return this.ClassLevelColorProperty.GetValue() == Color.yellow; }
            // Only the Selected setter writes this; views bind to the color property.
            set { this.ClassLevelColorProperty.SetValue(value ? Color.yellow : Color.grey, false);}
        }

        private readonly Property<bool>        _privateUnlockedProperty = new Property<bool>();

        public Property<bool> UnlockedProperty
        {
            get { return this._privateUnlockedProperty; }
        }

        public bool Unlocked
        {
            get { return this.UnlockedProperty.GetValue(); }
            set { this.UnlockedProperty.SetValue(value, false); }
        }

        private readonly Property<bool>        _privateTierReqProperty = new Property<bool>();

        public Property<bool> TierReqProperty
        {
            get { return this._privateTierReqProperty; }
        }

        public bool TierReq
        {
            get { return this.TierReqProperty.GetValue(); }
            set { this.TierReqProperty.SetValue(value, false); }
        }

        /// <summary>
        /// Readonly: the list instance never changes, so stars are added or removed in place.
        /// </summary>
        private readonly Collection<HeroElementStar>        _privateStars = new Collection<HeroElementStar>();

        public Collection<HeroElementStar> Stars
        {
            get { return this._privateStars; }
        }

        private readonly Property<string>      _privateNameProperty = new Property<string>();

        public Property<string> NameProperty
        {
            get { return this._privateNameProperty; }
        }

        public string Name
        {
            get { return this.NameProperty.GetValue(); }
            set { this.NameProperty.SetValue(value, false); }
        }

        private readonly Property<string>      _privateHoursProperty = new Property<string>();

        public Property<string> HoursProperty
        {
            get { return this._privateHoursProperty; }
        }

        public string Hours
        {
            get { return this.HoursProperty.GetValue(); }
            set { this.HoursProperty.SetValue(value, false); }
        }

        private readonly Property<float>       _privateHoursBarProperty = new Property<float>();

        public Property<float> HoursBarProperty
        {
            get { return this._privateHoursBarProperty; }
        }

        public float HoursBar
        {
            get { return this.HoursBarProperty.GetValue(); }
            set { this.HoursBarProperty.SetValue(value, false); }
        }
        #endregion
    }
}
