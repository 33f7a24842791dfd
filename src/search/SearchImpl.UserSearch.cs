/*
 * Runs mailbox and content searches against content-index servers, and builds the search and login
 * requests that such searches use. The user-guid Search looks up the user's active subclients, and
 * when allowed, their inactive ones. It hands them to SearchMailByServerType. That method first
 * searches cloud servers through SearchMailOnCloudServers, rewriting CONTENTID filter values for
 * the duration of the call, and falls back to the remaining servers when nothing is found.
 * CreateSearchRequest builds a request or reuses one cached per user and key. GetSearchCriteria
 * and GetUpdateIndexCriteria pick a criteria class from the shared ciServerType and solrRole
 * fields. buildLoginRequest derives a credential request and login type from the request's user
 * information, rewriting that information as it goes.
 */
using CvAnalyticsLib;
using Pelvevel.InfoRetrieval;
using com.pelvevel.biz.common;
using com.pelvevel.biz.legacy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using com.pelvevel.biz.datalayer;
using static CvAnalyticsLib.Constants;
using DM2Cache = DM2WebLib.DM2Cache.CacheImpl;
using static DM2WebLib.DM2Cache.CacheImpl;
using CvIndexerManagement;
using DM2WebLib.Utils;
using pelvevel.utils;

namespace com.pelvevel.biz.search
{
    public partial class SearchImpl
    {
        /// <summary>
        /// Searches every distinct subclient's index servers in a single call. For example, ids [5,
        /// 5, 7] become [5, 7]. The servers of both are gathered, and the criteria is created with
        /// id 5, the first id after de-duplication.
        /// </summary>
        public DM2ContentIndexingMsg.CVSearchResp Search(List<int> subclientids, DM2ContentIndexingMsg.CVSearchGroup req,
            List<string> fields, int start, int count,
            Dictionary<string, string> additionalParams = null)
        {
            DM2ContentIndexingMsg.CVSearchResp searchResponse;
            List<DM2ContentIndexingMsg.CIServer> ciServers = new List<DM2ContentIndexingMsg.CIServer>();
            // A null or empty id list is rejected before any server lookup, so subclientids[0]
            // below always exists.
            if (subclientids == null || subclientids.Count == 0)
            {
                throw new ArgumentException("Invalid subclient id");
            }
            // Distinct keeps first-occurrence order, so the first id the caller supplied stays at
            // index 0. A repeated id does not fetch and append the same servers twice.
            subclientids = subclientids.Distinct().ToList();
            // The servers derived from additionalParams are passed to every GetCIServer call in
            // the loop below.
            DM2ContentIndexingMsg.CIServers inputCIServers = GetInputServers(additionalParams);
            {

                foreach (int subClientId in subclientids)
                {
                    ciServers.AddRange(GetCIServer(subClientId, 0, inputCIServers, 0));
                }
                // Only the first subclient id goes to Create, but the server list holds the
                // servers of all ids. This path passes additionalParams on to Search, while the
                // mailbox paths below do not.
                searchResponse = CentralIndexSearchCriteria.Create(subclientids[0], ciServers, 0, false, AppMsg.AnalyticsEngineType.Typea).Search(req, fields,
                          start, count,  false, additionalParams);
            }
            return searchResponse;
        }
        /// <summary>
        /// Returns the position of the first filter whose field equals "CONTENTID" by exact,
        /// case-sensitive comparison. It returns -1 when the request, its filter or its filter list
        /// is null, or when no filter matches. ReadContentId and SetContentId both rely on it, so
        /// they always act on the same entry.
        /// </summary>
        protected int FindContentIdIndex(DM2ContentIndexingMsg.CVSearchGroup req)
        {
            int contentIdIndex = -1;

            List<DM2ContentIndexingMsg.FieldValue> filters = req?.filter?.filters;
            if (filters != null)
            {
                contentIdIndex =
                    filters.FindIndex(item => string.Equals(item.field, "CONTENTID"));
            }

            return contentIdIndex;
        }
        /// <summary>
        /// Returns the values list held by the CONTENTID filter itself, not a new list. It returns
        /// null when there is no such filter or its fieldValues is null. SearchMailOnCloudServers
        /// keeps this list so it can put it back later.
        /// </summary>
        protected List<string> ReadContentId(DM2ContentIndexingMsg.CVSearchGroup req)
        {
            List<string> contentIdVal = null;
            int index = FindContentIdIndex(req);
            if (index != -1)
            {
                contentIdVal = req.filter.filters[index].fieldValues?.values;
            }

            return contentIdVal;
        }
        /// <summary>
        /// Replaces the values of the CONTENTID filter. Nothing happens when there is no such
        /// filter or its fieldValues is null, because no fieldValues object is ever created here.
        /// </summary>
        protected void SetContentId(DM2ContentIndexingMsg.CVSearchGroup req, List<string> newValues)
        {
            int index = FindContentIdIndex(req);
            if ((index != -1) && (req.filter.filters[index].fieldValues != null))
            {
                req.filter.filters[index].fieldValues.values = newValues;
            }
        }
        /// <summary>
        /// Searches a mailbox by splitting its subclients' servers into cloud and non-cloud groups.
        /// Cloud servers are searched first. The remaining servers are searched only when the cloud
        /// search returned no result items. The argument checks and de-duplication match the
        /// subclient-based Search.
        /// </summary>
        public DM2ContentIndexingMsg.CVSearchResp SearchMailByServerType(
            List<int> subclientids,
            string userguid,
            DM2ContentIndexingMsg.CVSearchGroup req,
            List<string> fields, int start, int count,
            Dictionary<string, string> additionalParams = null)
        {
            DM2ContentIndexingMsg.CVSearchResp searchResponse;
            List<DM2ContentIndexingMsg.CIServer> ciServers = new List<DM2ContentIndexingMsg.CIServer>();
            if (subclientids == null || subclientids.Count == 0)
            {
                throw new ArgumentException("Invalid subclient id");
            }
            subclientids = subclientids.Distinct().ToList();
            DM2ContentIndexingMsg.CIServers inputCIServers = GetInputServers(additionalParams);
            
            {
                foreach (int subClientId in subclientids)
                {
                    ciServers.AddRange(GetCIServer(subClientId, 0, inputCIServers));
                }
                // Starting from null means that, when no cloud server exists, the empty-result
                // check below always leads to the non-cloud search.
                searchResponse = null;

                // A server counts as cloud when its type is Azure or AWS, or when its
                // schemaVersion is 2, whatever its type. The Where is evaluated again at each
                // Count, Except and Select that uses it.
                IEnumerable<DM2ContentIndexingMsg.CIServer> cloudServers = ciServers.Where(server => server.serverType == AppMsg.CloudServerType.Typer_Azure || server.serverType == AppMsg.CloudServerType.Typerr_Aws || server.schemaVersion == 2);
                List<DM2ContentIndexingMsg.CIServer> targetServers = ciServers;
                if (cloudServers != null && cloudServers.Count() > 0)
                {
                    // The non-cloud targets are the collected servers minus those matched above.
                    targetServers = ciServers.Except(cloudServers).ToList();
                    // True only when every server is a cloud server. In that case a failure in the
                    // cloud search propagates, because no fallback search exists. For example, 2
                    // cloud servers and 0 others give true, while 2 and 1 give false.
                    bool rethrowException = targetServers?.Count() == 0;
                    GlobalInitializer.getLogger().DebugLvl(nameof(SearchMailByServerType), DM2ContentIndexingMsg.LogLevel.AnalysisLvl4, "Searching on cloud servers [{0}] for mailbox {1}", new[] { StringUtil.JoinValues(",", cloudServers.Select(s => s.cIServerURL)), userguid });
                    searchResponse = SearchMailOnCloudServers(userguid, subclientids[0], cloudServers, req, fields, start, count, additionalParams, rethrowException);
                }

                // A null response and a response with zero items are treated alike: both trigger
                // the non-cloud search.
                var resultItem = searchResponse?.searchResult?.resultItem;
                if (resultItem == null || resultItem.Count == 0)
                {
                    if (targetServers != null && targetServers.Count() > 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl(nameof(SearchMailByServerType), DM2ContentIndexingMsg.LogLevel.AnalysisLvl4, "Searching on non-cloud servers [{0}] for mailbox {1}", new[] { StringUtil.JoinValues(",", targetServers.Select(s => s.cIServerURL)), userguid });
                        // The fallback replaces any empty cloud response. It is not given
                        // additionalParams.
                        searchResponse = CentralIndexSearchCriteria.Create(subclientids[0], targetServers.ToList(), 0, false, AppMsg.AnalyticsEngineType.Typea).Search(req, fields, start, count, false);
                    }
                }
            }
            return searchResponse;
        }
        /// <summary>
        /// Groups the cloud servers by the index server pool returned for each cloudID and searches
        /// one group at a time, stopping at the first group that returns items. When a user guid is
        /// given, CONTENTID values without a "!" are prefixed with it during the search. Exceptions
        /// are logged and swallowed unless rethrowException is true, in which case the original ids
        /// are restored first.
        /// </summary>
        protected DM2ContentIndexingMsg.CVSearchResp SearchMailOnCloudServers(string userguid,
            int subclientid,
            IEnumerable<DM2ContentIndexingMsg.CIServer> cloudServers,
            DM2ContentIndexingMsg.CVSearchGroup req,
            List<string> fields, int start, int count,
            Dictionary<string, string> additionalParams = null,
            bool rethrowException = false)
        {
            DM2ContentIndexingMsg.CVSearchResp results = null;
            List<string> contentId = null;
            bool contentIdUpdated = false;
            try
            {
                //  Group by Index pool
                List<List<DM2ContentIndexingMsg.CIServer>> groups = cloudServers?.GroupBy(s => AnalyticsEngineImpl.GetIndexServerPoolClientIdByCloudId(s.cloudID))?.Select(g => g.ToList())?.ToList();
                // The original values list is kept so that both the normal path and the catch
                // block can put it back on the request.
                contentId = ReadContentId(req);
                if (!string.IsNullOrEmpty(userguid) && contentId != null &&
                    contentId.Count() > 0)
                {
                    // Values that already contain "!" are taken as already prefixed and kept
                    // unchanged.
                    List<string> validContentIdList = contentId.Where(s => s.Contains("!"))?.ToList();
                    validContentIdList = validContentIdList ?? new List<string>();
                    // Except yields each remaining value once. For example, with userguid "U",
                    // ["a!1", "2", "2"] gives kept ["a!1"] and unset ["2"], so the new list is
                    // ["a!1", "u!2"]. ToLower lowercases the guid as well as the value.
                    IEnumerable<string> unsetContentIdValues = contentId.Except(validContentIdList);
                    // The request is changed, and marked for restore, only when at least one value
                    // lacked the prefix.
                    if (unsetContentIdValues != null && unsetContentIdValues.Count() > 0)
                    {
                        validContentIdList.AddRange(unsetContentIdValues.
                            Select(value =>
                            $"{userguid}!{value}".ToLower()));
                        // A new list is assigned, so the original list object in contentId is left
                        // as it was for the restore.
                        SetContentId(req, validContentIdList);
                        contentIdUpdated = true;
                    }
                }

                //  Iterate through each of it and search
                if (groups != null)
                {
                    // Groups are tried in the order GroupBy yields them, which follows the first
                    // appearance of each pool among the cloud servers.
                    foreach (List<DM2ContentIndexingMsg.CIServer> servers in groups)
                    {
                        GlobalInitializer.getLogger().DebugLvl(nameof(SearchImpl) + ":" + nameof(SearchMailOnCloudServers),
                            DM2ContentIndexingMsg.LogLevel.AnalysisLvl5,
                            $"Going to search on cloud servers grouped by IdxPool [{StringUtil.JoinValues(",", servers.Select(s => s.cIServerURL))}]");
                        // Every group receives the same request, start and count. Each response
                        // overwrites the previous one, so when no group has items, the last
                        // group's response is returned.
                        results = CentralIndexSearchCriteria.Create(subclientid, servers, 0, false, AppMsg.AnalyticsEngineType.Typea).Search(
                            req, fields, start, count, false);
                        if (results?.searchResult?.resultItem?.Count > 0)
                        {
                            break;
                        }
                    }
                }
                // Restores the caller's original ids so the fallback search and the caller see the
                // request unchanged. The catch below restores them too when an exception occurs.
                if (contentIdUpdated)
                {
                    SetContentId(req, contentId);
                }
            }
            catch (Exception ex)
            {
                // Only when rethrowException is false does the method go on to return results,
                // which holds the last response obtained before the failure or null.
                GlobalInitializer.getLogger().logException(nameof(SearchImpl) + ":" + nameof(SearchMailOnCloudServers), ex);
                if (contentIdUpdated)
                {
                    // The restore happens before any rethrow, so the caller and the non-cloud
                    // fallback see the request unchanged.
                    SetContentId(req, contentId);
                }
                if (rethrowException)
                {
                    throw;
                }
            }

            return results;
        }

        /// <summary>
        /// Active subclients are fetched filtered by subType. Inactive subclients are fetched by
        /// user guid alone, so subType has no effect on them.
        /// </summary>
        protected List<int> GetNewAgentSubclientsForUser(string userguid,
                                                        DM2WebLib.SearchProviderSubType subType, bool fetchActive)
        {
            List<int> subClientIds = null;
            if (fetchActive)
            {
                subClientIds = new DM2WebDB.dmClient().GetVirtualExchangeSubClientsForUser(userguid, subType);
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(nameof(SearchImpl) + ":" + nameof(GetNewAgentSubclientsForUser), DM2ContentIndexingMsg.LogLevel.AnalysisLvl1, "Fetching inactive subclients for user [" + userguid + "]");
                subClientIds = new DM2WebDB.dmClient().GetInactiveVirtualExchangeSubclientForUser(userguid);
            }
            return subClientIds;
        }

        /// <summary>
        /// Searches a user's mailbox in at most two passes: first over the active subclients, and
        /// then over the inactive ones only when considerInactiveMailboxes is true and the first
        /// pass found no items. The loop ends as soon as a pass returns items.
        /// </summary>
        public DM2ContentIndexingMsg.CVSearchResp Search(string userguid, DM2ContentIndexingMsg.CVSearchGroup req,
                                                         List<string> fields, int start, int count,
                                                         DM2WebLib.SearchProviderSubType subType = DM2WebLib.SearchProviderSubType.ExchangeSearch,
                                                         bool considerInactiveMailboxes = false,
                                                         Dictionary<string, string> additionalParams = null)
        {
            DM2ContentIndexingMsg.CVSearchResp searchResponse = null;
            int loopCountForFetchingInactiveSubclients = 0;
            bool fetchActive = true;

            // Trace with considerInactiveMailboxes false and no hits: pass 0 sets the counter to
            // 2, the increment makes it 3, and the loop ends. With it true: pass 0 switches to
            // inactive and the counter becomes 1; pass 1 then ends the loop unless it finds items.
            while (loopCountForFetchingInactiveSubclients < 2)
            {

                List<int> subclientids = GetNewAgentSubclientsForUser(userguid, subType, fetchActive);
                // When no subclients are found, the search is skipped. The response keeps its
                // earlier value, which is null on the first pass or the empty response from the
                // active pass.
                if (subclientids?.Count > 0)
                {
                    searchResponse = SearchMailByServerType(subclientids,
                                                      userguid, req, fields, start, count, additionalParams);
                }

                //check if mailbox was not found in current subclients
                if ((searchResponse?.searchResult?.resultItem?.Count ?? 0) == 0)
                {
                    if (considerInactiveMailboxes && loopCountForFetchingInactiveSubclients == 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl(nameof(SearchImpl) + ":" + nameof(Search) + " ( userGuid based)", DM2ContentIndexingMsg.LogLevel.AnalysisLvl1, "Either no active subclients or item cannot be found in active subclient's index server. So re checking it in previous subclient's indexservers");
                        fetchActive = false;
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(nameof(SearchImpl) + ":" + nameof(Search) + " ( userGuid based)", DM2ContentIndexingMsg.LogLevel.AnalysisLvl1, "Either no inactive subclients or item cannot be found in inactive subclient's index server. Failing the search");
                        // Setting the counter to 2 makes the loop condition fail after the
                        // increment below, whichever pass is running.
                        loopCountForFetchingInactiveSubclients = 2;
                    }
                }

                // The break skips the increment, so a successful response is returned unchanged.
                if (searchResponse?.searchResult?.resultItem?.Count > 0)
                {
                    break;
                }
                loopCountForFetchingInactiveSubclients++;
            }

            return searchResponse;
        }

        /// <summary>
        /// Returns a search request object
        /// </summary>
        /// <param name="userName">userid</param>
        /// <param name="siteMode">site mode</param>
        /// <param name="languages">languages</param>
        /// <param name="freshRequest">whether a fresh equest is required, if its set as false, 
        /// then it would return a copy of old search response stored in the cache for the same user</param>
        /// <param name="delegateName">delegate user name</param>
        /// <param name="queryParams">Additional query parameters for the Search request</param>
        /// <param name="subclient">Subclient Id</param>
        /// <param name="cloudId">Cloud Id</param>
        /// <returns></returns>
        protected virtual DM2ContentIndexingMsg.CVSearchReq CreateSearchRequest(string userName, int siteMode,
            List<string> languages, bool freshRequest = false, string delegateName = "",
            Dictionary<string, string> queryParams = null, int? subclient = null, int? cloudId = null)
        {
            // The user guid is read from the cache first and fetched from the database only when
            // the cached value is missing or blank. The key format matches the one used by
            // ExpandUserInfo.
            string loginUserForUserGuidFetch = GetLoginUserName(userName);
            string userGuid = (string)DM2Cache.Get($"UserGUID_FOR_{loginUserForUserGuidFetch}");
            if (string.IsNullOrWhiteSpace(userGuid))
            {
                userGuid = DM2WebDB.dmSecurity.getUserGuid(loginUserForUserGuidFetch);
            }
            DM2ContentIndexingMsg.CVSearchReq req = null;
            // The key combines site mode, subclient and cloud id, using 0 for a null id, and
            // entries are stored per user guid. For example, mode 1, subclient 12 and no cloud id
            // give "SearchRequest_For_Suggestion_1_12_0".
            string cacheSuggSearchKey = $"SearchRequest_For_Suggestion_{siteMode}_{(subclient != null ? subclient.Value : 0 )}_{(cloudId != null ? cloudId : 0)}";
            // The cache is consulted only when a user guid was found and the caller did not ask
            // for a fresh request.
            if (!string.IsNullOrWhiteSpace(userGuid) && !freshRequest)
            {
                //  check if search suggestion exist in cache and pick it from there if present
                string cachedSuggestion = (string)DM2Cache.Get(cacheSuggSearchKey, userGuid);
                if (!string.IsNullOrEmpty(cachedSuggestion))
                {
                    // The cached entry is XML, and it is read back into a request object.
                    req = (DM2ContentIndexingMsg.CVSearchReq)DM2WebLib.XMLHelper.ReadXml(cachedSuggestion, req);
                }
            }

            // A new request is built when there was no usable cached entry or when freshRequest is
            // true.
            if (req == null)
            {
                req = new DM2ContentIndexingMsg.CVSearchReq();
                req.mode = (DM2ContentIndexingMsg.SiteMode)siteMode;
                req.userInformation = _Login.GetUserInfoObject(userName, string.Empty);

                req.advSearchGrp = new DM2ContentIndexingMsg.CvAdvancedSearchGroup();
                req.advSearchGrp.cvSearchKeyword = new DM2ContentIndexingMsg.CVSearchKeyword();

                // A positive subclient restricts the galaxy filter to that one app id and adds
                // ENABLE_MIXEDVIEWSEARCH=true.
                if (subclient != null && subclient.Value > 0) //  Case: cloud only implementation when subclient has ended up creating index
                {
                    req.advSearchGrp.galaxyFilter = new List<DM2ContentIndexingMsg.CVGalaxySecurityGroup>()
                        { new DM2ContentIndexingMsg.CVGalaxySecurityGroup(){ appIdList = new List<int>()
                        {subclient.Value } } };
                    SearchUtils.AddSearchQueryParam(req,
                    "ENABLE_MIXEDVIEWSEARCH", "true");
                }
                // A positive cloud id gives a single server entry that carries only that cloud id.
                if (cloudId != null && cloudId.Value > 0) //  Case: dump search on cloud server
                {
                    req.listOfCIServer = new List<DM2ContentIndexingMsg.CIServer>()
                    {
                        new DM2ContentIndexingMsg.CIServer(){ cloudID = cloudId.Value}
                    };
                }
                if (queryParams?.Count > 0)
                {
                    // Caller-supplied query params are added after ENABLE_MIXEDVIEWSEARCH, so both
                    // end up on the request.
                    foreach (KeyValuePair<string, string> keyValuePair in queryParams)
                    {
                        SearchUtils.AddSearchQueryParam(req, keyValuePair.Key, keyValuePair.Value);
                    }
                }

                bool suggestionCached = false;
                if (!string.IsNullOrEmpty(delegateName))
                {
                    AddDelegateRequest(req, delegateName);
                }
                // prepareForSearch's return value decides whether the request is cached. When
                // NoAssociatedClientsException is thrown, suggestionCached stays false, so that
                // request is never cached.
                try
                {
                    // to populate serverid and engineid.
                    suggestionCached = prepareForSearch(req);
                }
                catch (Pelvevel.InfoRetrieval.NoAssociatedClientsException)
                {
                    // Proceed, we only need domain id at this point in GDPR.
                }

                // Caching needs all three conditions. It happens before the LANGUAGE params are
                // appended, so cached entries never hold language params and reusing one does not
                // repeat them.
                if (suggestionCached && !string.IsNullOrWhiteSpace(userGuid) && !freshRequest)
                {
                    DM2Cache.AddToCustomEntity(cacheSuggSearchKey,
                        DM2WebLib.XMLHelper.encode(req), userGuid);
                }
            }



            // The LANGUAGE params are added to the query params already on the request, those from
            // queryParams, ENABLE_MIXEDVIEWSEARCH or a cached request.
            if (languages != null && languages.Count > 0)
            {
                // The info object and its query-param list are created only when missing, so
                // params already present are kept.
                req.searchProcessingInfo = req.searchProcessingInfo ?? new DM2ContentIndexingMsg.SearchProcessingInfo();
                req.searchProcessingInfo.queryParams = req.searchProcessingInfo.queryParams ?? new List<DM2ContentIndexingMsg.SearchParameters>();
                // Every call appends one LANGUAGE param per language given, whether the request
                // came from the cache or was newly built.
                foreach (string language in languages)
                {
                    DM2ContentIndexingMsg.SearchParameters paramenter = new DM2ContentIndexingMsg.SearchParameters();
                    paramenter.param = "LANGUAGE";
                    paramenter.value = language;
                    req.searchProcessingInfo.queryParams.Add(paramenter);
                }
            }

            return req;
        }

        /// <summary>
        /// returns an instance of "BaseSearchCriteria" to process the search request
        /// <para>Based on the the SiteMode and the platform, this function decides which class need to be used for processing the
        /// request</para>
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        protected virtual BaseSearchCriteria GetSearchCriteria(
            DM2ContentIndexingMsg.SiteMode mode)
        {
            // Selects the criteria class. For SOLR, the listed roles take precedence over site
            // mode and map to CentralIndexSearchCriteria.Create, and the other roles choose by
            // mode. For any other provider, only COMPLIANCE and ENDUSER produce a criteria. Every
            // other combination returns null, for example a non-SOLR Browse request.
            BaseSearchCriteria searchcriteria = null;
            try
            {

                if (ciServerType == DM2ContentIndexingMsg.SearchProvider.SOLR)
                {
                    if (solrRole == Pelvevel.InfoRetrieval.Constants.CIEngineRole.EdgeRole ||
                        solrRole == Pelvevel.InfoRetrieval.Constants.CIEngineRole.NFSRole ||
                        solrRole == Pelvevel.InfoRetrieval.Constants.CIEngineRole.FSRole ||
                        solrRole == Pelvevel.InfoRetrieval.Constants.CIEngineRole.VirtualMachineRole ||
                        solrRole == Pelvevel.InfoRetrieval.Constants.CIEngineRole.ExchangeRole ||
                        solrRole == Pelvevel.InfoRetrieval.Constants.CIEngineRole.CloudPaaSRole ||
                        solrRole == Pelvevel.InfoRetrieval.Constants.CIEngineRole.SharePointRole ||
                        solrRole == Pelvevel.InfoRetrieval.Constants.CIEngineRole.ActiveDirectoryRole ||
                        solrRole == Pelvevel.InfoRetrieval.Constants.CIEngineRole.OneDriveRole ||
                        solrRole == Pelvevel.InfoRetrieval.Constants.CIEngineRole.Dynamic365Role ||
                        solrRole == Pelvevel.InfoRetrieval.Constants.CIEngineRole.TeamsRole)
                    {
                        searchcriteria = CentralIndexSearchCriteria.Create(solrRole);
                    }
                    else if (mode == DM2ContentIndexingMsg.SiteMode.COMPLIANCE)
                    {
                        searchcriteria = new SolrComplianceSearchCriteria();
                    }
                    else if (mode == DM2ContentIndexingMsg.SiteMode.ENDUSER)
                    {
                        searchcriteria = new SolrEndUserSearchCriteria();
                    }
                    else if (mode == DM2ContentIndexingMsg.SiteMode.Browse)
                    {
                        searchcriteria = new SolrBrowseSearchCriteria();
                    }
                }
                else
                {
                    if (mode == DM2ContentIndexingMsg.SiteMode.COMPLIANCE)
                    {
                        searchcriteria = new ComplianceSearchCriteria();
                    }
                    else if (mode == DM2ContentIndexingMsg.SiteMode.ENDUSER)
                    {
                        searchcriteria = new EndUserSearchCriteria();
                    }
                }
            }
            finally
            {
                // The finally block sets the flag on every non-null criteria, on each path out of
                // the try.
                if (searchcriteria != null)
                    searchcriteria.SearchingAllSubClients = this.searchOnAllSubClients;
            }
            return searchcriteria;
        }

        /// <summary>
        /// returns an instance of "CentralIndexSearchCriteria" to process the search request for updating the index. Only via cvib
        /// <para>Based on the CIEngineRole (in request), this function decides which class need to be used for processing the
        /// request</para>
        /// Currently, not supporting incremental indexing for cloud cloud indexed backups. hence making solrswitch = false.
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        protected virtual CentralIndexSearchCriteria GetUpdateIndexCriteria(
            DM2ContentIndexingMsg.CVSearchReq req)
        {
            // Only SOLR with one of the five listed roles produces a criteria. Any other SOLR role
            // throws. A non-SOLR provider returns null.
            CentralIndexSearchCriteria searchcriteria = null;
            if (ciServerType == DM2ContentIndexingMsg.SearchProvider.SOLR)
            {
                if (solrRole == Pelvevel.InfoRetrieval.Constants.CIEngineRole.EdgeRole ||
                    solrRole == Pelvevel.InfoRetrieval.Constants.CIEngineRole.NFSRole ||
                    solrRole == Pelvevel.InfoRetrieval.Constants.CIEngineRole.FSRole ||
                    solrRole == Pelvevel.InfoRetrieval.Constants.CIEngineRole.VirtualMachineRole ||
                    solrRole == Pelvevel.InfoRetrieval.Constants.CIEngineRole.ExchangeRole)
                {
                    searchcriteria = CentralIndexSearchCriteria.Create(solrRole);
                }
                else
                    throw new Exception("Criteria class cannot be invoked for updating the index in cloud mode operation");
            }
            return searchcriteria;
        }

        
        /// <summary>
        /// <para>builds the login_check request for a given search request.</para>
        /// <para>login request would be built, </para>
        /// <list type="bullet">
        /// <item>
        /// <description>based on the fields supplied user information inside the search request</description>
        /// </item>
        /// <item>
        /// <description>based on the username supplied in user information section. construct domain info and user name based 
        /// on the username supplied.</description>
        /// </item>
        /// <item>
        /// <description>otherwise builds assuming that it is a commcell login</description>
        /// </item>
        /// </list>
        /// <para>Also , this fuction will allocate the object and checks for the type of login (commcell/forest/ADRF) and logs in .user accordingly.</para>
        /// <para>This function will also expands the user information section in search request with the populated domain info, if the given user informanion
        /// is in incomplete
        /// </para>
        /// </summary>
        /// <param name="req">search request</param>
        /// <param name="searchLoginType">login type from which search needs to be performed, based on the user information 
        /// supplied in search request</param>
        /// <returns>login credential request object, ready to be submitted for login</returns>
        protected virtual DM2ContentIndexingMsg.CheckCredentialReq buildLoginRequest(DM2ContentIndexingMsg.CVSearchReq req, out SearchLoginType searchLoginType)
        {
            // Starts as Unknown, so this value is what the caller gets whenever no rule below
            // assigns a type. The same holds when an exception makes the method return null.
            searchLoginType = SearchLoginType.Unknown;
            DM2ContentIndexingMsg.CheckCredentialReq loginReq = new DM2ContentIndexingMsg.CheckCredentialReq();
            try
            {
                // With full user information, the fields are copied as given and the method
                // returns at once. The finally block still runs its domain-prefix check on this
                // path.
                if (MessageValidationUtil.isFullUserInfoSupplied(req.userInformation))
                {
                    GlobalInitializer.getLogger().DebugLvl(nameof(SearchImpl) + "::" + nameof(buildLoginRequest) + "()", DM2ContentIndexingMsg.LogLevel.AnalysisLvl5, "Full User Information supplied: User Name: [{0}] Domain Name: [{1}].", new string[] { req.userInformation.userName, req.userInformation.domain.domainName });
                    loginReq.username = req.userInformation.userName;
                    loginReq.domain = req.userInformation.domain.domainName;
                    loginReq.isCommCellLogin = req.userInformation.domain.isCS;
                    loginReq.mode = req.mode;
                    searchLoginType = SearchLoginType.Unknown;
                    // The CommCell flag is checked before serviceType. A serviceType of 3 gives
                    // ADFR, 2 gives ForestDomain, and any other value leaves Unknown.
                    if(loginReq.isCommCellLogin)
                    {
                        searchLoginType = SearchLoginType.CommCell;
                    } else if (req.userInformation.domain.serviceType == 3)   //  uses site type value for domainservice type also.
                    {
                        searchLoginType = SearchLoginType.ADFR;
                    }
                    else if (req.userInformation.domain.serviceType == 2)   //  uses site type value for domainservice type also.
                    {
                        searchLoginType = SearchLoginType.ForestDomain;
                    }
                    return loginReq;
                }

                // Incomplete User Information; construct as much as possible
                if (string.IsNullOrEmpty(req.userInformation?.userName))
                {
                    // A missing user name is looked up from the user guid and written back into
                    // the request.
                    if (!string.IsNullOrEmpty(req.userInformation?.userGuid))
                    {
                        req.userInformation.userName = DM2WebDB.dmSecurity.getUserName(req.userInformation.userGuid);
                    }
                }
                // The domain starts as the request's domain name, or as an empty string when no
                // domain is set. A separator in the user name overrides it below.
                loginReq.domain = req.userInformation.domain != null ? req.userInformation.domain.domainName : string.Empty;
                loginReq.username = req.userInformation.userName;
                // A null user name throws here. The exception is caught below, and the method then
                // returns null. IndexOf > 0 means a separator in the first position is not treated
                // as a separator.
                bool usernameContainsBackSlash = req.userInformation.userName.IndexOf("\\") > 0;
                // A forward slash counts only when no backslash is present. For example, "a\b/c"
                // is split on the backslash.
                bool usernameContainsPathSlash = (!usernameContainsBackSlash) && req.userInformation.userName.IndexOf("/") > 0;
                string backSlash = usernameContainsBackSlash ? "\\" : "";
                if (!usernameContainsBackSlash) backSlash = usernameContainsPathSlash ? "/" : "";
                searchLoginType = SearchLoginType.Unknown;
                if (usernameContainsBackSlash | usernameContainsPathSlash)
                {
                    string[] split = req.userInformation.userName.Split(backSlash.ToCharArray());
                    loginReq.domain = split[0];
                    if (split.Length == 2)
                    {
                        loginReq.username = split[1];
                    }
                    else
                    {
                        // 3 names found like Domain\User1\User2 Inner Path as user like \Default\Mtm\
                        string[] sp = new string[split.Length - 1];
                        Array.Copy(split, 1, sp, 0, sp.Length);
                        loginReq.username = string.Join(backSlash, sp);
                    }
                    // Replacing username (originally coming as Domain\user) with username only.
                    req.userInformation.userName = loginReq.username;
                }

                // A domain lookup is attempted only when the domain name is non-empty.
                DM2ContentIndexingMsg.DomainInfo domaininfo = string.IsNullOrEmpty (loginReq.domain) ? null : WebUtilities.GetDomainItem(loginReq.domain);
                if (domaininfo != null)
                {
                    GlobalInitializer.getLogger().DebugLvl(nameof(SearchImpl) + "::" + nameof(buildLoginRequest) + "()", DM2ContentIndexingMsg.LogLevel.AnalysisLvl5, "Domain information have been populated for domain [{0}], username [{1}]", new[] { loginReq.domain, loginReq.username });
                    req.userInformation.domain = domaininfo;
                    loginReq.isCommCellLogin = domaininfo.isCS;
                    // Order matters: serviceType 5 (GDPR) is checked before the CommCell flag,
                    // followed by 3 (ADFR) and 2 (ForestDomain). The found domain info replaces
                    // the request's domain.
                    if (domaininfo.serviceType == 5)
                    {
                        searchLoginType = SearchLoginType.GDPR;
                    }
                    else if (loginReq.isCommCellLogin)
                    {
                        searchLoginType = SearchLoginType.CommCell;
                    }
                    else if (domaininfo.serviceType == 3)   //  uses site type value for domainservice type also.
                    {
                        searchLoginType = SearchLoginType.ADFR;
                    }
                    else if (domaininfo.serviceType == 2)   //  uses site type value for domainservice type also.
                    {
                        searchLoginType = SearchLoginType.ForestDomain;
                    }
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(nameof(SearchImpl) + "::" + nameof(buildLoginRequest) + "()", DM2ContentIndexingMsg.LogLevel.AnalysisLvl5, "Domain information is not available, so reusing the same value. domain [{0}], username [{1}]",
                        new[] { loginReq.domain, loginReq.username });
                    if (usernameContainsBackSlash | usernameContainsPathSlash)
                    {
                        // Without domain info, a backslash is read as a forest domain and a slash
                        // as ADFR. The parsed domain name is filled in only when the request has
                        // none.
                        searchLoginType = usernameContainsBackSlash ? SearchLoginType.ForestDomain : SearchLoginType.ADFR;
                        // We don't know the DomainType / ServiceType; have to guess. However; search with this userinformation would fail for a compliance search
                        if (req.userInformation.domain == null)
                        {
                            req.userInformation.domain = new DM2ContentIndexingMsg.DomainInfo();
                        }
                        if (String.IsNullOrEmpty(req.userInformation.domain.domainName))
                        {
                            req.userInformation.domain.domainName = loginReq.domain;
                        }
                    }
                    else
                    {   // Commserv Login
                        // With neither a separator nor domain info, the user is treated as a
                        // CommCell user. The CommServe domain info is used only when the request
                        // has no domain at all.
                        searchLoginType = SearchLoginType.CommCell;
                        loginReq.isCommCellLogin = true;
                        if (req.userInformation.domain == null)
                        {
                            req.userInformation.domain = WebUtilities.GetCSDomainInfo();
                        }
                    }
                }
                loginReq.mode = req.mode;
                // ENDUSER mode clears the CommCell flag after logging an error, but
                // searchLoginType keeps its CommCell value.
                if (req.mode == DM2ContentIndexingMsg.SiteMode.ENDUSER && loginReq.isCommCellLogin)
                {
                    GlobalInitializer.getLogger().Error(nameof(SearchImpl) + "::" + nameof(buildLoginRequest) + "()", "SiteMode:[" + req.mode + "] passed is not supported for current user:[" + req.userInformation.userName + "] & domain:[" + req.userInformation.domain.domainName + "]");
                    loginReq.isCommCellLogin = false;// set it to false as siteMode is enduser for a commcellLogin
                    //or else it will construct a commcell site type.
                }
                return loginReq;
            }
            catch (Exception ex)
            {
                // The exception is swallowed, so control reaches the final return null once the
                // finally block has run.
                GlobalInitializer.getLogger().logException(nameof(SearchImpl) + "::" + nameof(buildLoginRequest) + "()", ex);
            }
            finally
            {
                if (loginReq != null)
                {
                    if (!string.IsNullOrEmpty(loginReq.domain))
                    {
                        if(loginReq.username != null)
                        {
                            if (loginReq.username.StartsWith(string.Concat(loginReq.domain, "\\"), StringComparison.OrdinalIgnoreCase))
                            {
                                GlobalInitializer.getLogger().DebugLvl(nameof(SearchImpl) + "::" + nameof(buildLoginRequest) + "()", DM2ContentIndexingMsg.LogLevel.AnalysisLvl2, "Domain name found on both username and domain field. Hence domain field set to empty string.");
                                loginReq.domain = string.Empty;
                            }
                        }
                    }
                    GlobalInitializer.getLogger().DebugLvl(nameof(SearchImpl) + "::" + nameof(buildLoginRequest) + "()", DM2ContentIndexingMsg.LogLevel.AnalysisLvl2, "User Information built: User Name: [{0}] Domain Name: [{1}].", new string[] { loginReq.username, loginReq.domain });
                }
            }
            return null;
        }

        /// <summary>
        /// Logs the encoded login request with its password replaced by "XXX". Encoding and logging
        /// errors are caught and logged instead of thrown.
        /// </summary>
        private void printLoginRequest(DM2ContentIndexingMsg.CheckCredentialReq loginRequest)
        {
            try
            {
                if (loginRequest != null)
                {
                    // XXXXXXX mask the password
                    DM2ContentIndexingMsg.CheckCredentialReq maskedLoginRequest = loginRequest;
                    // The password is held here so the finally block can put it back, even when
                    // encoding throws.
                    string password = maskedLoginRequest.password;
                    maskedLoginRequest.password = "XXX";
                    try
                    {
                        GlobalInitializer.getLogger().DebugLvl(nameof(SearchImpl) + "::" +
                            nameof(printLoginRequest) + "()", DM2ContentIndexingMsg.LogLevel.AnalysisLvl5,
                            "Simulated Login Request during search: [{0}]", new object[] { global::com.pelvevel.biz.common.utils.EncodeWrapper(maskedLoginRequest) });
                    }
                    finally
                    {
                        maskedLoginRequest.password = password;
                    }
                }
            }
            catch (Exception)
            {
                GlobalInitializer.getLogger().DebugLvl(nameof(SearchImpl) + "::" +
                    nameof(printLoginRequest) + "()", DM2ContentIndexingMsg.LogLevel.AnalysisLvl1,
                    "Error printing simulated login request to log.");
            }
        }

        /// <summary>
        /// Populates user information based on the available data
        /// </summary>
        /// <param name="userInfo">user information to be populated</param>
        /// <returns></returns>
        protected bool ExpandUserInfo(DM2ContentIndexingMsg.UserInfo userInfo)
        {
            // Returns false only when userInfo is null, and true in every other case, including
            // lookups that find nothing. Incomplete info with a guid gets its user name from the
            // database. Complete info without a guid gets its guid from the cache or the database.
            bool isPopulationSuccessful = true;
            if (userInfo != null)
            {
                if (!MessageValidationUtil.isUserInfoSupplied(userInfo))
                {
                    GlobalInitializer.getLogger().DebugLvl(nameof(SearchImpl) + "::" + nameof(ValidateAndExpandUserInfo),
                        DM2ContentIndexingMsg.LogLevel.AnalysisLvl2, "Complete User Information not supplied in search request.");
                    if (!string.IsNullOrEmpty(userInfo.userGuid))
                    {
                        GlobalInitializer.getLogger().DebugLvl(nameof(SearchImpl) + "::" + nameof(ValidateAndExpandUserInfo),
                            DM2ContentIndexingMsg.LogLevel.AnalysisLvl2, "User Guid given in search request: [{0}]", new[] { userInfo.userGuid });
                        userInfo.userName = DM2WebDB.dmSecurity.getUserName(userInfo.userGuid);
                    }
                }
                else if (string.IsNullOrEmpty(userInfo.userGuid))
                {
                    GlobalInitializer.getLogger().DebugLvl(nameof(SearchImpl) + "::" + nameof(ValidateAndExpandUserInfo),
                        DM2ContentIndexingMsg.LogLevel.AnalysisLvl2, "UserGuid not provided. Trying to determine based on user name");
                    string userName = userInfo.userName;
                    if (userInfo.domain != null && !string.IsNullOrWhiteSpace(userInfo.domain.domainName))
                    {
                        userName = string.Format("{0}\\{1}", userInfo.domain.domainName, userName);
                    }
                    userName = GetLoginUserName(userName);
                    // The same cache key format as in CreateSearchRequest is used, with the
                    // database lookup as the fallback.
                    string userGuid = (string)DM2Cache.Get($"UserGUID_FOR_{userName}");
                    if (string.IsNullOrEmpty(userGuid))
                    {
                        userGuid = DM2WebDB.dmSecurity.getUserGuid(userName);
                    }
                    GlobalInitializer.getLogger().DebugLvl(nameof(SearchImpl) + "::" + nameof(ValidateAndExpandUserInfo),
                        DM2ContentIndexingMsg.LogLevel.AnalysisLvl2, "Fetched UserGuid[{0}] for the username [{1}]", new[] { userGuid, userName });
                    userInfo.userGuid = userGuid;
                }
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(nameof(SearchImpl) + "::" + nameof(ValidateAndExpandUserInfo),
                        DM2ContentIndexingMsg.LogLevel.AnalysisLvl1, "No user information found in search request");
                isPopulationSuccessful = false;
            }
            return isPopulationSuccessful;
        }

        protected virtual bool prepareForSearch(DM2ContentIndexingMsg.CVSearchReq req)
        {
            // Forwards to the two-argument overload with the instance's ensureCIServer value.
            return prepareForSearch(req, ensureCIServer);
        }
    }
}
