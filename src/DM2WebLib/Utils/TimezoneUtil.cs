using System;

namespace DM2WebLib.Utils
{
    public static class TimezoneUtil
    {
        /// <summary>
        /// The id this runtime knows for a client's time zone, given as a zone id, display name,
        /// standard name or Windows id; an unknown id is handed back unchanged.
        /// </summary>
        public static string GetDotNetTimezoneId(string clientTimezoneId)
        {
            if (string.IsNullOrEmpty(clientTimezoneId))
                return clientTimezoneId;
            foreach (TimeZoneInfo zone in TimeZoneInfo.GetSystemTimeZones())
            {
                if (zone.Id == clientTimezoneId || zone.DisplayName == clientTimezoneId || zone.StandardName == clientTimezoneId)
                    return zone.Id;
            }
            string ianaId;
            return TimeZoneInfo.TryConvertWindowsIdToIanaId(clientTimezoneId, out ianaId) ? ianaId : clientTimezoneId;
        }
    }
}
