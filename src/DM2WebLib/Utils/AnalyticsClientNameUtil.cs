using System;

namespace DM2WebLib.Utils
{
    public static class AnalyticsClientNameUtil
    {
        /// <summary>Resolves an analytics engine's client name from host name and port; set by the business layer.</summary>
        public static Func<string, int, string> ClientNameLookUp { get; set; }
    }
}
