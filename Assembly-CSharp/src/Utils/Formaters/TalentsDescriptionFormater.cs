/*
 * Format is reached through string.Format with this object as provider: GetFormat returns itself
 * as the custom formatter, and Format turns each AbilityDescriptionValue into a rounded number.
 * Configure has to run before formatting, or values are read at level 0.
 */
using System;
using System.Globalization;
using QuaneRel.Db.Model;

namespace Utils.Formaters
{
    /// <summary>
    /// Formats a talent's description values at the configured upgrade level; "%" shows a value
    /// as a percent.
    /// </summary>
    public class TalentsDescriptionFormater : IFormatProvider, ICustomFormatter
    {
        private int _level;

        public void Configure(int level)
        {
            _level = level;
        }

        public object GetFormat(Type formatType)
        {
            return formatType == typeof(ICustomFormatter) ? this : null;
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            var value = arg as AbilityDescriptionValue;
            if (value == null)
            {
                return arg == null ? string.Empty : arg.ToString();
            }

            // An effect value is read at _level. Otherwise the parsed float is used, and failing
            // that the parsed int.
            float? number = value.ParsedEffectFloat.HasValue ? value.ParsedEffectFloat.Value.GetValue(_level)
                : value.ParsedFloat ?? value.ParsedInt;
            if (number == null)
            {
                // A value with no number falls back to its raw text.
                return value.Text;
            }
            if (format == "%")
            {
                // A value already turned into a factor (0.25) is shown as 25%.
                var percent = value.IsConvertedPercentToK ? number.Value * 100f : number.Value;
                return Math.Round(percent, 1).ToString(CultureInfo.InvariantCulture) + "%";
            }
            // Invariant culture keeps a dot separator, so 3.14159 prints "3.14".
            return Math.Round(number.Value, 2).ToString(CultureInfo.InvariantCulture);
        }
    }
}
