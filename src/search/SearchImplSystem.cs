/*
 * Runs system-level searches, and through GetAllSubClients builds the set of application IDs
 * indexed on a request's first search engine by issuing an internal faceted search on APPID. The
 * set is cached per engine and job id. Each call first decides whether a cached set may be reused:
 * cloud mode never writes the cache, index servers cache without expiry only in a narrow case, and
 * other engines are checked against a database subclient count through ensureCacheValid. Searches
 * run by this class skip preparation and use the system search criteria.
 */
using DM2ContentIndexingMsg;
using DM2WebDB;
using databrowseMsg;
using DM2WebLib.DM2Cache;
using System;
using System.Collections.Generic;
using DM2WebLib;
using System.Linq;
using com.pelvevel.biz.common;
using com.pelvevel.biz.legacy;

namespace com.pelvevel.biz.search
{
    class SearchImplSystem : SearchImpl
    {
        public static readonly string APPID_LIST_IN_ENGINE_KEY = "APPID_LIST_IN_ENGINE_";
        public static readonly string APPID_COUNT_IN_ENGINE = "APPID_COUNT_IN_ENGINE_";
        public static readonly string LAST_APP_ID_COUNT_CHECK_TIME = "LAST_APP_ID_COUNT_CHECK_TIME_";
        /// <summary>
        /// Only these query parameters are forwarded from the caller's request into the internal
        /// APPID facet search; names are matched case-insensitively.
        /// </summary>
        private static readonly List<string> queryParamsToCopy = new List<string>
        {
            "SHOW_EMAILS_ONLY",
            "SHOW_FILES_ONLY",
            "ENABLE_NEW_COMPLIANCE_SEARCH"
        };

        public static string getCacheKeyForEngine(int cloudId, ulong jobid)
        {
            // For example, cloudId 5 and jobid 0 give "APPID_LIST_IN_ENGINE_5_Job_0", so each job
            // id gets its own cache entry.
            return $"{APPID_LIST_IN_ENGINE_KEY}{cloudId}_Job_{jobid}";
        }

        /// <summary>
        /// Returns null when the request names no search server. It returns an empty or partial set
        /// when the facet search fails. isCloudMode stays false unless an engine is present and
        /// runs in cloud mode.
        /// </summary>
        public static HashSet<int> GetAllSubClients(CVSearchReq srcSearchReq, bool negatedOptionEnabled, out bool isCloudMode)
        {
            string funcTag = "SearchImplSystem:GetAllSubClients";
            var logger = GlobalInitializer.getLogger();
            
            HashSet<int> allapps = null;
            
            var ciServers = srcSearchReq.listOfCIServer;
            var siteMode = srcSearchReq.mode;
            
            //get the 1st search engine id
            int searchEngineID = (ciServers != null && ciServers.Count > 0) ? ciServers[0].cloudID : 0;

            // Check if Search Engine is Index Server, in which case there cannot be any CIServer elements and jobstatus information
            // cannot be used to complete the search
            bool isIndexServer = IndexServerImpl.IsIndexServer(searchEngineID);

            // A nonzero job id on the logger marks a job-status search; the same id is part of the
            // cache key.
            bool isJobStatusSearch = logger.oJobId != 0;

            isCloudMode = false;

            if (searchEngineID > 0)
            {
                string cacheKey = getCacheKeyForEngine(searchEngineID, logger.oJobId);
                allapps = CacheImpl.Get(cacheKey) as HashSet<int>;

                // An empty cached set counts as a miss, so an engine that yielded no APPIDs is
                // queried again on each call.
                bool cacheValid = allapps != null && allapps.Count > 0;
                bool shouldCache = false;
                
                isCloudMode = AnalyticsEngineImpl.IsCloudMode(searchEngineID);
                
                if (isCloudMode)
                {
                    shouldCache = false; // Don't cache subclient ids in cloud mode. Load balancer should work for subsequent requests.
                } else if (isIndexServer)
                {
                    // Should cache only if negated option is enabled(since the job status is constant) and its not jobstatus search(since jobid's are random)
                    shouldCache = (negatedOptionEnabled && !isJobStatusSearch);
                } 
                else if (!isJobStatusSearch)
                {
                    // Reached only for engines that are neither in cloud mode nor index servers,
                    // outside job-status searches; this can turn a cache hit into a miss when the
                    // subclient count has changed.
                    cacheValid = ensureCacheValid(searchEngineID, cacheValid);
                }

                if (!cacheValid)
                {
                    allapps = new HashSet<int>();
                    try
                    {
                        // Get all the apps from ci server
                        CVSearchReq req = initRequest(siteMode);

                        // Add an appId facet
                        FacetInfo appIdFacet = new FacetInfo();
                        // int.MaxValue asks for every APPID bucket rather than only the top few.
                        appIdFacet.count = int.MaxValue;
                        appIdFacet.name = "APPID";
                        req.facetRequests.facetRequest.Add(appIdFacet);
                        SetSystemQueryParams(srcSearchReq, req);

                        SearchImplSystem search = new SearchImplSystem();
                        // The caller's servers and user details are reused so the facet search
                        // hits the same engine under the same user.
                        req.listOfCIServer = ciServers;
                        req.userInformation = srcSearchReq.userInformation;
                        req.dominoUserInformation = srcSearchReq.dominoUserInformation;
                        
                        CVSearchResp srchResp;
                        // In cloud mode the keyword is cleared and the galaxy filter is reduced to
                        // one group of the caller's first application type, or FILE_SYSTEM if
                        // there is none. A wildcard CISTATE filter is also added.
                        if (isCloudMode) // In cloud mode, search all appId from all sub clients
                        {
                            req.advSearchGrp.cvSearchKeyword.keyword = string.Empty;
                            
                            var type = srcSearchReq.advSearchGrp?.galaxyFilter?.Count > 0 ? srcSearchReq.advSearchGrp.galaxyFilter[0].applicationType : CVSearchType.FILE_SYSTEM;
                            req.advSearchGrp.galaxyFilter = new List<CVGalaxySecurityGroup>{
                                new CVGalaxySecurityGroup {
                                    applicationType = type
                                }
                            };
                            
                            var criteria = search.CreateSearchCriteria(FilterType.CommonFilter, "CISTATE", new List<string> { "*", "*"}, ref req);
                            //set add. Or cannot work without filter
                            criteria.groupType = 1;
                        }
                        srchResp = search.Search(req);

                        if (srchResp != null)
                        {
                            if (srchResp.errList == null || srchResp.errList.Count == 0)
                            {
                                if (srchResp.facetResults != null && srchResp.facetResults.facetResult != null)
                                {
                                    logger.DebugLvl(funcTag, 3, "Got subclient facet response");
                                
                                    FacetInfo appIdFacetResult = srchResp.facetResults.facetResult.Find(f => f.name == "APPID");
                                    if (appIdFacetResult != null && appIdFacetResult.stringParameter != null && appIdFacetResult.stringParameter.Count > 0)
                                    {
                                        logger.DebugLvl(funcTag, 3, "Found subclient values in facet response");
                                        foreach (StringParameter stringParameterValue in appIdFacetResult.stringParameter)
                                        {
                                            // Empty and "NaN" bucket names are skipped. Any other
                                            // non-integer name makes int.Parse throw; the catch
                                            // below logs it, and the set keeps only the IDs parsed
                                            // before that and is not cached.
                                            if (!string.IsNullOrEmpty(stringParameterValue.name) && 
                                                !string.Equals("NaN", stringParameterValue.name, StringComparison.OrdinalIgnoreCase))
                                            {
                                                allapps.Add(int.Parse(stringParameterValue.name));
                                            }
                                        }

                                        // When shouldCache is false the set is cached for 1200
                                        // seconds (20 minutes) outside cloud mode; when true it is
                                        // cached without expiry.
                                        if (!shouldCache && !isCloudMode)
                                        {
                                            CacheImpl.AddWithExpiry(cacheKey, allapps, CacheImpl.CacheEntity.DMCacheEntity, 1200);
                                        }
                                        else if (shouldCache)
                                        {
                                            CacheImpl.AddWithNoExpiration(cacheKey, allapps);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                logger.DebugLvl(funcTag, 1, "SubClient collection routine aborted as faceting search failed. Error: [{0}]", srchResp.errList[0].errLogMessage);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.DebugLvl(funcTag, 1, "SubClient collection routine failed with unexpected error: [{0}]", ex.ToString());
                    }
                }
                else
                {
                    logger.DebugLvl(funcTag, 2, $"SubClient list returned from cache for search server # {searchEngineID}. Number of entries is {allapps.Count}");
                }
            }
            else
            {
                logger.DebugLvl(funcTag, 2, $"No search server information found in search request, skipped optimization routine");
            }

            return allapps;
        }

        private static void SetSystemQueryParams(CVSearchReq srcSearchReq, CVSearchReq systemReq)
        {
            initDefaultQueryParams(systemReq);
            queryParamsToCopy.ForEach(param =>
            {
                // Only the first matching parameter is copied. A missing searchProcessingInfo or
                // queryParams leaves nothing copied.
                var qparam = srcSearchReq.searchProcessingInfo?.queryParams?.FirstOrDefault(p => string.Equals(p.param, param, StringComparison.OrdinalIgnoreCase));
                if (qparam != null)
                {
                    systemReq.searchProcessingInfo.queryParams.Add(qparam);
                }
            });
        }

        /// <summary>
        /// Re-checks an engine at most once every two minutes, because the last-check key expires
        /// after 120 seconds. When the check runs, the database subclient count is compared with
        /// the stored count. If there is no stored count or it differs, the method reports invalid
        /// and stores the new count; otherwise it returns the incoming flag unchanged. For example,
        /// stored 40 and database 42 gives false and stores 42, and a call within the next two
        /// minutes just echoes its flag.
        /// </summary>
        private static bool ensureCacheValid(int cloudId, bool isCacheValid)
        {
            string cacheKeyAppIdCount = APPID_COUNT_IN_ENGINE + cloudId;
            string cacheKeyLastCheckTime = LAST_APP_ID_COUNT_CHECK_TIME + cloudId;

            if (CacheImpl.Get(cacheKeyLastCheckTime, CacheImpl.CacheEntity.AnalyticsCacheEntity) == null)
            {
                int clientCount = dmArchiveFile.GetSubClientCount(cloudId);
                CacheImpl.AddWithExpiry(cacheKeyLastCheckTime, DateTime.Now, CacheImpl.CacheEntity.AnalyticsCacheEntity, 2 * 60);

                object cachedAppIdCount = CacheImpl.Get(cacheKeyAppIdCount, CacheImpl.CacheEntity.AnalyticsCacheEntity);
                int cachedAppIdCountInt = 0;
                // A stored value that does not parse as an integer makes TryParse false, so the
                // flag is left unchanged and the stored value is not replaced.
                if (cachedAppIdCount == null || (int.TryParse(cachedAppIdCount.ToString(), out cachedAppIdCountInt) && (cachedAppIdCountInt != clientCount)))
                {
                    isCacheValid = false;
                    CacheImpl.Add(cacheKeyAppIdCount, clientCount, CacheImpl.CacheEntity.AnalyticsCacheEntity);
                }
            }

            return isCacheValid;
        }

        /// <summary>
        /// Always succeeds, so requests run here get no preprocessing.
        /// </summary>
        protected override bool prepareForSearch(CVSearchReq req)
        {
            return true;
        }

        /// <summary>
        /// Returns SolrSystemSearchCriteria for every site mode.
        /// </summary>
        protected override BaseSearchCriteria GetSearchCriteria(SiteMode mode)
        {
            return new SolrSystemSearchCriteria();
        }
    }
}
