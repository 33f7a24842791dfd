/*
 * Caches the analytics (Solr) server topology read from the database and answers static lookups
 * about clouds, nodes, roles and host/port pairs from that cache. The GlobalEngineMap property
 * builds a FlattenServerMap once under a shared lock. It registers a cache entry whose expiry or
 * removal calls DeInitialize, so the next access rebuilds everything from the database. Role
 * id/name/version maps are loaded lazily in the same way, and the map builder uses them, so they
 * are filled first. GetLeaderNode and GetReachableNode ping nodes and keep the results per
 * (cloudId, clientId) in a concurrent map, which a second cache entry clears on its shorter
 * timeout.
 */
using AppMsg;
using AuthUtility;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.DM2Cache;
using DM2WebLib.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using com.pelvevel.biz.indexing.role;

namespace com.pelvevel.biz.common
{
    /// <summary>
    /// Static facade: every public member reads shared static state, so callers never construct it,
    /// and a refresh affects every caller in the process.
    /// </summary>
    public class AnalyticsEngineImpl
    {
        private const string ANALYTICS_MODULENAME = "AnalyticsEngines";
        /// <summary>
        /// Current topology snapshot; it is replaced as a whole on rebuild, never edited in place.
        /// </summary>
        private static FlattenServerMap _globalEngineMap;
        /// <summary>
        /// Set only after a FlattenServerMap built successfully; cleared by DeInitialize so the
        /// next GlobalEngineMap read rebuilds.
        /// </summary>
        private static bool _isAnalyticsMapinitialized = false;
        /// <summary>
        /// Points the client-name lookup delegate at GetClientNameByHostNamePort, so name
        /// resolution elsewhere goes through this cache's host/port map.
        /// </summary>
        public static void InitializeClientNameLookUp()
        {
            AnalyticsClientNameUtil.ClientNameLookUp = GetClientNameByHostNamePort;
        }

        /// <summary>
        /// Drops both the topology and the role maps so the next lookup reloads them from the
        /// database; caller and message are only used for the log line, with the enum Description
        /// text preferred over its name.
        /// </summary>
        public static void RefreshEngineInfo(EAnalyticsRemoveCaller caller, string message = null)
        {
            legacy.GlobalInitializer.getLogger().DebugLvl(nameof(AnalyticsEngineImpl) + ":" + nameof(RefreshEngineInfo), 1, "Refresh cache invoked by caller {0} and message {1}", caller.Description() ?? caller.ToString(), message ?? "none");
            DeInitialize();
        }

        /// <summary>
        /// Returns entries for every cloud except remote index hosting ones, keeping only nodes
        /// whose node and cloud status are both Success; the TimerLog wrapper just times the call.
        /// </summary>
        public static List<CIServer> GetServers()
        {
            using ( new TimerLog ( LogUtil.getLogger ( ) , nameof ( AnalyticsEngineImpl ) + ":" + "GetAllServers" , 2 , "Retrieve all " , true , true ) )
            {
                return GlobalEngineMap.GetAllServers(true);
            }
        }

        /// <summary>
        /// Only clouds linked to this role name are searched, and each returned entry carries that
        /// role's version; null when the role is unknown or empty.
        /// </summary>
        public static List<CIServer> GetServers(string roleName)
        {
          using(new TimerLog(LogUtil.getLogger(),nameof(AnalyticsEngineImpl) + ":" + "GetServersByRole",5,$"Retrieve by role {roleName} ",true,true))
          {
            return GlobalEngineMap.GetServersByRole(roleName,true);
          }
        }

        /// <summary>
        /// One entry per node per configured role version of the cloud (see GetServerFromList),
        /// filtered to successful nodes; null for cloudId &lt;= 0.
        /// </summary>
        public static List<CIServer> GetServers(int cloudId)
        {
 
            using (new TimerLog ( LogUtil.getLogger ( ) , nameof (AnalyticsEngineImpl) + ":" + "GetServersByCloudId" , 5 , $"Retrieve by cloudId {cloudId} " , true , true ) )
            {
                 return GlobalEngineMap.GetServersByCloudId(cloudId,true);
            }
        }

        /// <summary>
        /// Same as the three-argument overload with the success filter on.
        /// </summary>
        public static List<CIServer> GetServers(string roleName, int cloudId)
        {
            return GetServers(roleName, cloudId, true);
        }

        /// <summary>
        /// successOnly false also returns nodes whose node or cloud status is not Success; null
        /// unless the cloud is listed under the role.
        /// </summary>
        public static List<CIServer> GetServers(string roleName, int cloudId, bool successOnly)
        {
            using(new TimerLog(LogUtil.getLogger(),nameof(AnalyticsEngineImpl) + ":" + nameof(GetServers),5, $"Retrieve by cloudId {cloudId} and role type {roleName} ",true,true))
            {
                return GlobalEngineMap.GetServersByRoleAndCloud(roleName, cloudId,successOnly);
            }
        }

        /// <summary>
        /// Role names whose version is among the cloud's configured versions; null for an unknown
        /// cloud.
        /// </summary>
        public static List<string> GetConfiguredRoles(int cloudId)
        {
          return GlobalEngineMap.GetConfiguredRoles(cloudId);
        }
        /// <summary>
        /// Same selection as GetConfiguredRoles, mapped to role ids; a name missing from the id map
        /// yields 0.
        /// </summary>
        public static List<int> GetConfiguredRoleIds(int cloudId)
        {
          return GlobalEngineMap.GetConfiguredRoleIds(cloudId);
        }

        /// <summary>
        /// Appends "solr" to the leader's base URL, or returns null when the cloud has no usable
        /// node.
        /// </summary>
        public static string GetLeaderNodeSolrUrl(int cloudId)
        {
            CIServer leaderNode = GetLeaderNode(cloudId);
            return leaderNode is null ? null : HttpUtil.CombineUrl(leaderNode.cIServerURL, "solr");
        }

        /// <summary>
        /// Picks the first entry whose clientId matches. Because a node appears once per role
        /// version, the returned entry carries the cloud's first role version; null if no
        /// successful node matches.
        /// </summary>
        public static CIServer GetCIServerByClientAndCloudId(int cloudId, int clientId)
        {
            CIServer server = null;
            List<CIServer> cIServers = GlobalEngineMap.GetServersByCloudId(cloudId, true);
            if(cIServers?.Count > 0)
            {
                server = cIServers.Where(x => x.clientId == clientId).FirstOrDefault();
            }

            return server;
        }

        /// <summary>
        /// Chooses one node of the cloud, either at random (config flag read on each map rebuild)
        /// or as the first node whose ping status is true. If none answers, the first node is still
        /// returned, so a non-null result does not mean the node is reachable.
        /// </summary>
        public static CIServer GetLeaderNode(int cloudId)
        {
            CIServer leaderServer = null;
            using ( new TimerLog ( LogUtil.getLogger ( ) , nameof ( AnalyticsEngineImpl ) + ":" + nameof ( GetLeaderNode) ,2 , $"Retrieve leader node by cloudId {cloudId} " , true , true ) )
            {
                List<CIServer> matchedByCloud = GlobalEngineMap.GetServersByCloudId(cloudId, true);
                if (matchedByCloud?.Count > 0)
                {
                    int nodeIndex = 0;
                    // A new Random per call; nodeIndex is in [0, Count).
                    if (_pickRandomNodes)
                    {
                        Random randomProvider = new Random();
                        nodeIndex = randomProvider.Next(matchedByCloud.Count);
                    }
                    else
                    {
                        // Trace: entries [A, B, C], A cached inactive, B not cached and its ping
                        // succeeds, so the loop breaks at 1 and B is returned; if all fail,
                        // nodeIndex ends at Count and is reset to 0.
                        bool isActive = false;
                        for (; nodeIndex < matchedByCloud.Count; nodeIndex++)
                        {
                            CIServer server = matchedByCloud[nodeIndex];
                            // Reading InitializeActiveInfo registers the status-expiry cache entry
                            // on first use; a cached status skips the ping, otherwise
                            // UpdateActiveCIServer pings and stores the result.
                            if (InitializeActiveInfo && !_cloudIDToNodeIDStatusMap.TryGetValue(new Tuple<int, int>(server.cloudID, server.clientId), out isActive))
                            {
                                isActive = UpdateActiveCIServer(server);
                            }

                            if (isActive)
                            {
                                break;
                            }
                        }

                        // After a full loop with no active node nodeIndex equals Count, which
                        // would be out of range, hence the fallback to the first node.
                        nodeIndex = isActive ? nodeIndex : 0;
                    }

                    leaderServer = matchedByCloud[nodeIndex];
                }
            }

            return leaderServer;
        }

        /// <summary>
        /// Walks the clouds in the given order and returns the first node that is (or was recently)
        /// answering pings. Unlike GetLeaderNode it returns null when no node answers, and it
        /// ignores the random-pick setting.
        /// </summary>
        public static CIServer GetReachableNode(List<int> cloudIds)
        {
            if (cloudIds == null || cloudIds.Count == 0)
            {
                return null;
            }
            
            foreach (int cloudId in cloudIds)
            {
                List<CIServer> matchedByCloud = GlobalEngineMap.GetServersByCloudId(cloudId, true);
                if (matchedByCloud?.Count > 0)
                {
                    bool isActive = false;
                    foreach (CIServer server in matchedByCloud)
                    {
                        // Cached ping results are reused until the status cache entry expires;
                        // only uncached nodes are pinged here.
                        if (InitializeActiveInfo && !_cloudIDToNodeIDStatusMap.TryGetValue(new Tuple<int, int>(server.cloudID, server.clientId), out isActive))
                        {
                            isActive = UpdateActiveCIServer(server);
                        }

                        if (isActive)
                        {
                            return server;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the set stored in the map itself, so changes made by a caller alter the cache;
        /// remote index hosting nodes are never in it.
        /// </summary>
        public static HashSet<int> GetCloudIdByClientId(int clientId)
        {
            using(new TimerLog(LogUtil.getLogger(), nameof(AnalyticsEngineImpl) + ":" + nameof(GetCloudIdByClientId), 5, $"Retrieve by clientId {clientId} ", true, true))
            {
                return GlobalEngineMap.GetCloudIdByClientId(clientId);
            }
        }

        public static string GetCloudNameByCloudId(int cloudId)
        {
            using ( new TimerLog ( LogUtil.getLogger ( ) , nameof ( AnalyticsEngineImpl ) + ":" + nameof ( GetCloudNameByCloudId ) , 5 , $"Retrieve by cloudId {cloudId} " , true , true ) )
            {
                return GlobalEngineMap.GetCloudNameByCloudId(cloudId);
            }
        }

        public static string GetInternalCloudNameByCloudId(int cloudId)
        {
            using (new TimerLog(LogUtil.getLogger(), nameof(AnalyticsEngineImpl)+ ":" + nameof(GetInternalCloudNameByCloudId) , 5, $"Retrieve by cloudId {cloudId} ", true, true))
            {
              return GlobalEngineMap.GetInternalCloudNameByCloudId(cloudId);
            }
        }

        /// <summary>
        /// 0 when the index server client is not known; if two clouds share it, the one loaded last
        /// wins.
        /// </summary>
        public static int GetCloudIdByIndexServerClientId(int indexServerClientId)
        {
            using(new TimerLog(LogUtil.getLogger(),nameof(AnalyticsEngineImpl)+ ":" + nameof(GetCloudIdByIndexServerClientId),5,$"Retrieve by Index Server ClientId {indexServerClientId} ",true,true))
            {
              return GlobalEngineMap.GetCloudIdByIndexServerClientId(indexServerClientId);
            }
        }

        /// <summary>
        /// True when any successful entry of the cloud has one of the two framework-managed server
        /// types; a cloud with no successful nodes yields false.
        /// </summary>
        public static bool IsCloudMode(int cloudId)
        {
            bool isCloudMode = false;
            List<CIServer> servers = GlobalEngineMap.GetServersByCloudId(cloudId, true);
            if(servers != null)
            {
              if(servers.Any(i => i.serverType == CloudServerType.e_SolrServerTypePoolManagedByFramework || i.serverType == CloudServerType.e_SolrServerTypeManagedByFrameworkIndexHosting))
              {
                isCloudMode = true;
              }
            }
            return isCloudMode;
        }

        /// <summary>
        /// Counts the entries from GetServersByCloudId, which hold one per node per role version,
        /// and compares with 1.
        /// </summary>
        public static bool IsMultiNodeDataSource(int cloudId)
        {
            return GlobalEngineMap.GetServersByCloudId(cloudId, true)?.Count > 1;
        }

        /// <summary>
        /// True when any successful entry has the remote Solr server type.
        /// </summary>
        public static bool IsStandaloneCloud(int cloudId)
        {
            bool isStandaloneMode = false;
            List<CIServer> servers = GlobalEngineMap.GetServersByCloudId(cloudId, true);
            if(servers != null)
            {
              if(servers.Any(i => i.serverType == CloudServerType.e_SolrServerRemote))
              {
                isStandaloneMode = true;
              }
            }
            return isStandaloneMode;
        }

        /// <summary>
        /// Valid here means the cloud has at least one entry passing the success filter, not merely
        /// that it exists in the database.
        /// </summary>
        public static bool IsValidCloud(int cloudId)
        {
            bool validity = false;
            List<CIServer> servers = GlobalEngineMap.GetServersByCloudId(cloudId, true);
            if(servers?.Count > 0)
            {
                validity = true;
            }

            return validity;
        }

        /// <summary>
        /// e_OperationStatus_Unknown for an unknown cloud or cloudId &lt;= 0.
        /// </summary>
        public static OperationStatus GetCloudStatus(int cloudId)
        {
          return GlobalEngineMap.GetCloudStatus(cloudId);
        }

        /// <summary>
        /// Returns an empty string, not null, when the host/port pair is unknown; host names match
        /// case-sensitively.
        /// </summary>
        public static string GetClientNameByHostNamePort(string hostName, int portNo)
        {
            using ( new TimerLog ( LogUtil.getLogger ( ) , nameof ( AnalyticsEngineImpl ) + ":" + nameof ( GetClientNameByHostNamePort ) , 5 , $"Retrieve by host [{hostName}] and port [{portNo}]" , true , true ) )
            {
                return GlobalEngineMap.GetClientMangledNameByHostNamePort(hostName, portNo);
            }
        }

        /// <summary>
        /// -1 when the cloud is unknown, unlike GetCloudIdByIndexServerClientId which uses 0.
        /// </summary>
        public static int GetIndexServerPoolClientIdByCloudId(int cloudId)
        {
            using ( new TimerLog ( LogUtil.getLogger ( ) , nameof ( AnalyticsEngineImpl ) + ":" + nameof ( GetIndexServerPoolClientIdByCloudId) , 5 , $"Retrieve by cloudId {cloudId} " , true , true ) )
            {
                return GlobalEngineMap.GetIndexServerPoolClientIdByCloudId(cloudId);
            }
        }

        public static int GetIndexServerClientIdByCloudId (int cloudId)
        {
            using ( new TimerLog ( LogUtil.getLogger ( ) , nameof ( AnalyticsEngineImpl ) + ":" + nameof ( GetIndexServerClientIdByCloudId) , 5 , $"Retrieve by cloudId {cloudId} " , true , true ) )
            {
                return GlobalEngineMap.GetIndexServerClientIdByCloudId(cloudId);
            }
        }

        /// <summary>
        /// Host and base port of the first node seen with this client id; null when unknown or the
        /// node had no host name.
        /// </summary>
        public static Tuple<string,int> GetHostNamePortByClientId(int clientID)
        {
            using ( new TimerLog ( LogUtil.getLogger ( ) , nameof ( AnalyticsEngineImpl ) + ":" + nameof ( GetHostNamePortByClientId) , 5 , $"Retrieve by clientid [{clientID}]" , true , true ) )
            {
                return GlobalEngineMap.GetHostNamePortByClientId(clientID);
            }
        }

        /// <summary>
        /// Each of the three role properties loads all role maps on first read; they stay until
        /// DeInitialize clears the flag.
        /// </summary>
        public static Dictionary<int, string> RoleIdToRoleTypeMap
        {
            get
            {
                if (!_isStaticMapInitialized)
                {
                    PopulateRoleTypeMap();
                }
                return _roleIdToRoleTypeMap;
            }
        }

        public static Dictionary<string, int> RoleTypeToRoleId
        {
            get
            {
                if (!_isStaticMapInitialized)
                {
                    PopulateRoleTypeMap();
                }
                return _roleTypeToRoleId;
            }
        }

        public static Dictionary<int, string> RoleIdToRoleVersionMap
        {
            get
            {
                if (!_isStaticMapInitialized)
                {
                    PopulateRoleTypeMap();
                }
                return _roleIdToRoleVersionMap;
            }
        }

        /// <summary>
        /// Null when the role id is unknown.
        /// </summary>
        public static string TryGetRoleVersion(int roleId)
        {
            string version;
            RoleIdToRoleVersionMap.TryGetValue(roleId, out version);
            return version;
        }

        public static string TryGetRoleName(int roleId)
        {
            string roleName;
            RoleIdToRoleTypeMap.TryGetValue(roleId, out roleName);
            return roleName;
        }

        /// <summary>
        /// Returns 0 for an unknown name; roleName must not be null, since Dictionary rejects null
        /// keys.
        /// </summary>
        public static int TryGetRoleId(string roleName)
        {
            int roleId;
            RoleTypeToRoleId.TryGetValue(roleName, out roleId);
            return roleId;
        }

        /// <summary>
        /// sourceServers must hold at least one entry; its first entry's cloud decides which leader
        /// is chosen. The leader is then matched back by clientId so the caller gets its own
        /// instance.
        /// </summary>
        public static CIServer GetLeaderNodeServer(List<CIServer> sourceServers)
        {
            CIServer leaderNode = GetLeaderNode(sourceServers[0].cloudID);
            if (leaderNode == null)
            {
                return null;
            }
            return sourceServers.Find(ciserver => ciserver.clientId == leaderNode.clientId);
        }

        /// <summary>
        /// Adds no members; it only derives from RoleConstants.RoleName.
        /// </summary>
        public class AnalyticsRoleName : RoleConstants.RoleName
        {
        }
        
        /// <summary>
        /// Double-checked lazy build under _lock. If the map fails to build, the flag stays false
        /// so the next read retries the database, while the failed map (whose queries return null
        /// or defaults) is still returned meanwhile.
        /// </summary>
        private static FlattenServerMap GlobalEngineMap
        {
            get
            {
                if (!_isAnalyticsMapinitialized)
                {
                    lock (_lock)
                    {
                        if (!_isAnalyticsMapinitialized)
                        {
                            // Drops any previous expiry entry before a new one with a fresh
                            // timeout is registered below.
                            CacheImpl.Remove("AnalyticsEngineServer");
                            // Argument 0 is passed as is to the database call.
                            AnalyticsNodesInfo dbNodeInfos = new DM2WebDB.dmCloud ( ).GetAnalyticsEngineFlatNodeInfos(0);
                            // The constructor reads the role maps; PopulateRoleTypeMap takes the
                            // same lock, which is reentrant for this thread.
                            _globalEngineMap = new FlattenServerMap(ANALYTICS_MODULENAME, dbNodeInfos);
                            if (_globalEngineMap.IsServerMapInitialized)
                            {
                                _isAnalyticsMapinitialized = true;
                                // Expiry entry: after CACHE_TIMEOUT_INSECONDS (600 unless
                                // configured) CacheCallBack fires and the whole map is dropped.
                                CacheImpl.AddToCustomEntity("AnalyticsEngineServer", true, null, CACHE_TIMEOUT_INSECONDS, 0, CacheCallBack);
                                // Ping results from the previous topology may name nodes that no
                                // longer exist, so they are cleared with it.
                                DeInitializeActiveNodeInfos();
                            }
                            else
                            {
                                legacy.GlobalInitializer.getLogger().DebugLvl(nameof(AnalyticsEngineImpl) + ":" + "GetFlattenMap", 1, "Could not initialize analytics engine information");
                            }

                            _pickRandomNodes = dmConf.GetWebSearchServerRegistrySettingAsBoolean("PickRandomNodesInCloudForIndexing", false);
                        }
                    }
                }

                return _globalEngineMap;
            }
        }

        /// <summary>
        /// Fires when the topology cache entry leaves the cache; resetting the flags makes the next
        /// lookup rebuild from the database.
        /// </summary>
        private static void CacheCallBack(object key, object value, CvCacheCallbackWrapper.CvCacheRemovedReason reason)
        {
            legacy.GlobalInitializer.getLogger().DebugLvl(nameof(AnalyticsEngineImpl)+":"+ nameof(CacheCallBack), 2, " Key - [{0}] removed with [{1}] resetting flatten structure", key, reason.ToString());
            DeInitialize();
        }

        /// <summary>
        /// Fires after CACHE_TIMEOUT_AVAILABLE_NODES_INSECONDS (300 by default) and clears ping
        /// results, so nodes are pinged again on next use.
        /// </summary>
        private static void CacheCallBackForActiveNodeList(object key, object value, CvCacheCallbackWrapper.CvCacheRemovedReason reason)
        {
            legacy.GlobalInitializer.getLogger().DebugLvl(nameof(AnalyticsEngineImpl) + ":" + nameof(CacheCallBackForActiveNodeList), 2, " Key - [{0}] removed with [{1}] resetting active node lists", key, reason.ToString());
            DeInitializeActiveNodeInfos();
        }

        /// <summary>
        /// Reading this property registers the status-expiry entry once per reset and then yields
        /// the flag; callers use it inside a condition chiefly for that side effect.
        /// </summary>
        private static bool InitializeActiveInfo
        {
            get
            {
                if (!_isActiveNodeInfoInitialized)
                {
                    lock (_lock)
                    {
                        if (!_isActiveNodeInfoInitialized)
                        {
                            legacy.GlobalInitializer.getLogger().DebugLvl(nameof(AnalyticsEngineImpl) + ":" + nameof(InitializeActiveInfo), 2, "Add cache info invoked..");
                            CacheImpl.AddToCustomEntity("AnalyticsActiveEngineServer", true, null, CACHE_TIMEOUT_AVAILABLE_NODES_INSECONDS, 0, CacheCallBackForActiveNodeList);
                            _isActiveNodeInfoInitialized = true;
                        }
                    }
                }

                return _isActiveNodeInfoInitialized;
            }
        }

        /// <summary>
        /// Clears the topology and role-map flags together under the lock; the old map objects stay
        /// referenced until the next rebuild replaces them.
        /// </summary>
        private static void DeInitialize()
        {
            lock (_lock)
            {
                _isAnalyticsMapinitialized = false;
                _isStaticMapInitialized = false;
                DeInitializeActiveNodeInfos();
                legacy.GlobalInitializer.getLogger().DebugLvl(nameof(AnalyticsEngineImpl) + ":" + nameof(DeInitialize), 2, "Invoked reset module.");
            }            
        }

        /// <summary>
        /// Clearing the flag makes InitializeActiveInfo register a new status-expiry entry on its
        /// next read.
        /// </summary>
        private static void DeInitializeActiveNodeInfos()
        {
            _isActiveNodeInfoInitialized = false;
            _cloudIDToNodeIDStatusMap.Clear();
        }

        /// <summary>
        /// Pings the node's URL with "solr/rest/ping" appended and records the outcome, true or
        /// false, under (cloudID, clientId), overwriting any earlier result.
        /// </summary>
        private static bool UpdateActiveCIServer(CIServer ciserver)
        {
            bool retVal = false;
            string path = HttpUtil.CombineUrl(ciserver.cIServerURL, "solr/rest/ping");
            retVal = HttpUtil.PingCheck(path);
            Tuple <int, int> key = new Tuple<int, int>(ciserver.cloudID, ciserver.clientId);
            _cloudIDToNodeIDStatusMap.AddOrUpdate(key,retVal, (key, oldValue) => retVal);
            return retVal;
        }

        /// <summary>
        /// PopulateRoleTypeMap returns at once when already loaded, so this is cheap after the
        /// first call.
        /// </summary>
        private static Dictionary<string, string> GetRoleTypeToVersionMap()
        {
            PopulateRoleTypeMap();
            return _roleTypeNameToVersionMap;
        }

        private static Dictionary<string, string> GetVersionToRoleTypeMap()
        {
            PopulateRoleTypeMap();
            return _versionToRoleTypeMap;
        }

        /// <summary>
        /// Builds all five role maps into locals and publishes them before setting the flag, so a
        /// reader never sees half-filled maps. With duplicate names, ids or versions the last row
        /// wins. An empty database result still sets the flag, leaving empty maps until the next
        /// DeInitialize.
        /// </summary>
        private static void PopulateRoleTypeMap()
        {
            if (!_isStaticMapInitialized)
            {
                lock (_lock)
                {
                    if (!_isStaticMapInitialized)
                    {
                        Dictionary<int, string> roleIdToRoleTypeMap = new Dictionary<int, string>();
                        Dictionary<string, int> roleTypeToRoleId = new Dictionary<string, int>();
                        Dictionary<int, string> roleIdToRoleVersionMap = new Dictionary<int, string>();
                        Dictionary<string, string> versionToRoleTypeMap = new Dictionary<string, string>();
                        Dictionary<string, string> roleTypeNameToVersionMap = new Dictionary<string, string>();

                        AnalyticsRolesInfo rolesInfo = new DM2WebDB.dmCloud().GetRoleMasterInfo(false);

                        if (rolesInfo?.rolesInfo?.Count > 0)
                        {
                            foreach (var info in rolesInfo.rolesInfo)
                            {
                                roleIdToRoleTypeMap[info.roleId] = info.roleName;
                                roleTypeToRoleId[info.roleName] = info.roleId;
                                roleIdToRoleVersionMap[info.roleId] = info.roleVersion;
                                roleTypeNameToVersionMap[info.roleName] = info.roleVersion;
                                versionToRoleTypeMap[info.roleVersion] = info.roleName;
                            }
                        }

                        _roleIdToRoleTypeMap = roleIdToRoleTypeMap;
                        _roleTypeToRoleId = roleTypeToRoleId;
                        _roleIdToRoleVersionMap = roleIdToRoleVersionMap;
                        _versionToRoleTypeMap = versionToRoleTypeMap;
                        _roleTypeNameToVersionMap = roleTypeNameToVersionMap;
                        _isStaticMapInitialized = true;
                    }
                }
            }
        }
        
        /// <summary>
        /// Indexes the flat node rows by cloud, role, node client, server type and host/port so
        /// each query is a dictionary lookup. Filled once in the constructor and read-only
        /// afterwards.
        /// </summary>
        private class FlattenServerMap : IDisposable
        {
            private string _modulename;
            private bool _isServerMapInitialized;

            /// <summary>
            /// Cloud id to its nodes, in database row order.
            /// </summary>
            private Dictionary<int, List<CustomNodeInfo>> _cloudIdToNodeInfoMap;
            private Dictionary<int, CustomCloudInfo> _cloudIdToCloudInfoMap;
            private Dictionary<int, int> _indexServerClientIdToCloudIdMap;
            /// <summary>
            /// Role name to the clouds configured with it; role ids missing from the role map are
            /// left out.
            /// </summary>
            private Dictionary<string, HashSet<int>> _roleToCloudIdMap;
            /// <summary>
            /// Node client id to clouds, excluding remote index hosting clouds.
            /// </summary>
            private Dictionary<int, HashSet<int>> _nodeClientIdToCloudIdMap;
            private Dictionary<CloudServerType, HashSet<int>> _serverTypeToCloudIdMap;
            /// <summary>
            /// (host, base port) to mangled client name; first non-blank name seen wins.
            /// </summary>
            private Dictionary<Tuple<string, int>, string> _hostNamePortToClientMangledNameMap;
            /// <summary>
            /// Node client id to (host, base port); first node seen with a host name wins.
            /// </summary>
            private Dictionary<int, Tuple<string, int>> _nodeClientIdToHostNamePortMap;

            private Dictionary<int, List<CustomNodeInfo>> CloudIdToNodeInfoMap
            {
                get
                {
                    return _cloudIdToNodeInfoMap;
                }
            }

            private Dictionary<int, CustomCloudInfo> CloudIdToCloudInfoMap
            {
                get
                {
                    return _cloudIdToCloudInfoMap;
                }
            }

            private Dictionary<int, int> IndexServerClientIdToCloudIdMap
            {
                get
                {
                    return _indexServerClientIdToCloudIdMap;
                }
            }

            private Dictionary<string, HashSet<int>> RoleToCloudIdMap
            {
                get
                {
                    return _roleToCloudIdMap;
                }
            }


            private Dictionary<int, HashSet<int>> NodeClientIdToCloudIdMap
            {
                get
                {
                    return _nodeClientIdToCloudIdMap;
                }
            }

            private Dictionary<CloudServerType, HashSet<int>> ServerTypeToCloudIdMap
            {
                get
                {
                    return _serverTypeToCloudIdMap;
                }
            }

            private Dictionary<Tuple<string, int>, string> HostNamePortToClientMangledNameMap
            {
                get
                {
                    return _hostNamePortToClientMangledNameMap;
                }
            }

            private Dictionary<int, Tuple<string, int>> NodeClientIdToHostNamePortMap
            {
                get
                {
                    return _nodeClientIdToHostNamePortMap;
                }
            }

            public bool IsServerMapInitialized
            {
                get
                {
                    return _isServerMapInitialized;
                }
            }

            #region Constructor

            /// <summary>
            /// Walks the rows once: cloud-level data comes from the first row of each cloud, and
            /// every row adds a node. Any exception is logged and leaves IsServerMapInitialized
            /// false, which makes GlobalEngineMap retry on the next access.
            /// </summary>
            public FlattenServerMap(string modulename, AnalyticsNodesInfo dbNodeInfos)
            {
                string logId = nameof(AnalyticsEngineImpl) + ":" + nameof(FlattenServerMap) + "()";
                try
                {
                    _modulename = modulename;
                    _cloudIdToNodeInfoMap = new Dictionary<int, List<CustomNodeInfo>>();
                    _cloudIdToCloudInfoMap = new Dictionary<int, CustomCloudInfo>();
                    _indexServerClientIdToCloudIdMap = new Dictionary<int, int>();
                    _roleToCloudIdMap = new Dictionary<string, HashSet<int>>();
                    _nodeClientIdToCloudIdMap = new Dictionary<int, HashSet<int>>();
                    _serverTypeToCloudIdMap = new Dictionary<CloudServerType, HashSet<int>>();
                    _hostNamePortToClientMangledNameMap = new Dictionary<Tuple<string, int>, string>();
                    _nodeClientIdToHostNamePortMap = new Dictionary<int, Tuple<string, int>>();
                    int count = 0;
                    if (dbNodeInfos?.nodesInfo?.Count > 0)
                    {
                        count = dbNodeInfos.nodesInfo.Count;
                        foreach (var node in dbNodeInfos.nodesInfo)
                        {
                            int cloudId = node.cloudID;

                            CustomCloudInfo cloudInfo = null;
                            // Later rows of an already seen cloud skip this block, so their
                            // cloud-level fields are ignored.
                            if(!_cloudIdToCloudInfoMap.TryGetValue(cloudId, out cloudInfo) || cloudInfo == null)
                            {
                                // Role ids are turned into versions; ids with no known version are
                                // dropped, e.g. ids [1, 2] where only 1 has a version give a
                                // one-item list.
                                List<int> roleIds = node.rolesInfo ?? new List<int>();
                                cloudInfo = new CustomCloudInfo()
                                {
                                    cloudId = cloudId,
                                    cloudName = node.engineName,
                                    serverType = node.serverType,
                                    indexServerClientId = node.indexServerClientId,
                                    internalCloudName = node.internalCloudName,
                                    indexServerPoolClientId = node.indexSrvPoolClientId,
                                    cloudStatus = node.cloudStatus,
                                    roleTypeVersions = roleIds.Select(roleId => new { roleId = roleId, roleName = TryGetRoleVersion(roleId) }).Where(a => a.roleName != null).Select(a => a.roleName).ToList()
                                };
                                _cloudIdToCloudInfoMap[cloudId] = cloudInfo;
                                // If two clouds report the same index server client id, the later
                                // cloud overwrites the earlier one.
                                _indexServerClientIdToCloudIdMap[cloudInfo.indexServerClientId] = cloudId;

                                TryAddToMap<CloudServerType>(cloudInfo.serverType, cloudId, _serverTypeToCloudIdMap);

                                if(roleIds!=null&& roleIds.Count>0)
                                {
                                    roleIds.ForEach(role =>
                                    {
                                        string roleName = null;
                                        if(RoleIdToRoleTypeMap.TryGetValue(role, out roleName))
                                        {
                                            TryAddToMap<string>(roleName, cloudId, _roleToCloudIdMap);
                                        }
                                    });
                                }
                            }

                            CustomNodeInfo nodeInfo = new CustomNodeInfo()
                            {
                                baseURL = node.cIServerURL,
                                nodeClientId = node.clientId,
                                nodeClientName = node.clientName,
                                cloudID = cloudId,
                                nodeBasePort = node.basePort,
                                nodeHostName = node.hostName,
                                nodeStatus = node.nodeStatus
                            };
                            List<CustomNodeInfo> serverList = null;
                            if (!_cloudIdToNodeInfoMap.TryGetValue(cloudId, out serverList))
                            {
                                serverList = new List<CustomNodeInfo>();
                                _cloudIdToNodeInfoMap[cloudId] = serverList;
                            }
                            serverList.Add(nodeInfo);
                            // Remote index hosting nodes are kept in the node list but not in the
                            // client-to-cloud map.
                            if(cloudInfo.serverType != CloudServerType.e_SolrServerTypeRemoteIndexHosting)
                            {
                                TryAddToMap<int>(nodeInfo.nodeClientId, cloudId, _nodeClientIdToCloudIdMap);
                            }

                            // Nodes without a host name get no host/port entries, so
                            // GetHostNamePortByClientId and the mangled-name lookup miss them.
                            if (!string.IsNullOrWhiteSpace(nodeInfo.nodeHostName))
                            {
                                Tuple<string, int> hostNamePortTuple = new Tuple<string, int>(nodeInfo.nodeHostName, nodeInfo.nodeBasePort);
                                if (!_nodeClientIdToHostNamePortMap.ContainsKey(nodeInfo.nodeClientId))
                                {
                                    _nodeClientIdToHostNamePortMap[nodeInfo.nodeClientId] = hostNamePortTuple;
                                }

                                if (!_hostNamePortToClientMangledNameMap.ContainsKey(hostNamePortTuple) && !string.IsNullOrWhiteSpace(node.clientMangledName))
                                {
                                    _hostNamePortToClientMangledNameMap[hostNamePortTuple] = node.clientMangledName;
                                }
                            }
                        }
                    }
                    LogUtil.getLogger().DebugLvl(logId, 1, "Initialized {0} module with count status total server : {1}, role : {2}, cloud : {3}", _modulename, count, _roleToCloudIdMap.Count, _cloudIdToNodeInfoMap.Count);
                    _isServerMapInitialized = true;
                }
                catch (Exception ex)
                {
                    LogUtil.getLogger().logException(logId, ex);
                }
            }
            #endregion

            /// <summary>
            /// Selects role names whose version appears in the cloud's version list; if two names
            /// share a version, both are returned. Null when the cloud has no info or no nodes.
            /// </summary>
            public List<String> GetConfiguredRoles (int cloudId)
            {
              CustomCloudInfo cloudInfo;
              List<string> roles = null;
              if(CloudIdToCloudInfoMap.TryGetValue(cloudId, out cloudInfo) && CloudIdToNodeInfoMap.ContainsKey(cloudId))
              {
                roles = GetRoleTypeToVersionMap().Where(kvp => cloudInfo.roleTypeVersions.Contains(kvp.Value)).Select(v => v.Key).ToList();
              }
              return roles;
            }

            public List<int> GetConfiguredRoleIds(int cloudId)
            {
                CustomCloudInfo cloudInfo;
                List<int> roles = null;
                if (CloudIdToCloudInfoMap.TryGetValue(cloudId, out cloudInfo) && CloudIdToNodeInfoMap.ContainsKey(cloudId))
                {
                    roles = GetRoleTypeToVersionMap().Where(kvp => cloudInfo.roleTypeVersions.Contains(kvp.Value)).Select(v => TryGetRoleId(v.Key)).ToList();
                }
                return roles;
            }

            #region PrivateMethods
            /// <summary>
            /// Adds value to the set for key, creating the set on first use; adding an existing
            /// value changes nothing.
            /// </summary>
            private void TryAddToMap<T>(T key, int value, Dictionary<T, HashSet<int>> inputMap)
            {
                HashSet<int> cloudIds = inputMap.ContainsKey(key) ? inputMap[key] : new HashSet<int>();
                if (!cloudIds.Contains(value))
                {
                    cloudIds.Add(value);
                    inputMap[key] = cloudIds;
                }
            }

            /// <summary>
            /// With returnAll and a non-empty version list, emits every node once per version, so 2
            /// nodes and 3 versions give 6 entries. Otherwise each node once, tagged with
            /// roleTypeVersion, which is null for returnAll on a cloud with no versions. Nodes
            /// filtered out by GetAsCIServer are dropped; null for an unknown cloud.
            /// </summary>
            private List<CIServer> GetServerFromList(int cloudId, bool returnAll, string roleTypeVersion, bool successOnly)
            {
                CustomCloudInfo cloudInfo;
                List<CIServer> responseServers = null;
                // With returnAll false and no version nothing is returned.
                if ((returnAll || roleTypeVersion != null) && CloudIdToCloudInfoMap.TryGetValue(cloudId, out cloudInfo) && CloudIdToNodeInfoMap.ContainsKey(cloudId))
                {
                    if (returnAll && cloudInfo.roleTypeVersions != null && cloudInfo.roleTypeVersions.Count > 0)
                    {
                        responseServers = new List<CIServer>();
                        cloudInfo.roleTypeVersions.ForEach(version =>
                        {
                            List<CIServer> intermediateResult = CloudIdToNodeInfoMap[cloudId].Select(node => node.GetAsCIServer(cloudInfo, version, successOnly)).Where(i => i != null).ToList();
                            if (intermediateResult != null && intermediateResult.Count > 0)
                            {
                                responseServers.AddRange(intermediateResult);
                            }
                        });
                    }
                    else
                    {
                        responseServers = CloudIdToNodeInfoMap[cloudId].Select(node => node.GetAsCIServer(cloudInfo, roleTypeVersion, successOnly)).Where(i => i != null).ToList();
                    }
                }

                return responseServers;
            }

            /// <summary>
            /// Concatenates the per-cloud results; null only when cloudIds is null or empty,
            /// otherwise a list that may be empty.
            /// </summary>
            private List<CIServer> GetServerFromList(HashSet<int> cloudIds, bool returnAll, string roleTypeVersion, bool successOnly)
            {
                List<CIServer> responseServers = null;
                if (cloudIds != null && cloudIds.Count > 0)
                {
                    responseServers = new List<CIServer>();
                    foreach (int cloudId in cloudIds)
                    {
                        List<CIServer> intermediateResult = GetServerFromList(cloudId, returnAll, roleTypeVersion, successOnly);
                        if (intermediateResult != null && intermediateResult.Count > 0)
                        {
                            responseServers.AddRange(intermediateResult);
                        }
                    }
                }

                return responseServers;
            }
            #endregion

            public List<CIServer> GetServersByRole(string roleName, bool successOnly)
            {
                List<CIServer> servers = null;
                HashSet<int> cloudIds;
                if (IsServerMapInitialized && !String.IsNullOrEmpty(roleName) && RoleToCloudIdMap.TryGetValue(roleName, out cloudIds))
                {
                    // The version for the role is looked up by name, so every returned entry
                    // carries it.
                    servers = GetServerFromList(cloudIds, false, GetRoleTypeToVersionMap()[roleName], successOnly);
                }

                return servers;
            }

            public List<CIServer> GetServersByRoleAndCloud(string roleName, int cloudId, bool successOnly)
            {
                List<CIServer> servers = null;
                HashSet<int> cloudIds;
                // Null unless the cloud is positive and listed for the role, even if the cloud has
                // nodes.
                if (IsServerMapInitialized && !String.IsNullOrEmpty(roleName) && cloudId > 0 && RoleToCloudIdMap.TryGetValue(roleName, out cloudIds) && (cloudIds.Contains(cloudId)))
                {
                    servers = GetServerFromList(cloudId, false, GetRoleTypeToVersionMap()[roleName], successOnly);
                }

                return servers;
            }

            public List<CIServer> GetServersByCloudId(int cloudId, bool successOnly)
            {
                List<CIServer> servers = null;
                if (IsServerMapInitialized && cloudId > 0)
                {
                    servers = GetServerFromList(cloudId, true, null, successOnly);
                }

                return servers;
            }

            public HashSet<int> GetCloudIdByClientId(int clientId)
            {
                HashSet<int> cloudIds = null;
                if (IsServerMapInitialized && clientId > 0)
                {
                    if (NodeClientIdToCloudIdMap.ContainsKey(clientId))
                    {
                        cloudIds = NodeClientIdToCloudIdMap[clientId];
                    }
                }

                return cloudIds;
            }

            public string GetCloudNameByCloudId(int cloudId)
            {
                string cloudName = null;
                CustomCloudInfo cloudInfo;
                if (IsServerMapInitialized && cloudId > 0 && CloudIdToCloudInfoMap.TryGetValue(cloudId,out cloudInfo))
                {
                    cloudName = cloudInfo.cloudName;
                }

                return cloudName;
            }

            public string GetInternalCloudNameByCloudId(int cloudId)
            {
                string internalCloudName = null;
                CustomCloudInfo cloudInfo;
                if (IsServerMapInitialized && cloudId > 0 && CloudIdToCloudInfoMap.TryGetValue(cloudId, out cloudInfo))
                {
                    internalCloudName = cloudInfo.internalCloudName;
                }

                return internalCloudName;
            }

            public OperationStatus GetCloudStatus (int cloudId)
            {
              OperationStatus status = OperationStatus.e_OperationStatus_Unknown;
              CustomCloudInfo cloudInfo;
              if (IsServerMapInitialized && cloudId > 0 && CloudIdToCloudInfoMap.TryGetValue(cloudId, out cloudInfo))
              {
                  status = cloudInfo.cloudStatus;
              }

              return status;
            }

            public int GetCloudIdByIndexServerClientId(int indexServerClientId)
            {
                int cloudId = 0;
                if (IsServerMapInitialized && indexServerClientId > 0)
                {
                    if (IndexServerClientIdToCloudIdMap.ContainsKey(indexServerClientId))
                    {
                        cloudId = IndexServerClientIdToCloudIdMap[indexServerClientId];
                    }
                }

                return cloudId;
            }

            public string GetClientMangledNameByHostNamePort(string hostName, int portNo)
            {
                string retVal = string.Empty;
                if (IsServerMapInitialized && !String.IsNullOrWhiteSpace(hostName))
                {
                    Tuple<string, int> hostNamePortTuple = Tuple.Create<string, int>(hostName, portNo);
                    if (HostNamePortToClientMangledNameMap.ContainsKey(hostNamePortTuple))
                    {
                        retVal = HostNamePortToClientMangledNameMap[hostNamePortTuple];
                    }
                }

                return retVal;
            }

            public Tuple<string,int> GetHostNamePortByClientId(int clientId)
            {
                Tuple<string, int> retVal = null;
                if (IsServerMapInitialized && clientId > 0)
                {
                    if (NodeClientIdToHostNamePortMap.ContainsKey(clientId))
                    {
                        retVal = NodeClientIdToHostNamePortMap[clientId];
                    }
                }

                return retVal;
            }

            public List<CIServer> GetAllServers(bool successOnly)
            {
                List<CIServer> servers = null;
                if (IsServerMapInitialized && CloudIdToCloudInfoMap.Count > 0)
                {
                    // Remote index hosting clouds are left out here, as in the client-to-cloud
                    // map.
                    HashSet<int> cloudIds = new HashSet<int>(CloudIdToCloudInfoMap.Where(item=> item.Value.serverType != CloudServerType.e_SolrServerTypeRemoteIndexHosting).Select(item=>item.Key));
                    servers = GetServerFromList(cloudIds, true, null, successOnly);
                }

                return servers;
            }

            public int GetIndexServerPoolClientIdByCloudId(int cloudId)
            {
                int clientId = -1;
                CustomCloudInfo cloudInfo = null;
                if (IsServerMapInitialized && cloudId > 0)
                {
                    if (CloudIdToCloudInfoMap.TryGetValue(cloudId, out cloudInfo))
                    {
                        clientId = cloudInfo.indexServerPoolClientId;
                    }
                }

                return clientId;
            }

            public int GetIndexServerClientIdByCloudId(int cloudId)
            {
                int clientId = -1;
                CustomCloudInfo cloudInfo = null;
                if (IsServerMapInitialized && cloudId > 0)
                {
                    if (CloudIdToCloudInfoMap.TryGetValue(cloudId, out cloudInfo))
                    {
                        clientId = cloudInfo.indexServerClientId;
                    }
                }

                return clientId;
            }


            #region Dispose
            /// <summary>
            /// Clears the ready flag and drops the node and cloud maps.
            /// </summary>
            public void Dispose()
            {
                _isServerMapInitialized = false;
                _cloudIdToNodeInfoMap = null;
                _cloudIdToCloudInfoMap = null;
                LogUtil.getLogger().DebugLvl(nameof(AnalyticsEngineImpl) + ":" + "~FlattenServerMap()", 1, "Disposing module {0} ");
            }
            #endregion

            /// <summary>
            /// Node-level fields from one database row; cloud-level fields come from
            /// CustomCloudInfo at conversion time.
            /// </summary>
            private class CustomNodeInfo
            {
                public string baseURL;
                public int nodeClientId;
                public string nodeClientName;
                public int cloudID;
                public int nodeBasePort;
                public string nodeHostName;
                public OperationStatus nodeStatus;

                /// <summary>
                /// Returns null when successOnly is set and either the node or its cloud is not
                /// Success; callers drop those nulls. Builds a new CIServer per call with the given
                /// version and a fixed Solr provider type.
                /// </summary>
                public CIServer GetAsCIServer(CustomCloudInfo cloudInfo, string version, bool successOnly)
                {
                    if ( !successOnly || (this.nodeStatus == OperationStatus.e_OperationStatus_Success && cloudInfo.cloudStatus == OperationStatus.e_OperationStatus_Success) )
                    {
                      return new CIServer()
                      {
                        cIServerURL = this.baseURL,
                        clientId = this.nodeClientId,
                        clientName = this.nodeClientName,
                        cloudID = this.cloudID,
                        basePort = this.nodeBasePort,
                        hostName = this.nodeHostName,
                        version = version,
                        type = SearchProvider.e_CV_IDXSearchProvider_Solr,
                        engineName = cloudInfo.cloudName,
                        serverType = cloudInfo.serverType,
                        indexServerClientId = cloudInfo.indexServerClientId,
                        internalCloudName = cloudInfo.internalCloudName
                      };
                    }

                    return null;
                }
            }

            /// <summary>
            /// Cloud-level fields taken from the first row seen for the cloud; roleTypeVersions
            /// holds versions, not names.
            /// </summary>
            private class CustomCloudInfo
            {
                public int cloudId;
                public string cloudName;
                public CloudServerType serverType;
                public int indexServerClientId;
                public string internalCloudName;
                public int indexServerPoolClientId;
                public List<string> roleTypeVersions;
                public OperationStatus cloudStatus;
            }
        }

        /// <summary>
        /// Who asked RefreshEngineInfo to reset; the Description text only appears in its log line.
        /// </summary>
        public enum EAnalyticsRemoveCaller
        {
            [Description("ReviewSet Core")]
            REVIEWSET = 0,
            [Description("Solr Cloud Configuration")]
            SOLR_CLOUD_CONFIGRATION,
            [Description("Standalone Solr Configuration")]
            STANDALONE_CONFIGRATION,
            [Description("Download center Solr Configuration")]
            DOWNLOAD_CENTER_CONFIGURATION,
            [Description("Create collection")]
            CREATECOLLECTION_REFRESH,
            [Description("Datasource operation")]
            DATASOURCE_OPERATION,
            [Description("Virtual Machine Solr Configuration")]
            VIRTUAL_MACHINE_CONFIGURATION
        }

        /// <summary>
        /// Guards every lazy build and reset in this class.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Seconds before the topology cache entry expires and the map rebuilds; read once from
        /// configuration, default 600.
        /// </summary>
        private static readonly int CACHE_TIMEOUT_INSECONDS = dmConf.GetGenericIntVal("AnalyticsResetInSec", 600);
        /// <summary>
        /// Seconds before ping results are discarded; default 300, so nodes are rechecked more
        /// often than the topology.
        /// </summary>
        private static readonly int CACHE_TIMEOUT_AVAILABLE_NODES_INSECONDS = dmConf.GetGenericIntVal("AnalyticsStatusResetInSec", 300);
        private static Dictionary<string, string> _roleTypeNameToVersionMap = null;
        private static Dictionary<string, string> _versionToRoleTypeMap = null;
        private static Dictionary<int, string> _roleIdToRoleTypeMap = null;
        private static Dictionary<string, int> _roleTypeToRoleId = null;
        private static Dictionary<int, string> _roleIdToRoleVersionMap = null;
        /// <summary>
        /// Ping result per (cloudID, clientId); concurrent because pings and reads happen outside
        /// the lock.
        /// </summary>
        private static ConcurrentDictionary<Tuple<int,int>,bool> _cloudIDToNodeIDStatusMap = new ConcurrentDictionary<Tuple<int, int>, bool>();
        /// <summary>
        /// Guards all five role maps at once; cleared by DeInitialize.
        /// </summary>
        private static bool _isStaticMapInitialized = false;
        /// <summary>
        /// Read from registry settings on each map build attempt; when true GetLeaderNode skips
        /// pinging.
        /// </summary>
        private static bool _pickRandomNodes = false;
        /// <summary>
        /// Volatile because it is read outside the lock in InitializeActiveInfo and cleared by the
        /// cache callback.
        /// </summary>
        private static volatile bool _isActiveNodeInfoInitialized = false;
    }
}
