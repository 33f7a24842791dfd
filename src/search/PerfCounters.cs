/*
 * Keeps in-process running totals for named counters grouped by category, and logs their averages
 * from one background thread. PerfCounters maps each category to a PerfCounterCollection, which
 * maps each counter name to a PerfCounter. Each assignment to PerfCounter.Value adds one sample.
 * The first call to PerfCounters.Create starts the logging thread, and EdgePerfCounters records
 * edge monitoring samples under the EdgeMonitor category.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using com.pelvevel.biz.legacy;
using DM2WebLib;

using System.Threading;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Holds named counters for one category. It locks its Dictionary when a counter is created and
    /// when the average string is built.
    /// </summary>
    public class PerfCounterCollection
    {
        /// <summary>
        /// Returns the existing counter for counterName or adds a new one, so repeated calls with
        /// one name keep adding to the same counter.
        /// </summary>
        public PerfCounter CreateCounter(string counterName)
        {
            PerfCounter counter = null;

            // Look for the counter, if it doesnt exist, create a new counter and add to the collection
            lock (counters)
            if (!counters.ContainsKey(counterName))
            {
                counter = new PerfCounter(counterName);
                counters[counterName] = counter;
            }
            else
            {
                counter = counters[counterName];
            }
            return counter;
        }

        /// <summary>
        /// Returns null when no counter has that name yet; unlike CreateCounter, it never adds one.
        /// </summary>
        public PerfCounter GetCounter(string name)
        {
            PerfCounter retCounter = null;
            if (counters.ContainsKey(name))
            {
                retCounter = counters[name];
            }

            return retCounter;
        }

        /// <summary>
        /// Concatenates one [name:average] pair per counter, for example [Search:200][Index:35].
        /// </summary>
        public string AverageString
        {
            get
            {
                string ret = string.Empty;
                lock (counters)
                foreach (KeyValuePair<string, PerfCounter> kvp in counters)
                {
                    ret += string.Format(format, kvp.Key, kvp.Value.AverageValue);
                }
                return ret;
            }
        }

        /// <summary>
        /// Same layout as AverageString, but with each counter's sample count.
        /// </summary>
        public string CountString
        {
            get
            {
                string ret = string.Empty;
                foreach (KeyValuePair<string, PerfCounter> kvp in counters)
                {
                    ret += string.Format(format, kvp.Key, kvp.Value.Count);
                }
                return ret;
            }
        }

        /// <summary>
        /// Same layout as AverageString, but with each counter's summed values.
        /// </summary>
        public string TotalString
        {
            get
            {
                string ret = string.Empty;
                foreach (KeyValuePair<string, PerfCounter> kvp in counters)
                {
                    ret += string.Format(format, kvp.Key, kvp.Value.TotalValue);
                }
                return ret;
            }   
        }

        private Dictionary<string, PerfCounter> counters = new Dictionary<string, PerfCounter>();
        private string format = "[{0}:{1}]";
    }

    public class PerfCounter
    {
        public string CounterName { get { return counterName; } }
        public long Count { get { return count; } }

        /// <summary>
        /// Each set records one sample: the value becomes the current value, is added to the total
        /// and increments the count. For example, setting 10 then 30 leaves Value 30, TotalValue
        /// 40, Count 2 and AverageValue 20.
        /// </summary>
        public long Value 
        { 
            get { return rawValue; }
            set
            {
                rawValue = value;
                totalValue += rawValue;
                count++;
            }
        }

        public long TotalValue { get { return totalValue; } }

        /// <summary>
        /// Returns 0 rather than dividing when no sample has been recorded.
        /// </summary>
        public double AverageValue 
        {
            get
            {
                double ret = 0;
                if (count != 0)
                    ret = (double)totalValue / count;
                return ret;
            }
        }

        public PerfCounter(string name)
        {
            this.counterName = name;
        }

        private string counterName;
        private long count = 0;
        private long rawValue = 0;
        private long totalValue = 0;
    }

    public class PerfCounters
    {
        /// <summary>
        /// A static map shared by all callers in the process and keyed by category.
        /// </summary>
        private static Dictionary<string, PerfCounterCollection> perfCounterMap = new Dictionary<string,PerfCounterCollection>();
        private static bool loggerThreadRunning = false;
        /// <summary>
        /// Read once when the type is first used, so a later configuration change needs a restart.
        /// </summary>
        private static int sleepIntervalInMS = DM2WebLib.dmConf.GetPerfCounterLoggingIntervalInMS();

        /// <summary>
        /// The first call starts the logging thread and sets loggerThreadRunning so that later
        /// calls do not start another; the collection is then fetched or created.
        /// </summary>
        public static PerfCounterCollection Create(string category)
        {
            if (!loggerThreadRunning)
            {
                loggerThreadRunning = true;
                ThreadStart starter = PerfCounters.LogAveragePerfCounters;
                // A new Thread is a foreground thread by default, so it runs until ContinueThread
                // is set to false or the thread is aborted.
                Thread loggerThread = new Thread(starter);
                loggerThread.Start();
            }

            return CreatePerfCounters(category);
        }

        /// <summary>
        /// The logging loop reads this after each sleep, so once it is false the thread ends within
        /// one interval.
        /// </summary>
        public static bool ContinueThread = true;
        private static void LogAveragePerfCounters()
        {
            string JUMPTAG = "PerfCounters:LogPerfCounter";
            try
            {
                while (ContinueThread)
                {
                    // Sleeps before the first write, so nothing is logged during the first
                    // interval.
                    Thread.Sleep(sleepIntervalInMS);

                    foreach (string category in perfCounterMap.Keys)
                    {
                        // Writes through the Error method, one line per category.
                        GlobalInitializer.getLogger().Error(JUMPTAG, PerfCounters.GetPerfmonString(category, "Average"));                        
                    }
                }
            }
            catch (ThreadAbortException)
            {
                GlobalInitializer.getLogger().DebugLvl(JUMPTAG, (int)dmDEBUGLvl.dmDEBUGLvl_TRACE, "Perfmon thread aborted");
            }
            catch (Exception ex)
            {
                // Any other exception ends the loop. loggerThreadRunning stays true, so Create
                // does not start a replacement thread.
                GlobalInitializer.getLogger().Error(JUMPTAG, "Failed to log the counters:{0}",
                    ex.Message);
            }
        }

        /// <summary>
        /// Produces, for example, "EdgeMonitor Performance Counters(Average): [Search:200]". The
        /// type only labels the text; the values are always averages.
        /// </summary>
        private static string GetPerfmonString(string category, string type)
        {
            return string.Format("{0} Performance Counters({1}): {2}", category, type, perfCounterMap[category].AverageString);
        }

        /// <summary>
        /// Returns the collection already mapped to the category, or creates and maps a new one.
        /// </summary>
        private static PerfCounterCollection CreatePerfCounters(string category)
        {
            PerfCounterCollection perfCounterCollection = null;

            if (!PerfCounters.perfCounterMap.ContainsKey(category))
            {
                perfCounterCollection = new PerfCounterCollection();
                PerfCounters.perfCounterMap[category] = perfCounterCollection;
            }
            else
            {
                perfCounterCollection = PerfCounters.perfCounterMap[category];
            }

            return perfCounterCollection;
        }
    }

    /// <summary>
    /// Collects counters for edge monitoring
    /// </summary>
    public class EdgePerfCounters
    {
        public const string category = "EdgeMonitor";

        static PerfCounterCollection perfCounterCollection;

        /// <summary>
        /// Creating the collection also starts the shared logging thread if it is not already
        /// running. If creation throws, the error is logged and perfCounterCollection stays null.
        /// </summary>
        static EdgePerfCounters()
        {
            try
            {
                perfCounterCollection = PerfCounters.Create(category);
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().Error("Failed to create the counters:{0}",
                    ex.Message);
            }
        }

        /// <summary>
        /// Adds one sample under the counter named type and creates that counter on first use, for
        /// example UpdateCounter("Search", 120). If the static constructor failed, the null
        /// collection makes this throw, and the error is only logged.
        /// </summary>
        public static void UpdateCounter(string type, long value)
        {
            try
            {
                perfCounterCollection.CreateCounter(type.ToString()).Value = value;
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().Error("Failed to update the counters:{0}",
                    ex.Message);
            }
        }
    }
}
