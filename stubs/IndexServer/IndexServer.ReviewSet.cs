// Stand-in for the index server (it can't be had here): the review-set core's copy from remote cores
// (an update with remoteSolrs): the hits of the query q in each remote core (the last part of its URL
// names a core of this server) are added to this core with the metadata fields ("name:value,...";
// contid is the review set's CONTAINER_ID too) and answered as the response.
using System;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace IndexServerStandIn
{
    public partial class IndexServer
    {
        private JObject CopyFromRemote(SolrCore core, NameValueCollection query, JObject header)
        {
            JArray copied = new JArray();
            foreach (string url in query["remoteSolrs"].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                SolrCore remote = GetCore(url.TrimEnd('/').Split('/').Last(), false) ?? throw new InvalidOperationException("No such core: " + url);
                foreach (JObject copy in remote.Search(query["q"], new string[0], null).Select(d => (JObject)d.DeepClone()))
                {
                    foreach (string[] field in (query["metadata"] ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(f => f.Split(new[] { ':' }, 2)))
                        copy[field[0]] = field[1];
                    copy["CONTAINER_ID"] = copy["contid"];
                    copy[core.UniqueKey] = (string)copy["contid"] + "!" + SolrQuery.Text(copy[remote.UniqueKey]);
                    core.Add(copy);
                    copied.Add(copy);
                }
            }
            return new JObject { ["responseHeader"] = header, ["updatedRows"] = copied.Count, ["response"] = new JObject { ["numFound"] = copied.Count, ["start"] = 0, ["docs"] = copied } };
        }
    }
}
