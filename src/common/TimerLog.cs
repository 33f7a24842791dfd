using System;
using System.Diagnostics;
using com.pelvevel.biz.legacy;

namespace com.pelvevel.biz.common
{
    /// <summary>
    /// A using supported timing log scope.
    /// </summary>
    public class TimerLog : IDisposable
    {
        private Stopwatch m_timer;
        private DM2WebLib.EvDebugDM2Wrapper m_logger;
        private string m_function;
        private int m_logLevel;
        private string m_logline;
        private bool m_print;
        private bool m_IsInitialized;

        /// <summary>
        /// Contructor for TimerLog
        /// </summary>
        /// <param name="logger">The DM2 logger to use for logging out at the end of the scope.</param>
        /// <param name="function">The function name where the scope starts at.</param>
        /// <param name="logLevel">The log level of calling DebugLvl</param>
        /// <param name="logline">The first sentence to print out at the end of log.
        /// This sentence will be followed by number of milliseconds the scope has run.
        /// The final sentence produced in DM2Wrapper looks like: m_logline + " took N milliseconds"</param>
        /// <param name="startNow">True for start timing now.
        /// False for manually starting the timer later by calling the Reset() member function.</param>
        /// <param name="onDemand">Not used; the timer is enabled only when the logger's level
        /// is at least logLevel.</param>
        public TimerLog(DM2WebLib.EvDebugDM2Wrapper logger, string function, int logLevel, string logline, bool startNow, bool onDemand)
        {
            // onDemand is ignored here. The timer is enabled only when the logger's current level
            // is at least logLevel, so nothing is timed or logged below that level.
            Initialize(logger, function, logLevel, logline, startNow, (logger.GetLogLevel() >= logLevel));
        }

        /// <summary>
        /// Contructor for TimerLog
        /// </summary>
        /// <param name="logger">The DM2 logger to use for logging out at the end of the scope.</param>
        /// <param name="function">The function name where the scope starts at.</param>
        /// <param name="logLevel">The log level of calling DebugLvl</param>
        /// <param name="logline">The first sentence to print out at the end of log.
        /// This sentence will be followed by number of milliseconds the scope has run.
        /// The final sentence produced in DM2Wrapper looks like: m_logline + " took N milliseconds"</param>
        /// <param name="startNow">True for start timing now.
        /// False for manually starting the timer later by calling the Reset() member function.</param>
        public TimerLog(DM2WebLib.EvDebugDM2Wrapper logger, string function, int logLevel, string logline, bool startNow = true)
        {
            // Always enabled, whatever the logger's level.
            Initialize(logger, function, logLevel, logline, startNow, true);
        }

        public void Dispose()
        {
            // Logs only when the timer was enabled and started in Initialize. m_print is set only
            // when startNow is true, and Reset does not set it, so a timer started only through
            // Reset never logs here.
            if (m_print && m_IsInitialized)
            {
                m_timer.Stop();
                m_logger.DebugLvl(m_function, m_logLevel, "{0} took {1} milliseconds",
                                       m_logline, ElapsedMS);
            }
        }

        /// <summary>
        /// Returns the total number of elapsed milliseconds during the timing duration.
        /// </summary>
        public long ElapsedMS
        {
            // Reading this stops the timer, so any time after the first read is not counted. A
            // disabled timer always reports 0.
            get
            {
                long retVal = 0;
                if (m_IsInitialized)
                {
                    m_timer.Stop();
                    retVal = m_timer.ElapsedMilliseconds;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Restarts timing from zero. It does nothing when the timer is disabled.
        /// </summary>
        public void Reset()
        {
            if (m_IsInitialized)
            {
                m_timer.Reset();
                m_timer.Start();
            }
        }

        private void Initialize(DM2WebLib.EvDebugDM2Wrapper logger, string function, int logLevel, string logline, bool startNow, bool onDemand)
        {
            // When disabled, the other fields stay unset; m_IsInitialized guards every later use
            // of them.
            if (onDemand)
            {
                m_IsInitialized = true;
                m_logger = logger;
                m_function = function;
                m_logLevel = logLevel;
                m_logline = logline;
                m_timer = new Stopwatch();
                if (startNow)
                {
                    m_timer.Start();
                    m_print = true;
                }
            }
            else
            {
                m_IsInitialized = false;
            }
        }
    }
}
