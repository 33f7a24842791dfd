// Stand-in for the index server's data-source servlet (/seaservlet): the data sources it crawls (MANAGEDS
// create, modify, delete), their crawl schedules (SCHEDULE) and their cores (CREATECORE, DELETECORE); and the
// REST paths of a data source's jobs: ping, the deletion of a data source's documents and its upload folder.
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

        /// <summary>The data source the servlet holds under the id, or null.</summary>
        public JObject SeaDataSource(int datasourceId)
        {
            return seaDataSources.TryGetValue(datasourceId.ToString(), out JObject ds) ? ds : null;
        }

        private static bool IsSeaPath(List<string> segments)
        {
            string path = string.Join("/", segments);
            return path == "seaservlet" || path == "rest/ping" || segments.Count == 4 && segments[0] == "rest" && segments[1] == "datasource" && segments[3] == "deletedata"
                || segments.Count == 4 && path.StartsWith("rest/upload/getinfo/");
        }

        private JObject Sea(List<string> segments, NameValueCollection query)
        {
            if (segments[0] == "seaservlet")
                return SeaServlet(query);
            if (segments.Count == 2)
                return new JObject { ["status"] = "OK" };
            if (segments[1] == "upload")
                return !seaDataSources.TryGetValue(segments[3], out JObject uploaded) ? new JObject { ["httpCode"] = 404, ["errorCode"] = 2, ["errorMsg"] = "No data source " + segments[3] }
                    : new JObject { ["httpCode"] = 200, ["response"] = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "upload", (string)uploaded["corename"], query["parentFolder"] == "true" ? string.Empty : segments[3]) };
            SolrCore core = seaDataSources.TryGetValue(segments[2], out JObject ds) ? GetCore((string)ds["corename"], false) : null;
            if (core == null)
                return new JObject { ["httpCode"] = 404, ["errorCode"] = 2, ["errorMsg"] = "No data source " + segments[2] };
            string q = string.IsNullOrEmpty(query["q"]) ? "*:*" : query["q"];
            int deleted = core.DeleteByQuery(query["includedatasource"] == "true" ? "(" + q + ") AND data_source:" + segments[2] : q);
            return new JObject { ["httpCode"] = 200, ["errorCode"] = 0, ["response"] = new JObject { ["numDeleted"] = deleted } };
        }

        private JObject SeaServlet(NameValueCollection query)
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
            }
            return new JObject { ["errorObj"] = new JObject { ["errorCode"] = 1, ["errorMessage"] = "No request type " + query["type"] } };
        }
    }
}
