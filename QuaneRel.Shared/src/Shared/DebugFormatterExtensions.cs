/*
 * Turns any value into length-bounded text for diagnostics. The public DebugFormat picks a
 * formatter by runtime type. Wrappers are unwrapped and strings are marked, while dictionaries,
 * byte sequences and other enumerables become lists; anything else uses ToString. The list
 * formatters format each element through the public entry with a smaller limit, and share one
 * builder that truncates with an ellipsis. Exceptions raised while formatting come back as text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Aqla.DtoHelpers;

namespace QuaneRel.Shared
{
    public static class DebugFormatterExtensions
    {
        public static InvalidOperationException ToInvalidOperationException(this IEnumerable<string> errors)
        {
            return new InvalidOperationException(String.Join("\r\n", errors.ToArray()));
        }

        static string DebugFormat(IDictionary dictionary, int maxLength, bool collectionTypes = true)
        {
            var dictType = dictionary.GetType();
            var typeString = dictType.Name;
            // Strips the generic arity suffix, e.g. Dictionary`2 becomes Dictionary.
            var i = typeString.LastIndexOf("`", StringComparison.Ordinal);
            if (i > -1)
            {
                typeString = typeString.Substring(0, i);
            }
            var genericType = dictType.GetInterfaces().FirstOrDefault(x => x.IsGenericType && x.FullName.StartsWith(typeof(IDictionary<,>).Namespace + ".IDictionary", StringComparison.Ordinal));
            var args = genericType?.GetGenericArguments();
            if (args != null && args.Length == 2)
            {
                // A plain Dictionary shows only its arguments, e.g. <String,Int32>. Other types
                // keep their name, e.g. SortedList<K:String,V:Int32>.
                if (typeString != "Dictionary")
                {
                    typeString += string.Format("<K:{0},V:{1}>", args[0].Name, args[1].Name);
                }
                else
                {
                    typeString = string.Format("<{0},{1}>", args[0].Name, args[1].Name);
                }
            }
            if (!collectionTypes)
            {
                typeString = null;
            }
            // Keys get a third of the limit (at least 10), values the full limit, and each entry
            // reads key = value.
            return DebugFormat(typeString, dictionary.Keys, maxLength, (sb, k) => sb.AppendFormat("{0} = {1}", DebugFormat(k, Math.Max(10, maxLength / 3), true), DebugFormat(dictionary[k], maxLength, true)));
        }

        // ReSharper disable once InconsistentNaming
        static string DebugFormat(IEnumerable<byte> bytes, int maxLength, bool collectionTypes = true)
        {
            var a = bytes.ToArray();
            var prefix = string.Concat("(", a.Length, ") ");
            // Takes about a third of the limit in bytes, less the prefix, with at least one. For
            // example, maxLength 30 with 100 bytes gives 10+1-6 = 5 bytes in hyphenated hex.
            return prefix + BitConverter.ToString(a.Take(Math.Max(1, maxLength / 3 + 1 - prefix.Length)).ToArray());
        }

        static StringBuilder TrimStringBuilder(int maxLength, StringBuilder sb)
        {
            // Cuts to three below the limit, so the appended ellipsis ends exactly at maxLength.
            sb.Length = maxLength - 3;
            sb.Append("...");
            return sb;
        }

        static string DebugFormat(IEnumerable value, int maxLength, bool collectionTypes = true)
        {
            var type = value.GetType();
            string typeString = null;
            // Arrays of primitives get no label, and other arrays use their type name, e.g.
            // String[]. Generic non-array enumerables are labelled by element type plus [], e.g. a
            // List<int> shows Int32[].
            if (type.IsArray)
            {
                if (!type.GetElementType().IsPrimitive)
                {
                    typeString = type.Name;
                }
            }
            else
            {
                var collectionType = type.GetInterfaces().FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IEnumerable<>));
                if (collectionType != null)
                {
                    var elementType = collectionType.GetGenericArguments()[0];
                    if (!type.IsPrimitive)
                    {
                        typeString = elementType.Name + "[]";
                    }
                }
            }
            if (!collectionTypes)
            {
                typeString = null;
            }
            return DebugFormat(typeString, value, maxLength, (sb, el) => sb.Append(DebugFormat(el, Math.Max(10, maxLength / 3), true)));
        }

        static string DebugFormat(string elementTypeName, IEnumerable value, int maxLength, Action<StringBuilder, object> writer)
        {
            if (value == null)
            {
                return "";
            }
            // Reserves room for the closing brace. For example, limit 20 becomes 17, an
            // overflowing buffer is cut to 14 plus "...", and the result is 19 characters.
            maxLength -= 3;
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(elementTypeName))
            {
                sb.Append(elementTypeName);
                sb.Append(" ");
            }
            var coll = value as ICollection;
            if (coll != null)
            {
                sb.Append("(");
                sb.Append(coll.Count);
                sb.Append(") ");
            }
            sb.Append("{");
            // A label already past the limit returns with just the ellipsis, no elements and no
            // closing brace.
            if (sb.Length >= maxLength)
            {
                sb = TrimStringBuilder(maxLength, sb);
                return sb.ToString();
            }
            var first = true;
            foreach (var el in value)
            {
                if (!first)
                {
                    sb.Append(", ");
                }
                else
                {
                    sb.Append(" ");
                    first = false;
                }
                writer(sb, el);
                if (sb.Length >= maxLength)
                {
                    sb = TrimStringBuilder(maxLength, sb);
                    break;
                }
            }
            sb.Append(" }");
            return sb.ToString();
        }

        public static string DebugFormat(this object value, int maxLength = 2000, bool collectionTypes = true)
        {
            // The minimum of 6 keeps the trimmed length (limit minus 3, then minus 3 again) from
            // going negative.
            if (maxLength < 6)
            {
                throw new ArgumentOutOfRangeException("maxLength");
            }
            try
            {
                if (value == null)
                {
                    return "<null>";
                }
                var wr = value as IWrapper;
                if (wr != null)
                {
                    return DebugFormat(wr.Value, maxLength, collectionTypes);
                }
                var str = value as string;
                if (str != null)
                {
                    // Empty strings show as <empty>. Strings with whitespace, angle brackets,
                    // control or punctuation characters are wrapped as { text } so their edges are
                    // visible. Strings are not truncated.
                    return str.Length == 0 ? "<empty>" : str.Any(c => char.IsWhiteSpace(c) || c == '<' || c == '>' || char.IsControl(c) || char.IsPunctuation(c)) ? string.Format("{{ {0} }}", str) : str;
                }
                var dictionary = value as IDictionary;
                if (dictionary != null)
                {
                    return DebugFormat(dictionary, maxLength, collectionTypes);
                }
                var bytes = value as IEnumerable<byte>;
                if (bytes != null)
                {
                    var type = bytes.GetType();
                    // The runtime lets some non-byte arrays match IEnumerable<byte>, so arrays
                    // count as bytes only when their element type is byte; others go to the
                    // general list.
                    if (!type.IsArray || type.GetElementType() == typeof(byte))
                    {
                        return (DebugFormat(bytes, maxLength, collectionTypes));
                    }
                }
                var enumerable = value as IEnumerable;
                if (enumerable != null)
                {
                    return DebugFormat(enumerable, maxLength, collectionTypes);
                }
                // string.Concat yields the value's ToString, or empty text if that returns null.
                return string.Concat(value);
            }
            catch (Exception ex)
            {
                return string.Format("{{ formatting error: {0}}}", ex);
            }
        }
    }
}
