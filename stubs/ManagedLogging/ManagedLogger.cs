// Stand-in for the managed logging library's logger (ManagedLogging.ManagedLogger): the project's levelled file logger.
using System.IO;

namespace ManagedLogging
{
    public class ManagedLogger : DM2WebLib.EvDebugDM2Wrapper
    {
        public enum DebugLevel
        {
            ApplicationLvl = 1,
            ApiLvl = 5
        }

        public ManagedLogger()
            : base(Path.Combine(DM2WebLib.dmConf.getLogFolder(), "ManagedLogger.log"), DM2WebLib.dmConf.getLogLevel())
        {
        }

        public string Focus { get; set; }

        /// <summary>Whether the level is re-read from the registry; here the level stays as initialised.</summary>
        public bool RegistryLogging { get; set; }

        public void LogFunction(int level, string source, int jobId, string format, params object[] args)
        {
            DebugLvl(source, level, (ulong)jobId, format, args);
        }
    }
}
