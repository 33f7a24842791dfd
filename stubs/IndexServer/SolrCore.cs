// Stand-in for the index server (it can't be had here): one core's documents, kept in memory.
// Updates are visible at once, as with a short soft-commit interval; commit only acknowledges.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace IndexServerStandIn
{
    /// <summary>
    /// Keeps one core's documents in a list under a lock and serves adds, atomic updates, deletes
    /// and filtered, collapsed, sorted searches, with SolrQuery turning each query into a
    /// predicate. Unlike Solr, nothing is scored, so hits come back in stored order unless a sort
    /// is given.
    /// </summary>
    public class SolrCore
    {
        public readonly string Name;
        private readonly JObject schema;
        private readonly List<JObject> docs = new List<JObject>();
        private readonly object docsLock = new object();

        public SolrCore(string name, JObject schema)
        {
            Name = name;
            this.schema = schema;
        }

        /// <summary>The key field the core's schema names.</summary>
        public string UniqueKey
        {
            get { lock (schema) return (string)schema["uniqueKey"]; }
            set { lock (schema) schema["uniqueKey"] = value; }
        }

        /// <summary>Whether the core's schema (its fields and dynamic fields) makes the field multi-valued; others are single-valued.</summary>
        private bool MultiValued(string field)
        {
            lock (schema)
                return schema["schemaFields"].Concat(schema["dynSchemaFields"]).Any(f => (bool?)f["multiValued"] == true
                    && Regex.IsMatch(field, "^" + Regex.Escape((string)f["fieldName"]).Replace(@"\*", ".*") + "$"));
        }

        public int Count
        {
            get { lock (docsLock) return docs.Count; }
        }

        public List<JObject> Snapshot()
        {
            lock (docsLock) return docs.Select(d => (JObject)d.DeepClone()).ToList();
        }

        /// <summary>
        /// Adds a document, replacing the one with the same key; a field given as {"set"|"add"|"remove"|"inc": v}
        /// updates that field of the stored document (an atomic update; "add" to a single-valued field sets it unless it holds a list).
        /// </summary>
        public void Add(JObject doc)
        {
            lock (docsLock)
            {
                string key = doc[UniqueKey] == null ? null : SolrQuery.Text(doc[UniqueKey]);
                JObject stored = key == null ? null : docs.FirstOrDefault(d => d[UniqueKey] != null && SolrQuery.Text(d[UniqueKey]) == key);
                bool atomic = doc.Properties().Any(p => IsModifier(p.Value));
                if (!atomic || stored == null)
                {
                    if (stored != null) docs.Remove(stored);
                    JObject fresh = new JObject();
                    // An atomic update to a document that is not yet stored keeps each modifier's
                    // bare value, even a "remove" value. Solr applies the operation to an empty
                    // document instead, so it would not store a removed value.
                    foreach (JProperty p in doc.Properties())
                        fresh[p.Name] = IsModifier(p.Value) ? ((JObject)p.Value).Properties().First().Value.DeepClone() : p.Value.DeepClone();
                    // A document without its key gets a new Guid here. Solr refuses such a
                    // document unless an update processor fills in the key.
                    if (key == null)
                        fresh[UniqueKey] = Guid.NewGuid().ToString();
                    Levels(fresh);
                    docs.Add(fresh);
                    return;
                }
                foreach (JProperty p in doc.Properties())
                {
                    if (!IsModifier(p.Value)) { stored[p.Name] = p.Value.DeepClone(); continue; }
                    JProperty op = ((JObject)p.Value).Properties().First();
                    switch (op.Name)
                    {
                        case "set":
                            if (op.Value.Type == JTokenType.Null) stored.Remove(p.Name); else stored[p.Name] = op.Value.DeepClone();
                            break;
                        case "inc":
                            if (op.Value.Type == JTokenType.Integer && (stored[p.Name] == null || stored[p.Name].Type == JTokenType.Integer))
                                stored[p.Name] = (stored[p.Name] == null ? 0L : (long)stored[p.Name]) + (long)op.Value;
                            else
                                stored[p.Name] = (stored[p.Name] == null ? 0 : (double)stored[p.Name]) + (double)op.Value;
                            break;
                        case "add":
                        case "add-distinct":
                            if (!MultiValued(p.Name) && !(stored[p.Name] is JArray)) { stored[p.Name] = op.Value.DeepClone(); break; }
                            JArray list = stored[p.Name] as JArray ?? (stored[p.Name] == null ? new JArray() : new JArray(stored[p.Name]));
                            foreach (JToken v in op.Value is JArray ? (JArray)op.Value : new JArray(op.Value))
                                if (op.Name == "add" || !list.Any(x => JToken.DeepEquals(x, v))) list.Add(v.DeepClone());
                            stored[p.Name] = list;
                            break;
                        case "remove":
                            JArray from = stored[p.Name] as JArray;
                            if (from != null)
                                foreach (JToken v in op.Value is JArray ? (JArray)op.Value : new JArray(op.Value))
                                    foreach (JToken x in from.Where(x => JToken.DeepEquals(x, v)).ToList()) x.Remove();
                            else if (stored[p.Name] != null && JToken.DeepEquals(stored[p.Name], op.Value))
                                stored.Remove(p.Name);
                            break;
                    }
                }
                Levels(stored);
            }
        }

        /// <summary>The levels the index server derives from an item's path: slevel_Url_0..n, one per folder or name of its CI_URL ("\a\b.txt" gives a, b.txt);
        /// and, as the schema's copy fields, FILE_NAME_STRING from FILE_NAME and FILE_FOLDER_SORT from FILE_FOLDER
        /// (on every write, so a rename moves them).</summary>
        private static void Levels(JObject doc)
        {
            if (doc["FILE_NAME"] != null)
                doc["FILE_NAME_STRING"] = doc["FILE_NAME"].DeepClone();
            if (doc["FILE_FOLDER"] != null)
                doc["FILE_FOLDER_SORT"] = doc["FILE_FOLDER"].DeepClone();
            if (doc["CI_URL"] == null)
                return;
            foreach (JProperty level in doc.Properties().Where(p => p.Name.StartsWith("slevel_Url_")).ToList())
                level.Remove();
            string[] parts = SolrQuery.Text(doc["CI_URL"]).Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
                doc["slevel_Url_" + i] = parts[i];
        }

        private static bool IsModifier(JToken value)
        {
            JObject o = value as JObject;
            return o != null && o.Count == 1 && new[] { "set", "add", "add-distinct", "remove", "inc" }.Contains(o.Properties().First().Name);
        }

        public int DeleteById(string id)
        {
            lock (docsLock) return docs.RemoveAll(d => d[UniqueKey] != null && SolrQuery.Text(d[UniqueKey]) == id);
        }

        public int DeleteByQuery(string query)
        {
            Func<JObject, bool> match = SolrQuery.Parse(query);
            lock (docsLock) return docs.RemoveAll(d => match(d));
        }

        /// <summary>Applies the atomic update fields to every document the query matches (update by query).</summary>
        public void UpdateByQuery(string query, JObject fields)
        {
            List<JObject> hits = Search(query, new string[0], null);
            foreach (JObject hit in hits)
            {
                JObject update = (JObject)fields.DeepClone();
                update[UniqueKey] = hit[UniqueKey].DeepClone();
                Add(update);
            }
        }

        /// <summary>The documents every filter matches, sorted by "field asc|desc, ...".</summary>
        public List<JObject> Search(string q, IEnumerable<string> filters, string sort)
        {
            List<Func<JObject, bool>> all = new List<Func<JObject, bool>> { SolrQuery.Parse(q) };
            all.AddRange(filters.Where(f => !f.StartsWith("{!collapse")).Select(SolrQuery.Parse));
            List<JObject> hits;
            lock (docsLock) hits = docs.Where(d => all.All(f => f(d))).ToList();
            foreach (string collapse in filters.Where(f => f.StartsWith("{!collapse")))
                hits = Collapse(hits, collapse);
            return Sorted(hits, sort);
        }

        /// <summary>{!collapse field=F nullPolicy=ignore|expand|collapse sort="..."}: the first hit by the sort of each value of F.</summary>
        private static List<JObject> Collapse(List<JObject> hits, string collapse)
        {
            string field = Regex.Match(collapse, @"field=([^\s}]+)").Groups[1].Value, policy = Regex.Match(collapse, @"nullPolicy=(\w+)").Groups[1].Value;
            string sort = Regex.Match(collapse, "sort=\"([^\"]*)\"").Groups[1].Value;
            // With no collapse sort, each group keeps its first hit in stored order, where Solr
            // keeps the highest-scoring one.
            return hits.GroupBy(d => SolrQuery.Values(d, field).FirstOrDefault())
                .SelectMany(g => g.Key != null ? Sorted(g.ToList(), sort).Take(1) : policy == "expand" ? g : policy == "collapse" ? g.Take(1) : Enumerable.Empty<JObject>()).ToList();
        }

        /// <summary>The hits sorted by "field asc|desc, ..." (score ignored).</summary>
        internal static List<JObject> Sorted(List<JObject> hits, string sort)
        {
            if (!string.IsNullOrWhiteSpace(sort))
            {
                IOrderedEnumerable<JObject> ordered = null;
                foreach (string clause in sort.Split(','))
                {
                    string[] parts = clause.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 0 || parts[0] == "score") continue;
                    string field = parts[0];
                    bool desc = parts.Length > 1 && parts[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
                    Func<JObject, string> key = d => SolrQuery.Values(d, field).FirstOrDefault();
                    Comparer<string> cmp = Comparer<string>.Create((a, b) => a == null ? (b == null ? 0 : 1) : b == null ? -1 : SolrQuery.Compare(a, b));
                    ordered = ordered == null
                        ? (desc ? hits.OrderByDescending(key, cmp) : hits.OrderBy(key, cmp))
                        : (desc ? ordered.ThenByDescending(key, cmp) : ordered.ThenBy(key, cmp));
                }
                if (ordered != null) hits = ordered.ToList();
            }
            return hits;
        }
    }
}
