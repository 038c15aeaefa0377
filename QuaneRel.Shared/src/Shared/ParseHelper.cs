/*
 * Converts a string to a given type using the invariant culture, with looser rules for bool.
 */
using System;
using System.Globalization;

namespace QuaneRel.Shared
{
    public class ParseHelper
    {
        public static object ParsePropertyValue(Type propertyType, string v, Func<object> defaultValue)
        {
            object result;
            if (propertyType == typeof(bool))
            {
                v = v.Trim().ToLowerInvariant();
                if (v.Length == 0) return defaultValue();
                // Any non-blank text outside this false list counts as true; e.g. "Yes" or "2"
                // gives true, " NO " gives false.
                result = !(v == "false" || v == "no" || v == "n" || v == "f" || v == "0" || v == "-");
            }
            else
            {
                result = Convert.ChangeType(v, propertyType, CultureInfo.InvariantCulture);
            }
            return result;
        }
    }
}
