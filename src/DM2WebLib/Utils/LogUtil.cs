using System;
using System.Collections.Concurrent;
using System.IO;
using XmlManagedMsg;

namespace DM2WebLib.Utils
{
    /// <summary>
    /// Hands out the loggers of the web back end: one per application name, each writing to
    /// appName.log in the log folder of the settings, at the level the settings name.
    /// </summary>
    public static class LogUtil
    {
        // Plain levels: the callers hand them to DebugLvl and TimerLog as numbers.
        public static class DebugLevel { public const int Level0 = 0, Level1 = 1, Level2 = 2, Level3 = 3, Level4 = 4, Level5 = 5; }
        public enum debugLevel { debuglevel_1 = 1, debuglevel_5 = 5, debuglevel_10 = 10 }
        public enum DM2LogLevel { ERROR = 0, INFO = 1, DEBUG = 5, VERBOSE = 10 }
        public const int DL_1 = 1;
        public const int DL_4 = 4;

        private const string DefaultAppName = "DM2Web";
        private static string defaultAppName = DefaultAppName;
        private static readonly ConcurrentDictionary<string, EvDebugDM2Wrapper> loggers =
            new ConcurrentDictionary<string, EvDebugDM2Wrapper>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Sets the application whose logger getLogger() returns. With isDefaultAppName the default
        /// name is kept and appName gets a logger of its own; the instance name is written nowhere.
        /// </summary>
        public static void Initialize(string appName, string instanceName, bool isDefaultAppName)
        {
            if (!isDefaultAppName && !string.IsNullOrEmpty(appName))
                defaultAppName = appName;
            getLogger(string.IsNullOrEmpty(appName) ? defaultAppName : appName);
        }

        public static EvDebugDM2Wrapper getLogger()
        {
            return getLogger(defaultAppName);
        }

        public static EvDebugDM2Wrapper getLogger(string appName)
        {
            if (string.IsNullOrEmpty(appName))
                appName = defaultAppName;
            return loggers.GetOrAdd(appName, name =>
            {
                string logDir = dmConf.getLogFolder();
                Directory.CreateDirectory(logDir);
                return new EvDebugDM2Wrapper(Path.Combine(logDir, name + ".log"), dmConf.getLogLevel());
            });
        }

        public static void LogXMLObject(string source, string message, object obj)
        {
            LogXMLObject(source, message, obj, 0UL, DebugLevel.Level5);
        }

        public static void LogXMLObject(string source, string message, object obj, ulong jobId)
        {
            LogXMLObject(source, message, obj, jobId, DebugLevel.Level5);
        }

        /// <summary>
        /// Logs the message with the object as XML, only when the level is enabled (the encoding
        /// costs more than the check).
        /// </summary>
        public static void LogXMLObject(string source, string message, object obj, ulong jobId, int level)
        {
            EvDebugDM2Wrapper logger = getLogger();
            if (level > logger.GetLogLevel())
                return;
            string xml = obj == null ? "(null)" : XMLEncoder.encode(obj);
            logger.LogFunction(level, source, jobId, "{0} {1}", message, xml);
        }
    }
}
