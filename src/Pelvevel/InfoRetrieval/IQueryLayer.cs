/*
 * Declares a query layer's contract in four parts. The first is the settings held as properties.
 * The second is builder methods that return query or update text for callers to combine. The third
 * is methods that add facets, stats, graph and post filters, which return nothing and so act on
 * the layer itself. The last is methods that execute, update, delete and export. Settings and
 * added facets live on the instance, not in call arguments, so they stay with the layer between
 * calls.
 */
using System;
using System.Collections.Generic;
using DM2ContentIndexingMsg;
using DM2WebLib;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// Builds index-server queries and updates and sends them to the servers it was initialised with.
    /// </summary>
    public interface IQueryLayer
    {
        List<string> Fields { get; set; }
        Dictionary<string, int> SortFields { get; set; }
        /// <summary>
        /// Keyed by Constants.ExtendedParams names; each key holds a list of string values.
        /// </summary>
        Dictionary<string, List<string>> ExtendedSearchParameters { get; set; }
        Dictionary<string, string> GroupingParameter { get; set; }
        List<string> Languages { get; set; }
        /// <summary>
        /// The interface gives this list only a getter, so callers can read it but cannot replace
        /// it.
        /// </summary>
        List<string> PrimaryKeys { get; }
        bool CacheSolrFilters { get; set; }
        bool EnableHighlighting { get; set; }
        bool GetSchemaUsingLuke { get; set; }
        List<string> CustomFieldName { get; set; }
        bool EnableDefaultFacets { get; set; }
        bool EnableFacetQuery { get; set; }
        bool EnableJSONFacets { get; set; }
        bool EnableSpellCheck { get; set; }
        bool EnableSimilaritySearch { get; set; }
        bool EnableSynonymSearch { get; set; }
        bool EnableLemmatization { get; set; }
        bool IsNonWindowsSystem { get; set; }
        bool ReturnOnlyDynamicProps { get; set; }
        bool IsPartialResultsAllowd { get; set; }
        int QueryTimeoutInMS { get; set; }
        int QueryLogLevel { get; set; }
        int SamplingRate { get; set; }
        IQueryLayer SourceQueryLayer { get; set; }
        EvDebugDM2Wrapper QueryLogger { get; set; }

        void Initialize();
        /// <summary>
        /// The HostInfo list names the servers to use, and each server's BaseUrl is built from its
        /// URL and context, or else from its host, port and context.
        /// </summary>
        void Initialize(List<HostInfo> hosts);

        string BuildQuery(string query);
        string BuildQuery(string query, QueryOperator op);
        /// <summary>
        /// Joins several query strings with one operator, which is AND when none is given.
        /// </summary>
        string BuildQuery(IEnumerable<string> queries, QueryOperator op = QueryOperator.AND);
        /// <summary>
        /// When not given, the operator is DEFAULT, the value is treated as literal, and it is not
        /// matched exactly.
        /// </summary>
        string BuildQuery(string field, string value, QueryOperator op = QueryOperator.DEFAULT, bool isLiteral = true, bool isExact = false);
        /// <summary>
        /// When not given, the values are ORed, literal, not exact, and addParanthesis is true.
        /// </summary>
        string BuildQuery(string field, IEnumerable<string> values, QueryOperator op = QueryOperator.OR, bool isLiteral = true, bool isExact = false, bool addParanthesis = true);
        /// <summary>
        /// If only from is given, to stays "*", so the range has no upper bound, e.g. from 100
        /// covers 100 and up. isExact defaults to true here, unlike the other builders.
        /// </summary>
        string BuildRangeQuery(string field, string from, string to = "*", bool isLiteral = true, bool isExact = true);
        string BuildLocationQuery(string field, string latitude, string longitude, int radius, bool isGeoFilter);
        string BuildLocationRangeQuery(string field, string lowerLatitude, string lowerLongitude, string upperLatitude, string upperLongitude);
        string BuildQueryPrefix(string parser, List<string> names, List<string> values);
        string BuildQueryForFacetField(string field, object stringParameter, QueryOperator op);
        string BuildGraphQueryParameter(string from, string to, string query, bool returnRoot, string traversalFilter = null);
        /// <summary>
        /// When not given, returnRoot is true, maxDepth is -1 and isFilterEscaped is false. Unlike
        /// BuildGraphQueryParameter, this returns nothing, so the graph parameter stays on the
        /// layer.
        /// </summary>
        void AddGraphQueryParameter(string from, string to, string query = null, bool returnRoot = true, int maxDepth = -1, string traversalFilter = null, bool isFilterEscaped = false);
        string ProcessStringParameterPhrase(string phrase);
        string GetDefaultSolrFieldName(string field);
        string BuildQueryFilter(string filter);
        string BuildQueryFilter(string filter, string localParams);
        void BuildPostQueryFilter(string filter);
        void BuildPostQueryFilter(string field, IEnumerable<string> values, QueryOperator op);
        /// <summary>
        /// NullPolicy.Default is used when no policy is given.
        /// </summary>
        string BuildCollapseQueryFilter(string field, string sortSpec, NullPolicy policy = NullPolicy.Default);
        string BuildFinalQueryWithFilters(string query);

        /// <summary>
        /// The AddFacet overloads and AddStats return nothing, so their effect is kept on the layer
        /// for the queries that follow.
        /// </summary>
        void AddFacet(object facetInfo);
        void AddFacet(string field, object filter);
        void AddFacet(string field, object filter, int offset, int count, int sortOrder);
        void RemoveFacet(string field);
        void setFacetDefaultMethods(Dictionary<string, string> fieldMethods);
        void AddStats(object statsInfo);
        void RemoveStats(object statsInfo);

        string BuildUpdateQuery(string field, string value);
        string BuildUpdateQuery(IEnumerable<string> fields);
        Dictionary<string, string> GetIndexingNameValues(GResultItem item);
        string BuildAtomicUpdateQuery(string field, string value);
        string BuildAtomicUpdateQuery(string field, string value, bool reset);
        string BuildAtomicUpdateQuery(string field, string value, string operation, bool append = false);
        string BuildAtomicUpdateQuery(string field, string value, string operation, OperationType operationType);
        /// <summary>
        /// When not given, the update is not recursive and is atomic.
        /// </summary>
        string BuildAtomicUpdateQuery(IEnumerable<string> fields, string matchQuery, bool recursive = false, bool atomic = true);
        /// <summary>
        /// increaseTicks is false unless the caller asks for it.
        /// </summary>
        string BuildRecursiveUpdateQuery(IEnumerable<string> fields, string matchQuery, string filterQuery, bool isHierarchical, bool increaseTicks = false);
        string BuildFinalAtomicUpdateQuery(IEnumerable<string> commands);
        string BuildFinalUpdateQuery(string command);
        string BuildFinalDeleteQuery(IEnumerable<string> queries);

        CVSearchResp Execute(string query);
        CVSearchResp Execute(string query, ulong rows);
        /// <summary>
        /// CvSearchResponseStreamReader calls this form with its batch size and a running offset.
        /// With 250 hits and a batch of 100, the offsets are 0, 100 and 200. The third batch
        /// returns 50 items, the offset reaches 250, and the stream ends.
        /// </summary>
        CVSearchResp Execute(string query, ulong rows, ulong offset);
        /// <summary>
        /// Takes any Enum, such as a Constants.RequestType member, and returns dynamic, so the
        /// shape of the result is only known at run time. rows and offset default to 0.
        /// </summary>
        dynamic Execute(Enum requestType, string query, ulong rows = 0, ulong offset = 0);
        /// <summary>
        /// When not given, cacheQueryBuilder is false.
        /// </summary>
        string GetSearchUrl(string query, ulong rows, ulong offset, bool cacheQueryBuilder = false, string cacheKey = "");
        CVSearchResp UpdateDocuments(string updateString, Dictionary<string, string> parameters);
        /// <summary>
        /// Only this dictionary overload defaults retries to 0.
        /// </summary>
        CVSearchResp InsertDocuments(string insertString, Dictionary<string, string> parameters, int retries = 0);
        /// <summary>
        /// The pair list can repeat a key, which the Dictionary overloads cannot.
        /// </summary>
        CVSearchResp InsertDocuments(string insertString, List<KeyValuePair<string, string>> parameters, int retries);
        CVSearchResp InsertDocuments(string insertString, bool commit, bool overwrite, int retries);
        CVSearchResp SubmitTransaction(string insertString, Dictionary<string, string> parameters);
        CVSearchResp DeleteDocuments(string deleteString, int retries);
        CVSearchResp DeleteDocuments(string deleteString, Dictionary<string, string> parameters);
        CVSearchResp DeleteDocumentsFromAllCores(string deleteString, Dictionary<string, string> parameters);
        CVSearchResp DeleteVersions(string deleteString, Dictionary<string, string> parameters);
        void Commit();
        bool DeleteCore(string coreName, bool deleteIndex, bool deleteDataDir);
        CVInfoRetrievalService.DataContract.SchemaInfo GetSchema();
        CVImportIndexResp ImportIndex(string query, Dictionary<string, string> handlerParams, Dictionary<ImportIndexParams, object> importParams);

        /// <summary>
        /// Takes rows and offset like Execute, plus the export options. It returns a CVStream, a
        /// MemoryStream over an answer that was read in full.
        /// </summary>
        CVStream Export(string query, ulong rows, ulong offset, ExportResultsInput exportInput);
        IStreamLayer GetStream(string query);
        IStreamLayer CreateStream(StreamDecoratorTypes type);
        /// <summary>
        /// Writes out a stream obtained from GetStream or CreateStream according to the export
        /// options. It shares its name with the ExportStream class, whose output files and record
        /// count ride on a CVStream.
        /// </summary>
        CVStream ExportStream(IStreamLayer stream, ExportResultsInput exportInput);
    }
}
