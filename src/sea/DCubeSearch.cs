/*
 * Builds Solr search requests for four kinds of search and either posts them or returns the
 * request text. getInstance picks a BaseSearch subclass by DCubeSearchType. A caller may pass
 * extra input through init, then calls PerformSearch, or BuildQuery to get the text only.
 * PerformSearch stores its arguments in shared fields and calls the subclass validate, which loads
 * views, servers and core names into more fields. doQuery then reads those fields through
 * getSolrUrl and getRequestQuery, so validate must run before either. Failures are kept in the
 * shared error field and reported through SetStatus; DoGetDefaultSearchQuery is a separate path
 * that returns only the server-side part of a query.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using com.pelvevel.biz;
using com.pelvevel.biz.common;
using com.pelvevel.biz.com.pelvevel.biz.indexing;
using global::com.pelvevel.biz.com.pelvevel.biz.resource.view;
using com.pelvevel.biz.DM2Audit;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.helper.clientgroup;
using com.pelvevel.biz.helper.tag;
using com.pelvevel.biz.http;
using com.pelvevel.biz.ISrvcDatagovernance;
using com.pelvevel.biz.indexing;
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.internaldc;
using com.pelvevel.biz.indexing.schema;
using com.pelvevel.biz.indexing.util;
using com.pelvevel.biz.search;
using com.pelvevel.biz.sea.DCubeDataContract;
using com.pelvevel.biz.sea.customobjects;
using com.pelvevel.biz.security;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebDB.dma;
using DM2WebDB.sea;
using DM2WebLib;
using DM2WebLib.DM2Cache;
using DM2WebLib.Utils;
using Newtonsoft.Json.Linq;
using commonUtils = com.pelvevel.biz.common.utils;
using NameValuePair = com.pelvevel.biz.sea.DCubeDataContract.NameValuePair;

namespace com.pelvevel.biz.sea
{
    /// <summary>
    /// Interface for datacube search service
    /// </summary>

    public class DCubeSearch
    {
        /// <summary>
        /// Returns a new search object on every call, passing each subclass its own type value.
        /// None and the two csv export values have no case, so they reach default and throw
        /// CustomException 10663.
        /// </summary>
        public BaseSearch getInstance(DCubeSearchType type)
        {
            switch (type)
            {
                case DCubeSearchType.Handler:
                    return new HandlerSearch(DCubeSearchType.Handler);
                case DCubeSearchType.Federated:
                    return new FederatedSearch(DCubeSearchType.Federated);
                case DCubeSearchType.DynamicFederated:
                    return new DynamicFederatedSearch(DCubeSearchType.DynamicFederated);
                case DCubeSearchType.ReportSearch:
                    return new ReportSearch(DCubeSearchType.ReportSearch);
                default:
                    throw new CustomException(10663, "Invalid SearchType provided");
            }
        }

        /// <summary>
        /// Creates a new DataCubeSearchHelper on each call. DynamicFederatedSearch uses it to build
        /// the extended file-security filter.
        /// </summary>
        public static DataCubeSearchHelper getDataCubeSearchHelper(DynamicEntityInfo dynamicEntityInfo)
        {
            return new DataCubeSearchHelper();
        }

        /// <summary>
        /// Base for all search kinds. PerformSearch and validate fill the protected fields, and the
        /// URL and query builders read them later, so one instance carries the state of one search
        /// at a time. Subclasses supply validation, the target URL, the request body and any extra
        /// parameters.
        /// </summary>
        public abstract class BaseSearch : HttpBaseModule
        {
            #region visible methods
            /// <summary>
            /// Get Default Search Query
            /// </summary>
            /// <param name="userId">User ID</param>
            /// <param name="handlerId">Handler ID</param>
            /// <returns>Programmatic Solr Search Query</returns>
            public abstract Error DoGetDefaultSearchQuery(int userId, int handlerId, ref String responseString, ref CustomSearchViewGenericResp searchViewInfo);

            /// <summary>
            /// Parameters appended by getInputQuery after ignore-param removal and special-param
            /// processing. Null or an empty collection adds nothing.
            /// </summary>
            protected abstract NameValueCollection getAdditionalQueryParam();

            /// <summary>
            /// Server-side part of the query, such as shards, collection lists and filters. It is
            /// built from state that validate, or DoGetDefaultSearchQuery, loaded earlier.
            /// </summary>
            protected abstract string getInternalSearchQuery();

            /// <summary>
            /// Target of the POST in doQuery. A blank value makes doQuery record error 10664
            /// instead of sending.
            /// </summary>
            protected abstract string getSolrUrl();

            /// <summary>
            /// Complete form-encoded request body. In most subclasses it is the user's input query
            /// followed by the internal query.
            /// </summary>
            protected abstract string getRequestQuery();

            /// <summary>
            /// First step of PerformSearch. Returning false stops the search before any URL is
            /// built. Implementations are expected to set error and an HTTP status for each failing
            /// check.
            /// </summary>
            protected abstract bool validate();

            /// <summary>
            /// Datasource ids whose included directory paths feed the ${toplevelfolders} expansion
            /// in getToplevelFoldersFilterQuery.
            /// </summary>
            protected abstract List<int> getDatasourceIds();

            /// <summary>
            /// Exposes listOfCIServer. In this class hierarchy only
            /// FederatedSearch.getInternalSearchQuery adds entries to it.
            /// </summary>
            public List<CIServer> SolrServers
            {
                get
                {
                    return listOfCIServer;
                }
            }

            /// <summary>
            /// Stores the extra input as is. DynamicFederatedSearch and ReportSearch override this
            /// with typed casts that throw on a wrong type and do not call this base version.
            /// </summary>
            public virtual void init(Object info)
            {
                additionalInputInfo = info;
            }
            #endregion

            #region helper methods

            /// <summary>
            /// Must be a const because ProcessSpecialParams uses it as a case label. It must also
            /// match the entry in SpecialProcessingList, or the parameter would not reach its
            /// handler.
            /// </summary>
            private const string UserAndGroupACLParamName = "UserAndGroupACL";

            protected int viewId;
            protected int userId;
            protected String handlerName;
            protected String query;
            protected DCubeSearchRequest searchRequest;
            /// <summary>
            /// Set from the VerboseErrorInfo request header. When true, the body of a non-OK Solr
            /// response is added to the error text.
            /// </summary>
            protected bool verboseErrorInfo;
            /// <summary>
            /// Written by FederatedSearch.getSolrUrl. FederatedSearch.getInternalSearchQuery falls
            /// back to it as the single server when no shards were collected.
            /// </summary>
            protected String solrCoreUrl = string.Empty;
            protected DCubeSearchType searchType;
            protected List<CIServer> listOfCIServer = new List<CIServer>();
            protected DataCubeSearchPushData searchAuditInfo;
            protected object additionalInputInfo;
            /// <summary>
            /// Set by BuildQuery and not reset anywhere here. After BuildQuery, later searches on
            /// the same instance also return request text instead of sending it.
            /// </summary>
            protected bool buildQueryOnly = false;
            /// <summary>
            /// Starts as an empty Error. Checks treat errorCode &gt; 0 as failure, and AddMsgError
            /// results replace the object.
            /// </summary>
            protected DM2ContentIndexingMsg.Error error = new DM2ContentIndexingMsg.Error();
            /// <summary>
            /// Keys listed here are removed from the request and handed to a dedicated handler in
            /// ProcessSpecialParams, which may add a replacement parameter.
            /// </summary>
            protected HashSet<String> SpecialProcessingList = new HashSet<String>() { "UserAndGroupACL" };

            /// <summary>
            /// Creates the audit record. Each subclass constructor then sets its SearchSourceType
            /// on it.
            /// </summary>
            protected BaseSearch(DCubeSearchType searchType)
            {
                searchAuditInfo = new DataCubeSearchPushData();
                this.searchType = searchType;
            }

            /// <summary>
            /// Stores the arguments in fields, reads the verbose header, runs validate and then
            /// doQuery. Any exception becomes error 10663 with status 500. The returned value is
            /// the shared error field. searchResponse is assigned only when validate passes, and
            /// can then be empty if doQuery recorded an error.
            /// </summary>
            public Error PerformSearch(int userId, int handlerId, String handlerName, String query, DCubeSearchRequest searchRequest, ref String searchResponse)
            {
                string _protFuncName = "DCubeBaseSearch:PerformSearch";
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(_protFuncName, 5, "Request received for handlerId {0} by user {1} with {2} handler and query {3}", new object[] { handlerId, userId, string.IsNullOrWhiteSpace(handlerName) ? "default" : handlerName, query });

                try
                {
                    this.userId = userId;
                    this.viewId = handlerId;
                    this.handlerName = handlerName;
                    this.query = query;
                    this.searchRequest = searchRequest;

                    // Missing header is treated as "false". The comparison with "True" ignores
                    // case, so "true" and "TRUE" both enable verbose errors.
                    verboseErrorInfo = bool.TrueString.Equals(TokenHelper.GetWebRequestHeaderValue("VerboseErrorInfo") ?? "false", StringComparison.InvariantCultureIgnoreCase);

                    if (!validate())
                    {
                        // Keeps the more specific error a validate implementation recorded. The
                        // generic 10857 is used only when validate failed without setting one.
                        if (this.error == null || this.error.errorCode == 0)
                        {
                            this.error = commonUtils.AddMsgError(10857, string.Format("Couldnot validate input values for handlerId [{0}] and userId [{1}]", handlerId, userId), _protFuncName);
                        }
                        // validate may already have set its own status (400, 401, 403) before
                        // returning false.
                        SetStatus(HttpStatusCode.PreconditionFailed);
                    }
                    else
                    {
                        searchResponse = doQuery();
                    }
                }
                catch (Exception ex)
                {
                    this.error = commonUtils.AddMsgError(10663, "Unknown Error occurred while performing search", _protFuncName);
                    LogUtil.getLogger().logException(_protFuncName, ex);
                    SetStatus(HttpStatusCode.InternalServerError);
                }

                return error;
            }

            /// <summary>
            /// Reuses the whole PerformSearch path, so validation and query building are identical.
            /// The flag makes doQuery return the request body instead of posting it.
            /// </summary>
            public Error BuildQuery(int userId, int handlerId, String handlerName, String query, DCubeSearchRequest searchRequest, ref String queryResponse)
            {
                buildQueryOnly = true;
                return PerformSearch(userId, handlerId, handlerName, query, searchRequest, ref queryResponse);
            }

            /// <summary>
            /// Builds the URL before the request body. FederatedSearch.getSolrUrl sets solrCoreUrl
            /// as a side effect, and its getInternalSearchQuery, called from getRequestQuery, uses
            /// that value as a fallback. Swapping the two calls would leave the fallback empty.
            /// </summary>
            protected string doQuery()
            {
                string _protFuncName = "SearchHandler:doQuery";
                var respStr = string.Empty;

                var urlStr = getSolrUrl();
                String solrInput = getRequestQuery();

                // Checked after both builders run because they can record errors of their own
                // after validate succeeded.
                if (error != null && error.errorCode > 0)
                {
                    LogUtil.getLogger().DebugLvl(_protFuncName, 2, "Error happened while populating search url. Msg : {0}" + error.errorCode);
                    SetStatus(HttpStatusCode.PreconditionFailed);
                }
                else if (string.IsNullOrWhiteSpace(urlStr) || string.IsNullOrWhiteSpace(solrInput))
                {
                    // A blank URL or a blank body is treated as a failure even when no error code
                    // was set by the builders.
                    error = commonUtils.AddMsgError(10664, "Error not returned but empty search url is returned.", _protFuncName);
                    SetStatus(HttpStatusCode.PreconditionFailed);
                }
                else
                {
                    // Build-only mode returns the body text with no HTTP call and no audit entry.
                    if (buildQueryOnly)
                    {
                        respStr = solrInput;
                    }
                    else
                    { 
                        // The body is sent as a form-encoded POST, which keeps long queries out of
                        // the URL. The request is logged but the response is not.
                        var httpReq = new DM2WebLib.HttpUtil.HttpReq()
                        {
                            inputUrl = urlStr,
                            logReq = true,
                            logResp = false,
                            bodyData = solrInput,
                            contentType = "application/x-www-form-urlencoded",
                        };
                        var httpResp = DM2WebLib.HttpUtil.HttpPostString(httpReq);
                        // Solr's status code is passed through as the status of this request,
                        // including failures.
                        SetStatus(httpResp.statusCode);

                        // On a non-OK status the transport exception text is preferred. Otherwise
                        // a generic message is used, with the response body appended only in
                        // verbose mode.
                        if (httpResp.statusCode != HttpStatusCode.OK)
                        {
                            var errorStr = httpResp.exceptionStr;
                            if (string.IsNullOrWhiteSpace(errorStr))
                            {
                                errorStr = "Search query returned invalid status";
                                if (verboseErrorInfo && !string.IsNullOrWhiteSpace(httpResp.responseString))
                                {
                                    errorStr = String.Format(" {0} with response data [{1}] ", errorStr, httpResp.responseString);
                                }
                            }

                            error = commonUtils.AddMsgError(10663, errorStr, _protFuncName);

                        }
                        else
                        {
                            respStr = httpResp.responseString;
                        }

                        // Audit runs for failed and successful calls alike, but only when validate
                        // stored a DataSourceId above zero.
                        if (searchAuditInfo != null && searchAuditInfo.DataSourceId > 0)
                        {
                            DataCubeSearchAuditReport.Add(userId, searchAuditInfo, httpReq, httpResp);
                        }
                    }
                }

                return respStr;
            }

            /// <summary>
            /// Takes the text between "${useraccessterms" and the closing brace. Only a result of
            /// exactly "TagIds" is translated by ProcessSpecialParamsByValue.
            /// </summary>
            private string getFieldNameForUserAccessTerms(string input)
            {
                return DM2WebLib.Utils.StringUtil.BetweenStrings(input, "${useraccessterms", "}");
            }
            /// <summary>
            /// Builds an OR of clauses, one per included directory path, each matching documents
            /// whose URL levels equal that path. Example: path "\\share\\docs" becomes "share/docs"
            /// and gives (slevel_Url_0:"share" AND slevel_Url_1:"docs" AND NOT slevel_Url_3:*).
            /// Empty segments from doubled slashes are skipped. A path with no segments adds
            /// nothing, and with no usable paths the result is "()".
            /// </summary>
            protected string getToplevelFoldersFilterQuery()
            {

                StringBuilder responseStr = new StringBuilder();
                var dataSourceIds = getDatasourceIds();

                var ds = new DatasourceHandler();
                // Looks up the "includedirectoriespath" property for the datasources from
                // getDatasourceIds. The result is nested: one entry per datasource, each holding
                // property values that are paths.
                var propDictionary = ds.GetDataSourceProperties(0, dataSourceIds, "includedirectoriespath", null);

                // Only the first clause that is written omits the leading " OR ".
                bool firstRun = true;

                responseStr.Append("(");
                foreach (var dsid in propDictionary)
                {
                    foreach (var topLab in dsid.Value)
                    {
                        // Backslashes become slashes and outer slashes are trimmed, so
                        // Windows-style and URL-style paths split the same way.
                        var incDirList = topLab.Value.Replace('\\','/').Trim(new char[] { '/' });
                        var leafQueryBuilder = new StringBuilder();
                        int levelCount = 0;
                        foreach (var label in incDirList.Split('/'))
                        {
                            if (!String.IsNullOrEmpty(label))
                            {
                                if (levelCount > 0)
                                {
                                    leafQueryBuilder.Append(" AND ");
                                }
                                leafQueryBuilder.Append(String.Format("{0}_{1}:\"{2}\"", "slevel_Url", levelCount, label));
                                levelCount++;
                            }
                        }
                        if (levelCount>0)
                        {
                            // Level numbering starts at 0. Two segments use levels 0 and 1, and
                            // the negated clause names level levelCount+1, which is 3.
                            leafQueryBuilder.Append(String.Format(" AND NOT {0}_{1}:*", "slevel_Url", (levelCount+1)));
                            if (firstRun)
                            {
                                responseStr.Append(String.Format("({0})", leafQueryBuilder));
                                firstRun = false;
                            }
                            else
                            {
                                responseStr.Append(String.Format(" OR ({0})", leafQueryBuilder));
                            }
                        }
                    }
                }

              responseStr.Append(")");
              return responseStr.ToString();
            }

            /// <summary>
            /// Processes the special $useraccessterms{$fieldname} params and replaces it with actual values. eg: ${useraccessterms$["Sid"]}
            /// </summary>
            /// <param name="collection"></param>
            /// 
            private void ProcessSpecialParamsByValue(ref NameValueCollection collection)
            {
                string _protFuncName = "BaseSearch:ProcessSpecialParamsByValue";
                var log = LogUtil.getLogger();
                var newCollection = new NameValueCollection();
                var processedFields = new Dictionary<string, string>();

                try
                {
                    // Expands each key into one pair per value, so "fq=a&fq=b" is handled as two
                    // separate pairs under "fq".
                    foreach (var kvp in collection.AllKeys.SelectMany(collection.GetValues, (k, v) => new { key = k, value = v }))
                    {
                        MatchCollection matches = Regex.Matches(kvp.value, @"\$\{useraccessterms[^""]*\}");
                        MatchCollection matches2 = Regex.Matches(kvp.value, @"\$\{toplevelfolders\}");


                        if (matches?.Count > 0)
                        {
                            foreach (Match match in matches)
                            {
                                log.DebugLvl(_protFuncName, 5, "Found special entry to be replaced: " + match.Value + " in search param with key: " + kvp.key);
                                var translated = false;
                                var fieldName = getFieldNameForUserAccessTerms(match.Value);
                                var termString = string.Empty;
                                // Caches each resolved term list by placeholder text, so a
                                // placeholder repeated across parameters looks up the user's tags
                                // once.
                                var fieldProcessed = processedFields.ContainsKey(match.Value);

                                // Handle tag based "useraccessterms"
                                if (fieldName == "TagIds")
                                {
                                    translated = true;
                                    // Tag ids come from the user's GUID, joined with commas.
                                    termString = fieldProcessed ?
                                        processedFields[match.Value]
                                        : new TagHelper().GetTagIDListForUser(dmSecurity.getUserGuidFromUserId(this.userId), ",");
                                }
                                
                                // Uses Solr's terms query parser syntax. With tag ids "5,9" the
                                // placeholder becomes {!terms=5,9}TagIds.
                                var replacedStr = "{!terms=" + termString + "}" + fieldName;

                                if (translated)
                                {
                                    log.DebugLvl(_protFuncName, 10, "Value to be replaced: " + match.Value + " in search param with key: " + kvp.key + ". Translated to [" + replacedStr + "]");
                                    if (!fieldProcessed)
                                    {
                                        processedFields[match.Value] = termString;
                                    }
                                    // Each match adds its own entry under the same key, with only
                                    // that match replaced in the original value.
                                    newCollection.Add(kvp.key, kvp.value.Replace(match.Value, replacedStr));
                                }
                                else
                                {
                                    // An unrecognised field leaves the placeholder text in the
                                    // query unchanged.
                                    log.DebugLvl(_protFuncName, 1, "Field not resolved for special value match: " + match.Value + " and hence using it in query as-is.");
                                    newCollection.Add(kvp.key, kvp.value);
                                }
                            }
                            // Skips the toplevelfolders check and the plain copy, so this value is
                            // not added a second time.
                            continue;
                        }

                        if (matches2?.Count > 0)
                        {
                            foreach (Match match in matches2)
                            {
                                log.DebugLvl(_protFuncName, 5, "Found special entry to be replaced: " + match.Value + " in search param with key: " + kvp.key);
                                // Recomputed for every match. It calls getDatasourceIds, so it
                                // depends on state that validate loaded.
                                var replacedStr = getToplevelFoldersFilterQuery();

                                newCollection.Add(kvp.key, kvp.value.Replace(match.Value, replacedStr));
                            }
                            continue;
                        }

                        newCollection.Add(kvp.key, kvp.value);

                    }

                    // The collection is replaced only when something was collected, so an empty
                    // input keeps its original object.
                    if (newCollection != null && newCollection.Count > 0)
                    {
                        collection = newCollection;
                    }
                }
                catch (Exception exp)
                {
                    log.logException(_protFuncName, exp);
                }
            }

            /// <summary>
            /// Processes the special\reserved keywords & params defined and replaces it with resolved values.
            /// </summary>
            /// <param name="collection"></param>
            /// 
            public virtual void ProcessSpecialParams(ref NameValueCollection collection)
            {
                string _protFuncName = "BaseSearch:ProcessSpecialParams";
                NameValuePair specialParamKvp = null;
                var log = LogUtil.getLogger();

                ProcessSpecialParamsByValue(ref collection); // Update the collection with the resolved values

                var specialParamKeys = collection?.AllKeys?.Where(kp => SpecialProcessingList.Contains(kp))?.Select(kp => kp);

                if (specialParamKeys != null && specialParamKeys.Any())
                {
                    foreach (var specialParamKey in specialParamKeys)
                    {
                        specialParamKvp = null;

                        // The indexer joins multiple values of the key with commas.
                        var specialParamValue = collection[specialParamKey];

                        log.DebugLvl(_protFuncName, 5, "Special param " + specialParamKey + " found with value [" + specialParamValue + "]");

                        // Removed before the handler runs, so the raw parameter never reaches
                        // Solr. If the handler returns null, nothing takes its place.
                        collection.Remove(specialParamKey);

                        switch (specialParamKey)
                        {
                            case UserAndGroupACLParamName:
                                specialParamKvp = handleUserAndGroupACL(specialParamValue);
                                break;
                        }

                        if (specialParamKvp != null)
                        {
                            collection.Add(specialParamKvp.key, specialParamKvp.value);
                        }
                    }
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(_protFuncName, 5, "No special param found");
                }
            }

            /// <summary>
            /// Turns a ';'-separated user list into an fq parameter carrying an ACL query built
            /// from the users' SIDs. Returns null when the input is null, no SIDs are found, or the
            /// helper returns an empty query. An empty string still splits into one empty entry and
            /// goes on to the SID lookup.
            /// </summary>
            protected virtual NameValuePair handleUserAndGroupACL(string input)
            {
                string _protFuncName = "BaseSearch:handleUserAndGroupACL";
                var log = LogUtil.getLogger();
                NameValuePair nameValuePair = null;

                string[] users = input?.Split(";".ToCharArray());

                if (users?.Length > 0)
                {
                    var sids = LogInInfo.GetSIDs(users.ToList());

                    if (sids?.Count > 0)
                    {
                        var list = sids.ToList();
                        LogUtil.getLogger().DebugLvl(_protFuncName, 5, String.Format("Found #{0} SIDs for requested users: [{1}]", list.Count, input));
                        string solrQuery = new DataCubeSearchHelper().BuildACLQuery(list);

                        if (!String.IsNullOrEmpty(solrQuery))
                        {
                            nameValuePair = new NameValuePair() { value = solrQuery, key = "fq" };
                            LogUtil.getLogger().DebugLvl(_protFuncName, 5, "Successfully built ACL query for users [" + input + "]");
                        }
                    }
                    else
                    {
                        LogUtil.getLogger().DebugLvl(_protFuncName, 5, "No SIDs found for requested users: [" + input + "].");
                    }
                } 
                else
                {
                    LogUtil.getLogger().DebugLvl(_protFuncName, 5, "No input users specified.");
                }
                
                return nameValuePair;
            }

            /// <summary>
            /// Request parameters come from searchRequest.searchParams when that list is non-empty,
            /// otherwise from the raw query string. Ignored parameters are removed, special
            /// parameters are resolved, the subclass extras are appended, and the result is
            /// encoded.
            /// </summary>
            protected string getInputQuery()
            {
                NameValueCollection collection = null;

                if (searchRequest != null && searchRequest.searchParams != null && searchRequest.searchParams.Any())
                {
                    collection = new NameValueCollection();

                    searchRequest.searchParams.ForEach(pair => collection.Add(pair.key, pair.value));
                }
                else
                {
                    // ParseQueryString decodes values. They are encoded again by
                    // ToQueryStringUrlPathEncoding at the end.
                    collection = HttpUtility.ParseQueryString(this.query ?? string.Empty);
                }

                // Remove ignore params specified and process special params if any

                collection = SearchHandler.IgnoreParams.removeFromCollection(collection);
                ProcessSpecialParams(ref collection);

                var additionalParam = getAdditionalQueryParam();
                if (additionalParam != null && additionalParam.Count > 0)
                {
                    // Add appends values to any existing keys instead of replacing them. An input
                    // omitHeader plus the extra one would send both values.
                    collection.Add(additionalParam);
                }

                return DM2WebLib.HttpUtil.ToQueryStringUrlPathEncoding(collection);
            }
            /// <summary>
            /// Replaces user placeholders such as ${useralias} in the handler's stored query with
            /// the current user's attributes. Unknown placeholders and attributes that are null are
            /// logged and left in place.
            /// </summary>
            protected string getDynamicVariableQuery(DBSearchHandler dbSearchHandler)
            {
                string appendedQuery = dbSearchHandler.query;
                var funcName = "getDynamicVariableQuery";
                if (dbSearchHandler.dynamicVariable != null && dbSearchHandler.dynamicVariable.Any())
                {
                    var dynamicVariableExpand = new DynamicVariableExpand(userId);
                    // When the handler input is not marked alwaysDecode, the stored query holds
                    // placeholders in URL-encoded form, so the encoded text is what gets searched
                    // for.
                    var inputIsUrlEncoded = dbSearchHandler.inputHandler.alwaysDecode;

                    foreach (var dynamicVariable in dbSearchHandler.dynamicVariable)
                    {
                        string replacementValue = null;
                        var expectedInputFormat = inputIsUrlEncoded ? dynamicVariable : HttpUtility.UrlEncode(dynamicVariable);

                        switch (dynamicVariable)
                        {
                            case "${useralias}":
                                replacementValue = dynamicVariableExpand.useralias;
                                break;
                            case "${userdisplayname}":
                                replacementValue = dynamicVariableExpand.userdisplayname;
                                break;
                            case "${userdomain}":
                                replacementValue = dynamicVariableExpand.domainname;
                                break;
                            case "${useremail}":
                                replacementValue = dynamicVariableExpand.useremail;
                                break;
                            case "${userlogin}":
                                replacementValue = dynamicVariableExpand.userlogin;
                                break;
                            case "${userguid}":
                                replacementValue = dynamicVariableExpand.userguid;
                                break;
                            case "${usersid}":
                                replacementValue = dynamicVariableExpand.usersid;
                                break;
                            default:
                                LogUtil.getLogger().DebugLvl(funcName, 2, "Cannot find the dynamic variable {0}", new object[] { dynamicVariable });
                                break;
                        }
                        if (replacementValue != null)
                        {
                            // The pattern is escaped so the braces and $ are matched literally.
                            // Ignoring case also covers differences in percent-escape letter case.
                            appendedQuery = Regex.Replace(appendedQuery, Regex.Escape(expectedInputFormat), replacementValue, RegexOptions.IgnoreCase); 
                        }
                        else
                        {
                            LogUtil.getLogger().DebugLvl(funcName, 2, "Dynamic variable {0} cannot be assigned for the userId {1} ", new object[] { dynamicVariable, userId });
                        }
                    }
                }

                return appendedQuery;
            }
            #endregion
        }

        /// <summary>
        /// Searches a single search view. validate loads the view from cache, resolves its search
        /// server and converts it into a DBSearchHandler. It then picks the base core and request
        /// handler depending on whether the datasource spans several nodes.
        /// </summary>
        public class HandlerSearch : BaseSearch
        {
            CustomSearchViewObj viewObj = null;
 
            CIServer ciserver = null;

            DBSearchHandler dbSearchHandler = null;

            /// <summary>
            /// True when the datasource has a multinodeDSId above zero. That switches to the empty
            /// base core and adds an explicit shards list to the query.
            /// </summary>
            bool isCvCloudDS = false;

            string requestHandlerName = string.Empty;

            string baseCoreName = string.Empty;

            /// <summary>
            /// Marks audit entries from this class as coming from a datacube handler.
            /// </summary>
            public HandlerSearch(DCubeSearchType searchType) : base(searchType) 
            {
                searchAuditInfo.SearchSourceType = SearchSourceType.DatacubeHandler.Description();
            }

            /// <summary>
            /// Returns only the internal query part plus the view information. The view is loaded
            /// through GetHandlersWithDataSourceInfo rather than the cache used by validate. No
            /// server is resolved here, because getInternalSearchQuery reads only viewObj,
            /// dbSearchHandler and isCvCloudDS.
            /// </summary>
            public override Error DoGetDefaultSearchQuery(int userId, int handlerId, ref String responseString, ref CustomSearchViewGenericResp searchViewInfo)
            {
                string _protFuncName = "HandlerSearch:DoGetDefaultSearchQuery";

                viewId = handlerId;
                this.userId = userId;

                if ((this.viewId <= 0 || this.userId <= 0))
                {
                    error = commonUtils.AddMsgError(10061, String.Format("HanderId or userId is not supplied"), _protFuncName);
                    return error;
                }

                var sh = new SearchHandler();
                viewObj = sh.GetHandlersWithDataSourceInfo(this.userId, this.viewId, ref error, 204);

                if (error != null && error.errorCode > 0)
                {
                    LogUtil.getLogger().DebugLvl(_protFuncName, 2, "Error happened while fetching datasource info. Msg : {0}" + error.errorCode);
                    return error;
                }

                // A view whose id differs from the requested one is treated as lacking execute
                // permission.
                if (viewObj == null || viewObj.datasourceInfo == null || viewObj.searchview == null || viewObj.searchview.searchViewId != viewId)
                {
                    error = commonUtils.AddMsgError(10678, String.Format("User [{0}] doesn't have execute permission on input viewid [{1}]", userId, viewId), _protFuncName);
                    return error;
                }

                dbSearchHandler = SearchHandler.getDBSearchHandlerFromSearchView(viewObj.searchview);

                if (dbSearchHandler == null)
                {
                    error = commonUtils.AddMsgError(10858, String.Format("Searchview couldn't be converted into searchhandler for handlerId [{0}]", viewId), _protFuncName);
                    return error;
                }
                
                // Must be set before getInternalSearchQuery, which uses it to decide whether to
                // add the shard list.
                isCvCloudDS = viewObj.datasourceInfo.multinodeDSId > 0;
                
                responseString = getInternalSearchQuery();

                searchViewInfo = new CustomSearchViewGenericResp() { searchViewList = new List<CustomSearchViewObj>() { viewObj } };

                return error;
            }

            /// <summary>
            /// Checks in order: handler id, user id, cached view, id match, optional name match,
            /// server lookup and handler conversion. Each failure sets its own code and status.
            /// Success also fixes the core name, request handler and audit fields used by later
            /// steps.
            /// </summary>
            protected override bool validate()
            {
                string _protFuncName = "HandlerSearch:validate";
                var result = false;

                if (this.viewId <= 0)
                {
                    error = commonUtils.AddMsgError(10061, String.Format("HanderId not supplied"), _protFuncName);
                    SetStatus(HttpStatusCode.BadRequest);
                    return result;
                }

                if (this.userId <= 0)
                {
                    error = commonUtils.AddMsgError(10551, String.Format("Input user information is empty"), _protFuncName);
                    SetStatus(HttpStatusCode.Unauthorized);
                    return result;
                }

                var sh = new SearchHandler();
                viewObj = sh.GetHandlersFromCache(this.userId, this.viewId, ref error, 204);

                if (error != null && error.errorCode > 0)
                {
                    LogUtil.getLogger().DebugLvl(_protFuncName, 2, "Error happened while fetching datasource info. Msg : {0}" + error.errorCode);
                    SetStatus(HttpStatusCode.Forbidden);
                    return result;
                }

                if (viewObj == null || viewObj.datasourceInfo == null || viewObj.searchview == null || viewObj.searchview.searchViewId != viewId)
                {
                    error = commonUtils.AddMsgError(10856, String.Format("No valid data returned for for userId [{0}] and handlerId [{1}]", userId, viewId), _protFuncName);
                    SetStatus(HttpStatusCode.Forbidden);
                    return result;
                }

                // Runs only when a name was supplied. The name must match the retrieved view name,
                // ignoring case.
                if (handlerName != null && !handlerName.Equals(viewObj.searchview.searchViewName, StringComparison.InvariantCultureIgnoreCase))
                {
                    LogUtil.getLogger().Error(_protFuncName, String.Format("Handler name for the retrieved handlerId doesn't match with input handler name. Input [{0}], retrieved name [{1}] for id [{2}]", handlerName, viewObj.searchview.searchViewName, viewId));
                    error = commonUtils.AddMsgError(10851, String.Format("Mismatch in input handler id and handler name"), _protFuncName);
                    SetStatus(HttpStatusCode.BadRequest);
                    return result;
                }

                // The server is found by the datasource's cloud and client. A cloudID of zero or
                // less counts as not found.
                ciserver = SEACommonUtils.getSEAServer(viewObj.datasourceInfo.cloudID, viewObj.datasourceInfo.clientId);
                if (ciserver == null || ciserver.cloudID <= 0)
                {
                    error = commonUtils.AddMsgError(10555, String.Format("CIServer not found for cloudid [{0}]", viewObj.datasourceInfo.cloudID), _protFuncName);
                    SetStatus(HttpStatusCode.PreconditionFailed);
                    return result;
                }
                
                dbSearchHandler = SearchHandler.getDBSearchHandlerFromSearchView(viewObj.searchview);

                if (dbSearchHandler == null)
                {
                    error = commonUtils.AddMsgError(10858, String.Format("Searchview couldn't be converted into searchhandler for handlerId [{0}]", viewId), _protFuncName);
                    SetStatus(HttpStatusCode.Forbidden);
                    return result;
                }

                result = true;

                LogUtil.getLogger().DebugLvl(_protFuncName, 2, String.Format("Basic validation succeed for {0}(#{1})", handlerName, viewId));

                isCvCloudDS = viewObj.datasourceInfo.multinodeDSId > 0;

                // Multinode datasources query the shared "cvemptyshard" core with /cvbaseshards
                // and name their shards in the query. Others query their own collection with
                // /cvshardsquery.
                if (isCvCloudDS)
                {
                    baseCoreName = "cvemptyshard";
                    requestHandlerName = "/cvbaseshards";
                }
                else
                {
                    baseCoreName = CollectionHandler.GetCollectionName(viewObj.datasourceInfo);
                    requestHandlerName = "/cvshardsquery";
                }

                // DataSourceId set here is what lets doQuery write an audit entry.
                searchAuditInfo.HandlerId = viewId;
                searchAuditInfo.HandlerName = handlerName;
                searchAuditInfo.DataSourceId = viewObj.datasourceInfo.dataSourceId;
                searchAuditInfo.DataSourceName = viewObj.datasourceInfo.dataSourceName;
                searchAuditInfo.EngineName = new List<string> { ciserver.engineName };
                return result;
            }

            /// <summary>
            /// Starts from the handler's stored query with user placeholders expanded. For
            /// multinode data it appends a data_source filter and the shard URLs. Example: stored
            /// "rows=10", datasource 7, shards u1 and u2 give
            /// "rows=10&amp;fq=data_source:7&amp;shards=u1,u2".
            /// </summary>
            protected override string getInternalSearchQuery()
            {
                StringBuilder sb = new StringBuilder();

                string dynamicvariable = getDynamicVariableQuery(dbSearchHandler) ?? string.Empty;

                sb.Append(dynamicvariable);

                if (isCvCloudDS)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("&");
                    }

                    List<string> shardsolrurls = new DataSourceRoutesHandler().GetShardSolrUrls(viewObj.datasourceInfo.multinodeDSId);
                      

                    sb.Append(String.Format("fq=data_source:{0}&shards={1}", viewObj.datasourceInfo.dataSourceId, string.Join(",", shardsolrurls)));

                }

                return sb.ToString();
            }

            protected override List<int> getDatasourceIds()
            {
                // A single id taken from the resolved server, not from the view's datasource info.
                return new List<int>() { ciserver.dataSourceId };
            }

            protected override string getSolrUrl()
            {
                // Combines the core URL for baseCoreName with the request handler chosen in
                // validate.
                return HttpUtil.CombineUrl(SEACommonUtils.getSolrCoreURL(ciserver.cIServerURL,baseCoreName), requestHandlerName);
            }

            /// <summary>
            /// The user's parameters come first, then the handler's internal query. "&amp;" is
            /// added only when both parts are non-empty.
            /// </summary>
            protected override string getRequestQuery()
            {
                StringBuilder sb = new StringBuilder();

                sb.Append(getInputQuery() ?? string.Empty);

                var internalQuery = getInternalSearchQuery() ?? string.Empty;

                if (!string.IsNullOrEmpty(internalQuery))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("&");
                    }

                    sb.Append(internalQuery);
                }

                return sb.ToString();
            }

            protected override System.Collections.Specialized.NameValueCollection getAdditionalQueryParam()
            {
                // Sends omitHeader=true with every handler search.
                return new NameValueCollection() { { "omitHeader", "true" } };
            }
        }

        /// <summary>
        /// Federated search class
        /// for multiple views
        /// </summary>
        public class FederatedSearch : BaseSearch
        {
            /// <summary>
            /// Resolved in initFederatedSearchImpl: the leader node in cloud mode, otherwise
            /// getSEAServer for the first view's cloud and client.
            /// </summary>
            protected CIServer ciserver = null;
            /// <summary>
            /// Views taking part in the federation, loaded by validate or DoGetDefaultSearchQuery.
            /// Nearly every later step reads it.
            /// </summary>
            protected CustomSearchViewGenericResp searchViewGenResp;
            private String HANDLER_NAME;
            /// <summary>
            /// Set with HANDLER_NAME in initFederatedSearchImpl. getSolrUrl and both shard-creation
            /// classes use it as the core or collection that receives the query.
            /// </summary>
            private String BASE_COLLECTION;
            /// <summary>
            /// Mode-specific helper that creates or refreshes the empty base collection. It is
            /// chosen in initFederatedSearchImpl.
            /// </summary>
            private FederatedSearchImpl fedSearchImplObj;

            /// <summary>
            /// Decides whether shards are listed under "collection" or "shards", and whether host
            /// and port are prefixed to collection names.
            /// </summary>
            private bool isCloudMode;

            //making it protected as we want this to be used from fedsearch (legacy) & dynamicfedsearch classes
            protected bool isMultiNodeShard;

            /// <summary>
            /// Filled by GetFederatedSearchViewInfos through ref. Any content is appended to the
            /// end of the internal query.
            /// </summary>
            private string federatedQuery = string.Empty;
            public FederatedSearch(DCubeSearchType searchType) : base(searchType) 
            {
                searchAuditInfo.SearchSourceType = SearchSourceType.DatacubeFederatedHandler.Description();
            }

            /// <summary>
            /// Rebuilt on each getInternalSearchQuery call. It holds collection names of
            /// single-node views when several are federated, and DynamicFederatedSearch reads it
            /// afterwards.
            /// </summary>
            protected List<String> CollectionNames;
            /// <summary>
            /// Maps a core name to its data_source clauses. It is not cleared between calls, so
            /// entries from one getInternalSearchQuery call remain for the next.
            /// </summary>
            protected Dictionary<string,List<string>> cvCloudFilters = new Dictionary<string, List<string>>();

            protected override List<int> getDatasourceIds()
            {
                // One id per federated view, in list order.
                return searchViewGenResp.searchViewList.Select(d => d.datasourceInfo.dataSourceId).ToList();
            }

            /// <summary>
            /// Loads the federation like validate but resolves no server. It sets isCloudMode and
            /// isMultiNodeShard because getInternalSearchQuery depends on both. handlerName is not
            /// assigned here, so the field keeps its current value.
            /// </summary>
            public override Error DoGetDefaultSearchQuery(int userId, int handlerId, ref String responseString, ref CustomSearchViewGenericResp searchViewInfo)
            {
                string _protFuncName = "FederatedSearch:DoGetDefaultSearchQuery";

                viewId = handlerId;
                this.userId = userId;

                if (this.viewId <= 0 || this.userId <= 0)
                {
                    error = commonUtils.AddMsgError(10061, String.Format("HanderId or userId is not supplied"), _protFuncName);
                    return error;
                }

                var sh = new SearchHandler();
                FederatedSearchInfo fedSearchInfo = null;
                searchViewGenResp = sh.GetFederatedSearchViewInfos(this.userId, this.viewId, handlerName, ref federatedQuery, ref fedSearchInfo);

                if (searchViewGenResp == null)
                {
                    error = commonUtils.AddMsgError(10859, String.Format("Couldn't retrieve information for federated info [{0}] and user [{1}] ", viewId, userId), _protFuncName);
                    return error;
                }

                if (searchViewGenResp.error != null && searchViewGenResp.error.errorCode > 0)
                {
                    error = searchViewGenResp.error;
                    return error;
                }

                if (searchViewGenResp.searchViewList == null || !searchViewGenResp.searchViewList.Any())
                {
                    error = commonUtils.AddMsgError(10859, String.Format("No handlers retrieved for federated info [{0}] and user [{1}] ", viewId, userId), _protFuncName);
                    return error;
                }

                searchViewInfo = searchViewGenResp;

                isCloudMode = AnalyticsEngineImpl.IsCloudMode(searchViewGenResp.searchViewList.First().datasourceInfo.cloudID);

                // Federation counts as multi-shard with more than one view, or with a single view
                // whose datasource spans several nodes.
                isMultiNodeShard = searchViewGenResp.searchViewList.Count > 1;

                if (!isMultiNodeShard)
                {
                    isMultiNodeShard = searchViewGenResp.searchViewList[0].datasourceInfo.multinodeDSId > 0;
                }

                responseString = getInternalSearchQuery();

                return error;
            }

            /// <summary>
            /// Removes per-core rows, wt and sort defaults from a view's stored query so they do
            /// not reach the federated request. Example: "cvdefaults.core1.rows=5&amp;q=x" becomes
            /// "q=x", while "cvappend.core1.fq" is kept because fq is not in the list. The result
            /// is returned URL-decoded.
            /// </summary>
            private string removeDefinedParams(string str)
            {
                if (string.IsNullOrWhiteSpace(str))
                {
                    return str;
                }

                NameValueCollection paramCollection = HttpUtility.ParseQueryString(str);
                var regexPattern = @"^(cvdefaults|cvappend|cvinvariant)\.(\w+)\.(rows|wt|sort)$";

                foreach (var key in paramCollection.AllKeys.Where(key => Regex.IsMatch(key, regexPattern)).Select(key => key))
                {
                    paramCollection.Remove(key);
                }

                str = HttpUtility.UrlDecode(HttpUtil.ToQueryString(paramCollection));
                return str;
            }

            /// <summary>
            /// Static, so shard creation is serialized across all instances in the process.
            /// </summary>
            private static Object _lockSharedCreate = new object();

            /// <summary>
            /// Strategy for creating the empty base collection. It keeps the owning search so it
            /// can read ciserver and BASE_COLLECTION.
            /// </summary>
            private abstract class FederatedSearchImpl
            {
                protected FederatedSearch _federatedSearchObj;

                protected FederatedSearchImpl(FederatedSearch federatedObj)
                {
                    _federatedSearchObj = federatedObj;
                }

                
                /// <summary>
                /// Reads the schema's dynamic fields and looks for the one named "*". Returns true
                /// when that field is multiValued or its type is not cv_text_rev, and stops at the
                /// first "*". Returns false when no such field exists or any call throws.
                /// </summary>
                protected bool shouldUpdateSchema(string solrSchemaUrl)
                {
                    var funcName = "FederatedSearch:shouldUpdateSchema";
                    bool result = false;

                    try
                    {
                        JArray dynamicFields = SEACommonUtils.retrieveSchemaFields(solrSchemaUrl, SeaConstants.SchemaConsts.dynamicFields.ToString());
                        if (dynamicFields != null)
                        {
                            foreach (JObject dynamicField in dynamicFields.Children<JObject>())
                            {
                                if (dynamicField["name"].ToString().Equals("*"))
                                {
                                    if (dynamicField["multiValued"] != null && (bool)dynamicField["multiValued"])
                                    {
                                        LogUtil.getLogger().DebugLvl(funcName, 5, "Dynamic field * has multiValued field set to true");
                                        result = true;
                                    }

                                    if (dynamicField[SeaConstants.SchemaConsts.type.ToString()].ToString().Equals("cv_text_rev"))
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        LogUtil.getLogger().DebugLvl(funcName, 5, "Dynamic field * field type is not cv_text_rev");
                                        result = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogUtil.getLogger().logException(funcName, ex);
                    }
                    return result;
                }

                public abstract bool CreateCvEmptyShard();
            }

            /// <summary>
            /// Standalone-server variant that works through core admin requests sent to the
            /// server's servlet URL.
            /// </summary>
            private sealed class FederatedSearchStandAloneMode : FederatedSearchImpl
            {
                public FederatedSearchStandAloneMode(FederatedSearch federatedObj) : base(federatedObj)
                {
                 }


                /// <summary>
                /// success means a create request should be sent. It stays true when the core does
                /// not answer the ping, or after an outdated core was deleted. When success is
                /// false the else branch reports the core as existing. Returns whether the
                /// collection is considered available.
                /// </summary>
                public override bool CreateCvEmptyShard()
                {
                    string _protFuncName = "FederatedSearchStandAloneMode:CreateCvEmptyShard";
                    bool success = true;
                    bool collectionCreate = false;
                    CIServer seaServer = _federatedSearchObj.ciserver;
                    string seaUrl = SEACommonUtils.getServletURL(seaServer.cIServerURL);

                    //Existence of the core
                    if (HttpUtil.PingCheck(SEACommonUtils.getSolrCoreAdminPingURL(seaServer.cIServerURL, _federatedSearchObj.BASE_COLLECTION)))
                    {
                        string cvEmptyShardSchemaURL = SEACommonUtils.getSolrCoreSchemaUrl(seaServer.cIServerURL, _federatedSearchObj.BASE_COLLECTION);

                        if (shouldUpdateSchema(cvEmptyShardSchemaURL))
                        {
                            LogUtil.getLogger().DebugLvl(_protFuncName, 5, "{0} schema is not uptodate, deleting the collection", new object[] { _federatedSearchObj.BASE_COLLECTION });

                            NameValueCollection urlPostParam = new NameValueCollection();
                            urlPostParam.Add("type", SeaConstants.RequestType.DELETECORE.ToString());
                            urlPostParam.Add("corename", _federatedSearchObj.BASE_COLLECTION);
                            var httpResp = HttpUtil.HttpGet(new HttpUtil.HttpReq { inputUrl = seaUrl, urlParams = urlPostParam, logReq = true });
                            if (httpResp.statusCode != HttpStatusCode.OK)
                            {
                                LogUtil.getLogger().Error(_protFuncName, "Failed to delete collection {0}, cannot recreate; Error : {1}",
                                    new object[] { (object)_federatedSearchObj.BASE_COLLECTION, (object)httpResp.responseString });
                                success = false;
                            }
                        }
                        else
                        {
                            success = false;
                        }
                    }
                    if (success)
                    {
                        //Collection does not exist. Send a request to create the collection
                        LogUtil.getLogger().DebugLvl(_protFuncName, 1, "Trying to create collection {0} in server {1}",
                            new object[] { (object)_federatedSearchObj.BASE_COLLECTION, (object)seaServer.cIServerURL });
                        NameValueCollection urlPostParams = new NameValueCollection();
                        urlPostParams.Add("type", SeaConstants.RequestType.CREATECORE.ToString());
                        urlPostParams.Add("corename", _federatedSearchObj.BASE_COLLECTION);
                        // New cores are created from the "cvemptyshard" config set.
                        urlPostParams.Add("configSet", "cvemptyshard");

                        var httpResp = HttpUtil.HttpGet(new HttpUtil.HttpReq { inputUrl = seaUrl, urlParams = urlPostParams, logReq = true });

                        if (httpResp.statusCode != HttpStatusCode.OK)
                        {
                            LogUtil.getLogger().Error(_protFuncName, "Failed to create collection with error {0}", new object[] { (object)httpResp.responseString });
                            collectionCreate = false;
                        }
                        else
                        {
                            collectionCreate = true;

                            LogUtil.getLogger().DebugLvl(_protFuncName, 5, " {0} collection succeeded", new object[] { (object)_federatedSearchObj.BASE_COLLECTION, (object)seaServer.cIServerURL });
                        }
                    }
                    else
                    {
                        LogUtil.getLogger().DebugLvl(_protFuncName, 5, " Solr core {0} already exists ", new object[] { (object)_federatedSearchObj.BASE_COLLECTION, (object)seaServer.cIServerURL });
                        collectionCreate = true;
                    }
                    return collectionCreate;
                }

            }
            /// <summary>
            /// Cloud-mode variant that works through CloudAPI and the Solr config and schema APIs.
            /// </summary>
            private sealed class FederatedSearchCloudMode : FederatedSearchImpl
            {
                public FederatedSearchCloudMode(FederatedSearch federatedObj) : base(federatedObj)
                {
                }
                    

                /// <summary>
                /// A missing collection is created and then given its request handler and the "*"
                /// dynamic field. An existing collection only has its dynamic field replaced when
                /// shouldUpdateSchema reports it outdated. Returns false only when creation fails;
                /// config and schema failures are just logged.
                /// </summary>
                public override bool CreateCvEmptyShard()
                {
                    string _protFuncName = "FederatedSearchCloudMode:CreateCvEmptyShard";
                    bool collectionCreate = false;
                    int cloudId = _federatedSearchObj.ciserver.cloudID;

                    //Existence of the collection
                    if (!CloudAPI.CollectionExists(cloudId, _federatedSearchObj.BASE_COLLECTION))
                    {
                        //Collection does not exist. Send a request to create the collection
                        CollectionInternalReq req =  this.getCollectionRequest(cloudId);
                        HttpUtil.HttpResp resp = CloudAPI.CreateCollection(req.cloudId, req.collectionName, req.collectionProperty);
                        if (resp.statusCode == HttpStatusCode.OK)
                        {
                            collectionCreate = true;
                            LogUtil.getLogger().DebugLvl(_protFuncName, 5, "Collection {0} created successfully", new object[] { req.collectionName });
                            String serverUrl = _federatedSearchObj.ciserver.cIServerURL;
                            updateConfig(serverUrl);
                            updateSchema(serverUrl,false);
                        }
                        else
                        {
                            collectionCreate = false;
                            LogUtil.getLogger().Error(_protFuncName, "Failed to create collection [{0}] with error {1}", new object[] { req.collectionName, resp.responseString });
                        }
                    }
                    else
                    {
                        LogUtil.getLogger().DebugLvl(_protFuncName, 5, " Solr collection {0} already exists ", new object[] { (object)_federatedSearchObj.BASE_COLLECTION });

                        string cvEmptyShardSchemaURL = SEACommonUtils.getSolrCoreSchemaUrl(_federatedSearchObj.ciserver.cIServerURL, _federatedSearchObj.BASE_COLLECTION);

                        if (shouldUpdateSchema(cvEmptyShardSchemaURL))
                        {
                          LogUtil.getLogger().DebugLvl(_protFuncName, 5, "{0} schema is not uptodate", new object[] { _federatedSearchObj.BASE_COLLECTION });
                          updateSchema(_federatedSearchObj.ciserver.cIServerURL, true);       
                        }
                        collectionCreate = true;
                    }
                    return collectionCreate;
                }

                /// <summary>
                /// Builds a datacube, standard-subtype collection request for BASE_COLLECTION and
                /// lets IndexingUtil fill in the rest.
                /// </summary>
                private CollectionInternalReq getCollectionRequest(int cloudID)
                {

                    CollectionReq req = new CollectionReq();
                    req.cloudId = cloudID;
                    req.collectionName = _federatedSearchObj.BASE_COLLECTION;

                  
                    req.sourceType = CloudSourceType.DATACUBE;
                    req.subSourceType = CloudSubSourceType.STANDARD;
                    return IndexingUtil.GetCollectionRequest(req, null, null);
                }

                /// <summary>
                /// Posts an ADD-REQUESTHANDLER command with the datacube shard handler definition
                /// to the collection's config endpoint, with a 60-second timeout. A non-OK response
                /// is only logged.
                /// </summary>
                private void updateConfig(string seaUrl)
                {
                    string _protFuncName = "FederatedSearchCloudMode:updateConfig";
                    string updateConfigUrl = SEACommonUtils.getSolrCollectionConfigUrl(seaUrl, _federatedSearchObj.BASE_COLLECTION);

                    var jsonObj = IndexingUtil.BaseComponentObjToJsonObj(ContentStoreBaseConfigAttribute.BaseRequestHandler.GetDataCubeShardHandler());
                    var contentObj = new JObject();
                    contentObj["ADD-REQUESTHANDLER"] = jsonObj;

                    var httpResp = HttpUtil.HttpPostString(new HttpUtil.HttpReq { bodyData = contentObj.ToString(), contentType = "application/json", inputUrl = updateConfigUrl, logReq = true, logResp = true, timeOut = 60000 });

                    if(httpResp.statusCode != HttpStatusCode.OK)
                    {
                        LogUtil.getLogger().DebugLvl(_protFuncName, 1, "Exception happened during post, response [{0}] for request [{1}]",
                            new object[] { httpResp.responseString, contentObj.ToString() });
                    }
                }

                /// <summary>
                /// Posts the cv_text_rev field type and a "*" dynamic field of that type to the
                /// schema endpoint. exists selects replace-dynamic-field instead of
                /// add-dynamic-field, since the add command targets a field that is not yet
                /// present.
                /// </summary>
                private void updateSchema(string seaUrl, bool exists)
                {
                    string _protFuncName = "FederatedSearchCloudMode:updateSchema";
                    string updateConfigUrl = SEACommonUtils.getSolrCoreSchemaUrl(seaUrl, _federatedSearchObj.BASE_COLLECTION);

                    JObject contentObj = new JObject();

                    /* Field Type */
                    string fieldTypeStr = "{\"name\":\"cv_text_rev\",\"class\":\"com.pelvevel.solr.schema.CvTextField\",\"positionIncrementGap\":\"100\",\"indexAnalyzer\":{\"tokenizer\":{\"class\":\"solr.WhitespaceTokenizerFactory\"},\"filters\":[{\"class\":\"solr.PatternReplaceFilterFactory\",\"pattern\":\"[\\\\u0000-\\\\u001F]\",\"replacement\":\" \"},{\"class\":\"solr.StopFilterFactory\",\"words\":\"stopwords.txt\",\"ignoreCase\":\"true\"},{\"class\":\"solr.WordDelimiterFilterFactory\",\"catenateNumbers\":\"1\",\"generateNumberParts\":\"1\",\"splitOnCaseChange\":\"0\",\"generateWordParts\":\"1\",\"preserveOriginal\":\"1\",\"catenateAll\":\"0\",\"catenateWords\":\"1\"},{\"class\":\"solr.LowerCaseFilterFactory\"},{\"class\":\"solr.EnglishMinimalStemFilterFactory\"},{\"class\":\"solr.ReversedWildcardFilterFactory\",\"maxPosQuestion\":\"2\",\"maxFractionAsterisk\":\"0.33\",\"maxPosAsterisk\":\"3\",\"withOriginal\":\"true\"},{\"class\":\"solr.LengthFilterFactory\",\"min\":\"1\",\"max\":\"50\"}]},\"queryAnalyzer\":{\"tokenizer\":{\"class\":\"solr.WhitespaceTokenizerFactory\"},\"filters\":[{\"class\":\"solr.SynonymFilterFactory\",\"expand\":\"true\",\"ignoreCase\":\"true\",\"synonyms\":\"synonyms.txt\"},{\"class\":\"solr.StopFilterFactory\",\"words\":\"stopwords.txt\",\"ignoreCase\":\"true\"},{\"class\":\"solr.WordDelimiterFilterFactory\",\"catenateNumbers\":\"0\",\"generateNumberParts\":\"1\",\"splitOnCaseChange\":\"0\",\"generateWordParts\":\"1\",\"preserveOriginal\":\"1\",\"catenateAll\":\"0\",\"catenateWords\":\"0\"},{\"class\":\"solr.LowerCaseFilterFactory\"},{\"class\":\"solr.EnglishMinimalStemFilterFactory\"}]}}";
                    // Parsed from the JSON literal so the field type is sent as an object rather
                    // than a quoted string.
                    contentObj["add-field-type"] = JObject.Parse(fieldTypeStr);

                    /* Dynamic field */
                    JObject dynamicFieldObj = new JObject();
                    dynamicFieldObj[SeaConstants.SchemaConsts.name.ToString()] = "*";
                    dynamicFieldObj[SeaConstants.SchemaConsts.type.ToString()] = "cv_text_rev";
                    dynamicFieldObj[SeaConstants.SchemaConsts.docValues.ToString()] = "False";
                    dynamicFieldObj[SeaConstants.SchemaConsts.indexed.ToString()] = "True";
                    dynamicFieldObj[SeaConstants.SchemaConsts.stored.ToString()] = "True";
                    dynamicFieldObj[SeaConstants.SchemaConsts.multiValued.ToString()] = "False";

                    if (exists)
                    {
                        contentObj["replace-dynamic-field"] = dynamicFieldObj;
                    }
                    else
                    {
                        contentObj["add-dynamic-field"] = dynamicFieldObj;
                    }

                    var httpResp = HttpUtil.HttpPostString(new HttpUtil.HttpReq { bodyData = contentObj.ToString(), contentType = "application/json", inputUrl = updateConfigUrl, logReq = true, logResp = true, timeOut = 60000 });

                    if (httpResp.statusCode != HttpStatusCode.OK)
                    {
                        LogUtil.getLogger().DebugLvl(_protFuncName, 1, "Exception happened during post, response [{0}] for request [{1}]",
                            new object[] { httpResp.responseString, contentObj.ToString() });
                    }
                }
            }


            /// <summary>
            /// For each usable view it collects shard locations and the view's cleaned stored
            /// query. It then adds the shard list (unless build-only), the federation's own query
            /// and the per-core data_source filters. Side effects: it resets CollectionNames,
            /// appends to listOfCIServer and refreshes the audit lists.
            /// </summary>
            protected override string getInternalSearchQuery()
            {
                var log = LogUtil.getLogger();

                CollectionNames = new List<String>();
                string response = null;
                var dataSourceconfigs = new HashSet<string>();

                HashSet<string> federatedShards = new HashSet<string>();

                // Keeps one server per cloudID; the first server listed for a cloud wins.
                Dictionary<int, CIServer> seaServers = (SEACommonUtils.getListOfSEAServers() ?? new List<CIServer>()).GroupBy(i => i.cloudID).Select(i => i.First()).ToDictionary(item => item.cloudID, item => item);

                searchAuditInfo.EngineName = new List<string>();
                searchAuditInfo.FederatedDataSources = new List<string>();
                searchAuditInfo.FederatedHandlers = new List<string>();

                var baseIndexURL = @"/solr";
                var datasourceRoute = new DataSourceRoutesHandler();


                foreach (var searchView in this.searchViewGenResp.searchViewList)
                {
                    var searchViewData = SearchHandler.getDBSearchHandlerFromSearchView(searchView.searchview);

                    var cloudId = searchView.datasourceInfo.cloudID;

                    // Views whose handler cannot be converted, or whose cloud has no known server,
                    // are skipped without an error.
                    if ((searchViewData != null) && seaServers.ContainsKey(cloudId))
                    {
                        string additionalColletions;

                        if (isMultiNodeShard)
                        {
                            if (searchView.datasourceInfo.multinodeDSId > 0)
                            {
                                federatedShards.UnionWith(datasourceRoute.GetShardSolrUrls(searchView.datasourceInfo.multinodeDSId));
                                addDataSourceCvCloudFilter(searchView.datasourceInfo.actualCoreName, searchView.datasourceInfo.dataSourceId);
                            }
                            else
                            {
                                var collectionName = CollectionHandler.GetCollectionName(searchView.datasourceInfo);

                                CollectionNames.Add(collectionName);

                                // Cloud mode lists bare collection names. Standalone builds
                                // host[:port]/solr/collection, for example "h:8983/solr/c1", or
                                // "h/solr/c1" when basePort is 0.
                                var baseConfigSolr = isCloudMode ? collectionName :
                                     seaServers[cloudId].hostName +
                                                                                    (seaServers[cloudId].basePort > 0 ? ":" + seaServers[cloudId].basePort
                                                                                    : string.Empty) +
                                                                                    baseIndexURL + "/" + collectionName;


                                federatedShards.Add(baseConfigSolr);

                            }
                        }

                        additionalColletions = getDynamicVariableQuery(searchViewData);

                        additionalColletions = removeDefinedParams(additionalColletions);

                        // A HashSet, so views with identical cleaned queries contribute that text
                        // once.
                        dataSourceconfigs.Add(additionalColletions);

                        if (!searchAuditInfo.FederatedHandlers.Contains(searchView.searchview.searchViewName))
                        {
                            searchAuditInfo.FederatedHandlers.Add(searchView.searchview.searchViewName);
                        }
                        if (!searchAuditInfo.FederatedDataSources.Contains(searchView.searchview.dataSourceName))
                        {
                            searchAuditInfo.FederatedDataSources.Add(searchView.searchview.dataSourceName);
                        }
                        if (!searchAuditInfo.EngineName.Contains(seaServers[cloudId].engineName))
                        {
                            searchAuditInfo.EngineName.Add(seaServers[cloudId].engineName);
                        }

                         
                    }
                }

                response = string.Join("&", dataSourceconfigs);

                if (federatedShards != null && federatedShards.Count > 0)
                {
                    foreach (var uri in federatedShards)
                    {
                        listOfCIServer.Add(new CIServer() { cIServerURL = @"http://" + uri });
                    }
                }
                else
                {
                    listOfCIServer.Add(new CIServer() { cIServerURL = solrCoreUrl });
                }


                log.DebugLvl("DCubeSearch:getInternalSearchQuery", 4, "Qualifying solr server collections: " + DM2WebLib.Utils.StringUtil.ToCommaSepValue(listOfCIServer, (c) => c.cIServerURL));

                if (isMultiNodeShard)
                {
                    if (buildQueryOnly)
                    {
                        log.DebugLvl("DCubeSearch:getInternalSearchQuery", 3, "Build query only mode.. skip shards param into final query.");
                    }
                    else
                    {
                        // Example: shards s1 and s2 give "...&shards=s1,s2" in standalone mode and
                        // "...&collection=s1,s2" in cloud mode. Build-only output leaves the list
                        // out.
                        response = string.Format("{0}&" + (isCloudMode ? "collection" : "shards") + "={1}", response, string.Join(",", federatedShards));
                    }
                }
                
                if (!String.IsNullOrEmpty(federatedQuery))
                {
                    response = string.Format("{0}&{1}", response, federatedQuery);
                }

                var sb = new StringBuilder(response);

                // Per-core filters go last, after the federation query.
                BuildCvCloudFilter(sb);

                return sb.ToString();
            }

            /// <summary>
            /// Example: key "coreA" with data_source:3 and data_source:5 appends
            /// "&amp;cvappend.coreA.fq=(data_source:3 OR
            /// data_source:5)&amp;cvappend.coreA.paramnames=cvappend.coreA.fq".
            /// </summary>
            protected virtual void BuildCvCloudFilter(StringBuilder sBuilder)
            {
                if (cvCloudFilters != null && cvCloudFilters.Any() && sBuilder != null)
                {
                    foreach (var collection in cvCloudFilters)
                    {
                        sBuilder.Append(@"&cvappend." + collection.Key + @".fq=(" + string.Join(" OR ", collection.Value) + @")");
                        sBuilder.Append(@"&cvappend." + collection.Key + @".paramnames=cvappend." + collection.Key + @".fq");
                    }
                }
            }
          
            /// <summary>
            /// Adds one clause per call without checking for duplicates, so the same datasource
            /// added twice appears twice in the OR.
            /// </summary>
            protected virtual void addDataSourceCvCloudFilter(string collectionName, int datasourceId)
            {
                var key = collectionName;
                if (!cvCloudFilters.ContainsKey(key))
                {
                    cvCloudFilters.Add(key, new List<string>());
                }
                cvCloudFilters[key].Add(String.Format("data_source:{0}", datasourceId));
            }

            /// <summary>
            /// Double-checked cache flag keyed by "SEARCH_SHARDS_" plus the core URL. The flag is
            /// read without the lock, then again inside it, so only one thread runs the creation.
            /// The outcome, false included, is cached.
            /// </summary>
            private bool CreateCvEmptyShard()
            {
                bool success = false;

                string solrCoreURL = HttpUtil.CombineUrl(SEACommonUtils.getSolrBaseURL(ciserver.cIServerURL), BASE_COLLECTION);

                success = CacheImpl.GetBoolDef(String.Format("SEARCH_SHARDS_{0}", solrCoreURL), false);

                if (!success)
                {
                    lock (_lockSharedCreate)
                    {
                        success = CacheImpl.GetBoolDef(String.Format("SEARCH_SHARDS_{0}", solrCoreURL), false);

                        if (!success)
                        {
                            success = fedSearchImplObj.CreateCvEmptyShard();

                            CacheImpl.Add(String.Format("SEARCH_SHARDS_{0}", solrCoreURL), success);
                        }
                    }
                }

                return success;
            }
            protected override string getSolrUrl()
            {
                // Also records solrCoreUrl, which getInternalSearchQuery needs as its fallback.
                // doQuery calls this method first for that reason.
                solrCoreUrl = HttpUtil.CombineUrl(SEACommonUtils.getSolrBaseURL(ciserver.cIServerURL), BASE_COLLECTION);

                // Joins base URL, collection and handler, for example
                // ".../cvemptyshard/cvbaseshards". The handler already starts with a slash.
                return string.Format("{0}/{1}{2}",SEACommonUtils.getSolrBaseURL(ciserver.cIServerURL), BASE_COLLECTION, HANDLER_NAME);
            }

            protected override string getRequestQuery()
            {
                // Always joined with "&", even when one side is empty.
                return string.Format("{0}&{1}", getInputQuery(), getInternalSearchQuery());
            }

            protected override bool validate()
            {
                var result = false;
                string _protFuncName = "FederatedSearch:validate";

                // Unlike HandlerSearch, a federated search requires a handler name.
                if (this.viewId <= 0 || string.IsNullOrWhiteSpace(handlerName))
                {
                    error = commonUtils.AddMsgError(10061, String.Format("HanderId or Handlername is not supplied"), _protFuncName);
                    SetStatus(HttpStatusCode.BadRequest);
                    return result;
                }
                if (this.userId <= 0)
                {
                    error = commonUtils.AddMsgError(10551, String.Format("Input userinformation is emtpy"), _protFuncName);
                    SetStatus(HttpStatusCode.Unauthorized);
                    return result;
                }

                SearchHandler sh = new SearchHandler();
                FederatedSearchInfo fedSearchInfo = null;
                searchViewGenResp = sh.GetFederatedSearchViewInfos(this.userId, this.viewId, handlerName, ref federatedQuery, ref fedSearchInfo);

                // A non-OK status from the lookup is copied over, but the checks below still run
                // and may set another status.
                if (sh.HttpStatusCode != HttpStatusCode.OK)
                {
                    SetStatus(sh.HttpStatusCode);
                }

                if (searchViewGenResp == null)
                {
                    error = commonUtils.AddMsgError(10859, String.Format("Couldn't retrieve information for federated info [{0}], handlername [{1}] and user [{2}] ", viewId, handlerName, userId), _protFuncName);
                    SetStatus(HttpStatusCode.Forbidden);
                    return result;
                }

                if (searchViewGenResp.error != null && searchViewGenResp.error.errorCode > 0)
                {
                    error = searchViewGenResp.error;
                    SetStatus(HttpStatusCode.PreconditionFailed);
                    return result;
                }

                if (searchViewGenResp.searchViewList == null || !searchViewGenResp.searchViewList.Any())
                {

                    error = commonUtils.AddMsgError(10859, String.Format("No handlers retrieved for federated info [{0}], handlername [{1}] and user [{2}] ", viewId, handlerName, userId), _protFuncName);
                    SetStatus(HttpStatusCode.Forbidden);
                    return result;
                }

                result = initFederatedSearchImpl(_protFuncName, fedSearchInfo);

                return result;
            }

            /// <summary>
            /// Hook overridden by DynamicFederatedSearch to choose a reachable node. It is called
            /// only in standalone mode.
            /// </summary>
            virtual protected CIServer getSEAServer(int cloudId, int clientId)
            {
                return SEACommonUtils.getSEAServer(cloudId, clientId);
            }

            /// <summary>
            /// Shared final step of both federated validate methods. The first view's datasource
            /// decides cloud and client. Mode, multi-shard flag, server, audit fields, base
            /// collection, handler and creation strategy are all set here. Returns false only when
            /// no server with a positive cloudID is found.
            /// </summary>
            protected bool initFederatedSearchImpl(String caller, FederatedSearchInfo fedSearchInfo)
            {

                int cloudId = searchViewGenResp.searchViewList[0].datasourceInfo.cloudID;
                int clientId = searchViewGenResp.searchViewList[0].datasourceInfo.clientId;

                isCloudMode = AnalyticsEngineImpl.IsCloudMode(cloudId);

                bool initSuccess = false;

                isMultiNodeShard = searchViewGenResp.searchViewList.Count > 1;

                if (!isMultiNodeShard)
                {
                    isMultiNodeShard = searchViewGenResp.searchViewList[0].datasourceInfo.multinodeDSId > 0;
                }

                ciserver = isCloudMode ? AnalyticsEngineImpl.GetLeaderNode(cloudId) : getSEAServer(cloudId, clientId);

                if (ciserver == null || ciserver.cloudID <= 0)
                {
                    error = commonUtils.AddMsgError(10555, String.Format("CIServer not found for cloudid [{0}]", searchViewGenResp.searchViewList[0].datasourceInfo.cloudID), caller);
                    SetStatus(HttpStatusCode.PreconditionFailed);
                    return initSuccess;
                }

                // DynamicFederatedSearch passes null, leaving the audit DataSourceId at 0, so
                // doQuery writes no audit entry for it.
                if (fedSearchInfo != null)
                {
                    searchAuditInfo.HandlerId = fedSearchInfo.federateSearchId;
                    searchAuditInfo.HandlerName = fedSearchInfo.federateSearchName;
                    searchAuditInfo.DataSourceId = fedSearchInfo.dataSourceId;
                    searchAuditInfo.DataSourceName = fedSearchInfo.dataSourceName;
                }

                // A single single-node view is queried on its own core with /cvshardsquery.
                // Multi-shard searches go through the empty base collection, named per internal
                // cloud in cloud mode.
                if (!isMultiNodeShard)
                {
                    var searchViewGenViewInfo = searchViewGenResp.searchViewList.First();

                    HANDLER_NAME = "/cvshardsquery";
                    BASE_COLLECTION = searchViewGenViewInfo.datasourceInfo.actualCoreName;
                }
                else
                {
                    HANDLER_NAME = isCloudMode ? "/cvshardsquery" : "/cvbaseshards";
                    BASE_COLLECTION = isCloudMode ? "cvemptyshard_" + ciserver.internalCloudName : "cvemptyshard"; /* multiple jump servers can have different base collections */
                }

                if (isCloudMode)
                {
                    fedSearchImplObj = new FederatedSearchCloudMode(this);
                }
                else
                {
                    fedSearchImplObj = new FederatedSearchStandAloneMode(this);
                }
                initSuccess = true;
                return initSuccess;
            }
           
            protected override NameValueCollection getAdditionalQueryParam()
            {

                var additionalQueryParam = new NameValueCollection();
                additionalQueryParam.Add("omitHeader", "true");

                if (isMultiNodeShard)
                {
                    // shards.info is requested only when more than one shard can answer.
                    additionalQueryParam.Add("shards.info", "true");
                }

                return additionalQueryParam;
            }
        }


        /// <summary>
        /// Federated search whose views come from entity information supplied through init instead
        /// of a stored federation. It adds entity-based filters and can pick a reachable node for
        /// global searches.
        /// </summary>
        public class DynamicFederatedSearch : FederatedSearch
        {
            DynamicEntityInfo entityInfo = null;
            public DynamicFederatedSearch(DCubeSearchType searchType) : base(searchType) 
            {
                searchAuditInfo.SearchSourceType = SearchSourceType.DatacubeDynamicFederatedHandler.Description();
            }

            /// <summary>
            /// Must be called before PerformSearch. Without it entityInfo stays null and validate
            /// fails with 10061.
            /// </summary>
            public override void init(object info)
            {
                entityInfo = info as DynamicEntityInfo;
                if (entityInfo == null)
                {
                    throw new CustomException(10664, "Unexpected data type for additional input information");
                }
            }

            /// <summary>
            /// Requires an entity type, entity ids and a handler name, then loads the permitted
            /// views. A non-OK lookup status returns false without setting error, so PerformSearch
            /// adds its generic 10857. An empty view list reuses the lookup's own error when it has
            /// one.
            /// </summary>
            protected override bool validate()
            {
                string _protFuncName = "DynamicFederatedSearch:validate";
                var log = LogUtil.getLogger();
                var result = false;
                
                if (entityInfo == null || entityInfo.entityType <= 0 || string.IsNullOrWhiteSpace(entityInfo.entityIds))
                {
                    error = commonUtils.AddMsgError(10061, $"No handlers can be mapped as no entity information found in the input", _protFuncName);
                    SetStatus(HttpStatusCode.Forbidden);
                    return result;
                }

                if (string.IsNullOrEmpty(entityInfo.handlerName))
                {
                    error = commonUtils.AddMsgError(10061, $"Handler name input is missing.", _protFuncName);
                    SetStatus(HttpStatusCode.Forbidden);
                    return result;
                }

                var sh = new SearchHandler();
                searchViewGenResp = sh.GetDynamicFederatedSearchViewInfo(userId, entityInfo);

                if (sh.HttpStatusCode != HttpStatusCode.OK)
                {
                    SetStatus(sh.HttpStatusCode);
                    return result;
                }

                if (searchViewGenResp.searchViewList == null || !searchViewGenResp.searchViewList.Any())
                {
                    error = (searchViewGenResp.error?.errorCode ?? 0) != 0
                        ? searchViewGenResp.error
                        : commonUtils.AddMsgError(10859, $"No Indexing Datasource Id found against permitted entities. Requested dynamic federation entity: {entityInfo.ToString()}", _protFuncName);
                    log.Error(_protFuncName, error.errLogMessage);
                    SetStatus(HttpStatusCode.Forbidden);
                    return result;
                }

                result = initFederatedSearchImpl(_protFuncName, null);

                return result;
            }

            /// <summary>
            /// Needs init first because it runs the full validate before building the internal
            /// query.
            /// </summary>
            public override Error DoGetDefaultSearchQuery(int userId, int handlerId, ref String responseString, ref CustomSearchViewGenericResp searchViewInfo)
            {
                this.userId = userId;
                if ((this.userId <= 0))
                {
                    this.error = commonUtils.AddMsgError(10061, String.Format("HanderId or userId is not supplied"), "DynamicFederatedSearch:validate");
                }
                else if (validate())
                {
                    searchViewInfo = searchViewGenResp;
                    responseString = getInternalSearchQuery();
                }
                return error;
            }
            /// <summary>
            /// Extends the federated query with a filter on FDV2 sharded collection names and, when
            /// requested, an extended file-security filter. An empty security filter throws;
            /// PerformSearch catches the exception and sets its own error and status.
            /// </summary>
            protected override String getInternalSearchQuery()
            {
                var log = LogUtil.getLogger();
                log.DebugLvl("DCubeSearch:getInternalSearchQuery", 4, "About to determine collections/shards info for input federating entity: " + entityInfo?.ToString());

                String response = base.getInternalSearchQuery();

                var cvShardedCollections = new dbSearchHandler().GetAllCollections(CloudSourceType.FDV2.ToString());

                StringBuilder sb = new StringBuilder(response);

                if (CollectionNames != null && CollectionNames.Count > 0)
                {
                    foreach (var col in CollectionNames)
                    {
                        log.DebugLvl("DCubeSearch:getInternalSearchQuery", 10, "Checking if collection [" + col + "] requires additional filter"); 

                        // Collections that appear in the FDV2 list get an IdxViewId:default filter
                        // scoped to that collection through cvappend.
                        if (col != null && cvShardedCollections != null && cvShardedCollections.Contains(col))
                        {
                            /*
                             * This is not a real collection, just a sharding name
                             * Mix handler filter with base collection name, return base url shard
                             * 
                             */

                            sb.Append(@"&cvappend." + col + @".fq=IdxViewId:default");
                            sb.Append(@"&cvappend." + col + @".paramnames=cvappend." + col + @".fq");
                            LogUtil.getLogger().DebugLvl("DCubeSearch:getInternalSearchQuery", 10, "Created additional filter for collection [" + col + "]");
                        }
                        else
                        {
                            LogUtil.getLogger().DebugLvl("DCubeSearch:getInternalSearchQuery", 10, "Collection [" + col + "] do not need additional filter");
                        }
                    }
                }
                else
                {
                    LogUtil.getLogger().DebugLvl("DCubeSearch:getInternalSearchQuery", 2, "No collection info available");
                }


                if (entityInfo.applyExtendedFileSecurityFilter)
                {
                    // Entity types 132 and 188 never get the security filter here.
                    if (entityInfo.entityType == 132 ||
                        entityInfo.entityType == 188)
                    {
                        /* Bug: CVMV02250670, do not permit subclient entity for security filter; include only if explicitly requested */
                        LogUtil.getLogger().DebugLvl("DCubeSearch:getInternalSearchQuery", 2, "Subclient security is not applicable to entity " + entityInfo.entityType);
                    }
                    else
                    {
                        var sfq = getDataCubeSearchHelper(entityInfo).BuildExtendedFileSecurityCriteria(userId, entityInfo.entityIds, entityInfo.entityType);

                        if (!String.IsNullOrEmpty(sfq))
                        {
                            sb.Append(@"&fq=");
                            sb.Append(sfq);
                        }
                        else
                        {
                            commonUtils.AddMsgError(3013, "User does not have permissions on requested entities", "DCubeSearch:getInternalSearchQuery");
                            SetStatus(HttpStatusCode.Forbidden);
                            LogUtil.getLogger().DebugLvl("DCubeSearch:getInternalSearchQuery", 1, String.Format("{0}. Requested dynamic entity info: [{1}]. User # {2}", "User does not have permissions on requested entities", entityInfo.ToString(), userId));
                            throw new Exception("User does not have permissions on requested entities");
                        }
                    }
                }
                return sb.ToString();
            }

            protected override void addDataSourceCvCloudFilter(string collectionName, int datasourceId)
            {
                var logWrapper = LogUtil.getLogger();
                
                if (entityInfo?.entityType == 132)
                {
                    base.addDataSourceCvCloudFilter(collectionName, datasourceId);
                    logWrapper.DebugLvl("DynamicFederatedSearch:addDataSourceCvCloudFilter", 4, $"Adding CV-Cloud datasource # {datasourceId} filter for collection {collectionName}");
                }
                else
                {
                    logWrapper.DebugLvl("DynamicFederatedSearch:addDataSourceCvCloudFilter", 4, $"Skipped addition of CV-Cloud datasource # {datasourceId} filter for collection {collectionName}. Federating entity: {entityInfo?.ToString()}");
                }
            }

            /// <summary>
            /// Builds on the base parameters, so omitHeader and, for multi-shard searches,
            /// shards.info are kept. Global searches add shards.tolerant.
            /// </summary>
            protected override System.Collections.Specialized.NameValueCollection getAdditionalQueryParam()
            {
                var additionalQueryParam = base.getAdditionalQueryParam();
                if (entityInfo.isGlobalSearch)
                {
                    additionalQueryParam.Add("shards.tolerant", "true");
                }

                return additionalQueryParam;
            }

            /// <summary>
            /// For global searches the node is chosen among the views' clouds by reachability and
            /// then resolved through the base lookup with that node's cloud and client. Otherwise,
            /// or when no reachable node is found, the given ids are used.
            /// </summary>
            protected override CIServer getSEAServer(int cloudId, int clientId)
            {
                CIServer ciserver = null;

                if (entityInfo.isGlobalSearch)
                {
                    if (searchViewGenResp?.searchViewList?.Count > 0)
                    {
                        var cloudIds = searchViewGenResp.searchViewList.Select(d => d.datasourceInfo.cloudID).ToList();
                        ciserver = AnalyticsEngineImpl.GetReachableNode(cloudIds);
                    }
                }

                if (ciserver == null)
                {
                    ciserver = base.getSEAServer(cloudId, clientId);
                }
                else
                {
                    ciserver = base.getSEAServer(ciserver.cloudID, ciserver.clientId);
                }

                return ciserver;
            }
            
        }


        /// <summary>
        /// Report search over datasources returned by a report-entity lookup. A single server is
        /// queried directly; several are combined through a shards parameter sent to the first
        /// server's core.
        /// </summary>
        public class ReportSearch : BaseSearch
        {
            ReportSearchEntityInfo entityInfo;
            /// <summary>
            /// Set to an empty list by init and replaced by validate with the lookup result.
            /// </summary>
            List<CIServer> ciservers;

            public ReportSearch(DCubeSearchType searchType) : base(searchType) 
            {
                searchAuditInfo.SearchSourceType = SearchSourceType.DatacubeReportSearch.Description();
            }

            protected override List<int> getDatasourceIds()
            {
                return ciservers.Select(d => d.dataSourceId).ToList();
            }

            public override Error DoGetDefaultSearchQuery(int userId, int handlerId, ref string responseString, ref CustomSearchViewGenericResp searchViewInfo)
            {
                // Report searches have no default query, so this always throws.
                throw new NotSupportedException("Default search query is not supported for report search");
            }

            /// <summary>
            /// Must run before any other step, because later methods read entityInfo and ciservers.
            /// </summary>
            public override void init(Object info)
            {
                entityInfo = info as ReportSearchEntityInfo;
                ciservers = new List<CIServer>();
                if (entityInfo == null)
                {
                    throw new CustomException(10664, "Unexpected data type for additional input information");
                }
            }
            protected override NameValueCollection getAdditionalQueryParam()
            {
                return new NameValueCollection() { { "omitHeader", "true" } };
            }

            /// <summary>
            /// Uses the first collection of each server. With URL u and collection r1, the entry is
            /// u combined with "/solr/" and then r1. Servers without collections or with an empty
            /// URL or name are skipped. Returns an empty string when nothing qualifies.
            /// </summary>
            override protected String getInternalSearchQuery()
            {
                var dataSources = new List<string>();
                foreach (var ciserver in ciservers)
                {
                    if (ciserver.collections.Count > 0)
                    {
                        var collectionName = ciserver.collections[0];
                        var url = ciserver.cIServerURL;

                        if (collectionName.Length > 0 && url.Length > 0)
                        {
                            var indexURL = HttpUtil.CombineUrl(url, "/solr/");
                            dataSources.Add(HttpUtil.CombineUrl(indexURL, collectionName));
                        }
                    }
                }

                var response = string.Empty;
                if (dataSources.Count > 0)
                {
                    response = string.Format("shards={0}", string.Join(",", dataSources));
                }

                return response;
            }

            protected override String getRequestQuery()
            {

                string response = string.Empty;
                // With exactly one server the input query is sent alone, because the URL already
                // names that server's core.
                if (ciservers.Count == 1)
                {
                    response = string.Format("{0}", getInputQuery());
                }
                else
                {
                    response = string.Format("{0}&{1}", getInputQuery(), getInternalSearchQuery());
                }
                return response;
            }

            protected override String getSolrUrl()
            {
                var url = string.Empty;

                // Only the Default, ComplianceAudit and DownloadCenter report types get a URL,
                // built from the first server as url/solr/collection/cvshardsquery. Other types
                // return empty, which doQuery reports as error 10664.
                if (entityInfo.reportSearchType == ReportType.Default || entityInfo.reportSearchType == ReportType.ComplianceAudit || entityInfo.reportSearchType == ReportType.DownloadCenter)
                {
                    var ciserver = ciservers[0];

                    if (ciserver.cIServerURL.Length > 0 && ciserver.collections.Count > 0)
                    {
                        var collectionName = ciserver.collections[0];
                        
                        var ciurl = ciservers[0].cIServerURL;
                        url = string.Format("{0}/solr/{1}/{2}", ciurl, collectionName, "cvshardsquery");
                    }
                }
                return url;
            }
            protected override bool validate()
            {
                bool result = false;
                string _protFuncName = "ReportSearch:validate";

                if (this.userId <= 0)
                {
                    error = commonUtils.AddMsgError(10551, String.Format("Input user information is empty"), _protFuncName);
                    SetStatus(HttpStatusCode.Unauthorized);
                    return result;
                }

                dbSearchHandler dbSearch = new dbSearchHandler();

                List<int> moduleTypes = null;
                // Module type lists are chosen by report type. Any other type passes null to the
                // lookup.
                if (entityInfo.reportSearchType == ReportType.Default || entityInfo.reportSearchType == ReportType.ComplianceAudit)
                {
                    moduleTypes = new List<int>() { 2 };
                }
                else if (entityInfo.reportSearchType == ReportType.DownloadCenter)
                {
                    moduleTypes = new List<int>() { 41 };
                }

                int errorcode = 0;
                string errMsg = string.Empty;

                ciservers = dbSearch.GetReportSearchEntities(userId, moduleTypes, CvEntitiesMsg.EntityType.DS_SIMPLE_DS, entityInfo.reportSearchType.ToString(), entityInfo.entityId, entityInfo.nodeclientId, ref errorcode, ref errMsg);

                // Succeeds only with at least one server and no error code. An empty result
                // without a code becomes 1003.
                if (ciservers != null && ciservers.Count > 0 && errorcode == 0)
                {
                    result = true;
                }
                else if (errorcode == 0)
                {
                    error = commonUtils.AddMsgError(1003, "Unkown Exception", _protFuncName);
                    SetStatus(HttpStatusCode.InternalServerError);
                }
                else
                {
                    error = commonUtils.AddMsgError(errorcode, errMsg, _protFuncName);
                    SetStatus(HttpStatusCode.InternalServerError);
                }

                return result;
            }

            
        }
        #region enums

        /// <summary>
        /// Values 5 and 6 have no case in getInstance, so requesting them throws there.
        /// </summary>
        public enum DCubeSearchType
        {
            None = 0,
            Handler = 1,
            Federated = 2,
            DynamicFederated = 3,
            ReportSearch = 4,
            csvExportByCoreAndViewList = 5,
            csvExportByViewList = 6
        }
        #endregion
    }
}
