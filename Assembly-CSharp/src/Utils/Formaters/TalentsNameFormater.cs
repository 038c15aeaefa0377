using System;
using QuaneRel.Db.Model.Entities.Static;

namespace Utils.Formaters
{
    /// <summary>
    /// Formats a talent into its localization key: "C" gives its class name ("UNIVERSAL" for
    /// talents of no class), "N" its name; FormatLong and FormatShort are the keys' formats.
    /// </summary>
    public class TalentsNameFormater : IFormatProvider, ICustomFormatter
    {
        public string FormatLong
        {
            get { return "{0:C}_{0:N}_DESC"; }
        }

        public string FormatShort
        {
            get { return "{0:C}_{0:N}_SHORT_DESC"; }
        }

        public object GetFormat(Type formatType)
        {
            return formatType == typeof(ICustomFormatter) ? this : null;
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            var ability = arg as Ability;
            if (ability == null)
            {
                return arg == null ? string.Empty : arg.ToString();
            }
            switch (format)
            {
                case "C":
                    return ability.Class == null || ability.IsUniversal ? "UNIVERSAL" : ability.Class.Name;
                case "N":
                    return ability.Name;
                default:
                    return ability.Id.ToString();
            }
        }
    }
}
