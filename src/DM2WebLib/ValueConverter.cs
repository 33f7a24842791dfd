using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DM2WebLib
{
    /// <summary>
    /// Converters of exported field values: each takes the value (as the index returns it) and the
    /// converter's own input (a lookup map, a time zone id) and gives the text to export.
    /// </summary>
    public static class ValueConverter
    {
        public delegate string Converter(object value, object converterInput);

        public class ValueConverterInput
        {
            public Converter convert;
            public object converterInput;
        }

        private static string Text(object value)
        {
            return value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>The path with Windows separators and without a trailing one.</summary>
        public static string ConvertFilePath(object value, object converterInput)
        {
            string path = Text(value).Replace('/', '\\');
            return path.Length > 1 ? path.TrimEnd('\\') : path;
        }

        private static DateTime? ToUtcTime(object value)
        {
            if (value is DateTime)
                return ((DateTime)value).ToUniversalTime();
            long seconds;
            if (long.TryParse(Text(value), NumberStyles.Integer, CultureInfo.InvariantCulture, out seconds))
                return seconds <= 0 ? (DateTime?)null : Utilities.getDateTimeFromUnixSeconds(seconds);
            DateTime parsed;
            return DateTime.TryParse(Text(value), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out parsed)
                ? parsed : (DateTime?)null;
        }

        /// <summary>Unix seconds; empty for no time or one before 1970.</summary>
        public static string ConvertToUnixTime(object value, object converterInput)
        {
            DateTime? time = ToUtcTime(value);
            return time.HasValue && time.Value.Year >= 1970 ? Utilities.getUnixTimeFromDateTime(time.Value).ToString(CultureInfo.InvariantCulture) : string.Empty;
        }

        /// <summary>The time in the client's time zone (the input names it), as yyyy-MM-dd HH:mm:ss.</summary>
        public static string ConvertToClientTime(object value, object converterInput)
        {
            DateTime? time = ToUtcTime(value);
            if (!time.HasValue)
                return string.Empty;
            TimeZoneInfo zone;
            if (!TimeZoneInfo.TryFindSystemTimeZoneById(Text(converterInput), out zone))
                zone = TimeZoneInfo.Local;
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(time.Value, DateTimeKind.Utc), zone).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>A flag (0/1 or true/false) as Yes or No.</summary>
        public static string ConvertToYesNoString(object value, object converterInput)
        {
            string text = Text(value).Trim();
            bool flag;
            long number;
            if (bool.TryParse(text, out flag) || (long.TryParse(text, out number) && ((flag = number != 0) || true)))
                return flag ? "Yes" : "No";
            return text;
        }

        /// <summary>The client's name from the input's id-to-name map; an unknown id stays as it is.</summary>
        public static string ConvertToClientName(object value, object converterInput)
        {
            Dictionary<int, string> names = converterInput as Dictionary<int, string>;
            int id;
            string name;
            return names != null && int.TryParse(Text(value), out id) && names.TryGetValue(id, out name) ? name : Text(value);
        }

        /// <summary>The names of the tags (guids separated by commas) from the input's guid-to-name map.</summary>
        public static string ConvertToTagName(object value, object converterInput)
        {
            Dictionary<string, string> names = converterInput as Dictionary<string, string> ?? new Dictionary<string, string>();
            return string.Join(",", Text(value).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(guid => guid.Trim()).Select(guid => names.ContainsKey(guid) ? names[guid] : guid));
        }
    }
}
