/*
 * Manages stored search views: plain views, report views, query handlers and federated handlers.
 * All of them are rows read and written through dbSearchHandler, and a status type tells them
 * apart. Saving a handler turns its parameter dictionaries and raw query strings into one prefixed
 * query string, wraps it as JSON together with the caller's input, and stores it in the view's
 * viewInfo. Reads run the other way, through getData or getDataWithCoreInfo, then
 * convertDtToSearchView and getSearchHandlerInfoFromSearchView. Federated handlers store a list of
 * handler ids plus their own query, and each id is checked for access and cloud placement before
 * saving. Several reads go through a per-user cache region named UserId<n>, and the save paths
 * remove matching entries, while the shared PredefinedParams and IgnoreParams tables decide which
 * parameters are copied, duplicated or dropped.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using com.pelvevel.biz.sea.DCubeDataContract;
using com.pelvevel.biz.common;
using com.pelvevel.biz.http;
using DM2ContentIndexingMsg;
using DM2WebDB.sea;
using DM2WebLib;
using DM2Cache = DM2WebLib.DM2Cache;
using Newtonsoft.Json;
using System.Web;
using System.Text;
using System.Net;
using DM2WebLib.Utils;
using com.pelvevel.biz.sea.customobjects;

namespace com.pelvevel.biz.sea
{
    /// <summary>
    /// This class allows the caller to 
    /// a. CRUD operation on search views(default or custom) which are SolR handlers
    /// b. Define search queries (using the json)
    /// </summary>
    public class SearchHandler : HttpBaseModule
    {
        // Handler parameter names; the member names are the keys sent to the index server.
        public static class HandlerParams
        {
            /// <summary>
            /// Only the member names matter: each name is the literal key it stands for, so
            /// renaming a member changes the key.
            /// </summary>
            public enum DefaultParameters
            {
                /// <summary>
                /// q is the query key; the default handlers built below store it with the value *:*
                /// in their defaults section.
                /// </summary>
                q,
                /// <summary>
                /// wt is the key the default handlers store as json in their defaults section.
                /// </summary>
                wt,
                /// <summary>
                /// fl is the key CreateDefaultHandlerObject pins in the invariants section for file
                /// system data sources.
                /// </summary>
                fl
            }
        }

        // The handler and report-view lists as the other callers ask them: those of the data source (or the one handler), from the start.
        public SearchHandlerInfoResp GetHandlers(int userId, int datasourceId, int handlerId = 0) => GetHandlers(userId, datasourceId, handlerId, 0, 0);

        /// <summary>
        /// Report-view counterpart of the short GetHandlers. Report view id 0, start offset 0 and
        /// batch count 0 go straight to the full overload, which reads with status type Report.
        /// </summary>
        public SESearchViewGenericResp GetReportsViews(int userId, int datasourceId) => GetReportsViews(userId, datasourceId, 0, 0, 0);

        /// <summary>The query of a view, its text and view as out arguments (generic only to stand beside the ref form).</summary>
        public Error getSearchQuery<T>(T userId, int handlerId, DCubeSearch.DCubeSearchType searchType, object dataObject,
            out String queryString, out global::com.pelvevel.biz.sea.customobjects.CustomSearchViewGenericResp searchViewInfo)
        {
            // Both out values are cleared first, so they are assigned even if the ref overload
            // never writes them. Convert.ToInt32 accepts any T it can convert, such as an int, a
            // numeric string like "42" or a long within int range; any other value throws before a
            // query is built.
            queryString = string.Empty;
            searchViewInfo = null;
            // The ref overload picks a DCubeSearch implementation by searchType and lets it fill
            // queryString and searchViewInfo; its Error is returned unchanged.
            return getSearchQuery(Convert.ToInt32(userId), handlerId, searchType, dataObject, ref queryString, ref searchViewInfo);
        }

        /// <summary>
        /// This method will fetch the search views associated for a datasource
        /// </summary>
        /// <param name="userId">userid</param>
        /// <param name="datasourceId">datasource Id</param>
        /// <param name="searchViewId">searchviewid</param>
        /// <param name="startOffset">startoffset</param>
        /// <param name="batchCount">Batch count</param>
        /// <param name="permissionId">Permission Ids</param>
        /// <returns>Search view generic response.</returns>
        public SESearchViewGenericResp GetSearchViews(int userId, int datasourceId, int searchViewId,
            int startOffset, int batchCount, int permissionId = 0)

        {
            // Plain search views are read with status type View. The same getData path serves
            // handlers (Search), reports (Report) and federated handlers (Federated), and only the
            // status type keeps these kinds apart in the table.
            return getData(userId, datasourceId, dbSearchHandler.SESearchViewStatusTypes.View, searchViewId, 
                startOffset, batchCount, permissionId);
        }

        /// <summary>
        /// This method will update search view
        /// </summary>
        /// <param name="userId">userid</param>
        /// <param name="req">search view object which need to be updated</param>
        /// <returns>Search view generic response.</returns>
        public SESearchViewGenericResp UpdateSearchView(int userId, SESearchView req)
        {
            string function = "SearchViewHandler:UpdateSearchView";

            // resp is created before the try so the catch block below always has an object to
            // attach an error to. An early return on failed validation leaves searchViewList
            // unset.
            SESearchViewGenericResp resp = new SESearchViewGenericResp();
            try
            {
                // Checks run in a fixed order and stop at the first failure: missing request, user
                // id not above 0, data source id not above 0, blank name, then blank viewInfo.
                // Only one error is reported, so a request with several problems shows the first
                // one in that order.
                if (req == null)
                {
                    resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_COMMON_INVALID_INPUT,
                        string.Format("Input request is empty"), function);

                    return resp;
                }

                if (userId <= 0)
                {
                    resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_COMMON_INVALID_USER,
                        string.Format("Invalid userinformation., userid [{0}]", userId), function);

                    return resp;
                }

                if (req.dataSourceId <= 0)
                {
                    resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEACH_VIEW_NO_VALID_DATASOURCE_ID_PROVIDED,
                        string.Format("Invalid datasourceid provided., Id [{0}]", req.dataSourceId),
                        function);
                    return resp;
                }

                if (string.IsNullOrWhiteSpace(req.searchViewName))
                {
                    resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEACH_VIEW_NAME_IS_INVALID,
                        string.Format("Empty search view name provided."), function);

                    return resp;
                }

                if (string.IsNullOrWhiteSpace(req.viewInfo))
                {
                    resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEACH_VIEW_INFO_IS_INVALID,
                        string.Format("Empty search view information provided."), function);

                    return resp;
                }

            
                // update repeats the null and user checks and then writes the row with status type
                // View. Its response, including any database error it carries, replaces resp as a
                // whole.
                resp = update(userId, dbSearchHandler.SESearchViewStatusTypes.View, req);
            }
            catch (System.Exception ex)
            {
                // No exception escapes this method: the message becomes an uncategorized error on
                // resp, and the full exception goes to the log through logException.
                resp.error = utils.AddMsgError((int) SEAErrCode.SEA_ERR_UNCATEGORIZED,
                        ex.Message, function);
                DM2WebLib.Utils.LogUtil.getLogger().logException(function, ex);
            }

            return resp;
        }

        /// <summary>
        /// Get pre-defined search parameters.
        /// </summary>
        /// <returns></returns>
        public SearchParams GetSearchParams()
        {
            // Returns the one shared SearchParams instance that PredefinedParams builds in its
            // static constructor. Every caller gets the same object, so changing its dictionary
            // changes what getParam returns for all later handler saves.
            return PredefinedParams.getSearchParams();
        }

        /// <summary>
        /// Method to save the handler information. Creates a new handler when the handler id is 0, otherwise updates the existing handler
        /// when the user has edit permission on it. Input request file should contain the search json which will be used by SearchManager for converting
        /// to query as a string. This method will validate some of the params that are already supported. User can extend/override behavior by providing two additional sections
        /// invariant, appends and default. Invariant will restrict any modification from SolR side as well from SearchHandler i.e, false proof. Defaults: Will allow overriding by user
        /// calling GetSearchViews and preserve the defaults.
        /// </summary>
        /// <param name="userId">logged in user id</param>
        /// <param name="handler">Handler infromation. Refer SearchHandlerInfo contract for more details</param>
        /// <returns>Response. In case of failure error object will be populated. In case of success result will contain the saved handler</returns>
        public SearchHandlerInfoResp saveHandlerInfo(int userId, SearchHandlerInfo handler)
        {
            string function = "SearchViewHandler:saveHandlerInfo";

            SearchHandlerInfoResp resp = new SearchHandlerInfoResp();

            try
            {
                // datasource is set only on the create path and customHandler only on the edit
                // path; the audit label below uses whichever one is present. collectionName is
                // filled as a side effect inside the permission checks, and it must be non-empty
                // before any prefixed parameter key can be built.
                DataSourceInfo datasource = null;
                DM2ContentIndexingMsg.Error error = null;
                DM2WebDB.dmSecurity security = new DM2WebDB.dmSecurity();
                string collectionName = string.Empty;
                CustomSearchViewObj customHandler = null;
                
                // A null handler only records an error. The method then falls through to the final
                // return without setting any HTTP status.
                if (handler == null)
                {
                    resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_COMMON_INVALID_INPUT, string.Format("Input request is empty"), function);
                }
                else
                {
                    // Edit path. A non-zero handler id needs edit permission on that search view
                    // entity. The handler is then read back together with its data source row so
                    // the collection name can be found. Without a collection name the prefixed
                    // keys cannot be formed, so that case is also answered with Forbidden.
                    if (handler.handlerId != 0 && security.CheckPermissionOnEntity(userId, (int)CvPredefinedPermissions.CV_PERMISSION_EDIT, 
                        CvEntitiesMsg.EntityType.searchViewEntityType, handler.handlerId))
                    {
                        // error is passed by ref so that a database or lookup error from
                        // GetHandlersWithDataSourceInfo can be returned to the caller instead of
                        // the generic permission-denied message.
                        var cHandler = GetHandlersWithDataSourceInfo(userId, handler.handlerId, ref error);
                        customHandler = cHandler;
                        if (cHandler == null || customHandler == null || 
                            string.IsNullOrEmpty(collectionName = CollectionHandler.GetCollectionName(customHandler.datasourceInfo)))
                        {
                            // A real lookup error wins. Otherwise the failure is reported as edit
                            // permission denied, because the lookup returns nothing both for a
                            // missing view and for one the user cannot see.
                            if (error != null && error.errorCode > 0)
                            {
                                resp.error = error;
                            }
                            else
                            {
                                resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEARCH_VIEW_EDIT_PERMISSION_DENIED, 
                                    string.Format("Edit handler permission denied for the logged in user"), function);
                            }
                            SetStatus(System.Net.HttpStatusCode.Forbidden);
                            return resp;
                        }
                    }
                    else
                    {
                        // Create path. Handler id 0 skips the entity permission check and relies
                        // on GetDataSourceInfo for this user. A data source that comes back null,
                        // with id 0, or with no collection name is refused with Forbidden.
                        if (handler.handlerId == 0)
                        {
                            var ds = new DatasourceHandler();
                            var dsInfo = ds.GetDataSourceInfo(userId, handler.dataSourceId, ref error);
                            datasource = dsInfo;
                            if (dsInfo == null || datasource.dataSourceId == 0 || 
                                string.IsNullOrEmpty(collectionName = CollectionHandler.GetCollectionName(datasource)))
                            {
                                if (error != null && error.errorCode > 0)
                                {
                                    resp.error = error;
                                }
                                else
                                {
                                    resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEARCH_VIEW_EDIT_PERMISSION_DENIED,
                                        string.Format("Create handler Permission denied for the logged in user"), function);
                                }
                                SetStatus(System.Net.HttpStatusCode.Forbidden);
                                return resp;
                            }
                        }
                        else
                        {
                            // A non-zero handler id without edit permission ends here with
                            // Forbidden, before any field of the request is validated.
                            resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEARCH_VIEW_EDIT_PERMISSION_DENIED,
                                string.Format("Edit handler permission denied for the logged in user"), function);
                            SetStatus(System.Net.HttpStatusCode.Forbidden);
                            return resp;
                        }
                    }
                    

                    // Name and handlerInfo are checked only after permission. An unauthorised
                    // caller with an otherwise empty request therefore gets Forbidden rather than
                    // BadRequest.
                    if (string.IsNullOrWhiteSpace(handler.handlerName))
                    {
                        resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEARCH_VIEW_INVALID_HANDLER_NAME, 
                            string.Format("Handler name cannot be empty"), function);
                        SetStatus(HttpStatusCode.BadRequest);
                        return resp;
                    }

                    if (handler.handlerInfo == null)
                    {
                        resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEARCH_VIEW_INVALID_HANDLER_INFO,
                            string.Format("Handler info cannot be empty"), function);
                        SetStatus(HttpStatusCode.BadRequest);
                        return resp;
                    }

                    // Audit label: the create path's data source name, else the edited handler's
                    // data source name, else a fallback. For a request with dataSourceId 12 the
                    // fallback is DataSourceId#12.
                    string auditedDatasourceName = datasource != null ? datasource.dataSourceName :
                         customHandler != null && customHandler.datasourceInfo != null ? customHandler.datasourceInfo.dataSourceName :
                         "DataSourceId#" + handler.dataSourceId.ToString();
                    
                    // The audit entry is written before the query string is built and before the
                    // save, so it is recorded even when the later update fails.
                    DCubeAudit dcube = new DCubeAudit();
                    dcube.UpdateHandler(userId, auditedDatasourceName, handler);

                    // queryDict is a list of key and value-list pairs rather than a dictionary, so
                    // one key may appear more than once, for example a flat facet.field beside its
                    // prefixed copy.
                    List<KeyValuePair<string, List<string>>> queryDict = new List<KeyValuePair<string, List<string>>>();

                    // finalKey keeps a literal {0} placeholder for the section prefix. With
                    // collection name docs it becomes "{0}docs", and formatting that with
                    // "cvappend." gives "cvappend.docs". Each parameter key is later built from
                    // it, for example cvappend.docs.fq.
                    string finalKey = string.Format("{0}{1}", "{0}", collectionName);
                    // func is only a label for the helpers' log lines; the first section that is
                    // present fills its placeholder.
                    string func = "populateSearchParam:{0}";

                    string appendPrefix = "";
                    string newFinalKey = "";

                    // Dictionary sections are added in a fixed order: appends, invariants, then
                    // defaults. Each one writes its own <prefix><collection>.paramnames entry
                    // listing the keys it added.
                    if (handler.handlerInfo.appendParams != null)
                    {
                        appendPrefix = "cvappend.";
                        newFinalKey = string.Format(finalKey, appendPrefix);
                        func = string.Format(func, appendPrefix);
                        populateSearchParam(func, handler.handlerInfo.appendParams, newFinalKey, queryDict,
                            true, handler.handlerInfo.alwaysDecode);
                    }
                    if (handler.handlerInfo.invariantParams != null)
                    {
                        appendPrefix = "cvinvariant.";
                        newFinalKey = string.Format(finalKey, appendPrefix);
                        func = string.Format(func, appendPrefix);
                        populateSearchParam(func, handler.handlerInfo.invariantParams, newFinalKey, queryDict,
                            true, handler.handlerInfo.alwaysDecode);
                    }
                    if (handler.handlerInfo.defaultParams != null)
                    {
                        appendPrefix = "cvdefaults.";
                        newFinalKey = string.Format(finalKey, appendPrefix);
                        func = string.Format(func, appendPrefix);
                        populateSearchParam(func, handler.handlerInfo.defaultParams, newFinalKey,
                            queryDict, true, handler.handlerInfo.alwaysDecode);
                    }
                    // The raw string sections reuse the same three prefixes in the same order.
                    // PopulateRawSearchParam therefore merges its key names into a paramnames
                    // entry already written by the dictionary section with that prefix, instead of
                    // adding a second entry.
                    func = "PopulateRawSearchParam:{0}";
                    if (handler.handlerInfo.rawAppendParams != null)
                    {
                        appendPrefix = "cvappend.";
                        newFinalKey = string.Format(finalKey, appendPrefix);
                        func = string.Format(func, appendPrefix);
                        PopulateRawSearchParam(func, handler.handlerInfo.rawAppendParams, newFinalKey, queryDict,
                            true, handler.handlerInfo.alwaysDecode);
                    }
                    if (handler.handlerInfo.rawInvariantParams != null)
                    {
                        appendPrefix = "cvinvariant.";
                        newFinalKey = string.Format(finalKey, appendPrefix);
                        func = string.Format(func, appendPrefix);
                        PopulateRawSearchParam(func, handler.handlerInfo.rawInvariantParams, newFinalKey, queryDict,
                            true, handler.handlerInfo.alwaysDecode);
                    }
                    if (handler.handlerInfo.rawDefaultParams != null)
                    {
                        appendPrefix = "cvdefaults.";
                        newFinalKey = string.Format(finalKey, appendPrefix);
                        func = string.Format(func, appendPrefix);
                        PopulateRawSearchParam(func, handler.handlerInfo.rawDefaultParams, newFinalKey, queryDict,
                            true, handler.handlerInfo.alwaysDecode);
                    }
                    if(resp.error == null || resp.error.errorCode == 0)
                    {
                        // The whole list becomes a single query string. Later searches read this
                        // string from the stored view, not the dictionaries.
                        string searchquery = HttpUtil.ToQueryStringUrlPathEncoding(queryDict);
                        // Only the dynamic variables that occur in the query are kept, compared
                        // without regard to case. When alwaysDecode is set, the plain variable
                        // text is looked for; otherwise its HttpUtility.UrlEncode form is looked
                        // for.
                        var dynamicVariables = DynamicVariableConsts.GetDynamicVariable();

                        dynamicVariables = dynamicVariables.Where(a => searchquery.IndexOf(handler.handlerInfo.alwaysDecode ? a :HttpUtility.UrlEncode(a), System.StringComparison.OrdinalIgnoreCase) >= 0).Select(a => a).ToList<string>();

                        LogUtil.getLogger().DebugLvl(function, 2, "Search query [{0}] for handler [{1}]", searchquery, handler.handlerName);

                        // viewInfo holds JSON with three parts: the built query, the caller's
                        // HandlerInfo exactly as sent, and the dynamic variables found.
                        // getSearchHandlerInfoFromSearchView later returns inputHandler from this
                        // JSON, so callers read back what they saved.
                        string dbValue = JsonConvert.SerializeObject(new DBSearchHandler() { query = searchquery, inputHandler = handler.handlerInfo, dynamicVariable = dynamicVariables });


                        // The handler id maps to the view id, and the attribute is copied
                        // unchanged. The built JSON becomes viewInfo.
                        SESearchView viewObj = getSearchViewFromSearchHandler(handler, dbValue);

                        // Handlers are written with status type Search. update returns the rows
                        // the database sends back after the write.
                        SESearchViewGenericResp viewResponse = update(userId, dbSearchHandler.SESearchViewStatusTypes.Search, viewObj);

                        // Every failure below answers 500: no response at all, a database error,
                        // no row returned, or a row that fails conversion.
                        if (viewResponse == null)
                        {
                            resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEARCH_VIEW_DEFAULT_HANDLER_RESP_NULL,
                            string.Format("Null response retrieved while saving handler [{0}]", viewObj.searchViewName), function);
                            SetStatus(HttpStatusCode.InternalServerError);
                        }
                        else if (viewResponse.error != null && viewResponse.error.errorCode > 0)
                        {
                            resp.error = viewResponse.error;
                            SetStatus(HttpStatusCode.InternalServerError);
                        }
                        else if (viewResponse.searchViewList == null || !viewResponse.searchViewList.Any())
                        {
                            resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEARCH_VIEW_DEFAULT_HANDLER_RESP_NULL,
                                        string.Format("No response retrieved while saving handler [{0}] for datasource [{1}]",
                                       viewObj.searchViewName, viewObj.dataSourceId), function);
                            SetStatus(HttpStatusCode.InternalServerError);
                        }
                        else
                        {
                            // The saved row is converted with SEDST_UNKNOWN, so no data source
                            // type filter applies. A null result therefore means the row came back
                            // with a status other than 1.
                            SearchHandlerInfo searchHandlerInfo = getSearchHandlerInfoFromSearchView(viewResponse.searchViewList[0], SEDSType.SEDST_UNKNOWN);
                            if (searchHandlerInfo == null)
                            {
                                resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEARCH_VIEW_DEFAULT_HANDLER_RESP_NULL,
                                        string.Format("FAiled to convert response from searchview to handler info for [{0}] and datasource [{1}]",
                                       viewObj.searchViewName, viewObj.dataSourceId), function);
                                SetStatus(HttpStatusCode.InternalServerError);
                            }
                            else
                            {
                                resp.handlerInfos = new List<SearchHandlerInfo>();
                                resp.handlerInfos.Add(searchHandlerInfo);
                                LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.VERBOSE, "Handler Info saved successfully. Id [{0}], name [{1}]", searchHandlerInfo.handlerId, searchHandlerInfo.handlerName);
                                // The cached copy is removed only after a successful save, and
                                // only in this user's region. It is keyed by the id read back from
                                // the database, so a newly created handler's id is used too.
                                RemoveHandlerFromCache(userId, searchHandlerInfo.handlerId);
                            }
                        }
                    }
                    else
                    {
                        LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.VERBOSE, "Search query will not be populated due to error [{0}]", resp.error.errLogMessage);
                        SetStatus(HttpStatusCode.InternalServerError);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // An exception anywhere after the permission checks becomes an uncategorized error
                // with status 500. An audit entry that was already written stays.
                resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_UNCATEGORIZED,
                    ex.Message, function);
                DM2WebLib.Utils.LogUtil.getLogger().logException(function, ex);
                SetStatus(HttpStatusCode.InternalServerError);
            }
           
            return resp;
        }

        /// <summary>
        /// Copies one dictionary section into searchParams. Each usable key becomes
        /// &lt;prefixKey&gt;.&lt;key&gt;; for example, prefixKey cvappend.docs and key fq give
        /// cvappend.docs.fq. Values are URL-decoded first when alwaysDecode is set. After the loop,
        /// one entry &lt;prefixKey&gt;.paramnames lists the built keys joined with commas, such as
        /// "cvappend.docs.fq,cvappend.docs.rows".
        /// </summary>
        private void populateSearchParam(string function, Dictionary<string, List<string>> inputParams, 
            string prefixKey, List<KeyValuePair<string, List<string>>> searchParams, bool enableSpecialHandle,
            bool alwaysDecode)
        {
            if (inputParams != null)
            {
                List<string> paramNames = new List<string>();

                foreach (var pItem in inputParams)
                {
                    // Blank keys and null or empty value lists are logged and skipped rather than
                    // producing an empty parameter.
                    if (string.IsNullOrWhiteSpace(pItem.Key) || pItem.Value == null || !pItem.Value.Any())
                    {
                        LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.VERBOSE, "Empty key/value provided in invariants. Key [{0}]", pItem.Key ?? string.Empty);
                        continue;
                    }

                    // Keys that begin with an ignored prefix, such as cvappend. or shard., are
                    // dropped. A key that already carries one of the section prefixes therefore
                    // cannot be placed inside a section.
                    if (IgnoreParams.isIgnoreParamExists(pItem.Key))
                    {
                        LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.VERBOSE, "Param [{0}] part of ignore list, so ignored", pItem.Key);
                        continue;
                    }

                    string finalKey = string.Format("{0}.{1}", prefixKey, pItem.Key);

                    paramNames.Add(finalKey);

                    List<string> valueList = new List<string>();

                    // Values go into a new list, so decoding never changes the caller's
                    // dictionary.
                    foreach(var pValue in pItem.Value)
                    {
                        var pValueNew = alwaysDecode ? HttpUtility.UrlDecode(pValue) : pValue;
                        valueList.Add(pValueNew);
                    }

                    searchParams.Add(new KeyValuePair<string,List<string>> (finalKey, valueList));


                    // Parameters flagged AddAsFlatValue are also added under their bare name with
                    // the same list object, e.g. facet.field=type beside
                    // cvappend.docs.facet.field=type. facet.field is the only flagged entry in the
                    // search table. getParam reads only that table, so the federated table's flags
                    // have no effect here.
                    if (enableSpecialHandle)
                    {
                        var param = SearchHandler.PredefinedParams.getParam(pItem.Key);

                        if (param != null && (param.attribute & SearchHandler.PredefinedParams.Attribute.AddAsFlatValue) > 0)
                        {
                            searchParams.Add(new KeyValuePair<string, List<string>>(param.paramName, valueList));
                        }                      
                    }
                }

                // paramnames is added only when at least one key survived, and here it is always
                // appended as a new pair. Merging into an existing pair happens only in
                // PopulateRawSearchParam.
                if (paramNames.Any())
                {
                    string paramNameDefaultsKey = string.Format("{0}.paramnames", prefixKey);
                    searchParams.Add(new KeyValuePair<string, List<string>>(paramNameDefaultsKey, new List<string> { string.Join(",", paramNames.ToArray()) }));
                }
            }
        }

        /// <summary>
        /// Copies raw query strings into searchParams. Each string is optionally URL-decoded and
        /// parsed with HttpUtility.ParseQueryString, and each key becomes
        /// &lt;prefixKey&gt;.&lt;key&gt; with all its values. For example, "hl=on&amp;hl.fl=title"
        /// with prefix cvdefaults.docs yields cvdefaults.docs.hl and cvdefaults.docs.hl.fl.
        /// </summary>
        private void PopulateRawSearchParam(string function, List<string> rawParams,
            string prefixKey, List<KeyValuePair<string, List<string>>> searchParams, bool enableSpecialHandle,
            bool alwaysDecode)
        {
            if (rawParams != null)
            {
                List<string> paramNames = new List<string>();

                foreach (var pItem in rawParams)
                {
                    // Blank entries in the raw list are logged and skipped.
                    if (string.IsNullOrWhiteSpace(pItem))
                    {
                        LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.VERBOSE, "Empty raw param");
                        continue;
                    }

                    string rawParam = pItem;

                    // With alwaysDecode the string is decoded here, and ParseQueryString decodes
                    // it once more. A value is therefore decoded twice: %2541 first becomes %41
                    // and then A.
                    if (alwaysDecode)
                    {
                        rawParam = HttpUtility.UrlDecode(pItem);
                    }

                    // ParseQueryString splits on & and =, URL-decodes names and values, and
                    // collects repeated names under one key with several values.
                    NameValueCollection qCollection = HttpUtility.ParseQueryString(rawParam);

                    if(qCollection == null || qCollection.Count <= 0)
                    {
                        continue;
                    }

                    // AllKeys can hold a null key for a segment without =, such as "debug".
                    // isIgnoreParamExists does not ignore null, and string.Format turns that key
                    // into "<prefixKey>." with an empty name.
                    foreach(var key in qCollection.AllKeys)
                    {
                        if (IgnoreParams.isIgnoreParamExists(key))
                        {
                            LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.VERBOSE, "Param [{0}] part of ignore list, so ignored", key);
                            continue;
                        }

                        // Parsing has already turned any bare + into a space, so a + left in a
                        // value came from %2B in the text. It is written back as %2b so that
                        // decoding the stored query later yields + again instead of a space.
                        string[] rValues = qCollection.GetValues(key);

                        for (int index = 0; index < rValues.Length; index++)
                        {
                            if (rValues[index].Contains("+"))
                            {
                                rValues[index] = rValues[index].Replace("+", HttpUtility.UrlEncode("+"));
                            }                           
                        }

                        // Raw keys get the same <prefixKey>.<key> form as dictionary keys, so both
                        // kinds of entry are read the same way from the stored query.
                        string finalKey = string.Format("{0}.{1}", prefixKey, key);

                        paramNames.Add(finalKey);

                        searchParams.Add(new KeyValuePair<string, List<string>>(finalKey, rValues.ToList()));

                        if (enableSpecialHandle)
                        {
                            var param = SearchHandler.PredefinedParams.getParam(key);

                            if (param != null && (param.attribute & SearchHandler.PredefinedParams.Attribute.AddAsFlatValue) > 0)
                            {
                                searchParams.Add(new KeyValuePair<string, List<string>>(param.paramName, rValues.ToList()));
                            }

                        }
                    }
                }

                // When a dictionary section with the same prefix already wrote
                // <prefixKey>.paramnames, the names are merged into that pair. searchParams cannot
                // be empty at this point because keys were just added, so DefaultIfEmpty adds
                // nothing here, and a missing pair shows up as default(KeyValuePair) with a null
                // Key.
                if (paramNames.Any())
                {
                    string paramNameDefaultsKey = string.Format("{0}.paramnames", prefixKey);

                    var existingKv = searchParams.DefaultIfEmpty(new KeyValuePair<string, List<string>>(paramNameDefaultsKey, new List<string>())).FirstOrDefault(item => item.Key.Equals(paramNameDefaultsKey));

                    if(existingKv.Key == null)
                    {
                        List<string> pnamesvaluelist = new List<string>();
                        pnamesvaluelist.Add(string.Join(",",paramNames));

                        searchParams.Add(new KeyValuePair<string, List<string>>(paramNameDefaultsKey, pnamesvaluelist));
                    }
                    else
                    {
                        // The pair is a struct copy, but its Value is the same list object as the
                        // stored one, so writing Value[0] updates the entry inside searchParams.
                        // Union keeps order and drops repeats, new names first: raw
                        // cvappend.docs.sort with existing cvappend.docs.fq gives
                        // "cvappend.docs.sort,cvappend.docs.fq".
                        if(existingKv.Value != null && existingKv.Value.Any())
                        {
                            var existingParams = existingKv.Value[0].Split(',');

                            existingKv.Value[0] = string.Join(",", (paramNames.Union(existingParams)).ToList());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the saved handlers for given user id associated with particular data source
        /// </summary>
        /// <param name="userId">userid</param>
        /// <param name="datasourceId">datasource Id</param>
        /// <param name="handlerId">handler id (optional)</param>
        /// <param name="startOffset">startoffset</param>
        /// <param name="batchCount">Batch count</param>
        /// <param name="permissionId">optional permission id</param>
        /// <param name="type">optional pass ds type</param>
        /// <param name="ignoreHandlerInfo">optional, default false. Used only to save memory</param>
        /// <returns></returns>
        public SearchHandlerInfoResp GetHandlers(int userId, int datasourceId, int handlerId, int startOffset,
            int batchCount, int permissionId = 0, SEDSType type = SEDSType.SEDST_UNKNOWN, bool ignoreHandlerInfo = false)
        {
            #region Declare Variables
            string function = "SearchHandler:GetHandlers";
            SearchHandlerInfoResp resp = null;
            #endregion Declare Variables

            // Reads stored handlers with status type Search through getData. They are then
            // converted to SearchHandlerInfo objects, filtered by type, and optionally stripped of
            // their HandlerInfo body.
            SESearchViewGenericResp dataResp = getData(userId, datasourceId, dbSearchHandler.SESearchViewStatusTypes.Search,
                handlerId, startOffset, batchCount, permissionId);

            // An empty result is an error only when a specific data source or handler was asked
            // for. With both ids 0 the empty answer flows on and returns as a response with no
            // handler list and no error.
            if (dataResp == null || dataResp.searchViewList == null || !dataResp.searchViewList.Any())
            {
                if(datasourceId > 0 || handlerId > 0)
                {
                    resp = new SearchHandlerInfoResp();
                    resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEARCH_VIEW_RETRIEVE_INFO_FAILED,
                    string.Format("User either doesn't have permission or no matching handler exists for userId [{0}] and handlerId [{1}]", 
                    userId, handlerId), function);
                    return resp;
                }
            }     
            
            // Conversion drops rows whose status is not 1 or whose data source type differs from
            // type. handlerInfos can therefore be shorter than the rows read, or empty.
            resp = getSearchHandlerInfoRespFromSearchViewGenericResp(dataResp, type, ignoreHandlerInfo);
            if(resp == null)
            {
                resp = new SearchHandlerInfoResp();
                resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEARCH_VIEW_NO_RESPONSE_FROM_DB,
                string.Format("No response retrieved for userId [{0}], datasource [{1}] and handlerId [{2}]",
                userId, datasourceId, handlerId), function);
            }

            return resp;
        }


        /// <summary>
        /// Fetches the saved handlers for given user id associated with particular data source
        /// </summary>
        /// <param name="userId">userid</param>
        /// <param name="datasourceId">datasource Id</param>
        /// <param name="handlerId">handler id (optional)</param>
        /// <param name="searchViewIds">handlerIds optional</param>
        /// <param name="permissionId">optional permission id</param>
        /// <returns></returns>
        public CustomSearchViewGenericResp GetHandlersWithDataSourceInfo(int userId, int datasourceId, int handlerId,
            List<int> searchViewIds,
            int permissionId = 0, bool fetchDuplicateCvCloudInfo = false)
        {
            // Returns views joined with their data source rows. fetchDuplicateCvCloudInfo false
            // keeps only the first row for each pair of cloud id and actual core name; true keeps
            // every row, which saveFederatedInfo needs in order to check each requested id.
            return getDataWithCoreInfo(userId, datasourceId, dbSearchHandler.SESearchViewStatusTypes.Search,
                handlerId, searchViewIds, permissionId, fetchDuplicateCvCloudInfo);
        }

        /// <summary>
        /// Retrieves the collection name of the datasource associated with the input handler
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="handlerId"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public String getCollectionNameFromHandlerId(int userId, int handlerId, ref Error error)
        {
            // The result is an empty string unless the lookup succeeds with error still null.
            // error must be null on entry, because a non-null value passed in also produces an
            // empty name.
            string collName = string.Empty;
            CustomSearchViewObj cView = this.GetHandlersWithDataSourceInfo(userId, handlerId, ref error);
            if (error == null && cView != null)
            {
                collName = CollectionHandler.GetCollectionName(cView.datasourceInfo);
            }
            return collName;
        }

        /// <summary>
        /// Fetches the saved handler along with its datasource information for given user id
        /// </summary>
        /// <param name="userId">userid</param>
        /// <param name="handlerId">handler id</param>
        /// <param name="error">error populated on failure</param>
        /// <param name="permissionId">optional permission id</param>
        /// <returns></returns>
        public CustomSearchViewObj GetHandlersWithDataSourceInfo(int userId, int handlerId, ref Error error, 
            int permissionId = 0)
        {
            #region Declare Variables
            string function = "SearchHandler:GetHandlersWithDataSourceInfo";
            CustomSearchViewObj resp = null;
            #endregion Declare Variables

            // Looks up by handler id alone, with data source 0 and no id list. Rows sharing a
            // cloud and core are collapsed, and only the first remaining view is returned.
            CustomSearchViewGenericResp dataResp = getDataWithCoreInfo(userId, 0, dbSearchHandler.SESearchViewStatusTypes.Search,
                handlerId, null, permissionId, false);

            // A database error is passed out unchanged. An empty result becomes a retrieve-failure
            // error and sets Forbidden, as the message covers both a missing handler and one the
            // user may not see.
            if (dataResp != null && dataResp.error != null && dataResp.error.errorCode > 0)
            {
                error = dataResp.error;
            }
            else if (dataResp == null || dataResp.searchViewList == null || !dataResp.searchViewList.Any())
            {
                error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEARCH_VIEW_RETRIEVE_INFO_FAILED,
                        string.Format("User either doesn't have permission or no matching handler exists for userId [{0}] and handlerId [{1}]",
                        userId, handlerId), function);
                SetStatus(HttpStatusCode.Forbidden);
            }
            else
            {
                resp = dataResp.searchViewList[0];
            }           

            return resp;
        }
       
        /// <summary>
        /// This method will first check if a handler is present on the cache, else fetch it and add it to the cache
        /// </summary>
        /// <param name="userId">userId</param>
        /// <param name="handlerId">handler id</param>
        /// <param name="error">error</param>
        /// <param name="permissionId">permission id</param>
        /// <returns></returns>
        public CustomSearchViewObj GetHandlersFromCache(int userId, int handlerId, ref Error error, int permissionId)
        {
            string function = "SearchHandler:GetHandlersFromCache";
            CustomSearchViewObj cView = null;
            using (new TimerLog(DM2WebLib.Utils.LogUtil.getLogger(), function, 5, string.Format("Retrieve by handler {0} and userid {1} ", handlerId, userId), true))
            {

                try
                {
                    // The cache entry uses key HANDLERINFO_<handlerId> in region UserId<userId>;
                    // handler 42 for user 7 gives HANDLERINFO_42 in UserId7.
                    // RemoveHandlerFromCache builds the same pair, so a successful saveHandlerInfo
                    // evicts the entry read here.
                    string handlerKey = string.Format("HANDLERINFO_{0}", handlerId);

                    object temp = DM2Cache.CacheImpl.Get(handlerKey, string.Format ("UserId{0}", userId));

                    // A cached hit is used only when permissionId is 0 and the object has the
                    // expected type. Any other cached object is ignored and overwritten by the
                    // fresh read.
                    if (permissionId == 0 && temp!= null && temp is CustomSearchViewObj)
                    {
                        cView = temp as CustomSearchViewObj;
                    }
                    else
                    {
                        // A fresh read goes through permissionId. The cache is read only when no
                        // permission id is given, so a permission filter always reaches the database.
                        cView = GetHandlersWithDataSourceInfo(userId, handlerId, ref error, permissionId);

                        // Only caching SESearchView and datasource object for cview
                        if (cView != null)
                        {
                            // A fresh result is stored under the same key even when it was read
                            // with a non-zero permissionId, so a later call with permissionId 0
                            // receives that copy. Null results, which include every error case,
                            // are never cached.
                            DM2Cache.CacheImpl.AddToCustomEntityWithExpiry(handlerKey, cView, string.Format("UserId{0}", userId), 300, 0);
                        }
                    }
                }             
                catch (System.Exception ex)
                {
                    // An exception leaves cView null and puts an uncategorized error into the
                    // caller's error.
                    error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_UNCATEGORIZED,
                    "Error while retrieving handlers.  Error Msg: " + ex.Message, function);
                    LogUtil.getLogger().logException(function, ex);
                }
                return cView;
            }
        }

        /// <summary>
        /// Retrieves default handler from db. If handler doesn't exists, handler will be created and then information will be retrieved.
        /// </summary>
        /// <param name="userId">userid</param>
        /// <param name="datasourceId">datasource id</param>
        /// <returns></returns>
        public SearchHandlerInfoResp GetDefaultHandler(int userId, int datasourceId)
        {
            // Makes sure the data source has a default handler and that the user can see it, then
            // returns it read through GetHandlers under the user's own id.
            string function = "SearchHandler:GetDefaultHandler";

            SearchHandlerInfoResp resp = new SearchHandlerInfoResp();

            try
            {
                dbSearchHandler db = new dbSearchHandler();
                DM2WebDB.dmSecurity security = new DM2WebDB.dmSecurity();

                int handlerId = 0;

                // Under the assumption that MSP search will always have default handler
                // Skipping the check for input userid have access to the department type.

                if (!db.IsDefaultHandlerExists(datasourceId, ref handlerId))
                {
                    // CreateDefaultHandlerObject saves under the data source creator when one is
                    // found, so the new handler belongs to that creator. handlerId is taken from
                    // the saved result only when it is above 0.
                    resp = CreateDefaultHandlerObject(datasourceId, userId);

                    if (resp != null && resp.handlerInfos != null && resp.handlerInfos.Any() && resp.handlerInfos[0].handlerId > 0)
                    {
                        handlerId = resp.handlerInfos[0].handlerId;
                    }
                }

                // When handlerId is still 0, creation failed and resp already carries that
                // failure, so no permission work is done.
                if (handlerId > 0)
                {
                    // VIEW is always required. BROWSE is added as well when
                    // CommCellType.IsMspCommCell is false.
                    List<int> permissions = new List<int>() { (int)CvPredefinedPermissions.CV_PERMISSION_VIEW };

                    if (!DM2WebDB.CommCellType.IsMspCommCell)
                    {
                        permissions.Add((int)CvPredefinedPermissions.CV_PERMISSION_BROWSE);
                    }

                    // Hit the update security api to update the permissions here
                    if (security.CheckPermissionOnEntity(userId,
                        permissions, CvEntitiesMsg.EntityType.searchViewEntityType, handlerId))
                    {
                        // The user already holds the permissions on the handler itself, so nothing
                        // is granted.
                        LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.VERBOSE,
                            "Input user [{0}] have view permission on [{1}]", userId, handlerId);
                    }
                    else if (security.CheckPermissionOnEntity(userId,
                        permissions, CvEntitiesMsg.EntityType.dataSourceEntityType, datasourceId))
                    {
                        // The user lacks the permissions on the handler but holds them on the data
                        // source. A security association is merged onto the handler granting this
                        // user VIEW and READ, and the request carries the data source creator as
                        // the processing user.
                        int creatorUser = security.GetCreatorForEntity(CvEntitiesMsg.EntityType.dataSourceEntityType, datasourceId);

                        AppMsg.UpdateSecurityAssociationRequest req = new AppMsg.UpdateSecurityAssociationRequest();

                        ((ProcessingInfoBase)req).processinginstructioninfo = new CvEntitiesMsg.ProcessingInstructionInfo()
                        {
                            user = new CvEntitiesMsg.UserEntity() { userId = creatorUser }
                        };

                        req.entityAssociated = new AppMsg.Associations()
                        {
                            entity = new List<CvEntitiesMsg.GenericEntity>()
                            {
                                new CvEntitiesMsg.GenericEntity()
                                {
                                    entityType = (int) CvEntitiesMsg.EntityType.searchViewEntityType ,
                                    _type_ = CvEntitiesMsg.EntityType.associationsEntityType,
                                    entityId = handlerId
                                }
                            }
                        };

                        // LIST_MERGE adds this association next to the handler's existing ones
                        // rather than replacing its security list.
                        req.securityAssociations = new AppMsg.SecurityAssociationForEntityList()
                        {
                            associationsOperationType = AppMsg.ListOperationType.LIST_MERGE,
                            processHiddenPermission = 1,
                            associations = new List<AppMsg.SecurityAssociationForEntity>()
                            {
                                new AppMsg.SecurityAssociationForEntity()
                                {
                                    userOrGroup = new List<CvEntitiesMsg.GenericEntity>()
                                    {
                                        new CvEntitiesMsg.GenericEntity()
                                        {
                                            userId = userId,
                                            _type_ = CvEntitiesMsg.EntityType.userEntityType
                                        }
                                    },
                                    properties = new AppMsg.SecurityAssociationProperties()
                                    {
                                        permissions = new List<CvEntitiesMsg.PermissionEntity>()
                                        {
                                            new CvEntitiesMsg.PermissionEntity (){permissionId = (uint)CvPredefinedPermissions.CV_PERMISSION_VIEW},
                                            new CvEntitiesMsg.PermissionEntity (){permissionId = (uint)CvPredefinedPermissions.CV_PERMISSION_READ}
                                        }
                                    }
                                }
                            }                        
                        };

                        // The request is sent as XML through the generic XML handler, using the
                        // API id held in API_UPDATE_SECURITY_ASSOCIATION_FOR_ENTITY. xmlData is
                        // passed by ref and comes back holding the response text.
                        string xmlData = XMLHelper.encode(req);
                        string errString = string.Empty;
                        int errCode = 0;
                        LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.VERBOSE, "Request to updateSecurity: " + xmlData);

                        uint API_UPDATE_SECURITY_ASSOCIATION_FOR_ENTITY = 516140535;
                        uint currUser = 0;
                        errCode = DM2WebDB.CommServ.XMLHandler.HandleXMLReq( (uint)userId, currUser,
                            API_UPDATE_SECURITY_ASSOCIATION_FOR_ENTITY, ref xmlData, ref errString);
                        LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.VERBOSE, "Response [{0}], errorCode: [{1}], errorMsg [{2}] ",
                            xmlData, errCode, errString);

                        // There are two failure layers: a non-zero code from the XML call itself,
                        // then an errorCode inside the decoded GenericEntityResponse.
                        if (errCode != 0)
                        {
                            resp.error = utils.AddMsgError(errCode, errString, function);
                        }
                        else
                        {
                            AppDataContract.GenericEntityResponse entityResponse = new AppDataContract.GenericEntityResponse();
                            XmlManagedMsg.XMLDecoder.ReadXml(xmlData.ToString(), entityResponse);

                            if (entityResponse != null && entityResponse.errorCode > 0)
                            {
                                resp.error = utils.AddMsgError((int) entityResponse.errorCode,
                                    entityResponse.errorString, function);
                            }
                        }
                    }
                }

                // The final read runs only when nothing failed, and it runs under userId. If the
                // grant did not take effect, GetHandlers returns its not-found error instead of
                // the handler.
                if (handlerId > 0)
                {
                    if (resp == null || resp.error == null ||  resp.error.errorCode == 0)
                    {
                        resp = GetHandlers(userId, 0, handlerId, 0, 0);
                    }
                }


            }
            catch (System.Exception ex)
            {
                // resp is always set here, because it is created before the try and every
                // assignment in the try is a non-null response.
                resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_UNCATEGORIZED,
                    ex.Message, function);
                DM2WebLib.Utils.LogUtil.getLogger().logException(function, ex);
            }

            return resp;         
        }

        /// <summary>
        /// Method to search handler info using handler name
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="datasourceId"></param>
        /// <param name="handlerName"></param>
        /// <returns></returns>
        public SearchHandlerInfoResp GetHandlerByHandlerName(int userId, int datasourceId, string handlerName)
        {
            string func = "SearchHanadler:GetHandlerByHandlerName";

            SearchHandlerInfoResp resp = new SearchHandlerInfoResp();
            resp.handlerInfos = new List<SearchHandlerInfo>();
            SESearchViewGenericResp dataResp = new SESearchViewGenericResp();
            dbSearchHandler db = new dbSearchHandler();

            try
            {      
                SearchHandlerInfo handlerInfo = null;
                DatasourceHandler dsHandler = new DatasourceHandler();
                
                // Looks up views by name through DatasourceHandler. Only data source id, view id
                // and name are copied into each result; the stored handler JSON is not parsed, so
                // handlerInfo stays unset.
                dataResp = dsHandler.GetHandlerByHandlerName(userId, datasourceId, handlerName);

               
                    
                // Each matching view adds one entry. With no match, the response has an empty list
                // and no error.
                foreach (SESearchView searchViews in dataResp.searchViewList)
                {
                     handlerInfo = new SearchHandlerInfo()
                    {
                        dataSourceId = searchViews.dataSourceId,
                        handlerId = searchViews.searchViewId,
                        handlerName = searchViews.searchViewName
                    };

                resp.handlerInfos.Add(handlerInfo);
            }

            }
            catch (System.Exception ex)
            {
                resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_UNCATEGORIZED,
                    ex.Message, func);
                DM2WebLib.Utils.LogUtil.getLogger().logException(func, ex);
            }

            return resp;
        }

        /// <summary>
        /// Create document handler object default
        /// </summary>
        /// <param name="datasourceId"></param>
        /// <returns></returns>
        public SearchHandlerInfoResp CreateDefaultHandlerObject(int datasourceId, int currentUserId)
        {
            // This shorthand passes SEDST_UNKNOWN, so the file system extras are never added
            // through this overload.
            return CreateDefaultHandlerObject(datasourceId, SEDSType.SEDST_UNKNOWN, currentUserId);
        }

        /// <summary>
        /// Create document handler object default
        /// </summary>
        /// <param name="datasourceId"></param>
        /// <returns></returns>
        public SearchHandlerInfoResp CreateDefaultHandlerObject(int datasourceId, SEDSType dsType, int currentUserId)
        {
            string function = "SearchHandler:CreateDefaultHandlerObject";

            SearchHandlerInfoResp resp = new SearchHandlerInfoResp();          

            dbSearchHandler db = new dbSearchHandler();

            int handlerId = 0;

            // IsDefaultHandlerExists returns the existing id. In that case the handler is only
            // read back for currentUserId, not saved again, so repeated calls create it only once.
            if (! db.IsDefaultHandlerExists(datasourceId,  ref handlerId))
            {
                DM2WebDB.dmSecurity security = new DM2WebDB.dmSecurity();
                // The handler is saved as the data source's creator. When no creator id above 0 is
                // found, currentUserId is used.
                int creatorUserId = security.GetCreatorForEntity(CvEntitiesMsg.EntityType.dataSourceEntityType, datasourceId);

                if (creatorUserId <= 0)
                {
                    LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.VERBOSE, "CreatorUserId could be retrieved for input datasource Id {0} so creating based on input userId {1}", datasourceId, currentUserId);
                    creatorUserId = currentUserId;
                }
                
                // Default handler: q=*:* and wt=json go into the defaults section, which callers
                // may override, and the handler is flagged BackendHandler.
                SearchHandlerInfo handlerInfo = new SearchHandlerInfo(){
                dataSourceId = datasourceId,
                handlerName = "default",
                handlerInfo = new HandlerInfo() {
                    defaultParams = new Dictionary<string, List<string> > ()
                    {
                        {"q", new List<string>() { "*:*"}},
                        {"wt", new List<string>(){ "json"} }
                    }
                },
                attribute = (int)SearchHandlerInfo.Attribute.BackendHandler
            };

            // File system data sources also pin the returned fields through invariants (title,
            // url, pushtype and cv-physicalpath). They get highlighting defaults as one raw string
            // too.
            if (dsType == SEDSType.SEDST_FS)
            {
                handlerInfo.handlerInfo.invariantParams = new Dictionary<string, List<string>>()
                {
                    { "fl", new List<string>(){"title", "url", "pushtype", "cv-physicalpath"}}
                };

                // The highlighting options are joined with & into one raw query string.
                // PopulateRawSearchParam later splits it back into separate
                // cvdefaults.<collection> keys such as hl and hl.fl.
                StringBuilder sb = new StringBuilder();

                sb.Append("hl=on").Append("&")
                .Append("hl.fl=title,body_stored").Append("&")
                .Append("hl.snippets=1").Append("&")
                .Append("f.title.hl.fragsize=0").Append("&")
                .Append("f.body_stored.hl.fragsize=800").Append("&")
                .Append("f.body_stored.hl.alternateField=body_stored").Append("&")
                .Append("f.body_stored.hl.maxAlternateFieldLength=800").Append("&")
                .Append("hl.simple.pre=<span class='highlight' style='background: yellow'>").Append("&")
                .Append("hl.simple.post=</span>");

                handlerInfo.handlerInfo.rawDefaultParams = new List<string>();

                handlerInfo.handlerInfo.rawDefaultParams.Add(sb.ToString());
            }              
            
            LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.VERBOSE, "Setting attribute [{0}] for datasourceId [{1}]", handlerInfo.attribute, datasourceId);

            // saveHandlerInfo with handler id 0 takes the create path. It checks the creator's
            // access to the data source and writes the audit entry under that user.
            resp = saveHandlerInfo(creatorUserId, handlerInfo);
            }
            else
            {
                LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.DEBUG, "Default handler already exists for input datasourceId [{0}]", datasourceId);
                // When the handler exists nothing is changed. It is read through GetHandlers,
                // which reports an error if currentUserId cannot see it.
                resp = GetHandlers(currentUserId, 0, handlerId, 0, 0);
            }
            return resp;
        }

        /// <summary>
        /// Create document handler for intergrated documents
        /// </summary>
        /// <param name="datasourceId"></param>
        /// <returns></returns>
        public SearchHandlerInfoResp CreateDocumentsHandlerObject(int datasourceId, int currentUserId)
        {
            string function = "SearchHandler:CreateDocumentsHandlerObject";

            SearchHandlerInfoResp resp = new SearchHandlerInfoResp();

            dbSearchHandler db = new dbSearchHandler();

            string handlerName = "Documents";

            int handlerId = 0;

            // Existence is checked by data source and handler name, so repeated calls return the
            // existing Documents handler instead of saving another.
            if (!db.IsHandlerExists(datasourceId, handlerName ,ref handlerId))
            {
                DM2WebDB.dmSecurity security = new DM2WebDB.dmSecurity();

                int creatorUserId = security.GetCreatorForEntity(CvEntitiesMsg.EntityType.dataSourceEntityType, datasourceId);

                if (creatorUserId <= 0)
                {
                    LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.VERBOSE, "CreatorUserId could be retrieved for input datasource Id {0} so creating based on input userId {1}", datasourceId, currentUserId);
                    creatorUserId = currentUserId;
                }

                // Flagged ListView rather than BackendHandler. Its defaults are q=*:* and wt=json,
                // the same as the default handler.
                SearchHandlerInfo handlerInfo = new SearchHandlerInfo()
                {
                    dataSourceId = datasourceId,
                    handlerName = handlerName,
                    handlerInfo = new HandlerInfo()
                    {
                        defaultParams = new Dictionary<string, List<string>>()
                    {
                        { "q", new List<string>() { "*:*"}},
                        { "wt", new List<string>(){ "json"} }
                    }
                    },
                    attribute = (int)SearchHandlerInfo.Attribute.ListView
                };

                handlerInfo.handlerInfo.rawDefaultParams = new List<string>();
                handlerInfo.handlerInfo.rawAppendParams = new List<string>();

                // childQuery and parentQuery live in defaults, so a caller may replace either
                // filter. The appended fq entries always refer to them through ${childQuery} and
                // ${parentQuery}. The graph filter starts from the childQuery documents and
                // follows contentid and ParentContentid, with traversal limited by DocumentType:1
                // and the start set left out (returnRoot=false).
                handlerInfo.handlerInfo.rawDefaultParams.Add("childQuery=DocumentType:5&parentQuery=DocumentType:1");
                handlerInfo.handlerInfo.rawAppendParams.Add("fq={!graph from=contentid to=ParentContentid returnRoot=false traversalFilter='DocumentType:1'}${childQuery}&fq=${parentQuery}");

                LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.VERBOSE, "Setting attribute [{0}] for datasourceId [{1}]", handlerInfo.attribute, datasourceId);
              
                resp = saveHandlerInfo(creatorUserId, handlerInfo);
            }
            else
            {
                LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.DEBUG, "Default handler already exists for input datasourceId [{0}]", datasourceId);
                resp = GetHandlers(currentUserId, 0, handlerId, 0, 0);
            }
            return resp;
        }

        /// <summary>
        /// Create document handler for intergrated entities
        /// </summary>
        /// <param name="datasourceId"></param>
        /// <returns></returns>
        public SearchHandlerInfoResp CreateEntitiesHandlerObject(int datasourceId, int currentUserId)
        {
            string function = "SearchHandler:CreateDocumentsHandlerObject";

            SearchHandlerInfoResp resp = new SearchHandlerInfoResp();

            dbSearchHandler db = new dbSearchHandler();

            // Mirror of CreateDocumentsHandlerObject under the name Entities, with the same
            // existence check by name and the same save-or-read flow.
            string handlerName = "Entities";

            int handlerId = 0;

            if (!db.IsHandlerExists(datasourceId, handlerName, ref handlerId))
            {
                DM2WebDB.dmSecurity security = new DM2WebDB.dmSecurity();

                int creatorUserId = security.GetCreatorForEntity(CvEntitiesMsg.EntityType.dataSourceEntityType, datasourceId);

                if (creatorUserId <= 0)
                {
                    LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.VERBOSE, "CreatorUserId could be retrieved for input datasource Id {0} so creating based on input userId {1}", datasourceId, currentUserId);
                    creatorUserId = currentUserId;
                }

                SearchHandlerInfo handlerInfo = new SearchHandlerInfo()
                {
                    dataSourceId = datasourceId,
                    handlerName = handlerName,
                    handlerInfo = new HandlerInfo()
                    {
                        defaultParams = new Dictionary<string, List<string>>()
                    {
                        { "q", new List<string>() { "*:*"}},
                        { "wt", new List<string>(){ "json"} }
                    }
                    },
                    attribute = (int)SearchHandlerInfo.Attribute.ListView
                };

                handlerInfo.handlerInfo.rawDefaultParams = new List<string>();
                handlerInfo.handlerInfo.rawAppendParams = new List<string>();

                // Here the graph filter starts from parentQuery and swaps the from and to fields,
                // with DocumentType:5 as the traversal filter. Both filter queries stay
                // overridable defaults.
                handlerInfo.handlerInfo.rawDefaultParams.Add("parentQuery=DocumentType:1&childQuery=DocumentType:5");
                handlerInfo.handlerInfo.rawAppendParams.Add("fq={!graph from=ParentContentid to=contentid returnRoot=false traversalFilter='DocumentType:5'}${parentQuery}&fq=${childQuery}"); 

                LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.VERBOSE, "Setting attribute [{0}] for datasourceId [{1}]", handlerInfo.attribute, datasourceId);

                resp = saveHandlerInfo(creatorUserId, handlerInfo);
            }
            else
            {
                LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.DEBUG, "Default handler already exists for input datasourceId [{0}]", datasourceId);
                resp = GetHandlers(currentUserId, 0, handlerId, 0, 0);
            }
            return resp;
        }

        // this method will allow to remove the data from the custom cache for the user and the handler id passed
        private void RemoveHandlerFromCache(int userId, int handlerId)
        {
            // Must build exactly the key and region that GetHandlersFromCache uses; the two
            // formats have to change together.
            DM2Cache.CacheImpl.Remove(string.Format("HANDLERINFO_{0}", handlerId),
                      string.Format("UserId{0}", userId));
        }

        /// <summary>
        /// Returns pre-defined search parameters for federated search.
        /// </summary>
        /// <returns></returns>
        public SearchParams GetFederatedSearchParams()
        {
            // Returns the shared federated table, not a copy; getParam never reads it.
            return PredefinedParams.getFederatedParams();
        }

        /// <summary>
        /// Method to save the federated handler information. This method requires set of input handler ids.
        /// While saving the federated handler, it will perform initial validation on input handler ids. 
        /// Retrieve all input handlers information with user information. So, validation can be performed to see the input user have permission on the handler.
        /// If validation is successful, federated handler will be saved.
        /// </summary>
        /// <param name="userId">logged in user id</param>
        /// <param name="req">Federated handler infromation. Refer FederatedSearchInfo contract for more details</param>
        /// <returns>Response. In case of failure error object will be populated. In case of success only first federatedSearchInfo will be populated. 
        /// This method doesn't require all federated handlerinfo.</returns>
        public FederatedSearchInfo saveFederatedInfo(int userId, FederatedSearchInfo req)
        {
            string function = "SearchHandler:saveFederatedInfo";
            FederatedSearchInfo resp = new FederatedSearchInfo();

            try
            {
                DataSourceInfo datasource = null;
                DM2ContentIndexingMsg.Error error = null;

                // Validation order: request present, data source readable for this user, non-blank
                // name, at least one handler, every handler id readable, no mix of cloud and
                // non-cloud sources, at most one cloud pool. Only then is the federated view
                // written.
                if (req == null)
                {
                    resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_COMMON_INVALID_INPUT, string.Format("Input request is empty"), function);
                }
                else
                {
                    // The federated view belongs to req.dataSourceId, which must come back for
                    // this user with a non-zero id.
                    var ds = new DatasourceHandler();
                    var dsInfo = ds.GetDataSourceInfo(userId, req.dataSourceId, ref error);

                    datasource = dsInfo;

                    if (dsInfo == null || datasource.dataSourceId == 0)
                    {
                        if (error != null && error.errorCode > 0)
                        {
                            resp.error = error;
                        }
                        else
                        {
                            resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEACH_VIEW_NO_VALID_DATASOURCE_ID_PROVIDED,
                                                    string.Format("Datasource information coulnt be fetched "), function);
                        }

                        LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.VERBOSE, "Error happened while fetching datasource info for id {0}", req.dataSourceId);
                    }
                    else if (string.IsNullOrWhiteSpace(req.federateSearchName))
                    {
                        resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEARCH_VIEW_INVALID_HANDLER_NAME,
                            string.Format("Federated handler name  is emtpy"), function);
                    }
                    else if(req.handlerInfos == null || !req.handlerInfos.Any())
                    {
                        resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEARCH_VIEW_INVALID_HANDLER_INFO,
                        string.Format("Handler info cannot be empty"), function);
                    }
                    else
                    {
                        // Handler ids are taken as given and in request order. Duplicates stay in
                        // the list and in the stored view.
                        List<int> inputIds = req.handlerInfos.Select(item => item.handlerId).ToList();

                        string inputIdString = string.Join<int>(",", inputIds);

                        // READ permission is requested with fetchDuplicateCvCloudInfo true, so
                        // handlers that share one core are not collapsed. Otherwise a valid id
                        // could look missing in the check below.
                        CustomSearchViewGenericResp handlerResp = GetHandlersWithDataSourceInfo(userId, 0, 0, inputIds, 
                            (int)CvPredefinedPermissions.CV_PERMISSION_READ, true);

                        if (handlerResp == null || handlerResp.searchViewList == null || !handlerResp.searchViewList.Any())
                        {
                            resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEARCH_VIEW_DB_EMPTYRESPRETRIEVED,
                                 string.Format("No handlers retrieved for user [{0}] and input ids Handler [{1}]", userId, inputIdString), function);
                        }
                        else if (handlerResp.error != null && handlerResp.error.errorCode > 0)
                        {
                            resp.error = handlerResp.error;
                        }
                        else 
                        {
                            List<int> dbViewIds = new List<int>();

                            var duplicateViewsWithDsName = new HashSet<int>();
                            var duplicateViewsWithCvCloudId = new HashSet<int>();

                            // Do the cloudId validation on the input handler information
                            // assumption is that reading the information back from db will return same order that will be user used in input handler
                            foreach (CustomSearchViewObj iview in handlerResp.searchViewList)
                            {
                                // Each returned view adds its id to dbViewIds and its data source
                                // placement to one of two sets. Cloud-mode sources add their index
                                // server pool client id; the others add their cloudID.
                                if(iview.searchview != null)
                                {
                                    dbViewIds.Add(iview.searchview.searchViewId);
                                }

                                if (iview.datasourceInfo != null)
                                {
                                    if(AnalyticsEngineImpl.IsCloudMode(iview.datasourceInfo.cloudID))
                                    {
                                        duplicateViewsWithCvCloudId.Add(AnalyticsEngineImpl.GetIndexServerPoolClientIdByCloudId(iview.datasourceInfo.cloudID));
                                    }
                                    else
                                    {
                                        duplicateViewsWithDsName.Add(iview.datasourceInfo.cloudID); 
                                    }                                   
                                }
                            
                            }

                            // Any requested id missing from the rows is reported. For example,
                            // input 3,5,8 with rows for 3 and 8 reports 5. The query is lazy and
                            // is evaluated again when joined into the message.
                            var validationInvalidDnames = inputIds.Where(item => !dbViewIds.Contains(item)).Select(item => item);

                            if(validationInvalidDnames != null && validationInvalidDnames.Any())
                            {
                                resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEACH_VIEW_INVALID_HANDLER_ID,
                                    string.Format("Invalid handler information is provided. HandlerIds [{0}] for user [{1}] ",
                                    string.Join<int>(",", validationInvalidDnames.ToArray()), userId),
                                    function);
                            }
                            else if (duplicateViewsWithCvCloudId.Any() && duplicateViewsWithDsName.Any())
                            {
                                // A cloud-mode source and a non-cloud source in the same federated
                                // view are refused.
                                resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_FEDERATED_DS_MERGING_CLOUD_NON_CLOUD,
                                   string.Format("Merge of cloud and standalone data sources is not supported"),
                                   function);
                            }
                            else if (duplicateViewsWithCvCloudId.Count > 1)
                            {
                                // All cloud-mode sources must share one pool client id, so two
                                // different ids give this error. Non-cloud sources may come from
                                // several cloudIDs, because that set is not size-checked.
                                resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_FEDERATED_DS_MERGING_MULTIPLE_CLOUDS,
                                   string.Format("Merge of data sources from different cloud is not supported. Cloud Ids [{0}] for user [{1}]",
                                   string.Join<int>(",", duplicateViewsWithCvCloudId), userId),
                                   function); 
                            }
                            else
                            {
                                FederatedSearchViewInfo fInfo = new FederatedSearchViewInfo();

                                // The stored FederatedSearchViewInfo keeps the input ids in
                                // request order, the federated params as sent, the query built
                                // from them and the decode flag.
                                fInfo.searchViewIds = inputIds;
                                fInfo.federatedParams = req.federatedParams;
                                // The query is built once, at save time, by getFederatedQuery.
                                // Later reads return the stored string without rebuilding it.
                                fInfo.query = getFederatedQuery(req.federatedParams, req.alwaysDecode);
                                fInfo.alwaysDecode = req.alwaysDecode;

                                // If the federated source contains datasource only from single mmserver, then
                                // query path needs to change. So, marking the federated source in cloud mode.
                                fInfo.isCloudMode = duplicateViewsWithCvCloudId.Any() ? true : false;

                                SESearchView view = new SESearchView();

                                view.dataSourceId = req.dataSourceId;
                                view.viewInfo = JsonConvert.SerializeObject(fInfo);
                                view.searchViewName = req.federateSearchName;
                                // federateSearchId is passed as the view id, and the view is
                                // written with status type Federated.
                                view.searchViewId = req.federateSearchId;

                                SESearchViewGenericResp viewResponse = update(userId, dbSearchHandler.SESearchViewStatusTypes.Federated, view);

                                if (viewResponse == null)
                                {
                                    resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEARCH_VIEW_DEFAULT_HANDLER_RESP_NULL,
                                    string.Format("Null response retrieved while saving handler [{0}]", view.searchViewName), function);
                                }
                                else if (viewResponse.error != null && viewResponse.error.errorCode > 0)
                                {
                                    resp.error = viewResponse.error;
                                }
                                else if (viewResponse.searchViewList == null || !viewResponse.searchViewList.Any())
                                {
                                    resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEARCH_VIEW_DEFAULT_HANDLER_RESP_NULL,
                                                string.Format("No response retrieved while saving handler [{0}] for datasource [{1}]",
                                               view.searchViewName, view.dataSourceId), function);
                                }
                                else
                                {
                                    SESearchView viewFromUpdate = viewResponse.searchViewList[0];

                                    String query = string.Empty;
                                    // The saved row is read back through getFederatedSearchObj.
                                    // That call resolves the handler ids again under the user's
                                    // READ permission, so the response shows what this user can
                                    // see.
                                    resp = getFederatedSearchObj(userId, viewFromUpdate, ref query);

                                    // Remove the cached information
                                    RemoveFederatedInfoFromCache(userId, req.federateSearchId, req.federateSearchName);

                                    // The audit call receives the response built above, after the
                                    // cache entry for this id and name has been removed.
                                    DCubeAudit.UpdateFederatedDataSource(userId, resp);
                                }
                            }
                        }                         
                    }          
                }
            }
            catch (System.Exception ex)
            {
                resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_UNCATEGORIZED,
                    ex.Message, function);
                DM2WebLib.Utils.LogUtil.getLogger().logException(function, ex);
            }

            return resp;
        }

        public static string GetCustomSearchViewKeyForUserAndPermission(DCubeCapability capability,int handlerId, int userid)
        {
            // Handler 12 and user 4 give CustomSearchView12_User4_With_Capability followed by the
            // capability's integer value. getFederatedSearchInfos with a DynamicEntityInfo stores
            // views under this key using EXECUTE.
            return string.Format("CustomSearchView{0}_User{1}_With_Capability{2}", handlerId, userid, (int)capability);
        }

        /// <summary>
        /// Method to retrieve the search handler information for the input entities.
        /// </summary>
        /// <param name="userId">userId</param>
        /// <param name="inputEntityInfo">input entities for which the handlers are fetched</param>
        /// <returns></returns>
        public FederatedSearchInfos getFederatedSearchInfos(int userId, DynamicEntityInfo inputEntityInfo)
        {
            // Reads the views allowed for the input entities; the database result is cached per
            // user and entity text inside getDynamicSearchHandlerInfo.
            CustomSearchViewGenericResp objinfo = getDynamicSearchHandlerInfo(userId, inputEntityInfo);
            
            SESearchViewGenericResp viewList = new SESearchViewGenericResp();
            FederatedSearchInfo finfo = new FederatedSearchInfo(); 
            
            FederatedSearchInfos resp = new FederatedSearchInfos();

            string cacheKey = string.Format("UserId{0}", userId);
          
            if (objinfo != null && objinfo.searchViewList != null && objinfo.searchViewList.Count > 0)
            {
                foreach(var cc in objinfo.searchViewList)
                {
                    if(cc.searchview != null && cc.searchview.searchViewId > 0)
                    {
                        // Each view with an id above 0 is stored under its EXECUTE key in the
                        // user's region. AddToCustomEntity is called without expiry arguments,
                        // unlike the other cache writes in this class.
                        DM2Cache.CacheImpl.AddToCustomEntity(GetCustomSearchViewKeyForUserAndPermission(DCubeCapability.EXECUTE, cc.searchview.searchViewId, userId), cc, cacheKey);
                    }
                }
            }

            if (objinfo.error == null || objinfo.error.errorCode == 0)
            {
                // On success the views are unwrapped from their data source pairs and converted.
                // They all go into a single FederatedSearchInfo with empty federated params and
                // decoding off; there is no stored federated view, so no query is produced.
                viewList = new SESearchViewGenericResp()
                {
                    searchViewList = objinfo.searchViewList != null ? objinfo.searchViewList.Select(e => e.searchview).ToList<SESearchView>() : null
                };

                if (viewList != null && viewList.searchViewList != null && viewList.searchViewList.Count > 0)
                {
                    resp.federatedSearchInfos = new List<FederatedSearchInfo>();

                    // Conversion uses SEDST_UNKNOWN, so no view is dropped for its data source
                    // type; views with a status other than 1 are still dropped.
                    finfo.handlerInfos = getSearchHandlerInfoRespFromSearchViewGenericResp(viewList, SEDSType.SEDST_UNKNOWN).handlerInfos;
                    finfo.alwaysDecode = false;
                    finfo.federatedParams = new Dictionary<string, List<string>>();

                    resp.federatedSearchInfos.Add(finfo);
                }
                else
                {
                    LogUtil.getLogger().DebugLvl("SearchHandler:getFederatedSearchInfos", DEBUG_LVL.VERBOSE, "No handlers found for specified input entities and user. Userid: [{0}]", userId);
                }
            }
            else
            {
                finfo.error = objinfo.error;
            } 

            return resp;
        }

        /// <summary>
        /// Method to retrieve the search handler information.
        /// </summary>
        /// <param name="userId">userId</param>
        /// <param name="datasourceId">datasourceId. If provided fetch only view for requested datasource</param>
        /// <param name="handlerId">optional. If information is needed only for particular handler.</param>
        /// <param name="query">query which has federated params, can be empty if datasource information is fetched with input user username and password</param>
        /// <returns></returns>
        public FederatedSearchInfos getFederatedSearchInfos(int userId, int datasourceId, int handlerId, 
            ref string query, bool getBasicInfo = false)
        {
            string function = "SearchViewHandler:getFederatedSearchInfos";
            FederatedSearchInfos resp = new FederatedSearchInfos();

            try
            {
                SESearchViewGenericResp viewList = null;
                int userDsId = datasourceId;
                List<int> datasourceIdList = null;

                // For get operation for integrated search views
                if(handlerId > 0)
                {
                    // A handler id above 0 means one federated view is wanted. Its own data source
                    // id then replaces datasourceId for the access check below.
                    viewList = getData(userId, 0, dbSearchHandler.SESearchViewStatusTypes.Federated, handlerId, 0, 0, 0);

                    if (viewList == null || viewList.searchViewList == null || viewList.searchViewList.Count == 0)
                    {
                        // CustomExceptions thrown in this method are turned into resp.error by the
                        // first catch, with their own code and message, and are not logged as
                        // exceptions.
                        throw new CustomException((int)SEAErrCode.SEA_ERR_SEARCH_VIEW_FEDERATED_INFO_RETRIEVED_DENIED,
                             "Either permission denied on input handler or invalid handler supplied. Value " + handlerId);
                    }
                    userDsId = viewList.searchViewList[0].dataSourceId;
                }
                          

                // The user's access is checked on the chosen data source across any server type. A
                // null answer, an error, or an empty list stops here when a data source was named.
                DataSourceBasicInfo federatedDs = new DatasourceHandler().GetDataSourcesBasicInfo(userId,
                    userDsId, 0, SEDSType.SEDST_ANY_SERVER, 0, false, DCubeCapability.NONE, false);
                
                if (federatedDs == null)
                {
                    throw new CustomException((int)SEAErrCode.SEA_ERR_COMMON_DSHANDLER_NOT_RESPONSE_NULL, 
                        "No federated response retrieved");
                }

                if (federatedDs.error != null && federatedDs.error.errorCode > 0)
                {
                    throw new CustomException(federatedDs.error.errorCode, 
                        federatedDs.error.errLogMessage);
                }

                if (federatedDs.datasources == null || federatedDs.datasources.Count == 0)
                {
                    // An empty list is an error only when a data source was named. Otherwise the
                    // user has none, and resp returns without federatedSearchInfos or an error.
                    if(datasourceId > 0)
                    {
                        throw new CustomException((int)SEAErrCode.SEA_ERR_COMMON_DSHANDLER_USER_ACCESS_DENIED_DS,
                    string.Format("User Permission denied on input datasource ({0}) and user ({1})", datasourceId, userId));
                    }

                    LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.VERBOSE, "No federated datasource defined for current user");                
                }
                else
                {
                    datasourceIdList = federatedDs.datasources.Select(i => i.dataSourceId).ToList();
                }

                if (datasourceIdList != null)
                {
                    // If input handler id  = 0, retrieve all federated search info
                    if (viewList == null)
                    {
                        // With no handler id, every federated view of datasourceId is read. The
                        // original datasourceId is used here, not userDsId.
                        viewList = getData(userId, datasourceId, dbSearchHandler.SESearchViewStatusTypes.Federated, 0, 0, 0, 0);
                    }
                   
                    if (viewList != null)
                    {
                        if(viewList.error != null && viewList.error.errorCode > 0)
                        {
                            resp.error = viewList.error;
                        }
                        else if(viewList.searchViewList != null && viewList.searchViewList.Count > 0)
                        {
                            // Views whose data source is not in the user's accessible list are
                            // dropped.
                            var filteredList = viewList.searchViewList.Where(item => datasourceIdList.Contains(item.dataSourceId)).Select(item => item);

                            resp.federatedSearchInfos = new List<FederatedSearchInfo>();

                            foreach (SESearchView view in filteredList)
                            {
                                // query is overwritten for each view, so after the loop it holds
                                // the query of the last view handled. Callers that need one view's
                                // query pass its handler id.
                                resp.federatedSearchInfos.Add(getFederatedSearchObj(userId, view, ref query, getBasicInfo));
                            }
                        }
                    }
                }
            }
            catch (CustomException ex)
            {
                resp.error = utils.AddMsgError(ex.ErrorCode, ex.Message, function);
            }
            catch (System.Exception ex)
            {
                resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_UNCATEGORIZED,
                    ex.Message, function);
                DM2WebLib.Utils.LogUtil.getLogger().logException(function, ex);
            }

            return resp;
        }

        /// <summary>
        /// Retrieves the search views of the input federated view, using the per-user cache when available
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="federatedViewId"></param>
        /// <param name="federatedViewName"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public CustomSearchViewGenericResp GetFederatedSearchViewInfos(int userId, int federatedViewId, string federatedViewName, ref string query)
        {

            FederatedSearchInfo searchInfo = new FederatedSearchInfo();

            // Delegates with a throwaway FederatedSearchInfo, for callers that only need the views
            // and the query.
            return GetFederatedSearchViewInfos(userId, federatedViewId,  federatedViewName, ref query, ref searchInfo);
        }

        /// <summary>
        /// Method to retrieve the dynamic federated search handler (views), using the per-user cache when available.
        /// </summary>
        /// <param name="userId">userId</param>
        /// <param name="inputEntityInfo">input entities for which the views are fetched</param>
        /// <returns></returns>
        public CustomSearchViewGenericResp GetDynamicFederatedSearchViewInfo(int userId, DynamicEntityInfo inputEntityInfo)
        {
            EvDebugDM2Wrapper log = DM2WebLib.Utils.LogUtil.getLogger();
            CustomSearchViewGenericResp searchResp = null;

            // Cache key DYNAMIC_FEDERATED_INFO_<entity info text> in region UserId<userId>. The
            // value pairs the response with the HTTP status set when it was built, so a hit
            // restores both.
            string dynamicViewKey = string.Format("DYNAMIC_FEDERATED_INFO_{0}", inputEntityInfo.ToString());
            string cacheKey = string.Format("UserId{0}", userId);

            object temp = DM2Cache.CacheImpl.Get(dynamicViewKey, cacheKey);

            if (temp != null && temp is Tuple<CustomSearchViewGenericResp, System.Net.HttpStatusCode>)
            {
                log.Debug("SearchHandler:GetDynamicFederatedSearchViewInfo", "Retrieving from cache with key [" + dynamicViewKey + "_" + cacheKey + "]");
                Tuple<CustomSearchViewGenericResp, System.Net.HttpStatusCode> cached = temp as Tuple<CustomSearchViewGenericResp, System.Net.HttpStatusCode>;
                searchResp = cached.Item1;
                SetStatus(cached.Item2);
            }
            else
            {
                searchResp = getDynamicSearchHandlerInfo(userId, inputEntityInfo);

                // Status rules: no views, or the no-entity-access error, gives Forbidden; views
                // together with an error give 500; otherwise the current status is kept.
                bool hasError = searchResp != null && searchResp.error != null && searchResp.error.errorCode > 0;
                bool hasViews = searchResp != null && searchResp.searchViewList != null && searchResp.searchViewList.Count > 0;

                if (hasError && searchResp.error.errorCode == (int)SEAErrCode.SEA_ERR_FED_NO_INPUT_ENTITY_ACCESS)
                {
                    hasViews = false;
                }

                if (!hasViews)
                {
                    SetStatus(HttpStatusCode.Forbidden);
                }
                else if (hasError)
                {
                    SetStatus(HttpStatusCode.InternalServerError);

                    if (!string.IsNullOrEmpty(searchResp.error.errLogMessage))
                    {
                        log.Error("SearchHandler:GetDynamicFederatedSearchViewInfo", "Error: [{0}]", searchResp.error.errLogMessage);
                    }
                }

                // HttpStatusCode here is the handler's current status, captured after the rules
                // above. Errors are cached too, with expiry arguments 300 and 0, so a denial
                // repeats until the entry is gone.
                Tuple<CustomSearchViewGenericResp, System.Net.HttpStatusCode> tuple = Tuple.Create(searchResp, HttpStatusCode);

                DM2Cache.CacheImpl.AddToCustomEntityWithExpiry(dynamicViewKey, tuple, cacheKey, 300, 0);
            }

            return searchResp;
        }

        /// <summary>
        /// This method will first check if the federated view is present on the cache, else fetch it and add it to the cache
        /// </summary>
        /// <param name="userId">userId</param>
        /// <param name="federatedViewId">federated view id</param>
        /// <param name="federatedViewName">federated view name (optional)</param>
        /// <param name="query">federated query</param>
        /// <param name="searchInfo">federated search information</param>
        /// <returns></returns>
        public CustomSearchViewGenericResp GetFederatedSearchViewInfos(int userId, int federatedViewId, 
            string federatedViewName, ref string query, ref FederatedSearchInfo searchInfo)
        {
            string function = "SearchViewHandler:GetFederatedSearchViewInfos";
            CustomSearchViewGenericResp resp = new CustomSearchViewGenericResp();

            using (new TimerLog(DM2WebLib.Utils.LogUtil.getLogger(), function, 5, string.Format("Retrieve by federated handler {0} and userid {1} ", federatedViewId, userId), true))
            {
                try
                {
                    // Cache key FEDERATED_INFO_<id>_<name>, with an empty name when null; view 9
                    // without a name gives FEDERATED_INFO_9_. A hit restores the views, query,
                    // status and FederatedSearchInfo together.
                    string federatedViewKey = string.Format("FEDERATED_INFO_{0}_{1}", federatedViewId, federatedViewName??"");

                    string cacheKey = string.Format("UserId{0}", userId);

                    object temp = DM2WebLib.DM2Cache.CacheImpl.Get(federatedViewKey, cacheKey);

                    if (temp != null && temp is Tuple<CustomSearchViewGenericResp,String, System.Net.HttpStatusCode, FederatedSearchInfo>)
                    {
                        Tuple<CustomSearchViewGenericResp, String, System.Net.HttpStatusCode, FederatedSearchInfo> cView = temp as
                            Tuple<CustomSearchViewGenericResp, String, System.Net.HttpStatusCode, FederatedSearchInfo>;
                        query = cView.Item2;
                        resp = cView.Item1;
                        searchInfo = cView.Item4;
                        SetStatus(cView.Item3);
                    }
                    else
                    {
                        // Loads the federated view by id with the user's data source access
                        // checked, and receives its stored query through query.
                        FederatedSearchInfos obj = this.getFederatedSearchInfos(userId, 0, federatedViewId, ref query);
                        if (obj == null)
                        {
                            resp.error = utils.AddMsgError((int)SEAErrCode.ERR_SEA_API_DATASOURCE_FETCH_FAIL, 
                                string.Format("Error happened while fetching datasource info"), function);
                            SetStatus(HttpStatusCode.Forbidden);
                        }
                        else if (obj.error != null && obj.error.errorCode > 0)
                        {
                            resp.error = obj.error;
                            SetStatus(HttpStatusCode.Forbidden);
                        }
                        else if (obj.federatedSearchInfos != null && obj.federatedSearchInfos.Any())
                        {
                            // Only the first entry is used. It must match the requested id and,
                            // when a name was given, the name ignoring case.
                            searchInfo = obj.federatedSearchInfos[0];

                            if (searchInfo.federateSearchId != federatedViewId)
                            {
                                LogUtil.getLogger().Error(function, string.Format("Input view id doesn't match with value returned. Input userId [{0}] and handlerId [{1}], retrieved [{2}]",
                                userId, federatedViewId, searchInfo.federateSearchId));
                                resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEARCH_VIEW_FEDERATED_MISMATCH_IDS,
                                string.Format("Mismatch in view ids"), function);
                                SetStatus(HttpStatusCode.Forbidden);
                            }
                            else if(!string.IsNullOrEmpty(federatedViewName) && !federatedViewName.Equals(searchInfo.federateSearchName, System.StringComparison.InvariantCultureIgnoreCase))
                            {
                                LogUtil.getLogger().Error(function, string.Format("Handler name for the retrieved handlerId doesn't match with input handler name. Input [{0}], retrieved name [{1}] for id [{2}]",
                                federatedViewName, searchInfo.federateSearchName, federatedViewId));
                                resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEARCH_VIEW_INVALID_HANDLER_NAME,
                                string.Format("Mismatch in input handler id and handler name"), function);
                                SetStatus(HttpStatusCode.BadRequest);
                            }
                            else if(searchInfo.handlerInfos == null || !searchInfo.handlerInfos.Any())
                            {
                                resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEARCH_VIEW_NO_RESPONSE_FROM_DB,
                                string.Format("Either no handlers exists or user doesn't have permission on any handler for input federated view [{2}], userId:[{0}] and HandlerId:[{1}]", userId, federatedViewId, federatedViewName), function);
                                SetStatus(HttpStatusCode.Forbidden);                                
                            }
                            else 
                            {
                                // Member handlers are fetched with READ permission and without
                                // collapsing duplicates, so the response lists each member view
                                // with its data source row.
                                List<int> inputIds = searchInfo.handlerInfos.Select(item => item.handlerId).ToList();

                                // fetch search views applied with above criteria
                                 resp = GetHandlersWithDataSourceInfo(userId, 0, 0, inputIds,
                                    (int)CvPredefinedPermissions.CV_PERMISSION_READ, true);

                                if(resp == null)
                                {
                                    resp = new CustomSearchViewGenericResp();
                                    resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEARCH_VIEW_DB_EMPTYRESPRETRIEVED,
                                    string.Format("Empty/Null response retrieved for user [{0}] and input ids Handler [{1}]", userId, 
                                    string.Join <int>(",", inputIds)), function);

                                    SetStatus(HttpStatusCode.Forbidden);
                                }
                                
                            }                           
                        }
                        else
                        {
                            // The view exists but none of its handlers came back for this user,
                            // which is reported as PreconditionFailed.
                            SetStatus(HttpStatusCode.PreconditionFailed);
                            resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEARCH_VIEW_FEDERATED_INFO_EMPTY_REALATED_HANDLER, 
                                string.Format("Current federated source [{0}] doesn't retrieve any handlers for user [{1}], possibly handlers used in federated source are not shared to current user",
                                federatedViewId, userId), function);
                        }

                        // Every outcome, errors included, is cached with its status using the
                        // expiry arguments 0 and 180, so a retry inside that window gets the same
                        // answer. saveFederatedInfo removes the entry for the id and name it
                        // saves.
                        if(resp != null)
                        {
                            //Get the searchviewdata and query from DB and store the same in the cache. As the search will not be updating often and push should not be separated.
                            Tuple<CustomSearchViewGenericResp, String, System.Net.HttpStatusCode, FederatedSearchInfo> tuple =
                                Tuple.Create(resp, query, HttpStatusCode,
                                searchInfo ?? new FederatedSearchInfo());

                            // Only caching SESearchView and datasource object for cview
                            DM2Cache.CacheImpl.AddToCustomEntityWithExpiry(federatedViewKey, tuple,
                                string.Format("UserId{0}", userId), 0, 180);
                        }
                    }


                }
                catch (System.Exception ex)
                {
                    resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_UNCATEGORIZED, ex.Message, function);
                    DM2WebLib.Utils.LogUtil.getLogger().logException(function, ex);
                    SetStatus(HttpStatusCode.InternalServerError);
                }

                return resp;
            }
        }
        
        /// <summary>
        /// Builds the same FEDERATED_INFO_&lt;id&gt;_&lt;name&gt; key and UserId&lt;n&gt; region as
        /// GetFederatedSearchViewInfos; a null name formats as empty in both. The two formats must
        /// change together.
        /// </summary>
        private void RemoveFederatedInfoFromCache(int userId, int viewId, string federatedName)
        {
            DM2Cache.CacheImpl.Remove(string.Format("FEDERATED_INFO_{0}_{1}", viewId, federatedName),
                     string.Format("UserId{0}", userId));
        }

        /// <summary>
        /// This method will fetch the report views associated for a datasource
        /// </summary>
        /// <param name="userId">userid</param>
        /// <param name="datasourceId">datasource Id</param>
        /// <param name="reportViewId">report view id</param>
        /// <param name="startOffset">startoffset</param>
        /// <param name="batchCount">Batch count</param>
        /// <param name="permissionId">Permission Ids</param>
        /// <returns>Report view generic response.</returns>
        public SESearchViewGenericResp GetReportsViews(int userId, int datasourceId, int reportViewId,
         int startOffset, int batchCount, int permissionId = 0)

        {
            // Report views are read with status type Report through the same paging getData
            // overload.
            return getData(userId, datasourceId, dbSearchHandler.SESearchViewStatusTypes.Report,
                reportViewId,
                startOffset, batchCount, permissionId);
        }

        /// <summary>
        /// This method will update report view
        /// </summary>
        /// <param name="userId">userid</param>
        /// <param name="req">report view object which need to be updated</param>
        /// <returns>Report view generic response.</returns>
        public SESearchViewGenericResp UpdateReportView(int userId, SESearchView req)
        {
            string function = "SearchViewHandler:UpdateReportView";

            SESearchViewGenericResp resp = new SESearchViewGenericResp();
            try
            {
                if (req == null)
                {
                    resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_COMMON_INVALID_INPUT,
                        string.Format("Input request is empty"), function);

                    return resp;
                }

                if (userId <= 0)
                {
                    resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_COMMON_INVALID_USER,
                        string.Format("Invalid userinformation., userid [{0}]", userId), function);

                    return resp;
                }

                if (req.dataSourceId <= 0)
                {
                    resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEACH_VIEW_NO_VALID_DATASOURCE_ID_PROVIDED,
                        string.Format("Invalid datasourceid provided., Id [{0}]", req.dataSourceId),
                        function);
                    return resp;
                }

                // Besides the checks UpdateSearchView makes, a report needs a referenceId above 0;
                // the error message calls it the handler id.
                if (req.referenceId <= 0)
                {
                    resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEARCH_VIEW_INVALID_HANDLER_INFO,
                        string.Format("Invalid handlerId provided., Id [{0}]", req.referenceId),
                        function);
                    return resp;
                }

                if (string.IsNullOrWhiteSpace(req.searchViewName))
                {
                    resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEACH_VIEW_NAME_IS_INVALID,
                        string.Format("Empty search view name provided."), function);

                    return resp;
                }

                if (string.IsNullOrWhiteSpace(req.viewInfo))
                {
                    resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEACH_VIEW_INFO_IS_INVALID,
                        string.Format("Empty search view information provided."), function);

                    return resp;
                }

                // Written with status type Report; update repeats the null and user checks.
                resp = update(userId, dbSearchHandler.SESearchViewStatusTypes.Report, req);
            }
            catch (System.Exception ex)
            {
                resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_UNCATEGORIZED,
                        ex.Message, function);
                DM2WebLib.Utils.LogUtil.getLogger().logException(function, ex);
            }

            return resp;
        }

        /// <summary>
        /// Method to delete SESearchView
        /// </summary>
        /// <param name="userId">UserId</param>
        /// <param name="statusType">View type</param>
        /// <param name="viewId">View id</param>
        /// <returns></returns>
        public Error DeleteSESearchView(int userId, dbSearchHandler.SESearchViewStatusTypes statusType, int viewId)
        {
            // Passes straight to delete. The permission and audit steps there apply only to Search
            // views.
            return delete(userId, statusType, viewId);
        }

        /// <summary>
        /// This method will return the federated search info from input handlers provided
        /// </summary>
        /// <param name="userId">user id</param>
        /// <param name="handlerIds">input handler ids</param>
        /// <returns></returns>
        private FederatedSearchInfo getDynamicFederatedSearchObj(int userId,
            List<int> handlerIds)
        {
            // Builds a FederatedSearchInfo from handler ids alone, read with READ permission. No
            // view, query or params are stored for it.
            SearchHandlerInfoResp resp = getSearchHandlerInfoRespData(
                userId, 0, dbSearchHandler.SESearchViewStatusTypes.Search, 0, handlerIds, (int)CvPredefinedPermissions.CV_PERMISSION_READ);

            FederatedSearchInfo fInfo = new FederatedSearchInfo() {
                handlerInfos = resp.handlerInfos,
                alwaysDecode = false,
                federatedParams = new Dictionary<string,List<string>>()
            };           

            return fInfo;
        }

        /// <summary>
        /// This method will return the federated search info from input view
        /// </summary>
        /// <param name="userId">user id</param>
        /// <param name="view">input view</param>
        /// <returns></returns>
        private FederatedSearchInfo getFederatedSearchObj(int userId, SESearchView view, ref string query, bool getBasicInfo = false)
        {
            string function = "SearchHandler:getFederatedSearchObj";
            FederatedSearchInfo fInfo = new FederatedSearchInfo();

            // A blank viewInfo yields an empty FederatedSearchInfo with no error.
            if (!string.IsNullOrWhiteSpace(view.viewInfo))
            {
                FederatedSearchViewInfo viewFInfo = new FederatedSearchViewInfo();

                // Parsing may also rewrite and save the stored view when it still holds the
                // comma-separated id form.
                Error error = getFederatedSearchViewInfo(userId, view, ref viewFInfo);
                if (error != null && error.errorCode > 0)
                {
                    fInfo.error = error;
                }
                else
                {
                    List<int> otherViewIds = viewFInfo.searchViewIds;
                    query = viewFInfo.query;

                    // The stored ids are resolved again with READ permission, so handlerCount
                    // counts the handlers returned for this user rather than the stored id list.
                    SearchHandlerInfoResp resp = getSearchHandlerInfoRespData(userId,
                        0, dbSearchHandler.SESearchViewStatusTypes.Search, 0, otherViewIds, (int)CvPredefinedPermissions.CV_PERMISSION_READ);

                    if (resp == null)
                    {
                        LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.VERBOSE, "No data populated for input userid {0}, datasourceId {1}, searchviewIds {2}", userId, view.dataSourceId, otherViewIds);
                    }
                    else if (resp.error != null && resp.error.errorCode > 0)
                    {
                        fInfo.error = resp.error;
                    }
                    else
                    {
                        fInfo.dataSourceId = view.dataSourceId;
                        fInfo.federateSearchId = view.searchViewId;
                        fInfo.federateSearchName = view.searchViewName;
                        fInfo.dataSourceName = view.dataSourceName;

                        if(resp.handlerInfos != null)
                        {
                            fInfo.handlerCount = resp.handlerInfos.Count;
                        }


                        // getBasicInfo keeps only ids, names and the count, and leaves
                        // handlerInfos, params and the decode flag unset.
                        if (!getBasicInfo)
                        {
                            fInfo.handlerInfos = resp.handlerInfos;
                            fInfo.alwaysDecode = viewFInfo.alwaysDecode;
                            fInfo.federatedParams = viewFInfo.federatedParams;
                        }                       
                    }
                }

                
            }

            return fInfo;
        }

        /// <summary>
        /// Parses the federated view information stored in the input view
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        private Error getFederatedSearchViewInfo(int userId, SESearchView view, ref FederatedSearchViewInfo fInfo)
        {
            Error error = null;

            string function = "SearchHandler:getFederatedSearchViewInfo";
         
            try
            {
                // JSON is the normal form. When parsing fails, the text is read as comma-separated
                // ids instead.
                fInfo = JsonConvert.DeserializeObject<FederatedSearchViewInfo>(view.viewInfo);
            }
            catch (System.Exception ex)
            {
                LogUtil.getLogger().DebugLvl(function, 1, "Failed to parse input json. Input [{0}], Exception msg [{1}]",
                        view.viewInfo, ex.Message);

                // Fall back mechanism for reading and saving comma separated values to newer version
                try
                {
                    // For example "12,15," gives [12, 15], with empty parts removed. The list is
                    // written back as JSON into view.viewInfo and saved, so the next read parses
                    // directly.
                    fInfo = new FederatedSearchViewInfo();
                    fInfo.searchViewIds = view.viewInfo.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Select(item => Convert.ToInt32(item)).ToList<int>();
                    view.viewInfo = JsonConvert.SerializeObject(fInfo);
                    // The returned error comes only from that save. If the fallback parse throws
                    // too, only the log shows it: error stays null and fInfo is a new object
                    // without ids.
                    error = saveFederatedSearchViewInfo(userId, view);
                }
                catch (System.Exception ex2)
                {
                    LogUtil.getLogger().logException(function, ex2);
                }

                LogUtil.getLogger().logException(function, ex);
            }

            return error;
        }

        /// <summary>
        /// method to save the datasource information in processed structure which has empty query
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="view"></param>
        /// <returns></returns>
        private Error saveFederatedSearchViewInfo(int userId, SESearchView view)
        {
            string function = "saveFederatedSearchViewInfo";

            Error error = null;
            
            // Writes the view with status Federated and maps the three failure shapes to an Error.
            // Success returns null.
            var viewResponse = update(userId, dbSearchHandler.SESearchViewStatusTypes.Federated, view);

            if (viewResponse == null)
            {
                error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEARCH_VIEW_DEFAULT_HANDLER_RESP_NULL,
                string.Format("Null response retrieved while saving handler [{0}]", view.searchViewName), function);
            }
            else if (viewResponse.error != null && viewResponse.error.errorCode > 0)
            {
                error = viewResponse.error;
            }
            else if (viewResponse.searchViewList == null || !viewResponse.searchViewList.Any())
            {
                error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEARCH_VIEW_DEFAULT_HANDLER_RESP_NULL,
                            string.Format("No response retrieved while saving handler [{0}] for datasource [{1}]",
                           view.searchViewName, view.dataSourceId), function);
            }

            return error;
        }

        /// <summary>
        /// This method will construct the federation query string
        /// </summary>
        /// <param name="federatedParams">federated params from input</param>
        /// <param name="alwaysDecode">for decoding the federated params</param>
        /// <returns></returns>
        private string getFederatedQuery(Dictionary<string, List<string>> federatedParams, bool alwaysDecode)
        {
            string function = "SearchHandler:getFederatedQuery";

            // Builds the federated query string. Plain entries keep their key and values, decoded
            // when alwaysDecode is set; the rawquery entry is parsed and each of its keys added
            // separately. For example, rows=[10] with rawquery=["fq=a:1&sort=x"] gives rows, fq
            // and sort entries. No section prefix or paramnames entry is added.
            List<KeyValuePair<string, List<String>>> searchQuery = new List<KeyValuePair<string, List<String>>>();

            if (federatedParams != null)
            {
                foreach (var param in federatedParams)
                {
                    if (string.IsNullOrWhiteSpace(param.Key) || param.Value == null || !param.Value.Any())
                    {
                        LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.VERBOSE, "Empty key/value provided in federated param list. Key [{0}]", param.Key ?? string.Empty);
                        continue;
                    }

                    if (IgnoreParams.isIgnoreParamExists(param.Key))
                    {
                        LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.VERBOSE, "Federated Param [{0}] is part of ignore list, so ignored", param.Key);
                        continue;
                    }

                    // Raw query params are split into their individual key-value pairs
                    if (param.Key.Equals(PredefinedParams.ParamName.RAW_QUERY))
                    {
                        // The rawquery match is ordinal and case-sensitive, so a key spelled
                        // differently is treated as a plain parameter.
                        List<string> rawParams = param.Value;

                        if (rawParams != null)
                        {
                            foreach (var pItem in rawParams)
                            {
                                if (string.IsNullOrWhiteSpace(pItem))
                                {
                                    LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.VERBOSE, "Empty raw param");
                                    continue;
                                }

                                string rawParam = pItem;

                                if (alwaysDecode)
                                {
                                    rawParam = HttpUtility.UrlDecode(pItem);
                                }

                                NameValueCollection qCollection = HttpUtility.ParseQueryString(rawParam);

                                if (qCollection == null || qCollection.Count == 0)
                                {
                                    continue;
                                }

                                foreach (var key in qCollection.AllKeys)
                                {
                                    if (IgnoreParams.isIgnoreParamExists(key))
                                    {
                                        LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.VERBOSE, "Param [{0}] part of ignore federated param list, so ignored", key);
                                        continue;
                                    }

                                    // Parsed values go in as they are, without the + re-encoding
                                    // that PopulateRawSearchParam applies.
                                    string[] rValues = qCollection.GetValues(key);

                                    searchQuery.Add(new KeyValuePair<string,List<string>>(key, rValues.ToList()));
                                }
                            }
                        }
                       
                        continue;
                    }
    
                    List<string> valueList = new List<string>();

                    foreach (var pValue in param.Value)
                    {
                        var pValueNew = alwaysDecode ? HttpUtility.UrlDecode(pValue) : pValue;
                        valueList.Add(pValueNew);
                    }

                    searchQuery.Add(new KeyValuePair<string, List<string>>(param.Key, valueList));
                }
            }

            return HttpUtil.ToQueryString(searchQuery);
        }

        /// <summary>
        /// This method will fetch DCube search handler information based on input
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="datasourceId"></param>
        /// <param name="statusType"></param>
        /// <param name="searchViewId"></param>
        /// <param name="searchViewIds"></param>
        /// <param name="permissionId"></param>
        /// <returns></returns>
        private SearchHandlerInfoResp getSearchHandlerInfoRespData(int userId,
            int datasourceId, dbSearchHandler.SESearchViewStatusTypes statusType,
            int searchViewId, List<int> searchViewIds, int permissionId)
        {
            // Reads with offset 0 and batch count 0 and converts with SEDST_UNKNOWN. getData
            // always returns an object, so the result here is never null.
            return getSearchHandlerInfoRespFromSearchViewGenericResp(getData(userId, datasourceId, statusType, searchViewId, 0, 0, searchViewIds, permissionId), SEDSType.SEDST_UNKNOWN);
        }

        /// <summary>
        /// Method to fetch the views based on input
        /// </summary>
        /// <param name="userId">						logged in userId</param>
        /// <param name="datasourceId">			datasource id for which dservers need to be returned</param>
        /// <param name="batchCount">				the number of rows to be returned in a batch. Takes 100 as default value if less than or equals 0</param>
        /// <param name="startOffset">				Index based on which the rows will be fetched</param>
        /// <param name="statusType">				Status type based on which data will be fetched from DB</param>
        /// <param name="searchViewId">			Search view based on which data will be fetched</param>
        /// <param name="permissionId">			permission id to get the entity id by supplying permission id and datasource id</param>
        /// <returns></returns>
        private SESearchViewGenericResp getData(int userId, int datasourceId, dbSearchHandler.SESearchViewStatusTypes statusType,
            int searchViewId, int startOffset, int batchCount, int permissionId)
        {
            // Overload without an id list. Passing null makes searchViewIdValues empty.
            return getData(userId, datasourceId, statusType, searchViewId, startOffset, batchCount, null, permissionId);
        }

        /// <summary>
        /// Method to fetch the views based on input
        /// </summary>
        /// <param name="userId">						logged in userId</param>
        /// <param name="datasourceId">			datasource id for which dservers need to be returned</param>
        /// <param name="batchCount">				the number of rows to be returned in a batch. Takes 100 as default value if less than or equals 0</param>
        /// <param name="startOffset">				Index based on which the rows will be fetched</param>
        /// <param name="statusType">				Status type based on which data will be fetched from DB</param>
        /// <param name="searchViewId">				Search view based on which data will be fetched</param>
        /// <param name="searchViewIds">			Search view ids commma separated</param>
        /// <param name="permissionId">			permission id to get the entity id by supplying permission id and datasource id</param>
        /// <returns></returns>
        private SESearchViewGenericResp getData(int userId, int datasourceId, dbSearchHandler.SESearchViewStatusTypes statusType,
            int searchViewId, int startOffset, int batchCount, List<int> searchViewIds, int permissionId)
        {
            string function = "SearchViewHandler:GetData";
            // Returns an empty response, with no list and no error, when no rows match. Only an
            // invalid user or an exception sets error.
            SESearchViewGenericResp resp = new SESearchViewGenericResp();

            try
            {
                if (userId <= 0)
                {
                    resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_COMMON_INVALID_USER,
                        string.Format("Invalid userinformation., userid [{0}]", userId), function);

                    return resp;
                }

                // Ids go to the database as one comma-separated string, e.g. [4, 9] becomes "4,9";
                // a null or empty list gives an empty string.
                string searchViewIdValues = ((searchViewIds != null) && searchViewIds.Any()) ? String.Join<int>(",", searchViewIds.ToArray()) : string.Empty;

                dbSearchHandler db = new dbSearchHandler();

                DataTable dt = db.GetSearchView(userId, datasourceId, searchViewId, statusType, startOffset, batchCount, false,
                    searchViewIdValues, permissionId);

                if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
                {
                    LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.VERBOSE, "No rows returned for input userid {0}, datasourceId {1}, searchviewId {2}",
                        userId, datasourceId, searchViewId);
                    return resp;
                }

                resp.searchViewList = populateSearchViewList(dt);

            }
            catch (System.Exception ex)
            {
                resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_UNCATEGORIZED,
                    ex.Message, function);
                LogUtil.getLogger().logException(function, ex);
            }

            return resp;
        }

        /// <summary>
        /// Finds the handlers the user may use for the input entities. The DataTable from
        /// GetDynamicFederatedDataSourceInfo is cached under DYNAMIC_HANDLER_INFO_&lt;entity info
        /// text&gt; in the user's region with expiry arguments 0 and 180. It is then turned into
        /// views with cloud and core duplicates collapsed.
        /// </summary>
        private CustomSearchViewGenericResp getDynamicSearchHandlerInfo(int userId, DynamicEntityInfo entityInput)
        {
            string function = "SearchViewHandler:getDynamicSearchHandlerInfo";
            EvDebugDM2Wrapper log = DM2WebLib.Utils.LogUtil.getLogger();

            string dbErrorMsg = null;
            DataTable dt = null;

            CustomSearchViewGenericResp resp =new CustomSearchViewGenericResp();

            try
            {
                if (userId <= 0)
                {
                    resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_COMMON_INVALID_USER,
                        string.Format("Invalid userinformation., userid [{0}]", userId), function);

                    return resp;
                }

                string fedViewKey = string.Format("DYNAMIC_HANDLER_INFO_{0}", entityInput.ToString());
                string cacheKey = string.Format("UserId{0}", userId);

                object temp = DM2WebLib.DM2Cache.CacheImpl.Get(fedViewKey, cacheKey);
                // A cached DataTable skips the database call, and dbErrorMsg then stays null.
                bool dtAvailable = temp is DataTable? true: false; 
                dt = dtAvailable ? temp as DataTable : new dbSearchHandler().GetDynamicFederatedDataSourceInfo(userId, entityInput.entityType,
                entityInput.entityIds, entityInput.handlerName, entityInput.applyExtendedFileSecurityFilter, entityInput.DatasourceTypeName, 
                entityInput.reportsSearch, ref dbErrorMsg);

                if (!string.IsNullOrWhiteSpace(dbErrorMsg))
                {
                    resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_COMMON_DSHANDLER_DB_ERROR,
                           dbErrorMsg, function);
                }
                else if (!dtAvailable && dt != null)
                {
                    // Only a freshly read table with no database error message is cached.
                    DM2WebLib.DM2Cache.CacheImpl.AddToCustomEntityWithExpiry(fedViewKey, dt, cacheKey, 0, 180);
                }
            }
            catch (System.Exception e)
            {
                dbErrorMsg = String.Format("Unhandled database error: [{0}]", e.Message);
                resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_UNCATEGORIZED, dbErrorMsg, function);
                log.logException(function, e);
            }
            // With a missing or empty table, this error replaces any error set above, including a
            // database failure. GetDynamicFederatedSearchViewInfo turns this code into Forbidden.
            if (dt != null && dt.Rows.Count > 0)
            {
                resp.searchViewList = populateCustomSearchViewList(dt, false);
            }
            else
            {
                resp.error = new DM2ContentIndexingMsg.Error() {
                    errorCode = (int)SEAErrCode.SEA_ERR_FED_NO_INPUT_ENTITY_ACCESS,
                    errLogMessage = "No handler found on which user has permissions for requested entity"
                }; 
            }
            return resp;
        }

        /// <summary>
        /// Method to fetch the views along with their datasource information
        /// </summary>
        /// <param name="userId">						logged in userId</param>
        /// <param name="datasourceId">			datasource id for which dservers need to be returned</param>
        /// <param name="statusType">				Status type based on which data will be fetched from DB</param>
        /// <param name="searchViewId">				Search view based on which data will be fetched</param>
        /// <param name="searchViewIds">			Search view ids commma separated</param>
        /// <param name="permissionId">			permission id to get the entity id by supplying permission id and datasource id</param>
        /// <param name="fetchDuplicateCvCloudInfo">	keep views sharing the same cloud and core</param>
        /// <returns></returns>
        private CustomSearchViewGenericResp getDataWithCoreInfo(int userId, int datasourceId, dbSearchHandler.SESearchViewStatusTypes statusType,
                  int searchViewId, List<int> searchViewIds, int permissionId, bool fetchDuplicateCvCloudInfo)
        {
            string function = "SearchViewHandler:GetData";

            CustomSearchViewGenericResp resp = new CustomSearchViewGenericResp();

            try
            {
                if (userId <= 0)
                {
                    resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_COMMON_INVALID_USER,
                        string.Format("Invalid user information., userid [{0}]", userId), function);

                    return resp;
                }

                string searchViewIdValues = ((searchViewIds != null) && searchViewIds.Any()) ? String.Join<int>(",", searchViewIds.ToArray()) : string.Empty;

                dbSearchHandler db = new dbSearchHandler();

                // Same flow as getData, but it reads view rows joined with collection and data
                // source columns, with no paging, and returns CustomSearchViewObj pairs.
                DataTable dt = db.GetSearchViewWithCollectionInfo(userId, datasourceId, searchViewId, statusType, searchViewIdValues, permissionId);

                if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
                {
                    LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.VERBOSE, "No rows returned for input userid {0}, datasourceId {1}, searchviewId {2}, searchviewIds",
                        userId, datasourceId, searchViewId, searchViewIdValues);
                    return resp;
                }

                resp.searchViewList = populateCustomSearchViewList(dt, fetchDuplicateCvCloudInfo);

            }
            catch (System.Exception ex)
            {
                resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_UNCATEGORIZED,
                    ex.Message, function);
                LogUtil.getLogger().logException(function, ex);
            }

            return resp;
        }

        /// <summary>
        /// Update view information
        /// </summary>
        /// <param name="userId">					logged in user id</param>
        /// <param name="statusType">			status type</param>
        /// <param name="req">						SearchView object which contain contact details (type, name, info)</param>
        /// <returns>SESearchViewGenericResp Object</returns>
        private SESearchViewGenericResp update(int userId, dbSearchHandler.SESearchViewStatusTypes statusType, SESearchView req)
        {
            string function = "SearchViewHandler:UpdateSearchView";

            SESearchViewGenericResp resp = new SESearchViewGenericResp();

            try
            {
                if (req == null)
                {
                    resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_COMMON_INVALID_INPUT, string.Format("Input request is empty"), function);

                    return resp;
                }

                if (userId <= 0)
                {
                    resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_COMMON_INVALID_USER,
                        string.Format("Invalid userinformation., userid [{0}]", userId), function);

                    return resp;
                }

                int errCode = 0;
                string errMsg = string.Empty;

                // Writes one view row with the given status type. errCode and errMsg come back by
                // ref beside the table of saved rows.
                DataTable dt = new DM2WebDB.sea.dbSearchHandler().UpdateSearchView(userId, req,
                    statusType, ref errCode, ref errMsg);

                // A database error code above 0 wins over any rows returned, and a blank message
                // is replaced by a generic one.
                if (errCode > 0)
                {
                    if (string.IsNullOrWhiteSpace(errMsg))
                    {
                        errMsg = "Failed to perform update of search view";
                    }

                    resp.error = utils.AddMsgError(errCode, errMsg, function);
                    return resp;
                }

                // No rows after a write counts as failure even when errCode is 0.
                if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
                {
                    resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEARCH_VIEW_EMPTY_RESP_AFTER_UPDATE,
                        string.Format("No rows returned after update operation"),
                        function);

                    return resp;
                }

                resp.searchViewList = populateSearchViewList(dt);
            }
            catch (System.Exception ex)
            {
                resp.error = utils.AddMsgError((int)SEAErrCode.SEA_ERR_UNCATEGORIZED,
                    ex.Message, function);
                DM2WebLib.Utils.LogUtil.getLogger().logException(function, ex);
            }

            return resp;
        }

        /// <summary>
        /// Method to delete SESearchView
        /// </summary>
        /// <param name="userId">UserId</param>
        /// <param name="statusType">View type</param>
        /// <param name="searchViewId">View id</param>
        /// <returns></returns>
        private Error delete(int userId, dbSearchHandler.SESearchViewStatusTypes statusType, int searchViewId)
        {
            string function = "SearchViewHandler:Delete";

            
            Error resp = new Error();

            try
            {
                List<int> handlerPermissions = new List<int>();

                // Delete rights are DELETE, plus DELETE_METADATA_TABLE when
                // CommCellType.IsMspCommCell is false.
                handlerPermissions.Add((int)CvPredefinedPermissions.CV_PERMISSION_DELETE);

                if (!DM2WebDB.CommCellType.IsMspCommCell)
                {
                    handlerPermissions.Add((int)CvPredefinedPermissions.CV_PERMISSION_DELETE_METADATA_TABLE);
                }
                
                if (userId <= 0)
                {
                    resp = utils.AddMsgError((int)SEAErrCode.SEA_ERR_COMMON_INVALID_USER,
                        string.Format("Invalid userinformation., userid [{0}]", userId), function);

                    return resp;
                }

                if (searchViewId <= 0)
                {
                    resp = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEACH_VIEW_INVALID_SEARCH_VIEW_ID_PROVIDED,
                               string.Format("Invalid search view Id is provided ., searchViewId [{0}]",
                                searchViewId), function);

                    return resp;

                }

                // Only Search views are permission-checked here. Other status types go straight to
                // the database call, which still receives userId.
                if (statusType == dbSearchHandler.SESearchViewStatusTypes.Search && !new DM2WebDB.dmSecurity().CheckPermissionOnEntity
                    (userId, handlerPermissions, dbSearchHandler.GetSearchViewEntityType(statusType), searchViewId))
                {
                    resp = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEACH_VIEW_UNAUTHORIZED_DELETE_USER,
                               string.Format("Current user doesn't have delete permission on searchViewId [{0}]",
                                searchViewId), function);
                    return resp;
                }

                string dsName = null;
                string handlerName = null;

                // For Search views the handler and data source names are read first for the audit,
                // because the row is gone after the delete. When that read returns nothing,
                // placeholders such as "Id: 17" and "Not Available" are audited.
                if(statusType == dbSearchHandler.SESearchViewStatusTypes.Search)
                {
                    var searchInfo =  getData(userId, 0, statusType, searchViewId, 0, 0, (int) CvPredefinedPermissions.CV_PERMISSION_DELETE);

                    if (searchInfo != null && searchInfo.searchViewList != null && searchInfo.searchViewList.Count > 0)
                    {
                        handlerName = searchInfo.searchViewList[0].searchViewName;
                        dsName = searchInfo.searchViewList[0].dataSourceName;
                    }
                    else
                    {
                        dsName = "Not Available";
                        handlerName = "Id: " + searchViewId.ToString();
                    }
                }

                DataTable dt = new DM2WebDB.sea.dbSearchHandler().DeleteSearchView(userId, searchViewId, statusType);

                if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
                {
                    resp = utils.AddMsgError((int)SEAErrCode.SEA_ERR_SEARCH_VIEW_EMPTY_RESP_AFTER_DELETE,
                        string.Format("No rows returned after delete operation"),
                        function);

                    return resp;
                }

                // The database reports its outcome in the first row's ErrorCode and ErrorMsg
                // columns; a null ErrorCode counts as 0.
                var row = dt.Rows[0];
                int errCode = row.Field<int?>("ErrorCode").GetValueOrDefault();
                string errMsg = row.Field<string>("ErrorMsg");

                // Logs at level 1 for a failure and level 2 for success.
                LogUtil.getLogger().DebugLvl(function, errCode > 0 ? 1 : 2,
                "Delete response returned errorcode {0} and error message {1}", errCode, errMsg);

                if (errCode > 0)
                {
                    resp = new Error()
                    {
                        errorCode = errCode,
                        errLogMessage = errMsg
                    };

                    return resp;
                }

                // The audit entry is written only for Search views and only after the database
                // reported success.
                if(statusType == dbSearchHandler.SESearchViewStatusTypes.Search)
                {
                    new DCubeAudit().DeleteHandler(userId, dsName, handlerName);
                }
                

                // Success is returned as an Error object with errorCode 0, not as null.
                resp = new Error()
                {
                    errorCode = 0
                };
            }
            catch (System.Exception ex)
            {
                resp = utils.AddMsgError((int)SEAErrCode.SEA_ERR_UNCATEGORIZED,
                    ex.Message, function);
                DM2WebLib.Utils.LogUtil.getLogger().logException(function, ex);
            }

            return resp;
        }

        /// <summary>
        /// One SESearchView per row, in table order. A null or empty table gives an empty list,
        /// never null.
        /// </summary>
        private List<SESearchView> populateSearchViewList(DataTable dt)
        {
            List<SESearchView> viewList = new List<SESearchView>();

            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    viewList.Add(convertDtToSearchView(row));
                }
            }

            return viewList;
        }

        /// <summary>
        /// Pairs each row's data source info with its view. Unless fetchDuplicateCVCloudInfo is
        /// set, a row whose cloudID and actualCoreName match an earlier kept row is skipped. Rows
        /// for views 3 and 5 on cloud 2 with core c1 keep only view 3.
        /// </summary>
        private List<CustomSearchViewObj> populateCustomSearchViewList(DataTable dt, bool fetchDuplicateCVCloudInfo)
        {
            string function = "SearchViewHandler:populateCustomSearchViewList";

            List<CustomSearchViewObj> viewList = new List<CustomSearchViewObj>();

            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    CustomSearchViewObj searchViewObj = new CustomSearchViewObj()
                    {
                        datasourceInfo = DatasourceHandler.ConvertDataRowToDatsourceInfo(row, false, false),
                        searchview = convertDtToSearchView(row),
                    };

                    // Each row is compared with every view kept so far, so the first row for a
                    // cloud and core pair is the one that survives.
                    if(!fetchDuplicateCVCloudInfo && viewList.Exists(x => x.datasourceInfo.cloudID == searchViewObj.datasourceInfo.cloudID &&
                        x.datasourceInfo.actualCoreName == searchViewObj.datasourceInfo.actualCoreName))
                    {
                        LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.VERBOSE, "Skipping duplicate search view {0} for cloud id {1} actualCoreName {2}",
                            searchViewObj.searchview.searchViewId, searchViewObj.datasourceInfo.cloudID, searchViewObj.datasourceInfo.actualCoreName);
                        continue;
                    }

                    viewList.Add(searchViewObj);
                }
            }

            return viewList;
        }

        /// <summary>
        /// Convert cvSEViews DataRow object to SESearchView object
        /// </summary>
        /// <param name="row"> Datatable row</param>
        /// <returns> SearchView object</returns>
        private SESearchView convertDtToSearchView(DataRow row)

        {
            // Null integer columns become 0 through GetValueOrDefault, while string columns may
            // stay null.
            SESearchView envXMLContact = new SESearchView()
            {
                dataSourceId =
                    row.Field<int?>(dbSearchHandler.ESESearchView.DataSourceId.ToString()).GetValueOrDefault(),
                dataSourceName =
                    row.Field<string>(dbSearchHandler.ESESearchView.DataSourceName.ToString())
            };

            // An empty or null type column leaves SEDST_UNKNOWN. A non-empty value goes through
            // Enum.TryParse, which accepts member names or numbers and, when parsing fails, sets
            // pType to the enum's zero value.
            string dsType = row.Field<string>(dbSearchHandler.ESESearchView.DataSourceType.ToString());
            SEDSType pType = SEDSType.SEDST_UNKNOWN;

            if (!string.IsNullOrEmpty(dsType))
            {
                Enum.TryParse<SEDSType>(dsType, out pType);
            }

            envXMLContact.dataSourceType = pType;            

            envXMLContact.searchViewId = 
                row.Field<int?>(dbSearchHandler.ESESearchView.SearchViewId.ToString()).GetValueOrDefault();

            envXMLContact.ownerUserId =
                row.Field<int?>(dbSearchHandler.ESESearchView.OwnerUserId.ToString()).GetValueOrDefault();

            envXMLContact.modifiedByUserId =
                row.Field<int?>(dbSearchHandler.ESESearchView.ModifiedByUser.ToString()).GetValueOrDefault();

            envXMLContact.status = 
                row.Field<int?>(dbSearchHandler.ESESearchView.Status.ToString()).GetValueOrDefault();

            envXMLContact.attribute = 
                row.Field<int?>(dbSearchHandler.ESESearchView.Attribute.ToString()).GetValueOrDefault();

            envXMLContact.searchViewName =
                row.Field<string>(dbSearchHandler.ESESearchView.SearchViewName.ToString());

            envXMLContact.viewInfo =
                row.Field<string>(dbSearchHandler.ESESearchView.ViewInfo.ToString());

            // A null date becomes DateTime's default value before it is converted to Unix time.
            DateTime tDateTime =
                row.Field<DateTime?>(dbSearchHandler.ESESearchView.CreatedOn.ToString()).GetValueOrDefault();

            envXMLContact.createUTCTime = DM2WebLib.Utilities.getUnixTimeFromDateTime(tDateTime);

            tDateTime =
                row.Field<DateTime?>(dbSearchHandler.ESESearchView.ModifiedOn.ToString()).GetValueOrDefault();

            envXMLContact.modifiedUTCTime = DM2WebLib.Utilities.getUnixTimeFromDateTime(tDateTime);

            envXMLContact.referenceId =
                row.Field<int?>(dbSearchHandler.ESESearchView.ReferenceId.ToString()).GetValueOrDefault();

            envXMLContact.ownerType =
                row.Field<int?>(dbSearchHandler.ESESearchView.OwnerType.ToString()).GetValueOrDefault();

            return envXMLContact;
        }

        /// <summary>
        /// Method to convert the input handlerinfo to searchview object
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="dbValue"></param>
        /// <returns></returns>
        public static SESearchView getSearchViewFromSearchHandler(SearchHandlerInfo handler, string dbValue)
        {
            // Maps handler fields onto a new view. Status, owner and time fields are not set here.
            return new SESearchView()
            {
                searchViewId = handler.handlerId,
                dataSourceId = handler.dataSourceId,
                searchViewName = handler.handlerName,
                viewInfo = dbValue,
                attribute = handler.attribute
            };
        }

        /// <summary>
        /// Method to populate the dBSearchHandler object
        /// </summary>
        /// <param name="searchView"></param>
        /// <returns></returns>
        public static DBSearchHandler getDBSearchHandlerFromSearchView(SESearchView searchView)
        {
            DBSearchHandler dbSearch = null;

            // Returns null unless the view exists, has non-blank viewInfo and has status 1.
            // Otherwise it returns the stored query, input handler and dynamic variables.
            if (searchView != null && !string.IsNullOrWhiteSpace(searchView.viewInfo) && searchView.status == 1)
            {
                dbSearch = SEACommonUtils.DeserializeJson<DBSearchHandler>(searchView.viewInfo);             
            }

            return dbSearch;
        }


        /// <summary>
        /// Method to populate the searchHandlerInfo object
        /// </summary>
        /// <param name="searchView"></param>
        /// <returns></returns>
        public static SearchHandlerInfo getSearchHandlerInfoFromSearchView(SESearchView searchView, SEDSType type, bool ignoreHandlerInfo = false)
        {
            SearchHandlerInfo handlerInfo = null;

            // Returns null for a missing view or a status other than 1. When type is not
            // SEDST_UNKNOWN, a view of a different data source type also gives null.
            if (searchView != null && searchView.status == 1)
            {
                // Only when the type is equal to input searchview's datasourceType
                if (type == SEDSType.SEDST_UNKNOWN || type == searchView.dataSourceType)
                {
                    // A blank viewInfo gives an empty DBSearchHandler. When deserialization yields
                    // null or ignoreHandlerInfo is set, handlerInfo is a new empty HandlerInfo,
                    // which keeps large listings small.
                    DBSearchHandler dbSearch = string.IsNullOrWhiteSpace(searchView.viewInfo)? new DBSearchHandler() :
                       SEACommonUtils.DeserializeJson<DBSearchHandler>(searchView.viewInfo);

                    handlerInfo = new SearchHandlerInfo()
                    {
                        dataSourceId = searchView.dataSourceId,
                        handlerId = searchView.searchViewId,
                        handlerName = searchView.searchViewName,
                        handlerInfo = dbSearch != null && !ignoreHandlerInfo ? dbSearch.inputHandler : new HandlerInfo(),
                        dataSourceName = searchView.dataSourceName,
                        attribute = searchView.attribute,
                        datasourceType = searchView.dataSourceType
                    };
                }                
            }

            return handlerInfo;
        }

        /// <summary>
        /// Method to populate the searchHandlerInfoResp object from  SESearchViewGenericResp
        /// </summary>
        /// <param name="viewGenericResp"></param>
        /// <returns></returns>
        public static SearchHandlerInfoResp getSearchHandlerInfoRespFromSearchViewGenericResp(SESearchViewGenericResp viewGenericResp, SEDSType type, bool ignoreHandlerInfo = false)
        {
            SearchHandlerInfoResp resp = null;

            string function = "HandlerInfoRespFromSearchViewResp";
            // Null in gives null out. An error in the input is copied and no handlers are listed;
            // otherwise each view that converts is added, and the rest are logged and dropped.
            if (viewGenericResp != null)
            {
                resp = new SearchHandlerInfoResp();

                if (viewGenericResp.error != null && viewGenericResp.error.errorCode > 0)
                {
                    resp.error = viewGenericResp.error;
                }
                else if (viewGenericResp.searchViewList != null)
                {
                    resp.handlerInfos = new List<SearchHandlerInfo>();

                    foreach (var item in viewGenericResp.searchViewList)
                    {
                        SearchHandlerInfo handlerInfo = getSearchHandlerInfoFromSearchView(item, type, ignoreHandlerInfo);

                        if (handlerInfo != null)
                        {
                            resp.handlerInfos.Add(handlerInfo);
                        }
                        else
                        {
                            LogUtil.getLogger().DebugLvl(
                                function, DEBUG_LVL.VERBOSE, "HandlerInfo object couldn't be converted and returned null. Object [{0}]", SEACommonUtils.SerializeJson(item));
                        }
                    }
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(function, DEBUG_LVL.VERBOSE, "No data is retrieved.Object [{0}]", SEACommonUtils.SerializeJson(viewGenericResp));
                }
            }
            return resp;
        }

        /// <summary>
        /// Method to get the query and other information from the search perspective
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="handlerId"></param>
        /// <param name="searchType"></param>
        /// <param name="dataObject"></param>
        /// <param name="queryString"></param>
        /// <param name="searchViewInfo"></param>
        /// <returns></returns>
        public Error getSearchQuery(int userId, int handlerId, DCubeSearch.DCubeSearchType searchType, object dataObject,
            ref String queryString, ref global::com.pelvevel.biz.sea.customobjects.CustomSearchViewGenericResp searchViewInfo)
        {
            global::com.pelvevel.biz.sea.DCubeSearch dCube = new DCubeSearch();

            // getInstance chooses the search implementation for searchType. init must run before
            // DoGetDefaultSearchQuery, which fills the query string and view info for the handler.
            DCubeSearch.BaseSearch search = dCube.getInstance(searchType);

            search.init(dataObject);

            return search.DoGetDefaultSearchQuery(userId, handlerId, ref queryString, ref searchViewInfo);
        }

        /// <summary>
        /// Method to get the query and other information from the search perspective
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="handlerId"></param>
        /// <param name="searchType"></param>
        /// <param name="dataObject"></param>
        /// <param name="queryString"></param>
        /// <param name="searchViewInfo"></param>
        /// <param name="searchParams"></param>
        /// <returns></returns>
        public Error getSearchQuery(int userId, int handlerId, DCubeSearch.DCubeSearchType searchType, object dataObject,
           ref String queryString, ref global::com.pelvevel.biz.sea.customobjects.CustomSearchViewGenericResp searchViewInfo, ref List<NameValuePair> searchParams)
        {
            global::com.pelvevel.biz.sea.DCubeSearch dCube = new DCubeSearch();

            DCubeSearch.BaseSearch search = dCube.getInstance(searchType);
            search.init(dataObject);
            Error error = search.DoGetDefaultSearchQuery(userId, handlerId, ref queryString, ref searchViewInfo);
            // Parameter processing runs only when a list was given and the query step returned a
            // non-null Error with errorCode 0 or less. A null Error leaves searchParams as passed.
            if (error != null && error.errorCode <= 0 && searchParams != null)
            {
                System.Collections.Specialized.NameValueCollection nvCollection = new System.Collections.Specialized.NameValueCollection();
                // Pairs are loaded into a NameValueCollection so ProcessSpecialParams can work on
                // them by key. Repeated keys collect their values, e.g. fq=a and fq=b become one
                // fq key with two values.
                searchParams.ForEach((pair) => { nvCollection.Add(pair.key, pair.value); });
                search.ProcessSpecialParams(ref nvCollection);
                searchParams.Clear();
                // The old list has just been cleared, and the ref variable now points at a new
                // list with one pair per value. The caller sees the processed list, while any
                // other holder of the old list sees it empty.
                searchParams = nvCollection.AllKeys.SelectMany(nvCollection.GetValues,
                    (k, v) => new NameValuePair() { key = k, value = v }
                    ).ToList<NameValuePair>();
            }
            return error;
        }

        #region Predifined SearchParams
        /// <summary>
        /// This class contains the supported set of searchparams that can be set to provide easy to use and consume the DCube search
        /// Static class -- Which can be used globally
        /// 
        /// Static method to get all fields and its respective values by creating a proper structure
        /// </summary>
        public class PredefinedParams
        {
            #region Singleton Pattern Creation
            /// <summary>
            /// Shared tables: searchParams drives handler saves through getParam, and
            /// federatedParams is what GetFederatedSearchParams hands out.
            /// </summary>
            private static object lockobj = new object();

            private static SearchParams searchParams = null;
            private static SearchParams federatedParams = null;

            /// <summary>
            /// C# runs a static constructor once, before the first access to any static member, so
            /// both tables are complete before getParam or the getters read them.
            /// </summary>
            static PredefinedParams()
            {
                if (searchParams == null || federatedParams == null)
                {
                    lock (lockobj)
                    {
                        if (searchParams == null)
                        {
                            // For creating the current object
                            searchParams = new SearchParams();

                            // For storing all the associated paramters for search
                            Dictionary<string, SearchParam> sParams = new Dictionary<string, SearchParam>();

                            // Will return back a collection that will contain Name and its respective values
                            searchParams.searchParams = sParams;

                            // fq is multi-valued, placed in appends by default, and allowed in
                            // defaults or appends.
                            sParams.Add(ParamName.FQ, new SearchParam()
                            {
                                paramName = ParamName.FQ,
                                attribute = 0,
                                isMultiValued = true,
                                disable = false,
                                defaultContainer = ParamContainers.APPENDS,
                                containers = new List<ParamContainers>()
                    {
                        ParamContainers.DEFAULT, ParamContainers.APPENDS
                    }
                            });

                            sParams.Add(ParamName.ROWS, new SearchParam()
                            {
                                paramName = ParamName.ROWS,
                                attribute = 0,
                                isMultiValued = false,
                                disable = false,
                                defaultContainer = ParamContainers.DEFAULT,
                                containers = new List<ParamContainers>()
                    {
                        ParamContainers.DEFAULT
                    }
                            });

                            sParams.Add(ParamName.WT, new SearchParam()
                            {
                                paramName = ParamName.WT,
                                attribute = 0,
                                isMultiValued = false,
                                disable = false,
                                defaultContainer = ParamContainers.DEFAULT,
                                containers = new List<ParamContainers>()
                    {
                        ParamContainers.DEFAULT
                    }
                            });
                            
                            // facet.field is the only entry in this table flagged AddAsFlatValue,
                            // so it is the only key the populate methods also copy under its bare
                            // name. It may sit in appends or invariants.
                            sParams.Add(ParamName.FACET_FIELD, new SearchParam()
                            {
                                paramName = ParamName.FACET_FIELD,
                                attribute = Attribute.AddAsFlatValue,
                                isMultiValued = true,
                                disable = false,
                                defaultContainer = ParamContainers.APPENDS,
                                containers = new List<ParamContainers>()
                    {
                        ParamContainers.APPENDS, ParamContainers.INVARIANTS
                    }
                            });
                        }

                        if (federatedParams == null)
                        {
                            // For creating the current object
                            federatedParams = new SearchParams();
                            Dictionary<string, SearchParam> sParams = new Dictionary<string, SearchParam>();
                            // Will return back a collection that will contain Name and its respective values
                            federatedParams.searchParams = sParams;
                            // The federated table holds rows, wt, facet and facet.field, all
                            // single-valued, flagged AddAsFlatValue, and using container NONE.
                            sParams.Add(ParamName.ROWS, new SearchParam()
                            {
                                paramName = ParamName.ROWS,
                                attribute = Attribute.AddAsFlatValue,
                                isMultiValued = false,
                                disable = false,
                                defaultContainer = ParamContainers.NONE,
                                containers = new List<ParamContainers>()
                    {
                        ParamContainers.NONE
                    }
                            });

                            sParams.Add(ParamName.WT, new SearchParam()
                            {
                                paramName = ParamName.WT,
                                attribute = Attribute.AddAsFlatValue,
                                isMultiValued = false,
                                disable = false,
                                defaultContainer = ParamContainers.NONE,
                                containers = new List<ParamContainers>()
                    {
                        ParamContainers.NONE
                    }
                            });

                            sParams.Add(ParamName.FACET, new SearchParam()
                            {
                                paramName = ParamName.FACET,
                                attribute = Attribute.AddAsFlatValue,
                                isMultiValued = false,
                                disable = false,
                                defaultContainer = ParamContainers.NONE,
                                containers = new List<ParamContainers>()
                    {
                        ParamContainers.NONE
                    }
                            });

                            sParams.Add(ParamName.FACET_FIELD, new SearchParam()
                            {
                                paramName = ParamName.FACET_FIELD,
                                attribute = Attribute.AddAsFlatValue,
                                isMultiValued = false,
                                disable = false,
                                defaultContainer = ParamContainers.NONE,
                                containers = new List<ParamContainers>()
                    {
                        ParamContainers.NONE
                    }
                            });
                        }
                    }
                }
            }
            #endregion Singleton Pattern Creation


            /// <summary>
            /// Return the searchParams object containing all the supported fields
            /// </summary>
            /// <returns></returns>
            public static SearchParams getSearchParams()
            {
                // Returns the shared instance, not a copy.
                return searchParams;
            }

            /// <summary>
            /// Return the federated searchParams object containing all the supported fields
            /// </summary>
            /// <returns></returns>
            public static SearchParams getFederatedParams()
            {
                return federatedParams;
            }

            /// <summary>
            /// Lists the search table's keys only: fq, rows, wt and facet.field.
            /// </summary>
            public static List<string> getParamNames()
            {
                return searchParams.searchParams.Keys.ToList();
            }

            public static bool isParamValid(string name)
            {
                // True only for a non-blank name present in the search table. The dictionary uses
                // the default comparer, so the match is case-sensitive.
                return !string.IsNullOrWhiteSpace(name) && searchParams.searchParams.ContainsKey(name);
            }

            public static SearchParam getParam(string name)
            {
                // Blank or unknown names give null. Lookups use the search table only.
                if (!string.IsNullOrWhiteSpace(name) && searchParams.searchParams.ContainsKey(name))
                {
                    return searchParams.searchParams[name];
                }

                return null;
            }

            /// <summary>
            /// Contains the list of predefined param names
            /// </summary>
            public class ParamName
            {
                public static string FQ = "fq";
                public static string FL = "fl";
                /// <summary>
                /// rawquery is the federated params key whose values are whole query strings;
                /// getFederatedQuery splits them into their own keys.
                /// </summary>
                public static string RAW_QUERY = "rawquery";
                public static string DF = "df";
                public static string FACET = "facet";
                /// <summary>
                /// Static field initializers run in declaration order, so FACET is set before these
                /// three, giving facet.query, facet.field and facet.limit.
                /// </summary>
                public static string FACET_QUERY = FACET + ".query";
                public static string FACET_FIELD = FACET + ".field";
                public static string FACET_LIMIT = FACET + ".limit";
                public static string QF = "qf";
                public static string ROWS = "rows";
                public static string WT = "wt";
                public static string SORT = "sort";
            }

            public struct Attribute
            {
                /// <summary>
                /// Bit flag tested with &amp;, so any further flag needs its own distinct bit.
                /// </summary>
                public const int AddAsFlatValue = 0x1;
            }
        }
        #endregion Predifined SearchParams

        #region Ignore Params

        /// <summary>
        /// This class holds the list of parameter names that has to be ignored
        /// </summary>
        public static class IgnoreParams
        {
            // We can't rely on same set of ignore list. So cvinvariant, cvappend and cvdefaults is used to retrieve the first set of ignore paramemters
            private static List<string> ignoreList = new List<string>(){ "shard.", "omitHeader", "cvdefaults.", "cvappend.", "cvinvariant.", "shards.info"};

            public static List<string> getIgnoreParamList()
            {
                // Returns the live list, so anything added to it changes every later check.
                return ignoreList;
            }

            /// <summary>
            /// Prefix match with String.StartsWith, which is case-sensitive, so shards.info and
            /// shard.x are ignored but Shard.x is not. Null or blank names are never ignored.
            /// </summary>
            public static bool isIgnoreParamExists(string paramName)
            {
                return (!string.IsNullOrWhiteSpace(paramName) && ignoreList.Exists(item => paramName.StartsWith(item)));
            }

            /// <summary>
            /// Null or blank input is returned unchanged. Otherwise the query is parsed, ignored
            /// keys are removed and the rest is rebuilt, so "q=x&amp;omitHeader=true" keeps only
            /// the q pair.
            /// </summary>
            public static string removeIgnoreParams(string inputQuery)
            {
                string removedIgnoredParamsQuery = inputQuery;

                if(!string.IsNullOrWhiteSpace(inputQuery))
                {
                    removedIgnoredParamsQuery = HttpUtil.ToQueryString(removeFromCollection(HttpUtility.ParseQueryString(inputQuery)));
                }
                
                return removedIgnoredParamsQuery; 
            }

            /// <summary>
            /// Removes keys from the passed collection itself, then rebuilds a query string. A null
            /// or empty collection gives an empty string.
            /// </summary>
            public static string removeIgnoreParams(NameValueCollection inputCollection)
            {
                string removedIgnoreParamsQuery = string.Empty;

                if (inputCollection != null && inputCollection.Count > 0)
                {
                    inputCollection = removeFromCollection(inputCollection);
                    removedIgnoreParamsQuery = HttpUtil.ToQueryString(inputCollection);                    
                }

                return removedIgnoreParamsQuery;
            }

            /// <summary>
            /// Removes every key with an ignored prefix in place and returns the same collection;
            /// all values under a removed key go with it.
            /// </summary>
            public static NameValueCollection removeFromCollection(NameValueCollection inputCollection)
            {
                if (inputCollection != null &&  inputCollection.Count > 0)
                {
                    // A null key from a segment without = is kept, because isIgnoreParamExists
                    // never ignores null.
                    var ignoredKeys = inputCollection.AllKeys.Where(item => isIgnoreParamExists(item)).Select(item => item);
                    
                    if(ignoredKeys != null && ignoredKeys.Any())
                    {
                        foreach(var key in ignoredKeys)
                        {
                            inputCollection.Remove(key);
                        }
                    }
                }

                return inputCollection;
            }
        }
        #endregion Ignore Params
    }
}
