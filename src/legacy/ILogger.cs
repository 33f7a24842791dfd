using System;

namespace com.pelvevel.biz.legacy
{
    /// <summary>The project's log as its callers write to it (EvDebugDM2Wrapper).</summary>
    public interface ILogger
    {
        void DebugLvl(string source, int level, string format, params object[] args);

        void logException(string source, Exception e);
    }
}
