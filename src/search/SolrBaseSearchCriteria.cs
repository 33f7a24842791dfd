/*
 * Builds and runs Solr queries from a search request that is kept in shared fields. init processes
 * the request, sets cloud, multi-node and schema modes from the CI server list, creates an empty
 * response and the search parameters, and then initialises the search engine. Later query builders
 * rely on that state. Entry points either use the state that init left or set searchRequest
 * themselves. Each one assembles partial criteria through the Build* methods into the q* string
 * fields, combines them into one query and executes it through QueryLayer. JSON sync searches are
 * first checked against the sync version and cloud mode, and their results can gain preview HTML.
 * Executed queries are added to the search report and, when allowed, saved to the database with
 * the passwords blanked in the stored XML.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using DataPrototypes;

using databrowseMsg;

using DM2ContentIndexingDataContract;

using DM2ContentIndexingMsg;

using DM2WebDB;

using DM2WebLib;
using DM2WebLib.Utils;

using Pelvevel.InfoRetrieval;
using static Pelvevel.InfoRetrieval.Constants;
using com.pelvevel.biz.common;
using com.pelvevel.biz.legacy;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using com.pelvevel.biz.container.type;
using BrowseData = DM2ContentIndexingMsg.BrowseData;
using CIServer = DM2ContentIndexingMsg.CIServer;
using CVSearchResp = DM2ContentIndexingMsg.CVSearchResp;
using Error = DM2ContentIndexingMsg.Error;
using SearchParameters = DM2ContentIndexingMsg.SearchParameters;
using SearchQuery = DM2ContentIndexingDataContract.SearchQuery;
using SearchType = DM2ContentIndexingMsg.SearchType;
using SiteMode = DM2ContentIndexingMsg.SiteMode;

#endregion Using Directives

namespace com.pelvevel.biz.search
{
    #region Proprietary Directives

    #endregion Proprietary Directives

    /// <summary>
    /// The SolrBaseSearchCriteria class is an abstract class for encapsulating the search criteria
    /// for SolR based search. The criteria mainly consists on Keywords, Data Search filter
    /// and Restrictions for secured search.
    /// 
    /// To encapsulate the search criteria, the class uses the query layer for building the queries.
    /// </summary>
    abstract public partial class SolrBaseSearchCriteria : BaseSearchCriteria
    {
        #region Fields
        protected bool enableDuplicateFilesStats = false;
        /// <summary>
        /// Set to true by InitiateSearchEx before it builds its query.
        /// </summary>
        protected bool buildTermQuery = false;
        protected bool cloudStreamMode = false;
        
        /// <summary>
        /// Static, so one map is shared by every instance of every subclass.
        /// </summary>
        static Dictionary<string, List<string>> multiFieldMap = null;
        static bool isBccAdminSearchConfigured = false;

        #region Query Builder Fields

        /// <summary>
        /// Partial query strings that the Build* methods fill in and BuildFinalQuery combines.
        /// GetSearchSecurityQuery reads qGalaxyCriteria, qFileSecurityFilter and
        /// qEmailSecurityFilter directly after building them.
        /// </summary>
        protected string qRawQuery = null;
        protected string qGalaxyCriteria = null;
        protected string qCommonCriteria = null;
        protected string qCustomCriteria = null;
        protected string qFileGroupCriteria = null;
        protected string qEmailGroupCriteria = null;
        protected string qFileSecurityCriteria = null;
        protected string qEmailSecurityCriteria = null;
        protected string qEmailSecurityFilter = null;
        protected string qFileSecurityFilter = null;
        protected string qDataTypeFilter = null;
        protected string qCVStubFilter = null;
        protected string qCIStateFilter = null;
        protected string qCIStatusFilter = null;
        protected string qErrorNumberFilter = null;
        protected string qBackupEndTimeFilter = null;
        protected string qKeywordQuery = null;
        protected string qDataCriteria = null;
        protected string qDocIDQuery = null;
        protected string qDiscoveryCriteria = null;
        protected string qArchiveCritera = null;
        protected string qJavaGUIDiscoverySearchFilter = null;
        protected string qLocationFilter = null;
        protected string qSearchCondition = null;
        protected string collapseField = null;
        protected string collapseSortSpec = null;
        protected IQueryLayer internalQueryLayer;
        #endregion Query Builder Fields

        #region Boolean Criterias

        /// <summary>
        /// Request-level switches. InitiateSearch skips saving the query when enableMixedView,
        /// enableMixedViewSearch or enableSyncBrowse is set. GetSearchSecurityQuery forces
        /// enableAllDelegateSearch to true.
        /// </summary>
        protected bool enableAllVersions = false;
        protected bool enableFolderBrowse = false;
        protected bool enableSyncBrowse = false;
        protected bool enableMixedView = false;
        protected bool enableMixedViewSearch = false;
        protected bool enableHealthcare = false;
        protected bool excludeSyncRoot = false;
        protected bool enableReporting = false;
        protected bool enableAllDelegateSearch = false;
        protected bool enableArchivingRule = false;
        protected bool removeOwnerInDelegateSearch = false;
        protected bool includeEncryptedDocsInSearch = false;
        protected bool includeFoldersInResponse = false;
        protected bool returnLatestIncrementalFiles = false;
        private bool entityFacetRequest = false;
        private bool entitySearchRequest = false;
        protected bool restrictedFieldList = false;
        private bool enableDynamicSearchFields = false;
        protected bool enableShareBrowse = false;
        protected bool returnDynamicProps = false;
        #endregion Boolean Criterias
        /// <summary>
        /// Chooses which preview field name ParseSearchResult looks for and which cloud-mode rule
        /// ValidateJSONSearch applies.
        /// </summary>
        protected OutlookAddinConsts.SyncVersion _syncVersion;
        protected string indexRoutingKey = null;

        private Dictionary<string, List<string>> userSMTPToGUIDMap = null;

        private List<HostInfo> joinServers = null;

        /// <summary>
        /// Derived once in init from the incoming request through SearchUtils.GetSearchReqType.
        /// </summary>
        private SearchReqType requestType;

        protected bool userKeywordFound = false;
        private int? ImplicitSearchByDisplayNameForEmailFieldsVal = null;
        private string FacetMethodFieldSettingValue = null;

        #endregion Fields

        #region Abstract Methods

        /// <summary>
        /// Mode setters read the CI server list of the incoming request before searchRequest is
        /// stored. BuildSearchParameters and InitSearchEngine run last, after the request and
        /// response fields are assigned.
        /// </summary>
        override internal void init(DM2ContentIndexingMsg.CVSearchReq req)
        {
            processRequest(req);
            CheckSearchMode(req);
            SetCloudMode(req.listOfCIServer);
            SetMultiNode(req.listOfCIServer);
            SetIsV2Schema(req.listOfCIServer);

            searchRequest = req;
            searchResponse = new CVSearchResp();
            requestType = SearchUtils.GetSearchReqType(req);
            // The error list starts empty rather than null.
            searchResponse.errList = new List<Error>();

            BuildSearchParameters();

            InitSearchEngine(searchRequest.listOfCIServer);
        }

        internal bool IsExchangeIndexServer(int cloudId)
        {
            // Delegates the whole check to ExchangeIndexServerImpl for the given cloud id.
            return ExchangeIndexServerImpl.IsExchangeIndexServer(cloudId);
        }

        /// <summary>
        /// Adds a summary_html property to each returned document when the raw JSON carries a
        /// preview path. It replaces searchResult with the re-serialized JSON and returns true only
        /// in that case. Otherwise the argument keeps its original string and the result is false.
        /// </summary>
        private bool ParseSearchResult(ref object searchResult)
        {
            string funcName = "SolrBaseSearchCriteria:ParseSearchResult";

            bool isPreviewResolved = false;
            string res = searchResult.ToString();
            try
            {
                if (!string.IsNullOrEmpty(res))
                {
                    bool isPreviewFieldAvailable = false;
                    // V1 sync looks for the lowercase previewpath. Other versions need the
                    // uppercase PREVIEW_PATH in the text and also need summary_html to be among
                    // the requested fields; otherwise nothing is processed.
                    if (_syncVersion == OutlookAddinConsts.SyncVersion.V1)
                    {
                        isPreviewFieldAvailable = res.Contains("previewpath");
                    }
                    else if (res.Contains("PREVIEW_PATH"))
                    {
                        isPreviewFieldAvailable = QueryLayer.Fields.Contains("summary_html");
                    }
                    if (isPreviewFieldAvailable)
                    {
                        GlobalInitializer.getLogger().DebugLvl(funcName, 5, "Found 'previewpath' in the search result, processing.");

                        // Parsed as dynamic so that response.docs can be indexed without declaring
                        // a type.
                        dynamic jsonResult = JsonConvert.DeserializeObject(res);
                        if (jsonResult != null)
                        {
                            JArray docs = jsonResult["response"]["docs"];
                            if (docs != null)
                            {
                                GlobalInitializer.getLogger().DebugLvl(funcName, 5, "Found docs with 'previewpath' fields.Processing");
                            }
                            foreach (JObject row in docs)
                            {
                                string summaryHtml = null;
                                string value = null;
                                string previewPath = null;
                                string apidStrVal = null;
                                string cvOwner = null;
                                int apid = 0;
                                // Both spellings of each field are accepted. If a document carries
                                // both, the one that comes later in the document wins.
                                foreach (var prop in row.Properties())
                                {
                                    string field = prop.Name.ToString();
                                    value = prop.Value.ToString();

                                    if (field == "previewpath" || field == "PREVIEW_PATH")
                                    {
                                        previewPath = value;
                                    }
                                    else if (field == "apid" || field == "APPID")
                                    {
                                        apidStrVal = value;
                                    }
                                    else if (field == "cvowner" || field == "CVOWNER")
                                    {
                                        cvOwner = value;
                                    }
                                }
                                // A missing or unparsable id leaves apid at 0. For example, "17"
                                // gives 17 and "abc" gives 0.
                                if (!string.IsNullOrWhiteSpace(apidStrVal))
                                {
                                    int.TryParse(apidStrVal, out apid);
                                }
                                GlobalInitializer.getLogger().DebugLvl(funcName, 5, "Apid[{0}], cvowner [{1}]", apid, cvOwner);
                                // Preview content is looked up per document from its path,
                                // application id and owner. An empty result adds nothing to that
                                // document.
                                summaryHtml = SearchUtils.GetPreviewContent(previewPath, apid, cvOwner);
                                if (!string.IsNullOrEmpty(summaryHtml))
                                {
                                    GlobalInitializer.getLogger().DebugLvl(funcName, 5, "Adding property  summary_html for the previewpath [{0}]", new object[] { previewPath});
                                    row.Add("summary_html", summaryHtml);
                                }
                            }
                        }

                        // The assignment comes after every document is processed. An exception
                        // anywhere earlier is caught below and leaves the caller's original string
                        // in place.
                        searchResult = jsonResult.ToString();
                        GlobalInitializer.getLogger().DebugLvl(funcName, 5, "Done processing searchResult");
                        isPreviewResolved = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged only. The method then returns false and the search still
                // completes with the unmodified result.
                GlobalInitializer.getLogger().logException(funcName, ex);
            }
            return isPreviewResolved;
        }

        /// <summary>
        /// Rejects a JSON sync search whose sync version does not match the deployment. When it
        /// rejects, resp is set to a JSON error body; when it accepts, resp stays null.
        /// </summary>
        protected bool ValidateJSONSearch(out object resp)
        {
            bool isValid = true;
            resp = null;
            // With managed sync off: V1 in cloud mode is rejected, V2 outside cloud mode is
            // rejected, and any other combination passes.
            if (!DM2WebDB.dmGlobalParam.EnableManagedSyncForOutlookContentStore)
            {
                if (_syncVersion == OutlookAddinConsts.SyncVersion.V1 && IsCloudMode == true)
                {
                    isValid = false;
                    GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:ValidateJSONSearch", 1, "Trying to perform legacy sync in Cloud mode. Ignore sync call and return error");
                }
                else if (_syncVersion == OutlookAddinConsts.SyncVersion.V2 && IsCloudMode == false)
                {
                    isValid = false;
                    GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:ValidateJSONSearch", 1, "Trying to perform cloudsync in Non-Cloud mode. Ignore sync call and return error");
                }
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:ValidateJSONSearch", 10, "[EnableManagedSyncForOutlookContentStore] is set to true, New sync mode will be forced for all clients");
                if (_syncVersion == OutlookAddinConsts.SyncVersion.V1)
                {
                    // With managed sync on, V1 is rejected only when every listed server is an
                    // index server. A null request or list makes the comparison with true fail, so
                    // the search passes. An empty list satisfies All, so it is rejected.
                    if (searchRequest?.listOfCIServer?.All(server => IndexServerImpl.IsIndexServer(server.cloudID)) == true)
                    {
                        isValid = false;
                        GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:ValidateJSONSearch", 1, "Trying to perform legacy sync from index server. Since [EnableManagedSyncForOutlookContentStore] is set to true, ignoring this sync call and return error so that client performs new mode of sync");

                    }
                }
            }

            if (!isValid)
            {
                // The error reaches the client shaped as {"response":{"error":...}}, using the
                // legacy-sync error code.
                JObject errorJson = new JObject(new JProperty("error", Error.ERR_CLOUDMODE_LEGACY_SYNC_NOT_SUPPORTED));
                JObject jObj = new JObject();
                jObj.Add("response", errorJson);

                resp = jObj.ToString();
            }
            return isValid;
        }

        /// <summary>
        /// Returns the raw engine result for the given search type, or the JSON error string when
        /// JSON validation fails. It starts as an empty string.
        /// </summary>
        override public object InitiateSearchEx(SearchType type)
        {
            object res = string.Empty;

            // Set before the query is built so that the query builders see it.
            buildTermQuery = true;
            if (type == SearchType.JsonSearch && !ValidateJSONSearch(out res))
            {
                GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:InitiateSearchEx", 2, "JSON search validation failed. Sending error resp {0}", res);
            }
            else
            {
                // Type-specific timeout and filter changes must be applied to QueryLayer before
                // the query is built and executed.
                handleTypeSpecifics(type);
                string searchURL = InitiateSearchQuery();
                using (new TimerLog(GlobalInitializer.getLogger(), "SolrBaseSearchCriteria:InitiateSearchEx", 2, "Time taken to get search results", true))
                {
                    // Paging comes straight from the request. The offset is widened to ulong for
                    // the engine call.
                    res = QueryLayer.Execute(type, searchURL, searchRequest.searchProcessingInfo.pageSize, (ulong)searchRequest.searchProcessingInfo.resultOffset);
                }
                // Auditing happens only when the global parameter trims to exactly "true". The
                // comparison is case-sensitive, so "True" does not enable it.
                object enableContentStoreSyncAuditVal = new dmGlobalParam().GetGlobalParam("Audit_ContentStore_Sync_Request");

                if (enableContentStoreSyncAuditVal != null && enableContentStoreSyncAuditVal.ToString().Trim().Equals("true"))
                {
                    GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:InitiateSearchEx", 2, "Auditing content store sync request as audit_contentstore_sync_request is set to True");
                    // Passing false only records this search in SearchReportInfo; nothing is
                    // written to the query store.
                    saveSearchQuery(false);
                }
                using (new TimerLog(GlobalInitializer.getLogger(), "SolrBaseSearchCriteria:InitiateSearchEx", 2, "Time taken to read previews for search results", true))
                {
                    // The boolean result is not needed. res is replaced only when preview fields
                    // were found and processed.
                    ParseSearchResult(ref res);
                }
            }

            return res;
        }

        /// <summary>
        /// Only bulk restore queries are affected. Their timeout becomes ten times the configured
        /// one, so 30000 ms becomes 300000 ms.
        /// </summary>
        private void handleTypeSpecifics(SearchType type)
        {
            if (SearchType.BulkRestoreQuery == type)
            {
                QueryLayer.QueryTimeoutInMS = dmConf.getTimeoutInMS() * 10;
                // Only the application ids of the first galaxy filter are used, and only when that
                // list is non-empty.
                if (searchRequest.advSearchGrp != null
                    && searchRequest.advSearchGrp.galaxyFilter != null
                    && searchRequest.advSearchGrp.galaxyFilter.Count > 0
                    && searchRequest.advSearchGrp.galaxyFilter[0].appIdList != null
                    && searchRequest.advSearchGrp.galaxyFilter[0].appIdList.Count > 0)
                {
                    // Overwrites any earlier archive filter entry with a one-element list. The
                    // value comes from the archive file lookup, given the ids as comma-separated
                    // text; ids 3 and 7 are passed as "3,7".
                    QueryLayer.ExtendedSearchParameters[ExtendedParams.EXFIELD_ARCHIVE_FILTER.ToString()] =
                        new List<string>
                        {
                            new dmArchiveFile().GetArchiveFilesToSkipRefCopy(
                                searchRequest.advSearchGrp.galaxyFilter[0].appIdList
                                .ToCommaSepValue(
                                    item => Convert.ToString(item)))
                };
                }
            }
        }
        /// <summary>
        /// Always adds this search to the report first. It then writes the request to the query
        /// store only when saving is requested, the context allows it, no query id exists yet and
        /// end-user saving is permitted.
        /// </summary>
        override protected void saveSearchQuery(bool saveQuery)
        {
            string funcName = "BaseSearchCriteria.saveSearchQuery()";

            SearchReportInfo.Add(this);

            if (!saveQuery)
                return;

            // Because of operator precedence, this returns when neither a web context nor a legal
            // hold process is present, or when there is no request.
            if (!Utilities.isWebContext() && !Utilities.isCvLegalHoldProcess() || searchRequest == null)
                return;

            // A query id supplied by the caller is reused. It is copied to the response and no new
            // record is created.
            if (searchRequest != null && !string.IsNullOrEmpty(searchRequest.queryId))
            {
                GlobalInitializer.getLogger().DebugLvl(funcName, 2, "QueryId [{0}] already populated in the request, so not saving the value in the database", searchRequest.queryId);

                if (searchResponse != null)
                    searchResponse.queryId = searchRequest.queryId;

                return;
            }

            // End-user queries are kept only when the SAVE_END_USER_QUERIES setting is true; it
            // defaults to false.
            if (SiteMode.EndUser == searchRequest.mode && !dmSetting.GetSettingBoolValue("SAVE_END_USER_QUERIES", false))
            {
                GlobalInitializer.getLogger().DebugLvl(funcName, 10, "End user query being processed. Skipped saving query because setting {0} is not set to True.", "SAVE_END_USER_QUERIES");

                return;
            }

            try
            {
                SearchQuery searchQueryToSave = new SearchQuery();

                // The container guid is left blank and the query is always named "Default".
                searchQueryToSave.commServContainerGuid = "";
                searchQueryToSave.queryName = "Default";

                if (searchRequest.advSearchGrp != null && searchRequest.advSearchGrp.cvSearchKeyword != null && !string.IsNullOrEmpty(searchRequest.advSearchGrp.cvSearchKeyword.keyword))
                    searchQueryToSave.searchTerms = searchRequest.advSearchGrp.cvSearchKeyword.keyword;
                else
                    searchQueryToSave.searchTerms = string.Empty;

                searchQueryToSave.userGuid = searchRequest.userInformation != null ? searchRequest.userInformation.userGuid : string.Empty;
                searchQueryToSave.sessionID = searchRequest.sessionId;

                // The hit count comes from the response when processing info exists; otherwise it
                // is 0.
                if (searchResponse != null && searchResponse.proccessingInfo != null)
                    searchQueryToSave.totalHits = searchResponse.proccessingInfo.totalHits;
                else
                    searchQueryToSave.totalHits = 0;

                // The user and domino passwords, and their domain service passwords, are blanked
                // on the live request so that the XML stored below does not contain them. They are
                // restored right after encoding.
                string userInformationPassword = string.Empty;
                string dominoUserInformationPassword = string.Empty;
                string searchRequestUserInformationDomainPassword = string.Empty;
                string searchRequestDominoUserInformationDomainPassword = string.Empty;

                if (searchRequest.userInformation != null)
                {
                    if (!string.IsNullOrEmpty(searchRequest.userInformation.password))
                    {
                        userInformationPassword = searchRequest.userInformation.password;
                        searchRequest.userInformation.password = string.Empty;
                    }
                    if (searchRequest.userInformation.domain != null && !string.IsNullOrEmpty(searchRequest.userInformation.domain.servicePassword))
                    {
                        searchRequestUserInformationDomainPassword = searchRequest.userInformation.domain.servicePassword;
                        searchRequest.userInformation.domain.servicePassword = string.Empty;
                    }
                }
                if (searchRequest.dominoUserInformation != null)
                {
                    if (!string.IsNullOrEmpty(searchRequest.dominoUserInformation.password))
                    {
                        dominoUserInformationPassword = searchRequest.dominoUserInformation.password;
                        searchRequest.dominoUserInformation.password = string.Empty;
                    }
                    if (searchRequest.dominoUserInformation.domain != null && !string.IsNullOrEmpty(searchRequest.dominoUserInformation.domain.servicePassword))
                    {
                        searchRequestDominoUserInformationDomainPassword = searchRequest.dominoUserInformation.domain.servicePassword;
                        searchRequest.dominoUserInformation.domain.servicePassword = string.Empty;
                    }
                }

                // Serializes the whole request, with passwords blanked, as the stored query
                // definition.
                searchQueryToSave.queryXml = XMLHelper.encode(searchRequest);

                // Only values that were non-empty are restored, so fields that were empty before
                // stay empty.
                if (searchRequest.userInformation != null)
                {
                    if (!string.IsNullOrEmpty(userInformationPassword))
                        searchRequest.userInformation.password = userInformationPassword;
                    if (!string.IsNullOrEmpty(searchRequestUserInformationDomainPassword) && searchRequest.userInformation.domain != null)
                        searchRequest.userInformation.domain.servicePassword = searchRequestUserInformationDomainPassword;
                }
                if (searchRequest.dominoUserInformation != null)
                {
                    if (!string.IsNullOrEmpty(dominoUserInformationPassword))
                        searchRequest.dominoUserInformation.password = dominoUserInformationPassword;
                    if (!string.IsNullOrEmpty(searchRequestDominoUserInformationDomainPassword) && searchRequest.dominoUserInformation.domain != null)
                        searchRequest.dominoUserInformation.domain.servicePassword = searchRequestDominoUserInformationDomainPassword;
                }
                // Saved with no query attributes.
                searchQueryToSave.attr = (int)DM2WebDB.dmQuery.DMQueryAttributes.None;

                SearchQueries SQ = new SearchQueries();
                SQ.searchQueryList = new List<SearchQuery>();
                SQ.searchQueryList.Add(searchQueryToSave);

                ContainerItemOpearationReq req = new ContainerItemOpearationReq();
                req.searchQueries = SQ;

                // The query is wrapped in a single-item container request for the insert. queryId
                // is read from the saved object only after this call.
                new QuerySet().AddITems(req);

                if (searchResponse != null)
                    searchResponse.queryId = searchQueryToSave.queryId;
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().DebugLvl(funcName, 1, "Unable to Save query..");
                GlobalInitializer.getLogger().logException(funcName, ex);
            }
        }

        /// <summary>
        /// Empty hook that subclasses can override to act on individual search parameters.
        /// </summary>
        virtual protected void HandleSearchParameter(SearchParameters searchParam)
        {

        }
        /// <summary>
        /// Always builds the query and its URL, using the query-builder cache options. It runs the
        /// search only when executeSearch is true. The URL is returned in both cases.
        /// </summary>
        override public string InitiateSearch(bool executeSearch, bool cacheQueryBuilder = false, string queryBuilderCacheKey = "")
        {
            string query = InitiateSearchQuery();
            string searchURL = QueryLayer.GetSearchUrl(query, searchRequest.searchProcessingInfo.pageSize, (ulong)searchRequest.searchProcessingInfo.resultOffset, cacheQueryBuilder, queryBuilderCacheKey);
            if (executeSearch)
            {
                // Replaces the response that init created with the executed result, so errors
                // added to the old response object are not carried over.
                searchResponse = QueryLayer.Execute(query, searchRequest.searchProcessingInfo.pageSize, (ulong)searchRequest.searchProcessingInfo.resultOffset);
                if (searchRequest.advSearchGrp != null && searchRequest.advSearchGrp.cvSearchKeyword != null)
                {
                    searchResponse.proccessingInfo.keywords = searchRequest.advSearchGrp.cvSearchKeyword.keyword;
                }
                // Mixed-view and sync-browse requests are only reported, not stored as saved
                // queries.
                bool saveQuery = !enableMixedView && !enableMixedViewSearch && !enableSyncBrowse;
                saveSearchQuery(saveQuery);
            }
            return searchURL;
        }

        /// <summary>
        /// Produces only the access restriction for a request, shaped as (galaxy criteria) AND
        /// (file security filter OR email security filter). The request becomes the shared
        /// searchRequest, and delegate searches are always included.
        /// </summary>
        public string GetSearchSecurityQuery(DM2ContentIndexingMsg.CVSearchReq req)
        {
            searchRequest = req;
            enableAllDelegateSearch = true;
            BuildSecurityCriteria();

            List<string> qSecurityConditions = new List<string>();
            BuildDataTypeCriteria();

            // The galaxy criteria string is passed alone, so the OR applies only to whatever it
            // contains.
            string qGalaxySecurityCriteria = QueryLayer.BuildQuery(qGalaxyCriteria, QueryOperator.OR);

            qSecurityConditions.Add(qFileSecurityFilter);
            qSecurityConditions.Add(qEmailSecurityFilter);

            string qUserSecurityCriteria = QueryLayer.BuildQuery(qSecurityConditions, QueryOperator.OR);

            // A fresh list is needed here so that the user filters are not combined twice into the
            // outer AND.
            qSecurityConditions = new List<string>();
            qSecurityConditions.Add(qGalaxySecurityCriteria);
            qSecurityConditions.Add(qUserSecurityCriteria);

            string query = QueryLayer.BuildQuery(qSecurityConditions, QueryOperator.AND);

            GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria::GetSearchSecurityQuery", 4, "Security Query is : [{0}]", query);

            return query;
        }
        /// <summary>
        /// Intentionally does nothing in this class.
        /// </summary>
        override public void InitiateFederatedSearch()
        {

        }
        /// <summary>
        /// Runs a facet-only query that returns suggestions for the given prefix. The query is
        /// built with the same security, filter and keyword criteria as a normal search.
        /// </summary>
        override public object SearchSuggestions(string fieldName, DM2ContentIndexingMsg.CVSearchReq req, string prefix, bool findAny = false)
        {
            searchRequest = req;

            BuildSearchParameters();

            InitSearchEngine(searchRequest.listOfCIServer);
            // The base query matches any document with a CISTATE value, but only when the schema
            // knows that field.
            if(QueryLayer.GetDefaultSolrFieldName("CISTATE") != null)
            {
                defaultQuery = QueryLayer.BuildRangeQuery("CISTATE", "*", "*");
            }
            // Configuration can turn off the security restriction for suggestions; the filter and
            // keyword criteria still apply.
            if (!dmConf.IsSecurityDisabledForSuggestion())
            {
                BuildGalaxyCriteria();
                BuildFileGroupCriteria();
                BuildEmailGroupFilterCriteria();
                BuildUserSecurityCriteria();
            }

            BuildSearchFilterCriteria();

            // Only contentid is requested because the suggestions come from facets, not documents.
            QueryLayer.Fields = new List<string>();
            QueryLayer.Fields.Add("contentid");

            BuildKeywordCriteria();

            string finalQuery = BuildFinalQuery();

            StringParameter value = new StringParameter();
            value.name = prefix;
            value.count = 0;

            SearchType type = SearchType.SearchSuggessions;

            // With no field name, spelling suggestions are taken from the SPELL field using the
            // lowercased prefix. The limit is 10 plus the number of space-separated keyword words,
            // so the keyword "annual report" gives 12. A keyword of "*" adds nothing.
            if (string.IsNullOrEmpty(fieldName))
            {
                value.name = prefix.ToLower();
                fieldName = "SPELL";

                value.count = 10;

                if (searchRequest.advSearchGrp != null && searchRequest.advSearchGrp.cvSearchKeyword != null && !string.IsNullOrEmpty(searchRequest.advSearchGrp.cvSearchKeyword.keyword) && searchRequest.advSearchGrp.cvSearchKeyword.keyword != "*")
                {
                    value.count = value.count + searchRequest.advSearchGrp.cvSearchKeyword.keyword.Split(' ').Length;
                }

            }
            else if (findAny)
            {
                // findAny switches to a wildcard search where "abc" becomes "abc*". Default facets
                // are turned off so that only this field is faceted.
                type = SearchType.SearchSuggWCAmbigSuggestionQuery;

                value.name = prefix + "*";

                QueryLayer.EnableDefaultFacets = false;
            }
            QueryLayer.AddFacet(fieldName, value);
            QueryLayer.EnableHighlighting = false;

            // Zero rows and zero offset, since only the facet counts matter.
            object result = QueryLayer.Execute(type, finalQuery, 0, 0);

            return result;
        }
        /// <summary>
        /// Counts for the whole index when no keyword is given. It modifies the caller's request:
        /// it creates a keyword object if needed and turns an empty keyword into "*".
        /// </summary>
        override public CVSearchResp GetStatistics(DM2ContentIndexingMsg.CVSearchReq req)
        {
            searchRequest = req;

            BuildSearchParameters();

            InitSearchEngine(searchRequest.listOfCIServer);
            if ((searchRequest.advSearchGrp.cvSearchKeyword == null))
                searchRequest.advSearchGrp.cvSearchKeyword = new CVSearchKeyword();

            if (string.IsNullOrEmpty(searchRequest.advSearchGrp.cvSearchKeyword.keyword))
            {
                searchRequest.advSearchGrp.cvSearchKeyword.keyword = "*";
            }

            string query = InitiateSearchQuery();

            return (CVSearchResp)QueryLayer.Execute(SearchType.LatestExtentedMetadataSearch, query, 0, 0);
        }
        /// <summary>
        /// Looks up documents by GUID without using searchRequest. Modes and the engine come from
        /// the servers passed in. A document matches when either CV_TURBO_GUID or CONTENTID is one
        /// of the GUIDs.
        /// </summary>
        public CVSearchResp FetchLatestBackupMetadata(List<CIServer> ciservers, List<string> turboGuids, List<string> fields, uint rowCount)
        {
            this.SetCloudMode(ciservers);
            this.SetMultiNode(ciservers);
            this.SetIsV2Schema(ciservers);
            InitSearchEngine(ciservers);

            List<string> conditions = new List<string>();
            conditions.Add(QueryLayer.BuildQuery("CV_TURBO_GUID", turboGuids, QueryOperator.OR, false, false));
            conditions.Add(QueryLayer.BuildQuery("CONTENTID", turboGuids, QueryOperator.OR, false, false));

            string query = QueryLayer.BuildQuery(conditions, QueryOperator.OR);

            QueryLayer.Fields = fields;
            QueryLayer.EnableDefaultFacets = false;

            QueryLayer.EnableDefaultFacets = false;
            // A row count of 0 means one row per GUID, so three GUIDs return up to three rows.
            if (rowCount == 0)
            {
                rowCount = (uint)turboGuids.Count;
            }
            return QueryLayer.Execute(query, rowCount, 0);
        }
        /// <summary>
        /// Returns the CLIENTID facet values allowed by the request's security and filters. The
        /// null name and zero count apply no prefix or limit from this code.
        /// </summary>
        override public List<string> BrowseClients(DM2ContentIndexingMsg.CVSearchReq req)
        {
            searchRequest = req;

            BuildSearchParameters();

            InitSearchEngine(searchRequest.listOfCIServer);
            BuildGalaxyCriteria();
            BuildFileGroupCriteria();
            BuildEmailGroupFilterCriteria();
            BuildUserSecurityCriteria();

            BuildSearchFilterCriteria();

            QueryLayer.Fields = new List<string>();
            QueryLayer.Fields.Add("contentid");

            BuildKeywordCriteria();

            string finalQuery = BuildFinalQuery();

            StringParameter value = new StringParameter();
            value.name = null;
            value.count = 0;

            QueryLayer.AddFacet("CLIENTID", value);
            QueryLayer.EnableHighlighting = false;

            return (List<string>)QueryLayer.Execute(SearchType.SearchSuggessions, finalQuery, 0, 0);
        }

        /// <summary>
        /// Like BrowseFolder, but it also applies the search criteria. It returns each folder value
        /// with its count, built into a folder tree by FolderStructure.
        /// </summary>
        public override List<BrowseData> BrowseFolderData(string subClient, DM2ContentIndexingMsg.CVSearchReq req, string fieldName, string baseEntity, string delegateName = "", bool fileSystem = true)
        {
            searchRequest = req;

            BuildSearchParameters();

            InitSearchEngine(searchRequest.listOfCIServer);

            BuildGalaxyCriteria();
            BuildFileGroupCriteria();
            BuildEmailGroupFilterCriteria();
            BuildUserSecurityCriteria();
            BuildSearchCriteria();

            BuildSearchFilterCriteria();

            QueryLayer.Fields = new List<string>();
            QueryLayer.Fields.Add("contentid");

            BuildKeywordCriteria();

            string finalQuery = BuildFinalQuery();
            // The base path is made to end with a backslash, so "C:\data" becomes "C:\data\".
            if (!string.IsNullOrEmpty(baseEntity) && !baseEntity.EndsWith("\\"))
            {
                baseEntity += "\\";
            }
            StringParameter value = new StringParameter();
            value.name = baseEntity;
            //for file system paths it does not make sense to browse more than 500 folders from currentlevel.
            //setting limit to 500, this can also be controlled by database global param
            int maxFolderCount = DM2WebLib.dmConf.GetMaxFolderCountForContentStore();
            // A zero or negative configured value falls back to the default of 500.
            if (maxFolderCount <= 0)
            {
                maxFolderCount = 500;
            }
            value.count = maxFolderCount;

            QueryLayer.AddFacet(fieldName, value);
            QueryLayer.EnableHighlighting = false;

            // "*" becomes an open range on CLIENTID that matches any client. Any other value is
            // filtered as an exact term.
            if (subClient.Equals("*"))
            {
                QueryLayer.BuildQueryFilter(QueryLayer.BuildRangeQuery("CLIENTID", subClient, subClient));
            }
            else
            {
                QueryLayer.BuildQueryFilter(QueryLayer.BuildQuery("CLIENTID", subClient, QueryOperator.OR, false, false));
            }
            // The browse search returns a map from folder value to document count. Each pair is
            // added to the tree along with the delegate name.
            Dictionary<string, int> result = (Dictionary<string, int>)QueryLayer.Execute(SearchType.SearchBrowse, finalQuery, 0, 0);
            FolderStructure structure = new FolderStructure(fileSystem);
            foreach (var pair in result)
            {
                structure.AddFolder(pair.Key, pair.Value, delegateName);
            }
            return structure.GetBrowseData();
        }
        /// <summary>
        /// Lists the unique immediate child names under baseEntity for one client. Each facet value
        /// is reduced to its first path segment after the base.
        /// </summary>
        override public List<string> BrowseFolder(string subClient, DM2ContentIndexingMsg.CVSearchReq req, string fieldName, string baseEntity)
        {
            searchRequest = req;

            BuildSearchParameters();

            InitSearchEngine(searchRequest.listOfCIServer);

            BuildGalaxyCriteria();
            BuildFileGroupCriteria();
            BuildEmailGroupFilterCriteria();
            BuildUserSecurityCriteria();

            BuildSearchFilterCriteria();

            QueryLayer.Fields = new List<string>();
            QueryLayer.Fields.Add("contentid");

            BuildKeywordCriteria();

            string finalQuery = BuildFinalQuery();
            if (!string.IsNullOrEmpty(baseEntity) && !baseEntity.EndsWith("\\"))
            {
                baseEntity += "\\";
            }
            StringParameter value = new StringParameter();
            value.name = baseEntity;
            value.count = 0;

            QueryLayer.AddFacet(fieldName, value);
            QueryLayer.EnableHighlighting = false;

            QueryLayer.BuildQueryFilter(QueryLayer.BuildQuery("CLIENTID", subClient, QueryOperator.OR, false, false));
            // Facet values are full paths that lie under the base prefix.
            List<string> folderList = (List<string>)QueryLayer.Execute(SearchType.SearchSuggessions, finalQuery, 0, 0);
            List<string> subFolderList = new List<string>();
            for (int count = 0; count < folderList.Count; ++count)
            {
                if (!string.IsNullOrEmpty(baseEntity))
                {
                    // For example, base "C:\data\" and value "C:\data\reports\2020\a.txt" give
                    // "reports\2020\a.txt", which is cut below to "reports".
                    folderList[count] = folderList[count].Replace(baseEntity, "");
                }
                // Leading separators are removed, so a Unix value "/home/u/x" with an empty base
                // becomes "home/u/x" and is cut to "home".
                folderList[count] = folderList[count].TrimStart('\\');
                folderList[count] = folderList[count].TrimStart('/');
                //Read substring upto next directory seperator
                int indexOfNextSeparator = folderList[count].IndexOf("\\"); //windows
                // A forward slash is searched for only when the value contains no backslash.
                if (indexOfNextSeparator < 0)
                {
                    indexOfNextSeparator = folderList[count].IndexOf("/");//unix
                }
                if (indexOfNextSeparator >= 0)
                {
                    folderList[count] = folderList[count].Substring(0, indexOfNextSeparator);
                }
                // Duplicates and empty names are dropped, and the order of first appearance is
                // kept.
                if (!subFolderList.Contains(folderList[count]) && !string.IsNullOrEmpty(folderList[count]))
                {
                    subFolderList.Add(folderList[count]);
                }
            }
            return subFolderList;
        }
       
        #endregion Abstract Methods 
    }
}
