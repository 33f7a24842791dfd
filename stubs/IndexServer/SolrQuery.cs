// Stand-in for the index server (it can't be had here): the query syntax of its select handler,
// parsed into a predicate over stored documents. field:value, "phrases", wildcards (*, ?), ranges
// [a TO b] and {a TO b}, *:*, field:(a OR b), AND/OR/NOT/&&/||/!, +/- prefixes and groups; and the legacy engine's
// FQL forms the code sends (filter, and, or, any, andnot, not, field:any).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace IndexServerStandIn
{
    /// <summary>
    /// Turns a query string into a predicate over JSON documents. Parse first rewrites any FQL call
    /// forms into this syntax with Fql, and Tokenize splits the text into words, parentheses and
    /// operators. ParseOr and ParseClause then walk the shared token list and position, sorting
    /// clauses into required, optional and prohibited lists; Term turns each clause into a test on
    /// field values. Matching is done on stored values rather than on analysed index terms, so
    /// results can differ from Solr's for tokenized fields.
    /// </summary>
    public class SolrQuery
    {
        private readonly List<string> tokens;
        private int pos;

        private SolrQuery(string query)
        {
            tokens = Tokenize(query ?? "*:*");
        }

        /// <summary>Parses the query (the legacy engine's FQL forms are read as what they mean); a blank query matches every document.</summary>
        public static Func<JObject, bool> Parse(string query)
        {
            if (string.IsNullOrWhiteSpace(query))
                return doc => true;
            if (Regex.IsMatch(query, @"(?i)(^|[(,])\s*(filter|and|or|any|andnot|not)\(|:any\("))
            {
                List<string> fql = Regex.Split(query, @"([(),])").Select(t => t.Trim()).Where(t => t.Length > 0).ToList();
                int at = 0;
                query = Fql(fql, ref at);
            }
            SolrQuery parser = new SolrQuery(query);
            Func<JObject, bool> result = parser.ParseOr(null);
            if (parser.pos < parser.tokens.Count)
                throw new FormatException("Unexpected '" + parser.tokens[parser.pos] + "' in query: " + query);
            return result;
        }

        /// <summary>
        /// One FQL term as a query of this syntax: (x), filter(x), and(x, ...), or|any(x, ...), andnot(x, y, ...), not(x),
        /// field:any(a, ...), field:and(a, ...), field:(v) and plain terms.
        /// </summary>
        private static string Fql(List<string> t, ref int at)
        {
            string word = t[at++];
            if (word != "(" && (at >= t.Count || t[at] != "("))
                return word;
            if (word != "(")
                at++;
            List<string> args = new List<string>();
            while (at < t.Count && t[at] != ")")
            {
                args.Add(Fql(t, ref at));
                if (at < t.Count && t[at] == ",") at++;
            }
            at++;
            int colon = word.IndexOf(':');
            string field = colon < 0 ? string.Empty : word.Substring(0, colon + 1), op = (colon < 0 ? word : word.Substring(colon + 1)).ToLowerInvariant();
            string join = op == "and" ? " AND " : op == "andnot" ? " AND NOT " : " OR ";
            return (op == "not" ? "NOT " : string.Empty) + field + "(" + string.Join(join, args) + ")";
        }

        private static List<string> Tokenize(string query)
        {
            List<string> list = new List<string>();
            int i = 0;
            while (i < query.Length)
            {
                char c = query[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '(' || c == ')') { list.Add(c.ToString()); i++; continue; }
                if (c == '&' && i + 1 < query.Length && query[i + 1] == '&') { list.Add("AND"); i += 2; continue; }
                if (c == '|' && i + 1 < query.Length && query[i + 1] == '|') { list.Add("OR"); i += 2; continue; }
                StringBuilder sb = new StringBuilder();
                int depth = 0;
                while (i < query.Length)
                {
                    c = query[i];
                    if (c == '\\' && i + 1 < query.Length) { sb.Append(c).Append(query[i + 1]); i += 2; continue; }
                    if (c == '"')
                    {
                        int end = query.IndexOf('"', i + 1);
                        // An unterminated quote runs to the end of the query here, whereas Solr
                        // rejects it as a syntax error.
                        if (end < 0) end = query.Length - 1;
                        sb.Append(query, i, end - i + 1);
                        i = end + 1;
                        continue;
                    }
                    if (c == '[' || c == '{') depth++;
                    if ((c == ']' || c == '}') && depth > 0) { depth--; sb.Append(c); i++; continue; }
                    if (depth == 0 && (char.IsWhiteSpace(c) || c == ')')) break;
                    if (depth == 0 && c == '(' && sb.Length > 0) break;
                    sb.Append(c);
                    i++;
                }
                if (sb.Length == 0) { list.Add(query[i].ToString()); i++; continue; }
                list.Add(sb.ToString());
            }
            return list;
        }

        private string Peek()
        {
            return pos < tokens.Count ? tokens[pos] : null;
        }

        private Func<JObject, bool> ParseOr(string field)
        {
            List<Func<JObject, bool>> required = new List<Func<JObject, bool>>();
            List<Func<JObject, bool>> optional = new List<Func<JObject, bool>>();
            List<Func<JObject, bool>> prohibited = new List<Func<JObject, bool>>();
            bool nextRequired = false;
            List<Func<JObject, bool>> lastList = null;
            while (Peek() != null && Peek() != ")")
            {
                string t = Peek();
                if (t == "AND") { pos++; nextRequired = true; if (lastList == optional && optional.Count > 0) { required.Add(optional[optional.Count - 1]); optional.RemoveAt(optional.Count - 1); } continue; }
                if (t == "OR") { pos++; continue; }
                bool not = false;
                if (t == "NOT" || t == "!") { pos++; not = true; }
                Func<JObject, bool> clause = ParseClause(field, ref not, ref nextRequired);
                lastList = not ? prohibited : nextRequired ? required : optional;
                lastList.Add(clause);
                nextRequired = false;
            }
            return doc =>
            {
                foreach (Func<JObject, bool> p in prohibited) if (p(doc)) return false;
                foreach (Func<JObject, bool> r in required) if (!r(doc)) return false;
                if (optional.Count > 0 && required.Count == 0) return optional.Any(o => o(doc));
                return required.Count > 0 || optional.Count > 0 || prohibited.Count > 0;
            };
        }

        private Func<JObject, bool> ParseClause(string field, ref bool not, ref bool required)
        {
            string t = tokens[pos++];
            if (t.StartsWith("+") && t.Length > 1) { required = true; t = t.Substring(1); }
            else if (t.StartsWith("-") && t.Length > 1) { not = true; t = t.Substring(1); }
            else if (t == "+" || t == "-") { if (t == "-") not = true; else required = true; t = tokens[pos++]; }
            if (t == "(")
            {
                Func<JObject, bool> group = ParseOr(field);
                // A missing closing parenthesis is accepted here, while Solr answers a syntax
                // error.
                if (Peek() == ")") pos++;
                return group;
            }
            int colon = FieldColon(t);
            if (colon > 0)
            {
                string f = t.Substring(0, colon);
                string rest = t.Substring(colon + 1);
                if (rest.Length == 0 && Peek() == "(")
                {
                    pos++;
                    Func<JObject, bool> group = ParseOr(f);
                    if (Peek() == ")") pos++;
                    return group;
                }
                if (rest.Length == 0 && Peek() != null && Peek() != ")" && Peek() != "AND" && Peek() != "OR") rest = tokens[pos++];
                return Term(f, rest);
            }
            return Term(field, t);
        }

        private static int FieldColon(string t)
        {
            if (t.StartsWith("\"") || t.StartsWith("[") || t.StartsWith("{")) return -1;
            for (int i = 0; i < t.Length; i++)
            {
                if (t[i] == '\\') { i++; continue; }
                if (t[i] == ':') return i;
                if (t[i] == '"' || t[i] == '[' || t[i] == '{') return -1;
            }
            return -1;
        }

        private static string Unescape(string s)
        {
            return Regex.Replace(s, @"\\(.)", "$1");
        }

        private static Func<JObject, bool> Term(string field, string value)
        {
            if ((value.StartsWith("[") || value.StartsWith("{")) && (value.EndsWith("]") || value.EndsWith("}")))
            {
                string[] parts = Regex.Split(value.Substring(1, value.Length - 2).Trim(), @"\s+TO\s+");
                string low = Unquote(parts[0].Trim()), high = parts.Length > 1 ? Unquote(parts[1].Trim()) : "*";
                bool lowIn = value[0] == '[', highIn = value[value.Length - 1] == ']';
                return doc => Values(doc, field).Any(v =>
                    (low == "*" || Compare(v, low) > (lowIn ? -1 : 0)) && (high == "*" || Compare(v, high) < (highIn ? 1 : 0)));
            }
            if (field == "_query_")
                return Parse(Regex.Replace(Unquote(value), @"^\{![^}]*\}", ""));
            if (value.StartsWith("\""))
            {
                string phrase = Unquote(value);
                // A phrase matches as a case-insensitive substring of a value, not as Solr's
                // analysed, position-checked terms; "ab c" matches a value "xab cd".
                return doc => Values(doc, field).Any(v => v.IndexOf(phrase, StringComparison.OrdinalIgnoreCase) >= 0);
            }
            string text = Unescape(value);
            if (field == "*" && text == "*")
                return doc => true;
            if (text == "*")
                return doc => Values(doc, field).Any();
            if (text.IndexOf('*') >= 0 || text.IndexOf('?') >= 0)
            {
                Regex pattern = new Regex("^" + Regex.Escape(text).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                return doc => Values(doc, field).Any(v => pattern.IsMatch(v) || v.Split(' ').Any(w => pattern.IsMatch(w)));
            }
            return doc => Values(doc, field).Any(v => Compare(v, text) == 0 || (v.IndexOf(' ') >= 0 && v.Split(' ').Any(w => string.Equals(w, text, StringComparison.OrdinalIgnoreCase))));
        }

        private static string Unquote(string s)
        {
            return s.Length >= 2 && s.StartsWith("\"") && s.EndsWith("\"") ? Unescape(s.Substring(1, s.Length - 2)) : Unescape(s);
        }

        /// <summary>The values of a field as text; with no field (or *), the values of every field.</summary>
        public static IEnumerable<string> Values(JObject doc, string field)
        {
            // Unfielded terms search every stored field here, while Solr searches the default
            // field that df names.
            IEnumerable<JToken> tokens = field == null || field == "*" || field == "_text_"
                ? doc.Properties().Select(p => p.Value)
                : doc.Properties().Where(p => p.Name == field || (field.EndsWith("*") && p.Name.StartsWith(field.TrimEnd('*')))).Select(p => p.Value);
            foreach (JToken t in tokens)
            {
                if (t is JArray)
                    foreach (JToken item in (JArray)t) yield return Text(item);
                else if (t.Type != JTokenType.Null)
                    yield return Text(t);
            }
        }

        public static string Text(JToken t)
        {
            if (t.Type == JTokenType.Date)
                return ((DateTime)t).ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
            if (t.Type == JTokenType.Boolean)
                return (bool)t ? "true" : "false";
            if (t.Type == JTokenType.String)
                return (string)t;
            return t.ToString(Newtonsoft.Json.Formatting.None).Trim('"');
        }

        /// <summary>Numbers compare as numbers, everything else as text without case.</summary>
        public static int Compare(string a, string b)
        {
            double x, y;
            // Whether two values compare as numbers depends only on whether both parse, not on the
            // field's type as in Solr. Other text compares ordinally without case.
            if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out x) && double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                return x.CompareTo(y);
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
