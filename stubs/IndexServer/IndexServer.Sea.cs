// Stand-in for the index server's data-source servlet (/seaservlet): the data sources it crawls (MANAGEDS
// create, modify, delete; a create makes the core it names if it is missing, as a shard collection kept in the
// database only needs), their crawl schedules (SCHEDULE), their cores (CREATECORE, DELETECORE) and the JDBC
// drivers it holds (GETJDBCDRIVERS: the .jar files of the folder jdbc beside the program); and the REST paths
// of a data source's jobs: ping, the deletion of a data source's documents (of a multi-node cloud's collection
// by its core name), its push counter (the documents of its core that are its own or no other's), its upload
// folder and its math-analytics jobs.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace IndexServerStandIn
{
    public partial class IndexServer
    {
        private readonly ConcurrentDictionary<string, JObject> seaDataSources = new ConcurrentDictionary<string, JObject>();
        private readonly ConcurrentDictionary<string, JObject> analyticsJobs = new ConcurrentDictionary<string, JObject>();
        private int analyticsJobCount;

        /// <summary>The data source the servlet holds under the id, or null.</summary>
        public JObject SeaDataSource(int datasourceId)
        {
            return seaDataSources.TryGetValue(datasourceId.ToString(), out JObject ds) ? ds : null;
        }

        private static bool IsSeaPath(List<string> segments)
        {
            string path = string.Join("/", segments);
            return path == "seaservlet" || path == "rest/ping" || path == "rest/datasource/getPushCounter" || segments.Count == 4 && segments[0] == "rest" && segments[1] == "datasource" && (segments[3] == "deletedata" || segments[3] == "deleteCollectionData")
                || segments.Count == 4 && path.StartsWith("rest/upload/getinfo/") || segments.Count == 4 && path.StartsWith("rest/mathanalytics/");
        }

        private JToken Sea(List<string> segments, NameValueCollection query, string content)
        {
            if (segments[0] == "seaservlet")
                return SeaServlet(query);
            if (segments[1] == "mathanalytics")
                return MathAnalytics(segments[2], segments[3], query, content);
            if (segments.Count == 2)
                return new JObject { ["status"] = "OK" };
            if (segments.Count == 3)
                return !seaDataSources.TryGetValue(query["datasourceId"] ?? string.Empty, out JObject pushed) ? new JObject { ["httpCode"] = 404, ["errorCode"] = 2, ["errorMsg"] = "No data source " + query["datasourceId"] }
                    : new JObject { ["httpCode"] = 200, ["errorCode"] = 0, ["response"] = (GetCore((string)pushed["corename"], false)?.Snapshot().Count(d => d["data_source"] == null || d["data_source"].ToString() == query["datasourceId"]) ?? 0).ToString() };
            if (segments[1] == "upload")
                return !seaDataSources.TryGetValue(segments[3], out JObject uploaded) ? new JObject { ["httpCode"] = 404, ["errorCode"] = 2, ["errorMsg"] = "No data source " + segments[3] }
                    : new JObject { ["httpCode"] = 200, ["response"] = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "upload", (string)uploaded["corename"], query["parentFolder"] == "true" ? string.Empty : segments[3]) };
            SolrCore core = segments[3] == "deleteCollectionData" ? GetCore(segments[2], false) : seaDataSources.TryGetValue(segments[2], out JObject ds) ? GetCore((string)ds["corename"], false) : null;
            if (core == null)
                return new JObject { ["httpCode"] = 404, ["errorCode"] = 2, ["errorMsg"] = "No data source " + segments[2] };
            string q = string.IsNullOrEmpty(query["q"]) ? "*:*" : query["q"];
            int deleted = core.DeleteByQuery(query["includedatasource"] == "true" ? "(" + q + ") AND data_source:" + segments[2] : q);
            return new JObject { ["httpCode"] = 200, ["errorCode"] = 0, ["response"] = new JObject { ["numDeleted"] = deleted } };
        }

        /// <summary>The math-analytics jobs of a data source: created and edited by name with their configuration, started, asked about, deleted.</summary>
        private JObject MathAnalytics(string operation, string id, NameValueCollection query, string content)
        {
            JObject job = null;
            string jobId = operation == "getJobStatus" ? id : query["jobId"];
            if (operation == "createJob")
            {
                jobId = System.Threading.Interlocked.Increment(ref analyticsJobCount).ToString();
                analyticsJobs[jobId] = new JObject { ["jobId"] = jobId, ["datasourceId"] = id, ["jobName"] = query["jobName"], ["jobPhase"] = query["jobPhase"], ["status"] = "CREATED", ["config"] = content };
                return new JObject { ["httpCode"] = 200, ["response"] = jobId };
            }
            if (operation == "editJob")
                job = analyticsJobs.Values.FirstOrDefault(j => (string)j["datasourceId"] == id && (string)j["jobName"] == query["jobName"]);
            else if (operation == "getJobDetails")
                return new JObject { ["httpCode"] = 200, ["response"] = new JArray(analyticsJobs.Values.Where(j => (string)j["datasourceId"] == id).OrderBy(j => int.Parse((string)j["jobId"])).Select(j => new JObject(j.Properties().Where(p => p.Name != "config")))) };
            else if (jobId != null && analyticsJobs.TryGetValue(jobId, out job) && operation != "getJobStatus" && (string)job["datasourceId"] != id)
                job = null;
            if (job == null)
                return new JObject { ["httpCode"] = 404, ["errorCode"] = 2, ["errorMsg"] = "No math analytics job " + (jobId ?? query["jobName"]) + " of data source " + id };
            switch (operation)
            {
                case "editJob":
                    job["config"] = content;
                    return new JObject { ["httpCode"] = 200, ["response"] = "Job " + job["jobName"] + " updated" };
                case "deleteJob":
                    analyticsJobs.TryRemove(jobId, out JObject deleted);
                    return new JObject { ["httpCode"] = 200, ["response"] = "Job " + jobId + " deleted" };
                case "getJobConfig":
                    return new JObject { ["httpCode"] = 200, ["response"] = job["config"] };
                case "getJobStatus":
                    return new JObject { ["httpCode"] = 200, ["response"] = job["status"] };
            }
            job["status"] = "RUNNING";
            return new JObject { ["httpCode"] = 200, ["response"] = new JObject { ["jobId"] = job["jobId"], ["jobName"] = job["jobName"], ["status"] = job["status"] } };
        }

        private JToken SeaServlet(NameValueCollection query)
        {
            JObject obj = string.IsNullOrEmpty(query["object"]) ? new JObject() : JObject.Parse(query["object"]);
            string id = (string)obj["customNewId"] ?? (string)obj["id"] ?? (string)obj["dsId"];
            switch (query["type"])
            {
                case "MANAGEDS":
                    string operation = (string)obj["operationtype"];
                    if (string.IsNullOrEmpty(id) || (operation != "CREATE" && !seaDataSources.ContainsKey(id)))
                        return new JObject { ["datasourceId"] = 0, ["error"] = new JObject { ["errorCode"] = 2, ["errorMessage"] = "No data source " + id } };
                    if (operation == "DELETE")
                        seaDataSources.TryRemove(id, out JObject removed);
                    else
                        seaDataSources[id] = obj;
                    if (operation == "CREATE" && !string.IsNullOrEmpty((string)obj["corename"]))
                        GetCore((string)obj["corename"], true);
                    return new JObject { ["datasourceId"] = int.Parse(id) };
                case "SCHEDULE":
                    if (string.IsNullOrEmpty(id) || !seaDataSources.TryGetValue(id, out JObject scheduled))
                        return new JObject { ["errorObj"] = new JObject { ["errorCode"] = 2, ["errorMessage"] = "No data source " + id } };
                    scheduled["schedule"] = obj;
                    return new JObject();
                case "CREATECORE":
                    GetCore(query["corename"], true);
                    return new JObject();
                case "DELETECORE":
                    cores.TryRemove(query["corename"] ?? string.Empty, out SolrCore core);
                    foreach (KeyValuePair<string, JObject> ds in seaDataSources.Where(d => (string)d.Value["corename"] == query["corename"]))
                        seaDataSources.TryRemove(ds.Key, out JObject dropped);
                    return new JObject();
                case "GETJDBCDRIVERS":
                    string drivers = System.IO.Path.Combine(System.AppContext.BaseDirectory, "jdbc");
                    return new JArray(System.IO.Directory.Exists(drivers) ? System.IO.Directory.GetFiles(drivers, "*.jar").Select(System.IO.Path.GetFileName).OrderBy(f => f) : Enumerable.Empty<string>());
            }
            return new JObject { ["errorObj"] = new JObject { ["errorCode"] = 1, ["errorMessage"] = "No request type " + query["type"] } };
        }
    }
}
