/*
 * Wraps one request in a disposable scope. The constructor logs the request, takes a named
 * per-application mutex unless parallel processing was asked for, and starts a stopwatch. Dispose
 * writes the operation to the edge monitor and audit, releases the mutex and logs the elapsed
 * time. The mutex is held from construction until Dispose, and a Mutex can only be released by its
 * owning thread, so Dispose must run on the thread that created the object. MethodDiagNoLogs keeps
 * the mutex and timing but turns off the monitor and audit writes.
 */
using System;
using System.Diagnostics;
using System.Threading;

using com.pelvevel.biz.common;
using static com.pelvevel.biz.common.utils;
using com.pelvevel.biz.legacy;
using DM2WebDB;
using DM2WebLib;

namespace com.pelvevel.biz.search
{
    // MethodDiagNoLogs is used when performance counters and audit is disabled from the client level.
    public class MethodDiagNoLogs : MethodDiag
    {
        /// <summary>
        /// The default timeout here is 30000 * 60 ms, that is 30 minutes, against 5 minutes in the
        /// base constructor.
        /// </summary>
        public MethodDiagNoLogs(string function, EdgeOperationType opType, int value, object req, object resp, string mutexName = "Mutex_Central_Index_", int timeout = 30000 * 60)
            : base(function, opType, value, req, resp, mutexName, timeout) 
        {
            // Set after the base constructor returns, so the mutex is still taken; only Dispose
            // reads this flag.
            this.EnableTransactionLog = false;
        }
    }
    //perf coutners
    public class MethodDiag : IDisposable
    {
        private Mutex mutexForCentrealIndex;
        private string function = string.Empty;
        private EdgeOperationType opType;
        /// <summary>
        /// Static, so every MethodDiag writes through one EdgeOperationMonitor instance.
        /// </summary>
        private static EdgeOperationMonitor edgeMonitor = new EdgeOperationMonitor(); //Only one object so 
        
        
        //perf
        private Stopwatch watch;
        /// <summary>
        /// Read once per instance at creation, so a change of log level affects only later
        /// requests.
        /// </summary>
        private bool DETAILS = GlobalInitializer.getLogger().GetLogLevel() >= (Int32)dmDEBUGLvl.dmDEBUGLvl_VERBOSE ? true : false;
        //perf
        
        private bool foundMutex; //perf
        
        private Object resp; //perf
        private Object req; //perf
        private DateTime startTime; //perf

        private string _mutexName;

        
        //This flag is to sure the actionlog should not logging for 
        // process count request.
        public bool EnableTransactionLog = true;

        /// <summary>
        /// value is both logged and appended to the mutex name, which gives one lock per
        /// application id. For example, value 42 with the default name locks
        /// Mutex_Central_Index_42. A null mutexName skips locking entirely.
        /// </summary>
        public MethodDiag(string function, EdgeOperationType opType, int value, object req, object resp, string mutexName = "Mutex_Central_Index_", int timeout = 300000)
        {
            this.function = function;
            GlobalInitializer.getLogger().DebugLvl(function, (Int32)dmDEBUGLvl.dmDEBUGLvl_TRACE, "Received request for : {0}", (Object)value);

            if (DETAILS && req != null)
            {
                GlobalInitializer.getLogger().DebugLvl(function, (Int32)dmDEBUGLvl.dmDEBUGLvl_VERBOSE, "Request  : [{0}]", EncodeWrapper(req));
            }

            //Allowing parallel processing remove the mutex check
            if (req is AppMsg.CVCentralIndexItemReq)
            {
                AppMsg.CVCentralIndexItemReq givenReq = (AppMsg.CVCentralIndexItemReq) req;
                // A null indexingOptions keeps the lock.
                if (givenReq.indexingOptions != null && givenReq.indexingOptions.allowParallelProcessing)
                {
                    mutexName = null;
                }
            }
            

            if (mutexName != null)
            {
                // Tries at most twice, and each try waits up to timeout ms. With the default
                // 300000 ms, a caller can wait ten minutes or more before the TimeoutException.
                int attempt = 0;
                while(true)
                {
                    foundMutex = this.WaitForMutex(value, timeout,mutexName);
                    if (foundMutex)
                    {
                        break;
                    }
                    if(++attempt >= 2)
                    {
                        break;
                    }
                }
                if( !foundMutex )
                {
                    // Throwing from the constructor means no object is returned, so there is
                    // nothing to dispose and this thread owns no mutex.
                    throw new System.TimeoutException("Failed to get mutex " + mutexName);
                }   
                GlobalInitializer.getLogger().DebugLvl(function, (int)dmDEBUGLvl.dmDEBUGLvl_TRACE, "Mutex " + mutexName + " acquired", "");
            }
            
            
            this.resp = resp;
            this.req = req;
            this.opType = opType;
            this.watch = Stopwatch.StartNew(); //perf
            this.startTime = DateTime.Now;
        }

        /// <summary>
        /// The inner finally releases the mutex even if the monitor write throws. That exception is
        /// then rethrown, which skips the audit write but still reaches the outer finally that logs
        /// the timing.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            this.watch.Stop(); //perf

            try
            {
                try
                {
                    if(this.EnableTransactionLog)
                    {
                        // The stopwatch was stopped above, so the duration passed here excludes
                        // the monitor and audit writes.
                        edgeMonitor.Write(this.opType, this.req, this.resp, this.startTime, DateTime.Now, this.watch.ElapsedMilliseconds);
                    }
                }
                catch (Exception ex)
                {
                    GlobalInitializer.getLogger().DebugLvl(function, (int)dmDEBUGLvl.dmDEBUGLvl_CRITICAL, "Exception during dispose with message [" + ex.Message + "]" + (this.foundMutex ? " for mutex " + this._mutexName : ""), "");
                    throw;
                }
                finally
                {
                    if (this.foundMutex)
                    { 
                        this.mutexForCentrealIndex.ReleaseMutex();
                        GlobalInitializer.getLogger().DebugLvl(function, (int)dmDEBUGLvl.dmDEBUGLvl_DEBUG3, " Mutex " + this._mutexName + " lock released", "");
                    }
                }

                if (this.EnableTransactionLog)
                {
                    // A new dmClient is created on each dispose to read whether audit
                    // notifications are turned off.
                    DM2WebDB.dmClient _dmClient = new DM2WebDB.dmClient();

                    if (!_dmClient.IsEdgeAuditNotificationFeaturedDisbled())
                    {
                        com.pelvevel.biz.EdgeAudit.EdgeAudit audit = new com.pelvevel.biz.EdgeAudit.EdgeAudit();
                        audit.Write(this.opType, this.req, this.resp);
                    }

                }
            }
            finally
            {
                //perf
                if (DETAILS && resp != null)
                {
                    GlobalInitializer.getLogger().DebugLvl(function, (Int32)dmDEBUGLvl.dmDEBUGLvl_VERBOSE, "Response  : [{0}]", EncodeWrapper(resp));
                }
                // Elapsed milliseconds are divided by 1000.0 to log seconds; for example, 1500 ms
                // logs 1.5.
                GlobalInitializer.getLogger().DebugLvl(function, (Int32)dmDEBUGLvl.dmDEBUGLvl_TRACE, "Time taken to execute {0} {1} Seconds", this.function, (watch.ElapsedMilliseconds / 1000.0));
                //perf
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Sets _mutexName to mutexName plus apid and reports whether this thread now owns that
        /// mutex. It first opens an existing mutex, and if the open throws it creates the mutex
        /// already owned.
        /// </summary>
        private bool WaitForMutex(int apid, int timeout, string mutexName)
        {
            this._mutexName = mutexName + apid.ToString();
            bool foundMutex = false;
            try
            {
                mutexForCentrealIndex = Mutex.OpenExisting(_mutexName);

                // WaitOne returns false when timeout ms pass without gaining ownership.
                foundMutex = mutexForCentrealIndex.WaitOne(timeout);

                GlobalInitializer.getLogger().DebugLvl(function, (int)dmDEBUGLvl.dmDEBUGLvl_TRACE, string.Format("Mutex {0} found : {1}", this._mutexName, foundMutex), "");
            }
            catch (AbandonedMutexException ex)
            {
                // The previous holder ended without releasing; the wait still gave ownership to this thread.
                foundMutex = true;
                GlobalInitializer.getLogger().DebugLvl(function, (int)dmDEBUGLvl.dmDEBUGLvl_CRITICAL, "Mutex " + this._mutexName + " was abandoned and is now acquired [" + ex.Message + "]", "");
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().DebugLvl(function, (int)dmDEBUGLvl.dmDEBUGLvl_TRACE, "Failed to open mutex " + this._mutexName + " with error [" + ex.Message + "]", "");
                Boolean newMutexCreated = false;
                // Asks for initial ownership, which holds only when this call actually created the
                // mutex; newMutexCreated reports which case occurred.
                this.mutexForCentrealIndex = new Mutex(true, this._mutexName, out newMutexCreated);
                if (!newMutexCreated)
                {
                    // try once more
                    foundMutex = WaitForMutex(apid, timeout, mutexName);
                    if (!foundMutex)
                    {
                        GlobalInitializer.getLogger().DebugLvl(function, (int)dmDEBUGLvl.dmDEBUGLvl_CRITICAL, "Failed to get mutex for " + this._mutexName, "");
                    }
                }
                else
                {
                    foundMutex = true;                    
                    GlobalInitializer.getLogger().DebugLvl(function, (int)dmDEBUGLvl.dmDEBUGLvl_CRITICAL, "Created new mutex for " + this._mutexName, "");
                }
            }

            return foundMutex;
        }
    }
}
