// Stand-in for the index server's data-source servlet (/seaservlet): the data sources it crawls (MANAGEDS
// create, modify, delete), their crawl schedules (SCHEDULE) and their cores (CREATECORE, DELETECORE); and its
// REST ping (/rest/ping).
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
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

        private JObject SeaServlet(string type, NameValueCollection query)
        {
            JObject obj = string.IsNullOrEmpty(query["object"]) ? new JObject() : JObject.Parse(query["object"]);
            string id = (string)obj["customNewId"] ?? (string)obj["id"] ?? (string)obj["dsId"];
            switch (type)
            {
                case "PING":
                    return new JObject { ["status"] = "OK" };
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
            return new JObject { ["errorObj"] = new JObject { ["errorCode"] = 1, ["errorMessage"] = "No request type " + type } };
        }
    }
}
