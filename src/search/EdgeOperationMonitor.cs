/*
 * Forwards each completed edge operation to one shared background log task, and drops the
 * operation when edge monitoring is disabled in configuration.
 */
using System;
using System.Xml.Serialization;

using com.pelvevel.biz.common;
using com.pelvevel.biz.legacy;
using DM2WebLib;

namespace com.pelvevel.biz.search
{
    public class EdgeOperationMonitor
    {
        static EdgeTransLogTask logTask;

        /// <summary>
        /// Runs once per application domain, so a change to the monitoring setting takes effect
        /// only after a restart.
        /// </summary>
        static EdgeOperationMonitor()
        {
            if (!dmConf.IsMonitoringDisabledForEdge())
            {
                logTask = new EdgeTransLogTask();
                logTask.SetMultiThread = true;
            }
        }

        public void Write(EdgeOperationType operation, object reqObj, object respObj, DateTime reqTime, DateTime respTime, long duration)
        {
            if (logTask != null)
            {
                EdgeMonitorItem item = new EdgeMonitorItem(operation.ToString(), reqTime, respTime, reqObj, respObj, duration);
                logTask.EnqueueTask(item);
            }
        }
    }
}
