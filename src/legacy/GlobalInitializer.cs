/*
 * Static pass-through to DM2WebLib.Utils.LogUtil: it hands out the shared logger (default or per
 * application name), forwards initialization, and turns the logger's current numeric level into
 * three threshold flags.
 */
using DM2WebLib;
using DM2WebLib.Utils;

namespace com.pelvevel.biz.legacy
{
    public static class GlobalInitializer
    {
        /// <summary>
        /// Method responsible for tracking logs
        /// </summary>
        /// <returns>Returns logger object</returns>
        public static EvDebugDM2Wrapper getLogger()
        {
            return DM2WebLib.Utils.LogUtil.getLogger();
        }

        public static bool IsVerbose
        {
            get
            {
                // Each flag reads the level on every access, so a level change is seen at once;
                // thresholds are cumulative, e.g. level 10 makes IsVerbose and IsLOG_10 true but
                // not IsLOG_WCF_DIAGNOSTIC, which needs 20.
                return getLogger().GetLogLevel() >= 5;
            }
        }
        public static bool IsLOG_10
        {
            get
            {
                return getLogger().GetLogLevel() >= 10;
            }
        }
        public static bool IsLOG_WCF_DIAGNOSTIC
        {
            get
            {
                return getLogger().GetLogLevel() >= 20;
            }
        }

        public static EvDebugDM2Wrapper getLogger(string appName)
        {
            return DM2WebLib.Utils.LogUtil.getLogger(appName);
        }

        public static void Initialize(string appName, string instanceName, bool isDefaultAppName)
        {
            DM2WebLib.Utils.LogUtil.Initialize(appName, instanceName, isDefaultAppName);
        }
    }
}
