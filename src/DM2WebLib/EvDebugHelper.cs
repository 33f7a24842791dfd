using DM2WebLib.Utils;

namespace DM2WebLib
{
    /// <summary>The default logger of the web back end.</summary>
    public static class EvDebugHelper
    {
        public static EvDebugDM2Wrapper getLogger()
        {
            return LogUtil.getLogger();
        }
    }
}
