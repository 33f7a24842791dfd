using System.IO;

namespace DM2WebLib.Utils
{
    public static class EdgeIndexUtil
    {
        /// <summary>The folder of the edge operation monitor's logs, under the log folder.</summary>
        public static string LogPath
        {
            get { return Path.Combine(dmConf.getLogFolder(), "EdgeOperationMonitor"); }
        }

        public static void EnsureEdgeOperationMonitorLogPath()
        {
            Directory.CreateDirectory(LogPath);
        }
    }
}
