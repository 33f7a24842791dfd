using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Security;

namespace DM2WebLib
{
    /// <summary>
    /// Time, guid, name and app-type helpers. The app types of each family (and the data types of
    /// mail) are settings, ids separated by commas, whose defaults are the ids the code itself names.
    /// </summary>
    public static class Utilities
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private static HashSet<int> AppTypes(string family, string defaultIds)
        {
            return Ids(family + "AppTypes", defaultIds);
        }

        private static HashSet<int> Ids(string key, string defaultIds)
        {
            return new HashSet<int>(dmConf.GetGenericStringVal(key, defaultIds)
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(id => int.Parse(id.Trim(), CultureInfo.InvariantCulture)));
        }

        public static List<int> EmailAppTypesList
        {
            get { return AppTypes("Email", "54,56,137").ToList(); }
        }

        public static List<int> FileAppTypesList
        {
            get { return AppTypes("File", "33,42").ToList(); }
        }

        public static List<int> BackedupFilesAppTypeList
        {
            get { return AppTypes("BackedupFiles", "33").ToList(); }
        }

        public static bool isEmailTypeIDA(int appType)
        {
            return EmailAppTypesList.Contains(appType);
        }

        public static bool isEmailTypeIDA(int appType, int dataType)
        {
            return isEmailTypeIDA(appType) || Ids("EmailDataTypes", "5").Contains(dataType);
        }

        public static bool isLotusNotesTypeIDA(int appType) { return AppTypes("LotusNotes", "90").Contains(appType); }
        public static bool isFileSystemTypeIDA(int appType) { return FileAppTypesList.Contains(appType); }
        public static bool isSharePointTypeIDA(int appType) { return AppTypes("SharePoint", "78").Contains(appType); }
        public static bool isCloudTypeIDA(int appType) { return AppTypes("Cloud", APPTYPECONSTANTS.CV_APPTYPE_CLOUD_APPS.ToString(CultureInfo.InvariantCulture)).Contains(appType); }
        public static bool isOnlineExchangeTypeIDA(int appType) { return AppTypes("OnlineExchange", "137").Contains(appType); }
        public static bool isOnlineFileSystemTypeIDA(int appType) { return AppTypes("OnlineFileSystem", string.Empty).Contains(appType); }
        public static bool isDocumentumTypeIDA(int appType) { return AppTypes("Documentum", string.Empty).Contains(appType); }
        public static bool isWBAAppType(int appType) { return AppTypes("WBA", string.Empty).Contains(appType); }
        public static bool isArchivedMailType(int appType) { return AppTypes("ArchivedMail", string.Empty).Contains(appType); }
        public static bool isArchivedFileType(int appType) { return AppTypes("ArchivedFile", string.Empty).Contains(appType); }
        public static bool isArchiveExMailType(int appType) { return AppTypes("ArchiveExMail", string.Empty).Contains(appType); }
        public static bool isComplianceArchiverApptype(int appType) { return AppTypes("ComplianceArchiver", string.Empty).Contains(appType); }

        /// <summary>The back end runs inside the web-service host unless the settings say otherwise.</summary>
        public static bool isWebContext()
        {
            return dmConf.GetGenericBoolVal("WebContext", true);
        }

        public static bool isCvLegalHoldProcess()
        {
            return dmConf.GetGenericBoolVal("LegalHoldProcess", false);
        }

        public static bool IsSystemUser(string userName)
        {
            return dmConf.GetGenericStringVal("SystemUsers", "system").Split(',').Any(u => string.Equals(u.Trim(), userName, StringComparison.OrdinalIgnoreCase));
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
                action(item);
        }

        public static long getUnixTimeFromDateTime(this DateTime time)
        {
            return (long)(ToUtc(time) - Epoch).TotalSeconds;
        }

        public static long DateTimeToUnixTime(DateTime time)
        {
            return getUnixTimeFromDateTime(time);
        }

        public static long GetDateTimeInMilliSeconds(DateTime time)
        {
            return (long)(ToUtc(time) - Epoch).TotalMilliseconds;
        }

        private static DateTime ToUtc(DateTime time)
        {
            return time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);
        }

        /// <summary>The UTC time of the unix seconds.</summary>
        public static DateTime getDateTimeFromUnixSeconds(long seconds)
        {
            return Epoch.AddSeconds(seconds);
        }

        /// <summary>The local time of the unix seconds.</summary>
        public static DateTime UnixTimeToDateTime(ulong seconds)
        {
            return Epoch.AddSeconds(seconds).ToLocalTime();
        }

        /// <summary>"1.5 MB" style size of a byte count.</summary>
        public static string getSizeString(double bytes)
        {
            string[] units = { "Bytes", "KB", "MB", "GB", "TB", "PB" };
            int unit = 0;
            while (bytes >= 1024 && unit < units.Length - 1)
            {
                bytes /= 1024;
                unit++;
            }
            return string.Format(CultureInfo.InvariantCulture, unit == 0 ? "{0:0} {1}" : "{0:0.##} {1}", bytes, units[unit]);
        }

        /// <summary>The text with the characters XML markup gives meaning to escaped.</summary>
        public static string FormatXMLString(string text)
        {
            return SecurityElement.Escape(text ?? string.Empty);
        }

        /// <summary>A file name the web server serves as is: characters no file name or url path may hold become '_'.</summary>
        public static string EscapeFileNameForIIS(string name)
        {
            char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|', '%', '&', '+', '#' }).ToArray();
            return new string((name ?? string.Empty).Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>The item's guid, derived from its content id, modified time and size.</summary>
        public static string GenerateturboGUID(string contentId, int modifiedTime, long size)
        {
            using (MD5 md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}", contentId, modifiedTime, size)))).ToString();
        }

        /// <summary>The guid as an LDAP octet string: each byte of its binary form as \xx.</summary>
        public static string GetOctetFormatGuid(string guid)
        {
            return string.Concat(Guid.Parse(guid).ToByteArray().Select(b => "\\" + b.ToString("x2", CultureInfo.InvariantCulture)));
        }

        /// <summary>The guid in the upper-case form Exchange shows, in braces where asked.</summary>
        public static string GetExchangeFormatGuid(string guid, bool withBraces = false)
        {
            return Guid.Parse(guid).ToString(withBraces ? "B" : "D").ToUpperInvariant();
        }
    }
}
