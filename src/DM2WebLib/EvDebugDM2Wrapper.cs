using System;
using System.IO;
using System.Text;
using XmlManagedMsg;

namespace DM2WebLib
{
    /// <summary>
    /// Levelled logger of one application: each line is timestamped, carries its level and source,
    /// and is appended to the application's log file. A line is written only when its level is at or
    /// below the current log level (1 is the most important, higher numbers are more verbose).
    /// </summary>
    public class EvDebugDM2Wrapper : com.pelvevel.biz.legacy.ILogger
    {
        public const int DEBUG_LEVEL1 = 1;
        public const int DEBUG_LEVEL2 = 2;
        public const int EV_LEVEL_ERROR = 0;
        public const int EV_LEVEL_DEBUG = 5;

        private static readonly object fileLock = new object();
        private string logFilePath;
        private int logLevel;
        private string suffix = string.Empty;
        private ManagedLogging.ManagedLogger managedLogger;

        public EvDebugDM2Wrapper(string logFilePath, int logLevel)
        {
            this.logFilePath = logFilePath;
            this.logLevel = logLevel;
        }

        /// <summary>The logger of an application of an instance: appName.log in the log folder, at the settings' level.</summary>
        public EvDebugDM2Wrapper(string instanceName, string appName)
            : this(Path.Combine(dmConf.getLogFolder(), appName + ".log"), dmConf.getLogLevel())
        {
            Directory.CreateDirectory(dmConf.getLogFolder());
        }

        public string LogFilePath
        {
            get { return logFilePath; }
        }

        /// <summary>The same log file and level as a managed logger, for the libraries that take one.</summary>
        public ManagedLogging.ManagedLogger Logger
        {
            get
            {
                if (managedLogger == null)
                {
                    ManagedLogging.ManagedLogger logger = new ManagedLogging.ManagedLogger();
                    logger.Initialize(Path.GetFileNameWithoutExtension(logFilePath), 0, logLevel, Path.GetDirectoryName(logFilePath), false, false, suffix);
                    managedLogger = logger;
                }
                return managedLogger;
            }
        }

        public int GetLogLevel()
        {
            return logLevel;
        }

        public bool IsLOG_10
        {
            get { return logLevel >= 10; }
        }

        public bool IsVerbose
        {
            get { return logLevel >= 10; }
        }

        /// <summary>The job the calling thread works for, 0 outside a job.</summary>
        public ulong oJobId
        {
            get { return ThreadSpecific.JobId; }
        }

        /// <summary>
        /// Points this logger at logDir/appName.log with the given level; the other arguments of the
        /// native logger (id, rollover and flush switches) have no meaning for a plain file.
        /// </summary>
        public void Initialize(string appName, int id, int level, string logDir, bool bRollOver, bool bFlush, string suffix)
        {
            Directory.CreateDirectory(logDir);
            this.logFilePath = Path.Combine(logDir, appName + ".log");
            this.logLevel = level;
            this.suffix = string.IsNullOrEmpty(suffix) ? string.Empty : suffix;
        }

        public void DebugLvl(string source, int level, string format, params object[] args)
        {
            Write(level, source, format, args);
        }

        public void DebugLvl(string source, int level, ulong jobId, string format, params object[] args)
        {
            LogFunction(level, source, jobId, format, args);
        }

        public void DebugLvl(string source, long level, string format, params object[] args)
        {
            Write((int)level, source, format, args);
        }

        /// <summary>The level given as one of the level enums (LogUtil.DM2LogLevel, LogUtil.debugLevel, ...).</summary>
        public void DebugLvl(string source, Enum level, string format, params object[] args)
        {
            Write(Convert.ToInt32(level), source, format, args);
        }

        public void DebugLvl(string source, Enum level, ulong jobId, string format, params object[] args)
        {
            LogFunction(Convert.ToInt32(level), source, jobId, format, args);
        }

        /// <summary>Logs an object as XML.</summary>
        public void DebugLvl(string source, int level, object obj)
        {
            if (level <= logLevel)
                Write(level, source, "{0}", XMLEncoder.encodeForLogging(obj));
        }

        public void debugLvl(string source, int level, string format, params object[] args)
        {
            Write(level, source, format, args);
        }

        public void debugLvl(int level, string format, params object[] args)
        {
            Write(level, string.Empty, format, args);
        }

        public void LogFunction(int level, string source, ulong jobId, string format, params object[] args)
        {
            Write(level, source, (jobId == 0 ? string.Empty : "[" + jobId + "] ") + format, args);
        }

        public void Error(string source, string format, params object[] args)
        {
            Write(EV_LEVEL_ERROR, source, "ERROR: " + format, args);
        }

        public void error(string source, string format, params object[] args)
        {
            Error(source, format, args);
        }

        public void info(string source, string format, params object[] args)
        {
            Write(DEBUG_LEVEL1, source, format, args);
        }

        public void debug(string source, string format, params object[] args)
        {
            Write(EV_LEVEL_DEBUG, source, format, args);
        }

        public void debug(string source, int level, string format, params object[] args)
        {
            Write(level, source, format, args);
        }

        public void Debug(string source, string format, params object[] args)
        {
            Write(EV_LEVEL_DEBUG, source, format, args);
        }

        public void logException(string source, Exception e)
        {
            Write(EV_LEVEL_ERROR, source, "EXCEPTION: {0}", e == null ? "(null)" : e.ToString());
        }

        public void logException(string source, string message, Exception e)
        {
            Write(EV_LEVEL_ERROR, source, "EXCEPTION: {0} {1}", message, e == null ? "(null)" : e.ToString());
        }

        private void Write(int level, string source, string format, params object[] args)
        {
            if (level > logLevel || string.IsNullOrEmpty(logFilePath))
                return;
            string text = format ?? string.Empty;
            if (args != null && args.Length > 0)
            {
                try { text = string.Format(format, args); }
                catch (FormatException) { text = format + " " + string.Join(", ", args); }
            }
            StringBuilder line = new StringBuilder();
            line.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append(' ')
                .Append(Environment.CurrentManagedThreadId).Append(' ')
                .Append(level).Append(' ');
            if (suffix.Length > 0)
                line.Append('[').Append(suffix).Append("] ");
            line.Append(source).Append(' ').Append(text);
            lock (fileLock)
            {
                File.AppendAllText(logFilePath, line.ToString() + Environment.NewLine);
            }
        }
    }
}
