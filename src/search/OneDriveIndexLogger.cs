/*
 * Gives OneDrive code level-named logging over one shared logger created when the class is first
 * used. The debug, info and error helpers pass levels 3, 2 and 1 with a format string and
 * arguments.
 */
using DM2WebLib;
using System;
using com.pelvevel.biz.legacy;

namespace com.pelvevel.biz.search
{
    public class OneDriveIndexLogger
    {
        public static EvDebugDM2Wrapper Logger = GlobalInitializer.getLogger();

        public static void debug(string function, string umessage, params object[] argLis)
        {
            OneDriveIndexLogger.Logger.DebugLvl(function, 3, umessage, argLis);
        }

        public static void info(string function, string umessage, params object[] argLis)
        {
            OneDriveIndexLogger.Logger.DebugLvl(function, 2, umessage, argLis);
        }

        public static void error(string function, string umessage, params object[] argLis)
        {
            OneDriveIndexLogger.Logger.DebugLvl(function, 1, umessage, argLis);
        }

        /// <summary>
        /// Logs an object as-is at error level.
        /// </summary>
        public static void error(string function, Object xmlObj)
        {
            OneDriveIndexLogger.Logger.DebugLvl(function, 1, xmlObj);
        }
    }
}
