/*
 * Runs Solr searches, raw streams and exports for search criteria, and builds the filter fragments
 * those searches use. InitSearchEngine resolves the target servers and initializes QueryLayer with
 * their host info. Multi-node data sources are split into one server per shard first.
 * GetAppIdList, BuildArchiveCriteria and BuildCIStateFilter turn request data into APPID,
 * MODIFIEDTIME and CISTATE query strings, and the last two store theirs in the qArchiveCritera and
 * qCIStateFilter fields. InitiateSearch, ExecuteStream, Export, GetQueryUrl and GetQueryString
 * each start from InitiateSearchQuery and then hand the query to QueryLayer, whose kind
 * GetQueryLayerType picks from the server mode and the request's query params.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;

using Newtonsoft.Json;

using DM2WebDB;
using DM2WebLib;
using XmlLib;
using EvMgdLogger;
using ErrorMgr;
using DM2WebLib.DM2Cache;
using DM2WebLib.CustomGen;
using databrowseMsg;
using DM2ContentIndexingMsg;
using com.pelvevel.biz.common;
using Pelvevel.Utils;
using ExceptionManager.ExceptionHandlers;

//Start - Solr/cvolr specific imports
using Pelvevel.InfoRetrieval;
using com.pelvevel.biz.dataService;
using com.pelvevel.biz.common.contract.Permissions;
using static com.pelvevel.biz.search.SearchUtils;
using Newtonsoft.Json.Linq;
using System.Net.Http;

using com.pelvevel.biz.legacy;

namespace com.pelvevel.biz.search
{
    public abstract partial class SolrBaseSearchCriteria : BaseSearchCriteria
    {
        /// <summary>
        /// Counts content ids per job for jobs that carry this commcell's file marker, keyed by the
        /// JOBID facet value converted to long. The JOBID range runs from the first to the last
        /// element of jobIds, so the list order sets the bounds: for [5, 9, 7] the range is 5 to 7
        /// and job 9 is left out. An empty jobIds throws on the index, is caught below and gives an
        /// empty dictionary.
        /// </summary>
        public override Dictionary<long, long> GetJobIDCountsForFileMarkers(List<CIServer> listOfCIServer,
                                                                           List<long> jobIds,
                                                                           int commcellID)
        {
            const string functionName = "SolrBaseSearchCriteria:SearchForJobID";
            var ciIDCounts = new Dictionary<long, long>();
            try
            {
                // Hosts must be resolved before the query is built, because this expands
                // multi-node data sources and calls QueryLayer.Initialize with the resulting
                // hosts.
                InitSearchEngine(listOfCIServer);
                
                // Set Solr query layer properties
                QueryLayer.EnableFacetQuery = false;
                // The field list is replaced rather than appended to, so only contentid is
                // requested and any fields set earlier are dropped.
                QueryLayer.Fields = new List<string>();
                QueryLayer.Fields.Add("contentid");

                string jobIdQuery = QueryLayer.BuildRangeQuery("JOBID", jobIds[0].ToString(), jobIds[jobIds.Count - 1].ToString(), false, false);
                List<string> fileMarkers = new List<string>();
                // The marker is matched against FILE_NAME, for example commcellID 2 gives the
                // value CV_COMMCELL_2.
                fileMarkers.Add(string.Format("CV_COMMCELL_{0}", commcellID));
                string fileMarkerQuery = this.QueryLayer.BuildQuery("FILE_NAME", fileMarkers,
                    QueryOperator.ValueIsOR, false, false);
                List<string> querylist = new List<string>();
                querylist.Add(jobIdQuery);
                querylist.Add(fileMarkerQuery);
                // Both the job range and the marker must match for a document to count.
                string query = QueryLayer.BuildQuery(querylist, QueryOperator.ValueIsAND);
                databrowseMsg.StringParameter jobIdFacet = new databrowseMsg.StringParameter();
                jobIdFacet.name = String.Empty;
                jobIdFacet.count = 0;
                // The facet on JOBID is what produces the per-job counts; the parameter carries an
                // empty name and a zero count.
                QueryLayer.AddFacet("JOBID", jobIdFacet);
                // Page size and offset are both 0, so only the facet result is used. The result is
                // cast to a string-to-int map, and any other type raises InvalidCastException,
                // which the general handler catches.
                Dictionary<string, int> jobIdVsCount = (Dictionary<string, int>)this.QueryLayer.Execute(SearchType.EACH_JOB_CONTENTIDS, query, 0, 0);
                if (jobIdVsCount != null && jobIdVsCount.Count > 0)
                {
                    foreach (KeyValuePair<string, int> entries in jobIdVsCount)
                    {
                        // A key that is not numeric throws FormatException. The general handler
                        // then returns whatever entries were already copied.
                        long ciID = Convert.ToInt64(entries.Key);
                        ciIDCounts[ciID] = Convert.ToInt64(entries.Value);
                    }
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(functionName, 1, "No job found with file markers");
                }
            }
            catch (SearchServerException)
            {
                // Search server failures propagate to the caller. Every other exception is only
                // logged, and the method still returns the dictionary.
                throw;
            }
            catch (Exception exc)
            {
                GlobalInitializer.getLogger().DebugLvl(functionName, 1, "Failed to get the job list");
                GlobalInitializer.getLogger().logException(functionName, exc);
            }
            return ciIDCounts;
        }

        /// <summary>
        /// Builds the APPID security filter for one security group and returns it as a one-element
        /// list. It uses one of three forms: the user's full app id list; only the user's ids that
        /// exist on the search server; or a NOT query on the server's subclients that the user may
        /// not see. The smaller forms are tried only when the user's list is large and every
        /// subclient is searched.
        /// </summary>
        protected List<string> GetAppIdList(CVGalaxySecurityGroup eachGalaxySecurityGroup)
        {
            const string functionName = "SolrBaseSearchCriteria:GetAppIdList";
            EvDebugDM2Wrapper log = GlobalInitializer.getLogger();
            List<string> appIdList = new List<string>();
            List<string> securityAppIds = null;
            List<int> allSubClientAppIds = null;
            List<int> queryAppIdList = null;
            bool buildNegatedSecurityQuery = false;
            bool optimizeSecurityQuery = false;
            bool isCloudMode = false;
            // Registry defaults are: optimization on, negated optimization off, and a minimum of
            // 1024 app ids before optimization is tried.
            bool enableSecurityOptimization = DM2WebLib.dmConf.GetWebSearchServerRegistrySettingAsBoolean("EnableSecurityFilterOptimization", true);
            bool enableNegatedSecurityFilterOptimization = DM2WebLib.dmConf.GetWebSearchServerRegistrySettingAsBoolean("EnableNegatedSecurityFilterOptimization", false);
            bool ciServersPresent = searchRequest.listOfCIServer != null && searchRequest.listOfCIServer.Count > 0;
            int startSecurityOptimizeLimit = (int)dmConf.GetWebSearchServerRegistrySettingAsNumber("StartAppIdOptimizeLimit", 1024);
            // The first CI server's cloudID identifies the search server, and 0 is used when no
            // servers are given.
            int searchServerId = ciServersPresent ? searchRequest.listOfCIServer[0].cloudID : 0;

            if (log.GetLogLevel() >= 3)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("Searching on all sub clients: {0}, ", SearchingAllSubClients ? "yes" : "no");
                sb.AppendFormat("Request type is {0}, ", requestType);
                sb.AppendFormat("Optimize security query setting is {0}, ", enableSecurityOptimization ? "enabled" : "not enabled");
                sb.AppendFormat("List of CIServer is {0}, ", ciServersPresent ? "present" : "missing");
                sb.AppendFormat("Optimize subclient query start limit is {0},", startSecurityOptimizeLimit);
                sb.AppendFormat("Requested search server id = {0}", searchServerId);
                log.DebugLvl(functionName, 3, sb.ToString());
            }
            isCloudMode = false;
            // Optimization needs all of these: the setting on, a request that is not a decryption,
            // a search over all subclients, at least startSecurityOptimizeLimit app ids in the
            // group, and at least one CI server.
            if (enableSecurityOptimization &&
                requestType != SearchReqType.DECRYPTION &&
                SearchingAllSubClients &&
                eachGalaxySecurityGroup.appIdList.Count >= startSecurityOptimizeLimit &&
                ciServersPresent)
            {
                // Returns the subclients present on the search server and reports through
                // isCloudMode whether that server runs in cloud mode.
                HashSet<int> allSubClientsInSearchServer = SearchImplSystem.GetAllSubClients(searchRequest, enableNegatedSecurityFilterOptimization, out isCloudMode);
                if (isCloudMode)
                {
                    // In cloud mode the negated form is never built, whatever the registry says.
                    enableNegatedSecurityFilterOptimization = false;
                }
                // If search server has any allowed sub clients, try optimizing the query
                if (allSubClientsInSearchServer != null && allSubClientsInSearchServer.Count > 0)
                {
                    // Keeps the user's app ids that also exist on the search server.
                    allSubClientAppIds = eachGalaxySecurityGroup.appIdList.Intersect(allSubClientsInSearchServer).ToList();
                    if (enableNegatedSecurityFilterOptimization)
                    {
                        // These are the server's subclients the user may not see. The negated form
                        // is chosen only when this list is smaller than both the allowed
                        // intersection and the user's full list. For example, a user with 2000
                        // ids, on a server with 1500 subclients of which 1400 are allowed, gives
                        // 100 excluded ids, and 100 is below 1400 and below 2000.
                        queryAppIdList = allSubClientsInSearchServer.Except(eachGalaxySecurityGroup.appIdList).ToList();
                        buildNegatedSecurityQuery = queryAppIdList != null && queryAppIdList.Count < allSubClientAppIds.Count &&
                                                            queryAppIdList.Count < eachGalaxySecurityGroup.appIdList.Count;
                    }
                    if (!buildNegatedSecurityQuery)
                    {
                        // The positive short form is used when the intersection is non-empty and
                        // smaller than the user's list. For example, 2000 user ids with 300 on the
                        // server gives a query of 300 ids.
                        optimizeSecurityQuery = allSubClientAppIds != null && allSubClientAppIds.Count > 0 && allSubClientAppIds.Count < eachGalaxySecurityGroup.appIdList.Count;
                    }
                    if (log.GetLogLevel() >= 3)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendFormat("Number of sub clients common to current user and search engine is {0}, ", allSubClientAppIds != null ? allSubClientAppIds.Count : 0);
                        if (enableNegatedSecurityFilterOptimization)
                        {
                            sb.AppendFormat("Number of sub clients not allowed to current user in search engine is {0}, ", queryAppIdList != null ? queryAppIdList.Count : 0);
                        }
                        log.DebugLvl(functionName, 3, sb.ToString());
                    }
                }
            }
            else if (ciServersPresent)
            {
                // last resort, if all optimization fails still ignore APPID based on serverid this request is destined to and the server's mode
                isCloudMode = AnalyticsEngineImpl.IsCloudMode(searchServerId);
            }
            string appIdQuery = string.Empty;

            // When optimization is off or neither short form qualified, the user's full app id
            // list is used unchanged.
            if (enableSecurityOptimization && (optimizeSecurityQuery || buildNegatedSecurityQuery))
            {
                if (buildNegatedSecurityQuery)
                {
                    securityAppIds = queryAppIdList.ConvertAll(new Converter<int, string>((int i) => { return i.ToString(); }));
                }
                else if (optimizeSecurityQuery)
                {
                    securityAppIds = allSubClientAppIds.ConvertAll(new Converter<int, string>((int i) => { return i.ToString(); }));
                }
            }
            else
            {
                securityAppIds = eachGalaxySecurityGroup.appIdList.ConvertAll(new Converter<int, string>((int i) => { return i.ToString(); }));
            }

            // Values are escaped for decryption requests, and for term queries against a
            // cloud-mode server. buildTermQuery is set by InitiateSearch before the query is
            // built.
            bool escapeQueryValues = requestType == SearchReqType.DECRYPTION || (buildTermQuery && isCloudMode);
            appIdQuery = QueryLayer.BuildQuery("APPID", securityAppIds, buildNegatedSecurityQuery ? QueryOperator.ValueIsNOT : QueryOperator.ValueIsOR, false, escapeQueryValues);
            if (buildNegatedSecurityQuery)
            {
                List<string> fullyNegatedQuery = new List<string>();
                // A range of * to * on CISTATE matches every document that has a CISTATE value.
                // ANDing it with the NOT clause gives the negation a positive set to subtract
                // from, since a purely negative Lucene clause inside a boolean query matches
                // nothing.
                fullyNegatedQuery.Add(QueryLayer.BuildRangeQuery("CISTATE", "*", "*", false, false));
                fullyNegatedQuery.Add(appIdQuery);
                appIdQuery = QueryLayer.BuildQuery(fullyNegatedQuery, QueryOperator.ValueIsAND);
            }
            appIdList.Add(appIdQuery);
            
            return appIdList;
        }

        /// <summary>
        /// Sets qArchiveCritera to a MODIFIEDTIME range that ends at the subclients' retention
        /// cutoff. App ids from all galaxy filter groups are pooled into one prune-days lookup. A
        /// missing filter or an empty app id list adds error 3005 to the response and leaves the
        /// criteria unset. A negative retention value throws
        /// InvalidArchivingRetentionRuleException.
        /// </summary>
        protected void BuildArchiveCriteria()
        {
            const string functionName = "SolrBaseSearchCriteria:BuildArchiveCriteria";
            // Get Retention days from each security group
            if (searchRequest.advSearchGrp.galaxyFilter != null && searchRequest.advSearchGrp.galaxyFilter.Count > 0)
            {
                dmClient dmClient = new dmClient();
                List<int> appIdList = new List<int>();
                foreach (CVGalaxySecurityGroup item in searchRequest.advSearchGrp.galaxyFilter)
                {
                    if (item != null && item.appIdList != null)
                    {
                        appIdList.AddRange(item.appIdList);
                    }
                }

                if(appIdList.Count > 0)
                {
                    // The lookup is made for the pooled app ids under the requesting user's guid,
                    // and any value below zero is treated as an invalid rule.
                    long pruneDays = dmClient.GetSubClientPruneDetails(appIdList, searchRequest.userInformation.userGuid);
                    if (pruneDays > -1)
                    {
                        DateTime fromDateTime;
                        DateTime currentDateTime = System.DateTime.Now;

                        // The cutoff is computed from today only when today is more than pruneDays
                        // days after DateTime.MinValue. Otherwise the minimum Unix time is used as
                        // the cutoff.
                        if (currentDateTime.Subtract(DateTime.MinValue).Days > pruneDays)
                        {
                            currentDateTime = System.DateTime.Today;
                            //Query has to be for the current day as well appending the last to the from date
                            double timeleft = (-1.0D * (pruneDays - 1)); // take n-1 days as starting point for active jobs to be included in result query
                            // The cutoff is today's local midnight, moved back pruneDays minus 1
                            // days, minus one second. For pruneDays 30 that is 23:59:59 on the day
                            // 30 days before today. For pruneDays 0 it is 23:59:59 today.
                            currentDateTime = currentDateTime.AddDays(timeleft);
                            currentDateTime = currentDateTime.AddSeconds(-1);
                            // The cutoff is converted to UTC before it is turned into a Unix-time
                            // string for the range's upper bound.
                            fromDateTime = currentDateTime.ToUniversalTime();
                        }
                        else
                        {
                            currentDateTime = Pelvevel.Utils.Helpers.MinimumUnixTime();
                            fromDateTime = currentDateTime.ToUniversalTime();
                        }

                        qArchiveCritera = this.QueryLayer.BuildRangeQuery("MODIFIEDTIME", "*",
                            this.GetFormattedTime(Pelvevel.Utils.Helpers.DateTimeToUnixTimeAsString(fromDateTime), false, false), false, false);
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(functionName, 1, "Invalid retention rule set on subclient(s), retention days:[{0}]", pruneDays);
                        throw new Pelvevel.InfoRetrieval.InvalidArchivingRetentionRuleException();
                    }  
                }
                else
                {
                    // No app ids were found in any group, so no archive criteria are built and the
                    // request carries error 3005 instead.
                    string msg = $"Unable to proceed as appid list is null. No galaxy filter provided"; ;
                    searchResponse.errList.Add(global::com.pelvevel.biz.common.utils.AddMsgError(3005, msg, functionName));
                }
            }
            else
            {
                string msg = $"Unable to proceed as appid list is null. No galaxy filter provided";
                searchResponse.errList.Add(global::com.pelvevel.biz.common.utils.AddMsgError(3005, msg, functionName));
            }
        }

        /// <summary>
        /// The leader is looked up by the first server's cloudID only. A null or empty list gives
        /// null.
        /// </summary>
        protected CIServer GetLeaderNode(List<CIServer> ciServers)
        {
            CIServer leaderNode = null;
            if (ciServers != null && ciServers.Count > 0)
            {
                leaderNode = AnalyticsEngineImpl.GetLeaderNode(ciServers[0].cloudID);
            }
            return leaderNode;
        }

        /// <summary>
        /// The servers are expanded first, so per-shard servers replace multi-node entries before
        /// host info is built. For entity extraction facet requests, the query hosts are the entity
        /// extraction servers. The expanded content servers are kept in joinServers.
        /// </summary>
        protected void InitSearchEngine(List<CIServer> ciServers)
        {
            ciServers = ExpandMultinodeDataSourceServers(ciServers);

            List<HostInfo> solrhosts = null;

            if (EntityExtractionFacetRequest)
            {
                CIServerImpl serverImpl = new CIServerImpl();
                List<CIServer> eeServerList = serverImpl.GetEntityExtractionServers(ciServers);
                solrhosts = GetHostInfo(eeServerList);
                joinServers = GetHostInfo(ciServers);
            }
            else
            {
                solrhosts = GetHostInfo(ciServers);
            }
            this.QueryLayer.Initialize(solrhosts);
        }

        /// <summary>
        /// The review set id from the request selects the core, and the result has the form solr/
        /// followed by the core name.
        /// </summary>
        protected string GetRSolrContextInfo()
        {
            int reviewSetid = ReviewSetSearchImpl.GetReviewsetId(searchRequest);

            return string.Format("solr/{0}", ReviewSetSearchImpl.GetCoreName(reviewSetid));
        }

        /// <summary>
        /// Empty hook that subclasses override to add discovery criteria.
        /// </summary>
        protected virtual void BuildDiscoveryCriteria(string discoveryOption = null) { }

        /// <summary>
        /// Builds the CISTATE filter, stores it in qCIStateFilter and returns it. Reporting mode
        /// searches all states. With no field values, a global parameter chooses between all states
        /// and successful states only. Otherwise the caller's field name, trimmed values and
        /// intra-field operator are used.
        /// </summary>
        protected string BuildCIStateFilter(FieldValue field, QueryOperator interfieldOp = QueryOperator.ValueIsAND)
        {
            List<string> ciStates = new List<string>();
            string ciStateField = "CISTATE";
            QueryOperator intrafieldOperator = QueryOperator.ValueIsOR;

            if (enableReporting)
            {
                ciStates = SearchUtils.GetCIState(CIResultType.ALL, searchRequest.mode); 
            }
            else
            {
                // Compute search_all_ci_states value
                string _searchAllCiStates = new dmGlobalParam().GetGlobalParam(Constants.SearchAllCIStatesData) as string;

                // Any null or empty level of the field structure sends the request to the default
                // states, so a field with no values behaves like no field.
                if (field == null || field.fieldValues == null || field.fieldValues.values == null || field.fieldValues.values.Count == 0)
                {
                    // Search is happening on current ci states data only, if value is null
                    if (SearchUtils.ConvertParamValueToBool(_searchAllCiStates))
                    {
                        GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria::BuildCIStateFilter()", 3, "All CI States data will be searched as per setting");
                        ciStates = SearchUtils.GetCIState(CIResultType.ALL, searchRequest.mode);
                    }
                    else
                    {
                        ciStates = SearchUtils.GetCIState(CIResultType.SUCCESS, searchRequest.mode);
                    }
                }
                else
                {
                    foreach (string each in field.fieldValues.values)
                    {
                        ciStates.Add(each.Trim());
                    }

                    ciStateField = field.field;
                    intrafieldOperator = ConvertIROperatorToQueryOperator(field.intraFieldOp);
                }
            }

            qCIStateFilter = QueryLayer.BuildQuery(ciStateField, ciStates, intrafieldOperator, false, false);
            // Only NOT changes the built filter, by wrapping the whole expression. Any other
            // inter-field operator is left for the caller to apply when combining.
            if (interfieldOp == QueryOperator.ValueIsNOT)
            {
                qCIStateFilter = QueryLayer.BuildQuery(qCIStateFilter, interfieldOp);
            }
            return qCIStateFilter;
        }

        /// <summary>
        /// Without a field the default CISTATE path is taken, either reporting mode or the global
        /// setting.
        /// </summary>
        protected string BuildCIStateFilter() => BuildCIStateFilter(null);

        protected Dictionary<string, List<string>> GetSMTPToGuid(List<string> userSmtpList)
        {
            return new dmSecurity().GetSmtpToGuidsMapping(userSmtpList);
        }

        /// <summary>
        /// Admin-mode queries drop the security filter. This only ever clears
        /// buildSecurityFilterQuery and never sets it back.
        /// </summary>
        protected void CheckSearchMode(CVSearchReq req)
        {
            if (req.advSearchGrp != null && req.advSearchGrp.modeOfQuerying == SearchMode.ADMIN_MODE)
            {
                buildSecurityFilterQuery = false;
            }
        }

        /// <summary>
        /// The BCC admin setting is read once per type initialization and defaults to true.
        /// </summary>
        static SolrBaseSearchCriteria()
        {
            isBccAdminSearchConfigured = dmSetting.GetSettingBoolValue("ENABLE_BCC_ADMIN_SEARCH", true);
        }

        protected void AddToCache(string key, object value, string userGuid)
        {
            // Both cache calls pass the key through GetKeyForCaching, so the stored and looked-up
            // keys match. Entries are also scoped by userGuid.
            CacheImpl.AddToCustomEntity(this.GetKeyForCaching(key), value, userGuid);
        }

        protected object GetFromCache(string key, string userGuid)
        {
            return CacheImpl.Get(this.GetKeyForCaching(key), userGuid);
        }

        /// <summary>
        /// Builds host info for the entity extraction servers paired with the request's CI servers.
        /// </summary>
        protected List<HostInfo> GetEntityExtractionServerInfo()
        {
            CIServerImpl cIServerImpl = new CIServerImpl();
            List<CIServer> eeServerList = cIServerImpl.GetEntityExtractionServers(searchRequest.listOfCIServer);

            List<HostInfo> eeserverInfo = GetHostInfo(eeServerList);

            return eeserverInfo;
        }

        protected List<string> GetDynamicDisplayColumns()
        {
            dmPanelColumnConfig dboPanelColumnConfig = new dmPanelColumnConfig();
            List<string> dynamicColumns = dboPanelColumnConfig.getDynamicDisplayColumns(searchRequest.mode);
            return dynamicColumns;
        }

        protected IndexingClientType GetIndexingClientType(int apid)
        {
            return new dmClient().GetIndexingClientType(apid);
        }

        protected string GetMonikerValue(string monikerName)
        {
            dmMoniker dbMoniker = new dmMoniker();
            return dbMoniker.GetMonikerValue(monikerName);
        }

        /// <summary>
        /// BCC_DISPLAY is always requested. BCC_ADMIN_DISPLAY is added as well only for compliance
        /// search criteria when the admin setting is on. QueryLayer.Fields must already exist.
        /// </summary>
        protected void AddBCCDisplayFields()
        {
            // If the admin search is configured, add bcc_admin_display in the solr query from search backend.
            if (isBccAdminSearchConfigured && this is SolrComplianceSearchCriteria)
            {
                QueryLayer.Fields.Add("BCC_ADMIN_DISPLAY");
                QueryLayer.Fields.Add("BCC_DISPLAY");
            }
            else
            {
                QueryLayer.Fields.Add("BCC_DISPLAY");
            }
        }
        
        private bool IsQueryFacetEnabled()
        {
            // Facet queries are treated as enabled unless the setting says otherwise.
            return dmSetting.GetSettingBoolValue(EDMSetting.SOLR_FACET_QUERY_ENABLED.ToString(), true);
        }

        protected bool CanQueryLNNameServersForDiscoverySearch
        {
            get
            {
                return dmConf.IsDiscoverySearchEnabledForDominoUsers();
            }
        }

        protected void PopulateExchangeRetentionDetails()
        {
            dmTagging dbTag = new dmTagging();
            dbTag.populateAllExchangeRetentionTagsDetails();
        }

        /// <summary>
        /// Find servers which needs expanded and ex-pand it by adding sub server manually as we treat them
        /// similiar to querying each server separately in solr
        /// </summary>
        /// <param name="ciServers"></param>
        /// <returns></returns>
        protected List<CIServer> ExpandMultinodeDataSourceServers(List<CIServer> ciServers)
        {
            const string FUNCTION_NAME = "SolrBaseSearchCriteria:ExpandMultinodeDataSourceServers";
            EvDebugDM2Wrapper log = GlobalInitializer.getLogger();

            // Null or empty input is returned as is after logging.
            if (ciServers == null || ciServers.Count == 0)
            {
                log.DebugLvl(FUNCTION_NAME, 1, "No servers input supplied!");
                return ciServers;
            }

            if (log.IsLOG_10)
            {
                CIServers tempMsg = new CIServers { listOfCIServer = ciServers };
                log.DebugLvl(FUNCTION_NAME, 10, "Before expanding servers: {0}", XmlManagedMsg.XMLEncoder.encode(tempMsg));
            }
            // Presence of the always-expand query param is enough; its value is not checked.
            var expandInput = searchRequest?.searchProcessingInfo?.queryParams?.Any(m => string.Equals(m.param, MixedViewSearchConstants.ALWAYS_EXPAND_MULTINODE_DATASOURCE)) ?? false;
            var forceExpandMultiNodeDsSet = ciServers != null ? ciServers.Any(c => c.isMultiNodeDataSource && c.multiNodeDataSourceId > 0) : false;
            // && binds tighter than ||, so a list of two or more servers is always examined. A
            // single server is examined only when it is a multi-node data source and the
            // always-expand param is present.
            if (ciServers?.Count > 1 || forceExpandMultiNodeDsSet && expandInput)
            {
                HashSet<int> multiNodeDataSourceIds = new HashSet<int>();

                bool nonShardServerPresent = false;

                foreach (var ciServer in ciServers)
                {
                    // A plain server is flagged as mixed in when any multi-node one is present,
                    // whatever the list order.
                    if (ciServer.isMultiNodeDataSource && ciServer.multiNodeDataSourceId > 0)
                    {
                        multiNodeDataSourceIds.Add(ciServer.multiNodeDataSourceId);
                    }
                    else
                        nonShardServerPresent = true;
                }
                // A plain server counts as mixed in only if at least one multi-node data source
                // was seen. A list of plain servers alone is never expanded.
                nonShardServerPresent = nonShardServerPresent && multiNodeDataSourceIds.Count > 0;

                // Expansion happens for a mix of plain and multi-node servers, for more than one
                // multi-node data source, or when forced. For example, one plain server plus two
                // entries with data source id 7 expands id 7 into its shards.
                if (nonShardServerPresent || multiNodeDataSourceIds.Count > 1 || (forceExpandMultiNodeDsSet && expandInput))
                {
                    dmClient dboClient = new dmClient();
                    var shardServerMap = dboClient.GetShardUrlsForMultinodeDatasources(multiNodeDataSourceIds);

                    var expandedServersList = new List<CIServer>();
                    foreach (var entry in shardServerMap)
                    {
                        // Each shard clone is copied from the first listed server with that data
                        // source id, so that server supplies the clone's other settings.
                        var mainServer = ciServers.Find(ciServer => ciServer.multiNodeDataSourceId == entry.Key);

                        foreach (var subShardUrl in entry.Value)
                        {
                            var subShardServer = mainServer.Clone();
                            // Shard URLs are taken without a scheme, so the main server's https or
                            // http prefix is prepended.
                            if (mainServer.cIServerURL.StartsWith("https://"))
                            {
                                subShardServer.cIServerURL = "https://" + subShardUrl;
                            }
                            else
                            {
                                subShardServer.cIServerURL = "http://" + subShardUrl;
                            }
                            expandedServersList.Add(subShardServer);
                        }
                    }

                    // The input list is changed in place. All multi-node entries are removed,
                    // plain servers keep their order, and the shard clones are appended after
                    // them.
                    ciServers.RemoveAll(ciServer => ciServer.multiNodeDataSourceId > 0);
                    ciServers.AddRange(expandedServersList);
                }
                else if (multiNodeDataSourceIds.Count == 1)
                {
                    // Every entry here belongs to the same single data source, so only the first
                    // entry is kept. For example, three entries all with id 7 and no force leave
                    // one entry.
                    ciServers.RemoveRange(1, ciServers.Count - 1);
                }

                if (GlobalInitializer.getLogger().IsLOG_10)
                {
                    CIServers tempMsg = new CIServers { listOfCIServer = ciServers };
                    log.DebugLvl(FUNCTION_NAME, 10, "Expanded Shard servers: {0}", XmlManagedMsg.XMLEncoder.encode(tempMsg));
                }
            }
            return ciServers;
        }

        protected bool IsStreamingMode
        {
            get
            {
                // Streaming is on only when the streamResults extended parameter exists and its
                // first value converts to true.
                bool isStreaming = false;
                if (this.QueryLayer.ExtendedSearchParameters.ContainsKey(Pelvevel.InfoRetrieval.Constants.ExtendedParams.streamResults.ToString()))
                {
                    isStreaming = SearchUtils.ConvertParamValueToBool(this.QueryLayer.ExtendedSearchParameters[Pelvevel.InfoRetrieval.Constants.ExtendedParams.streamResults.ToString()][0]);
                }

                return isStreaming;
            }
        }

        internal bool GetIsMultiNode()
        {
            return this.IsMultiNode;
        }


        #region Additional Methods for Export Implementation 

        /// <summary>
        /// Replaces internalQueryLayer with an export layer built on the current one, then re-runs
        /// init with the same request. The layer must be swapped before init so later query
        /// building goes through the export layer.
        /// </summary>
        protected virtual void initExport(ExportType type)
        {
            IQueryLayer baseLayer = this.GetQueryLayer();
            this.internalQueryLayer = QueryLayerFactory.GetExportLayer(SearchProvider.SOLR, type, baseLayer);
            this.init(this.searchRequest);
         }

        protected virtual void SetupExportDetails(ExportResultsInput exportInput) { }

        /// <summary>
        /// Marks cloud stream mode before the query is built, and exports with page size and offset
        /// both 0 rather than the request's paging.
        /// </summary>
        protected virtual Stream ExportStream(ExportResultsInput exportInput)
        {
            this.cloudStreamMode = true;
            string query = this.InitiateSearchQuery();
            return this.QueryLayer.Export(query, 0, 0, exportInput);
        } 

        /// <summary>
        /// SetupExportDetails runs first for every export type. The stream type then uses the
        /// current query layer without swapping it. Other types swap in an export layer and use the
        /// request's page size and result offset.
        /// </summary>
        public virtual Stream Export(ExportType type, ExportResultsInput exportInput)
        {
            this.SetupExportDetails(exportInput);
            if (type == ExportType.stream)
            {
                return this.ExportStream(exportInput);
            }
            this.initExport(type);
            string query = this.InitiateSearchQuery();
            return this.QueryLayer.Export(query, this.searchRequest.searchProcessingInfo.pageSize, this.searchRequest.searchProcessingInfo.resultOffset, exportInput);
        }
        #endregion

        /// <summary>
        /// Base implementation returns null. Subclasses that support point-in-time comparison
        /// supply the stream.
        /// </summary>
        public virtual Stream CompareResults(PITCompareSearchReq compareReq, ExportResultsInput expInput)
        {
            return null;
        }
        public override void InitiateSearch()
        {
            // buildTermQuery must be set before the query is built, because GetAppIdList reads it
            // to decide on value escaping.
            buildTermQuery = true;
            string query = this.InitiateSearchQuery();
            searchResponse = this.QueryLayer.Execute(query, this.searchRequest.searchProcessingInfo.pageSize, this.searchRequest.searchProcessingInfo.resultOffset);

            // check if the stream is complete with some status
            // release the stream reader so that cleanup of used files is done
            if (IsStreamingMode && searchResponse != null)
            {
                // The stream reader is cached under StreamResultsId_ followed by the response's
                // stream id.
                string streamResultsKey = string.Format("StreamResultsId_{0}", searchResponse.streamResultsId);
                CvSearchResponseStreamReader streamReader = CacheImpl.Get(streamResultsKey, CacheImpl.CacheEntity.CvSearchResponseStreamReader) as CvSearchResponseStreamReader;

                if (streamReader != null)
                {
                    // A finished stream or one with an error adds code 12801 (end of stream) or
                    // 12802 (error) to the response. The reader is then removed from the cache so
                    // its files can be cleaned up. A reader still mid-stream stays cached.
                    if (streamReader.EndOfStream || !string.IsNullOrEmpty(streamReader.LastErrorMsg))
                    {
                        int streamSuccessErrCode = streamReader.EndOfStream ? 12801 : 12802;
                        searchResponse.errList = searchResponse.errList ?? new List<DM2ContentIndexingMsg.Error>();
                        searchResponse.errList.Add(new DM2ContentIndexingMsg.Error { errLogMessage = streamReader.LastErrorMsg, errorCode = streamSuccessErrCode });
                        CacheImpl.Remove(streamResultsKey, CacheImpl.CacheEntity.CvSearchResponseStreamReader);
                    }
                }
            }

            if (searchRequest.advSearchGrp != null && searchRequest.advSearchGrp.cvSearchKeyword != null)
            {
                // The request's keyword is copied to the response, which assumes the search
                // returned a response with processing info.
                searchResponse.proccessingInfo.keywords = searchRequest.advSearchGrp.cvSearchKeyword.keyword;
            }

            // The search term is saved only when mixed view, mixed view search and sync browse are
            // all off. saveSearchQuery is called either way with this flag.
            bool shouldSaveSearchTerm = !enableMixedView && !enableMixedViewSearch && !enableSyncBrowse;
            this.saveSearchQuery(shouldSaveSearchTerm);
        }

        public override CVStream ExecuteStream()
        {
            // A raw stream is only available in cloud or multi-node mode, and any other mode
            // throws before a query is built.
            if (!IsCloudMode && !IsMultiNode)
            {
                throw new Exception("Export of raw solr stream is not supported in current mode. It is supported only in cloud or cvsolr mode");
            }
            this.cloudStreamMode = true;
            string query = this.InitiateSearchQuery();
            return QueryLayer.Execute(SearchType.RAW_RESULT_STREAM, query, this.searchRequest.searchProcessingInfo.pageSize, this.searchRequest.searchProcessingInfo.resultOffset) as CVStream;
        }

        public virtual string GetQueryUrl()
        {
            string query = this.InitiateSearchQuery();
            // Returns the query with the layer's filters applied, as it would be sent.
            return QueryLayer.BuildFinalQueryWithFilters(query);
        }

        public virtual string GetQueryString()
        {
            return this.InitiateSearchQuery();
        }

        public IQueryLayer GetQueryLayer()
        {
            return this.QueryLayer;
        }

        protected void InitQueryLayer()
        {
            // The layer is created and configured once. Later calls leave it alone, including
            // after initExport has replaced it.
            if (internalQueryLayer == null)
            {
                internalQueryLayer = this.CreateQueryLayer();
                SetQueryLayerParameters();
            }
        }

        protected QueryLayerType GetCloudQueryLayerType()
        {
            // Checks run in order: emails-only, files-only, then new compliance search. The first
            // match wins, and INVALID means no cloud-specific layer applies.
            QueryLayerType queryLayerType = QueryLayerType.INVALID;
            if(searchRequest != null)
            {
                if (SearchUtils.IsEmailsOnlyReq(searchRequest))
                {
                    queryLayerType = QueryLayerType.EMAIL;
                }
                else if (SearchUtils.IsFilesOnlyReq(searchRequest))
                {
                    queryLayerType = QueryLayerType.FILE;
                }
                else if (CustomExtensionCommon.EnableNewComplianceSearch(searchRequest))
                {
                    queryLayerType = QueryLayerType.COMPLIANCE_SEARCH;
                }
            }
            return queryLayerType;
        }

        /// <summary>
        /// Decides which query layer to use based on request parameters/setting
        /// </summary>
        /// <returns></returns>
        internal protected virtual QueryLayerType GetQueryLayerType()
        {
            // Cloud or multi-node mode tries the cloud layer kinds first. The query params are
            // read only if that left INVALID.
            QueryLayerType queryLayerType = QueryLayerType.INVALID;
            if (IsCloudMode || IsMultiNode)
            {
                queryLayerType = GetCloudQueryLayerType();
            }

            if (queryLayerType == QueryLayerType.INVALID && this.searchRequest != null && this.searchRequest.searchProcessingInfo != null &&
                            this.searchRequest.searchProcessingInfo.queryParams != null && this.searchRequest.searchProcessingInfo.queryParams.Count > 0)
            {
                // Every enabled param overwrites the choice, so the last enabled one in the list
                // wins, and disabled or unknown params keep the current value. For example,
                // ENABLE_REPORTING=true followed by ENABLE_HEALTHCHECK=true gives HEALTH_CHECK.
                foreach (var eachParam in this.searchRequest.searchProcessingInfo.queryParams)
                {
                    bool enableFeature = SearchUtils.ConvertParamValueToBool(eachParam.value);
                    if (eachParam.param == "ENABLE_HEALTHCHECK")
                    {
                        if (enableFeature) queryLayerType = QueryLayerType.HEALTH_CHECK;
                    }
                    else if (eachParam.param == "ENABLE_FOLDERBROWSE" || eachParam.param == "ENABLE_SYNCBROWSE")
                    {
                        if (enableFeature) queryLayerType = QueryLayerType.FOLDER_BROWSE;
                    }
                    else if (eachParam.param == "ENABLE_REPORTING")
                    {
                        if (enableFeature) queryLayerType = QueryLayerType.REPORTING;
                    }
                    else if (eachParam.param == "ENABLE_DOWNLOADCENTER")
                    {
                        if (enableFeature) queryLayerType = QueryLayerType.DOWNLOAD_CENTER;
                    }
                    else if (eachParam.param == "ENABLE_ERASEDOCS")
                    {
                        if (enableFeature) queryLayerType = QueryLayerType.ERASE_AND_DELETE_DOCS;
                    }
                    else if (eachParam.param == "ENABLE_DELETEDOCS")
                    {
                        if (enableFeature) queryLayerType = QueryLayerType.DELETE_DOCS;
                    }
                    else if (eachParam.param == "FLA_SEARCH_REQUEST" || eachParam.param == "MATHANALYTICS_SEARCH_REQUEST")
                    {
                        if (enableFeature) queryLayerType = QueryLayerType.FLA;
                    }
                    else if (eachParam.param == "ENABLE_NOTIFICATION")
                    {
                        if (enableFeature) queryLayerType = QueryLayerType.NOTIFICATION;
                    }
                    else if (eachParam.param == "ENABLE_DATACUBE_SEARCH")
                    {
                        if (enableFeature)
                        {
                            // The data source type comes from a virtual method whose base returns
                            // DEFAULT. DEFAULT matches no case, so the choice stays as it was
                            // unless a subclass overrides it.
                            var sedsType = GetDatasourceTypeFromSubclientId();
                            switch (sedsType)
                            {
                                // Event log and Oracle error log data sources keep the current
                                // layer type.
                                case SEDSType.CSDS_EVENTLOGS:
                                case SEDSType.CSDS_ORACLE_ERRORLOGS:
                                    break;
                                case SEDSType.CSDS_ACTIVITY_CONTROL:
                                    queryLayerType = QueryLayerType.PLATFORM_ACTIVITY_CONTROL;
                                    break;
                                case SEDSType.MFT_TRANSFERLOGS:
                                    queryLayerType = QueryLayerType.MFT_TRANSFER_LOGS;
                                    break;
                                case SEDSType.EVENTLOGS:
                                    queryLayerType = QueryLayerType.PLATFORM_ALERTS;
                                    break;
                                case SEDSType.CSDS_OS_ALERTS:
                                    queryLayerType = QueryLayerType.CSDS_OS_ALERTS;
                                    break;
                                case SEDSType.LICENSE_REPORT:
                                    queryLayerType = QueryLayerType.PLATFORM_LICENSE_REPORT;
                                    break;
                                case SEDSType.PLANMANAGEMENT:
                                    queryLayerType = QueryLayerType.PLATFORM_PLANMANAGEMENT;
                                    break;
                                case SEDSType.CSDS_AUDIT_LOGS:
                                    queryLayerType = QueryLayerType.PLATFORM_AUDIT_LOGS;
                                    break;
                            }
                        }
                    }
                }
            }
            return queryLayerType;
        }

        /// <summary>
        /// Returns the datasource type for the target subclientid.
        /// NOTE: Must be overriden in the drived classes wherever applicable.
        /// 
        /// </summary>
        /// <returns></returns>
        protected virtual SEDSType GetDatasourceTypeFromSubclientId()
        {
            // Default for criteria that target no specific data source type.
            return SEDSType.DEFAULT;
        }

        protected virtual StringBuilder GetCloudRoutingKey()
        {
            // Base implementation gives no routing key; subclasses return one where cloud routing
            // applies.
            return null;
        }

        protected virtual StringBuilder GetCloudRoutingKeyForSearch()
        {
            // Base implementation gives no search routing key.
            return null;
        }
    }
}
