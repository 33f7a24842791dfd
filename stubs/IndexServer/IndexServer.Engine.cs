// Stand-in for the index server's engine services (rest/, api/admin/): ping, schemas kept per core,
// collections created and deleted in the core map, crawl jobs started (a start crawls the data source's folders
// or SQL rows) and stopped per data source and read back by status (a crawler may set it), the metadata probe
// of a data source's collection, each core's schema and config APIs (what luke reports includes the schema's
// fields), node stats, engine statistics by data-source type, the routes of multinode data sources, the CSV
// export service and the offline crawler's download (config.ini and the crawler).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IndexServerStandIn
{
    public partial class IndexServer
    {
        private readonly ConcurrentDictionary<string, JObject> schemas = new ConcurrentDictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, JObject> jobs = new ConcurrentDictionary<string, JObject>();
        private readonly ConcurrentDictionary<string, JArray> histories = new ConcurrentDictionary<string, JArray>();
        private int lastJobId;

        // Answers the engine's services itself (their answers may be XML or files); false for the paths the core handlers answer.
        private bool Engine(HttpListenerContext http)
        {
            List<string> segments = http.Request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToList();
            if (segments.Count > 0 && segments[0].Equals("solr", StringComparison.OrdinalIgnoreCase))
                segments.RemoveAt(0);
            if (IsSeaPath(segments) || !(segments.Count > 0 && (segments[0] == "rest" || segments[0] == "api") || segments.Count == 2 && (segments[1] == "schema" || segments[1] == "config")))
                return false;
            int status = 200;
            object answer;
            try
            {
                NameValueCollection query = HttpUtility.ParseQueryString(http.Request.Url.Query);
                string content;
                using (System.IO.StreamReader reader = new System.IO.StreamReader(http.Request.InputStream, Encoding.UTF8))
                    content = reader.ReadToEnd();
                if (http.Request.ContentType != null && http.Request.ContentType.StartsWith("application/x-www-form-urlencoded"))
                {
                    query.Add(HttpUtility.ParseQueryString(content));
                    content = string.Empty;
                }
                answer = Engine(http.Request.HttpMethod, segments, query, content, ref status);
            }
            catch (Exception e)
            {
                status = status == 200 ? 400 : status;
                answer = new JObject { ["responseHeader"] = new JObject { ["status"] = status }, ["error"] = new JObject { ["msg"] = e.Message, ["code"] = status } };
            }
            ExportFile file = answer as ExportFile;
            byte[] bytes = file?.Bytes ?? Encoding.UTF8.GetBytes(answer is JToken json ? json.ToString(Formatting.None) : answer.ToString());
            try
            {
                http.Response.StatusCode = status;
                http.Response.ContentType = file != null ? "application/zip" : answer is JToken ? "application/json; charset=utf-8" : "application/xml; charset=utf-8";
                if (file != null)
                    http.Response.AddHeader("Content-Disposition", "attachment; filename=" + file.Name);
                http.Response.ContentLength64 = bytes.Length;
                http.Response.OutputStream.Write(bytes, 0, bytes.Length);
                http.Response.Close();
            }
            catch (Exception e) when (e is ObjectDisposedException || e is HttpListenerException)
            {
                // the server stopped or the caller went away
            }
            return true;
        }

        private object Engine(string method, List<string> segments, NameValueCollection query, string content, ref int status)
        {
            string path = string.Join("/", segments);
            if (segments.Count == 2 && segments[0] != "rest" && segments[0] != "api")
                return CoreSchema(segments[0], segments[1] == "config", method, content, ref status);
            if (path == "rest/metainfo")
                return MetaInfo(content);
            if (path == "rest/admin/stats")
                return Stats();
            if (path.StartsWith("rest/DSExportData/exportCSV"))
                return Export(segments.Count > 3 ? segments[3] : null, query, content, ref status);
            if (segments.Count >= 4 && segments[1] == "schema")
                return Schema(segments[2], segments[3], segments.Count > 4 ? segments[4] : null, query, content);
            if (segments.Count == 4 && segments[1] == "job")
                return Job(segments[3], segments[2] == "stop");
            if (segments.Count == 3 && segments[1] == "dshistory")
                lock (jobs)
                    return Ok(histories.TryGetValue(segments[2], out JArray history) ? history.DeepClone() : new JArray());
            if (segments.Count == 3 && segments[1] == "dsstatus")
                return DsStatus(segments[2], query);
            if (segments.Count == 2 && segments[1] == "dsstatus")
                return DsStatus(null, query);
            if (path.StartsWith("api/admin/collection"))
                return Collection(method, segments.Skip(3).ToList(), content, ref status);
            if (path == "api/admin/cvroutes/update")
                return Routes(content);
            if (segments.Count == 4 && segments[1] == "dsstatus" && segments[2] == "setstatus")
                return SetStatus(segments[3], content);
            if (path == "rest/engineinfo")
                return EngineInfo(query["corename"]);
            if (path == "rest/datasource/download/fsconfig")
                return FsConfig(query["datasourceId"], ref status);
            if (path == "rest/datasource/download/fscrawler")
                return new ExportFile { Name = "fscrawler", Bytes = Encoding.UTF8.GetBytes(Crawler) };
            status = 404;
            throw new InvalidOperationException("No engine service /" + path);
        }

        // The node's shards: each core with its document count, in the node-stats message form.
        private string Stats()
        {
            return new XElement("IndexServerNodeShards", new XElement("shardInfo", cores.Values.OrderBy(c => c.Name).Select(c => new XElement("IndexServerNodeShardInfo",
                new XElement("coreName", c.Name), new XElement("dataStats", new XElement("SearchServerDataStat", new XElement("propertyName", "numDocs"),
                new XElement("propertyValue", c.Count))))))).ToString(SaveOptions.DisableFormatting);
        }

        private class ExportFile
        {
            public string Name;
            public byte[] Bytes;
        }

        private readonly ConcurrentDictionary<string, string> exports = new ConcurrentDictionary<string, string>();

        // CSV export: start runs the posted crawl parameters (coreName, q, fq, fl) at once and keeps the CSV under a token; status, downloadcsv (zip), deleteFile.
        private object Export(string operation, NameValueCollection query, string content, ref int status)
        {
            string token = query["token"] ?? query["fileName"];
            switch (operation)
            {
                case null:
                    NameValueCollection parameters = new NameValueCollection();
                    foreach (JObject p in (JObject.Parse(content)["crawlParamList"] as JArray ?? new JArray()).OfType<JObject>())
                        parameters.Add((string)p["key"], (string)p["value"]);
                    // the view's parameters: its filters apply with the request's, its other parameters where the request has none
                    foreach (JObject p in (JObject.Parse(content)["solrParamList"] as JArray ?? new JArray()).OfType<JObject>().Where(p => (string)p["key"] == "fq" || parameters[(string)p["key"]] == null))
                        parameters.Add((string)p["key"], (string)p["value"]);
                    SolrCore core = GetCore(parameters["coreName"] ?? string.Empty, false);
                    if (core == null)
                        return new JObject { ["errorCode"] = 10559, ["errorMsg"] = "No collection " + parameters["coreName"] };
                    parameters["wt"] = "csv";
                    parameters["rows"] = int.MaxValue.ToString();
                    token = Guid.NewGuid().ToString("N");
                    exports[token] = ToCsv(Select(core, parameters, new JObject(), false), true);
                    return new JObject { ["errorCode"] = 0, ["errorMsg"] = string.Empty, ["response"] = "token:" + token };
                case "status":
                    return exports.TryGetValue(token ?? string.Empty, out string csv) ? new JObject { ["response"] = new JObject { ["status"] = "finished", ["token"] = token, ["rows"] = csv.Split('\n').Count(l => l.Length > 0) - 1 } }
                        : new JObject { ["response"] = new JObject { ["status"] = "Exception", ["token"] = token } };
                case "downloadcsv":
                    if (!exports.TryGetValue(token ?? string.Empty, out string data))
                        break;
                    using (System.IO.MemoryStream zip = new System.IO.MemoryStream())
                    {
                        using (System.IO.Compression.ZipArchive archive = new System.IO.Compression.ZipArchive(zip, System.IO.Compression.ZipArchiveMode.Create, true))
                        using (System.IO.StreamWriter writer = new System.IO.StreamWriter(archive.CreateEntry(token + ".csv").Open()))
                            writer.Write(data);
                        return new ExportFile { Name = query["saveAs"] ?? token + ".zip", Bytes = zip.ToArray() };
                    }
                case "deleteFile":
                    return new JObject { ["errorCode"] = exports.TryRemove(token ?? string.Empty, out string removed) ? 0 : 404 };
            }
            status = 404;
            throw new InvalidOperationException("No export " + token);
        }

        private static JObject Ok(JToken response)
        {
            return new JObject { ["httpCode"] = 200, ["errorCode"] = 0, ["response"] = response };
        }

        private static JObject Failed(int code, string message)
        {
            return new JObject { ["httpCode"] = 400, ["errorCode"] = code, ["errorMsg"] = message };
        }

        // A core's schema: what was posted for it, and the fields of its documents that were not.
        private JObject Schema(string core, string operation, string field, NameValueCollection query, string content)
        {
            JObject schema = NewSchema(core);
            lock (schema)
            {
                JArray fields = (JArray)schema["schemaFields"];
                switch (operation)
                {
                    case "get":
                        if (GetCore(core, false) == null && fields.Count == 0)
                            return new JObject { ["errorObj"] = new JObject { ["errorCode"] = 404, ["errorMessage"] = "No collection " + core } };
                        JObject answer = SchemaOf(core, schema);
                        if (query["retrieveDynamicField"] == null)
                            answer.Remove("dynSchemaFields");
                        return new JObject { ["response"] = answer };
                    case "update":
                        JObject posted = JObject.Parse(content);
                        if (!(posted["schemaFields"] is JArray postedFields) || postedFields.Count == 0)
                            return Failed(10617, "No schema fields to update");
                        foreach (string list in new[] { "schemaFields", "dynSchemaFields" })
                            foreach (JObject f in (posted[list] as JArray ?? new JArray()).OfType<JObject>())
                            {
                                JArray target = (JArray)schema[list];
                                target.Where(t => (string)t["fieldName"] == (string)f["fieldName"]).ToList().ForEach(t => t.Remove());
                                target.Add(f);
                            }
                        foreach (string key in new[] { "uniqueKey", "defaultSearchField" })
                            if (!string.IsNullOrEmpty((string)posted[key]))
                                schema[key] = posted[key];
                        return Ok(new JObject { ["fields"] = fields.Count });
                    case "delete":
                        JToken known = fields.FirstOrDefault(f => (string)f["fieldName"] == field);
                        if (known == null)
                            return Failed(10618, "No field " + field + " in the schema of " + core);
                        known.Remove();
                        return Ok(new JObject { ["fields"] = fields.Count });
                    case "updateSolrconfig":
                        JArray processors = field == "addprocessors" && GetCore(core, false) != null ? JToken.Parse(content) as JArray : null;
                        if (processors == null || processors.Count == 0 || processors.Any(p => string.IsNullOrEmpty((string)p["name"]) || string.IsNullOrEmpty((string)p["factory"])))
                            return Failed(10617, "No processors to add to " + core);
                        JObject kept = (JObject)(schema["processors"] ?? (schema["processors"] = new JObject()));
                        foreach (JObject p in processors.OfType<JObject>())
                            kept[(string)p["name"]] = p;
                        return Ok(new JObject { ["processors"] = kept.Count });
                    case "addFieldType":
                        foreach (JProperty type in JObject.Parse(content).Properties())
                            if (!schema["fieldTypes"].Any(t => (string)t == type.Name))
                                ((JArray)schema["fieldTypes"]).Add(type.Name);
                        return new JObject { ["errorCode"] = 0, ["errorMsg"] = string.Empty };
                }
            }
            throw new InvalidOperationException("No schema operation " + operation);
        }

        private JObject NewSchema(string core)
        {
            return schemas.GetOrAdd(core, c => new JObject { ["schemaFields"] = new JArray(), ["dynSchemaFields"] = new JArray(), ["fieldTypes"] = new JArray(), ["uniqueKey"] = "id" });
        }

        private JObject SchemaOf(string core, JObject schema)
        {
            JObject answer = (JObject)schema.DeepClone();
            JArray fields = (JArray)answer["schemaFields"];
            foreach (string name in (GetCore(core, false)?.Snapshot() ?? new List<JObject>()).SelectMany(d => d.Properties().Select(p => p.Name)).Distinct().ToList())
                if (!fields.Any(f => (string)f["fieldName"] == name))
                    fields.Add(new JObject { ["fieldName"] = name, ["type"] = "string", ["indexed"] = true, ["stored"] = true });
            return answer;
        }

        // The probe answers for the collection of the data source it names (DSCoreName): a table of its schema's columns, its row count and first rows.
        private JObject MetaInfo(string content)
        {
            JObject probe = JObject.Parse(content);
            string core = (string)(probe["additionalInfos"] as JObject)?["DSCoreName"];
            if (string.IsNullOrEmpty(core) || GetCore(core, false) == null)
                return Failed(404, "Repository not reachable: " + ((string)probe["url"] ?? core));
            JObject schema = NewSchema(core);
            JObject view;
            lock (schema)
                view = SchemaOf(core, schema);
            List<string> columns = view["schemaFields"].Select(f => (string)f["fieldName"]).ToList();
            JArray rows = new JArray(GetCore(core, false).Snapshot().Take(10).Select(d => new JArray(columns.Select(c => d[c]?.ToString() ?? string.Empty))));
            probe["schemaInfo"] = new JObject { ["tablesInfo"] = new JArray(new JObject { ["tableName"] = core, ["primaryKey"] = new JArray(view["uniqueKey"]),
                ["columnNames"] = new JArray(view["schemaFields"].Select(f => new JObject { ["columnName"] = f["fieldName"], ["dataType"] = f["type"] })),
                ["outputInfos"] = new JObject { ["rowsCnt"] = GetCoreCount(core), ["rows"] = rows } }) };
            return Ok(probe);
        }

        // The core's schema API (GET; POST of field, dynamic-field, copy-field commands) on the schema kept for it; the config API records its commands.
        private JObject CoreSchema(string core, bool config, string method, string content, ref int status)
        {
            if (GetCore(core, false) == null)
            {
                status = 404;
                throw new InvalidOperationException("No such core: " + core);
            }
            JObject schema = NewSchema(core);
            lock (schema)
            {
                // A GET answers with uniqueKey, fields, dynamicFields and copyFields only. Solr's
                // schema API also returns the schema's name, version and fieldTypes, which this
                // stub leaves out.
                if (method == "GET")
                    return new JObject { ["schema"] = new JObject { ["uniqueKey"] = schema["uniqueKey"], ["fields"] = Definitions(schema["schemaFields"]), ["dynamicFields"] = Definitions(schema["dynSchemaFields"]),
                        ["copyFields"] = new JArray(schema["schemaFields"].SelectMany(f => (f["copyFields"] ?? new JArray()).Select(d => new JObject { ["source"] = f["fieldName"], ["dest"] = d }))) } };
                JArray errors = new JArray();
                using (Newtonsoft.Json.JsonTextReader reader = new Newtonsoft.Json.JsonTextReader(new System.IO.StringReader(content)))
                    for (reader.Read(); reader.Read() && reader.TokenType == Newtonsoft.Json.JsonToken.PropertyName;)
                    {
                        string command = (string)reader.Value;
                        reader.Read();
                        JToken body = JToken.Load(reader);
                        string error = config ? Configure(schema, command, body) : Edit(schema, command, body);
                        if (error != null)
                            errors.Add(command + ": " + error);
                    }
                if (errors.Count == 0)
                    return new JObject { ["responseHeader"] = new JObject { ["status"] = 0 } };
                status = 400;
                return new JObject { ["responseHeader"] = new JObject { ["status"] = 400 }, ["error"] = new JObject { ["msg"] = string.Join("; ", errors), ["details"] = errors } };
            }
        }

        private static JArray Definitions(JToken fields)
        {
            return new JArray(fields.Select(f => new JObject { ["name"] = f["fieldName"], ["type"] = f["type"], ["indexed"] = f["indexed"] ?? true, ["stored"] = f["stored"] ?? true,
                ["docValues"] = f["docValues"] ?? false, ["multiValued"] = f["multiValued"] ?? false }));
        }

        private static string Edit(JObject schema, string command, JToken body)
        {
            string list = command.EndsWith("dynamic-field") ? "dynSchemaFields" : "schemaFields";
            JArray fields = (JArray)schema[list];
            if (command.EndsWith("copy-field"))
            {
                JObject source = fields.OfType<JObject>().FirstOrDefault(f => (string)f["fieldName"] == (string)body["source"]);
                if (source == null)
                    return "no field " + body["source"];
                JArray dests = (JArray)(source["copyFields"] as JArray ?? (source["copyFields"] = new JArray()));
                JToken dest = dests.FirstOrDefault(d => (string)d == (string)body["dest"]);
                if (command.StartsWith("add-"))
                    dests.Add(body["dest"]);
                else if (dest == null)
                    return "no copy of " + body["source"] + " to " + body["dest"];
                else
                    dest.Remove();
                return null;
            }
            string name = body.Type == JTokenType.Object ? (string)body["name"] : (string)body;
            JObject known = fields.OfType<JObject>().FirstOrDefault(f => (string)f["fieldName"] == name);
            if (command.StartsWith("add-") == (known != null))
                return known != null ? "field " + name + " already exists" : "no field " + name;
            known?.Remove();
            // Add and replace store whatever type the body gives, which is null when it gives
            // none. Solr rejects add-field and replace-field commands that name no type.
            if (!command.StartsWith("delete-"))
                fields.Add(new JObject { ["fieldName"] = name, ["type"] = body["type"], ["indexed"] = body["indexed"] ?? true, ["stored"] = body["stored"] ?? true,
                    ["docValues"] = body["docValues"] ?? false, ["multiValued"] = body["multiValued"] ?? false, ["required"] = body["required"] ?? false, ["copyFields"] = known?["copyFields"] ?? new JArray() });
            return null;
        }

        private static string Configure(JObject schema, string command, JToken body)
        {
            // Each command here stores its body, or the named entry inside it, under that name in
            // the config object of the schema record, and delete- or unset- commands remove it
            // again. Solr's Config API writes such commands to the core's config overlay and
            // reloads the core instead.
            JObject settings = (JObject)(schema["config"] ?? (schema["config"] = new JObject()));
            string name = body.Type == JTokenType.Object ? ((string)body["name"] ?? ((JObject)body).Properties().First().Name) : (string)body;
            if ((command.StartsWith("delete-") || command.StartsWith("unset-")) && settings[name] == null)
                return "no " + name;
            if (command.StartsWith("delete-") || command.StartsWith("unset-"))
                settings.Remove(name);
            else
                settings[name] = body.Type == JTokenType.Object && body["name"] == null ? ((JObject)body)[name] : body;
            return null;
        }

        // Luke's view of the schema kept for the core: type and I(ndexed) S(tored) D(ocValues) M(ultiValued) flags.
        private void LukeFields(string core, JObject fields)
        {
            JObject schema = NewSchema(core);
            lock (schema)
                foreach (JObject f in schema["schemaFields"].Concat(schema["dynSchemaFields"]).OfType<JObject>())
                    fields[(string)f["fieldName"]] = new JObject { ["type"] = f["type"], ["schema"] = ((bool?)f["indexed"] == false ? "-" : "I") + ((bool?)f["stored"] == false ? "-" : "S")
                        + ((bool?)f["docValues"] == true ? "D" : "-") + ((bool?)f["multiValued"] == true ? "M" : "-") };
        }

        // CSV posted to update: the first line names the fields, each further line is a document (values may be quoted with ").
        private static IEnumerable<JObject> CsvDocuments(string content)
        {
            // Only commas separate values, and the first non-empty line is always the header.
            // Solr's CSV loader reads parameters such as separator, header and fieldnames, which
            // this stub takes no notice of. Solr also lets a quoted value span lines, which
            // splitting on newlines first does not.
            List<List<string>> lines = content.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0)
                .Select(l => System.Text.RegularExpressions.Regex.Matches(l, "(?<=^|,)(\"(?:[^\"]|\"\")*\"|[^,]*)").Select(m => m.Value.StartsWith("\"") ? m.Value.Substring(1, m.Value.Length - 2).Replace("\"\"", "\"") : m.Value).ToList()).ToList();
            return lines.Skip(1).Select(values => new JObject(lines[0].Zip(values, (field, value) => new JProperty(field, value))));
        }

        // A JSON facet function over the bucket's documents: sum(field), max(field) or min(field) of its numeric values (dates as they sort).
        private static JToken Aggregate(string function, List<JObject> docs)
        {
            // Only sum, max and min over one plain field name are understood here, and any other
            // function gives null. Solr's JSON facets also offer other functions, such as avg and
            // unique.
            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(function.Trim(), @"^(sum|max|min)\((\w+)\)$");
            if (!m.Success)
                return null;
            List<string> values = docs.SelectMany(d => SolrQuery.Values(d, m.Groups[2].Value)).ToList();
            if (m.Groups[1].Value == "sum")
                return values.Sum(v => double.TryParse(v, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double n) ? n : 0);
            // Max and min compare the values as text, each left-padded with '0' to 30 characters,
            // and return that text. Solr compares the values of numeric fields as numbers.
            List<string> sorted = values.OrderBy(v => v.PadLeft(30, '0'), StringComparer.Ordinal).ToList();
            return sorted.Count == 0 ? null : m.Groups[1].Value == "max" ? sorted.Last() : sorted.First();
        }

        // Start gives the data source a new job in state DS_RUNNING unless one runs, and crawls it in the background; stop ends the running one.
        private JObject Job(string datasourceId, bool stop)
        {
            lock (jobs)
            {
                jobs.TryGetValue(datasourceId, out JObject job);
                bool running = job != null && (string)job["crawlState"] == "DS_RUNNING";
                if (stop != running)
                    return Failed(stop ? 10652 : 10651, "Job of data source " + datasourceId + (stop ? " is not running" : " is already running"));
                if (!stop)
                {
                    jobs[datasourceId] = job = new JObject { ["jobId"] = (++lastJobId).ToString(), ["count"] = 0, ["numAdded"] = 0, ["crawlStartUTC"] = DateTime.UtcNow.ToString("o"), ["crawlStopUTC"] = "" };
                    histories.GetOrAdd(datasourceId, id => new JArray()).Add(job);
                    JObject started = job;
                    System.Threading.Tasks.Task.Run(() => Crawl(datasourceId, started));
                }
                job["crawlState"] = stop ? "DS_STOPPED" : "DS_RUNNING";
                if (stop)
                    job["crawlStopUTC"] = DateTime.UtcNow.ToString("o");
                return Ok(job.DeepClone());
            }
        }

        // The crawler's work for a started job: the data source the servlet holds gives its core one document per file under its includedirectoriespath
        // folders and one per row of its sql_select_statement (run by the SQL stand-in), in place of those it gave before; the job then ends idle with
        // its counts, or with the error that stopped it (a job stopped meanwhile stays stopped).
        private void Crawl(string datasourceId, JObject job)
        {
            List<JObject> docs = new List<JObject>();
            string error = null;
            try
            {
                seaDataSources.TryGetValue(datasourceId, out JObject ds);
                SolrCore core = ds == null ? null : GetCore((string)ds["corename"] ?? string.Empty, false);
                if (core == null)
                    throw new InvalidOperationException("No data source " + datasourceId + " with a collection");
                foreach (string folder in ((string)ds["includedirectoriespath"] ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    foreach (System.IO.FileInfo file in new System.IO.DirectoryInfo(folder).EnumerateFiles("*", new System.IO.EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true }))
                        docs.Add(new JObject { [core.UniqueKey] = file.FullName, ["Url"] = file.FullName, ["FileName"] = file.Name, ["FileExtension"] = file.Extension.TrimStart('.'), ["Size"] = file.Length,
                            ["ModifiedTime"] = file.LastWriteTimeUtc.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'"), ["content"] = new[] { ".txt", ".csv", ".log", ".md" }.Contains(file.Extension.ToLowerInvariant()) ? System.IO.File.ReadAllText(file.FullName) : JValue.CreateNull() });
                if (!string.IsNullOrWhiteSpace((string)ds["sql_select_statement"]))
                    foreach (System.Data.DataRow row in DM2WebDB.sea.dbSql.Run((string)ds["sql_select_statement"], System.Data.CommandType.Text, null).Rows)
                        docs.Add(new JObject(row.Table.Columns.Cast<System.Data.DataColumn>().Where(c => row[c] != DBNull.Value).Select(c => new JProperty(c.ColumnName, row[c].ToString()))));
                core.DeleteByQuery("data_source:" + datasourceId);
                foreach (JObject doc in docs)
                {
                    doc["data_source"] = datasourceId;
                    core.Add(new JObject(doc.Properties().Where(p => p.Value.Type != JTokenType.Null)));
                }
            }
            catch (Exception e)
            {
                error = new JObject { ["errorCode"] = 2, ["errorMessage"] = e.Message }.ToString(Formatting.None);
            }
            lock (jobs)
            {
                if ((string)job["crawlState"] != "DS_RUNNING")
                    return;
                job["crawlState"] = "DS_IDLE";
                job["count"] = error == null ? docs.Count : 0;
                job["numAdded"] = job["count"];
                job["crawlStopUTC"] = DateTime.UtcNow.ToString("o");
                if (error != null)
                    job["error"] = error;
            }
        }

        // A crawler's status of its data source, merged into the job status that dsstatus reads (a new one has no crawl times yet).
        private JObject SetStatus(string datasourceId, string content)
        {
            lock (jobs)
            {
                jobs.GetOrAdd(datasourceId, id => new JObject { ["crawlStartUTC"] = "", ["crawlStopUTC"] = "" }).Merge(JObject.Parse(content));
                return Ok(jobs[datasourceId].DeepClone());
            }
        }

        // The routes of multinode data sources posted to the node: taken when each route set names its federated data source and shard entries.
        private static JObject Routes(string content)
        {
            List<XElement> sets = XElement.Parse(content).Elements("routes").Elements("SEDataSourceRouteEntry").ToList();
            return sets.Count == 0 || sets.Any(s => s.Element("datasourceId") == null || !s.Elements("entries").Elements().Any()) ? Failed(15701, "No routes posted")
                : new JObject { ["httpCode"] = 200, ["errorCode"] = 0, ["response"] = "true" };
        }

        // The named cores by the type the data-source servlet holds for them (else their data-source rows give): documents, index size (of the documents' JSON), active (holding documents) and inactive (empty or missing) cores.
        private JObject EngineInfo(string coreNames)
        {
            List<string> named = (coreNames ?? string.Empty).Split(',').Distinct().ToList();
            return Ok(new JArray(named.GroupBy(c => (string)seaDataSources.Values.FirstOrDefault(d => (string)d["corename"] == c)?["type"]
                ?? (DM2WebDB.WebDbStore.Find("datasource", "actual_core_name", c) is Dictionary<string, string> row ? ((DM2ContentIndexingMsg.SEDSType)DM2WebDB.WebDbStore.Int(row, "dsTypeId")).ToString() : null)).Where(g => g.Key != null)
                .Select(g => new JObject { ["type"] = g.Key, ["totalDocs"] = g.Sum(GetCoreCount), ["totalSizeInBytes"] = g.Sum(c => GetCore(c, false)?.Snapshot().Sum(d => (long)d.ToString(Formatting.None).Length) ?? 0),
                    ["active"] = g.Count(c => GetCoreCount(c) > 0), ["inactive"] = g.Count(c => GetCoreCount(c) == 0) })));
        }

        // The offline crawler's config.ini for a data source the servlet holds: its id and the collection the crawler pushes to.
        private object FsConfig(string datasourceId, ref int status)
        {
            if (!seaDataSources.TryGetValue(datasourceId ?? string.Empty, out JObject ds))
            {
                status = 404;
                throw new InvalidOperationException("No data source " + datasourceId);
            }
            return new ExportFile { Name = "config.ini", Bytes = Encoding.UTF8.GetBytes("[Search_Engine]\ndatasourceId=" + datasourceId + "\nurl=" + BaseUrl + "/" + ds["corename"] + "\n") };
        }

        // The offline crawler (a shell script here): pushes the path and size of each file under the folder it is given to the url of its config.ini.
        private const string Crawler = "#!/bin/sh\nurl=$(sed -n 's/^url=//p' config.ini)\nfind \"${1:-.}\" -type f | while read -r f; do\n"
            + "  curl -s -H 'Content-Type: application/json' -d \"[{\\\"id\\\":\\\"$f\\\",\\\"Size\\\":$(stat -c%s \"$f\")}]\" \"$url/update?commit=true\"\ndone\n";

        private long GetCoreCount(string name)
        {
            return GetCore(name, false)?.Count ?? 0;
        }

        // Status keyed by data source: of the sources named (byCollection, or dsId without a job id), or of the source whose job has the id.
        private JObject DsStatus(string jobId, NameValueCollection query)
        {
            JObject answer = new JObject();
            lock (jobs)
                foreach (string id in (jobId == "byCollection" ? query.GetValues("collection") ?? new string[0] : jobId == null ? query.GetValues("dsId") ?? new string[0] : new[] { query["dsId"] ?? string.Empty })
                    .Where(i => jobs.ContainsKey(i) && (jobId == "byCollection" || jobId == null || (string)jobs[i]["jobId"] == jobId)))
                    answer[id] = jobs[id].DeepClone();
            return Ok(answer);
        }

        // The collection API: PUT creates, POST modify updates, DELETE removes (one, or "all" of a list), GET exists/{name}.
        private JObject Collection(string method, List<string> rest, string content, ref int status)
        {
            if (method == "GET" && rest.Count == 2 && rest[0] == "exists")
                return new JObject { ["response"] = new JObject { [rest[1]] = GetCore(rest[1], false) != null } };
            JArray requests = rest.Count == 1 && rest[0] == "all" ? JArray.Parse(content) : new JArray(JObject.Parse(content));
            foreach (JObject request in requests.OfType<JObject>())
            {
                string name = (string)request["collectionName"];
                bool exists = GetCore(name, false) != null;
                if (method == "PUT" ? exists : !exists)
                {
                    status = 400;
                    return Failed(400, "Collection " + name + (exists ? " already exists" : " does not exist"));
                }
                if (method == "DELETE")
                {
                    cores.TryRemove(name, out SolrCore removed);
                    schemas.TryRemove(name, out JObject schema);
                }
                else
                    GetCore(name, true);
            }
            return Ok(new JObject { ["collections"] = cores.Count });
        }
    }
}
