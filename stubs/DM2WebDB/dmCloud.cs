// Stand-in for the management server's index-server clouds.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmCloud
    {
        // Clouds are cloud rows (cloudId, name, displayName, pseudoClientId, status, dataDirectory, poolCloudId, language, ...);
        // their nodes are indexServer rows, their collections collection rows, their properties cloudProp rows.
        public class InternalCloudInfoResp
        {
            public int CloudId;
            public string CloudName;
            public string CloudDisplayName;
            public int PseudoClientId;
            public int ErrorCode;
            public string ErrorStr;
            public AppMsg.OperationStatus status;
        }

        public class InternalNodeInfoResp
        {
            public int ClientId;
            public AppMsg.OperationStatus Status;
        }

        public class InternalZKInfoResp
        {
            public string ZKNodeServerHostName;
            public int ZKNodeListenerPort;
        }

        public class InternalCloudCollectionInfo
        {
            public int CloudId;
            public int ClientId;
            public int DataSourceId;
            public string CollectionName;
            public DM2ContentIndexingMsg.CloudSourceType SourceType;
            public DM2ContentIndexingMsg.CloudSubSourceType SubsourceType;
        }

        private static Dictionary<string, string> Cloud(int cloudId)
        {
            return WebDbStore.Find("cloud", "cloudId", cloudId);
        }

        // The index server of a node: its client's host and the port the client's index server listens on (client rows' port), none without a port.
        private static string NodeUrl(int clientId)
        {
            Dictionary<string, string> client = WebDbStore.Find("client", "id", clientId);
            return WebDbStore.Str(client, "port") == null ? null : "http://" + WebDbStore.Str(client, "hostName") + ":" + WebDbStore.Str(client, "port");
        }

        private static T Parse<T>(string value) where T : struct
        {
            T parsed;
            return Enum.TryParse(value, true, out parsed) ? parsed : default(T);
        }

        public InternalCloudInfoResp GetSolrCloudInfo(int cloudId)
        {
            Dictionary<string, string> c = Cloud(cloudId);
            if (c == null)
                return new InternalCloudInfoResp { CloudId = cloudId, ErrorCode = 9301, ErrorStr = "No index server cloud " + cloudId };
            return new InternalCloudInfoResp
            {
                CloudId = cloudId, CloudName = WebDbStore.Str(c, "name"), CloudDisplayName = WebDbStore.Str(c, "displayName") ?? WebDbStore.Str(c, "name"),
                PseudoClientId = WebDbStore.Int(c, "pseudoClientId"), status = Parse<AppMsg.OperationStatus>(WebDbStore.Str(c, "status"))
            };
        }

        public int GetCloudIdFromCloudName(string cloudName)
        {
            return WebDbStore.IntValue("cloud", "cloudId", "name", cloudName);
        }

        public void UpdateCloudStatus(int cloudId, AppMsg.OperationStatus status)
        {
            WebDbStore.Update("cloud", new object[] { "cloudId", cloudId }, "status", status.ToString());
        }

        public bool UpdateCloudNodeStatus(int cloudId, int nodeId, AppMsg.OperationStatus status)
        {
            return WebDbStore.Update("indexServer", new object[] { "cloudId", cloudId, "clientId", nodeId }, "status", status.ToString()) > 0;
        }

        public void UpdateRoleStatus(int cloudId, int roleId, AppMsg.OperationStatus status)
        {
            WebDbStore.Upsert("cloudRole", new object[] { "cloudId", cloudId, "roleId", roleId }, "status", status.ToString());
        }

        public List<InternalNodeInfoResp> GetSolrCloudNodeClientInfoWithStatus(int cloudId, bool includeAll)
        {
            return WebDbStore.Select("indexServer", "cloudId", cloudId).Select(n => new InternalNodeInfoResp
            {
                ClientId = WebDbStore.Int(n, "clientId"),
                Status = WebDbStore.Str(n, "status") == null ? AppMsg.OperationStatus.COMPLETED : Parse<AppMsg.OperationStatus>(WebDbStore.Str(n, "status"))
            }).ToList();
        }

        public List<int> GetSolrCloudNodeClientInfos(int cloudId, bool includeAll = false)
        {
            return WebDbStore.Select("indexServer", "cloudId", cloudId).Select(n => WebDbStore.Int(n, "clientId")).ToList();
        }

        public List<int> GetSolrCloudRoleInfos(int cloudId)
        {
            // A role whose adding failed (sFailed) is not the cloud's.
            return WebDbStore.Select("cloudRole", "cloudId", cloudId).Where(r => Parse<AppMsg.OperationStatus>(WebDbStore.Str(r, "status")) != AppMsg.OperationStatus.sFailed).Select(r => WebDbStore.Int(r, "roleId")).ToList();
        }

        public List<int> GetSolrCloudIdsForCloudPool(int poolCloudId)
        {
            return WebDbStore.Select("cloud", "poolCloudId", poolCloudId).Select(c => WebDbStore.Int(c, "cloudId")).ToList();
        }

        /// <summary>The pool the client is a node of, or the pool of a cloud it is a node of.</summary>
        public int GetPoolCloudIdByClientId(int clientId)
        {
            return WebDbStore.Select("indexServer", "clientId", clientId).Select(s => Cloud(WebDbStore.Int(s, "cloudId")))
                .Select(c => WebDbStore.Int(c, "serverType") == (int)AppMsg.CloudServerType.CV_SERVERTYPE_ANALYTICS_INDEX_POOL ? WebDbStore.Int(c, "cloudId") : WebDbStore.Int(c, "poolCloudId"))
                .FirstOrDefault(id => id > 0);
        }

        public int GetPoolPseudoClientIdByCloudId(int poolCloudId)
        {
            return WebDbStore.Int(Cloud(poolCloudId), "pseudoClientId");
        }

        public string GetDataDirectory(int cloudId)
        {
            return WebDbStore.Str(Cloud(cloudId), "dataDirectory");
        }

        public string GetIndexServerLanguageProp(int cloudId)
        {
            return WebDbStore.Str(Cloud(cloudId), "language");
        }

        public int GetStoragePolicyIdFromPlan(int planId)
        {
            int id;
            return int.TryParse(WebDbStore.Value("planProp", "value", "planId", planId, "name", "Storage Policy Id"), out id) ? id : 0;
        }

        public int GetDataDataClassificationPlanEntityExtractionPolicy(int planId)
        {
            int id;
            return int.TryParse(WebDbStore.Value("planProp", "value", "planId", planId, "name", "Entity Extraction Policy Id"), out id) ? id : 0;
        }

        public int GetExactSearchFlagFromDCPlanId(int planId, int subclientId)
        {
            int flag;
            return int.TryParse(WebDbStore.Value("planProp", "value", "planId", planId, "name", "Exact Search"), out flag) ? flag : 0;
        }

        /// <summary>0 and no message when the user may operate on the cloud (its owner, or a user with a permission on its index-server client); else an error code and message.</summary>
        public Tuple<int, string> CheckUserPermissionOnCloud(int userId, int cloudId, int indexServerClientId, object opType)
        {
            Dictionary<string, string> c = Cloud(cloudId);
            if (c == null && indexServerClientId == 0)
                return Tuple.Create(9301, "No index server cloud " + cloudId);
            int clientId = indexServerClientId > 0 ? indexServerClientId : WebDbStore.Int(c, "pseudoClientId");
            return new dmSecurity().CheckPermissionOnEntity(userId, 1, 3, clientId) ? Tuple.Create(0, string.Empty) : Tuple.Create(5, "No permission on the index server of cloud " + cloudId);
        }

        public DataTable GetAllIndexServerInstances(int clientId)
        {
            return dmFastServer.ServersTable(WebDbStore.Select("indexServer", "clientId", clientId));
        }

        public List<InternalZKInfoResp> GetZookeeperServersInfo(int userId, int zkCloudClientId, int cloudId)
        {
            // The servers of the HAC cluster whose pseudo client is given, else of the cloud.
            int zkCloudId = zkCloudClientId > 0 ? WebDbStore.IntValue("cloud", "cloudId", "pseudoClientId", zkCloudClientId) : cloudId;
            return WebDbStore.Select("zkServer", "cloudId", zkCloudId).Select(z => new InternalZKInfoResp { ZKNodeServerHostName = WebDbStore.Str(z, "hostName"), ZKNodeListenerPort = WebDbStore.Int(z, "port") }).ToList();
        }

        /// <summary>The collections of the cloud (all clouds when 0) matching the non-empty source types, datasource and property of its data source, named as the engine holds them.</summary>
        public List<InternalCloudCollectionInfo> GetCollectionInfoByProperties(int cloudId, string sourceType = null, string subSourceType = null, int datasourceId = 0, string propertyName = null, string propertyValue = null,
            string dataSourceName = null, string collectionName = null, int includeDeleted = 0, int includeAll = 0)
        {
            return WebDbStore.Select("collection").Where(c => (cloudId == 0 || WebDbStore.Int(c, "cloudId") == cloudId)
                && (sourceType == null || string.Equals(WebDbStore.Str(c, "sourceType"), sourceType, StringComparison.OrdinalIgnoreCase))
                && (subSourceType == null || string.Equals(WebDbStore.Str(c, "subSourceType"), subSourceType, StringComparison.OrdinalIgnoreCase))
                && (datasourceId == 0 || WebDbStore.Int(c, "datasourceId") == datasourceId) && (collectionName == null || WebDbStore.Str(c, "coreName") == collectionName)
                && (propertyName == null || WebDbStore.Find("datasourceProp", "datasourceId", WebDbStore.Str(c, "datasourceId"), "name", propertyName, "value", propertyValue) != null))
                .Select(c => new InternalCloudCollectionInfo
                {
                    CloudId = WebDbStore.Int(c, "cloudId"), ClientId = WebDbStore.Int(c, "clientId"), DataSourceId = WebDbStore.Int(c, "datasourceId"), CollectionName = WebDbStore.Str(c, "actualCoreName") ?? WebDbStore.Str(c, "coreName"),
                    SourceType = Parse<DM2ContentIndexingMsg.CloudSourceType>(WebDbStore.Str(c, "sourceType")), SubsourceType = Parse<DM2ContentIndexingMsg.CloudSubSourceType>(WebDbStore.Str(c, "subSourceType"))
                }).ToList();
        }

        /// <summary>Adds the cloud (next cloud id), updates it, or deletes it with its nodes, as the cloud info's operation says; its nodes are added or removed with it.</summary>
        public InternalCloudInfoResp PerformCloudOperation(int userId, AppMsg.CloudInfo cloudInfo)
        {
            CvEntitiesMsg.SearchCloudEntity entity = cloudInfo.cloudInfoEntity;
            int cloudId = entity.cloudId > 0 ? entity.cloudId : GetCloudIdFromCloudName(entity.cloudName);
            if (cloudInfo.opType == CommonMsg.OperationType.DELETE || cloudInfo.opType == CommonMsg.OperationType.REMOVE)
            {
                WebDbStore.Delete("indexServer", "cloudId", cloudId);
                WebDbStore.Delete("cloud", "cloudId", cloudId);
                return new InternalCloudInfoResp { CloudId = cloudId, CloudName = entity.cloudName, CloudDisplayName = entity.cloudDisplayName };
            }
            if (cloudId == 0)
            {
                if (cloudInfo.opType != CommonMsg.OperationType.ADD && cloudInfo.opType != CommonMsg.OperationType.CREATE)
                    return new InternalCloudInfoResp { ErrorCode = 9301, ErrorStr = "No index server cloud " + entity.cloudName };
                cloudId = WebDbStore.NewId("cloud", "cloudId");
                WebDbStore.Insert("cloud", "cloudId", cloudId, "ownerId", userId, "status", AppMsg.OperationStatus.e_OperationStatus_Success.ToString(), "serverType", (int)cloudInfo.type);
            }
            WebDbStore.Update("cloud", new object[] { "cloudId", cloudId }, "name", entity.cloudName ?? WebDbStore.Value("cloud", "name", "cloudId", cloudId),
                "displayName", entity.cloudDisplayName ?? WebDbStore.Value("cloud", "displayName", "cloudId", cloudId),
                "pseudoClientId", cloudInfo.indexServerClient != null && cloudInfo.indexServerClient.clientId > 0 ? cloudInfo.indexServerClient.clientId
                    : WebDbStore.IntValue("cloud", "pseudoClientId", "cloudId", cloudId) > 0 ? WebDbStore.IntValue("cloud", "pseudoClientId", "cloudId", cloudId) : WebDbStore.IntValue("client", "id", "name", string.IsNullOrEmpty(entity.cloudDisplayName) ? entity.cloudName : entity.cloudDisplayName));
            foreach (AppMsg.CloudNodeInfo node in cloudInfo.cloudNodes ?? new List<AppMsg.CloudNodeInfo>())
            {
                int clientId = node.nodeClientEntity == null ? 0 : node.nodeClientEntity.clientId;
                if (node.opType == CommonMsg.OperationType.DELETE || node.opType == CommonMsg.OperationType.REMOVE)
                    WebDbStore.Delete("indexServer", "cloudId", cloudId, "clientId", clientId);
                else
                {
                    // A HAC cluster's node keeps its coordination ports (zkServer rows); its servers are reached at the listener port.
                    string Meta(string name) => node.nodeMetaInfos?.FirstOrDefault(m => m.name == name)?.value;
                    if (cloudInfo.type == AppMsg.CloudServerType.CV_SERVERTYPE_HAC_CLUSTER)
                        WebDbStore.Upsert("zkServer", new object[] { "cloudId", cloudId, "clientId", clientId }, "hostName", WebDbStore.Value("client", "hostName", "id", clientId), "port", Meta("zkListenerPort"),
                            "zkDataPort", Meta("zkDataPort"), "zkElectionPort", Meta("zkElectionPort"), "zkListenerPort", Meta("zkListenerPort"));
                    // A node brought up at a port (PORTNO, sent to it as analyticsPort) listens there from now on.
                    if (Meta("PORTNO") != null)
                        WebDbStore.Update("client", new object[] { "id", clientId }, "port", Meta("PORTNO"));
                    WebDbStore.Upsert("indexServer", new object[] { "cloudId", cloudId, "clientId", clientId }, "clientName", node.nodeClientEntity?.clientName,
                        "hostName", WebDbStore.Value("client", "hostName", "id", clientId), "port", WebDbStore.Value("client", "port", "id", clientId), "url", NodeUrl(clientId), "engineName", entity.cloudName, "status", node.status.ToString());
                }
            }
            return GetSolrCloudInfo(cloudId);
        }

        /// <summary>Adds or removes the operation's nodes of the cloud; a node it is to (re)configure (sInProgress) it brings up and records configured.</summary>
        public AppMsg.GenericResp UpdateNodeOperation(int userId, AppMsg.NodeOperation nodeOperation)
        {
            if (Cloud(nodeOperation.cloudId) == null)
                return new AppMsg.GenericResp { errorCode = 9301, errorMessage = "No index server cloud " + nodeOperation.cloudId };
            foreach (AppMsg.CloudNodeInfo node in nodeOperation.nodes ?? new List<AppMsg.CloudNodeInfo>())
            {
                int clientId = node.nodeClientEntity == null ? 0 : node.nodeClientEntity.clientId;
                if (node.opType == CommonMsg.OperationType.DELETE || node.opType == CommonMsg.OperationType.REMOVE)
                    WebDbStore.Delete("indexServer", "cloudId", nodeOperation.cloudId, "clientId", clientId);
                else
                    WebDbStore.Upsert("indexServer", new object[] { "cloudId", nodeOperation.cloudId, "clientId", clientId }, "clientName", node.nodeClientEntity?.clientName,
                        "hostName", WebDbStore.Value("client", "hostName", "id", clientId), "port", WebDbStore.Value("client", "port", "id", clientId), "url", NodeUrl(clientId), "engineName", WebDbStore.Value("cloud", "name", "cloudId", nodeOperation.cloudId), "status", (node.status == AppMsg.OperationStatus.sInProgress ? AppMsg.OperationStatus.e_OperationStatus_Success : node.status).ToString());
            }
            return new AppMsg.GenericResp { errorCode = 0, errorMessage = string.Empty };
        }

        /// <summary>Adds, updates or removes the operation's roles of the cloud (cloudRole rows).</summary>
        public AppMsg.GenericResp UpdateRoleOperation(int userId, AppMsg.RoleOperation roleOperation)
        {
            if (Cloud(roleOperation.cloudId) == null)
                return new AppMsg.GenericResp { errorCode = 9301, errorMessage = "No index server cloud " + roleOperation.cloudId };
            foreach (AppMsg.RoleBasedInfo role in roleOperation.roles ?? new List<AppMsg.RoleBasedInfo>())
            {
                if (role.operationType == CommonMsg.OperationType.DELETE || role.operationType == CommonMsg.OperationType.REMOVE)
                    WebDbStore.Delete("cloudRole", "cloudId", roleOperation.cloudId, "roleId", role.roleId);
                else
                    WebDbStore.Upsert("cloudRole", new object[] { "cloudId", roleOperation.cloudId, "roleId", role.roleId }, "roleName", role.roleName, "status", role.status.ToString());
            }
            return new AppMsg.GenericResp { errorCode = 0, errorMessage = string.Empty };
        }

        private static AppMsg.GenericResp Result(string error)
        {
            return new AppMsg.GenericResp { errorCode = error == null ? 0 : 9302, errorMessage = error ?? string.Empty };
        }

        /// <summary>A new cloud's name must be free; any other operation needs an existing cloud the user may operate on.</summary>
        public AppMsg.GenericResp ValidateIndexServer(int userId, AppMsg.CloudInfo cloudInfo, AppMsg.CloudServerType serverType)
        {
            CvEntitiesMsg.SearchCloudEntity entity = cloudInfo.cloudInfoEntity;
            if (cloudInfo.opType == CommonMsg.OperationType.ADD || cloudInfo.opType == CommonMsg.OperationType.CREATE)
                return Result(GetCloudIdFromCloudName(entity.cloudName) > 0 ? "Index server " + entity.cloudName + " exists" : null);
            int cloudId = entity.cloudId > 0 ? entity.cloudId : GetCloudIdFromCloudName(entity.cloudName);
            return Result(Cloud(cloudId) == null ? "No index server cloud " + entity.cloudName : CheckUserPermissionOnCloud(userId, cloudId, 0, cloudInfo.opType).Item1 > 0 ? "No permission on index server " + entity.cloudName : null);
        }

        /// <summary>Each node added must be a known client that is not a node of another cloud (but its HAC cluster); the cloud must exist unless it is being created.</summary>
        public AppMsg.GenericResp ValidateIndexServerNode(int userId, AppMsg.NodeOperation nodeOperation, AppMsg.CloudServerType serverType, bool isCreate, int poolCloudId)
        {
            if (!isCreate && Cloud(nodeOperation.cloudId) == null)
                return Result("No index server cloud " + nodeOperation.cloudId);
            foreach (AppMsg.CloudNodeInfo node in (nodeOperation.nodes ?? new List<AppMsg.CloudNodeInfo>()).Where(n => n.opType != CommonMsg.OperationType.DELETE && n.opType != CommonMsg.OperationType.REMOVE))
            {
                int clientId = node.nodeClientEntity == null ? 0 : node.nodeClientEntity.clientId;
                if (WebDbStore.Find("client", "id", clientId) == null)
                    return Result("No client " + clientId);
                // the pool is named by its cloud or, as the index server's create names it, by its pseudo client
                if (WebDbStore.Select("indexServer", "clientId", clientId).Any(s => WebDbStore.Int(s, "cloudId") != nodeOperation.cloudId && WebDbStore.Int(s, "cloudId") != poolCloudId
                    && WebDbStore.IntValue("cloud", "pseudoClientId", "cloudId", WebDbStore.Int(s, "cloudId")) != poolCloudId
                    && WebDbStore.IntValue("cloud", "serverType", "cloudId", WebDbStore.Int(s, "cloudId")) != (int)AppMsg.CloudServerType.CV_SERVERTYPE_HAC_CLUSTER))
                    return Result("Client " + clientId + " is a node of another index server");
            }
            return Result(null);
        }

        public AppMsg.GenericResp ValidateIndexServerRole(int userId, AppMsg.RoleOperation roleOperation, bool isCreate)
        {
            return Result(!isCreate && Cloud(roleOperation.cloudId) == null ? "No index server cloud " + roleOperation.cloudId : null);
        }

        /// <summary>The cloud's properties (cloudProp rows), all or those named.</summary>
        public List<AppMsg.NameValueMap> GetCloudProps(int cloudId, List<string> names)
        {
            return WebDbStore.Select("cloudProp", "cloudId", cloudId).Where(p => names == null || names.Contains(WebDbStore.Str(p, "name")))
                .Select(p => new AppMsg.NameValueMap { name = WebDbStore.Str(p, "name"), value = WebDbStore.Str(p, "value") }).ToList();
        }

        /// <summary>Each subclient with its datasource (by the datasource's subclientid property) and the index server of that datasource's cloud.</summary>
        public DM2ContentIndexingMsg.DataSourceDetailsInfoList GetDataSourceDetailsBySubclientId()
        {
            List<DM2ContentIndexingMsg.DataSourceDetailsInfo> list = new List<DM2ContentIndexingMsg.DataSourceDetailsInfo>();
            foreach (Dictionary<string, string> p in WebDbStore.Select("datasourceProp", "name", "subclientid"))
            {
                Dictionary<string, string> ds = WebDbStore.Find("datasource", "ci_id", WebDbStore.Str(p, "datasourceId"));
                Dictionary<string, string> server = WebDbStore.Find("indexServer", "cloudId", WebDbStore.Str(ds, "cloud_id"));
                if (ds == null || server == null)
                    continue;
                list.Add(new DM2ContentIndexingMsg.DataSourceDetailsInfo
                {
                    AppId = WebDbStore.Int(p, "value"), dataSourceId = WebDbStore.Int(ds, "ci_id"), datasourceName = WebDbStore.Str(ds, "ci_name"), cloudID = WebDbStore.Int(ds, "cloud_id"),
                    cIServerURL = WebDbStore.Str(server, "url"), clientId = WebDbStore.Int(server, "clientId"), clientName = WebDbStore.Str(server, "clientName"), hostName = WebDbStore.Str(server, "hostName"),
                    basePort = WebDbStore.Int(server, "port"), engineName = WebDbStore.Str(server, "engineName"), indexServerClientId = WebDbStore.Int(server, "clientId"),
                    internalCloudName = WebDbStore.Value("cloud", "name", "cloudId", WebDbStore.Str(ds, "cloud_id"))
                });
            }
            return new DM2ContentIndexingMsg.DataSourceDetailsInfoList { listofDataSourceDetailsInfo = list, islistofDataSourceDetailsInfoSet = true };
        }

        /// <summary>Keeps the latest statistics of the index-server nodes' shards (indexServerStats rows, one per run).</summary>
        public static DM2ContentIndexingMsg.Error SaveIndexServerStats(DM2ContentIndexingMsg.IndexServerNodeShards stats)
        {
            WebDbStore.Insert("indexServerStats", "time", DateTimeOffset.UtcNow.ToUnixTimeSeconds(), "xml", WebDbStore.ToXml(stats));
            return new DM2ContentIndexingMsg.Error { errorCode = 0, errLogMessage = string.Empty };
        }

        /// <summary>Keeps the latest metering data of the cloud datasources' shards (searchServerDataStats rows, one per run).</summary>
        public static DM2ContentIndexingMsg.Error UpdateSearchServerDataStats(DM2ContentIndexingMsg.SearchServerNodeShardProp stats)
        {
            WebDbStore.Insert("searchServerDataStats", "time", DateTimeOffset.UtcNow.ToUnixTimeSeconds(), "xml", WebDbStore.ToXml(stats));
            return new DM2ContentIndexingMsg.Error { errorCode = 0, errLogMessage = string.Empty };
        }

        /// <summary>The ZooKeeper cloud of the client's index-server cloud (its cloud row's zkCloudId): that cloud's pseudo client and state, or not configured when there is none.</summary>
        public void GetZKCloudStatus(int clientId, ref int zkClientId, ref int zkCloudId, ref AppMsg.OperationStatus zkCloudStatus)
        {
            Dictionary<string, string> zk = Cloud(WebDbStore.Int(Cloud(WebDbStore.IntValue("indexServer", "cloudId", "clientId", clientId)), "zkCloudId"));
            if (zk == null)
            {
                zkCloudStatus = AppMsg.OperationStatus.CV_CLOUD_NOT_CONFIGURED;
                return;
            }
            zkCloudId = WebDbStore.Int(zk, "cloudId");
            zkClientId = WebDbStore.Int(zk, "pseudoClientId");
            zkCloudStatus = Parse<AppMsg.OperationStatus>(WebDbStore.Str(zk, "status"));
        }

        /// <summary>The ZooKeeper ports of the client (zkServer rows: clientId, zkDataPort, zkElectionPort, zkListenerPort) as the node properties of a cloud info.</summary>
        public AppMsg.CloudInfo GetHACPorts(int clientId)
        {
            Dictionary<string, string> zk = WebDbStore.Find("zkServer", "clientId", clientId);
            return zk == null ? null : new AppMsg.CloudInfo
            {
                cloudNodes = new List<AppMsg.CloudNodeInfo>
                {
                    new AppMsg.CloudNodeInfo
                    {
                        nodeMetaInfos = new[] { "zkDataPort", "zkElectionPort", "zkListenerPort" }.Where(k => WebDbStore.Str(zk, k) != null)
                            .Select(k => new AppMsg.NameValueMap { name = k, value = WebDbStore.Str(zk, k) }).ToList()
                    }
                }
            };
        }

        /// <summary>The access nodes for datasources of the type on the index server; the response message carries no fields here, so only its presence answers (null when the user may not use that index server).</summary>
        public AppMsg.GenericEntityResp GetSEAccessNodes(int userId, int indexServerClientId, string datasourceType, int crawlType)
        {
            return new dmSecurity().CheckPermissionOnEntity(userId, 1, 3, indexServerClientId) ? new AppMsg.GenericEntityResp() : null;
        }

        /// <summary>The clients of the user's clouds of the server type (only those not yet configured unless asked); null where there is none.</summary>
        public AppMsg.GetClientPropertiesResponse GetCloudClients(int userId, AppMsg.CloudServerType serverType, bool includeConfigured)
        {
            bool any = WebDbStore.Select("cloud", "serverType", (int)serverType).Any(c => (includeConfigured || WebDbStore.Int(c, "pseudoClientId") == 0)
                && new dmSecurity().CheckPermissionOnEntity(userId, 1, CvEntitiesMsg.EntityType.CLIENT, WebDbStore.Int(c, "pseudoClientId")));
            return any ? new AppMsg.GetClientPropertiesResponse() : null;
        }

        /// <summary>The analytics roles (roleMaster rows: roleId, roleName, roleVersion, hidden), hidden ones only where asked.</summary>
        public AppMsg.AnalyticsRolesInfo GetRoleMasterInfo(bool includeHidden)
        {
            return new AppMsg.AnalyticsRolesInfo
            {
                rolesInfo = WebDbStore.Select("roleMaster").Where(r => includeHidden || WebDbStore.Int(r, "hidden") == 0)
                    .Select(r => new AppMsg.AnalyticsRoleInfo { roleId = WebDbStore.Int(r, "roleId"), roleName = WebDbStore.Str(r, "roleName"), roleVersion = WebDbStore.Str(r, "roleVersion") }).ToList()
            };
        }

        /// <summary>One entry per node of the cloud (of every cloud when 0), with the cloud's and the node's details; the legacy engines are not analytics engines.</summary>
        public AppMsg.AnalyticsNodesInfo GetAnalyticsEngineFlatNodeInfos(int cloudId)
        {
            return new AppMsg.AnalyticsNodesInfo
            {
                nodesInfo = WebDbStore.Select("indexServer").Where(n => (cloudId == 0 || WebDbStore.Int(n, "cloudId") == cloudId) && !dmFastServer.IsLegacy(n)).Select(n =>
                {
                    int id = WebDbStore.Int(n, "cloudId");
                    Dictionary<string, string> cloud = Cloud(id);
                    return new AppMsg.AnalyticsNodeInfo
                    {
                        cloudID = id, engineName = WebDbStore.Str(n, "engineName") ?? WebDbStore.Str(cloud, "name"), serverType = (AppMsg.CloudServerType)WebDbStore.Int(cloud, "serverType"),
                        indexServerClientId = WebDbStore.Int(cloud, "pseudoClientId"), internalCloudName = WebDbStore.Str(cloud, "name"), indexSrvPoolClientId = WebDbStore.Int(cloud, "poolClientId"),
                        cloudStatus = WebDbStore.Str(cloud, "status") == null ? AppMsg.OperationStatus.COMPLETED : Parse<AppMsg.OperationStatus>(WebDbStore.Str(cloud, "status")),
                        nodeStatus = WebDbStore.Str(n, "status") == null ? AppMsg.OperationStatus.COMPLETED : Parse<AppMsg.OperationStatus>(WebDbStore.Str(n, "status")),
                        rolesInfo = GetSolrCloudRoleInfos(id),
                        cIServerURL = WebDbStore.Str(n, "url"), clientId = WebDbStore.Int(n, "clientId"), clientName = WebDbStore.Str(n, "clientName"), basePort = WebDbStore.Int(n, "port"),
                        hostName = WebDbStore.Str(n, "hostName"), clientMangledName = WebDbStore.Str(n, "clientName")
                    };
                }).ToList()
            };
        }
    }
}
