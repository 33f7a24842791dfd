using DM2WebLib.Utils;

namespace DM2WebLib
{
    /// <summary>Logs, when disposed, how long the block it wraps took.</summary>
    public class DebugTimer : com.pelvevel.biz.common.TimerLog
    {
        public DebugTimer(string label, string method)
            : base(LogUtil.getLogger(), method, EvDebugDM2Wrapper.EV_LEVEL_DEBUG, label)
        {
        }
    }
}
