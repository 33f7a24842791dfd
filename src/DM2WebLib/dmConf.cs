/*
 * Keeps the back end's settings as one in-memory map, loaded from an XML file, and turns them into
 * typed values. The Settings property loads the file beside the program on first use, and Load can
 * replace the whole map at any time. Every getter goes through GetSetting, which falls back to the
 * caller's default when a key is missing. GetBool and GetNumber also fall back when the text does
 * not parse. Folder settings resolve against the folder of the file last loaded, and the
 * per-datasource flags and SetSetting change only the in-memory map.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using DM2WebLib.CustomGen;
using DM2WebLib.DM2Cache;
using XmlManagedMsg;

namespace DM2WebLib
{
    /// <summary>
    /// Settings of the web back end. They are read from the settings file that ships with the start
    /// (settings.xml beside the program, or the file named by Load); the registry and configuration
    /// names the code asks for are its keys. Relative folders are taken from the program's folder.
    /// </summary>
    public static partial class dmConf
    {
        /// <summary>
        /// Looked for in AppContext.BaseDirectory when nothing has called Load before the first
        /// read of a setting.
        /// </summary>
        public const string SettingsFileName = "settings.xml";

        /// <summary>
        /// Guards settings and baseFolder together, so a reader never sees the folder of one file
        /// with the keys of another.
        /// </summary>
        private static readonly object loadLock = new object();
        /// <summary>
        /// Null until the first read or Load; after that it is always a case-insensitive map, so
        /// key lookups ignore case.
        /// </summary>
        private static Dictionary<string, string> settings;
        private static string baseFolder;

        /// <summary>
        /// Reads the settings file: &lt;settings&gt;&lt;add key="..." value="..."/&gt;...&lt;/settings&gt;.
        /// </summary>
        public static void Load(string path)
        {
            // Keys compare without case, so a later add whose key differs only in case replaces
            // the earlier one. An add without a value attribute stores an empty string.
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // The file is parsed before the lock is taken, so a file that fails to load leaves the
            // current settings and folder untouched.
            foreach (XElement add in XDocument.Load(path).Root.Elements("add"))
                values[(string)add.Attribute("key")] = (string)add.Attribute("value") ?? string.Empty;
            // The map is swapped whole, not merged: keys set by SetSetting, and keys absent from
            // the new file, are gone after this.
            lock (loadLock)
            {
                // Example: Load("conf\settings.xml") run from C:\app gives baseFolder C:\app\conf,
                // and GetFolderSetting resolves relative folders against that.
                baseFolder = Path.GetDirectoryName(Path.GetFullPath(path));
                settings = values;
            }
        }

        private static Dictionary<string, string> Settings
        {
            get
            {
                // Load runs while this lock is held; Monitor locks are re-entrant, so the nested
                // lock inside Load does not block.
                lock (loadLock)
                {
                    if (settings == null)
                    {
                        // Only the first read looks for the file. Once a map exists, a file
                        // created later is read only if Load is called.
                        string path = Path.Combine(AppContext.BaseDirectory, SettingsFileName);
                        if (File.Exists(path))
                            Load(path);
                        else
                        {
                            // With no file, every getter returns its default, and folders resolve
                            // against the program's folder.
                            baseFolder = AppContext.BaseDirectory;
                            settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        }
                    }
                    return settings;
                }
            }
        }

        /// <summary>The value of a key, or defaultValue where the settings do not name it.</summary>
        public static string GetSetting(string key, string defaultValue)
        {
            string value;
            // A key present with an empty value returns the empty string, not defaultValue.
            return Settings.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetSetting(string key, string value)
        {
            // Goes through Settings, so the file is loaded first if needed; the change stays in
            // memory and is never written to the file.
            Settings[key] = value;
        }

        /// <summary>A folder named by the settings, made absolute against the settings file's folder.</summary>
        public static string GetFolderSetting(string key, string defaultValue)
        {
            string folder = GetSetting(key, defaultValue);
            Dictionary<string, string> loaded = Settings;
            // Rooted values are kept as they are; relative ones are joined to baseFolder, and
            // GetFullPath collapses . and .. parts. For example, with the file in C:\app,
            // "..\logs" gives C:\logs.
            return Path.GetFullPath(Path.IsPathRooted(folder) ? folder : Path.Combine(baseFolder, folder));
        }

        public static string getLogFolder()
        {
            // The default is relative, so with settings in C:\app this is C:\app\Log Files.
            return GetFolderSetting("LogFolder", "Log Files");
        }

        public static int getLogLevel()
        {
            int level;
            // A missing or non-numeric DebugLevel gives 1, the same value as
            // dmConstants.dmLOG_LEVEL_NORMAL.
            return int.TryParse(GetSetting("DebugLevel", "1"), out level) ? level : 1;
        }

        /// <summary>
        /// Chooses the byte encoding that GetBase64String applies before Base64 encoding.
        /// </summary>
        public enum EncodingType
        {
            ASCII,
            UTF8,
            Unicode
        }

        private static bool GetBool(string key, bool defaultValue)
        {
            bool value;
            // bool.TryParse accepts only true or false, in any case and with surrounding spaces.
            // Values such as 1 or yes, and a missing key (null), fall back to defaultValue.
            return bool.TryParse(GetSetting(key, null), out value) ? value : defaultValue;
        }

        private static long GetNumber(string key, long defaultValue)
        {
            long value;
            // Parsed with the invariant culture and NumberStyles.Integer, which allows a leading
            // sign and surrounding spaces. Separators or decimals make the default apply; for
            // example, "1,000" gives defaultValue.
            return long.TryParse(GetSetting(key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static bool GetGenericBoolVal(string key, bool defaultValue)
        {
            return GetBool(key, defaultValue);
        }

        /// <summary>
        /// Reads the same in-memory map as GetGenericBoolVal; there is no separate cache behind
        /// this method.
        /// </summary>
        public static bool GetGenericBoolValWithCache(string key, bool defaultValue)
        {
            return GetBool(key, defaultValue);
        }

        public static int GetGenericIntVal(string key, int defaultValue)
        {
            return (int)GetNumber(key, defaultValue);
        }

        public static int GetGenericIntValWithCache(string key, int defaultValue)
        {
            return (int)GetNumber(key, defaultValue);
        }

        public static string GetGenericStringVal(string key, string defaultValue)
        {
            return GetSetting(key, defaultValue);
        }

        /// <summary>
        /// Reads the same settings map as GetBool; no other store is consulted.
        /// </summary>
        public static bool GetWebSearchServerRegistrySettingAsBoolean(string key, bool defaultValue)
        {
            return GetBool(key, defaultValue);
        }

        public static long GetWebSearchServerRegistrySettingAsNumber(string key, long defaultValue)
        {
            return GetNumber(key, defaultValue);
        }

        public static bool AllowFakeResourceDomainUser
        {
            get { return GetBool("AllowFakeResourceDomainUser", false); }
        }

        /// <summary>
        /// Each flag below is read from the map on every call. All default to false except
        /// EnableEdiscoveryNewCode, DeleteFile and NewDownloadSeq, which default to true.
        /// </summary>
        public static bool IsBackupEndTimeFilterEnabled() { return GetBool("EnableBackupEndTimeFilter", false); }
        public static bool IsDirSvcMigrationModeEnabledForMailbox() { return GetBool("DirSvcMigrationModeForMailbox", false); }
        public static bool IsDiscoverySearchEnabledForDominoUsers() { return GetBool("EnableDiscoverySearchForDominoUsers", false); }
        public static bool IsEdgePerfCountersEnabled() { return GetBool("EnableEdgePerfCounters", false); }
        public static bool IsEdiscoveryNewCodeEnabled() { return GetBool("EnableEdiscoveryNewCode", true); }
        public static bool IsFSiFindEnabled() { return GetBool("EnableFSiFind", false); }
        public static bool IsFacetDisabled() { return GetBool("DisableFacet", false); }
        public static bool IsFromFieldIncludedInMailboxOwnership() { return GetBool("IncludeFromFieldInMailboxOwnership", false); }
        public static bool IsKeepCollectDataEnabled() { return GetBool("KeepCollectData", false); }
        public static bool IsMonitoringDisabledForEdge() { return GetBool("DisableEdgeMonitoring", false); }
        public static bool IsRemoteDM2Enabled() { return GetBool("EnableRemoteDM2", false); }
        public static bool IsSearchWithAlternateSMTP() { return GetBool("SearchWithAlternateSMTP", false); }
        public static bool IsSecurityDisabledForSuggestion() { return GetBool("DisableSecurityForSuggestion", false); }
        public static bool ShowAllSharepointBackupsets() { return GetBool("ShowAllSharepointBackupsets", false); }
        public static bool UseGDPRProjectIdForFSClient() { return GetBool("UseGDPRProjectIdForFSClient", false); }
        public static bool doIncrIndexForPreview() { return GetBool("IncrIndexForPreview", false); }
        public static bool isAllowDirectHttpResponseStreaming() { return GetBool("AllowDirectHttpResponseStreaming", false); }
        public static bool isDeleteFile() { return GetBool("DeleteFile", true); }
        public static bool isFederation() { return GetBool("Federation", false); }
        public static bool isGenerateCommonPreviewEnabled() { return GetBool("GenerateCommonPreview", false); }
        public static bool isNewDownloadSeq() { return GetBool("NewDownloadSeq", true); }
        public static bool isRefreshUserCredential() { return GetBool("RefreshUserCredential", false); }

        /// <summary>With GUID search switched on, the caller's own default decides.</summary>
        public static bool IsSearchByUserAndGroupGUIDEnabled(bool defaultValue)
        {
            return GetBool("EnableSearchByUserAndGroupGUID", defaultValue);
        }

        /// <summary>
        /// Millisecond defaults are written as products: 5 * 60 * 1000 is 300000 (five minutes), 60
        /// * 1000 is one minute and 2 * 60 * 1000 is two minutes.
        /// </summary>
        public static int GetMaxFolderCountForContentStore() { return (int)GetNumber("MaxFolderCountForContentStore", 1000); }
        public static int GetMutexTimeoutInMSForRetrieveAPI() { return (int)GetNumber("MutexTimeoutInMSForRetrieveAPI", 5 * 60 * 1000); }
        public static int GetPerfCounterLoggingIntervalInMS() { return (int)GetNumber("PerfCounterLoggingIntervalInMS", 60 * 1000); }
        public static long GetMaxEmailsRestoreJobAllowedNumber() { return GetNumber("MaxEmailsRestoreJobAllowed", 5); }
        public static int getBulkBatchLimit() { return (int)GetNumber("BulkBatchLimit", 1000); }
        public static int getCIPreviewTimeoutInMS() { return (int)GetNumber("CIPreviewTimeoutInMS", 2 * 60 * 1000); }
        public static int getEDRMPageSize() { return (int)GetNumber("EDRMPageSize", 1000); }
        public static int getEvMgrSPortNumber() { return (int)GetNumber("EvMgrSPort", 8400); }
        public static int getRetryCountForPreview() { return (int)GetNumber("RetryCountForPreview", 3); }
        public static int getTimeoutInMS() { return (int)GetNumber("TimeoutInMS", 5 * 60 * 1000); }

        public static string GetEngineNameForPreview() { return GetSetting("EngineNameForPreview", string.Empty); }
        public static string getApplicationName() { return GetSetting("ApplicationName", "DM2Web"); }
        public static string getBrowseServiceLocation() { return GetSetting("BrowseServiceLocation", string.Empty); }
        /// <summary>
        /// With neither key set, the client name falls back to CommServHostName's default,
        /// localhost.
        /// </summary>
        public static string getCommServClientName() { return GetSetting("CommServClientName", getCommServHostName()); }
        public static string getCommServHostName() { return GetSetting("CommServHostName", "localhost"); }
        /// <summary>
        /// getFocus and getInstanceName read the same InstanceName key, which defaults to
        /// Instance001.
        /// </summary>
        public static string getFocus() { return GetSetting("InstanceName", "Instance001"); }
        public static string getInstanceName() { return getFocus(); }

        public static string getClientName()
        {
            // Falls back to this machine's DNS host name.
            return GetSetting("ClientName", Dns.GetHostName());
        }

        /// <summary>The web server's host name where the settings name one, else the client name given.</summary>
        public static string getWebServerHostName(string clientName)
        {
            return GetSetting("WebServerHostName", clientName);
        }

        public static string GetCommServDBConnectionString()
        {
            return GetSetting("CommServDBConnectionString", string.Empty);
        }

        public static string GetContentPreviewServiceURL(ExtractorServiceCallMode mode)
        {
            return GetSetting("ContentPreviewServiceURL", "http://127.0.0.1:" + GetSetting("IndexServerPort", "20000")).TrimEnd('/') + "/genPreview/" + mode;
        }

        public static string getGalaxyHomeDir()
        {
            // The default "." resolves to the settings file's own folder.
            return GetFolderSetting("GalaxyHome", ".");
        }

        /// <summary>The folder restores and downloads are written to, created where missing.</summary>
        public static string getRestoreFolderPath(string instance = null)
        {
            string folder = GetFolderSetting("RestoreFolder", "Restore");
            // CreateDirectory does nothing when the folder already exists, so repeated calls leave
            // it as it is.
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>User guids name folders: a guid holding a character no file name may hold is refused.</summary>
        public static bool containsInvalidCharacterForFolderCreation(string name)
        {
            // Null or empty gives false. '/' is in GetInvalidFileNameChars on every platform but
            // '\' only on Windows, so '\' has its own check. '..' anywhere is refused so the name
            // cannot reach a parent folder; "a..b" is refused too.
            return !string.IsNullOrEmpty(name) && (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.Contains("\\") || name.Contains(".."));
        }

        private static string FlagKey(string flag, int datasourceId)
        {
            // Example: flag InventoryHandlersUpdated with datasource 42 gives the key
            // InventoryHandlersUpdated_42.
            return flag + "_" + datasourceId;
        }

        public static bool InventoryUpdateHandlersDone(int datasourceId) { return GetBool(FlagKey("InventoryHandlersUpdated", datasourceId), false); }
        /// <summary>
        /// done.ToString() stores True or False, which GetBool reads back. Like SetSetting, the
        /// value lasts only until the next Load.
        /// </summary>
        public static void SetInventoryHandlersUpdated(int datasourceId, bool done) { SetSetting(FlagKey("InventoryHandlersUpdated", datasourceId), done.ToString()); }
        public static bool IsEdiscoveryDatasourceUpgraded(int datasourceId) { return GetBool(FlagKey("EdiscoveryDatasourceUpgraded", datasourceId), false); }
        public static void SetEdiscoveryDatasourceUpgraded(int datasourceId, bool done) { SetSetting(FlagKey("EdiscoveryDatasourceUpgraded", datasourceId), done.ToString()); }

        /// <summary>The task's properties, loaded once per user and task and then kept in the cache.</summary>
        public static Dictionary<string, string> GetPropertiesDictionary(int userId, int taskId, Func<int, int, Dictionary<string, string>> loader)
        {
            // Example: user 5 and task 12 give the key TASK_PROPERTIES_5_12.
            string key = string.Format("TASK_PROPERTIES_{0}_{1}", userId, taskId);
            Dictionary<string, string> properties = CacheImpl.Get(key) as Dictionary<string, string>;
            // Anything under this key that is not a string map, including a missing entry, counts
            // as a miss and runs the loader.
            if (properties == null)
            {
                properties = loader(userId, taskId);
                // Added under the same key read above, so the next call for this user and task
                // skips the loader.
                CacheImpl.Add(key, properties);
            }
            return properties;
        }

        /// <summary>
        /// Encodes the list with the same XMLEncoder that XMLHelper.encode uses.
        /// </summary>
        public static string GetStringXMLFormat(List<string> values)
        {
            return XMLEncoder.encode(values);
        }

        public static string EncodeBase64(string value)
        {
            // Null encodes as empty text and gives an empty string.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value ?? string.Empty));
        }

        public static string DecodeBase64(string value)
        {
            // Null decodes to an empty string; text that is not Base64 makes
            // Convert.FromBase64String throw FormatException.
            return Encoding.UTF8.GetString(Convert.FromBase64String(value ?? string.Empty));
        }

        public static string GetBase64String(string value, EncodingType encodingType)
        {
            // Any value other than ASCII or Unicode uses UTF-8. Example with é: UTF-8 gives w6k=
            // and UTF-16 (Unicode) gives 6QA=. ASCII turns non-ASCII characters into ?, so it
            // gives Pw==.
            Encoding encoding = encodingType == EncodingType.ASCII ? Encoding.ASCII : encodingType == EncodingType.Unicode ? Encoding.Unicode : Encoding.UTF8;
            return Convert.ToBase64String(encoding.GetBytes(value ?? string.Empty));
        }
    }
}
