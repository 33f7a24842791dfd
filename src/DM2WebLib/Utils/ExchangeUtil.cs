using System;
using System.Linq;

namespace DM2WebLib.Utils
{
    /// <summary>Parts of mailbox item paths (\owner\folder\...\item).</summary>
    public static class ExchangeUtil
    {
        private static readonly char[] Separators = { '\\', '/' };

        private static string[] Segments(string path)
        {
            return (path ?? string.Empty).Split(Separators, StringSplitOptions.RemoveEmptyEntries);
        }

        public static void GetOwnerFolderFromPath(string path, out string owner, out string folder)
        {
            string[] segments = Segments(path);
            owner = segments.Length > 0 ? segments[0] : string.Empty;
            folder = string.Join("\\", segments.Skip(1));
        }

        /// <summary>The first segment of the path that is a guid (the mailbox's), or null.</summary>
        public static string GetMailboxGUIDFromPath(string path)
        {
            Guid guid;
            return Segments(path).FirstOrDefault(s => Guid.TryParse(s.Trim('{', '}'), out guid));
        }

        /// <summary>A journal item's path names the mail inside its container file: the container's path.</summary>
        public static string GetJournalMailPath(string path, DM2ContentIndexingMsg.SiteMode siteMode)
        {
            int at = path == null ? -1 : path.TrimEnd(Separators).LastIndexOfAny(Separators);
            return at <= 0 ? path : path.Substring(0, at);
        }
    }
}
