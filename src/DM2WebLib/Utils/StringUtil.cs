using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DM2WebLib.Utils
{
    public static class StringUtil
    {
        public static string JoinValues<T>(string separator, IEnumerable<T> values)
        {
            return values == null ? string.Empty : string.Join(separator, values);
        }

        public static string ToCommaSepValue<T, TValue>(this IEnumerable<T> items, Func<T, TValue> selector)
        {
            return JoinValues(",", items == null ? null : items.Select(selector));
        }

        public static string ToCommaSepValue<T>(this IEnumerable<T> items, Func<T, string> selector) => ToCommaSepValue<T, string>(items, selector);

        public static string ReplaceFirstOccurance(string text, string search, string replacement)
        {
            int at = string.IsNullOrEmpty(text) || string.IsNullOrEmpty(search) ? -1 : text.IndexOf(search, StringComparison.Ordinal);
            return at < 0 ? text : text.Substring(0, at) + replacement + text.Substring(at + search.Length);
        }

        /// <summary>The text with only its letters, digits and underscores.</summary>
        public static string RemoveSpecialCharacters(string text)
        {
            return new string((text ?? string.Empty).Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
        }

        /// <summary>What a password is shown as: a mask, empty for no password.</summary>
        public static string GetPasswordRepresentation(string password)
        {
            return string.IsNullOrEmpty(password) ? string.Empty : "********";
        }

        public static bool IsASCII(string text)
        {
            return (text ?? string.Empty).All(c => c < 128);
        }

        /// <summary>One key for a set of ids, whatever their order or repetitions.</summary>
        public static string BuildKeyForIDList<T>(IEnumerable<T> ids, char separator)
        {
            return ids == null ? string.Empty : string.Join(separator.ToString(), ids.Distinct().OrderBy(id => id));
        }

        /// <summary>The text between the first start marker and the end marker after it, or null.</summary>
        public static string BetweenStrings(string text, string start, string end)
        {
            int from = text == null ? -1 : text.IndexOf(start, StringComparison.Ordinal);
            if (from < 0)
                return null;
            from += start.Length;
            int to = text.IndexOf(end, from, StringComparison.Ordinal);
            return to < 0 ? null : text.Substring(from, to - from);
        }
    }
}
