/*
 * Runs search requests for the content index and warms up the search servers when the service
 * starts. A static constructor starts a collect-processing thread and loads client items, and
 * WarmupSearchServers fetches the search servers, then runs one small cached-filter query per
 * server on its own task through Search. The data-contract Search and SearchEx overloads convert
 * requests to message types, delegate to the message overloads, and convert the replies back. The
 * message-level SearchEx and SearchExObj audit and prepare the request, pick a criteria object by
 * site mode, and then start a federated or direct search. Each of those calls stores that criteria
 * object in baseSearchCriteria, which DropPrunedItemsFromResponse reads afterward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using CVBasicEncryptionWrapper;
using com.pelvevel.biz.common;
using com.pelvevel.biz.dataService;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.util;
using CVBasicUtils;
using CVCipher;
using Pelvevel.InfoRetrieval;
using IRBooleanOperator = DM2ContentIndexingMsg.IRBooleanOperator;
using DM2CloudClusterInterop.AnalyticsEngine;
using DM2CloudClusterInterop.CVSearch;
using DM2CloudClusterInterop.CommandLine;
using DM2ContentIndexingMsg;
using DM2ContentIndexingServer.IndexOperationMgr;
using DM2ContentIndexingServer.IndexOperationMgr.IndexUpgration;
using DM2UIUtils.ContentAnalyzer;
using DM2UIUtils.RequestProcessors;
using DM2UIUtils.Rework;
using DM2UIUtils.Utils.HealthStatusUtils;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebLib.Utils.Notification;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using com.pelvevel.biz.DM2Audit;
using com.pelvevel.biz.DM2Util;
using DM2UIUtils.ContentAnalyzer.ContentExtractor;
using DM2UIUtils.ContentAnalyzer.eDiscovery;
using TaskResult = DM2UIUtils.ContentAnalyzer.TaskResult;
using DM2CloudClusterInterop.Logger;
using static DM2ContentIndexingServer.IndexOperationMgr.IndexUpgration.IndexUpgradeStatusProvider;
using DM2IndexingUtilsCsharpAndCplusplus;
using DM2CloudClusterInterop.LogMonitor;
using DM2CloudClusterInterop.MailService;
using com.pelvevel.biz.context;

namespace com.pelvevel.biz.search
{
    public partial class SearchImpl
    {
        #region member variables and/or properties

        /// <summary>
        /// Static initializers run once per app domain, so this setting and the next are read a
        /// single time, and later changes to either setting are not seen until the process
        /// restarts.
        /// </summary>
        private static bool forcePopulateDiscoveryEntries = DM2WebDB.dmSetting.GetSettingBoolValue("POPULATE_FORCE_DISCOVERY_ENTRY", false);
        private static bool disableJavaGuiDiscoveryFilter = DM2WebDB.dmSetting.GetSettingBoolValue("DISABLE_JAVA_GUI_DISCOVERY_SECURITY", false);

        private bool searchOnAllSubClients = false;
        /// <summary>
        /// Null until SearchEx or SearchExObj runs on this instance, and each of those calls
        /// replaces it, so it holds the criteria of the most recent search made through this
        /// object.
        /// </summary>
        internal BaseSearchCriteria baseSearchCriteria;

        private const string SearchSubClientIndicator = "SubClient";

        Dictionary<string, SearchParameters> targetDict;
        /// <summary>
        /// Static, so any lock taken on it serializes the guarded code across all SearchImpl
        /// instances, not only within one.
        /// </summary>
        private static object userCloudIdLock = new object();
        private string engineid;
        /// <summary>
        /// Defaults to faceted on each new instance; protected, so derived types can change it.
        /// </summary>
        protected SearchReqType requestType = SearchReqType.faceted;

        /// <summary>
        /// Reads and writes searchAuditRequired directly and adds no checks.
        /// </summary>
        public bool needAudit
        {
            get { return searchAuditRequired; }
            set { searchAuditRequired = value; }
        }

        /// <summary>
        /// Reports false when no search has yet set baseSearchCriteria on this instance; otherwise
        /// it forwards the flag from the last search's criteria.
        /// </summary>
        public bool DropPrunedItemsFromResponse
        {
            get
            {
                if (baseSearchCriteria == null)
                    return false;

                return baseSearchCriteria.DropPrunedItemsFromResponse;
            }
        }

        #endregion

        /// <summary>
        /// Runs once, before the type is first used. ProcessPendingCollects gets its own thread,
        /// which is a foreground thread by default, and it starts before ClientItemImpl.Load. If
        /// anything in here throws, later uses of SearchImpl fail with TypeInitializationException.
        /// </summary>
        static SearchImpl()
        {
            new Thread(ProcessPendingCollects).Start();

            ClientItemImpl.Load();

            //check for interaction log file. create if not already there
            EdgeIndexUtil.EnsureEdgeOperationMonitorLogPath();
        }

        /// <summary>
        /// Makes up to three attempts to fetch the search servers and waits 10 seconds after each
        /// failure. Only the first failure logs the full exception; later ones log just the
        /// message. If attempt 1 fails and attempt 2 succeeds, the loop breaks with the list set.
        /// If all three fail, cIServers stays null, no warmup runs, and about 30 seconds have been
        /// spent sleeping.
        /// </summary>
        public static void WarmupSearchServers()
        {
            EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();
            List<CIServer> cIServers = null;
            const int maxTries = 3;
            for (int i = 1; i <= maxTries; ++i)
            {
                try
                {
                    //sitemode doesnt matter here
                    cIServers = CIServerImpl.getCIServers(SiteMode.search, false, false, false, null);
                }
                catch (Exception e)
                {
                    if (i == 1)
                        logger.logException("SearchImplSystem:WarmupSearchServers", e);
                    else
                        logger.Error("SearchImplSystem:WarmupSearchServers", $"Warmup attempt # {i} failed with error: {e.Message}");

                    // The wait also follows the third failed attempt, after which the loop simply
                    // ends.
                    Thread.Sleep(10000);
                    continue;
                }
                // Reached only when getCIServers returned without throwing.
                break;
            }

            if (cIServers != null && cIServers.Count > 0)
            {
                // Each server gets its own task and a fresh SearchImpl, so the parallel warmups
                // never share a baseSearchCriteria. The tasks are not awaited, so this method
                // returns before the queries finish. Since C# 5, each foreach iteration captures
                // its own cIServer.
                foreach (var cIServer in cIServers)
                {
                    new TaskFactory().StartNew(() =>
                    {
                        new SearchImpl().WarmUpSearchServerDefaultQuery(cIServer);
                    });
                }
            }
        }

        /// <summary>
        /// Builds a bare request that matches on the keyword "cistate:*", with page size 0, offset
        /// 0 and an empty facet list. Callers fill in the user and the query parameters and raise
        /// the page size when they need rows; the warmup sets it to 1.
        /// </summary>
        protected static CVSearchReq initRequest(SiteMode mode)
        {
            CVSearchReq rc = new CVSearchReq();
            rc.mode = mode;
            rc.advSearchGrp = new CvAdvancedSearchGroup();
            rc.advSearchGrp = new CvAdvancedSearchGroup();
            rc.advSearchGrp.cvSearchKeyword = new CVSearchKeyword();
            rc.advSearchGrp.cvSearchKeyword.keyword = String.Format("{0}:*", "cistate");
            rc.searchProcessingInfo = new SearchProcessingInfo();
            rc.searchProcessingInfo.pageSize = 0;
            rc.searchProcessingInfo.resultOffset = 0L;
            rc.facetRequests = new databrowseMsg.FacetRequests();
            rc.facetRequests.facetRequest = new List<databrowseMsg.FacetInfo>();

            return rc;
        }

        /// <summary>
        /// Searches as the master browse user, limits the request to this one server through
        /// listOfCIServer, and judges success only by whether errList is empty. A null response
        /// counts as success: resp?.errList?.Count gives null, ?? turns it into 0, and the success
        /// line is logged.
        /// </summary>
        public void WarmUpSearchServerDefaultQuery(CIServer cIServer)
        {
            EvDebugDM2Wrapper logger = null;
            bool isSolrCloud = false;
            try
            {
                logger = GlobalInitializer.getLogger();
                // Used here only in the debug message.
                isSolrCloud = AnalyticsEngineImpl.IsCloudMode(cIServer.cloudID);
                logger.DebugLvl("SearchImplSystem:WarmUpSearchServerDefaultQuery", 4, $"Performing warmup for search server {cIServer.engineName}. Cloud # {cIServer.cloudID}. is solr-Cloud: {isSolrCloud}");
                CVSearchReq warmupSearchReq = SearchImpl.initRequest(SiteMode.search);
                warmupSearchReq.userInformation = new UserInfo();
                warmupSearchReq.userInformation.userGuid = DM2WebDB.dmSecurity.instance().GetMasterUserCredentialForBrowse().userGuid;
                // Must run after initRequest, because it writes into searchProcessingInfo, which
                // initRequest creates.
                SearchImpl.initDefaultQueryParams(warmupSearchReq);
                warmupSearchReq.searchProcessingInfo.pageSize = 1;
                warmupSearchReq.listOfCIServer = new List<CIServer>() { cIServer };

                // Adds the cached range filters before the search, so the warmup query exercises
                // those filter caches on the server.
                warmupSearchReq = PopulateWarmupFilters(warmupSearchReq);
                CVSearchResp resp = Search(warmupSearchReq);
                if ((resp?.errList?.Count ?? 0) == 0)
                    logger.Error("SearchImplSystem:WarmUpSearchServerDefaultQuery", "INFO: Warmup query execution successful for search server # " + cIServer.engineName);
                else
                    logger.Error("SearchImplSystem:WarmUpSearchServerDefaultQuery", "Warmup query execution failed for search server # " + cIServer.engineName);
            }
            catch (Exception exception)
            {
                logger.logException("SearchImplSystem:WarmUpSearchServerDefaultQuery", exception);
            }
        }

        /// <summary>
        /// Adds five MODIFIEDTIME ranges and four SIZEINKB ranges as CommonFilter criteria, each
        /// with useCaching set. Every call passes IRBooleanOperator.or and then
        /// IRBooleanOperator.and. Within each field, the first call passes true as the seventh
        /// argument and the later calls pass false. The request goes by ref, so whatever
        /// CreateSearchCriteria leaves in warmupReq is what gets returned.
        /// </summary>
        private CVSearchReq PopulateWarmupFilters(CVSearchReq warmupReq)
        {
            // mtime filter queries
            CreateSearchCriteria(FilterType.CommonFilter,
                                        "MODIFIEDTIME",
                                        new List<string>() { Utilities.getUnixTimeFromDateTime(DefaultFacetRange.MTM_RANGE1[0]).ToString(), Utilities.getUnixTimeFromDateTime(DefaultFacetRange.MTM_RANGE1[1]).ToString() },
                                        ref warmupReq,
                                        IRBooleanOperator.or,
                                        IRBooleanOperator.and,
                                        true,
                                        true).useCaching = true;

            // Time bounds go through getUnixTimeFromDateTime and are then turned into strings, so
            // every MODIFIEDTIME range is sent as a pair of Unix-time text values.
            CreateSearchCriteria(FilterType.CommonFilter,
                                        "MODIFIEDTIME",
                                        new List<string>() { Utilities.getUnixTimeFromDateTime(DefaultFacetRange.MTM_RANGE2[0]).ToString(), Utilities.getUnixTimeFromDateTime(DefaultFacetRange.MTM_RANGE2[1]).ToString() },
                                        ref warmupReq,
                                        IRBooleanOperator.or,
                                        IRBooleanOperator.and,
                                        false,
                                        true).useCaching = true;

            CreateSearchCriteria(FilterType.CommonFilter,
                                        "MODIFIEDTIME",
                                        new List<string>() { Utilities.getUnixTimeFromDateTime(DefaultFacetRange.MTM_RANGE3[0]).ToString(), Utilities.getUnixTimeFromDateTime(DefaultFacetRange.MTM_RANGE3[1]).ToString() },
                                        ref warmupReq,
                                        IRBooleanOperator.or,
                                        IRBooleanOperator.and,
                                        false,
                                        true).useCaching = true;

            CreateSearchCriteria(FilterType.CommonFilter,
                                        "MODIFIEDTIME",
                                        new List<string>() { Utilities.getUnixTimeFromDateTime(DefaultFacetRange.MTM_RANGE4[0]).ToString(), Utilities.getUnixTimeFromDateTime(DefaultFacetRange.MTM_RANGE4[1]).ToString() },
                                        ref warmupReq,
                                        IRBooleanOperator.or,
                                        IRBooleanOperator.and,
                                        false,
                                        true).useCaching = true;

            CreateSearchCriteria(FilterType.CommonFilter,
                                        "MODIFIEDTIME",
                                        new List<string>() { Utilities.getUnixTimeFromDateTime(DefaultFacetRange.MTM_RANGE5[0]).ToString(), Utilities.getUnixTimeFromDateTime(DefaultFacetRange.MTM_RANGE5[1]).ToString() },
                                        ref warmupReq,
                                        IRBooleanOperator.or,
                                        IRBooleanOperator.and,
                                        false,
                                        true).useCaching = true;
            // end mtime filter queries

            // size filter queries
            CreateSearchCriteria(FilterType.CommonFilter,
                                        "SIZEINKB",
                                        new List<string>() { DefaultFacetRange.SIZE_RANGE1[0].ToString(), DefaultFacetRange.SIZE_RANGE1[1].ToString() },
                                        ref warmupReq,
                                        IRBooleanOperator.or,
                                        IRBooleanOperator.and,
                                        true,
                                        true).useCaching = true;

            // SIZEINKB bounds are sent as their plain ToString values without any conversion,
            // unlike the time bounds.
            CreateSearchCriteria(FilterType.CommonFilter,
                                        "SIZEINKB",
                                        new List<string>() { DefaultFacetRange.SIZE_RANGE2[0].ToString(), DefaultFacetRange.SIZE_RANGE2[1].ToString() },
                                        ref warmupReq,
                                        IRBooleanOperator.or,
                                        IRBooleanOperator.and,
                                        false,
                                        true).useCaching = true;

            CreateSearchCriteria(FilterType.CommonFilter,
                                        "SIZEINKB",
                                        new List<string>() { DefaultFacetRange.SIZE_RANGE3[0].ToString(), DefaultFacetRange.SIZE_RANGE3[1].ToString() },
                                        ref warmupReq,
                                        IRBooleanOperator.or,
                                        IRBooleanOperator.and,
                                        false,
                                        true).useCaching = true;

            CreateSearchCriteria(FilterType.CommonFilter,
                                        "SIZEINKB",
                                        new List<string>() { DefaultFacetRange.SIZE_RANGE4[0].ToString(), DefaultFacetRange.SIZE_RANGE4[1].ToString() },
                                        ref warmupReq,
                                        IRBooleanOperator.or,
                                        IRBooleanOperator.and,
                                        false,
                                        true).useCaching = true;
            // end size filter queries

            return warmupReq;
        }

        /// <summary>
        /// Replaces any existing queryParams list rather than adding to it. Boolean.FalseString is
        /// "False", so default facets and highlighting are turned off, and only the CISTATE field
        /// is requested. It throws if searchProcessingInfo is null.
        /// </summary>
        protected static void initDefaultQueryParams(CVSearchReq systemReq)
        {
            systemReq.searchProcessingInfo.queryParams = new List<SearchParameters>();
            systemReq.searchProcessingInfo.queryParams.AddRange(new List<SearchParameters>
            {
                new SearchParameters { param = "ENABLE_DEFAULTFACETS", value = Boolean.FalseString },
                new SearchParameters { param = "ENABLE_HIGHLIGHTING", value = Boolean.FalseString },
                new SearchParameters { param = "RESPONSE_FIELD_LIST", value = "CISTATE" }
            });
        }

        /// <summary>
        /// Returns a response object whether the call succeeds or fails. A null request gives error
        /// 1001, a failed conversion in either direction gives 9212, and a thrown exception gives
        /// 1003 with its message. This wrapper sets errList only when it recorded an error itself,
        /// so after a clean round trip the inner search's own errList survives unchanged.
        /// </summary>
        public virtual DM2ContentIndexingDataContract.CVSearchResp Search(DM2ContentIndexingDataContract.CVSearchReq searchReq)
        {
            DM2ContentIndexingDataContract.CVSearchResp searchResp = new DM2ContentIndexingDataContract.CVSearchResp();

            List<DM2ContentIndexingDataContract.Error> errList = new List<DM2ContentIndexingDataContract.Error>();
            try
            {
                // Two times are logged: one for the inner call including its processing, and one
                // for the whole wrapper including both conversions.
                var searchInitHelper = DateTime.Now;
                if (searchReq != null)
                {
                    if (VERBOSE)
                        GlobalInitializer.getLogger().DebugLvl("SearchImpl:Search(DC)", 5, "Search Request  : [{0}]", global::com.pelvevel.biz.common.utils.EncodeWrapper(searchReq));

                    object tmpObj = GenericConverter.Convert(searchReq, typeof(DM2ContentIndexingDataContract.CVSearchReq), typeof(DM2ContentIndexingMsg.CVSearchReq));
                    // A null or wrongly typed result from the converter ends in the 9212 branch
                    // rather than an exception.
                    if (tmpObj != null && tmpObj is DM2ContentIndexingMsg.CVSearchReq)
                    {
                        var searchCallProcessHelper = DateTime.Now;
                        DM2ContentIndexingMsg.CVSearchReq req = tmpObj as DM2ContentIndexingMsg.CVSearchReq;
                        // Runs on the converted message request, just before it is searched.
                        SearchUtils.ReplaceSearchUserInfo(req);
                        CVSearchResp tmpResp = Search(req);
                        var searchCallEndTime = DateTime.Now;
                        DM2WebLib.EvDebugHelper.getLogger().DebugLvl("SearchImpl:Search(DC)", 2, "Search time taken(with processing) :[{0}]ms", (searchCallEndTime - searchCallProcessHelper).TotalMilliseconds);
                        // The reply is converted back so the caller gets the data-contract type it
                        // sent in.
                        object respObj = GenericConverter.Convert(tmpResp, typeof(DM2ContentIndexingMsg.CVSearchResp), typeof(DM2ContentIndexingDataContract.CVSearchResp));
                        if (respObj != null && respObj is DM2ContentIndexingDataContract.CVSearchResp)
                        {
                            searchResp = respObj as DM2ContentIndexingDataContract.CVSearchResp;
                        }
                        else
                            errList.Add(global::com.pelvevel.biz.common.utils.AddError(9212, "Error while converting the Response object to dataContract object", "SearchImpl:Search(DC)"));
                    }
                    else
                        errList.Add(global::com.pelvevel.biz.common.utils.AddError(9212, "Error while converting the request object to Msg object", "SearchImpl:Search(DC)"));
                }
                else
                    errList.Add(global::com.pelvevel.biz.common.utils.AddError(1001, "Search Request is null", "SearchImpl:Search(DC)"));

                var searchEndTime = DateTime.Now;
                DM2WebLib.EvDebugHelper.getLogger().DebugLvl("SearchImpl:Search(DC)", 2, "Total Search time :[{0}]ms", (searchEndTime - searchInitHelper).TotalMilliseconds);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("SearchImpl:Search(DC)", e);
                errList.Add(global::com.pelvevel.biz.common.utils.AddError(1003, e.Message, "SearchImpl:Search(DC)"));
            }

            // errList is created at the top and never set to null, so only its count decides this.
            if (errList != null && errList.Count > 0)
            {
                if (searchResp == null)
                    searchResp = new DM2ContentIndexingDataContract.CVSearchResp();
                searchResp.errList = errList;
            }
            if (VERBOSE)
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:Search(DC)", 5, "Search response  : [{0}]", global::com.pelvevel.biz.common.utils.EncodeWrapper(searchResp));

            return searchResp;
        }

        /// <summary>
        /// Works the same way as the data-contract Search, and also converts the SearchType enum.
        /// That conversion happens before the request check, and its result is unboxed at the call
        /// below. If it came back null, the unboxing throws, and the catch turns that into error
        /// 1003.
        /// </summary>
        public DM2ContentIndexingDataContract.CVSimpleSearchResp SearchEx(DM2ContentIndexingDataContract.CVSearchReq searchReq, DM2ContentIndexingDataContract.SearchType type)
        {
            DM2ContentIndexingDataContract.CVSimpleSearchResp searchResp = new DM2ContentIndexingDataContract.CVSimpleSearchResp();

            List<DM2ContentIndexingDataContract.Error> errList = new List<DM2ContentIndexingDataContract.Error>();
            try
            {
                var searchInitHelper = DateTime.Now;
                if (searchReq != null)
                {
                    if (VERBOSE)
                        GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchEx(DC)", 5, "Search Request  : [{0}]", global::com.pelvevel.biz.common.utils.EncodeWrapper(searchReq));

                    object tmpObj = GenericConverter.Convert(searchReq, typeof(DM2ContentIndexingDataContract.CVSearchReq), typeof(DM2ContentIndexingMsg.CVSearchReq));
                    // Evaluated even when the request conversion fails. In that case its result is
                    // not used.
                    object searchTypeObj = GenericConverter.Convert(type, typeof(DM2ContentIndexingDataContract.SearchType), typeof(DM2ContentIndexingMsg.SearchType));
                    if (tmpObj != null && tmpObj is DM2ContentIndexingMsg.CVSearchReq)
                    {
                        DM2ContentIndexingMsg.CVSearchReq req = tmpObj as DM2ContentIndexingMsg.CVSearchReq;
                        SearchUtils.ReplaceSearchUserInfo(req);
                        var searchCallProcessHelper = DateTime.Now;
                        DM2ContentIndexingMsg.CVSimpleSearchResp tmpResp = SearchEx(req, (DM2ContentIndexingMsg.SearchType)searchTypeObj);
                        var searchCallEndTime = DateTime.Now;
                        DM2WebLib.EvDebugHelper.getLogger().DebugLvl("SearchImpl:SearchEx(DC)", 2, "Search time taken(with processing) :[{0}]ms", (searchCallEndTime - searchCallProcessHelper).TotalMilliseconds);
                        object respObj = GenericConverter.Convert(tmpResp, typeof(DM2ContentIndexingMsg.CVSimpleSearchResp), typeof(DM2ContentIndexingDataContract.CVSimpleSearchResp));
                        if (respObj != null && respObj is DM2ContentIndexingDataContract.CVSimpleSearchResp)
                        {
                            searchResp = respObj as DM2ContentIndexingDataContract.CVSimpleSearchResp;
                        }
                        else
                            errList.Add(global::com.pelvevel.biz.common.utils.AddError(9212, "Error while converting the Response object to dataContract object", "SearchImpl:SearchEx(DC)"));
                    }
                    else
                        errList.Add(global::com.pelvevel.biz.common.utils.AddError(9212, "Error while converting the request object to Msg object", "SearchImpl:SearchEx(DC)"));
                }
                else
                    errList.Add(global::com.pelvevel.biz.common.utils.AddError(1001, "Search Request is null", "SearchImpl:SearchEx(DC)"));

                var searchEndTime = DateTime.Now;
                DM2WebLib.EvDebugHelper.getLogger().DebugLvl("SearchImpl:SearchEx(DC)", 2, "Total Search time :[{0}]ms", (searchEndTime - searchInitHelper).TotalMilliseconds);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("SearchImpl:SearchEx(DC)", e);
                errList.Add(global::com.pelvevel.biz.common.utils.AddError(1003, e.Message, "SearchImpl:SearchEx(DC)"));
            }

            if (errList != null && errList.Count > 0)
            {
                if (searchResp == null)
                    searchResp = new DM2ContentIndexingDataContract.CVSimpleSearchResp();
                searchResp.errList = errList;
            }
            if (VERBOSE)
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchEx(DC)", 5, "Search response  : [{0}]", global::com.pelvevel.biz.common.utils.EncodeWrapper(searchResp));

            return searchResp;
        }

        /// <summary>
        /// Follows the same preparation path as SearchEx but returns InitiateSearchEx's result
        /// unchanged. Every failure is only logged, and the method returns null. Search-mode
        /// requests are audited whatever the type is. In federated mode the result of
        /// InitiateFederatedSearch is not captured, so null is returned there too.
        /// </summary>
        public virtual object SearchExObj(CVSearchReq req, SearchType type)
        {
            object response = null;
            try
            {
                if (req == null)
                    throw new CustomException(1001, "SearchReq is NULL");

                if (req.mode == SiteMode.search)
                    new Audit().searchAudit(req);

                // The request is logged before and after prepareForSearch, so the changes that
                // preparation makes can be compared in the log.
                LogUtil.LogXMLObject("SearchImpl:SearchEx", "Search request before processing ", req, 0UL, 10);

                if (!prepareForSearch(req))
                    throw new CustomException(3008, "search preparation failed");

                LogUtil.LogXMLObject("SearchImpl:SearchEx", "Search request after processing ", req, 0UL, 5);

                // The criteria object is chosen by req.mode and stored on the instance. It must be
                // initialized with the request before its SearchResponse.errList is checked.
                baseSearchCriteria = GetSearchCriteria(req.mode);
                baseSearchCriteria.init(req);
                // Errors recorded by init stop the search here. This method only logs them, so the
                // caller gets null.
                if (baseSearchCriteria.SearchResponse.errList == null || baseSearchCriteria.SearchResponse.errList.Count == 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchEx", 5, $"Initializing Base Search Criteria completed..");
                    if (DM2WebLib.dmConf.isFederation())
                    {
                        GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchEx", 2, $"Initiating Federated Search...");
                        baseSearchCriteria.InitiateFederatedSearch();
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchEx", 2, $"Initiating Search...");
                        response = baseSearchCriteria.InitiateSearchEx(type);
                    }
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchEx", 5, $"Search Initiation completed...");
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchEx", 2, $"BaseCriteria returned with error..");
                }
            }
            catch (SolrServerInitializationFailedException ssife)
            {
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchEx", 1, "Search server down: " + ssife.Message);
            }
            catch (NoAssociatedClientsException noAssociatedClientsException)
            {
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchEx", 1, "No associated clients");
            }
            catch (NoResultsException noResultsException)
            {
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchEx", 1, "No results");
            }
            catch (SearchServerTimeoutException e)
            {
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchEx", 1, "Search server timedout");
            }
            catch (SearchServerException sse)
            {
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchEx", 1, "Search server down: " + String.Join(",", sse.GetFailedSolrHostnames()));
            }
            catch (NotSupportedException nse)
            {
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchEx", 1, "Not supported");
            }
            catch (CustomException customException)
            {
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchEx", 1, $"CustomException : {customException.ErrorCode} : {customException.Message} ");
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("SearchImpl:SearchEx", e);
            }

            return response;
        }

        /// <summary>
        /// Returns a CVSimpleSearchResp whether the search succeeds or fails. Search-mode requests
        /// are audited unless the type is GetFileContentFromBlobStore. A null request gives 3009, a
        /// failed preparation gives 3008, and init errors are copied into the response. The result
        /// from InitiateSearchEx is mapped by type, and each caught exception becomes an error
        /// code.
        /// </summary>
        public virtual CVSimpleSearchResp SearchEx(CVSearchReq req, SearchType type)
        {
            CVSimpleSearchResp response = new CVSimpleSearchResp();

            try
            {
                if (req != null)
                {
                    if (req.mode == SiteMode.search && type != SearchType.GetFileContentFromBlobStore)
                        new Audit().searchAudit(req);
                }
                else
                {
                    AddSimpleSearchResponseError("Search request supplied is NULL.", 3009, response);
                    return response;
                }

                // When the legal-hold check returns false, the empty response is returned without
                // any error added by this method.
                if (!processLegalHoldSearchCriteria(req))
                    return response;

                // The full request is logged before processing only for UiSearch and
                // DataMigration, and only when level-10 logging is on.
                if (type == SearchType.UiSearch || type == SearchType.DataMigration)
                {
                    if (GlobalInitializer.getLogger().IsLOG_10)
                        GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchEx", 5, "Search Request before processing : [{0}]", global::com.pelvevel.biz.common.utils.EncodeWrapper(req));
                }
                if (!prepareForSearch(req))
                {
                    AddSimpleSearchResponseError("Search preparation failed.", 3008, response);
                    return response;
                }


                if (VERBOSE)
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchEx", 5, "Search Request after processing : [{0}]", global::com.pelvevel.biz.common.utils.EncodeWrapper(req));

                baseSearchCriteria = GetSearchCriteria(req.mode);
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchEx", 2, $"Initializing Base Search Criteria..");

                baseSearchCriteria.init(req);
                // A criteria error found by init stops the search. Those errors are copied from
                // baseSearchCriteria.SearchResponse into the returned response.
                if (baseSearchCriteria.SearchResponse.errList == null || baseSearchCriteria.SearchResponse.errList.Count == 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchEx", 5, $"Initializing Base Search Criteria completed..");
                    if (DM2WebLib.dmConf.isFederation())
                    {
                        GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchEx", 2, $"Initiating Federated Search...");
                        // In federated mode the response keeps no searchResult, because the
                        // federated call's result is not read.
                        baseSearchCriteria.InitiateFederatedSearch();
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchEx", 2, $"Initiating Search...");
                        // The raw result's type depends on the request type.
                        // UninstallSubclientDatabaseCollect goes through
                        // ProcessDumpRestoreMetaDataHandlerResponse, and DataMigration is cast
                        // directly to CVSimpleSearchResp. Every other type is cast to string and
                        // stored in searchResult; a null result gives a null searchResult. If a
                        // cast does not fit, the InvalidCastException reaches the generic handler
                        // and becomes a 3001 error.
                        Object x = baseSearchCriteria.InitiateSearchEx(type);
                        if (type == SearchType.UninstallSubclientDatabaseCollect)
                        {
                            response = ProcessDumpRestoreMetaDataHandlerResponse(x);
                        }
                        else if (type == SearchType.DataMigration)
                        {
                            response = (CVSimpleSearchResp)x;
                        }
                        else
                        {
                            response.searchResult = (string)x;
                        }
                    }
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchEx", 5, $"Search Initiation completed...");
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchEx", 2, $"BaseCriteria returned with error..");
                    response.errList = baseSearchCriteria.SearchResponse.errList;
                }
            }
            catch (SolrServerInitializationFailedException ssife)
            {
                // Server start-up failures return 3011 with the exception message.
                AddSimpleSearchResponseError(ssife.Message, 3011, response);
            }
            catch (NoAssociatedClientsException noAssociatedClientsException)
            {
                // A search with no associated clients returns 3013 with an empty message.
                AddSimpleSearchResponseError(String.Empty, 3013, response);
            }
            catch (NoResultsException noResultsException)
            {
                // A search with no results counts as success: a new response is built with
                // searchResult "0" and no errors.
                response = new CVSimpleSearchResp();
                response.searchResult = "0";
            }
            catch (SearchServerTimeoutException e)
            {
                // A timeout returns 3014. This handler must stay ahead of the generic Exception
                // handler, or timeouts would reach the 3001 path instead.
                AddSimpleSearchResponseError("Search Engine timed out", 3014, response);
            }
            catch (SearchServerException sse)
            {
                // Other server failures return 3011, with the failed host names joined by commas,
                // for example "hostA,hostB".
                AddSimpleSearchResponseError(String.Join(",", sse.GetFailedSolrHostnames()), 3011, response);
            }
            catch (NotSupportedException nse)
            {
                AddSimpleSearchResponseError(String.Empty, 3012, response);
            }
            catch (CustomException customException)
            {
                // A CustomException keeps its own code; for example, a CustomException with code
                // 3008 becomes an error with code 3008.
                AddSimpleSearchResponseError(customException.Message, customException.ErrorCode, response);
            }
            catch (AggregateException ae)
            {
                // Flatten unwraps nested AggregateExceptions, so each inner exception adds its own
                // entry. An aggregate holding a CustomException with code 3013 and an IOException
                // gives two errors, one with code 3013 and one with 1003.
                foreach (Exception exception in ae?.Flatten().InnerExceptions)
                {
                    if (exception is CustomException)
                    {
                        AddSimpleSearchResponseError(exception.Message, (exception as CustomException).ErrorCode, response);
                    }
                    else
                    {
                        AddSimpleSearchResponseError(exception.Message, 1003, response);
                    }
                }

            }
            catch (Exception e)
            {
                // This is the only handler here that logs the full exception as well as returning
                // an error to the caller.
                GlobalInitializer.getLogger().logException("SearchImpl:SearchEx", e);
                // The engine's message is trimmed to its Solr part and then HTML-decoded before it
                // is returned with code 3001. Because of this, encoded entities such as &lt; reach
                // the caller as plain characters.
                string extractSolrMessage = ExtractSolrException(e.Message);
                AddSimpleSearchResponseError(HttpUtility.HtmlDecode(extractSolrMessage), 3001, response);
            }
            return response;
        }
    }
}
