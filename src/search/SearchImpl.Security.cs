/*
 * Works out which index servers a search request is sent to and which clients and subclients the
 * requesting user may search. ensureGalaxySecurity normalises the request's galaxy filter, lets
 * case-manager and aggregated FLA searches replace it, and collects permitted client ids through
 * PopulateGalaxySecurity. ensureCIServer then fills req.listOfCIServer and records the engine type
 * and engine id in the shared fields ciServerType and engineid. GetSubClientListForUser turns a
 * user's galaxy security maps into a subclient list. Permitted cloud ids are cached per user, and
 * errors are appended to search responses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using com.pelvevel.biz.constants;
using com.pelvevel.biz.common;
using com.pelvevel.biz.dataService;
using com.pelvevel.biz.intellisnap;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.vs.content;
using com.pelvevel.biz.vs.index;
using Pelvevel.InfoRetrieval;
using static Pelvevel.InfoRetrieval.Constants;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using DM2Cache = DM2WebLib.DM2Cache;
using DM2WebLib.CustomGen;
using DM2WebLib.Utils;
using pelvevel.utils;

namespace com.pelvevel.biz.search
{
	public partial class SearchImpl
	{
        #region Protected methods

        /// <summary>
        /// Fills req.listOfCIServer and returns true, or false when an FLA or role-based lookup
        /// finds nothing. The listed exception types are rethrown, and so is CustomException 3040
        /// when the final list is empty. Any other exception is logged and turns into false.
        /// clientIdList is only used for FLA searches.
        /// </summary>
        protected virtual bool ensureCIServer(CVSearchReq req, List<int> clientIdList = null)
		{
            bool tempRet = false;
            try
            {
                tempRet = false;
                CIEngineRoleDetails role = null;

                /**
                 * if datacube search is enabled, search the data source of the 
                 * subclient given in the galaxy filter
                 */ 
                var datacubeenabled = req?.searchProcessingInfo?.queryParams?.Find(t => t.param == "ENABLE_DATACUBE_SEARCH");
                // tempRet first holds the datacube flag: true only when the ENABLE_DATACUBE_SEARCH
                // query param exists and parses as true. Values such as "yes" or a missing param
                // give false.
                tempRet = datacubeenabled != null && bool.TryParse(datacubeenabled.value, out bool retVal) ? retVal : false;
                GlobalInitializer.getLogger().DebugLvl("SearchImpl::ensureCIServer()", 10, "Datacube search enabled: [" + tempRet.ToString() + "]");
                // The engine role is only looked up when datacube search is off, so role stays
                // null in the datacube branch.
                role = !tempRet ? SearchUtils.GetCIEngineRoleDetails(req) : role;

                if (tempRet)
                {
                    // Takes the appIdList of the first galaxy filter group whose list is
                    // non-empty. Its first entry is used as the subclient, or 0 when no group has
                    // one.
                    var galaxyFilter = req?.advSearchGrp?.galaxyFilter?.Find(s => s?.appIdList?.Count > 0)?.appIdList;
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl::ensureCIServer()", 10, "Found valid galaxy appId list: [" + (galaxyFilter?.Count > 0).ToString() + "]");
                    var subClientId = (galaxyFilter?.Count > 0) ? galaxyFilter[0] : 0;
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl::ensureCIServer()", 10, string.Format("Used subclientId: [{0}]", subClientId));
                    req.listOfCIServer = DataSourceImpl.GetDataSourceBySubClient(subClientId);
                }
                else
                {
                    // FLA requests ignore any servers already on the request and always reload the
                    // FLA servers for the given clients.
                    if( requestType == SearchReqType.eFLA_SEARCH )
                    {
                        req.listOfCIServer = CIServerImpl.getAllFLAServers(clientIdList);
                        if(req.listOfCIServer == null || req.listOfCIServer.Count == 0)
                        {
                            GlobalInitializer.getLogger().DebugLvl("SearchImpl::ensureCIServer()", 1, "List of CIServer for FLA is empty. Search cannot continue.");
                            return false;
                        }
                    }
                    else if (role != null && (
                        role.Role == CIEngineRole.EdgeRole ||
                        role.Role == CIEngineRole.NFSRole ||
                        role.Role == CIEngineRole.FSRole ||
                        role.Role == CIEngineRole.VirtualMachineRole ||
                        role.Role == CIEngineRole.ExchangeRole ||
                        role.Role == CIEngineRole.CloudPaaSRole ||
                        role.Role == CIEngineRole.SharePointRole ||
                        role.Role == CIEngineRole.ActiveDirectoryRole  ||
                        role.Role == CIEngineRole.OneDriveRole ||
                        role.Role == CIEngineRole.Dynamic365Role ||
                        role.Role == CIEngineRole.TeamsRole 
                        )
                    )
                    {
                        // Both conditions must pass: getCIServerForRole must succeed and leave a
                        // non-empty server list on the request. Either failure ends the search
                        // with false.
                        if (!getCIServerForRole(role, req) || req.listOfCIServer == null || req.listOfCIServer.Count == 0)
                        {
                            GlobalInitializer.getLogger().DebugLvl("SearchImpl::ensureCIServer()", 1, "List of CIServer for Edge is empty. Search cannot continue.");
                            return false;
                        } 
                    }
                    else if (req.listOfCIServer == null || req.listOfCIServer.Count == 0)
                    {
                        // No servers were supplied, so the user's default servers are loaded. If
                        // the first one belongs to an index server cloud, the whole list is
                        // replaced by that cloud's search index servers.
                        req.listOfCIServer = CIServerImpl.getDefaultCIServers(req.userInformation.userGuid, req.mode, req.GetComplianceSearchMode());
                        if (req.listOfCIServer != null && req.listOfCIServer.Count > 0 && IndexServerImpl.IsIndexServer(req.listOfCIServer[0].cloudID))
                        {
                            req.listOfCIServer = GetSearchIndexServerList(req, req.listOfCIServer[0].cloudID);
                        }
                        // The null list is replaced with an empty one, so the
                        // single-default-server fallback below can add to it.
                        if(req.listOfCIServer == null)
                        {
                            req.listOfCIServer = new List<CIServer>();
                        }
                        if (req.listOfCIServer.Count == 0)
                        {
                            CIServer defaultCIServer = CIServerImpl.getDefaultCIServer(req.userInformation.userGuid, req.mode);
                            if (defaultCIServer != null)
                            {
                                req.listOfCIServer.Add(defaultCIServer);
                            }
                        }
                    }
                    else
                    {
                        // Caller-supplied servers are expanded into the full set to query. Each
                        // index server cloud is resolved once. For example, two entries that share
                        // cloudID 5 call GetSearchIndexServerList only for the first one.
                        var CIServerList = new List<CIServer>();
                        var addedCloudIds = new HashSet<int>();
                        for (int i = 0; i < req.listOfCIServer.Count; i++)
                        {
                            if (IndexServerImpl.IsIndexServer(req.listOfCIServer[i].cloudID))
                            {
                                if (!addedCloudIds.Contains(req.listOfCIServer[i].cloudID))
                                {
                                    CIServerList.AddRange(GetSearchIndexServerList(req, req.listOfCIServer[i].cloudID));
                                    addedCloudIds.Add(req.listOfCIServer[i].cloudID);
                                }
                            }
                            else
                            {
                                CIServer adminNode = req.listOfCIServer[i];
                                // The entry is reloaded from the server store, so its type, unity
                                // flag and cloud id come from stored data rather than from the
                                // request.
                                adminNode = CIServerImpl.getCIServer(adminNode);
                                if (adminNode.type == SearchProvider.eSOLR)
                                {
                                    GlobalInitializer.getLogger().DebugLvl("SearchImpl::ensureCIServer()", 4, "Admin node is of type SOLR, hence will check for multi node and unity logic.");
                                    if (adminNode != null && !adminNode.isUnity)
                                    {
                                        List<CIServer> cis = CIServerImpl.getCIServersByCloudId(adminNode.cloudID);

                                        /**
                                         * for a solr shard we need to get the number of shards and include all of them in the 
                                         * search, else its a single node environment, and one server is fine to scatter
                                         * search this server
                                         */
                                        if (cis.Count <= 1)
                                        {
                                            GlobalInitializer.getLogger().DebugLvl("SearchImpl::ensureCIServer()", 4, string.Format("{0} is a single node server of type:{1}", adminNode.hostName, adminNode.type));
                                            cis = new List<CIServer>();
                                            cis.Add(adminNode);
                                        }
                                        else
                                        {
                                            GlobalInitializer.getLogger().DebugLvl("SearchImpl::ensureCIServer()", 4, string.Format("{0} is a multi node server of type:{1}", adminNode.hostName, adminNode.type));
                                        }
                                        CIServerList.AddRange(cis);
                                    }
                                    else if (adminNode.isUnity)
                                    {
                                        //if this is an unity solr node, we need to send a 
                                        //scatter gather to all solr shards
                                        GlobalInitializer.getLogger().DebugLvl("SearchImpl::ensureCIServer()", 4, string.Format("Special request for non-sharded query for server : {0}", adminNode.hostName));
                                        CIServerList.Add(adminNode);
                                    }
                                }
                                else
                                {
                                    GlobalInitializer.getLogger().DebugLvl("SearchImpl::ensureCIServer()", 4, "Admin node is of type FAST");
                                    CIServerList.Add(adminNode);
                                }
                            }
                        }
                        // The expanded list replaces the request's list, so later steps only see
                        // resolved servers.
                        req.listOfCIServer = CIServerList;
                    }
                }

                if (req.listOfCIServer != null && req.listOfCIServer.Count > 0)
                {
                    // The first server decides the engine type for the whole search. engineid is
                    // only set when it is still empty, so a value set earlier, for example by
                    // GetSearchIndexServerList on failure, is kept.
                    ciServerType = req.listOfCIServer[0].type;
                    if (string.IsNullOrEmpty(engineid))
                    {
                        engineid = req.listOfCIServer[0].cloudID.ToString();
                    }
                    // Sets tempRet and returns it in one step. The final return below is only
                    // reached from the generic catch.
                    return tempRet = true;
                }
                else
                {
                    throw new CustomException(3040, "No servers available to search for this user. Please check the user permission");
                }
            }
            catch (NotSupportedException)
            {
                throw;
            }
            catch (CustomException)
            {
                throw;
            }
            catch (NoResultsException)
            {
                throw;
            }
            catch (AggregateException)
            {
                throw;
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("SearchImpl::ensureCIServer()", ex);
                tempRet = false;
            }

            return tempRet;
        }

        /// <summary>
        /// Returns null when buildLoginRequest cannot build a credential request. Otherwise it gets
        /// the user's galaxy security object using the default flags.
        /// </summary>
        public UserGalaxySecurityInfo GetDefaultGalaxySecurity(CVSearchReq req)
        {
            CheckCredentialReq request = buildLoginRequest(req, out _);
            if (request == null)
            {
                return null;
            }
            return SearchUtils.GetGalaxySecurityObject(request, false, null, false);
        }

        /// <summary>
        /// Double-checked caching. The cache is read without the lock, then read again under
        /// userCloudIdLock, so concurrent callers for the same key run FetchUserPermittedCloudIds
        /// only once.
        /// </summary>
        public List<int> GetUserPermittedCloudIds(SiteMode mode, string userGUID, ComplianceSearchMode searchMode)
        {
            // The key combines site mode and compliance search mode, and each entry is also scoped
            // by userGUID. A user therefore gets one cached list per mode pair.
            var cacheKey = string.Format ("UserPermittedCloudIds_{0}_{1}", mode, searchMode);
            List<int> cacheObject = DM2Cache.CacheImpl.Get(cacheKey, userGUID) as List<int>;
            if( cacheObject == null )
            {
                lock( userCloudIdLock )
                {
                    cacheObject = DM2Cache.CacheImpl.Get(cacheKey, userGUID) as List<int>;
                    if( cacheObject == null )
                    {
                        // A null fetch is stored as an empty list. Users with no permitted clouds
                        // are cached too, instead of being fetched again on every call.
                        cacheObject = FetchUserPermittedCloudIds(mode, userGUID, searchMode) ?? new List<int>();
                        DM2Cache.CacheImpl.AddToCustomEntity(cacheKey, cacheObject, userGUID);
                    }
                }
            }

            return cacheObject;
        }

        /// <summary>
        /// Returns the cloud ids of the subclients the user can search in the given mode. Any
        /// failure is logged and yields an empty list, never null.
        /// </summary>
        public List<int> FetchUserPermittedCloudIds(SiteMode mode, string userGUID, ComplianceSearchMode searchMode)
        {
            List<int> result = new List<int>();
            try
            {
                List<int> supportedAppTypes = new List<int>();
                // Gathers the app types of every role that is searchable in this site mode. Only
                // subclients of those app types are kept.
                IndexServerImpl.GetRolesApplicableForSearch(mode, false).ForEach((role) =>
                {
                    supportedAppTypes.AddSafeRange(IndexServerImpl.RoleInfo.GetAppTypes(role));
                });

                // A minimal request carrying only mode and user identity is enough for
                // GetDefaultGalaxySecurity to build the login request.
                CVSearchReq req = new CVSearchReq { mode = mode, userInformation = new UserInfo { userGuid = userGUID, userName = dmSecurity.getUserName(userGUID) } };
                UserGalaxySecurityInfo secInfo = GetDefaultGalaxySecurity(req);
                List<int> subClientsForSearchMode = secInfo?.GetSubclientsForSearchMode(searchMode, supportedAppTypes);
                if (subClientsForSearchMode?.Count > 0)
                {
                    // GetSubclientsCloudId returns a map keyed by cloud id. Only its keys are
                    // kept, so each cloud appears once however many subclients map to it.
                    result = new dmClient().GetSubclientsCloudId(subClientsForSearchMode)?.Keys?.ToList() ?? new List<int>();
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("FilterUserPermittedCloudIds", ex);
            }
            return result;
        }

        /**
         * This function returns SearchIndexServer list from Database
         * 
         * @cloudid For which SearchIndexServer List is required.
         * 
         * @return List<CIServer> 
         */
        public List<CIServer> GetSearchIndexServerList(CVSearchReq req, int cloudid)
        {
            // Returns the search index servers of one index server cloud. It never returns null or
            // an empty list: it throws instead.
            List<CIServer> list = null;
            string errorMessage = "Failed to find any index server information";

            try
            {
                /**
                 * Fetch the list of CIServers from DB 
                 */
                list = IndexServerImpl.GetIndexServers(req, cloudid, GetDefaultGalaxySecurity(req));
            }
            catch (Exception)
            {
                // Before rethrowing, the engine type is set to SOLR and engineid to this cloud, so
                // the shared state names the cloud that failed.
                ciServerType = SearchProvider.eSOLR;
                engineid = cloudid.ToString();
                throw;
            }

            if (list == null || list.Count == 0)
            {
                ciServerType = SearchProvider.eSOLR;
                engineid = cloudid.ToString();
                // An empty result is reported as ExchangeServerNoResultsException, with the same
                // engine state set as in the failure path.
                throw new ExchangeServerNoResultsException(errorMessage);
            }

            return list;
        }

        /// <summary>
        /// Prepares the request's galaxy filter and returns the permitted client ids through
        /// clientIDList. Returns false on a failed pre-processing step or an unexpected exception.
        /// A failing case-manager search throws CaseManagerNoResultsException instead.
        /// </summary>
        protected virtual bool ensureGalaxySecurity(CVSearchReq req, out List<int> clientIDList)
		{
			bool ret = true;
            SearchLoginType loginType = default(SearchLoginType);
			clientIDList = null;
            bool isCaseManagerSearch = false;
            bool isFLAAggregateSearch = false;
            try
			{
                var log = GlobalInitializer.getLogger();
                // CI API site requests skip all galaxy security work and keep clientIDList null.
                if (req.mode == SiteMode.eCIAPISITE)
                {
                    return true;
                }

                // Some API's don't have galaxy filters (such as analytics)
                if (req.advSearchGrp == null)
                {
                    req.advSearchGrp = new CvAdvancedSearchGroup();
                }

                if (req.advSearchGrp.galaxyFilter == null)
                {
                    req.advSearchGrp.galaxyFilter = new List<CVGalaxySecurityGroup>();
                }
                
                // An empty filter group is added when none exist, because the code below always
                // reads galaxyFilter[0].
                if( req.advSearchGrp.galaxyFilter.Count == 0 )
                {
                    CVGalaxySecurityGroup tempGrp = new CVGalaxySecurityGroup();
                    req.advSearchGrp.galaxyFilter.Add(tempGrp);
                }

                isCaseManagerSearch = SearchUtils.isCaseManagerSearch(req);
                isFLAAggregateSearch = SearchUtils.isFLAAggregateReq(req);

                // Case-manager pre-processing runs before FLA pre-processing. ret is combined with
                // &=, so the request is only populated when every applicable step succeeds.
                if (isCaseManagerSearch)
                {
                    ret &= PreProcessCaseManagerSecurity(req);
                }

                if (isFLAAggregateSearch)
                {
                    ret &= PreProcessFLAAggregateSecurity(req);
                }

                if (ret)
                {
                    // The original appIdList and clients references are kept because
                    // PopulateGalaxySecurity may change galaxyFilter[0]. The retry below restores
                    // them before calling it again with true.
                    List<int> appIdListCopy = req.advSearchGrp.galaxyFilter[0].appIdList;
                    List<CVGalaxySecurityClient> clientCopy = req.advSearchGrp.galaxyFilter[0].clients;
                    clientIDList = PopulateGalaxySecurity(req, ref loginType, false);
                    if (clientIDList == null || clientIDList.Count == 0)
                    {
                        if (req.advSearchGrp.galaxyFilter[0].appIdList == null || req.advSearchGrp.galaxyFilter[0].appIdList.Count == 0)
                        {
                            //If PopulateGalaxySecurity returns no clients, then it probably means that the requested clients don't exist in the passed in appIdList/client map
                            //To account for this, we will populate the request with all clients and see if there is any intersection
                            req.advSearchGrp.galaxyFilter[0].appIdList = appIdListCopy;
                            req.advSearchGrp.galaxyFilter[0].clients = clientCopy;
                            clientIDList = PopulateGalaxySecurity(req, ref loginType, true);
                            if (clientIDList == null || clientIDList.Count == 0)
                            {
                                // The request fails only when both attempts find no clients and
                                // still leave no appIdList. A non-empty appIdList with no client
                                // ids is accepted.
                                if (req.advSearchGrp.galaxyFilter[0].appIdList == null || req.advSearchGrp.galaxyFilter[0].appIdList.Count == 0)
                                {
                                    string errorMsg = "No clients or sub clients found that can be searched for this request.";
                                    log.DebugLvl("SearchImpl::ensureGalaxySecurity()", 2, errorMsg);
                                    throw new NoAssociatedClientsException(errorMsg);
                                }
                            }
                        }
                    }

                    // When the user info is incomplete, domain details are filled in. eCVC logins
                    // get the CS domain. Other logins are resolved from the domain name already on
                    // the request.
                    if (!MessageValidationUtil.isFullUserInfoSupplied(req.userInformation))
                    {
                        if (!MessageValidationUtil.isFullDomainInfoSupplied(req.userInformation.domain))
                        {
                            if (loginType == SearchLoginType.eCVC)
                            {
                                req.userInformation.domain = WebUtilities.GetCSDomainInfo();
                            }
                            else
                            {
                                req.userInformation.domain = WebUtilities.GetFullDomainInfo(req.userInformation.domain.domainName);
                            }
                        }

                        // Domino logins with no separate Domino identity reuse the main user
                        // information.
                        if (loginType == SearchLoginType.eDOMINO && req.dominoUserInformation == null)
                        {
                            req.dominoUserInformation = req.userInformation;
                        }
                    }
                }
            } catch (InvalidSiteModeException ie) {
                throw ie;
            } catch (NoAssociatedClientsException ne) {
                throw ne;
            } catch (Exception ex) {
                GlobalInitializer.getLogger().logException("SearchImpl::ensureGalaxySecurity()", ex);
                ret = false;
			}

            // For case-manager searches, any failure is turned into CaseManagerNoResultsException,
            // including an exception caught above. The caller therefore gets an exception rather
            // than false.
            if (isCaseManagerSearch && !ret)
            {
                throw new CaseManagerNoResultsException();
            }

            return ret;
		}

        /*
        * This method processes the security for aggregated FLA search
        * and replaces the galaxy filter with the evaluated FLA security group.
        */
        private static bool PreProcessFLAAggregateSecurity(CVSearchReq req)
        {
            string methodName = "SearchImpl::preProcessFLAAggregateSecurity";
            bool retVal = false;

            CVGalaxySecurityGroup flaSecurityGroup = SearchUtils.evaluateFLAGalaxySecurity(req);
            if (flaSecurityGroup != null && flaSecurityGroup.clients != null)
            {
                req.advSearchGrp.galaxyFilter.Clear();
                req.advSearchGrp.galaxyFilter.Add(flaSecurityGroup);
                retVal = true;
            }
            else
            {
                GlobalInitializer.getLogger().Error(methodName, "No clients found for aggregated FLA search.");
                retVal = false;
            }

            return retVal;
        }

        /*
         * This method processes the security for case search
         * This mus be called before preprocessing the filter, else the filter will be modified and we will loose the case users.
         * The approach would be to call this later and replace with the latest filter before the PopulateGalaxySecurity method is called with FilterApplicationId false
         */
        private static bool PreProcessCaseManagerSecurity(CVSearchReq req)
        {
            string methodName = "SearchImpl::preProcessCaseManagerSecurity";
            bool retVal = true;

            // When no servers are set, the engine for the first case in caseList is used. With no
            // cases, listOfCIServer is left null.
            if( req.listOfCIServer == null || req.listOfCIServer.Count == 0 )
            {
                req.listOfCIServer = (req.advSearchGrp != null && req.advSearchGrp.caseList != null && req.advSearchGrp.caseList.Count > 0) ?
                                        new dmCaseManager().getCIEngineForCaseSearch(req.advSearchGrp.caseList[0].caseId) : null;
            }
            
            CVGalaxySecurityGroup caseSecurityGroup = SearchUtils.evaluateCaseGalaxySecurity(req);
            // At least one client must have a non-empty appTypeGroups list. Otherwise the case's
            // users are treated as having nothing to search.
            if (caseSecurityGroup != null && caseSecurityGroup.clients != null &&
                caseSecurityGroup.clients.Where(c => c.appTypeGroups != null && c.appTypeGroups.Count > 0).Any())
            {
                req.advSearchGrp.galaxyFilter.Clear();
                req.advSearchGrp.galaxyFilter.Add(caseSecurityGroup);
            }
            else
            {
                GlobalInitializer.getLogger().Error(methodName, "Case manager search has no results as case users have no assets.");
                retVal = false;
            }

            return retVal;
        }

        

        /// <summary>
        /// Builds an empty table with four integer columns. Its subClientId column is the one
        /// populateSubClients reads.
        /// </summary>
        private static DataTable InitSecurityTable()
        {
            DataTable secTable = new DataTable();
            secTable.Columns.Add("ccn", typeof(int));
            secTable.Columns.Add("clientid", typeof(int));
            secTable.Columns.Add("appTypeId", typeof(int));
            secTable.Columns.Add("subClientId", typeof(int));
            return secTable;
        }

        /// <summary>
        /// Resolves the subclients the user may search for galaxyFilter[0] and returns them, or
        /// null when none are found. clientIDList receives the ids of the clients that matched.
        /// Throws NoAssociatedClientsException when the security info is missing or marks the user
        /// as having no access.
        /// </summary>
        private List<int> GetSubClientListForUser(CVSearchReq req, UserGalaxySecurityInfo userGalaxySecInfo, out List<int> clientIDList)
        {
            List<int> results = null;
            List<int> vsaClients = new List<int>();
            clientIDList = new List<int>();

            if (userGalaxySecInfo == null ||
                    userGalaxySecInfo.ClientToAppTypeMap == null ||
                    userGalaxySecInfo.APPTypeToSubClientsMap == null ||
                    userGalaxySecInfo.HasNoAccess )
            {
                throw new NoAssociatedClientsException(
                    string.Format("No galaxy security entities are allowed to be searched for user:{0}. UserGuid:[{1}]. Request site mode:{2}",
                         string.IsNullOrEmpty(req.userInformation.domain.domainName) ? req.userInformation.userName : string.Format("{0}\\{1}", req.userInformation.domain.domainName, req.userInformation.userName), 
                         req.userInformation.userGuid,
                         req.mode.ToString()));
            }

            // searchOnAllSubClients is shared state and is reset on every call. A value left from
            // an earlier request therefore never widens this search.
            searchOnAllSubClients = false;
            CVGalaxySecurityGroup filter = req.advSearchGrp.galaxyFilter[0];
            // A ccn of 0 on the filter is replaced with the local CommCell number, changing the
            // filter on the request itself.
            if (filter.ccn == 0)
            {
                filter.ccn = new dmSecurity().GetCommCellNumber();
            }

            // An explicit appIdList wins over clients. Those subclients are then checked only
            // against what the user is allowed to see.
            if (filter.appIdList != null && filter.appIdList.Count > 0)
            {
                results = userGalaxySecInfo.GetAllowedSubClients(filter.appIdList);
            }
            else if (filter.clients != null && filter.clients.Count > 0)
            {
                //User clients and appTypes with fallback to user's application types
                if (filter.clients.Count == 1 && filter.clients[0].clientId == 0)
                {
                    //Next to all subclients because first client has Id=0 which means
                    //we need to search all subclients user has access
                    searchOnAllSubClients = true;
                }
                else
                {
                    results = new List<int>();
                    // globalAppTypeList comes from the filter's applicationType and narrows each
                    // client's app types below.
                    HashSet<int> globalAppTypeList = SearchUtils.GetGlobalAppTypes(filter.applicationType);
                    string key = string.Empty;
                    HashSet<int> appTypes = null;
                    foreach (CVGalaxySecurityClient client in filter.clients)
                    {
                        vsaClients.Add(client.clientId);
                        key = string.Empty;
                        appTypes = null;
                        //updating the default application type logic
                        if (filter.searchByAppTypeGroupNames && client.appTypeGroups != null && client.appTypeGroups.Count > 0)
                        {
                            // When the filter searches by group names, each group name is replaced
                            // in place by the numeric app type ids it expands to. That makes the
                            // int.Parse below valid for those entries.
                            List<string> updatedAppTypeList = getAppTypesForAppTypeGroups(client.appTypeGroups,filter.searchType);
                            client.appTypeGroups.Clear();
                            client.appTypeGroups.AddRange(updatedAppTypeList);
                        }
                        if (client.appTypeGroups != null && client.appTypeGroups.Count > 0)
                        {
                            appTypes = new HashSet<int>();
                            //restricting the application type here before performing intersect
                            foreach (string ugAppTypeGroup in client.appTypeGroups)
                            {
                                // Lookups use keys of the form clientId_appType. For example,
                                // client 12 with group "33" gives "12_33". A group is kept only if
                                // the client is known and that key has subclients. Each group
                                // string must be numeric here, or int.Parse throws.
                                key = string.Format("{0}_{1}", client.clientId, ugAppTypeGroup);
                                if ( userGalaxySecInfo.ClientToAppTypeMap.ContainsKey(client.clientId) && 
                                     userGalaxySecInfo.APPTypeToSubClientsMap.ContainsKey(key) )
                                {
                                    appTypes.Add(int.Parse(ugAppTypeGroup));
                                }
                            }
                            if (appTypes.Count > 0 && globalAppTypeList != null && globalAppTypeList.Count > 0)
                            {
                                // The intersection is skipped when the global list is null or
                                // empty, so an empty global list keeps every matched app type.
                                appTypes.IntersectWith(globalAppTypeList);
                            }
                        }
                        else if (userGalaxySecInfo.ClientToAppTypeMap.ContainsKey(client.clientId))
                        {
                            // Without groups, the client falls back to every app type it has.
                            // These are intersected with the global list whenever that list is
                            // non-null, even when it is empty.
                            appTypes = globalAppTypeList == null ?
                                userGalaxySecInfo.ClientToAppTypeMap[client.clientId] :
                                new HashSet<int>(userGalaxySecInfo.ClientToAppTypeMap[client.clientId].Intersect(globalAppTypeList));
                        }
                        bool foundSubclient = false;
                        if (appTypes != null && appTypes.Count > 0)
                        {
                            foreach (int appTypeId in appTypes)
                            {
                                key = string.Format("{0}_{1}", client.clientId, appTypeId);
                                if (userGalaxySecInfo.APPTypeToSubClientsMap.ContainsKey(key))
                                {
                                    foundSubclient = true;
                                    results.AddRange(userGalaxySecInfo.APPTypeToSubClientsMap[key]);
                                }
                            }
                        }

                        // A client goes into clientIDList only when at least one of its app types
                        // produced subclients.
                        if (foundSubclient)
                        {
                            clientIDList.Add(client.clientId);
                            GlobalInitializer.getLogger().DebugLvl("SearchImpl::GetSubClientListForUser", 10, string.Format("clientId:{0}", client.clientId));
                        }
                    }
                    // filter.clients on the request is replaced by the VSA-filtered subset of all
                    // requested clients. Each returned client id is also added to clientIDList,
                    // whether or not subclients were found for it.
                    filter.clients = new dmClient().GetVSAFilteredClients(vsaClients);
                    if(filter.clients != null && filter.clients.Any() )
                    {
                        foreach (CVGalaxySecurityClient client in filter.clients)
                        {
                            clientIDList.Add(client.clientId);
                            GlobalInitializer.getLogger().DebugLvl("SearchImpl::GetSubClientListForUser", 10, string.Format("VM clientId:{0}", client.clientId));
                        }
                    }
                }
            }
            else
            {
                //Using all subclients because we don't have any appId and clients
                searchOnAllSubClients = true;
            }
            if (searchOnAllSubClients)
            {
                results = userGalaxySecInfo.GetAllSubClients();
            }

            // An empty result becomes null, so callers handle "nothing to search" as a single null
            // case.
            if (results != null && results.Count == 0)
            {
                results = null;
            }
            return results;
        }

        /// <summary>
        /// Builds a search request for the user and returns its first galaxy group's appIdList as
        /// the subclient list. That is the same list instance, not a copy. Throws
        /// InvalidUserException when no user info could be resolved, and
        /// NoAssociatedClientsException when the list is empty.
        /// </summary>
        public List<int> GetSubClientListForUser(int siteMode, string username)
        {
            List<int> results = new List<int>();
            CVSearchReq req = this.CreateSearchRequest(username, siteMode);
            if (req.userInformation != null)
            {
                if (req.advSearchGrp.galaxyFilter[0].appIdList == null || req.advSearchGrp.galaxyFilter[0].appIdList.Count == 0)
                {
                    string errorMsg = "Unable to determine galaxy security filter for specified user. Search will not yeild results.";
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl::GetSubClientListForUser(2)", 2, errorMsg);
                    throw new NoAssociatedClientsException(errorMsg);
                }

                results = req.advSearchGrp.galaxyFilter[0].appIdList;
            }
            else
            {
                throw new InvalidUserException("Invalid username provided : " + username);
            }

            return results;
        }

        /// <summary>
        /// Removes every entry that does not parse as an int, in place, and returns the same list.
        /// </summary>
        private List<string> processAppTypeInput(List<string> input)
        {
            int temp = 0;
            for (int i = 0; i < input.Count; i++)
            {
                if (!int.TryParse(input[i], out temp))
                {
                    // After a removal, i is stepped back so the entry that moved into slot i is
                    // checked. For ["3","x","7"], "x" is removed at i=1, and the next pass checks
                    // "7" at i=1.
                    input.RemoveAt(i);
                    i--;
                }
            }
            return input;
        }

        /// <summary>
        /// Appends each non-null subClientId from the rows that the list does not already hold. The
        /// list keeps first-seen order with no duplicates. Null or empty row arrays leave it
        /// unchanged.
        /// </summary>
        private void populateSubClients(List<int> list, DataRow[] rows)
        {
            if (rows != null && rows.Length > 0)
            {
                int temp = 0;
                foreach (DataRow row in rows)
                {
                    if (row["subClientId"] != System.DBNull.Value)
                    {
                        temp = Convert.ToInt32(row["subClientId"]);
                        if (!list.Contains(temp))
                        {
                            list.Add(temp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expands app type group names into app type id strings, filtered by search type. A null
        /// input gives null. An empty or missing group map gives an empty list. Group names not in
        /// the map are skipped.
        /// </summary>
        private List<string> getAppTypesForAppTypeGroups(List<string> list, CVSearchType searchType)
        {
            if (list == null)
            {
                return null;
            }
            var appTypes = AppTypeInfoImpl.AppTypeGroupMap;
            List<int> appTypeList = null;
            List<string> appTypesString = new List<string>();
            if (appTypes != null && appTypes.Count > 0)
            {
                foreach (string key in list)
                {
                    appTypeList = appTypes.ContainsKey(key) ? appTypes[key] : null;
                    if (appTypeList != null && appTypeList.Count > 0)
                    {
                        for (int i = 0; i < appTypeList.Count; i++)
                        {
                            int appType = appTypeList[i];
                            bool isValid = true;
                            //remove local proxy if file archive is selected
                            if (appType == 1110)
                            {
                                isValid = false;
                            }
                            else if (searchType == CVSearchType.eSEARCH_TYPE_ARCHIVE)
                            {
                                // Archive searches drop online file system and online Exchange app
                                // types.
                                if (Utilities.isOnlineFileSystemTypeIDA(appType) ||
                                    Utilities.isOnlineExchangeTypeIDA(appType))
                                {
                                    isValid = false;
                                    continue;
                                }
                            }
                            // Online searches keep only online file system and online Exchange app
                            // types. Other search types keep everything except 1110.
                            if (searchType == CVSearchType.eSEARCH_TYPE_ONLINE &&
                                 !(Utilities.isOnlineFileSystemTypeIDA(appType) ||
                                    Utilities.isOnlineExchangeTypeIDA(appType)))
                            {
                                isValid = false;
                            }


                            if (isValid)
                                appTypesString.Add(appType.ToString());
                        }
                    }
                }
            }
            return appTypesString;
        }

        #endregion

		#region Error Handling

		/// <summary>
		/// This function is responsible for adding the appropriate error message to
		/// the search response error list.
		/// </summary>
        protected void AddSearchResponseError(string msg, int errCode, CVSearchResp searchResp)
		{
			Error err = new Error ();

			err.errLogMessage = msg;
			err.errorCode = errCode;

            if(searchResp == null)
            {
                searchResp = new CVSearchResp();
            }

            if (searchResp.errList == null)
			{
				searchResp.errList = new List<Error>();
			}

			searchResp.errList.Add(err);
		}

        /// <summary>
        /// Does the same as AddSearchResponseError for simple-search responses: builds an Error
        /// from the message and code and appends it, creating errList when it is missing.
        /// </summary>
        protected void AddSimpleSearchResponseError(string msg, int errCode, CVSimpleSearchResp searchResp)
        {
            Error err = new Error();

            err.errLogMessage = msg;
            err.errorCode = errCode;

            if(searchResp == null)
            {
                searchResp = new CVSimpleSearchResp();
            }

            if (searchResp.errList == null)
            {
                searchResp.errList = new List<Error>();
            }

            searchResp.errList.Add(err);
        }

        #endregion
	}
}
