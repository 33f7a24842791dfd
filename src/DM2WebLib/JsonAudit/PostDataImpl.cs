/*
 * Audit records wait in a thread-safe queue, and on each timer tick everything queued is posted as
 * one JSON array to the configured url. Initialize stores the target and starts the timer. Add
 * only enqueues, so nothing is sent before the first tick. A batch that fails, or finds no url,
 * goes back on the queue for the next tick.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Threading;
using DM2WebLib.Utils;

namespace DM2WebLib.JsonAudit
{
    /// <summary>
    /// Keeps records that could not be posted and posts them again, as one JSON array, every retry
    /// interval until the url takes them.
    /// </summary>
    public class PostDataImpl
    {
        private readonly ConcurrentQueue<IPushData> pending = new ConcurrentQueue<IPushData>();
        private string moduleName;
        private string url;
        private string authToken;
        private Timer timer;

        /// <summary>Posts to url, with the Authtoken header where one is given.</summary>
        public void Initialize(string moduleName, string url, string authToken)
        {
            this.moduleName = moduleName;
            this.url = url;
            this.authToken = authToken;
            int interval = dmConf.GetGenericIntVal("JsonAuditRetryIntervalInMS", 5 * 60 * 1000);
            // The first tick comes after one interval, 300000 ms (5 minutes) by default. The field
            // keeps the timer referenced.
            timer = new Timer(_ => Flush(), null, interval, interval);
        }

        public void Add(IPushData data)
        {
            pending.Enqueue(data);
        }

        private void Flush()
        {
            List<IPushData> batch = new List<IPushData>();
            IPushData data;
            while (pending.TryDequeue(out data))
                batch.Add(data);
            if (batch.Count == 0 || string.IsNullOrEmpty(url))
            {
                // Re-enqueued behind records added meanwhile, so order can change across retries.
                batch.ForEach(pending.Enqueue);
                return;
            }
            NameValueCollection headers = new NameValueCollection();
            if (!string.IsNullOrEmpty(authToken))
                headers.Add("Authtoken", authToken);
            HttpUtil.HttpResp resp = HttpUtil.HttpPostString(new HttpUtil.HttpReq
            {
                inputUrl = url,
                headerParams = headers,
                contentType = "application/json",
                bodyData = "[" + string.Join(",", batch.Select(d => d.GetJsonData().ToString())) + "]"
            });
            // Only 200 counts. A failed send reports 503, so its batch is kept as well.
            if (resp.statusCode != HttpStatusCode.OK)
            {
                LogUtil.getLogger().DebugLvl(moduleName, 5, "Posting {0} records to {1} failed ({2}); kept for the next try", batch.Count, url, resp.exceptionStr);
                batch.ForEach(pending.Enqueue);
            }
        }
    }
}
