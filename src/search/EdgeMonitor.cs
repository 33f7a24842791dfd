/*
 * Writes a request/response log entry pair for each queued edge index operation and, when
 * configured, feeds its timing into performance counters. Callers build an EdgeMonitorItem
 * carrying the request, the response, timestamps and a duration, and hand it to the
 * EdgeTransLogTask queue. Its doTask override pulls the client and subclient IDs from the request
 * and encodes both messages for logging. It then writes through a per-subclient logger that
 * GetLogger keeps in a shared cache, creating one under a lock when none is cached.
 */
using System;
using System.Net.NetworkInformation;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Web;
using CVDM2.Utils;
using ManagedLogging;
using recall.externals;

namespace com.pelvevel.biz.search
{
    public class EdgeTransLogTask : ManagedLogging.task.BaseAsyncTaskQueue
    {
        private object sync = new object();
        private DefaultXMLSerializer serializer = new DefaultXMLSerializer();
        public EdgeTransLogTask() : base("EdgeLogTask")
        {
        }
        public EdgeTransLogTask(string threadName) : base(threadName)
        {
        }
        /// <summary>
        /// Items that are not EdgeMonitorItem are ignored silently. Any exception while logging is
        /// caught and reported to the global logger, so one bad item does not reach the queue base
        /// class.
        /// </summary>
        protected override void doTask(object task)
        { 
            if (task != null && task is global::com.pelvevel.biz.search.EdgeMonitorItem)
            {
                string source = "EdgeOperationMonitor:LogWriter";
                try
                {
                    EdgeMonitorItem edgeMonitorItem = task as EdgeMonitorItem;
                    AppMsg.CVCentralIndexItemReq indexReq = (AppMsg.CVCentralIndexItemReq)edgeMonitorItem.IndexRequest;
                    int clientId = 0;
                    int apid = 0;

                    string tranReq = string.Empty;
                    string tranResp = string.Empty;

                    if (edgeMonitorItem.IndexResponse != null)
                    {
                        // Matches exact runtime types only, so a subclass or any other response
                        // type leaves tranResp empty while the request is still logged.
                        if (edgeMonitorItem.IndexResponse.GetType() == typeof(AppMsg.CVCentralIndexItemResp))
                        {
                            tranResp = XmlManagedMsg.XMLEncoder.encodeForLogging(edgeMonitorItem.IndexResponse as AppMsg.CVCentralIndexItemResp);
                        }
                        else if (edgeMonitorItem.IndexResponse.GetType() == typeof(AppMsg.GenericResp))
                        {
                            tranResp = XmlManagedMsg.XMLEncoder.encodeForLogging(edgeMonitorItem.IndexResponse as AppMsg.GenericResp);

                        }
                    }

                    if (indexReq != null)
                    {
                        // Only the first index item supplies the client ID. An empty or null list
                        // leaves clientId at 0.
                        if ((indexReq.indexItems != null && indexReq.indexItems.Count > 0))
                        {
                            clientId = indexReq.indexItems[0].tranClientId;
                            // Custom properties are consulted only when tranClientId is 0. The
                            // first name that matches wins.
                            if (indexReq.indexItems[0].tranClientId == 0 && indexReq.indexItems[0].customProperties != null && indexReq.indexItems[0].customProperties.nameValues != null)
                            {
                                foreach (AppMsg.NameValueMap nameValue in indexReq.indexItems[0].customProperties.nameValues)
                                {
                                    if ((nameValue.name == "tranclentid" || nameValue.name == "TRANS_CLIENT_ID"))
                                    {
                                        // A value that fails to parse sets clientId back to 0 and
                                        // still ends the search.
                                        int.TryParse(nameValue.value, out clientId);
                                        break;
                                    }
                                }
                            }
                        }
                        
                        // With no appId, apid stays 0, and every such entry shares the logger
                        // cached under the key "0".
                        if (indexReq.appId != null)
                        {
                            apid = indexReq.appId.subclientId;
                        }
                        tranReq = XmlManagedMsg.XMLEncoder.encodeForLogging(indexReq);
                    }
                    // The logger is chosen by subclient ID, so entries for different subclients go
                    // to separate loggers.
                    ManagedLogger logger = GetLogger(apid);
                    logger.LogFunction(1, source, 0, "EdgeMonitor - Request ::[OperationType:{0}][APID:{1}][ClientID:{2}][Time:{3}][Request:{4}]", edgeMonitorItem.Operation, apid, clientId, edgeMonitorItem.RequestTime, tranReq);
                    logger.LogFunction(1, source, 0, "EdgeMonitor - Response::[OperationType:{0}][APID:{1}][ClientID:{2}][Time:{3}][Duration:{4}][Response:{5}]", edgeMonitorItem.Operation, apid, clientId, edgeMonitorItem.ResponseTime, edgeMonitorItem.Duration, tranResp);
                    if(DM2WebLib.dmConf.IsEdgePerfCountersEnabled())
                    {
                        long duration = edgeMonitorItem.Duration;
                        // Scales the total duration by 1000 and divides by the item count. For
                        // example, Duration 50 with 10 items gives 50*1000/10 = 5000. A count of
                        // exactly 1000 skips the division, which would give the same value anyway.
                        // Without a request or with no items, the raw duration is used.
                        if(indexReq != null && indexReq.indexItems != null && indexReq.indexItems.Count > 0 && indexReq.indexItems.Count != 1000)
                        {
                            duration = (edgeMonitorItem.Duration * 1000) / indexReq.indexItems.Count;
                        }
                        EdgePerfCounters.UpdateCounter(edgeMonitorItem.Operation, duration);
                    }

                }
                catch (Exception ex)
                {
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().Error(source, "Failed to write to log:{0}", ex);
                }

            }
        }
        /// <summary>
        /// Uses double-checked locking. A cache hit returns the logger without locking. On a miss,
        /// the cache is read again inside the lock so that concurrent callers do not each create
        /// and cache a logger for the same apid. If creation fails, the error is logged and null is
        /// returned.
        /// </summary>
        private ManagedLoggerDynamic GetLogger(int apid)
        {
            ManagedLoggerDynamic logger = null;

            object log = DM2WebLib.DM2Cache.CacheImpl.Get(apid.ToString(), DM2WebLib.DM2Cache.CacheImpl.CacheEntity.EDGE_MONITOR_LOG);
            if (log != null && log is ManagedLoggerDynamic)
            {
                logger = log as ManagedLoggerDynamic;
            }
            else
            {
                lock (sync)
                {
                    log = DM2WebLib.DM2Cache.CacheImpl.Get(apid.ToString(), DM2WebLib.DM2Cache.CacheImpl.CacheEntity.EDGE_MONITOR_LOG);
                    if (log != null && log is ManagedLoggerDynamic)
                    {
                        logger = log as ManagedLoggerDynamic;
                    }
                    else
                    {
                        try
                        {
                            logger = new ManagedLoggerDynamic();
                            ((ManagedLogger)logger).Focus = DM2WebLib.dmConf.getFocus();
                            string logDir = DM2WebLib.Utils.EdgeIndexUtil.LogPath;
                            // The apid string is passed to Initialize as its final argument, and
                            // the same string is used as the cache key.
                            logger.Initialize("EdgeOperationMonitor", -1, 10, logDir, true, true, apid.ToString());
                            ((ManagedLogger)logger).RegistryLogging = false;
                            // The logger is cached only after it has been initialized, so other
                            // threads never see a half-configured one.
                            DM2WebLib.DM2Cache.CacheImpl.AddWithExpiry(apid.ToString(), logger, DM2WebLib.DM2Cache.CacheImpl.CacheEntity.EDGE_MONITOR_LOG, 0, 180);
                        }
                        catch (Exception exception)
                        {
                            global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().Error("EdgeOperationMonitor:GetLogger", "Failed to create logger object:{0}", exception);
                        }
                    }
                }
            }

            return logger;
        }
        protected override void customDispose()
        {
            global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().Error("EdgeTransLogTask:customDispose", "EdgeTransaction dispose!!");
        }
    }
    /// <summary>
    /// A plain data holder built once per monitored operation. Request and response are held as
    /// object, and doTask casts them to the index message types.
    /// </summary>
    public class EdgeMonitorItem
    {
        public object IndexRequest
        {
            get;
            set;
        }
        public object IndexResponse
        {
            get;
            set;
        }
        public string Operation
        {
            get;
            set;
        }
        public long Duration
        {
            get;
            set;
        }
        public DateTime RequestTime
        {
            get;
            set;
        }
        public DateTime ResponseTime
        {
            get;
            set;
        }
        public EdgeMonitorItem(string operation, DateTime reqTime, DateTime respTime, object req, object resp, long duration)
        {
            Operation = operation;
            RequestTime = reqTime;
            ResponseTime = respTime;
            IndexRequest = req;
            IndexResponse = resp;
            Duration = duration;
        }
    }
}
