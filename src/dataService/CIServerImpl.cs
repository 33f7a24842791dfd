/*
 * Resolves content-indexing search servers into CIServer objects, answering lookups by engine
 * name, cloud id, client id and per-user default. Most lookups reach getCIServerObjects through
 * getCIServers or getAllCIServers. That method returns a cached list or builds one from
 * dmFastServer.GetFastServers through GetServerInfoFromDT, then appends index servers from
 * IndexServerImpl. While building the admin-node list, GetServerInfoFromDT also writes per-cloud
 * and per-client cache entries, which getCIServerFromCacheOnly and getCIServerByClientId read.
 * Every CISERVER cache entry is dropped together, by the static timer, by refresh, or by a refresh
 * flag on a data-service request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AppMsg;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using DM2Cache = DM2WebLib.DM2Cache;
using CustomGen = DM2WebLib.CustomGen;
using DM2WebLib.Utils;
using com.pelvevel.biz.common;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.search;

namespace com.pelvevel.biz.dataService
{
    public partial class CIServerImpl : IDataService
    {
        // The index-server preference of the administrator preferences, which belong to no user.
        public const string ELEMENT_BACKUP_INDEX = "backupIndex";

        /// <summary>
        /// Static, so one recurring cache drop serves the whole process; it is created and started
        /// once, in the static constructor.
        /// </summary>
        private static System.Timers.Timer timer;

        /// <summary>
        /// Guards loading of lists that include non-admin nodes. The lock is picked by
        /// includeNonAdminNodes alone, so a UI load shares the lock of the node set it asks for.
        /// </summary>
        static object listOfFastServersLock = new object();
        /// <summary>
        /// Guards loading of the admin-only node list, so it never waits on a full-list load held
        /// under the other lock.
        /// </summary>
        static object listOfAdminServersLock = new object();

        static CIServerImpl()
        {
            // The setting is in milliseconds. The default, 90 * 60 * 1000, is 5,400,000, which is
            // 90 minutes.
            var searchInterval = dmConf.GetWebSearchServerRegistrySettingAsNumber("RefreshSearchEnginesInterval", 90 * 60 * 1000);
            // Any value at or below 90 minutes, or at or above Int32.MaxValue, falls back to 90
            // minutes, so the setting can only lengthen the period. For example, 3,600,000 (one
            // hour) becomes 5,400,000, while 7,200,000 is kept. The upper bound keeps the value
            // within the range that System.Timers.Timer accepts for an interval.
            if (searchInterval >= Int32.MaxValue || searchInterval <= 90 * 60 * 1000)
                searchInterval = 90 * 60 * 1000;

            timer = new System.Timers.Timer(searchInterval); //1.5 hour

            // Hook up the Elapsed event for the timer.
            timer.Elapsed += DropCIServerCache;
            // AutoReset makes the drop repeat every interval rather than fire once.
            timer.AutoReset = true;
            timer.Enabled = true;
        }

        /// <summary>
        /// Serves both as the timer handler and as a direct call from PopulateCIServer with null
        /// arguments, so it must not use its parameters. Removing the whole CISERVER entity clears
        /// the built lists and the per-cloud and per-client keys at once, so the next lookup
        /// reloads from the database.
        /// </summary>
        private static void DropCIServerCache(System.Object source, System.Timers.ElapsedEventArgs e)
        {
            DM2Cache.CacheImpl.RemoveEntity(DM2Cache.CacheImpl.CacheEntity.CISERVER);
        }

        #region IDataService Members

        /// <summary>
        /// Null lists are replaced before population, because PopulateCIServer adds to errList when
        /// it fails. ccn is not used on this path.
        /// </summary>
        void IDataService.execute(ref DataServiceResp resp, int ccn, string userGUID)
        {
            if (resp.errList == null)
            {
                resp.errList = new List<Error>();
            }

            if (resp.listOfCIServer == null)
            {
                resp.listOfCIServer = new List<CIServer>();
            }
            PopulateCIServer(ref resp, ccn, userGUID);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Get CIServer info from cache based on cloudId.
        /// This method will not make DB call.
        /// </summary>
        /// <param name="cloudId"></param>
        /// <returns></returns>
        internal static CIServer getCIServerFromCacheOnly(int cloudId)
        {
            CIServer ciServer = null;
            // The key "CISERVER_FOR_{cloudId}" is written only by GetServerInfoFromDT while the
            // admin-node list loads. A miss returns null and never triggers a load.
            object obj = DM2Cache.CacheImpl.Get(string.Format("CISERVER_FOR_{0}", cloudId), DM2Cache.CacheImpl.CacheEntity.CISERVER);
            // The type check makes any other value stored under this key count as a miss.
            if (obj != null && obj is CIServer)
            {
                ciServer = obj as CIServer;

                GlobalInitializer.getLogger().DebugLvl("CIServerImpl:getCIServerFromCacheOnly", (int)DM2ContentIndexingMsg.EDebugLevel.DebugLvlMethod, "Found CI Server info for cloud id {0} in cache", cloudId);
            }

            return ciServer;
        }

        /// <summary>
        /// Get CIServer info based on supplied CIServer object.
        /// If CIServer is null, the default CIServer is returned;
        /// else if CIServer contains engineName, it will check for that engine;
        /// else if CIServer contains cloudId, it will check for that clouldId;
        /// else if CIServer contains only clientId, an exception is thrown.
        /// </summary>
        /// <param name="inputServer"></param>
        /// <returns></returns>
        public static CIServer getCIServer(CIServer inputServer)
        {
            // A cache hit on the input's cloudID bypasses every branch below, even when an engine
            // name is supplied.
            CIServer ciServer = inputServer == null ? null : getCIServerFromCacheOnly(inputServer.cloudID);
            if (ciServer == null)
            {
                if (inputServer == null)
                {
                    ciServer = getDefaultCIServer();
                }
                else if (!MessageValidationUtil.isFullCIServerInfoSupplied(inputServer))
                {
                    // Engine name takes priority over cloud id. If neither is set and clientId is
                    // 0 or less, nothing is looked up and the input is returned as given.
                    if (!string.IsNullOrEmpty(inputServer.engineName))
                    {
                        ciServer = getCIServerByEngineName(inputServer.engineName);
                    }
                    else if (inputServer.cloudID > 0)
                    {
                        ciServer = getCIServerByCloudId(inputServer.cloudID);
                    }
                    else if (inputServer.clientId > 0)
                    {
                        // A client id alone cannot pick a search node, because several cloud ids
                        // may share one client.
                        throw new Exception(string.Format("Cannot determine CI Server only by client Id {0}. Need cloudId also for finding correct search node.", inputServer.clientId));
                    }
                }
            }

            // MapObject fills only the empty fields of the caller's object, mutating it in place.
            // When inputServer is null, the ref parameter makes inputServer the found server
            // itself.
            if (ciServer != null)
                MapObject(ciServer, ref inputServer);

            return inputServer;
        }

        public static CIServer getCIServerByEngineName(string engineName)
        {
            // Searches the admin-node list plus every index server. The match is case-insensitive
            // and the first one wins. A null engineName matches nothing, so null is returned.
            List<CIServer> listOfServerInfo = getCIServers(SiteMode.UNKNOWN, returnAllIndexServers: true);
            if (listOfServerInfo != null && listOfServerInfo.Count > 0)
            {
                foreach (var server in listOfServerInfo)
                {
                    if (server.engineName != null && server.engineName.Equals(engineName, StringComparison.OrdinalIgnoreCase))
                        return server;
                }
            }

            return null;
        }

        #endregion

        #region Methods
        internal static CIServer getCIServerByClientId(int clientId, int cloudId)
        {
            // This key is written by GetServerInfoFromDT only for admin-node rows whose clientId
            // is above 0.
            object obj = DM2Cache.CacheImpl.Get(string.Format("CISERVER_FOR_CLIENTID_AND_CLOUDID_{0}_{1}", clientId, cloudId), DM2Cache.CacheImpl.CacheEntity.CISERVER);
            if (obj != null && obj is CIServer)
            {
                return obj as CIServer;
            }


            // On a cache miss, the admin-node list (plus index servers) is scanned, and the first
            // server matching both ids is returned. Index servers appended here are never stored
            // under the per-client key.
            List<CIServer> listOfServerInfo = getCIServers(returnAllIndexServers: true);
            if (listOfServerInfo != null && listOfServerInfo.Count > 0)
            {
                foreach (var server in listOfServerInfo)
                {
                    if (server.clientId == clientId && server.cloudID == cloudId)
                        return server;
                }
            }

            return null;
        }


        internal static List<CIServer> getCIServerForFSClientId(int clientId, bool includeNonAdminNodes = false)
        {
            // Checking the cache first.
            string currentCacheKey = includeNonAdminNodes ? string.Format("CISERVER_FOR_CLIENTID_WITH_NON_ADMIN_NODE_{0}", clientId) : string.Format("CISERVER_FOR_CLIENTID_AND_CLOUDID_{0}_{1}", clientId, 0);
            object obj = DM2Cache.CacheImpl.Get(currentCacheKey, DM2Cache.CacheImpl.CacheEntity.CISERVER);
            if (obj != null && obj is List<CIServer>)
            {
                return obj as List<CIServer>;
            }

            List<CIServer> returnedServerList = null;
            // The result keeps the order of these legacy cloud ids. It holds every server whose
            // cloud id matches one of them, taken from the list that may include non-admin nodes.
            List<int> listOfLegacyCloudIds = new dmClient().GetLegacyCloudIds(clientId);
            List<CIServer> listOfServerInfo = getCIServers(returnAllIndexServers: true, includeNonAdminNodes: includeNonAdminNodes);
            if (listOfServerInfo != null && listOfServerInfo.Count > 0 && listOfLegacyCloudIds != null && listOfLegacyCloudIds.Count > 0)
            {
                foreach (var legacyCloudId in listOfLegacyCloudIds)
                {
                    List<CIServer> matchingServers = listOfServerInfo?.Where(x => x.cloudID == legacyCloudId).ToList();
                    if (matchingServers?.Count > 0)
                    {
                        if (returnedServerList == null)
                            returnedServerList = new List<CIServer>();
                        returnedServerList.AddRange(matchingServers);
                    }
                }
            }

            // Only non-empty results are cached, so a client with no matching servers queries the
            // database on every call. Such a client gets null rather than an empty list.
            if (returnedServerList != null && returnedServerList.Count > 0)
            {
                DM2Cache.CacheImpl.Add(currentCacheKey, returnedServerList, DM2Cache.CacheImpl.CacheEntity.CISERVER);
            }

            return returnedServerList;
        }

        internal static CIServer getCIServerByCloudId(int cloudId)
        {
            // Uses the per-cloud cache first. On a miss it takes the first admin-node or index
            // server with this cloud id, or null if none matches.
            var ciServer = getCIServerFromCacheOnly(cloudId);

            if (ciServer == null)
            {
                List<CIServer> listOfServerInfo = getCIServers(returnAllIndexServers: true);
                if (listOfServerInfo != null && listOfServerInfo.Count > 0)
                {
                    foreach (var server in listOfServerInfo)
                    {
                        if (server.cloudID == cloudId)
                        {
                            ciServer = server;
                            break;
                        }
                    }
                }
            }


            return ciServer;
        }

        internal static List<CIServer> getCIServersByCloudId(int cloudId)
        {
            List<CIServer> returnedServerList = new List<CIServer>();
            // getAllCIServers always includes non-admin nodes, so this returns every server
            // sharing the cloud id. The result is never null, only empty.
            List<CIServer> listOfServerInfo = getAllCIServers(returnAllIndexServers: true);
            if (listOfServerInfo != null && listOfServerInfo.Count > 0)
            {
                foreach (CIServer server in listOfServerInfo)
                {
                    if (server.cloudID == cloudId)
                    {
                        returnedServerList.Add(server);
                    }
                }
            }

            return returnedServerList;
        }


        internal static CIServer getDefaultCIServer(string userGuid, SiteMode mode)
        {
            CIServer defaultServer = null;
            UserPreferences userPreferences = new UserPreferences();
            // The IndexServer preference is stored per user and per site mode. When it is empty,
            // the method returns null without any fallback.
            string siteCloudId = userPreferences.getPreference(userGuid, mode.ToString(), EDMUserPreference.IndexServer.ToString());
            HashSet<int> engineIdSet = GetEnginesSpecificForEndUser(mode.ToString(), userGuid, callerContext: "getDefaultCIServer");
            if (siteCloudId != null && (!siteCloudId.Trim().Equals("")))
            {
                int cloudId = 0;
                // A non-numeric preference leaves cloudId at 0, so nothing is looked up and null
                // is returned.
                Int32.TryParse(siteCloudId, out cloudId);

                if (cloudId > 0)
                {
                    // When the user is restricted to certain engines and the preferred cloud id is
                    // outside them, some member of the set is used instead. HashSet does not
                    // guarantee an enumeration order, so which member is taken is not fixed.
                    if(engineIdSet != null && engineIdSet.Count>0 && !engineIdSet.Contains(cloudId))
                    {
                        cloudId = engineIdSet.First();
                    }
                    List<CIServer> listOfServerInfo = getCIServers(mode, returnAllIndexServers: true, userGUID: userGuid);
                    if (listOfServerInfo != null && listOfServerInfo.Count > 0)
                    {
                        foreach (var server in listOfServerInfo)
                        {
                            if (server.cloudID == cloudId)
                            {
                                defaultServer = server;
                                break;
                            }
                        }
                    }

                }
            }

            return defaultServer;
        }

        internal static CIServer getDefaultCIServerEx(string userGuid, SiteMode mode)
        {
            CIServer defaultServer = null;
            // The Exchange-specific server is tried first. It is found only in EXCHANGE mode.
            defaultServer = getDefaultExchangeIndexServer(userGuid, mode);

            if (defaultServer == null)
            {
                /// user does not have exchange index server mapped,then return global search index server
                defaultServer = getDefaultCIServer();
            }

            return defaultServer;
        }

        internal static CIServer getDefaultExchangeIndexServer(string userGuid, SiteMode mode)
        {
            CIServer defaultExchangeIndexServer = null;

            // Other modes return null here, which makes getDefaultCIServerEx fall back to the
            // global default.
            if (mode == SiteMode.EXCHANGE)
            {
                int exchangeCloudId = (new dmClient()).GetExchangeCloudIdForEndUser(userGuid);
                // Takes the first server with the user's Exchange cloud id, from the list that
                // includes non-admin nodes. The result is null when no server has that id.
                defaultExchangeIndexServer = getCIServersByCloudId(exchangeCloudId)?.FirstOrDefault();
            }

            ////if site is not exchange then returny null
            return defaultExchangeIndexServer;
        }

        /// <summary>
        /// Returns default CIServers for the given user within a given site mode.
        ///595 IS or Global IS will be returned as default IS,if there is no IS mapping for the end user
        /// </summary>
        /// <param name="userGuid">EU Guid</param>
        /// <param name="mode">Site Mode</param>
        /// <returns>Default server for user</returns>
        public static List<CIServer> getDefaultCIServers(string userGuid, SiteMode mode, ComplianceSearchMode searchMode = ComplianceSearchMode.INDEX_CATALOGUE)
        {
            string nameOfCacheEntity = string.Empty;
            // The result is cached per user, keyed by the mode and search-mode numbers. It is
            // stored under a custom entity for the user, not under CISERVER. A blank userGuid
            // leaves the key empty, which skips both the cache read and the save below.
            if (!string.IsNullOrWhiteSpace(userGuid))
            {
                nameOfCacheEntity = $"getDefaultCIServers_{(int)mode}_{(int)searchMode}";
                var serverListInCache = DM2Cache.CacheImpl.Get(nameOfCacheEntity, userGuid);
                if (serverListInCache != null && serverListInCache is List<CIServer>)
                {
                    return serverListInCache as List<CIServer>;
                }
            }

            ///Initialize default server list
            List<CIServer> defaultIndexServers = new List<CIServer>();
            UserPreferences userPreferences = new UserPreferences();
            string siteCloudId = userPreferences.getPreference(userGuid, mode.ToString(), EDMUserPreference.IndexServer.ToString());
            // This list is already narrowed by the user's engine mapping and permissions, so later
            // checks against it enforce visibility.
            List<CIServer> listOfIndexServers = getCIServersForDisplay(mode, userGuid, searchMode);
            int clouldId = 0;
            if (siteCloudId != null && (!siteCloudId.Trim().Equals("")))
            {
                // An explicit preference wins. The Exchange cloud id is used only when the
                // preference is empty. A non-numeric preference leaves the value at 0.
                Int32.TryParse(siteCloudId, out clouldId);
            }
            else if (mode == SiteMode.EXCHANGE)
            {
                clouldId = new dmClient().GetExchangeCloudIdForEndUser(userGuid);
            }

            if (clouldId > 0)
            {
                // A preferred cloud id the user cannot see is discarded. For example, with
                // preference "130" and a visible list of [595, 42], the value resets to 0, and the
                // next step picks 595.
                if (!listOfIndexServers.Any(s => (s.cloudID == clouldId)))
                {
                    clouldId = 0;
                }
            }

            if (clouldId == 0)
            {
                // With no usable preference, the first visible server decides the cloud id. An
                // empty visible list leaves 0, which yields an empty result.
                clouldId = listOfIndexServers?.Count > 0 ? listOfIndexServers[0].cloudID : 0;
            }

            if (clouldId > 0)
            {
                // Every Analytics-type server with that cloud id is collected from the full node
                // list, so a cloud can yield several defaults.
                List<CIServer> listOfServers = getAllCIServers(returnAllIndexServers: true);
                if (listOfServers != null && listOfServers.Count > 0)
                {
                    foreach (var server in listOfServers)
                    {
                        if (server.cloudID == clouldId && server.type == SearchProvider.Analytics)
                        {
                            defaultIndexServers.Add(server);
                        }
                    }
                }

                // If the cloud has no Analytics server, it falls back to the single server from
                // getCIServerByCloudId. That lookup uses only admin nodes and index servers.
                if (defaultIndexServers.Count == 0) //only search data,NO analytics engine
                {
                    CIServer defaultServer = getCIServerByCloudId(clouldId);
                    if (defaultServer != null && defaultServer.cloudID == clouldId)
                    {
                        defaultIndexServers.Add(defaultServer);
                    }
                }
            }

            ///Save in cache
            if (!string.IsNullOrWhiteSpace(nameOfCacheEntity) && defaultIndexServers != null && defaultIndexServers.Count > 0)
            {
                // Empty results are not cached, so the next call recomputes them.
                DM2Cache.CacheImpl.AddToCustomEntity(nameOfCacheEntity, defaultIndexServers, userGuid);
            }


            ///return list
            return defaultIndexServers;
        }

        internal static CIServer getDefaultCIServer()
        {
            // Prefers the first entry of the admin-node list, which comes in database order with
            // index servers appended. The full node list is tried only when that list is empty,
            // and null is returned if both are empty.
            List<CIServer> listOfServerInfo = getCIServers();
            if (listOfServerInfo != null && listOfServerInfo.Count > 0)
            {
                return listOfServerInfo[0];
            }

            listOfServerInfo = getAllCIServers(returnAllIndexServers: true);
            if (listOfServerInfo != null && listOfServerInfo.Count > 0)
            {
                return listOfServerInfo[0];
            }

            return null;
        }



        internal static CIServer getDefaultCIServerFromSettings(string userGuid, SiteMode siteMode)
        {
            CIServer defaultServer = null;
            int cloudId = 0;

            // The user preference is read only in a web context. Elsewhere cloudId stays 0, and
            // the first server in the list is returned.
            if (Utilities.isWebContext())
            {
                UserPreferences userPreferences = new UserPreferences();
                Int32.TryParse(userPreferences.getPreference(userGuid, siteMode.ToString(), EDMUserPreference.IndexServer.ToString()), out cloudId);
            }
            List<CIServer> listOfServerInfo = getCIServers(siteMode, returnAllIndexServers: true, userGUID: userGuid);
            if (listOfServerInfo != null && listOfServerInfo.Count > 0)
            {
                if (cloudId > 0)
                {
                    // Find returns null when the preferred cloud id is absent, which leads to the
                    // first-server fallback below.
                    defaultServer = listOfServerInfo.Find(item => (item.cloudID == cloudId));
                }

                if (defaultServer == null)
                {
                    defaultServer = listOfServerInfo[0];
                }
            }
            return defaultServer;
        }
        internal static List<CIServer> getAllCIServers(bool returnAllIndexServers = false, SiteMode mode = SiteMode.UNKNOWN, string userGUID = null)
        {
            // Non-admin nodes are always included. returnAllIndexServers is passed through to the
            // index-server step, not to the node query.
            bool fetchAllFastServers = true;
            bool returnAllIndexSearchServers = returnAllIndexServers;
            return getCIServerObjects(fetchAllFastServers, mode, returnAllIndexSearchServers, userGUID : userGUID);
        }

        private static List<CIServer> getCIServerObjects(bool includeNonAdminNodes = false, SiteMode mode = SiteMode.UNKNOWN, bool returnAllIndexServers = false, bool returnValueForUI = false, string userGUID = null)
        {
            #region Caching
            // UI requests get a per-user key, since the database query takes the user. Other
            // requests share one key per node set.
            string cacheKey = returnValueForUI ? string.Format("UI_CISERVER_OBJECTS_{0}", userGUID) : includeNonAdminNodes ? "ALL_CISERVER_OBJECTS" : "ADMIN_CISERVER_NODES";
            List<CIServer> listOfCIServer = null;
            // The `as` cast makes a missing entry, or one of another type, read as null and
            // trigger a load.
            listOfCIServer = DM2Cache.CacheImpl.Get(cacheKey, DM2Cache.CacheImpl.CacheEntity.CISERVER) as List<CIServer>;

            object listOfServersLock = includeNonAdminNodes ? listOfFastServersLock : listOfAdminServersLock;

            if (listOfCIServer == null)
            {
                lock (listOfServersLock)
                {
                    // The cache is re-read inside the lock, so a thread that waited behind
                    // another's load uses that result instead of querying again.
                    listOfCIServer = DM2Cache.CacheImpl.Get(cacheKey, DM2Cache.CacheImpl.CacheEntity.CISERVER) as List<CIServer>;
                    if (listOfCIServer == null)
                    {
                        // Per-cloud and per-client cache keys are passed only for admin-node
                        // loads. A full-node load writes no single-server entries, so
                        // getCIServerFromCacheOnly sees admin nodes only.
                        listOfCIServer = GetServerInfoFromDT(new dmFastServer().GetFastServers(includeNonAdminNodes, getAppType: true, isCIPage : returnValueForUI, userGUID : userGUID), includeNonAdminNodes ? "" : "CISERVER_FOR_{0}", includeNonAdminNodes ? "" : "CISERVER_FOR_CLIENTID_AND_CLOUDID_{0}_{1}");
                        // UI lists are never stored, so each UI request queries the database,
                        // serialized by the chosen lock.
                        if (!returnValueForUI){ DM2Cache.CacheImpl.Add(cacheKey, listOfCIServer, DM2Cache.CacheImpl.CacheEntity.CISERVER);}
                    }
                }
            }

            #endregion

            // A copy is made so that appending index servers never grows the cached list. The
            // CIServer items in the copy are the same objects the cache holds.
            List<CIServer> returnedServerList = listOfCIServer == null ? new List<CIServer>(): listOfCIServer.ToList<CIServer>();

            AddIndexServerInfo(returnedServerList, mode, returnAllIndexServers);

            return returnedServerList;
        }

        /// <summary>
        /// Filters the search engos if they are accessible to the input SiteMode and User Guid
        /// </summary>
        /// <param name="servers"></param>
        /// <param name="mode"></param>
        /// <param name="userGUID"></param>
        /// <returns></returns>
        protected static List<CIServer> FilterUserPermittedCloudIds(List<CIServer> servers, SiteMode mode, string userGUID, ComplianceSearchMode searchMode)
        {
            // A null permitted list is treated as empty, which removes every server that is not
            // LOCAL.
            var UserPermittedCloudIds = new SearchImpl().GetUserPermittedCloudIds(mode, userGUID,searchMode) ?? new List<int>();
            LogUtil.getLogger().DebugLvl("CIServerImpl:FilterUserPermittedCloudIds", (int)EDebugLevel.DebugLvlMethod, "Before Filtering server list for user [" + userGUID + "]: [" + String.Join(";", servers.Select(s => s.engineName).ToList()) + "]");
            // The list is filtered in place, and the same instance is returned. LOCAL servers are
            // always kept whatever the permissions.
            servers.RemoveAll(s => !UserPermittedCloudIds.Contains(s.cloudID) && s.serverType != CloudServerType.LOCAL);
            LogUtil.getLogger().DebugLvl("CIServerImpl:FilterUserPermittedCloudIds", (int)EDebugLevel.DebugLvlMethod, "After Filtering server list for user [" + userGUID + "]: [" + String.Join(";", servers.Select(s => s.engineName).ToList()) + "]");
            return servers;
        }

        private static void AddIndexServerInfo(List<CIServer> listOfCIServer, SiteMode mode, bool returnAll)
        {
            List<CIServer> indexServers = IndexServerImpl.GetIndexServersForSearch(mode, returnAll);
            if (indexServers != null && indexServers.Count > 0)
            {
                foreach (var server in indexServers)
                {
                    // An index server is skipped when its cloud id is already present. Servers
                    // from the database therefore win, and duplicate cloud ids among the index
                    // servers are added only once.
                    if (!listOfCIServer.Any(s => s.cloudID == server.cloudID))
                    {
                        listOfCIServer.Add(server);
                    }
                }
            }
        }

        public static List<CIServer> getAnalyticsEngineByType(string type, int userId = 0)
        {
            List<CIServer> returnedServerList = null;
            // A userId of 0 reads from AnalyticsEngineImpl, where a blank type means all types.
            // Any other userId queries the database with no per-server caching, and returns null
            // when no rows come back.
            if (userId == 0)
            {
                if (string.IsNullOrWhiteSpace(type))
                {
                    returnedServerList = AnalyticsEngineImpl.GetServers();
                }
                else
                {
                    returnedServerList = AnalyticsEngineImpl.GetServers(type);
                }

            }
            else
            {
                returnedServerList = GetServerInfoFromDT(new dmFastServer().GetAnalyticsEngineByType(type, userId), "", "");
            }
            return returnedServerList;
        }

        /// <summary>
        /// Returns the Preferred Clients for a cloudId in the order by based on the SortClause passed
        /// </summary>
        /// <param name="cloudId"></param>
        /// <param name="type"></param>
        /// <param name="sortClause"></param>
        /// <returns></returns>
        public static List<DM2PreferredClientsInfo> GetPreferredClientsForCloudId(int cloudId, string type, DM2PreferredClientSortClause sortClause)
        {
            List<DM2PreferredClientsInfo> clientsList = new List<DM2PreferredClientsInfo>();

            DataTable dt = new dmFastServer().GetPreferredClientsForCloudId(cloudId, type, sortClause);
            // Rows come back in the order set by sortClause. Null column values become 0, and the
            // result is an empty list, never null, when there are no rows.
            if (dt != null && dt.Rows?.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {

                    clientsList.Add(new DM2PreferredClientsInfo()
                    {
                        CloudId = dr.Field<int?>(dmFastServer.Columns_GetPrefferedClients.CLOUD_ID.ToString()) ?? 0,
                        ClientId = dr.Field<int?>(dmFastServer.Columns_GetPrefferedClients.CLIENT_ID.ToString()) ?? 0,
                        TotalCvShardsCount = dr.Field<int?>(dmFastServer.Columns_GetPrefferedClients.TotalCvShardsCount.ToString()) ?? 0,
                    });
                }
            }

            return clientsList;
        }

        public static List<CIServer> getAnalyticsEngineOfSimPackageType(int simPackageId, string roleType = null, ApiMsg.ContentIndexing_Target_App appType = ApiMsg.ContentIndexing_Target_App.UNKNOWN)
        {
            List<CIServer> returnedServerList = null;
            try
            {
                // Any failure is logged and swallowed, so callers receive null.
                returnedServerList = GetServerInfoFromDT(new dmFastServer().GetAnalyticsEngineOfSimPackageType(simPackageId, roleType, appType), "", "");
            }
            catch (Exception excp)
            {
                GlobalInitializer.getLogger().logException("CIServerImpl::getAnalyticsEngineOfSimPackageType", excp);
            }

            return returnedServerList;
        }

        internal static List<CIServer> getAllFLAServers(List<int> clientIdList)
        {
            // Empty cache-key formats mean these rows never seed the per-cloud or per-client
            // cache.
            return GetServerInfoFromDT(new dmSecurity().getAllFLAServersList(clientIdList), "", "");
        }

        internal static List<CIServer> getAllMathAnalyticsServers(List<int> idList, SearchReqType reqType)
        {
            return GetServerInfoFromDT(new dmSecurity().getAllMathAnalyticsServersList(idList, reqType), "", "");
        }

        internal static List<CIServer> getCIServers(SiteMode mode = SiteMode.UNKNOWN, bool returnAllIndexServers = false, bool includeNonAdminNodes = false, bool returnValueForUI = false, string userGUID = null)
        {
            // By default only admin nodes are included, and index servers are filtered by mode.
            return getCIServerObjects(includeNonAdminNodes, mode, returnAllIndexServers, returnValueForUI, userGUID);
        }
        #endregion

        #region Legacy server methods

        internal List<CIServer> GetEntityExtractionServers(List<CIServer> ciClouds)
        {
            List<CIServer> listOfServerInfos = null;
            // Returns null when no clouds are given or when the query yields no rows.
            if (ciClouds != null && ciClouds.Count > 0)
            {
                listOfServerInfos = GetServerInfoFromDT(new dmFastServer().GetEntityExtractionServers(ciClouds.Select(x => x.cloudID).ToList()), "", "");
            }
            
            return listOfServerInfos;
        }

        #endregion

        public static List<CIServer> getCIServersForDisplay(SiteMode mode, string userGUID, ComplianceSearchMode searchMode= ComplianceSearchMode.INDEX_CATALOGUE)
        {
            // This is the per-user UI list, which is rebuilt on every call because
            // getCIServerObjects never caches UI results.
            var servers = getCIServers(mode, returnValueForUI: true, userGUID: userGUID);
            // The end-user engine mapping is applied only in EXCHANGE mode.
            if (servers?.Count > 0 && mode == SiteMode.EXCHANGE && !string.IsNullOrEmpty(userGUID))
            {
                servers = FilterEndUserSpecificEngines(servers, mode, userGUID);
            }

            // The permission filter applies in any known mode when a user is given. It mutates
            // servers in place, so its return value is not needed.
            if (servers?.Count > 0 && !string.IsNullOrEmpty(userGUID) && mode != SiteMode.UNKNOWN)
            {
                LogUtil.getLogger().DebugLvl("CIServerImpl::getCIServersForDisplay", 2, $"Filtering server list for user [{userGUID}] and mode [{mode}] and SearchMode [{searchMode}]");
                FilterUserPermittedCloudIds(servers, mode, userGUID, searchMode);
            }

            // A search mode that includes the live catalogue flag but not the index catalogue flag
            // drops LOCAL servers. Those are the servers the permission filter always keeps.
            if (CustomGen.CustomExtensionCommon.IsSet(searchMode, ComplianceSearchMode.LIVE_COMPLIANCE_SEARCH_CATALOGUE) && !CustomGen.CustomExtensionCommon.IsSet(searchMode, ComplianceSearchMode.INDEX_CATALOGUE))
                servers.RemoveAll(s => s.serverType == CloudServerType.LOCAL);

            return servers;
        }

        /// <summary>
        /// Filters IS visible for a given user depending upon his/her IS mapping settings.
        /// E.g. User X has been mapped with [595,130],
        /// IS Screen-> Only 595 and 130 visible
        /// Search options ->Only 595 and 130 visible
        /// </summary>
        /// <param name="servers">Input IS List to filter</param>
        /// <param name="mode">Site Mode</param>
        /// <param name="userGUID">End user GUID</param>
        /// <returns>Filterd IS List</returns>
        private static List<CIServer> FilterEndUserSpecificEngines(List<CIServer> servers, SiteMode mode, string userGUID)
        {
            HashSet<int> engineIdSet = null;
            {
                // An empty set means the user has no mapping, and the list is returned as given.
                // When the set is non-empty, a new filtered list replaces servers.
                engineIdSet = GetEnginesSpecificForEndUser(mode.ToString(), userGUID, callerContext: "DataServiceCall");
                if (engineIdSet.Count > 0)
                {
                    servers = servers.Where(server => engineIdSet.Contains(server.cloudID)).ToList();
                    LogUtil.getLogger().DebugLvl("CIServerImpl:FilterEndUserSpecificEngines", 3, "Found specific engines configured for end user. Returning response: [{0}], Request user Guid: [{1}] ", StringUtil.ToCommaSepValue(servers, s => s.engineName), userGUID);
                }
                else
                {
                    LogUtil.getLogger().DebugLvl("CIServerImpl:FilterEndUserSpecificEngines", 3, "No specific engines configured for end user. Request user Guid: {0}", userGUID);
                }
            }

            return servers;
        }


        #region private methods

        private void PopulateCIServer(ref DataServiceResp resp, int ccn, string userGUID)
        {
            var logger = GlobalInitializer.getLogger();
            try
            {
                if (resp.request != null && resp.request.ciServerRefresh)
                {
                    // A refresh request drops every CISERVER entry before loading, so the response
                    // reflects the current database.
                    DropCIServerCache(null, null);
                }
                // Replaces the list created in execute. A null request or mode falls back to
                // SiteMode.UNKNOWN, which skips the user filters in getCIServersForDisplay.
                resp.listOfCIServer = getCIServersForDisplay(resp?.request?.mode ?? SiteMode.UNKNOWN, userGUID);
            }
            catch (Exception exc)
            {
                // On failure only the stack trace and a generic error code are recorded. The
                // server list keeps whatever it held before the failure.
                Error err = new Error();
                err.errLogMessage = exc.StackTrace;
                err.errorCode = (int)EDMExceptions.GenericError;
                resp.errList.Add(err);
            }
        }

        /// <summary>
        /// Returns the Engine ID set for the given end user for adding as a filter criteria if needed
        /// </summary>
        /// <param name="siteName"></param>
        /// <param name="userGuid"></param>
        /// <returns></returns>
        public static HashSet<int> GetEnginesSpecificForEndUser(string siteName, string userGuid, string callerContext="")
        {
            string methodName = $"CIServerImpl:GetEnginesSpecificForEndUser:{callerContext})";
            HashSet<int> engineIds = new HashSet<int>();
            UserPreferences up = new UserPreferences();
            // The GlobalIndexServers preference is a comma-separated list of cloud ids, stored per
            // site and user.
            string enggIdSetString = up.getPreference(userGuid, siteName, EDMUserPreference.GlobalIndexServers.ToString());
            if (enggIdSetString != null && enggIdSetString.Length > 0)
            {
                char[] delimiter = { ',' };
                string[] enggIdStrings = enggIdSetString.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
                int enggId = 0;
                foreach (string str in enggIdStrings)
                {
                    enggId = 0;
                    // Entries that do not parse are skipped silently. Int32.TryParse accepts
                    // surrounding spaces, so "595, 130,x" yields {595, 130}. The set is never
                    // null, and it is empty when the preference is missing.
                    if (Int32.TryParse(str, out enggId))
                    {
                        engineIds.Add(enggId);
                    }
                }

                GlobalInitializer.getLogger().DebugLvl(methodName, (int)EDebugLevel.DebugLvlMethod, "Returning end user specific engineIDs: [{0}]", enggIdStrings);
            }
            return engineIds;
        }

        /// <summary>
        /// Validates Client Preferences - Default Index Server value.
        /// </summary>
        /// <param name="prefVal">Input String value.</param>
        /// <returns>Returns -1,if there is no default server set for either global search or EDX (/or) Valid Cloud Id</returns> 
        /// 
        public static string ValidateCIValue(String prefVal, string userGuid = "", SiteMode mode = SiteMode.UNKNOWN)
        {
            string validatedPrefVal = "-1";
            const string method = "CIServerImpl:ValidateCIValue";
            try
            {

                int cloudId = 0;
                // Non-numeric input leaves cloudId at 0, which counts as invalid.
                Int32.TryParse(prefVal, out cloudId);

                CIServer server = null;

                // The assignment inside the condition runs only for a non-zero id, so server is
                // looked up only then. An id with no server, such as "-5" when none exists, also
                // goes to the default branch.
                if (cloudId == 0 || (server = getCIServerByCloudId(cloudId)) == null)  ///Invalid cloud id, then assign default indexserver for the user
                {
                    // Falls back to the Exchange or global default. When there is no default with
                    // a positive cloud id, the result stays "-1".
                    var defaultCIServer = getDefaultCIServerEx(userGuid, mode);
                    server = defaultCIServer;
                    if (defaultCIServer != null && server.cloudID > 0)
                    {
                        validatedPrefVal = server.cloudID.ToString();
                    }
                }
                else
                {
                    // A valid value is returned exactly as given, not re-formatted from the parsed
                    // number.
                    validatedPrefVal = prefVal;
                }

                GlobalInitializer.getLogger().DebugLvl(method, (int)EDebugLevel.DebugLvlMethod, "CI Value Input: [{0}], After validating CI Value: [{1}]",
                    (string.IsNullOrEmpty(prefVal) ? "Empty/Null" : prefVal), validatedPrefVal);
            }
            catch (Exception exce)
            {
                // A failure is logged, and the method returns whatever value was set before it,
                // usually "-1".
                GlobalInitializer.getLogger().logException(method, exce);
            }
            return validatedPrefVal;
        }

        private static void MapObject(CIServer source, ref CIServer destination)
        {
            // With no destination, the caller's reference becomes the source object itself, which
            // may be an instance held in the cache.
            if (destination == null)
            {
                destination = source;
            }
            else
            {
                if (source != null)
                {
                    // A field is copied only when it is unset in destination: a number below 1, an
                    // empty string, an UNKNOWN type or a false flag. Fields already set are never
                    // overwritten. indexServerClientId and serverType are not copied.
                    if (destination.ccn < 1 && destination.ccn != source.ccn)
                        destination.ccn = source.ccn;
                    if (destination.cloudID < 1 && destination.cloudID != source.cloudID)
                        destination.cloudID = source.cloudID;
                    if (string.IsNullOrEmpty(destination.cIServerURL) && !string.Equals(destination.cIServerURL, source.cIServerURL))
                        destination.cIServerURL = source.cIServerURL;
                    if (destination.clientId < 1 && destination.clientId != source.clientId)
                        destination.clientId = source.clientId;
                    if (string.IsNullOrEmpty(destination.clientName) && !string.Equals(destination.clientName, source.clientName))
                        destination.clientName = source.clientName;
                    if (destination.basePort < 1 && destination.basePort != source.basePort)
                        destination.basePort = source.basePort;
                    if (string.IsNullOrEmpty(destination.hostName) && !string.Equals(destination.hostName, source.hostName))
                        destination.hostName = source.hostName;
                    if (string.IsNullOrEmpty(destination.version) && !string.Equals(destination.version, source.version))
                        destination.version = source.version;
                    if (destination.type == SearchProvider.UNKNOWNSEARCHPROVIDER && destination.type != source.type)
                        destination.type = source.type;
                    // Credentials are replaced when they are missing or have no userGuid, but
                    // never with null.
                    if (destination.credentials == null || string.IsNullOrEmpty(destination.credentials.userGuid))
                    {
                        if (source.credentials != null)
                            destination.credentials = source.credentials;
                    }
                    if (string.IsNullOrEmpty(destination.engineID) && !string.Equals(destination.engineID, source.engineID))
                        destination.engineID = source.engineID;
                    if (string.IsNullOrEmpty(destination.engineName) && !string.Equals(destination.engineName, source.engineName))
                        destination.engineName = source.engineName;
                    if (destination.isDefaultCIServer == false && destination.isDefaultCIServer != source.isDefaultCIServer)
                        destination.isDefaultCIServer = source.isDefaultCIServer;
                }
            }
        }

        internal static List<CIServer> getAllReviewSetServers()
        {
            // Returns the analytics engines whose type string is "Review Set".
            return AnalyticsEngineImpl.GetServers("Review Set");
        }
        #endregion


        #region Common Util Methods


        private static List<CIServer> GetServerInfoFromDT(DataTable dt, string cloudToServerCacheKey = "", string clientIdToServerCacheKey = "")
        {
            List<CIServer> listOfServerInfo = null;
            // A null or empty table yields null, not an empty list.
            if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
            {
                listOfServerInfo = new List<CIServer>();
                foreach (DataRow dr in dt.Rows)
                {
                    CIServer localCIServer = new CIServer();
                    // Most columns are optional, and absent ones default to an empty string or 0.
                    // Where CLIENT_ID and CLOUD_ID exist, the cast expects non-null integers.
                    // SHARD_BASE_PORT is parsed from text.
                    localCIServer.cIServerURL = dt.Columns.Contains((dmFastServer.Columns_GetFastServers.SERVER_URL).ToString()) ? dr[dmFastServer.Columns_GetFastServers.SERVER_URL.ToString()].ToString() : string.Empty;
                    localCIServer.clientId = dt.Columns.Contains((dmFastServer.Columns_GetFastServers.CLIENT_ID).ToString()) ? (int)dr[dmFastServer.Columns_GetFastServers.CLIENT_ID.ToString()] : 0;
                    localCIServer.clientName = dt.Columns.Contains((dmFastServer.Columns_GetFastServers.CLIENT_NAME).ToString()) ? dr[dmFastServer.Columns_GetFastServers.CLIENT_NAME.ToString()].ToString() : string.Empty;
                    localCIServer.cloudID = dt.Columns.Contains((dmFastServer.Columns_GetFastServers.CLOUD_ID).ToString()) ? (int)dr[dmFastServer.Columns_GetFastServers.CLOUD_ID.ToString()] : 0;
                    localCIServer.basePort = dt.Columns.Contains((dmFastServer.Columns_GetFastServers.SHARD_BASE_PORT).ToString()) ? int.Parse(dr[dmFastServer.Columns_GetFastServers.SHARD_BASE_PORT.ToString()].ToString()) : 0;
                    localCIServer.hostName = dt.Columns.Contains((dmFastServer.Columns_GetFastServers.CLIENT_HOSTNAME).ToString()) ? dr[dmFastServer.Columns_GetFastServers.CLIENT_HOSTNAME.ToString()].ToString() : string.Empty;
                    localCIServer.version = dt.Columns.Contains((dmFastServer.Columns_GetFastServers.CLIENT_VERSIONNAME).ToString()) ? dr[dmFastServer.Columns_GetFastServers.CLIENT_VERSIONNAME.ToString()].ToString() : string.Empty;

                    // A version containing "analytics" in any letter case marks the server as
                    // Analytics. Anything else, including an empty version, marks it as Legacy.
                    if (localCIServer.version.ToUpper().IndexOf(SearchProvider.Analytics.ToString()) >= 0 || localCIServer.version.ToUpper().IndexOf("ANALYTICS") >= 0)
                        localCIServer.type = SearchProvider.Analytics;
                    else
                        localCIServer.type = SearchProvider.Legacy;

                    // SERVER_NAME is read without checking the column, so every table passed here
                    // must include it.
                    localCIServer.engineName = Convert.ToString(dr[dmFastServer.Columns_GetFastServers.SERVER_NAME.ToString()]);
                    localCIServer.indexServerClientId = dt.Columns.Contains((dmFastServer.Columns_GetFastServers.INDEX_SERVER_CLIENT_ID).ToString()) ? dr.Field<int?>((dmFastServer.Columns_GetFastServers.INDEX_SERVER_CLIENT_ID).ToString()).GetValueOrDefault(0) : 0;

                    int serverType = 0;
                    // SEC_ANALYTICS_ENGINE_SERVER_TYPE takes priority over IDA_TYPE. A null value,
                    // or the absence of both columns, gives server type 0.
                    if (dt.Columns.Contains(dmFastServer.Columns_GetFastServers.SEC_ANALYTICS_ENGINE_SERVER_TYPE.ToString()))
                    {
                        serverType = dr.Field<int?>((dmFastServer.Columns_GetFastServers.SEC_ANALYTICS_ENGINE_SERVER_TYPE).ToString()).GetValueOrDefault(0);
                    }
                    else if (dt.Columns.Contains(dmFastServer.Columns_GetFastServers.IDA_TYPE.ToString()))
                    {
                        serverType = dr.Field<int?>((dmFastServer.Columns_GetFastServers.IDA_TYPE).ToString()).GetValueOrDefault(0);
                    }
                    localCIServer.serverType = (CloudServerType)serverType;

                    if (!string.IsNullOrEmpty(cloudToServerCacheKey))
                    {
                        // The format's {0} receives the cloud id, so every row with the same cloud
                        // id writes the same key.
                        DM2Cache.CacheImpl.Add(string.Format(cloudToServerCacheKey, localCIServer.cloudID), localCIServer, DM2Cache.CacheImpl.CacheEntity.CISERVER);
                    }

                    // The format receives the client id as {0} and the cloud id as {1}. Rows with
                    // no client id are not cached.
                    if (!string.IsNullOrEmpty(clientIdToServerCacheKey) && localCIServer.clientId > 0)
                    {
                        DM2Cache.CacheImpl.Add(string.Format(clientIdToServerCacheKey, localCIServer.clientId, localCIServer.cloudID), localCIServer, DM2Cache.CacheImpl.CacheEntity.CISERVER);
                    }

                    listOfServerInfo.Add(localCIServer);
                }
            }

            return listOfServerInfo;
        }

        #endregion

        public void refresh()
        {
            // Does the same thing as the timer's cache drop: the whole CISERVER entity is cleared,
            // and the next lookup reloads from the database.
            DM2Cache.CacheImpl.RemoveEntity(DM2Cache.CacheImpl.CacheEntity.CISERVER);
        }
    }
}
