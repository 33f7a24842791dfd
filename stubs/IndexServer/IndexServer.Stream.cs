// Stand-in for the index server's streaming-expression handler (/solr/<core>/stream, expr=...): search, select, sort,
// merge and diff computed from the cores' documents; the tuples end with an EOF tuple. And the stats component of a select.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace IndexServerStandIn
{
    public partial class IndexServer
    {
        /// <summary>A parsed expression: function(stream, ..., key="value", ..., bare, ...).</summary>
        private sealed class StreamExpr
        {
            public string Function;
            public readonly List<StreamExpr> Streams = new List<StreamExpr>();
            public readonly List<KeyValuePair<string, string>> Params = new List<KeyValuePair<string, string>>();
            public readonly List<string> Bare = new List<string>();

            public string this[string key] => Params.Where(p => p.Key == key).Select(p => p.Value).FirstOrDefault();
        }

        private JObject StreamHandler(NameValueCollection query, JObject header)
        {
            int at = 0;
            StreamExpr expr = ParseStream(query["expr"] ?? throw new InvalidOperationException("No expr"), ref at);
            JArray docs = new JArray(RunStream(expr));
            // RESPONSE_TIME is always 0 in this stub, where Solr's EOF tuple gives the
            // milliseconds the stream took.
            docs.Add(new JObject { ["EOF"] = true, ["RESPONSE_TIME"] = 0 });
            return new JObject { ["result-set"] = new JObject { ["docs"] = docs } };
        }

        private List<JObject> RunStream(StreamExpr e)
        {
            switch (e.Function)
            {
                case "search":
                    SolrCore core = GetCore(e.Bare.FirstOrDefault() ?? string.Empty, false) ?? throw new InvalidOperationException("No such core: " + e.Bare.FirstOrDefault());
                    // A missing sort or fl is taken here as unsorted hits with all their fields,
                    // where Solr's search function rejects an expression that lacks either of
                    // them.
                    List<JObject> hits = core.Search(e["q"], e.Params.Where(p => Regex.IsMatch(p.Key, @"^fq(#\d+)?$")).Select(p => p.Value), e["sort"]);
                    return e["fl"] == null ? hits : Pick(hits, e["fl"].Split(','));
                case "select":
                    // Names are matched only as they stand, so a "field as alias" renaming, which
                    // Solr's select applies, matches no field here and is dropped.
                    return Pick(RunStream(e.Streams[0]), e.Bare);
                case "sort":
                    return SolrCore.Sorted(RunStream(e.Streams[0]), e["by"]);
                case "merge":
                    return SolrCore.Sorted(e.Streams.SelectMany(RunStream).ToList(), e["on"]);
                case "diff":
                    return Diff(RunStream(e.Streams[0]), RunStream(e.Streams[1]), e["on"], e["compareOn"]);
            }
            throw new InvalidOperationException("No stream function " + e.Function);
        }

        /// <summary>Matched on the id field, COMPARE_RESULT: only right ADDED, only left DELETED, another compare value MODIFIED (right tuple); unchanged left out.</summary>
        private static List<JObject> Diff(List<JObject> left, List<JObject> right, string on, string compareOn)
        {
            Func<JObject, string> id = d => SolrQuery.Values(d, on).FirstOrDefault();
            Func<JObject, string> value = d => string.Join(",", SolrQuery.Values(d, compareOn ?? on));
            ILookup<string, JObject> before = left.ToLookup(id), after = right.ToLookup(id);
            List<JObject> result = new List<JObject>();
            foreach (JObject doc in right.Where(d => !before.Contains(id(d))))
                result.Add(Marked(doc, "ADDED"));
            foreach (JObject doc in left.Where(d => !after.Contains(id(d))))
                result.Add(Marked(doc, "DELETED"));
            foreach (JObject doc in right.Where(d => before.Contains(id(d)) && before[id(d)].All(b => value(b) != value(d))))
                result.Add(Marked(doc, "MODIFIED"));
            return result;
        }

        private static JObject Marked(JObject doc, string result)
        {
            JObject copy = (JObject)doc.DeepClone();
            copy["COMPARE_RESULT"] = result;
            return copy;
        }

        /// <summary>stats.field: count, missing, min, max, sum, mean of its numbers in the hits; f.F.stats.facet: the same per value (facets.G.value).</summary>
        private static JObject Stats(List<JObject> hits, NameValueCollection query)
        {
            JObject fields = new JObject();
            foreach (string field in query.GetValues("stats.field") ?? new string[0])
            {
                JObject stats = FieldStats(hits, field);
                string[] groups = query.GetValues("f." + field + ".stats.facet") ?? query.GetValues("stats.facet") ?? new string[0];
                if (groups.Length > 0)
                    stats["facets"] = new JObject(groups.Select(g => new JProperty(g, new JObject(hits.Where(d => SolrQuery.Values(d, g).Any())
                        .GroupBy(d => SolrQuery.Values(d, g).First()).Select(b => new JProperty(b.Key, FieldStats(b.ToList(), field)))))));
                fields[field] = stats;
            }
            return new JObject { ["stats_fields"] = fields };
        }

        private static JObject FieldStats(List<JObject> docs, string field)
        {
            List<double> values = docs.SelectMany(d => SolrQuery.Values(d, field)).Select(v => double.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double x) ? (double?)x : null)
                .Where(v => v.HasValue).Select(v => v.Value).ToList();
            // Only numeric values are counted, and no sumOfSquares or stddev is given, unlike
            // Solr, whose stats also give those two and the min and max of string and date fields.
            return new JObject
            {
                ["count"] = values.Count, ["missing"] = docs.Count(d => !SolrQuery.Values(d, field).Any()),
                ["min"] = values.Count == 0 ? null : (JToken)values.Min(), ["max"] = values.Count == 0 ? null : (JToken)values.Max(),
                ["sum"] = values.Sum(), ["mean"] = values.Count == 0 ? null : (JToken)values.Average()
            };
        }

        private static List<JObject> Pick(List<JObject> docs, IEnumerable<string> fields)
        {
            List<string> names = fields.Select(f => f.Trim()).Where(f => f.Length > 0).ToList();
            return names.Contains("*") ? docs : docs.Select(d => new JObject(d.Properties().Where(p => names.Contains(p.Name)))).ToList();
        }

        /// <summary>function(arg, ...): an argument is a nested function, key="value" (\" escapes a quote) or a bare word.</summary>
        private static StreamExpr ParseStream(string text, ref int at)
        {
            StreamExpr e = new StreamExpr { Function = Regex.Match(text.Substring(at), @"^\s*(\w+)\s*\(").Groups[1].Value };
            if (e.Function.Length == 0) throw new InvalidOperationException("Bad stream expression at " + at);
            at = text.IndexOf('(', at) + 1;
            while (true)
            {
                while (at < text.Length && (char.IsWhiteSpace(text[at]) || text[at] == ',')) at++;
                if (at >= text.Length) throw new InvalidOperationException("Unclosed stream expression");
                if (text[at] == ')') { at++; return e; }
                Match head = Regex.Match(text.Substring(at), @"^([\w.#]+)\s*(\(|=\s*)?");
                if (head.Groups[2].Value == "(")
                    e.Streams.Add(ParseStream(text, ref at));
                else if (head.Groups[2].Success && text[at + head.Length] == '"')
                {
                    at += head.Length + 1;
                    StringBuilder value = new StringBuilder();
                    for (; text[at] != '"'; at++)
                        value.Append(text[at] == '\\' && text[at + 1] == '"' ? text[++at] : text[at]);
                    at++;
                    e.Params.Add(new KeyValuePair<string, string>(head.Groups[1].Value, value.ToString()));
                }
                else
                {
                    int end = text.IndexOfAny(new[] { ',', ')' }, at);
                    e.Bare.Add(text.Substring(at, end - at).Trim());
                    at = end;
                }
            }
        }
    }
}
