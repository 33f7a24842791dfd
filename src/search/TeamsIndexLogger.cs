/*
 * Static wrapper over the "TeamsIndexOps" logger that maps debug, info and error onto levels 3, 2
 * and 1.
 */
using DM2WebLib.Communication.Common;
using DM2WebLib.Utils;

namespace com.pelvevel.biz.search
{
  public  class TeamsIndexLogger
    {
        /// <summary>
        /// Created once, when the class is first used, and shared by all callers.
        /// </summary>
        public  static DM2WebLib.EvDebugDM2Wrapper Logger = LogUtil.getLogger("TeamsIndexOps");
        public static void debug(string function, string umessage, params object[] argLis)
        {
            Logger.DebugLvl(function, 3, umessage, argLis);
        }

        public static void info(string function, string umessage, params object[] argLis)
        {
            Logger.DebugLvl(function, 2, umessage, argLis);
        }

        public static void error(string function, string umessage, params object[] argLis)
        {
            Logger.DebugLvl(function, 1, umessage, argLis);
        }

        /// <summary>
        /// Logs an object rather than a format string and arguments, at the error level 1.
        /// </summary>
        public static void error(string function, object xmlObj)
        {
            Logger.DebugLvl(function, 1, xmlObj);
        }
    }
}
