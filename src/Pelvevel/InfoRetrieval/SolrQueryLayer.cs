/*
 * Builds query, filter, facet and update strings for the index server, sends them over HTTP and
 * turns its JSON answers into the program's response messages. Settings pile up on the instance
 * (filters, facets, stats, graph prefix, fields, sort, extended and grouping parameters), and
 * SelectParameters reads all of them at every request, so callers set them first and then call
 * Execute, Export or GetStream. Updates all pass through PostUpdate, which sorts a body by its
 * first character into XML or a JSON object, a bare query, or an array of commands; it turns query
 * commands into atomic changes after selecting the keys of the matching documents. Every request
 * goes through SendText, which applies the timeout and maps cancellation and transport failures to
 * the search-server exceptions. Initialize(hosts) has to run before any request, and requests use
 * only the first host except DeleteDocumentsFromAllCores.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using CVInfoRetrievalService.DataContract;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.DM2Cache;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// Query layer over the index server's HTTP API: select, update (JSON commands), export and stream.
    /// Update strings it builds are JSON: a field is "name":value, a command is
    /// {"query":..,"recursive":..,"doc":{..}}, and a final update is an array of commands.
    /// </summary>
    public class SolrQueryLayer : IQueryLayer
    {
        /// <summary>
        /// The characters Escape puts a backslash before, including the space, so a literal value
        /// such as a b goes out as a\ b and stays one term.
        /// </summary>
        private const string SpecialCharacters = "\\+-!():^[]\"{}~*?|&/; ";

        /// <summary>
        /// One client is shared by every layer and thread. Each request gets its own timeout from a
        /// cancellation token in SendText rather than from the client, so layers with different
        /// QueryTimeoutInMS values can share it.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Requests use only hosts[0], except DeleteDocumentsFromAllCores, which walks the whole
        /// list. The copy constructor shares this list by reference.
        /// </summary>
        private List<HostInfo> hosts = new List<HostInfo>();
        /// <summary>
        /// Filter queries in the order they were added. SelectParameters sends each one as its own
        /// fq, and BuildFinalQueryWithFilters folds every non-collapse filter into a single query.
        /// </summary>
        private readonly List<string> filters = new List<string>();
        /// <summary>
        /// Keyed by field, so a second AddFacet for the same field replaces the first request
        /// instead of adding to it.
        /// </summary>
        private readonly Dictionary<string, FacetRequest> facets = new Dictionary<string, FacetRequest>();
        /// <summary>
        /// Stats request messages, read dynamically by SelectParameters through their statsField
        /// and statsGroup members.
        /// </summary>
        private readonly List<object> stats = new List<object>();
        /// <summary>
        /// Maps a field to its facet.method. setFacetDefaultMethods replaces the whole map, and
        /// Initialize leaves it alone.
        /// </summary>
        private Dictionary<string, string> facetMethods = new Dictionary<string, string>();
        /// <summary>
        /// Local-parameter prefix that SelectParameters puts in front of q on every request until
        /// Initialize clears it; null sends plain queries.
        /// </summary>
        private string graphPrefix;

        /// <summary>
        /// One facet.field request, or one json.facet terms facet when it carries sub-facets.
        /// </summary>
        private class FacetRequest
        {
            /// <summary>
            /// Taken from the filter's name. Trailing asterisks are trimmed before it is sent as
            /// facet.prefix, so ab* asks for values starting with ab.
            /// </summary>
            public string Prefix;
            public int Offset;
            /// <summary>
            /// -1 is sent as facet.limit -1, meaning every value; AddFacet maps a count of zero or
            /// less to it.
            /// </summary>
            public int Count = -1;
            /// <summary>
            /// 0 sorts values by count; any other value sorts by the value itself (index).
            /// </summary>
            public int SortOrder;
            /// <summary>
            /// When non-empty, the facet goes out through json.facet, because a facet.field cannot
            /// nest facets.
            /// </summary>
            public List<databrowseMsg.FacetInfo> SubFacets;
        }

        /// <summary>
        /// A layer over the same servers, fields, order, parameters and filters as the given layer,
        /// for exports and result streams.
        /// </summary>
        public SolrQueryLayer(SolrQueryLayer source, ExportType exportType) : this()
        {
            // The server list and field list are shared with the source, but the copy starts from
            // this() and Initialize. So facets, stats, the graph prefix and grouping are not
            // carried over, and the primary key and timeout go back to their defaults.
            hosts = source.hosts;
            Fields = source.Fields;
            SortFields = source.SortFields;
            // The extended parameters get a new dictionary, so StartStream can drop the streaming
            // keys from the copy without touching the source; the value lists inside are still
            // shared.
            ExtendedSearchParameters = new Dictionary<string, List<string>>(source.ExtendedSearchParameters);
            // Filters are copied as they stand now; filters added to the source later do not reach
            // this copy.
            filters.AddRange(source.filters);
            ExportMode = exportType;
        }

        public SolrQueryLayer()
        {
            // Sets every query setting to its default; the servers are left empty until
            // Initialize(hosts).
            Initialize();
        }

        /// <summary>
        /// Set only by the copy constructor. Paging makes Export read through /select even when
        /// rows is 0, instead of using /export.
        /// </summary>
        public ExportType? ExportMode { get; private set; }
        public List<string> Fields { get; set; }
        public Dictionary<string, int> SortFields { get; set; }
        public Dictionary<string, List<string>> ExtendedSearchParameters { get; set; }
        public Dictionary<string, string> GroupingParameter { get; set; }
        public List<string> Languages { get; set; }
        /// <summary>
        /// PrimaryKeys[0] is the key for the default export and stream sort, the fallback key in
        /// MatchingKeys and the id field in GetIndexingNameValues.
        /// </summary>
        public List<string> PrimaryKeys { get; private set; }
        public bool CacheSolrFilters { get; set; }
        public bool EnableHighlighting { get; set; }
        public bool GetSchemaUsingLuke { get; set; }
        public List<string> CustomFieldName { get; set; }
        public bool EnableDefaultFacets { get; set; }
        public bool EnableFacetQuery { get; set; }
        public bool EnableJSONFacets { get; set; }
        public bool EnableSpellCheck { get; set; }
        public bool EnableSimilaritySearch { get; set; }
        public bool EnableSynonymSearch { get; set; }
        public bool EnableLemmatization { get; set; }
        public bool IsNonWindowsSystem { get; set; }
        public bool ReturnOnlyDynamicProps { get; set; }
        public bool IsPartialResultsAllowd { get; set; }
        /// <summary>
        /// Sent as timeAllowed, and also used as the HTTP timeout. Zero or less sends no
        /// timeAllowed and falls back to 60000 ms for HTTP.
        /// </summary>
        public int QueryTimeoutInMS { get; set; }
        public int QueryLogLevel { get; set; }
        public int SamplingRate { get; set; }
        /// <summary>
        /// The layer ImportIndex copies documents from; while it is null, ImportIndex copies
        /// nothing.
        /// </summary>
        public IQueryLayer SourceQueryLayer { get; set; }
        /// <summary>
        /// Optional. Select logs each q at level max(QueryLogLevel, 1).
        /// </summary>
        public EvDebugDM2Wrapper QueryLogger { get; set; }

        /// <summary>
        /// Resets every query setting; the servers stay.
        /// </summary>
        public void Initialize()
        {
            // Null Fields sends no fl, so the server returns its default field list.
            Fields = null;
            SortFields = new Dictionary<string, int>();
            ExtendedSearchParameters = new Dictionary<string, List<string>>();
            GroupingParameter = new Dictionary<string, string>();
            Languages = new List<string>();
            PrimaryKeys = new List<string> { "CONTENTID" };
            QueryTimeoutInMS = 60000;
            CacheSolrFilters = true;
            // Requests built from here on carry no filters, facets, stats or graph prefix. Hosts,
            // facet methods and the boolean switches are left as they were.
            filters.Clear();
            facets.Clear();
            stats.Clear();
            graphPrefix = null;
        }

        public void Initialize(List<HostInfo> hosts)
        {
            // An empty list is rejected here, so a later Host() only fails on a layer that was
            // never initialised.
            if (hosts == null || hosts.Count == 0)
            {
                throw new SolrServerInitializationFailedException("No index server was given to the query layer.");
            }
            this.hosts = hosts;
        }

        #region Query building

        /// <summary>
        /// The query as one clause: in parentheses, or as a nested query when it starts with local
        /// parameters ({!graph ...}), which may only open a query.
        /// </summary>
        public string BuildQuery(string query)
        {
            if (String.IsNullOrWhiteSpace(query))
            {
                // A blank query matches every document, so a caller joining it still gets a valid
                // clause.
                return "*:*";
            }
            // For example, a:1 OR b:2 becomes (a:1 OR b:2). A query starting with {!graph from=x
            // to=y} is quoted, with its quotes and backslashes escaped, behind _query_:, because
            // local parameters cannot follow an opening parenthesis.
            return query.StartsWith("{!") ? "_query_:" + Quote(query) : "(" + query + ")";
        }

        public string BuildQuery(string query, QueryOperator op)
        {
            if (op == QueryOperator.NOT || op == QueryOperator.AND_NOT)
            {
                // A purely negative clause needs a set to subtract from, so a:1 with NOT becomes
                // (*:* -(a:1)).
                return "(*:* -" + BuildQuery(query) + ")";
            }
            return BuildQuery(query);
        }

        public string BuildQuery(IEnumerable<string> queries, QueryOperator op = QueryOperator.AND)
        {
            // Blank entries are dropped. With nothing left the result is String.Empty, not *:*, so
            // callers can tell there is no condition at all.
            List<string> parts = (queries ?? Enumerable.Empty<string>()).Where(q => !String.IsNullOrWhiteSpace(q)).ToList();
            if (parts.Count == 0)
            {
                return String.Empty;
            }
            if (op == QueryOperator.NOT || op == QueryOperator.AND_NOT)
            {
                // NOT excludes a document matching any of the parts: a:1 and b:2 become (*:*
                // -((a:1) OR (b:2))).
                return BuildQuery(String.Join(" OR ", parts.Select(BuildQuery)), QueryOperator.NOT);
            }
            // A join given OR that holds a term given AND is a list of conditions of one match (an item's app, state, status): each must hold.
            op = op == QueryOperator.OR && parts.Any(p => p.StartsWith("+")) ? QueryOperator.AND : op;
            // A single part comes back unwrapped; otherwise each part is wrapped. For example, a:1
            // and b:2 joined by OR give ((a:1) OR (b:2)).
            return parts.Count == 1 ? parts[0] : "(" + String.Join(JoinWord(op), parts.Select(BuildQuery)) + ")";
        }

        // A term given AND is required (+) wherever it is joined; one given OR, or no operator, is not.
        public string BuildQuery(string field, string value, QueryOperator op = QueryOperator.DEFAULT, bool isLiteral = true, bool isExact = false)
        {
            // The value is formatted first, so null or * becomes a wildcard, and a quoted value
            // stays as given.
            string term = field + ":" + FormatValue(value, isLiteral, isExact);
            // For example, APPID and 5 give +APPID:5 with AND, (*:* -(APPID:5)) with NOT, and
            // APPID:5 with any other operator.
            return op == QueryOperator.NOT || op == QueryOperator.AND_NOT ? BuildQuery(term, QueryOperator.NOT) : op == QueryOperator.AND ? "+" + term : term;
        }

        public string BuildQuery(string field, IEnumerable<string> values, QueryOperator op = QueryOperator.OR, bool isLiteral = true, bool isExact = false, bool addParanthesis = true)
        {
            // An empty or null value list gives String.Empty, which BuildQueryFilter ignores.
            List<string> list = (values ?? Enumerable.Empty<string>()).Select(v => FormatValue(v, isLiteral, isExact)).ToList();
            if (list.Count == 0)
            {
                return String.Empty;
            }
            // Only AND joins values with AND. Every other operator, NOT included, joins with OR,
            // so NOT then excludes any of the values.
            string join = op == QueryOperator.AND ? " AND " : " OR ";
            // For example, field F with values a and b gives F:(a OR b) with parentheses, or F:a
            // OR F:b without.
            string term = addParanthesis ? field + ":(" + String.Join(join, list) + ")" : String.Join(join, list.Select(v => field + ":" + v));
            // The NOT form wraps the whole OR list: (*:* -(F:(a OR b))).
            return op == QueryOperator.NOT || op == QueryOperator.AND_NOT ? BuildQuery(term, QueryOperator.NOT) : term;
        }

        public string BuildRangeQuery(string field, string from, string to = "*", bool isLiteral = true, bool isExact = true)
        {
            // For example, SIZE from 10 gives SIZE:[10 TO *]; a blank or * bound stays an open
            // wildcard.
            return String.Format("{0}:[{1} TO {2}]", field, RangeBound(from, isLiteral), RangeBound(to, isLiteral));
        }

        public string BuildLocationQuery(string field, string latitude, string longitude, int radius, bool isGeoFilter)
        {
            // For example, a geo filter on LOC at 1.5,2.5 with radius 10 gives {!geofilt
            // sfield=LOC pt=1.5,2.5 d=10}; without isGeoFilter the parser is bbox. The coordinates
            // go in unescaped.
            return String.Format("{{!{0} sfield={1} pt={2},{3} d={4}}}", isGeoFilter ? "geofilt" : "bbox", field, latitude, longitude, radius);
        }

        /// <summary>Points inside the box from the lower-left corner to the upper-right one.</summary>
        public string BuildLocationRangeQuery(string field, string lowerLatitude, string lowerLongitude, string upperLatitude, string upperLongitude)
        {
            // The first pair is the lower-left corner and the second the upper-right; both are
            // sent as given.
            return String.Format("{0}:[{1},{2} TO {3},{4}]", field, lowerLatitude, lowerLongitude, upperLatitude, upperLongitude);
        }

        public string BuildQueryPrefix(string parser, List<string> names, List<string> values)
        {
            StringBuilder prefix = new StringBuilder("{!").Append(parser);
            // Names and values pair by index, and the extra entries of the longer list are
            // ignored.
            for (int i = 0; i < names.Count && i < values.Count; i++)
            {
                // Values are not quoted or escaped: parser terms with name f and value ID gives
                // {!terms f=ID}.
                prefix.Append(' ').Append(names[i]).Append('=').Append(values[i]);
            }
            return prefix.Append('}').ToString();
        }

        public string BuildQueryForFacetField(string field, object stringParameter, QueryOperator op)
        {
            // The parameter is read dynamically for its name, so any object with a name member
            // works.
            dynamic parameter = stringParameter;
            string name = parameter == null ? null : (string)parameter.name;
            // A null parameter or empty name gives field:[* TO *], which matches any document that
            // has a value in the field.
            return String.IsNullOrEmpty(name) ? BuildRangeQuery(field, "*", "*") : BuildQuery(field, name, op);
        }

        public string BuildGraphQueryParameter(string from, string to, string query, bool returnRoot, string traversalFilter = null)
        {
            // The traversal filter is quoted and escaped, so spaces or operators in it stay inside
            // one local parameter.
            string filter = String.IsNullOrEmpty(traversalFilter) ? String.Empty : " traversalFilter=" + Quote(traversalFilter);
            // For example, from A to B with query q and returnRoot true gives {!graph from=A to=B
            // returnRoot=true}q.
            return String.Format("{{!graph from={0} to={1} returnRoot={2}{3}}}{4}", from, to, returnRoot.ToString().ToLower(), filter, query);
        }

        /// <summary>
        /// Later queries are sent as graph queries, e.g. to reach the children of what they match.
        /// </summary>
        public void AddGraphQueryParameter(string from, string to, string query = null, bool returnRoot = true, int maxDepth = -1, string traversalFilter = null, bool isFilterEscaped = false)
        {
            // An escaped traversal filter is quoted without escaping it again.
            string filter = String.IsNullOrEmpty(traversalFilter) ? String.Empty : " traversalFilter=" + (isFilterEscaped ? "\"" + traversalFilter + "\"" : Quote(traversalFilter));
            // The prefix stays on the layer, and SelectParameters puts it in front of q on every
            // later request until Initialize. maxDepth is written as given, including -1.
            graphPrefix = String.Format("{{!graph from={0} to={1} returnRoot={2} maxDepth={3}{4}}}", from, to, returnRoot.ToString().ToLower(), maxDepth, filter);
            if (!String.IsNullOrEmpty(query))
            {
                // With a query, the graph query is also added as a filter, so it narrows every
                // later request as well.
                filters.Add(graphPrefix + query);
            }
        }

        // The phrase quoted once, a phrase given in quotes keeping them.
        public string ProcessStringParameterPhrase(string phrase)
        {
            // A null phrase becomes "" (two quote marks with nothing between).
            phrase = phrase ?? String.Empty;
            if (phrase.Length > 1 && phrase.StartsWith("\"") && phrase.EndsWith("\""))
            {
                // Only one surrounding pair of quotes is removed, so a phrase given already quoted
                // is not quoted twice.
                phrase = phrase.Substring(1, phrase.Length - 2);
            }
            // Inner backslashes are escaped first and then quotes, so a"b becomes "a\"b" and the
            // added backslashes are not doubled.
            return "\"" + phrase.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        public string GetDefaultSolrFieldName(string field)
        {
            // Blank names give null; any other name is only trimmed.
            return String.IsNullOrWhiteSpace(field) ? null : field.Trim();
        }

        public string BuildQueryFilter(string filter)
        {
            // A filter with no local parameters.
            return BuildQueryFilter(filter, String.Empty);
        }

        /// <summary>Adds the filter (after its local parameters) and returns it as added; a blank filter adds nothing and returns null.</summary>
        public string BuildQueryFilter(string filter, string localParams)
        {
            // Blank filters add nothing and return null.
            if (String.IsNullOrWhiteSpace(filter))
            {
                return null;
            }
            // For example, APPID:5 with {!cache=false} adds and returns {!cache=false}APPID:5.
            filters.Add(localParams + filter);
            return localParams + filter;
        }

        public void BuildPostQueryFilter(string filter)
        {
            // Post filters go in the same list as other filters and are sent as ordinary fq
            // parameters.
            BuildQueryFilter(filter);
        }

        public void BuildPostQueryFilter(string field, IEnumerable<string> values, QueryOperator op)
        {
            // An empty value list builds String.Empty, which BuildQueryFilter then ignores.
            BuildPostQueryFilter(BuildQuery(field, values, op));
        }

        public string BuildCollapseQueryFilter(string field, string sortSpec, NullPolicy policy = NullPolicy.Default)
        {
            // Collapse maps to collapse, NONE to ignore, and Default (or any other value) to
            // expand.
            string nullPolicy = policy == NullPolicy.Collapse ? "collapse" : policy == NullPolicy.NONE ? "ignore" : "expand";
            // For example, field F with sort X desc gives {!collapse field=F nullPolicy=expand
            // sort="X desc"}.
            string collapse = String.Format("{{!collapse field={0} nullPolicy={1}{2}}}", field, nullPolicy,
                String.IsNullOrEmpty(sortSpec) ? String.Empty : " sort=" + Quote(sortSpec));
            // The collapse goes into the filter list, so every later request sends it as an fq.
            filters.Add(collapse);
            return collapse;
        }

        public string BuildFinalQueryWithFilters(string query)
        {
            // Collapse filters stay out of the folded query and are sent only through fq. For
            // example, q with filter a:1 gives ((q) AND (a:1)).
            return BuildQuery(new[] { query }.Concat(filters.Where(f => !f.StartsWith("{!collapse"))), QueryOperator.AND);
        }

        #endregion

        #region Facets and stats

        /// <summary>
        /// Takes a facet request message: its name, offset and count.
        /// </summary>
        public void AddFacet(object facetInfo)
        {
            // The message is read dynamically for its name, offset and count. The default sort (0)
            // orders values by count.
            dynamic facet = facetInfo;
            AddFacet((string)facet.name, null, (int)facet.offset, (int)facet.count, 0);
            // Sub-facets are taken only when the message is a databrowseMsg.FacetInfo; any other
            // object leaves them null, and the facet goes out as facet.field.
            facets[(string)facet.name].SubFacets = (facetInfo as databrowseMsg.FacetInfo)?.advOptions?.subFacets;
        }

        /// <summary>
        /// The filter is a string parameter: a non-empty name keeps only values starting with it,
        /// a positive count limits the values returned.
        /// </summary>
        public void AddFacet(string field, object filter)
        {
            // The count is read only from a non-null filter; the overload below turns a count of
            // zero or less into -1.
            dynamic parameter = filter;
            AddFacet(field, filter, 0, filter == null ? -1 : (int)parameter.count, 0);
        }

        public void AddFacet(string field, object filter, int offset, int count, int sortOrder)
        {
            dynamic parameter = filter;
            string prefix = filter == null ? null : (string)parameter.name;
            // Replaces any earlier request for the field. A count of 0 becomes -1, so every value
            // is returned.
            facets[field] = new FacetRequest { Prefix = prefix, Offset = offset, Count = count > 0 ? count : -1, SortOrder = sortOrder };
        }

        public void RemoveFacet(string field)
        {
            // Fields without a request are ignored.
            facets.Remove(field);
        }

        public void setFacetDefaultMethods(Dictionary<string, string> fieldMethods)
        {
            // Null clears the methods instead of leaving the old ones.
            facetMethods = fieldMethods ?? new Dictionary<string, string>();
        }

        public void AddStats(object statsInfo)
        {
            // Stats requests accumulate; each one becomes its own stats.field parameter.
            stats.Add(statsInfo);
        }

        public void RemoveStats(object statsInfo)
        {
            // Removal uses the object's Equals, so callers pass the same instance they added.
            stats.Remove(statsInfo);
        }

        #endregion

        #region Update building

        public string BuildUpdateQuery(string field, string value)
        {
            // A JSON member fragment, with both name and value escaped by the serializer: TAG and
            // x give "TAG":"x", and a null value gives "TAG":null.
            return JsonConvert.SerializeObject(field) + ":" + JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// A document to add, from its field fragments.
        /// </summary>
        public string BuildUpdateQuery(IEnumerable<string> fields)
        {
            // For example, the fragments "A":"1" and "B":"2" give {"A":"1","B":"2"}; null gives
            // {}.
            return "{" + String.Join(",", fields ?? Enumerable.Empty<string>()) + "}";
        }

        /// <summary>
        /// The fields a result item is indexed with: its properties and its content id.
        /// </summary>
        public Dictionary<string, string> GetIndexingNameValues(GResultItem item)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            // A null item or one without properties gives an empty map. A repeated property name
            // keeps its last value.
            foreach (NameValueMap map in item?.customProperties?.nameValues ?? new List<NameValueMap>())
            {
                values[map.name] = map.value;
            }
            if (!String.IsNullOrEmpty(item?.documentId))
            {
                // The document id overwrites any property named like the primary key.
                values[PrimaryKeys[0]] = item.documentId;
            }
            return values;
        }

        public string BuildAtomicUpdateQuery(string field, string value)
        {
            // reset is on, so an empty value removes the field.
            return BuildAtomicUpdateQuery(field, value, true);
        }

        /// <summary>
        /// Sets one field; an empty value with reset set removes the field.
        /// </summary>
        public string BuildAtomicUpdateQuery(string field, string value, bool reset)
        {
            // For example, TAG with "" gives "TAG":{"set":null}, and with x gives
            // "TAG":{"set":"x"}. With reset off, an empty value is set as "".
            return AtomicChange(field, "set", String.IsNullOrEmpty(value) && reset ? JValue.CreateNull() : new JValue(value));
        }

        /// <summary>
        /// Changes one field with the named operation, or adds the value to it when append is set.
        /// </summary>
        public string BuildAtomicUpdateQuery(string field, string value, string operation, bool append = false)
        {
            // A named operation wins; otherwise append chooses add over set.
            return AtomicChange(field, !String.IsNullOrEmpty(operation) ? operation : append ? "add" : "set", new JValue(value));
        }

        public string BuildAtomicUpdateQuery(string field, string value, string operation, OperationType operationType)
        {
            // TagDocument and UnTagDocument share values with Add and Remove, so they map to add
            // and remove too. A named operation still wins over the type.
            string change = operationType == OperationType.Add ? "add" : operationType == OperationType.Remove ? "remove" : "set";
            return AtomicChange(field, !String.IsNullOrEmpty(operation) ? operation : change, new JValue(value));
        }

        private static string AtomicChange(string field, string operation, JValue value)
        {
            // For example, TAG, add and x give "TAG":{"add":"x"}.
            return JsonConvert.SerializeObject(field) + ":" + new JObject(new JProperty(operation, value)).ToString(Formatting.None);
        }

        public string BuildAtomicUpdateQuery(IEnumerable<string> fields, string matchQuery, bool recursive = false, bool atomic = true)
        {
            JObject command = new JObject();
            // A null query becomes "". PostUpdate treats a command with an empty query as a plain
            // document to add.
            command["query"] = matchQuery ?? String.Empty;
            command["recursive"] = recursive;
            command["atomic"] = atomic;
            // The fragments must be valid JSON members, or Parse throws. For example, a TAG set to
            // x with query APPID:5 gives
            // {"query":"APPID:5","recursive":false,"atomic":true,"doc":{"TAG":{"set":"x"}}}.
            command["doc"] = JObject.Parse("{" + String.Join(",", fields ?? Enumerable.Empty<string>()) + "}");
            return command.ToString(Formatting.None);
        }

        public string BuildRecursiveUpdateQuery(IEnumerable<string> fields, string matchQuery, string filterQuery, bool isHierarchical, bool increaseTicks = false)
        {
            // Always recursive, so PostUpdate sends the query as a graph query.
            JObject command = JObject.Parse(BuildAtomicUpdateQuery(fields, matchQuery, true));
            // Read by PostUpdate as the graph's traversal filter.
            command["filter"] = filterQuery ?? String.Empty;
            command["hierarchical"] = isHierarchical;
            // Each matched document's GLOBAL_TICKS goes up by one. PostUpdate passes object values
            // through unchanged, so the inc operation reaches the server as written.
            if (increaseTicks)
            {
                ((JObject)command["doc"])["GLOBAL_TICKS"] = new JObject(new JProperty("inc", 1));
            }
            return command.ToString(Formatting.None);
        }

        public string BuildFinalAtomicUpdateQuery(IEnumerable<string> commands)
        {
            // Null or empty commands are skipped, and the array form makes PostUpdate read the
            // body as commands.
            return "[" + String.Join(",", (commands ?? Enumerable.Empty<string>()).Where(c => !String.IsNullOrEmpty(c))) + "]";
        }

        /// <summary>
        /// The documents and commands written one after another, as one update.
        /// </summary>
        public string BuildFinalUpdateQuery(string command)
        {
            JArray commands = new JArray();
            // Multiple-content mode reads JSON values written back to back in one string; a null
            // command reads as nothing and gives [].
            using (JsonTextReader reader = new JsonTextReader(new StringReader(command ?? String.Empty)) { SupportMultipleContent = true })
            {
                while (reader.Read())
                {
                    JToken token = JToken.ReadFrom(reader);
                    // Arrays are flattened one level and single values are added as they are. For
                    // example, {"A":1}{"B":2}[{"C":3}] gives [{"A":1},{"B":2},{"C":3}].
                    foreach (JToken each in token is JArray array ? array : new JArray(token))
                    {
                        commands.Add(each);
                    }
                }
            }
            return commands.ToString(Formatting.None);
        }

        public string BuildFinalDeleteQuery(IEnumerable<string> queries)
        {
            // For example, a:1 and b:2 give {"delete":{"query":"((a:1) OR (b:2))"}}. An empty list
            // gives an empty query string.
            return new JObject(new JProperty("delete", new JObject(new JProperty("query", BuildQuery(queries, QueryOperator.OR))))).ToString(Formatting.None);
        }

        #endregion

        #region Requests

        public CVSearchResp Execute(string query)
        {
            // Ten rows from the first result.
            return Execute(query, 10, 0);
        }

        public CVSearchResp Execute(string query, ulong rows)
        {
            return Execute(query, rows, 0);
        }

        public CVSearchResp Execute(string query, ulong rows, ulong offset)
        {
            // The answer is converted first, so a streamed search still returns its first page
            // directly.
            CVSearchResp response = ToSearchResponse(Select(query, rows, offset));
            // Streaming is on when either key's first value is 1 or true in any case. A missing
            // key, an empty list or any other value leaves it off.
            if ((ExtendedSearchParameters.TryGetValue(Constants.ExtendedParams.streamResults.ToString(), out List<string> streaming) && IsTrue(streaming?.FirstOrDefault()))
                || (ExtendedSearchParameters.TryGetValue(Constants.ExtendedParams.IS_STREAMING_REQUESTED.ToString(), out List<string> requested) && IsTrue(requested?.FirstOrDefault())))
            {
                // Records on this layer that the search was streamed, whichever key asked for it.
                ExtendedSearchParameters[Constants.ExtendedParams.streamResults.ToString()] = new List<string> { "true" };
                // StartStream sets streamResultsId on the response, which the caller uses to fetch
                // the rest.
                StartStream(response, query, rows, offset);
            }
            return response;
        }

        /// <summary>
        /// The rest of a streamed search is read by a reader cached under StreamResultsId_{id}, the
        /// id the answer carries; batches are STREAM_ITEMS_PER_BATCH long, else MaxDocumentsPerResponse.
        /// </summary>
        private void StartStream(CVSearchResp response, string query, ulong rows, ulong offset)
        {
            // The batch defaults to the page size rows.
            ulong batch = rows;
            if (ExtendedSearchParameters.TryGetValue(Constants.ExtendedParams.STREAM_ITEMS_PER_BATCH.ToString(), out List<string> perBatch))
            {
                // TryParse sets the batch to 0 when the value is missing or not a number, and 0
                // falls back to MaxDocumentsPerResponse below.
                UInt64.TryParse(perBatch?.FirstOrDefault(), out batch);
            }
            // A paging copy, so the reader pages through /select with the same filters and fields.
            SolrQueryLayer streamLayer = new SolrQueryLayer(this, ExportType.Paging);
            // Without these keys, the reader's own Execute calls do not start another stream.
            streamLayer.ExtendedSearchParameters.Remove(Constants.ExtendedParams.streamResults.ToString());
            streamLayer.ExtendedSearchParameters.Remove(Constants.ExtendedParams.IS_STREAMING_REQUESTED.ToString());
            // The reader starts after what this page returned: offset 0 with 100 items returned
            // continues at 100.
            ulong read = (ulong)(response.searchResult?.resultItem?.Count ?? 0);
            CvSearchResponseStreamReader reader = new CvSearchResponseStreamReader(streamLayer, query, batch > 0 ? batch : (ulong)ConfigParams.StreamReader.MaxDocumentsPerResponse, offset + read, response.proccessingInfo.totalHits);
            // The N format gives 32 hex digits without hyphens.
            response.streamResultsId = Guid.NewGuid().ToString("N");
            string key = "StreamResultsId_" + response.streamResultsId;
            // The same reader is cached under the same key in two cache entities.
            CacheImpl.Add(key, reader, CacheImpl.CacheEntity.CvSearchResponseStreamReader);
            CacheImpl.Add(key, reader, CacheImpl.CacheEntity.DM2BizLayerCache);
        }

        private static bool IsTrue(string value)
        {
            // Only 1 or true (any case) count as true; null or yes does not.
            return value == "1" || String.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Requests named by an enum: facet counts come back as field value to count, download-center
        /// searches as packages, suggestions and browses as the values of the field the prefix filters, else of the last facet (with counts when any match or a browse is asked), UI and JSON searches as the answer's text, raw results as a stream, the rest as a search response.
        /// </summary>
        public dynamic Execute(Enum requestType, string query, ulong rows = 0, ulong offset = 0)
        {
            // Upper-casing the name lets enum names of any case select the same branch.
            string name = requestType.ToString().ToUpperInvariant();
            if (name == "FACETS" || name == "FACET" || name == "EACH_JOB_CONTENTIDS")
            {
                if (name == "EACH_JOB_CONTENTIDS" && facets.Count == 0)
                {
                    // A job content-id request with no facet set counts by JOBID with no limit.
                    // The facet stays on the layer afterwards.
                    AddFacet("JOBID", null);
                }
                // Zero rows, so only the counts come back.
                JObject facetFields = Select(query, 0, 0)["facet_counts"]?["facet_fields"] as JObject;
                Dictionary<string, int> counts = new Dictionary<string, int>();
                // Only the first facet field's array is read, so with several facets the rest are
                // ignored.
                JArray values = facetFields?.Properties().Select(p => p.Value).OfType<JArray>().FirstOrDefault();
                // The array alternates value and count. For example, 7, 3, 9, 1 gives 7 to 3 and 9
                // to 1, and a trailing unpaired entry is ignored.
                for (int i = 0; values != null && i + 1 < values.Count; i += 2)
                {
                    counts[(string)values[i]] = (int)values[i + 1];
                }
                return counts;
            }
            if (name == "SEARCHSUGGESSIONS" || name == "SEARCHSUGGWCAMBIGSUGGESTIONQUERY" || name == "SEARCHBROWSE")
            {
                // The field is the first facet with a prefix; with none, it is the last key in the
                // map's enumeration.
                string field = facets.FirstOrDefault(f => f.Value.Prefix != null).Key ?? facets.Keys.LastOrDefault();
                // A missing field gives null terms and so an empty result.
                JArray terms = Select(query, 0, 0)["facet_counts"]?["facet_fields"]?[field ?? String.Empty] as JArray;
                Dictionary<string, int> suggestions = new Dictionary<string, int>();
                for (int i = 0; terms != null && i + 1 < terms.Count; i += 2)
                {
                    suggestions[(string)terms[i]] = (int)terms[i + 1];
                }
                // Plain suggestions return the values only; the other two return values with their
                // counts.
                return name == "SEARCHSUGGESSIONS" ? (object)suggestions.Keys.ToList() : suggestions;
            }
            if (name == "DOWNLOAD_CENTER")
            {
                return ToDownloadCenterResponse(Select(query, rows, offset));
            }
            if (name == "UISEARCH" || name == "JSONSEARCH")
            {
                // The server's JSON text comes back untouched, with no conversion.
                return SendText(HttpMethod.Post, Host().BaseUrl + "/select", SelectParameters(query, rows, offset));
            }
            if (name == "RAW_RESULT_STREAM")
            {
                // The same text, as UTF-8 bytes in a stream.
                return new CVStream(Encoding.UTF8.GetBytes(SendText(HttpMethod.Post, Host().BaseUrl + "/select", SelectParameters(query, rows, offset))));
            }
            // Every other request type is a normal search, streaming included.
            return Execute(query, rows, offset);
        }

        /// <summary>
        /// The select parameters of the query (q=...&amp;start=...; its callers read them back as key=value pairs); when asked, a copy of
        /// this layer (the query builder) is kept in the cache under the key.
        /// </summary>
        public string GetSearchUrl(string query, ulong rows, ulong offset, bool cacheQueryBuilder = false, string cacheKey = "")
        {
            if (cacheQueryBuilder && !String.IsNullOrEmpty(cacheKey))
            {
                // The copy keeps the servers, fields, sort, extended parameters and current
                // filters, but not facets, stats or the graph prefix.
                CacheImpl.Add(cacheKey, new SolrQueryLayer(this, ExportType.Paging), CacheImpl.CacheEntity.Query);
            }
            // Pairs strips the #n suffixes, so every filter goes as its own fq=, and values are
            // escaped for a URL. For example, a query a gives q=a&start=0&rows=...&wt=json.
            return String.Join("&", Pairs(SelectParameters(query, rows, offset)).Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));
        }

        /// <summary>The update's count of changed documents; a search-and-update also answers its hits and next cursor mark.</summary>
        public CVSearchResp UpdateDocuments(string updateString, Dictionary<string, string> parameters)
        {
            // Cleared first, so an answer from an earlier update is never read.
            lastUpdateAnswer = null;
            // PostUpdate records an answer only for object, XML and bare-query bodies. For command
            // arrays it stays null, which gives no results, 0 hits and no cursor mark.
            CVSearchResp resp = ToUpdateResponse(PostUpdate(updateString, parameters));
            // Results exist only when the answer has a response section, such as the answer to a
            // query sent to a search-and-update handler.
            resp.searchResult = lastUpdateAnswer?["response"] == null ? null : ToSearchResponse(lastUpdateAnswer).searchResult;
            resp.proccessingInfo.totalHits = (long?)lastUpdateAnswer?["numFound"] ?? 0;
            resp.proccessingInfo.nextCursorMark = (string)lastUpdateAnswer?["nextCursorMark"];
            return resp;
        }

        /// <summary>
        /// The parsed answer of the latest object, XML or query-body update on this layer;
        /// UpdateDocuments clears it and reads it around its own PostUpdate.
        /// </summary>
        private JObject lastUpdateAnswer;

        public CVSearchResp InsertDocuments(string insertString, Dictionary<string, string> parameters, int retries = 0)
        {
            // One attempt plus up to retries more. For example, retries 2 allows 3 attempts, and a
            // negative count allows 1.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return UpdateDocuments(insertString, parameters);
                }
                catch (SearchServerException) when (attempt < retries)
                {
                }
            }
        }

        public CVSearchResp InsertDocuments(string insertString, List<KeyValuePair<string, string>> parameters, int retries)
        {
            // A repeated name gets a #index suffix so the dictionary can hold it. For example, fq
            // a and fq b become fq#0 and fq#1, and UpdateParameters sends both as fq.
            return InsertDocuments(insertString, parameters.Select((p, i) => new KeyValuePair<string, string>(p.Key + "#" + i, p.Value)).ToDictionary(p => p.Key, p => p.Value), retries);
        }

        public CVSearchResp InsertDocuments(string insertString, bool commit, bool overwrite, int retries)
        {
            // Booleans are written in lower case (true, false), as the server reads them.
            Dictionary<string, string> parameters = new Dictionary<string, string> { { "commit", commit.ToString().ToLower() }, { "overwrite", overwrite.ToString().ToLower() } };
            return InsertDocuments(insertString, parameters, retries);
        }

        public CVSearchResp SubmitTransaction(string insertString, Dictionary<string, string> parameters)
        {
            // A transaction is a single update call with no retries.
            return UpdateDocuments(insertString, parameters);
        }

        public CVSearchResp DeleteDocuments(string deleteString, int retries)
        {
            // The string goes to PostUpdate as given, with no parameters, so a plain query string
            // is posted as q to the update handler.
            return InsertDocuments(deleteString, new Dictionary<string, string>(), retries);
        }

        public CVSearchResp DeleteDocuments(string deleteString, Dictionary<string, string> parameters)
        {
            // A plain query string is wrapped into a delete command first.
            return UpdateDocuments(ToDeleteCommand(deleteString), parameters);
        }

        public CVSearchResp DeleteDocumentsFromAllCores(string deleteString, Dictionary<string, string> parameters)
        {
            // Every host gets the delete, and the result adds up their counts; an object body
            // counts updatedRows, or 1 when the answer has none.
            int deleted = 0;
            foreach (HostInfo host in hosts)
            {
                deleted += PostUpdate(host, ToDeleteCommand(deleteString), parameters);
            }
            return ToUpdateResponse(deleted);
        }

        /// <summary>
        /// Deletes the older versions that the delete query matches.
        /// </summary>
        public CVSearchResp DeleteVersions(string deleteString, Dictionary<string, string> parameters)
        {
            // The same path as DeleteDocuments, so the query alone decides which versions go.
            return DeleteDocuments(deleteString, parameters);
        }

        public void Commit()
        {
            // An empty command array still gets sent, because the URL carries commit=true.
            PostUpdate("[]", new Dictionary<string, string> { { "commit", "true" } });
        }

        public bool DeleteCore(string coreName, bool deleteIndex, bool deleteDataDir)
        {
            string baseUrl = Host().BaseUrl;
            // For example, .../solr/core1 gives .../solr/admin/cores.
            string admin = baseUrl.Substring(0, baseUrl.LastIndexOf('/')) + "/admin/cores";
            if (baseUrl.EndsWith("/" + coreName))
            {
                // Cuts the core name off the end when the base URL ends with it.
                admin = baseUrl.Substring(0, baseUrl.Length - coreName.Length - 1) + "/admin/cores";
            }
            string url = String.Format("{0}?action=UNLOAD&core={1}&deleteIndex={2}&deleteDataDir={3}&wt=json", admin, Uri.EscapeDataString(coreName),
                deleteIndex.ToString().ToLower(), deleteDataDir.ToString().ToLower());
            // A failing status throws in SendText; any answer without an error member counts as
            // success.
            return Send(HttpMethod.Get, url, null, null)["error"] == null;
        }

        /// <summary>
        /// The core's fields: from the index reader (luke) when asked, else from the schema API. Custom
        /// fields recorded for the data source appear even before a document carries them.
        /// </summary>
        public SchemaInfo GetSchema()
        {
            // Both collections start empty, so an empty answer still gives usable lists.
            SchemaInfo schema = new SchemaInfo { SchemaField = new Dictionary<string, SchemaFieldInfo>(), solrCopyfield = new List<SolrCopyField>() };
            if (GetSchemaUsingLuke)
            {
                // numTerms=0 asks for no term statistics, only the field list.
                JObject answer = Send(HttpMethod.Get, Host().BaseUrl + "/admin/luke?wt=json&numTerms=0", null, null);
                foreach (JProperty field in ((answer["fields"] as JObject) ?? new JObject()).Properties())
                {
                    // Each letter in the flag string marks one property, as the assignments below
                    // read it; a missing flag string means none are set.
                    string flags = (string)field.Value["schema"] ?? String.Empty;
                    schema.SchemaField[field.Name] = new SchemaFieldInfo
                    {
                        Name = field.Name,
                        Type = (string)field.Value["type"],
                        IsIndexed = flags.Contains('I'),
                        IsStored = flags.Contains('S'),
                        IsDocValueEnabled = flags.Contains('D'),
                        IsMultiValued = flags.Contains('M'),
                        IsDynamicField = field.Value["dynamicBase"] != null
                    };
                }
            }
            else
            {
                // Regular fields and then dynamic ones are read from the schema definition.
                JObject answer = Send(HttpMethod.Get, Host().BaseUrl + "/schema?wt=json", null, null);
                JToken definition = answer["schema"] ?? new JObject();
                foreach (JObject field in (definition["fields"] as JArray ?? new JArray()).OfType<JObject>().Concat((definition["dynamicFields"] as JArray ?? new JArray()).OfType<JObject>()))
                {
                    string name = (string)field["name"];
                    // A missing attribute counts as indexed and stored, but not doc-valued or
                    // multi-valued.
                    schema.SchemaField[name] = new SchemaFieldInfo
                    {
                        Name = name,
                        Type = (string)field["type"],
                        IsIndexed = (bool?)field["indexed"] ?? true,
                        IsStored = (bool?)field["stored"] ?? true,
                        IsDocValueEnabled = (bool?)field["docValues"] ?? false,
                        IsMultiValued = (bool?)field["multiValued"] ?? false,
                        IsDynamicBase = name.Contains('*')
                    };
                }
                // Copy fields and the default search field come only from the schema API; with
                // luke, the copy-field list stays empty.
                schema.solrCopyfield = (definition["copyFields"] as JArray ?? new JArray()).Select(c => new SolrCopyField { SourceField = (string)c["source"], DestField = (string)c["dest"] }).ToList();
                schema.DefaultSearchFieldName = (string)definition["defaultSearchField"];
            }
            // Custom names the server does not report are added as indexed, stored string fields;
            // names it does report keep the server's entry.
            foreach (string custom in (CustomFieldName ?? new List<string>()).Where(c => !schema.SchemaField.ContainsKey(c)))
            {
                schema.SchemaField[custom] = new SchemaFieldInfo { Name = custom, Type = "string", IsIndexed = true, IsStored = true };
            }
            // Distinct types of all fields, with null types left out.
            schema.SolrFieldDataType = schema.SchemaField.Values.Select(f => f.Type).Where(t => t != null).Distinct().ToList();
            return schema;
        }

        /// <summary>
        /// Copies the documents the query matches, with every stored field, into this layer's index: each keeps its
        /// source APPID as INDEXCOPY_SRC_APPID, takes the properties the handler sets on all documents, and the
        /// merge fields ({FIELD} formats) of the import parameters. With no source (End, Abort) nothing is copied.
        /// </summary>
        public CVImportIndexResp ImportIndex(string query, Dictionary<string, string> handlerParams, Dictionary<ImportIndexParams, object> importParams)
        {
            IQueryLayer source = SourceQueryLayer;
            if (source == null)
                return new CVImportIndexResp();
            // Setting the source's Fields to null stays in effect on that layer after the import.
            source.Fields = null;
            // One request for up to int.MaxValue rows.
            CVSearchResp found = source.Execute(query, int.MaxValue, 0);
            object merge = null;
            // Merge fields are used only when the value is a Dictionary<string, string>; anything
            // else merges nothing.
            importParams?.TryGetValue(ImportIndexParams.Merge, out merge);
            JArray docs = new JArray();
            foreach (GResultItem item in found?.searchResult?.resultItem ?? new List<GResultItem>())
            {
                JObject doc = new JObject();
                foreach (NameValueMap map in item.customProperties?.nameValues ?? new List<NameValueMap>())
                {
                    // Values come as strings, with multi-valued fields already joined by commas in
                    // ToSearchResponse.
                    doc[map.name] = map.value;
                }
                doc["INDEXCOPY_SRC_APPID"] = doc["APPID"];
                foreach (KeyValuePair<string, string> property in (handlerParams ?? new Dictionary<string, string>()).Concat(merge as Dictionary<string, string> ?? new Dictionary<string, string>()))
                {
                    // Each {FIELD} takes the document's current value, so a property set earlier
                    // in the loop can feed a later one. For example, {APPID}_copy with APPID 5
                    // gives 5_copy, and a missing field gives an empty string.
                    doc[property.Key] = System.Text.RegularExpressions.Regex.Replace(property.Value, @"\{(\w+)\}", f => (string)doc[f.Groups[1].Value]);
                }
                docs.Add(doc);
            }
            // The array is posted to the first host, and each document, having no query, is added
            // as it is.
            PostUpdate(Host(), docs.ToString(Formatting.None), null);
            return new CVImportIndexResp();
        }

        /// <summary>
        /// Reads the documents the query matches (all of them through the export handler when no
        /// page is given) and writes them with the export's report writer, when it has one.
        /// </summary>
        public CVStream Export(string query, ulong rows, ulong offset, ExportResultsInput exportInput)
        {
            Dictionary<string, string> parameters = SelectParameters(query, rows, offset);
            if (exportInput?.fields != null && exportInput.fields.Length > 0)
            {
                // Export fields override the layer's field list.
                parameters["fl"] = String.Join(",", exportInput.fields);
            }
            // With no page size and no paging mode, the export handler returns every match;
            // otherwise one /select page is read.
            string handler = rows == 0 && ExportMode != ExportType.Paging ? "/export" : "/select";
            if (rows == 0 && !parameters.ContainsKey("sort"))
            {
                // A full export gets a default sort on the primary key (ascending) when the layer
                // set none.
                parameters["sort"] = PrimaryKeys[0] + " asc";
            }
            string text = SendText(HttpMethod.Post, Host().BaseUrl + handler, parameters);
            // The documents are read from response.docs of the same text the stream carries.
            return WriteExport(text, JObject.Parse(text)["response"]?["docs"] as JArray, exportInput);
        }

        /// <summary>
        /// The export's answer as a stream, its documents written with the export's report writer
        /// when it has one.
        /// </summary>
        private ExportStream WriteExport(string text, JArray answerDocs, ExportResultsInput exportInput)
        {
            // Non-object entries are skipped, and the record count is the number of documents.
            List<JObject> docs = (answerDocs ?? new JArray()).OfType<JObject>().ToList();
            ExportStream stream = new ExportStream(Encoding.UTF8.GetBytes(text)) { TotalRecordsRead = docs.Count };
            ReportWriter writer = exportInput?.reportWriter;
            if (writer != null)
            {
                // Fields come from the export input, then the layer's Fields, then every name in
                // the documents in first-seen order.
                IList<string> fields = exportInput.fields ?? (IList<string>)Fields ?? docs.SelectMany(d => d.Properties().Select(p => p.Name)).Distinct().ToList();
                foreach (JObject doc in docs)
                {
                    writer.WriteDocument(doc, fields);
                }
                // The writer is closed after the last document, so its last file is complete
                // before its paths are listed.
                writer.Close();
                stream.OutputFiles.AddRange(writer.WrittenFiles);
            }
            return stream;
        }

        public IStreamLayer GetStream(string query)
        {
            Dictionary<string, string> parameters = SelectParameters(query, 0, 0);
            // The stream's search takes no paging or wt, so they are removed from the select
            // parameters.
            parameters.Remove("start");
            parameters.Remove("rows");
            parameters.Remove("wt");
            if (!parameters.ContainsKey("sort"))
            {
                // The export handler needs a sort, so the primary key (ascending) is used when
                // none is set.
                parameters["sort"] = PrimaryKeys[0] + " asc";
            }
            parameters["qt"] = "/export";
            // A search decorator over this core (the last segment of the base URL), run through
            // ExportStream.
            return new StreamLayer(StreamDecoratorTypes.SEARCH, s => ExportStream(s, null)).BuildStream(CoreName(), parameters);
        }

        public IStreamLayer CreateStream(StreamDecoratorTypes type)
        {
            // Streams of other decorators run through ExportStream too.
            return new StreamLayer(type, s => ExportStream(s, null));
        }

        /// <summary>
        /// Runs the streaming expression; its tuples, less the closing EOF tuple, are the exported documents.
        /// </summary>
        public CVStream ExportStream(IStreamLayer stream, ExportResultsInput exportInput)
        {
            // The whole expression goes as one expr form field to the /stream handler.
            Dictionary<string, string> parameters = new Dictionary<string, string> { { "expr", stream.ToExpression() } };
            string text = SendText(HttpMethod.Post, Host().BaseUrl + "/stream", parameters);
            JArray tuples = JObject.Parse(text)["result-set"]?["docs"] as JArray ?? new JArray();
            // The closing EOF tuple is dropped before writing, so three tuples ending in EOF count
            // as 2 records. The stream's bytes still hold the full answer.
            return WriteExport(text, new JArray(tuples.Where(t => t["EOF"] == null)), exportInput);
        }

        #endregion

        #region HTTP

        private HostInfo Host()
        {
            // Throws rather than returning null, so every request fails the same way on an
            // uninitialised layer.
            if (hosts.Count == 0)
            {
                throw new SolrServerInitializationFailedException("The query layer was not initialised with an index server.");
            }
            return hosts[0];
        }

        private string CoreName()
        {
            string baseUrl = Host().BaseUrl;
            // For example, .../solr/core1 gives core1.
            return baseUrl.Substring(baseUrl.LastIndexOf('/') + 1);
        }

        private Dictionary<string, string> SelectParameters(string query, ulong rows, ulong offset)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            // For example, with a graph prefix {!graph from=A to=B returnRoot=true maxDepth=-1}
            // and query x, q is the prefix followed directly by x. A blank query becomes *:*.
            parameters["q"] = (graphPrefix ?? String.Empty) + (String.IsNullOrWhiteSpace(query) ? "*:*" : query);
            parameters["start"] = offset.ToString();
            parameters["rows"] = rows.ToString();
            parameters["wt"] = "json";
            for (int i = 0; i < filters.Count; i++)
            {
                // A dictionary cannot repeat a key, so filters go under fq, fq#1, fq#2 and so on;
                // Pairs strips the suffix and all of them are sent as fq.
                parameters["fq" + (i == 0 ? String.Empty : "#" + i)] = filters[i];
            }
            if (Fields != null && Fields.Count > 0)
            {
                parameters["fl"] = String.Join(",", Fields);
            }
            // The presence of DISABLE_SORT, whatever its value, suppresses the sort.
            if (SortFields != null && SortFields.Count > 0 && !ExtendedSearchParameters.ContainsKey(Constants.ExtendedParams.DISABLE_SORT.ToString()))
            {
                // 0 means ascending, any other value descending: MODIFIEDTIME 1 and CONTENTID 0
                // give MODIFIEDTIME desc,CONTENTID asc.
                parameters["sort"] = String.Join(",", SortFields.Select(s => s.Key + (s.Value == 0 ? " asc" : " desc")));
            }
            if (EnableHighlighting)
            {
                parameters["hl"] = "true";
                // Highlight fields come only from the extended parameters; without them, the
                // server's own defaults apply.
                if (ExtendedSearchParameters.TryGetValue(Constants.ExtendedParams.HIGHLIGHT_FIELDS.ToString(), out List<string> highlightFields) && highlightFields != null)
                {
                    parameters["hl.fl"] = String.Join(",", highlightFields);
                }
            }
            if (facets.Count > 0)
            {
                parameters["facet"] = "true";
                int f = 0;
                JObject nested = new JObject();
                foreach (KeyValuePair<string, FacetRequest> facet in facets)
                {
                    // The first facet.field key has no suffix, and the next ones get #2, #3 and so
                    // on. Facets that go to json.facet still use up a number.
                    string suffix = f++ == 0 ? String.Empty : "#" + f;
                    if (facet.Value.SubFacets?.Count > 0)
                    {
                        nested[facet.Key] = TermsFacet(facet.Key, facet.Value.Offset, facet.Value.Count, facet.Value.SubFacets);
                        continue;
                    }
                    parameters["facet.field" + suffix] = facet.Key;
                    // The per-field settings are keyed by field name, so they need no suffix.
                    parameters["f." + facet.Key + ".facet.offset"] = facet.Value.Offset.ToString();
                    parameters["f." + facet.Key + ".facet.limit"] = facet.Value.Count.ToString();
                    // Values with a zero count are left out.
                    parameters["f." + facet.Key + ".facet.mincount"] = "1";
                    parameters["f." + facet.Key + ".facet.sort"] = facet.Value.SortOrder == 0 ? "count" : "index";
                    if (!String.IsNullOrEmpty(facet.Value.Prefix))
                    {
                        parameters["f." + facet.Key + ".facet.prefix"] = facet.Value.Prefix.TrimEnd('*');
                    }
                    if (facetMethods.TryGetValue(facet.Key, out string method))
                    {
                        parameters["f." + facet.Key + ".facet.method"] = method;
                    }
                }
                if (nested.Count > 0)
                {
                    // Every facet with sub-facets shares one json.facet object, keyed by field.
                    parameters["json.facet"] = nested.ToString(Formatting.None);
                }
            }
            for (int i = 0; i < stats.Count; i++)
            {
                dynamic statsInfo = stats[i];
                parameters["stats"] = "true";
                // For example, two stats requests give stats.field and stats.field#1, both sent as
                // stats.field.
                parameters["stats.field" + (i == 0 ? String.Empty : "#" + i)] = (string)statsInfo.statsField;
                foreach (dynamic group in (IEnumerable<object>)statsInfo.statsGroup ?? new object[0])
                {
                    // Each group name gets its own key, so several stats.facet values for one
                    // field all go out; a null statsGroup adds none.
                    parameters["f." + (string)statsInfo.statsField + ".stats.facet#" + (string)group.groupName] = (string)group.groupName;
                }
            }
            // Grouping can also set facet=true even when no facet was requested.
            AddGrouping(parameters);
            if (EnableSpellCheck)
            {
                parameters["spellcheck"] = "true";
            }
            if (IsPartialResultsAllowd)
            {
                parameters["shards.tolerant"] = "true";
            }
            if (Languages != null && Languages.Count > 0)
            {
                parameters["lang"] = String.Join(",", Languages);
            }
            if (QueryTimeoutInMS > 0)
            {
                // Server-side time limit in milliseconds, the same value as the HTTP timeout.
                parameters["timeAllowed"] = QueryTimeoutInMS.ToString();
            }
            return parameters;
        }

        /// <summary>
        /// Grouping by a field, its groups ordered and limited as the grouping parameters say; the
        /// answer comes back flat or as one simple document list, and the groups' counts as the field's facet.
        /// </summary>
        private void AddGrouping(Dictionary<string, string> parameters)
        {
            Dictionary<string, string> grouping = GroupingParameter ?? new Dictionary<string, string>();
            // Without a GROUP_RESULTS_BY field, grouping is off and nothing is added.
            if (!grouping.TryGetValue("GROUP_RESULTS_BY", out string field) || String.IsNullOrEmpty(field))
            {
                return;
            }
            parameters["group"] = "true";
            parameters["group.field"] = field;
            parameters["facet"] = "true";
            // The #group suffix keeps this key apart from facet.field, which the facet requests
            // may use.
            parameters["facet.field#group"] = field;
            // The simple format puts groups under grouped.<field>.doclist, which ToSearchResponse
            // reads when there is no flat response.
            parameters["group.format"] = "simple";
            if (grouping.TryGetValue("SORT_GROUPS_BY", out string sort) && !String.IsNullOrEmpty(sort))
            {
                // For example, SORT_GROUPS_BY SIZE with no order gives SIZE asc.
                parameters["group.sort"] = sort + " " + (grouping.TryGetValue("SORT_ORDER_GROUPS_BY", out string order) && !String.IsNullOrEmpty(order) ? order : "asc");
            }
            if (grouping.TryGetValue("GROUP_LIMIT", out string limit))
            {
                parameters["group.limit"] = limit;
            }
            if (grouping.TryGetValue("GROUP_FACETS", out string groupFacets))
            {
                parameters["group.facet"] = groupFacets;
            }
            if (grouping.TryGetValue("GROUP_FLAT_RESULTS", out string flat))
            {
                // A flat main result comes back as an ordinary response section.
                parameters["group.main"] = flat;
            }
        }

        private JObject Select(string query, ulong rows, ulong offset)
        {
            Dictionary<string, string> parameters = SelectParameters(query, rows, offset);
            // Only q and the paging are logged, not the filters.
            QueryLogger?.DebugLvl("SolrQueryLayer::Select", Math.Max(QueryLogLevel, 1), "Query [{0}] rows [{1}] start [{2}]", parameters["q"], rows, offset);
            return Send(HttpMethod.Post, Host().BaseUrl + "/select", parameters, null);
        }

        private int PostUpdate(string updateString, Dictionary<string, string> parameters)
        {
            int updated = 0;
            // Take(1) uses only the first host. With no hosts, nothing is sent and the result is
            // 0, where Host() would throw.
            foreach (HostInfo host in hosts.Take(1))
            {
                updated += PostUpdate(host, updateString, parameters);
            }
            return updated;
        }

        /// <summary>
        /// Sends an update to the handler the parameters name (else /update): XML and delete commands
        /// as they are, a query (a copy of the documents it finds) as the query it is, JSON commands as
        /// documents to add or, where a command has a query, as atomic changes of every document the query matches.
        /// </summary>
        private int PostUpdate(HostInfo host, string updateString, Dictionary<string, string> parameters)
        {
            string handlerKey = Constants.EdgeExtendedParams.eEdgeParamStringHandlerName.ToString();
            // A handler named in the parameters replaces /update.
            string handler = parameters != null && parameters.TryGetValue(handlerKey, out string named) && !String.IsNullOrEmpty(named) ? named : "/update";
            // The handler key itself is left out of the query string. For example, a commit set to
            // true gives /update?wt=json&commit=true.
            string url = host.BaseUrl + handler + "?wt=json" + UpdateParameters(parameters?.Where(p => p.Key != handlerKey));
            string body = (updateString ?? String.Empty).Trim();
            // The first character after trimming decides the form: < is XML and { a JSON object,
            // both sent unchanged.
            if (body.StartsWith("<") || body.StartsWith("{"))
            {
                lastUpdateAnswer = Send(HttpMethod.Post, url, null, body.StartsWith("<") ? new StringContent(body, Encoding.UTF8, "application/xml") : new StringContent(body, Encoding.UTF8, "application/json"));
                // When the answer has no updatedRows, one body counts as one update.
                return (int?)lastUpdateAnswer["updatedRows"] ?? 1;
            }
            if (body.Length > 0 && !body.StartsWith("["))
            {
                // Any other non-empty text that is not an array is a query, sent as a q form field
                // to the handler.
                lastUpdateAnswer = Send(HttpMethod.Post, url, new Dictionary<string, string> { { "q", body } }, null);
                return (int?)lastUpdateAnswer["updatedRows"] ?? 0;
            }
            JArray docs = new JArray();
            // An empty body gives no commands, and array entries that are not objects are skipped.
            foreach (JObject command in (body.Length == 0 ? new JArray() : JArray.Parse(body)).OfType<JObject>())
            {
                // A command without doc is itself the document.
                JObject doc = command["doc"] as JObject ?? command;
                string query = (string)command["query"];
                if (String.IsNullOrEmpty(query))
                {
                    // A command without a query adds its document as it is.
                    docs.Add(doc);
                    continue;
                }
                if ((bool?)command["recursive"] == true)
                {
                    // The matches plus what the graph query reaches from them over PARENT_GUID and
                    // CV_OBJECT_GUID, restricted by the command's filter; returnRoot keeps the
                    // matches themselves.
                    query = BuildGraphQueryParameter("PARENT_GUID", "CV_OBJECT_GUID", query, true, (string)command["filter"]);
                }
                foreach (JProperty key in MatchingKeys(host, query))
                {
                    // The key property tells the server which document to change.
                    JObject change = new JObject(key);
                    foreach (JProperty field in doc.Properties())
                    {
                        // Object values (already atomic, such as {"set":..} or {"inc":1}) go as
                        // they are, and plain values are wrapped in set. For example, TAG x for
                        // key c1 gives {"CONTENTID":"c1","TAG":{"set":"x"}}.
                        change[field.Name] = field.Value is JObject ? field.Value : new JObject(new JProperty("set", field.Value));
                    }
                    docs.Add(change);
                }
            }
            // An empty batch is still sent when a commit is asked, so the commit happens.
            if (docs.Count > 0 || url.Contains("commit=true"))
            {
                Send(HttpMethod.Post, url, null, new StringContent(docs.ToString(Formatting.None), Encoding.UTF8, "application/json"));
            }
            // The count of documents sent, not a count the server reports.
            return docs.Count;
        }

        /// <summary>
        /// The key of each document the query matches: the server's id field where documents carry
        /// one, else the layer's primary key.
        /// </summary>
        private List<JProperty> MatchingKeys(HostInfo host, string query)
        {
            // All matches come in one request, with only the id and primary key fields.
            Dictionary<string, string> parameters = new Dictionary<string, string> { { "q", query }, { "fl", "id," + PrimaryKeys[0] }, { "rows", int.MaxValue.ToString() }, { "wt", "json" } };
            JArray docs = Send(HttpMethod.Post, host.BaseUrl + "/select", parameters, null)["response"]?["docs"] as JArray;
            // Each document's key is its id, or else its primary key; documents with neither are
            // skipped. Each key is a new property, because a property can belong to only one
            // object.
            return (docs ?? new JArray()).OfType<JObject>().Select(d => d.Property("id") ?? d.Property(PrimaryKeys[0])).Where(k => k != null).Select(k => new JProperty(k.Name, k.Value)).ToList();
        }

        // A value that holds further values of its name ("a&fq=b", as a caller's dictionary folds them) goes as one parameter each.
        private static string UpdateParameters(IEnumerable<KeyValuePair<string, string>> parameters)
        {
            StringBuilder query = new StringBuilder();
            foreach (KeyValuePair<string, string> parameter in parameters ?? Enumerable.Empty<KeyValuePair<string, string>>())
            {
                // COMMIT in any case becomes commit, and #n suffixes are stripped from all other
                // names.
                string name = parameter.Key.Equals("COMMIT", StringComparison.OrdinalIgnoreCase) ? "commit" : parameter.Key.Split('#')[0];
                string value = name == "commit" ? parameter.Value?.ToLowerInvariant() : parameter.Value;
                // For example, fq with a&fq=b gives &fq=a&fq=b; a null value gives an empty value.
                foreach (string part in (value ?? String.Empty).Split(new[] { "&" + name + "=" }, StringSplitOptions.None))
                    query.Append('&').Append(Uri.EscapeDataString(name)).Append('=').Append(Uri.EscapeDataString(part));
            }
            return query.ToString();
        }

        private JObject Send(HttpMethod method, string url, Dictionary<string, string> form, HttpContent content)
        {
            string text = SendText(method, url, form, content);
            try
            {
                // A blank answer becomes an empty object, so callers can read members without a
                // null check.
                return String.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
            }
            catch (JsonReaderException e)
            {
                // The raw text goes into the message, so the server's non-JSON answer can be seen.
                throw new SearchServerException("The index server's answer is not JSON: " + text, e);
            }
        }

        private string SendText(HttpMethod method, string url, Dictionary<string, string> form, HttpContent content = null)
        {
            using (HttpRequestMessage request = new HttpRequestMessage(method, url))
            {
                if (form != null)
                {
                    // Form fields take precedence over a body; Pairs restores repeated names.
                    request.Content = new FormUrlEncodedContent(Pairs(form));
                }
                else if (content != null)
                {
                    request.Content = content;
                }
                try
                {
                    // The layer's timeout, or 60000 ms when it has none. The token cancels the
                    // send, which arrives as OperationCanceledException.
                    using (System.Threading.CancellationTokenSource timeout = new System.Threading.CancellationTokenSource(QueryTimeoutInMS > 0 ? QueryTimeoutInMS : 60000))
                    using (HttpResponseMessage response = client.SendAsync(request, timeout.Token).GetAwaiter().GetResult())
                    {
                        // The body is read before the status check, so an error message includes
                        // the server's text.
                        string text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        if (!response.IsSuccessStatusCode)
                        {
                            throw new SearchServerException(String.Format("The index server answered {0} for [{1}]: {2}", (int)response.StatusCode, url, text), null, url);
                        }
                        return text;
                    }
                }
                catch (OperationCanceledException e)
                {
                    // A cancellation from the token or the client's own timeout counts as a server
                    // timeout.
                    throw new SearchServerTimeoutException(String.Format("The index server did not answer [{0}] within {1} ms.", url, QueryTimeoutInMS), e, url);
                }
                catch (HttpRequestException e)
                {
                    // Transport failures keep the URL and the inner exception.
                    throw new SearchServerException(String.Format("The index server at [{0}] cannot be reached: {1}", url, e.Message), e, url);
                }
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Repeated parameters are kept under name#n keys; this gives them back their name.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> Pairs(Dictionary<string, string> parameters)
        {
            // For example, fq#2 gives fq; names without # are unchanged.
            return parameters.Select(p => new KeyValuePair<string, string>(p.Key.Split('#')[0], p.Value));
        }

        private static string JoinWord(QueryOperator op)
        {
            // Only OR joins with OR. AND, NONE and every other operator join with AND; NOT is
            // handled before this.
            return op == QueryOperator.OR ? " OR " : " AND ";
        }

        private static string FormatValue(string value, bool isLiteral, bool isExact)
        {
            if (value == null || value == "*")
            {
                // Null or * is a wildcard.
                return "*";
            }
            if (value.Length > 1 && value.StartsWith("\"") && value.EndsWith("\""))
            {
                // A value in quotes is taken as a phrase and kept as it is.
                return value;
            }
            if (isExact)
            {
                return Quote(value);
            }
            // For example, a b gives "a b" when exact, a\ b when literal, and (a b) otherwise,
            // which lets the value carry its own syntax.
            return isLiteral ? Escape(value) : "(" + value + ")";
        }

        private static string RangeBound(string value, bool isLiteral)
        {
            // A blank or * bound is open. A non-literal bound, such as a date expression, goes in
            // unescaped.
            return String.IsNullOrEmpty(value) || value == "*" ? "*" : isLiteral ? Escape(value) : value;
        }

        private static string Escape(string value)
        {
            StringBuilder escaped = new StringBuilder();
            foreach (char c in value)
            {
                if (SpecialCharacters.IndexOf(c) >= 0)
                {
                    escaped.Append('\\');
                }
                escaped.Append(c);
            }
            return escaped.ToString();
        }

        private static string Quote(string value)
        {
            // Backslashes are escaped before quotes, so the added backslashes are not doubled: a"b
            // becomes "a\"b".
            return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        private static string ToDeleteCommand(string deleteString)
        {
            string body = (deleteString ?? String.Empty).Trim();
            // An object or XML goes as it is; for example, APPID:5 becomes
            // {"delete":{"query":"APPID:5"}}.
            return body.StartsWith("{") || body.StartsWith("<") ? body : new JObject(new JProperty("delete", new JObject(new JProperty("query", body)))).ToString(Formatting.None);
        }

        private static CVSearchResp ToUpdateResponse(int updated)
        {
            // Only the changed-row count is filled in.
            return new CVSearchResp { proccessingInfo = new GProcessingInfo { updatedRows = updated } };
        }

        /// <summary>
        /// Download-center documents are one per package and platform; they become packages, each
        /// with its platforms and its version range (a report's with its guid and revision), in the order the packages first appear.
        /// </summary>
        private static CVDownloadCenterResp ToDownloadCenterResponse(JObject answer)
        {
            JToken result = answer["response"];
            List<AppMsg.DCPackage> packages = new List<AppMsg.DCPackage>();
            // Documents are grouped by packageid, with a missing or non-numeric id grouping under
            // 0. Groups keep the order in which packages first appear.
            foreach (IGrouping<long, JObject> package in (result?["docs"] as JArray ?? new JArray()).OfType<JObject>().GroupBy(d => Number(d, "packageid")))
            {
                // Package, category, report and version fields come from the package's first
                // document, and platforms from every document in the group.
                JObject doc = package.First();
                packages.Add(new AppMsg.DCPackage
                {
                    packageId = (int)package.Key,
                    name = Text(doc, "packagename"),
                    validFrom = Number(doc, "validfrom"),
                    validTo = Number(doc, "validto"),
                    category = new AppMsg.DCCategory { id = (int)Number(doc, "categoryid"), name = Text(doc, "category") },
                    subCategory = new AppMsg.DCSubCategory { id = (int)Number(doc, "subcategoryid"), name = Text(doc, "subcategory") },
                    platforms = package.Select(p => new AppMsg.DCPlatform
                    {
                        id = (int)Number(p, "platformid"),
                        pkgPlatformMapId = (int)Number(p, "packageplatformmappingid"),
                        location = Text(p, "packagelocation"),
                        readMeLocation = Text(p, "readmelocation")
                    }).ToList(),
                    extraPropContainer = new AppMsg.DCPackageExtraProps { customScriptDescription = new AppMsg.CustomScriptDescription
                    {
                        guid = Text(doc, "reportguid"), revision = (int)Number(doc, "reportrevision"),
                        minCommCellVersion = new AppMsg.CommCellVersion { releaseID = (int)Number(doc, "minrelease"), servicePack = (int)Number(doc, "minservicepack") },
                        maxCommCellVersion = new AppMsg.CommCellVersion { releaseID = (int)Number(doc, "maxrelease"), servicePack = (int)Number(doc, "maxservicepack") }
                    } }
                });
            }
            // Facets come from facet_fields when present. Total hits is numFound, or 0 when there
            // is none.
            return new CVDownloadCenterResp
            {
                facetResults = answer["facet_counts"]?["facet_fields"] is JObject facetFields ? new SearchFacetResults { facetResult = facetFields.Properties().Select(ToFacet).ToList() } : null,
                proccessingInfo = new GProcessingInfo { totalHits = (int)((long?)result?["numFound"] ?? 0) },
                searchResult = new GDownloadCenterResultItems { packages = packages }
            };
        }

        private static string Text(JObject doc, string field)
        {
            JToken value = doc[field];
            // A multi-valued field gives its first value, and a missing field gives null.
            return value is JArray values ? (string)values.FirstOrDefault() : (string)value;
        }

        private static long Number(JObject doc, string field)
        {
            long number;
            // A missing or non-integer value gives 0: 12 gives 12, and 1.5 gives 0.
            return long.TryParse(Text(doc, field), out number) ? number : 0;
        }

        /// <summary>
        /// Each document (of the flat list or of the grouped one) becomes a result item carrying
        /// every returned field as a name/value pair, and the index fields it has members for in them.
        /// </summary>
        private static CVSearchResp ToSearchResponse(JObject answer)
        {
            CVSearchResp response = new CVSearchResp();
            // The flat response is read first; otherwise the first group's doclist, which the
            // simple group format produces.
            JToken result = answer["response"] ?? (answer["grouped"] as JObject)?.Properties().FirstOrDefault()?.Value["doclist"];
            // numFound is cast to int for the hit count, 0 when missing.
            response.proccessingInfo = new GProcessingInfo { totalHits = (int)((long?)result?["numFound"] ?? 0) };
            response.searchResult = new GResultItems { resultItem = new List<GResultItem>() };
            foreach (JObject doc in (result?["docs"] as JArray ?? new JArray()).OfType<JObject>())
            {
                GResultItem item = new GResultItem { customProperties = new NameValueMaps { nameValues = new List<NameValueMap>() } };
                foreach (JProperty field in doc.Properties())
                {
                    // A multi-valued field is joined with commas, so a and b give a,b.
                    string value = field.Value is JArray values ? String.Join(",", values.Select(v => (string)v)) : (string)field.Value;
                    item.customProperties.nameValues.Add(new NameValueMap { name = field.Name, value = value });
                }
                // Typed members are filled from known field names; numeric ones read 0 when the
                // field is missing or not an integer.
                item.documentId = (string)doc["CONTENTID"];
                item.parentGuid = (string)doc["PARENT_GUID"];
                item.cvObjectGuid = Text(doc, "CV_OBJECT_GUID");
                item.filePath = (string)doc["CI_URL"];
                item.aFileId = Number(doc, "AFILEID"); item.aFileOffset = Number(doc, "AFILEOFFSET"); item.aFileLength = Number(doc, "AFILELENGTH");
                item.appId = (int)Number(doc, "APPID"); item.appType = (int)Number(doc, "APPTYPE"); item.clientId = (int)Number(doc, "CLIENTID"); item.commcellNo = (int)Number(doc, "COMMCELLNO");
                item.dataType = (int)Number(doc, "DATA_TYPE"); item.jobId = Number(doc, "JOBID"); item.modifiedTime = Number(doc, "MODIFIEDTIME"); item.sizeKB = Number(doc, "SIZEINKB");
                item.fileName = Text(doc, "FILE_NAME"); item.turboGuid = Text(doc, "CV_TURBO_GUID");
                item.folderPath = Text(doc, "FILE_FOLDER");
                // The e-mail part is set only when either e-mail field is present.
                if (doc["LINKS"] != null || doc["EMAIL_MODIFIED_TIME"] != null)
                {
                    item.appSpecific = new DM2ContentIndexingDataContract.GAppSpecificResult { eMail = new DM2ContentIndexingDataContract.GEMailResult { links = (string)doc["LINKS"], msgModifiedTime = (int?)doc["EMAIL_MODIFIED_TIME"] ?? 0 } };
                }
                response.searchResult.resultItem.Add(item);
            }
            if (answer["facet_counts"]?["facet_fields"] is JObject facetFields)
            {
                response.facetResults = new SearchFacetResults { facetResult = facetFields.Properties().Select(ToFacet).ToList() };
            }
            if (answer["facets"] is JObject nestedFacets)
            {
                response.facetResults = response.facetResults ?? new SearchFacetResults();
                // Nested facets are appended after the plain facet fields.
                response.facetResults.facetResult = (response.facetResults.facetResult ?? new List<databrowseMsg.FacetInfo>()).Concat(ToNestedFacets(nestedFacets)).ToList();
            }
            if (answer["stats"]?["stats_fields"] is JObject statsFields)
            {
                response.facetResults = response.facetResults ?? new SearchFacetResults();
                // Stats live in the facet results, which are created when no facet exists.
                response.facetResults.statsResult = statsFields.Properties().Select(ToStats).ToList();
            }
            return response;
        }

        /// <summary>A terms facet of the JSON facet API, its sub-facets nested in it (a facet with sub-facets cannot be a facet.field).</summary>
        private static JObject TermsFacet(string field, int offset, int count, IEnumerable<databrowseMsg.FacetInfo> subFacets)
        {
            // A count of zero or less gives limit -1, meaning all buckets; zero-count buckets are
            // left out.
            JObject facet = new JObject { ["type"] = "terms", ["field"] = field, ["offset"] = offset, ["limit"] = count > 0 ? count : -1, ["mincount"] = 1 };
            if (subFacets != null)
            {
                // Sub-facets nest recursively, each keyed by its name.
                facet["facet"] = new JObject(subFacets.Select(s => new JProperty(s.name, TermsFacet(s.name, s.offset, s.count, s.advOptions?.subFacets))));
            }
            return facet;
        }

        /// <summary>The JSON facet answer's terms facets: a facet per field, a string parameter per bucket, its sub-facets nested.</summary>
        private static List<databrowseMsg.FacetInfo> ToNestedFacets(JObject facets)
        {
            // Only members with a buckets array are facets; the count and other members are
            // skipped. Each bucket is searched again for nested facets.
            return facets.Properties().Where(p => (p.Value as JObject)?["buckets"] is JArray).Select(p => new databrowseMsg.FacetInfo
            {
                name = p.Name,
                stringParameter = ((JArray)p.Value["buckets"]).OfType<JObject>().Select(b => new databrowseMsg.StringParameter { name = (string)b["val"], count = (int)b["count"], subFacets = ToNestedFacets(b) }).ToList()
            }).ToList();
        }

        /// <summary>A stats field's answer: its count, sum and max, and per stats.facet field the same for each value.</summary>
        private static databrowseMsg.StatsInfo ToStats(JProperty field)
        {
            // A missing count, sum or max stays null instead of 0.
            Func<JToken, databrowseMsg.Statistics> statistics = s => new databrowseMsg.Statistics { count = (long?)s?["count"], sum = (double?)s?["sum"], max = (double?)s?["max"] };
            return new databrowseMsg.StatsInfo
            {
                statsField = field.Name,
                statistics = statistics(field.Value),
                statsGroup = (field.Value["facets"] as JObject)?.Properties().Select(g => new databrowseMsg.StatsGroup
                {
                    groupName = g.Name,
                    groupItem = ((JObject)g.Value).Properties().Select(v => new databrowseMsg.GroupItem { groupItemName = v.Name, groupItemDisplayName = v.Name, statistics = statistics(v.Value) }).ToList()
                }).ToList()
            };
        }

        /// <summary>
        /// A facet field's answer (value, count, value, count, ...) as a facet with one string parameter per value.
        /// </summary>
        private static databrowseMsg.FacetInfo ToFacet(JProperty field)
        {
            JArray pairs = field.Value as JArray ?? new JArray();
            List<databrowseMsg.StringParameter> values = new List<databrowseMsg.StringParameter>();
            // Value and count pairs: a, 3, b, 1 gives a with 3 and b with 1. A trailing unpaired
            // entry is ignored.
            for (int i = 0; i + 1 < pairs.Count; i += 2)
            {
                values.Add(new databrowseMsg.StringParameter { name = (string)pairs[i], count = (int)pairs[i + 1] });
            }
            // The facet's count is the number of values, not the sum of their counts.
            return new databrowseMsg.FacetInfo { name = field.Name, count = values.Count, stringParameter = values };
        }

        #endregion
    }
}
