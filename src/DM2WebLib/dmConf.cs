using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace DM2WebLib
{
    /// <summary>
    /// Settings of the web back end. They are read from the settings file that ships with the start
    /// (settings.xml beside the program, or the file named by Load); the registry and configuration
    /// names the code asks for are its keys. Relative folders are taken from the program's folder.
    /// </summary>
    public static class dmConf
    {
        public const string SettingsFileName = "settings.xml";

        private static readonly object loadLock = new object();
        private static Dictionary<string, string> settings;
        private static string baseFolder;

        /// <summary>
        /// Reads the settings file: &lt;settings&gt;&lt;add key="..." value="..."/&gt;...&lt;/settings&gt;.
        /// </summary>
        public static void Load(string path)
        {
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (XElement add in XDocument.Load(path).Root.Elements("add"))
                values[(string)add.Attribute("key")] = (string)add.Attribute("value") ?? string.Empty;
            lock (loadLock)
            {
                baseFolder = Path.GetDirectoryName(Path.GetFullPath(path));
                settings = values;
            }
        }

        private static Dictionary<string, string> Settings
        {
            get
            {
                lock (loadLock)
                {
                    if (settings == null)
                    {
                        string path = Path.Combine(AppContext.BaseDirectory, SettingsFileName);
                        if (File.Exists(path))
                            Load(path);
                        else
                        {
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
            return Settings.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetSetting(string key, string value)
        {
            Settings[key] = value;
        }

        /// <summary>A folder named by the settings, made absolute against the settings file's folder.</summary>
        public static string GetFolderSetting(string key, string defaultValue)
        {
            string folder = GetSetting(key, defaultValue);
            Dictionary<string, string> loaded = Settings;
            return Path.GetFullPath(Path.IsPathRooted(folder) ? folder : Path.Combine(baseFolder, folder));
        }

        public static string getLogFolder()
        {
            return GetFolderSetting("LogFolder", "Log Files");
        }

        public static int getLogLevel()
        {
            int level;
            return int.TryParse(GetSetting("DebugLevel", "1"), out level) ? level : 1;
        }
    }
}
