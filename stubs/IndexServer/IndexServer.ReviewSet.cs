// Stand-in for the index server (it can't be had here): the review-set core's copy from remote cores
// (an update with remoteSolrs): the hits of the query q and its filters fq in each remote core (the last part of its URL
// names a core of this server), the page start/rows of them, are added to this core with the metadata fields ("name:value,...";
// contid is the review set's CONTAINER_ID too) and answered as the response with the count of all hits.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace IndexServerStandIn
{
    public partial class IndexServer
    {
        private JObject CopyFromRemote(SolrCore core, NameValueCollection query, JObject header)
        {
            List<JObject> hits = new List<JObject>();
            foreach (string url in query["remoteSolrs"].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                SolrCore remote = GetCore(url.TrimEnd('/').Split('/').Last(), false) ?? throw new InvalidOperationException("No such core: " + url);
                foreach (JObject copy in remote.Search(query["q"], query.GetValues("fq") ?? new string[0], null).Select(d => (JObject)d.DeepClone()))
                {
                    foreach (string[] field in (query["metadata"] ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(f => f.Split(new[] { ':' }, 2)))
                        copy[field[0]] = field[1];
                    copy["CONTAINER_ID"] = copy["contid"];
                    copy[core.UniqueKey] = (string)copy["contid"] + "!" + SolrQuery.Text(copy[remote.UniqueKey]);
                    hits.Add(copy);
                }
            }
            int start = int.TryParse(query["start"], out int s) ? s : 0;
            JArray copied = new JArray(hits.Skip(start).Take(int.TryParse(query["rows"], out int r) ? r : int.MaxValue));
            foreach (JObject copy in copied)
                core.Add(copy);
            return new JObject { ["responseHeader"] = header, ["numFound"] = hits.Count, ["updatedRows"] = copied.Count,
                ["response"] = new JObject { ["numFound"] = hits.Count, ["start"] = start, ["docs"] = copied } };
        }
    }
}
