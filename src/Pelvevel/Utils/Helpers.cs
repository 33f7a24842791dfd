using System;
using System.Globalization;

namespace Pelvevel.Utils
{
    /// <summary>
    /// Conversions between DateTime, Unix time (seconds since 1970-01-01 UTC) and the index's date format.
    /// </summary>
    public static class Helpers
    {
        private const string SolrDateFormat = "yyyy-MM-ddTHH:mm:ssZ";
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime MinimumUnixTime()
        {
            return Epoch;
        }

        // An int, as the edge criteria keep an item's modified time.
        public static int DateTimeToUnixTime(DateTime time)
        {
            return (int)(time.ToUniversalTime() - Epoch).TotalSeconds;
        }

        public static string DateTimeToUnixTimeAsString(DateTime time)
        {
            return DateTimeToUnixTime(time).ToString(CultureInfo.InvariantCulture);
        }

        public static DateTime UnixTimeToDateTime(long unixTime)
        {
            return Epoch.AddSeconds(unixTime);
        }

        public static DateTime UnixTimeToDateTime(string unixTime)
        {
            return UnixTimeToDateTime(long.Parse(unixTime, CultureInfo.InvariantCulture));
        }

        public static string FormSOLRDateTime(DateTime time)
        {
            return time.ToUniversalTime().ToString(SolrDateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A Unix time given as text in the index's date format; text that is not a number comes back as it is.
        /// </summary>
        public static string ConvertUnixTimeToSOLRDateTime(string unixTime)
        {
            long seconds;
            return long.TryParse(unixTime, out seconds) ? FormSOLRDateTime(UnixTimeToDateTime(seconds)) : unixTime;
        }

        public static string EncodeStringInCDATA(string value)
        {
            return "<![CDATA[" + (value ?? String.Empty).Replace("]]>", "]]]]><![CDATA[>") + "]]>";
        }
    }
}
