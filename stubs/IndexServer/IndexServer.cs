// Stand-in for the index server (it can't be had here): a small HTTP server on 127.0.0.1 that keeps
// documents per core in memory and answers the handlers the jobs call: select, query, cvshardsquery,
// export, update (JSON or XML; add, delete by id and query, atomic updates, commit), admin ping, luke
// and cores (STATUS, CREATE, UNLOAD), with the json, xml and csv writers and facet.field (with facet.prefix) / json.facet;
// a select that names shards runs over the cores they name (the federated search's cvbaseshards).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IndexServerStandIn
{
    public partial class IndexServer : IDisposable
    {
        public readonly int Port;
        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentDictionary<string, SolrCore> cores = new ConcurrentDictionary<string, SolrCore>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, List<JObject>> queues = new ConcurrentDictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);

        public IndexServer(int port)
        {
            Port = port;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public string BaseUrl
        {
            get { return "http://127.0.0.1:" + Port + "/solr"; }
        }

        public SolrCore GetCore(string name, bool create)
        {
            return create ? cores.GetOrAdd(name, n => new SolrCore(n, NewSchema(n))) : cores.TryGetValue(name, out SolrCore core) ? core : null;
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Serve(context));
                }
            }) { IsBackground = true, Name = "IndexServerStandIn" }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve(HttpListenerContext http)
        {
            int status = 200;
            string contentType = "application/json";
            string body;
            if (Engine(http)) return;
            try
            {
                NameValueCollection query = HttpUtility.ParseQueryString(http.Request.Url.Query);
                string content;
                using (StreamReader reader = new StreamReader(http.Request.InputStream, Encoding.UTF8))
                    content = reader.ReadToEnd();
                if (http.Request.ContentType != null && http.Request.ContentType.StartsWith("application/x-www-form-urlencoded"))
                {
                    query.Add(HttpUtility.ParseQueryString(content));
                    content = string.Empty;
                }
                List<string> segments = http.Request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToList();
                if (segments.Count > 0 && segments[0].Equals("solr", StringComparison.OrdinalIgnoreCase))
                    segments.RemoveAt(0);
                if (ServePart(http, segments, query, content)) return;
                if (segments.Count == 2 && segments[0] == "messagequeue")
                    body = MessageQueue(segments[1], query["queueName"] ?? string.Empty, content);
                else if (segments.Count == 2 && segments[0] == "genPreview")
                {
                    contentType = "text/html";
                    body = Preview(segments[1], content);
                }
                else if (IsSeaPath(segments))
                    body = Sea(segments, query, content).ToString(Newtonsoft.Json.Formatting.None);
                else
                {
                    string wt = query["wt"] ?? "json";
                    JObject result = Handle(segments, query, content, ref status);
                    if (wt == "xml")
                    {
                        contentType = "application/xml";
                        body = ToXml(result);
                    }
                    else if (wt == "csv" && result["response"] != null)
                    {
                        contentType = "text/csv";
                        body = ToCsv(result, query["csv.header"] != "false");
                    }
                    else
                        body = result.ToString(Newtonsoft.Json.Formatting.None);
                }
            }
            catch (Exception e)
            {
                status = status == 200 ? 400 : status;
                body = new JObject { ["responseHeader"] = new JObject { ["status"] = status }, ["error"] = new JObject { ["msg"] = e.Message, ["code"] = status } }.ToString(Newtonsoft.Json.Formatting.None);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            try
            {
                http.Response.StatusCode = status;
                http.Response.ContentType = contentType + "; charset=utf-8";
                http.Response.ContentLength64 = bytes.Length;
                http.Response.OutputStream.Write(bytes, 0, bytes.Length);
                http.Response.Close();
            }
            catch (ObjectDisposedException)
            {
                // the server was stopped while the answer was being sent
            }
            catch (HttpListenerException)
            {
                // the caller went away
            }
        }

        /// <summary>
        /// The preview service's message queue: Add, Update, GetMessage, Dequeue take a message
        /// {"key","status","body"} and answer its key (GetMessage its body); GetMessages lists the
        /// queue's messages as JSON strings. A key that is not queued answers nothing.
        /// </summary>
        private string MessageQueue(string operation, string queueName, string content)
        {
            List<JObject> queue = queues.GetOrAdd(queueName, n => new List<JObject>());
            lock (queue)
            {
                if (operation == "GetMessages")
                    return new JArray(queue.Select(m => m.ToString(Newtonsoft.Json.Formatting.None))).ToString(Newtonsoft.Json.Formatting.None);
                JObject message = JObject.Parse(content);
                string key = (string)message["key"];
                JObject queued = queue.FirstOrDefault(m => (string)m["key"] == key);
                switch (operation)
                {
                    case "Add":
                        if (queued != null)
                            queue.Remove(queued);
                        queue.Add(message);
                        return key;
                    case "Update":
                        if (queued == null)
                            return string.Empty;
                        queued["status"] = message["status"];
                        if (!string.IsNullOrEmpty((string)message["body"]))
                            queued["body"] = message["body"];
                        return key;
                    case "GetMessage":
                        return queued == null ? string.Empty : (string)queued["body"];
                    case "Dequeue":
                        return queued != null && queue.Remove(queued) ? key : string.Empty;
                }
                throw new InvalidOperationException("No queue operation " + operation);
            }
        }

        private JObject Handle(List<string> segments, NameValueCollection query, string content, ref int status)
        {
            // QTime is always 0 in this stub, where Solr reports the milliseconds the request
            // took.
            JObject header = new JObject { ["status"] = 0, ["QTime"] = 0 };
            if (segments.Count >= 2 && segments[0] == "admin" && segments[1] == "cores")
                return Cores(query, header);
            if (segments.Count < 2)
            {
                status = 404;
                throw new InvalidOperationException("No handler for /" + string.Join("/", segments));
            }
            string handler = string.Join("/", segments.Skip(1));
            bool isUpdate = handler == "update" || handler.StartsWith("update/");
            if (query["shards"] != null && new[] { "select", "query", "cvshardsquery", "cvbaseshards" }.Contains(handler))
                return Select(Shards(query["shards"], ref status), query, header, false);
            // An update to a core that does not exist creates it here, unlike Solr, which answers
            // 404 for an unknown core.
            SolrCore core = GetCore(segments[0], isUpdate);
            if (core == null)
            {
                status = 404;
                throw new InvalidOperationException("No such core: " + segments[0]);
            }
            switch (handler)
            {
                case "select":
                case "query":
                case "cvshardsquery":
                    return Select(core, query, header, false);
                case "export":
                    // All hits are given here with no fl or sort needed, where Solr's export
                    // handler rejects a request that lacks either of them.
                    return Select(core, query, header, true);
                case "stream": return StreamHandler(query, header);
                case "admin/ping":
                    return new JObject { ["responseHeader"] = header, ["status"] = "OK" };
                case "admin/luke":
                    JObject fields = new JObject();
                    foreach (string name in core.Snapshot().SelectMany(d => d.Properties().Select(p => p.Name)).Distinct())
                        fields[name] = new JObject { ["type"] = "string" };
                    LukeFields(core.Name, fields);
                    return new JObject { ["responseHeader"] = header, ["index"] = new JObject { ["numDocs"] = core.Count }, ["fields"] = fields };
            }
            if (isUpdate && query["remoteSolrs"] != null) return CopyFromRemote(core, query, header);
            if (isUpdate)
            {
                Update(core, content, query);
                return new JObject { ["responseHeader"] = header };
            }
            status = 404;
            throw new InvalidOperationException("No handler /" + handler + " on core " + core.Name);
        }

        // The cores a distributed search names in shards (host:port/solr/core, ...) joined into one holding their documents, one per key as the engine merges them.
        private SolrCore Shards(string shards, ref int status)
        {
            SolrCore joined = null;
            foreach (string shard in shards.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                // The host and port of each shard are ignored and only its last path part is
                // looked up among this server's cores, where Solr sends the request to each
                // shard's URL.
                SolrCore core = GetCore(shard.Substring(shard.LastIndexOf('/') + 1), false);
                if (core == null)
                {
                    status = 404;
                    throw new InvalidOperationException("No such core: " + shard);
                }
                joined = joined ?? new SolrCore("shards", NewSchema(core.Name));
                core.Snapshot().ForEach(joined.Add);
            }
            return joined ?? throw new InvalidOperationException("No shards named");
        }

        private JObject Cores(NameValueCollection query, JObject header)
        {
            string action = (query["action"] ?? "STATUS").ToUpperInvariant();
            string name = query["core"] ?? query["name"];
            // CREATE of an existing core gives that core back, and UNLOAD of a missing one does
            // nothing, where Solr answers both with an error. A new core here needs no instance
            // dir or config set.
            if (action == "CREATE")
                GetCore(name, true);
            else if (action == "UNLOAD")
                cores.TryRemove(name, out SolrCore removed);
            JObject status = new JObject();
            foreach (SolrCore core in cores.Values.Where(c => name == null || action != "STATUS" || c.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
                status[core.Name] = new JObject { ["name"] = core.Name, ["index"] = new JObject { ["numDocs"] = core.Count } };
            return new JObject { ["responseHeader"] = header, ["status"] = status };
        }

        private static void Update(SolrCore core, string content, NameValueCollection query)
        {
            // The query argument, with any commit or commitWithin it holds, is not read here,
            // where Solr applies them.
            content = content.Trim();
            // The format is chosen by the body's first character, not by the Content-Type header
            // that Solr goes by.
            if (content.StartsWith("<"))
            {
                XElement root = XElement.Parse(content);
                IEnumerable<XElement> commands = root.Name.LocalName == "update" ? root.Elements() : new[] { root };
                foreach (XElement command in commands)
                {
                    // Only add and delete elements are read. Commit, optimize and rollback pass
                    // without effect, unlike Solr.
                    if (command.Name.LocalName == "add")
                        foreach (XElement doc in command.Elements("doc"))
                        {
                            JObject json = new JObject();
                            foreach (XElement field in doc.Elements("field"))
                            {
                                string name = (string)field.Attribute("name");
                                JToken value = (string)field.Attribute("update") != null ? new JObject { [(string)field.Attribute("update")] = field.Value } : (JToken)field.Value;
                                if (json[name] == null) json[name] = value;
                                else if (json[name] is JArray) ((JArray)json[name]).Add(value);
                                else json[name] = new JArray(json[name], value);
                            }
                            core.Add(json);
                        }
                    else if (command.Name.LocalName == "delete")
                    {
                        foreach (XElement id in command.Elements("id")) core.DeleteById(id.Value);
                        foreach (XElement q in command.Elements("query")) core.DeleteByQuery(q.Value);
                    }
                }
            }
            else if (content.StartsWith("["))
            {
                foreach (JObject doc in JArray.Parse(content).OfType<JObject>())
                    if (doc["query"] != null && doc["doc"] is JObject) core.UpdateByQuery((string)doc["query"], (JObject)doc["doc"]); else core.Add(doc);
            }
            else if (content.StartsWith("{"))
            {
                foreach (JProperty command in ReadCommands(content))
                {
                    // Only add and delete are read. Commit, optimize and other commands are
                    // skipped without error, unlike Solr.
                    if (command.Name == "add")
                        core.Add((JObject)(command.Value["doc"] ?? command.Value));
                    else if (command.Name == "delete")
                    {
                        foreach (JToken d in command.Value is JArray ? (JArray)command.Value : new JArray(command.Value))
                        {
                            if (d.Type == JTokenType.String) core.DeleteById((string)d);
                            else if (d["id"] != null) core.DeleteById(SolrQuery.Text(d["id"]));
                            else if (d["query"] != null) core.DeleteByQuery((string)d["query"]);
                        }
                    }
                }
            }
            else if (content.Length > 0)
                foreach (JObject doc in CsvDocuments(content)) core.Add(doc);
        }

        /// <summary>JSON update commands in order; the same command may stand several times.</summary>
        private static List<JProperty> ReadCommands(string content)
        {
            List<JProperty> commands = new List<JProperty>();
            using (JsonTextReader reader = new JsonTextReader(new StringReader(content)))
            {
                reader.Read();
                while (reader.Read() && reader.TokenType == JsonToken.PropertyName)
                {
                    string name = (string)reader.Value;
                    reader.Read();
                    commands.Add(new JProperty(name, JToken.ReadFrom(reader)));
                }
            }
            return commands;
        }

        private static JObject Select(SolrCore core, NameValueCollection query, JObject header, bool all)
        {
            List<JObject> hits = core.Search(query["q"], query.GetValues("fq") ?? new string[0], query["sort"]);
            int start = int.TryParse(query["start"], out int s) ? s : 0;
            int rows = all ? int.MaxValue : int.TryParse(query["rows"], out int r) ? r : 10;
            string[] fl = (query["fl"] ?? "*").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            JArray docs = new JArray();
            foreach (JObject hit in hits.Skip(start).Take(rows))
            {
                if (fl.Contains("*")) { docs.Add(hit); continue; }
                JObject picked = new JObject();
                foreach (JProperty p in hit.Properties().Where(p => fl.Any(f => f == p.Name || (f.EndsWith("*") && p.Name.StartsWith(f.TrimEnd('*'))))))
                    picked[p.Name] = p.Value;
                docs.Add(picked);
            }
            JObject result = new JObject
            {
                ["responseHeader"] = header,
                ["response"] = new JObject { ["numFound"] = hits.Count, ["start"] = start, ["docs"] = docs }
            };
            if (query["stats"] == "true") result["stats"] = Stats(hits, query);
            string[] facetFields = query.GetValues("facet.field");
            if (query["facet"] == "true" && facetFields != null)
            {
                // A facet.mincount of 0 is treated as 1, so no zero-count terms are listed, where
                // Solr with mincount 0 also lists the indexed terms that no hit holds.
                int minCount = int.TryParse(query["facet.mincount"], out int m) ? m : 0;
                int limit = int.TryParse(query["facet.limit"], out int l) ? l : 100;
                JObject facetCounts = new JObject();
                foreach (string field in facetFields)
                {
                    JArray counts = new JArray();
                    string prefix = query["f." + field + ".facet.prefix"] ?? query["facet.prefix"] ?? string.Empty;
                    foreach (var bucket in Buckets(hits, field).Where(b => b.Value.Count >= Math.Max(minCount, 1) && b.Key.StartsWith(prefix, StringComparison.Ordinal)).Take(limit < 0 ? int.MaxValue : limit))
                    {
                        counts.Add(bucket.Key);
                        counts.Add(bucket.Value.Count);
                    }
                    facetCounts[field] = counts;
                }
                // facet.query is ignored and facet_queries stays empty. No facet_ranges,
                // facet_intervals or facet_heatmaps are given, though Solr returns all of them.
                result["facet_counts"] = new JObject { ["facet_queries"] = new JObject(), ["facet_fields"] = facetCounts };
            }
            if (!string.IsNullOrEmpty(query["json.facet"]))
                result["facets"] = JsonFacet(JObject.Parse(System.Text.RegularExpressions.Regex.Replace(query["json.facet"],
                    @"(?<=[:\[,]\s*)(?!true\b|false\b|null\b)([A-Za-z_][\w.\-]*)(?=\s*[,}\]])", "\"$1\"")), hits);
            return result;
        }

        private static List<KeyValuePair<string, List<JObject>>> Buckets(List<JObject> docs, string field)
        {
            Dictionary<string, List<JObject>> buckets = new Dictionary<string, List<JObject>>();
            foreach (JObject doc in docs)
                foreach (string value in SolrQuery.Values(doc, field).Distinct())
                {
                    if (!buckets.TryGetValue(value, out List<JObject> list)) buckets[value] = list = new List<JObject>();
                    list.Add(doc);
                }
            return buckets.OrderByDescending(b => b.Value.Count).ThenBy(b => b.Key, StringComparer.Ordinal).ToList();
        }

        /// <summary>The terms and query facets of the JSON facet API, nested as asked.</summary>
        private static JObject JsonFacet(JObject spec, List<JObject> docs)
        {
            JObject result = new JObject { ["count"] = docs.Count };
            foreach (JProperty facet in spec.Properties())
            {
                JObject f = facet.Value as JObject;
                if (f == null && facet.Value.Type == JTokenType.String) result[facet.Name] = Aggregate((string)facet.Value, docs);
                if (f == null) continue;
                string type = (string)f["type"] ?? "terms";
                if (type == "query")
                {
                    JObject sub = JsonFacet((JObject)f["facet"] ?? new JObject(), docs.Where(SolrQuery.Parse((string)f["q"])).ToList());
                    result[facet.Name] = sub;
                    continue;
                }
                // Buckets always come by count, then by value. A sort, mincount or prefix in the
                // facet is not read, where Solr's terms facet applies them.
                List<KeyValuePair<string, List<JObject>>> buckets = Buckets(docs, (string)f["field"]);
                int limit = f["limit"] == null ? 10 : (int)f["limit"];
                JArray list = new JArray();
                foreach (var b in buckets.Skip(f["offset"] == null ? 0 : (int)f["offset"]).Take(limit < 0 ? int.MaxValue : limit))
                {
                    JObject bucket = JsonFacet((JObject)f["facet"] ?? new JObject(), b.Value);
                    bucket.AddFirst(new JProperty("val", b.Key));
                    list.Add(bucket);
                }
                JObject terms = new JObject { ["buckets"] = list };
                if (f["numBuckets"] != null && (bool)f["numBuckets"])
                    terms.AddFirst(new JProperty("numBuckets", buckets.Count));
                result[facet.Name] = terms;
            }
            return result;
        }

        private static string ToCsv(JObject result, bool header)
        {
            List<JObject> docs = result["response"]["docs"].OfType<JObject>().ToList();
            List<string> fields = docs.SelectMany(d => d.Properties().Select(p => p.Name)).Distinct().ToList();
            StringBuilder sb = new StringBuilder();
            if (header) sb.AppendLine(string.Join(",", fields));
            foreach (JObject doc in docs)
                sb.AppendLine(string.Join(",", fields.Select(f => CsvValue(string.Join("\\,", SolrQuery.Values(doc, f))))));
            return sb.ToString();
        }

        private static string CsvValue(string v)
        {
            return v.IndexOfAny(new[] { ',', '"', '\n' }) >= 0 ? "\"" + v.Replace("\"", "\"\"") + "\"" : v;
        }

        private static string ToXml(JObject result)
        {
            XElement response = new XElement("response");
            foreach (JProperty p in result.Properties())
            {
                if (p.Name == "response")
                {
                    XElement docs = new XElement("result", new XAttribute("name", "response"),
                        new XAttribute("numFound", (int)p.Value["numFound"]), new XAttribute("start", (int)p.Value["start"]));
                    foreach (JObject doc in p.Value["docs"].OfType<JObject>())
                        docs.Add(new XElement("doc", doc.Properties().Select(f => XmlValue(f.Name, f.Value))));
                    response.Add(docs);
                }
                else if (p.Name == "facet_counts")
                {
                    XElement fields = new XElement("lst", new XAttribute("name", "facet_fields"));
                    foreach (JProperty f in ((JObject)p.Value["facet_fields"]).Properties())
                    {
                        XElement counts = new XElement("lst", new XAttribute("name", f.Name));
                        JArray a = (JArray)f.Value;
                        for (int i = 0; i + 1 < a.Count; i += 2)
                            counts.Add(new XElement("int", new XAttribute("name", (string)a[i]), (int)a[i + 1]));
                        fields.Add(counts);
                    }
                    response.Add(new XElement("lst", new XAttribute("name", "facet_counts"), new XElement("lst", new XAttribute("name", "facet_queries")), fields));
                }
                else
                    response.Add(XmlValue(p.Name, p.Value));
            }
            return new XDocument(new XDeclaration("1.0", "UTF-8", null), response).ToString(SaveOptions.DisableFormatting);
        }

        private static XElement XmlValue(string name, JToken value)
        {
            XElement e;
            switch (value.Type)
            {
                case JTokenType.Object:
                    e = new XElement("lst", ((JObject)value).Properties().Select(p => XmlValue(p.Name, p.Value)));
                    break;
                case JTokenType.Array:
                    e = new XElement("arr", value.Select(v => XmlValue(null, v)));
                    break;
                case JTokenType.Integer:
                    // Every integer becomes long here, where Solr's XML writer writes int for
                    // 32-bit values such as status and QTime.
                    e = new XElement("long", SolrQuery.Text(value));
                    break;
                case JTokenType.Float:
                    e = new XElement("double", ((double)value).ToString(CultureInfo.InvariantCulture));
                    break;
                case JTokenType.Boolean:
                    e = new XElement("bool", SolrQuery.Text(value));
                    break;
                case JTokenType.Date:
                    e = new XElement("date", SolrQuery.Text(value));
                    break;
                default:
                    e = new XElement("str", SolrQuery.Text(value));
                    break;
            }
            if (name != null)
                e.SetAttributeValue("name", name);
            return e;
        }
    }
}
