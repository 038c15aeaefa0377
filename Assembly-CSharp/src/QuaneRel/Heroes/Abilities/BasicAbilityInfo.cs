/*
 * Base class for ability tooltip text. It builds a localization key from the ability's class and
 * name, then reads the name, general description and effect description from the "localization"
 * table through Language.Get. Values added in order with AddParameter fill the effect text's {0},
 * {1} and further placeholders, each wrapped in a rich-text color tag. Subclasses set Cooldown,
 * BoostValue and NeedLockedTarget and may override Configure.
 */
using System.Collections.Generic;
using System.Text;
using QuaneRel.Common;
using QuaneRel.Db.Model.AbilitySettings;

namespace QuaneRel.Heroes.Abilities
{
    public abstract class BasicAbilityInfo
    {
        protected StringBuilder Builder = new StringBuilder();

        #region Constants
        public readonly string NAME_COLOR = "#FFFFFF";
        public readonly string DESCRIPTION_COLOR = "#8F9092";
        public readonly string EFFECT_COLOR = "#8F9092";
        public readonly string TARGET_COLOR = "#FFFFFF";
        public readonly string DURATION_COLOR = "#FFFFFF";
        public readonly string COOLDOWN_COLOR = "#FFFFFF";
        public readonly string DAMAGE_COLOR = "#FFFFFF";
        public readonly string STAMINA_COLOR = "#FFFFFF";
        public readonly string ARMOUR_COLOR = "#FFFFFF";
        public readonly string DISTANCE_COLOR = "#FFFFFF";
        public readonly string HP_COLOR = "#FFFFFF";
        public readonly string CHANCE_COLOR = "#FFFFFF";
        public readonly string SPEED_COLOR = "#FFFFFF";
        public readonly string STUN_COLOR = "#FFFFFF";
        #endregion

        /// <summary>
        /// These parallel lists pair each color with the parameter at the same index.
        /// </summary>
        private readonly List<string> _colors = new List<string>();
        private readonly List<object> _parameters = new List<object>();

        protected string Key { get; private set; }
        protected bool Doubled { get; private set; }

        protected ComplexAbilitySettings ComplexSettings { get; private set; }
        public BasicAbilitySettings Settings { get; set; }

        protected BasicAbilityInfo(ComplexAbilitySettings settings, bool doubled)
        {
            // For example, class "Archer" with name "Triple Shot" gives the key
            // "ARCHER_TRIPLESHOT".
            Key = (settings.DbEntity.Class.Name + "_" + settings.DbEntity.Name.Replace(" ", string.Empty)).ToUpper();
            Doubled = doubled;
            ComplexSettings = settings;
        }

        /// <summary>
        /// This constructor leaves Key and ComplexSettings null and Doubled false.
        /// </summary>
        protected BasicAbilityInfo()
        {
        }

        public virtual void Configure()
        {
        }

        public string Name
        {
            get
            {
                // The shared Builder is cleared before each use. ToString returns a new string, so
                // later reuse does not alter earlier results.
                Builder.Length = 0;
                return Builder.Append(Language.Get(Key, "localization")).ToString();
            }
        }

        public string CommonDescription
        {
            get
            {
                Builder.Length = 0;
                return Builder.Append(Language.Get(string.Format("{0}_DESC", Key), "localization")).ToString();
            }
        }

        /// <summary>
        /// Returns this so calls can chain. The lists are never cleared, so repeated calls keep
        /// adding parameters.
        /// </summary>
        public BasicAbilityInfo AddParameter(string color, object parameter)
        {
            _colors.Add(color);
            _parameters.Add(parameter);
            return this;
        }

        public string EffectDescription
        {
            get
            {
                string effect = Language.Get(string.Format("{0}_EFFECT_DESC", Key), "localization");
                // Literal "NEWLINE" tokens in the localized text become real line breaks.
                effect = effect.Replace("NEWLINE", "\n");
                // With no parameters the text skips string.Format, so any braces stay literal.
                if (_parameters.Count > 0)
                {
                    var args = new object[_parameters.Count];
                    for (int i = 0; i < _parameters.Count; i++)
                    {
                        args[i] = string.Format("<color={0}>{1}</color>", _colors[i], _parameters[i]);
                    }
                    // Given "Deals {0} damage" and AddParameter(DAMAGE_COLOR, 50), the result is
                    // "Deals <color=#FFFFFF>50</color> damage". A placeholder index at or past the
                    // argument count makes string.Format throw FormatException.
                    effect = string.Format(effect, args);
                }
                return effect;
            }
        }

        public float Cooldown { get; protected set; }
        public float BoostValue { get; protected set; }
        public bool NeedLockedTarget { get; protected set; }
    }
}
