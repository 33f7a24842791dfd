/*
 * Creates, extends and configures analytics and index server clouds for a client, and picks the
 * user that cloud calls act as. CreateLegacyCloudV2 validates its input and looks up the cloud
 * already bound to the client. It then either reconfigures that cloud and adds the requested role,
 * or builds a complete new cloud description with one node and one role. IndexServerConfigure
 * derives a port from the client's instance name and either hands off to CreateLegacyCloudV2 or
 * walks the index server, pool and ZooKeeper/HAC chain, creating each missing piece. Both
 * configure methods run under the same named mutex, and CustomException failures become error
 * responses through AddCloudErrorResp.
 */
using CommonMsg;
using com.pelvevel.biz.common;
using com.pelvevel.biz.indexing.role;
using com.pelvevel.biz.legacy;
using DM2WebDB;
using DM2WebDB.CommServ;
using DM2WebDB.Utils;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebLib.utils;
using Newtonsoft.Json;
using static com.pelvevel.biz.cloud.SolrCloudConfiguration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using AnalyticsEngineType = AppMsg.AnalyticsEngineType;

namespace com.pelvevel.biz.cloud
{
    /// <summary>
    /// Holds only constants and no instance fields, so the two instance methods behave the same on
    /// any instance.
    /// </summary>
    public class CloudUtils
    {
        /// <summary>
        /// Same text as the literal mutex name used in CreateLegacyCloudV2 and
        /// IndexServerConfigure, so both serialize on one lock.
        /// </summary>
        private const string _NamedEventKey = "LegacyCloudConfigurationMutex";
        private const string CV_GALAXY_INSTANCE_NAME = "Galaxy Instance name";
        private const string CV_GALAXY_DEFAULT_INSTANCE = "Instance001";
        /// <summary>
        /// Matches the default port parameter (0x4e20 = 20000) used by CreateLegacyCloudV2 and
        /// IndexServerConfigure.
        /// </summary>
        private const string CV_INDEX_SERVER_DEFAULT_PORT = "20000";
        private const int N_WIN_PACKAGE_MEDIAAGENT_ANALYTICS = 0x37;
        private const int N_UNIX_PACKAGES_ANALYTICS = 0x51a;

        /// <summary>
        /// Serves as a guard: it either returns true or throws a CustomException built from the
        /// error code and message that CheckUserPermissionOnCloud reports when Item1 is above zero.
        /// </summary>
        public static bool DoCheckCloudPermission(int cloudId, int userId, int indexServerClientId = 0, OperationType opType = OperationType.QUERY)
        {
            Tuple<int, string> tuple = new dmCloud().CheckUserPermissionOnCloud(userId, cloudId, indexServerClientId, opType);
            if (tuple.Item1 > 0)
            {
                throw new CustomException(tuple.Item1, tuple.Item2);
            }
            return true;
        }

        /// <summary>
        /// Returns only the generic response, so callers of this wrapper lose the cloudId and
        /// pseudoClientId that the V2 call fills in. The defaults are 4096 for memory and 20000 for
        /// the port.
        /// </summary>
        public static AppMsg.GenericResp CreateLegacyCloud(int userId = 0, string userGUID = "", int clientID = 0, int roleId = 0, string indexPath = "", int memory = 0x1000, int portNo = 0x4e20)
        {
            return CreateLegacyCloudV2(userId, userGUID, clientID, roleId, indexPath, memory, portNo).genericResp;
        }

        /// <summary>
        /// Binds a client to an analytics cloud. There are three outcomes: reuse an existing cloud
        /// (reconfigured if needed) that already has the role; add the role, disabled, to an
        /// existing cloud; or create a new cloud whose node and role start disabled.
        /// </summary>
        public static AppMsg.CloudOperationResp CreateLegacyCloudV2(int userId = 0, string userGUID = "", int clientID = 0, int roleId = 0, string indexPath = "", int memory = 0x1000, int portNo = 0x4e20)
        {
            string cName = "CloudUtils::CreateLegacyCloudV2";
            // Starts as success so that an existing, configured cloud that already has the role
            // returns errorCode 0 together with its ids.
            AppMsg.CloudOperationResp resp = new AppMsg.CloudOperationResp
            {
                genericResp = new AppMsg.GenericResp {
                    errorCode = 0
                }
            };
            GlobalInitializer.getLogger().DebugLvl(cName, 2L, "Received inputs from client. Client ID:[{0}], Index Path:[{1}], Role Type:[{2}], User Id:[{3}], Memory:[{4}], PortNo:[{5}]", new object[] { clientID, indexPath, roleId, userId, memory, portNo });
            try
            {
                // The lock is held across the lookup and the creation, so two concurrent requests
                // for the same client cannot both see no cloud and both create one.
                using (new ManagedLogging.MutexLock("LegacyCloudConfigurationMutex"))
                {
                    if (roleId == 0)
                    {
                        throw new CustomException(0x31cf, $"Invalid RoleId [{roleId}]");
                    }
                    // A user must be given either by id or by GUID. The GUID is consulted only
                    // when userId is 0, and it must resolve to a non-zero id.
                    if ((userId == 0) && string.IsNullOrEmpty(userGUID))
                    {
                        throw new CustomException(0x3ee, $"Invalid UserId [{roleId}]");
                    }
                    if ((userId == 0) && !string.IsNullOrEmpty(userGUID))
                    {
                        userId = dmSecurity.getUserIdFromUserGuid(userGUID);
                        if (userId == 0)
                        {
                            throw new CustomException(0x3ee, $"Invalid UserId [{roleId}]");
                        }
                    }
                    if (clientID == 0)
                    {
                        throw new CustomException(0x31c6, $"Invalid node clientId [{clientID}]");
                    }
                    // An empty path is replaced by the client's default analytics index path, and
                    // that path later becomes the data directory of a new cloud.
                    if (string.IsNullOrEmpty(indexPath))
                    {
                        indexPath = new dmFastServer().GetDefaultAnalyticsIndexPath(clientID, "");
                    }
                    bool createCloud = true;
                    bool addRole = false;
                    int cloudId = 0;
                    // When no cloud is found, the engine info is refreshed once and the lookup
                    // repeated, to pick up a cloud that another process may have just created for
                    // this client.
                    HashSet<int> cloudIdByClientId = AnalyticsEngineImpl.GetCloudIdByClientId(clientID);
                    if ((cloudIdByClientId == null) || (cloudIdByClientId.Count == 0))
                    {
                        AnalyticsEngineImpl.EAnalyticsRemoveCaller caller = AnalyticsEngineImpl.EAnalyticsRemoveCaller.STANDALONE_CONFIGRATION;
                        // Maps the role to the caller tag passed to the refresh. Role 4, 8 or 0x11
                        // gets its own tag, and every other role keeps STANDALONE_CONFIGRATION.
                        switch (roleId)
                        {
                            case 4:
                                caller = AnalyticsEngineImpl.EAnalyticsRemoveCaller.DOWNLOAD_CENTER_CONFIGURATION;
                                break;

                            case 8:
                                caller = AnalyticsEngineImpl.EAnalyticsRemoveCaller.REVIEWSET;
                                break;

                            case 0x11:
                                caller = AnalyticsEngineImpl.EAnalyticsRemoveCaller.VIRTUAL_MACHINE_CONFIGURATION;
                                break;

                            default:
                                break;
                        }
                        AnalyticsEngineImpl.RefreshEngineInfo(caller, "Checking if any other concurrent process performed cloud operation for specified client");
                        cloudIdByClientId = AnalyticsEngineImpl.GetCloudIdByClientId(clientID);
                    }
                    // With several cloud ids the first one from the HashSet is used, and a HashSet
                    // defines no order, so the choice is not predictable.
                    if ((cloudIdByClientId != null) && (cloudIdByClientId.Count > 0))
                    {
                        cloudId = Enumerable.First<int>(cloudIdByClientId);
                        resp.cloudId = cloudId;
                        resp.pseudoClientId = AnalyticsEngineImpl.GetIndexServerClientIdByCloudId(cloudId);
                    }
                    // Existing-cloud branch: creation is ruled out, and the remaining work is
                    // reconfiguration and, possibly, adding the role.
                    if (cloudId > 0)
                    {
                        createCloud = false;
                        // A client already in Solr Cloud mode is rejected outright rather than
                        // extended.
                        if (AnalyticsEngineImpl.IsCloudMode(cloudId))
                        {
                            throw new CustomException(0x31a7, "Current client is already part of Solr Cloud. CloudId " + cloudId);
                        }
                        // Reconfigures when the status is not CONFIGURED or the server list is
                        // empty. A null server list makes the ?. comparison false, so a null list
                        // alone does not trigger it.
                        if ((AnalyticsEngineImpl.GetCloudStatus(cloudId) != AppMsg.OperationStatus.CONFIGURED) || (AnalyticsEngineImpl.GetServers(cloudId)?.Count == 0))
                        {
                            AppMsg.CloudInfo cloudInfo = new AppMsg.CloudInfo {
                                cloudInfoEntity = new CvEntitiesMsg.SearchCloudEntity {
                                    cloudId = cloudId
                                },
                                type = AppMsg.CloudServerType.EXTERNAL
                            };
                            ICloudConfiguration instance = CloudConfigurationFactory.GetInstance(cloudInfo);
                            if (DoAddLegacyImpersonate(roleId))
                            {
                                instance.OverrideDefaultAuthModule(new LegacyCloudImpersonate(userId, cloudId));
                            }
                            resp.genericResp = instance.ReconfigureCloud(userId, cloudInfo);
                            // A reconfigure error is rethrown so that the catch below turns it
                            // into the returned error response.
                            if ((resp?.genericResp?.errorCode ?? 0) > 0)
                            {
                                throw new CustomException(resp.genericResp.errorCode, resp.genericResp.errorMessage);
                            }
                        }
                        // The role id must be a defined RoleInfo value. This is checked only for
                        // existing clouds; the new-cloud branch passes roleId on unchecked.
                        if (Enum.IsDefined(typeof(RoleCreationMap.RoleInfo), roleId))
                        {
                            RoleCreationMap.RoleInfo roleInfo = (RoleCreationMap.RoleInfo) roleId;
                            // A null server list for the role's type name is taken to mean that
                            // the cloud lacks the role, so it is added below.
                            if (AnalyticsEngineImpl.GetServers(roleInfo.GetCustomAttributes<RoleCreationMap.RoleInfoAttr>().RoleTypeName, cloudId) == null)
                            {
                                addRole = true;
                                LogUtil.getLogger().DebugLvl(cName, 2L, "Current cloud {0} for clientId {1} doesnt have input role {2}, it will be added", new object[] { cloudId, clientID, roleInfo.GetCustomAttributes<RoleCreationMap.RoleInfoAttr>().RoleTypeName });
                            }
                            else
                            {
                                LogUtil.getLogger().DebugLvl(cName, 2L, "Current cloud {0} for clientId {1} already have role {2}", new object[] { cloudId, clientID, roleInfo.GetCustomAttributes<RoleCreationMap.RoleInfoAttr>().RoleTypeName });
                            }
                        }
                        else
                        {
                            throw new CustomException(0x31cf, $"RoleId {roleId} is invalid");
                        }
                    }
                    // addRole can only be true when cloudId > 0, which already cleared
                    // createCloud, so at most one branch runs. If the cloud exists and has the
                    // role, neither runs and resp keeps its earlier value.
                    if (addRole)
                    {
                        // The role is added with ISENABLED false, the same as in the new-cloud
                        // branch.
                        AppMsg.RoleOperation cloudOP = new AppMsg.RoleOperation {
                            cloudId = cloudId,
                            roles = new List<AppMsg.RoleBasedInfo> {
                                new AppMsg.RoleBasedInfo {
                                    operationType = OperationType.ADD,
                                    roleId = roleId,
                                    roleMetaInfos = new List<AppMsg.NameValueMap> { new AppMsg.NameValueMap { name = "ISENABLED", value = "false" } }
                                }
                            }
                        };
                        ICloudConfiguration roleConfiguration = CloudConfigurationFactory.GetInstance(cloudOP);
                        if (DoAddLegacyImpersonate(roleId))
                        {
                            roleConfiguration.OverrideDefaultAuthModule(new LegacyCloudImpersonate(userId, cloudId));
                        }
                        // The UpdateRoles result is returned as is without throwing, while cloudId
                        // and pseudoClientId keep the values set above.
                        resp.genericResp = roleConfiguration.UpdateRoles(userId, cloudOP);
                    }
                    else if (createCloud)
                    {
                        // The cloud name and display name are derived from the client name, for
                        // example client "node1" gives "node1_AnalyticsServer".
                        string clientName = new dmClient().GetClientName(clientID);
                        AppMsg.CloudInfo newCloudInfo = new AppMsg.CloudInfo {
                            type = AppMsg.CloudServerType.EXTERNAL,
                            opType = OperationType.ADD,
                            cloudInfoEntity = new CvEntitiesMsg.SearchCloudEntity {
                                cloudName = clientName + "_AnalyticsServer",
                                cloudDisplayName = clientName + "_AnalyticsServer"
                            },
                            cloudMetaInfos = new List<AppMsg.NameValueMap>()
                        };
                        // indexPath is stored twice under the same property name: here as
                        // cloud-level meta info and again at 223 as node-level meta info.
                        AppMsg.NameValueMap cloudDataDirMap = new AppMsg.NameValueMap {
                            name = NodeProperty.NodeName.DATA_DIRECTORY.GetCustomAttributes<NodeProperty.NodePropertyAttribute>().ClientName,
                            value = indexPath
                        };
                        newCloudInfo.cloudMetaInfos.Add(cloudDataDirMap);
                        newCloudInfo.cloudNodes = new List<AppMsg.CloudNodeInfo>();
                        AppMsg.CloudNodeInfo nodeInfo = new AppMsg.CloudNodeInfo {
                            opType = OperationType.ADD,
                            nodeClientEntity = new CvEntitiesMsg.ClientEntity {
                                clientId = clientID
                            },
                            nodeMetaInfos = new List<AppMsg.NameValueMap>()
                        };
                        AppMsg.NameValueMap enabledMap = new AppMsg.NameValueMap {
                            name = "ISENABLED",
                            value = "false"
                        };
                        nodeInfo.nodeMetaInfos.Add(enabledMap);
                        new NodeProperty();
                        // Memory and port are stored as decimal strings, for example the defaults
                        // become "4096" and "20000".
                        AppMsg.NameValueMap memoryMap = new AppMsg.NameValueMap {
                            name = NodeProperty.NodeName.JVM_MAX_MEMORY.GetCustomAttributes<NodeProperty.NodePropertyAttribute>().ClientName,
                            value = memory.ToString()
                        };
                        nodeInfo.nodeMetaInfos.Add(memoryMap);
                        AppMsg.NameValueMap portMap = new AppMsg.NameValueMap {
                            name = NodeProperty.NodeName.START_PORT.GetCustomAttributes<NodeProperty.NodePropertyAttribute>().ClientName,
                            value = portNo.ToString()
                        };
                        nodeInfo.nodeMetaInfos.Add(portMap);
                        AppMsg.NameValueMap nodeDataDirMap = new AppMsg.NameValueMap {
                            name = NodeProperty.NodeName.DATA_DIRECTORY.GetCustomAttributes<NodeProperty.NodePropertyAttribute>().ClientName,
                            value = indexPath
                        };
                        nodeInfo.nodeMetaInfos.Add(nodeDataDirMap);
                        newCloudInfo.cloudNodes.Add(nodeInfo);
                        newCloudInfo.solrCloudInfo = new AppMsg.SolrCloudInfo();
                        AppMsg.RoleBasedInfo roleBasedInfo = new AppMsg.RoleBasedInfo {
                            operationType = OperationType.ADD,
                            roleId = roleId,
                            roleMetaInfos = new List<AppMsg.NameValueMap>()
                        };
                        enabledMap.name = "ISENABLED";
                        enabledMap.value = "false";
                        roleBasedInfo.roleMetaInfos.Add(enabledMap);
                        newCloudInfo.solrCloudInfo.roles = new List<AppMsg.RoleBasedInfo>();
                        newCloudInfo.solrCloudInfo.roles.Add(roleBasedInfo);
                        ICloudConfiguration newCloudConfiguration = CloudConfigurationFactory.GetInstance(newCloudInfo);
                        if (DoAddLegacyImpersonate(roleId))
                        {
                            // Cloud id 0 is passed because no cloud exists yet, which makes
                            // LegacyCloudImpersonate.GetUserId fall back to the admin user.
                            newCloudConfiguration.OverrideDefaultAuthModule(new LegacyCloudImpersonate(userId, 0));
                        }
                        // resp is replaced wholesale by the creation result. A failure here is
                        // only logged and then returned unchanged, and a null result is returned
                        // as null.
                        resp = newCloudConfiguration.UpdateCloudInfo(userId, newCloudInfo, false);
                        if (((resp != null) && (resp.genericResp != null)) && (resp.genericResp.errorCode != 0))
                        {
                            GlobalInitializer.getLogger().DebugLvl(cName, 1L, "Failed to create analytics cloud. ErrCode:[{0}] ErrMsg:[{1}]", new object[] { resp.genericResp.errorCode, resp.genericResp.errorMessage });
                        }
                    }
                }
            }
            catch (CustomException exception)
            {
                // Validation and configuration errors keep their own code and message in the
                // response.
                resp = AddCloudErrorResp(common.utils.AddMsgGenericResp(exception.ErrorCode, exception.Message, cName));
            }
            catch (Exception generalException)
            {
                GlobalInitializer.getLogger().logException(cName, generalException);
                // Unexpected exceptions are logged and reported under one fixed code, with the
                // exception message embedded.
                resp = AddCloudErrorResp(common.utils.AddMsgGenericResp(0x319d, $"Failed to create analytics cloud. Exception: [{generalException.Message}]", cName));
            }
            return resp;
        }

        /// <summary>
        /// Ensures an index server exists for the client. A configured one is returned at once;
        /// otherwise the missing ZooKeeper/HAC cluster, pool and index server are created or
        /// resumed in that order, all under the legacy cloud mutex.
        /// </summary>
        public AppMsg.CloudOperationResp IndexServerConfigure(int userId, AppMsg.IndexServerInfo indexServerReq)
        {
            string cName = "CloudUtils::IndexServerConfigure";
            AppMsg.CloudOperationResp resp = new AppMsg.CloudOperationResp();
            // The defaults port 20000 and instance number 0 are overridden below when the client
            // has a non-default instance name.
            string portNo = "20000";
            int spare1 = 0;
            int cloudId = 0;
            int poolCloudId = 0;
            int zooKeeperClientId = 0;
            int portNumber = 0x4e20;
            AppMsg.OperationStatus poolCloudStatus = AppMsg.OperationStatus.NULL;
            AppMsg.OperationStatus zooKeeperCloudStatus = AppMsg.OperationStatus.NULL;
            AppMsg.OperationStatus indexServerCloudStatus = AppMsg.OperationStatus.NULL;
            IndexServerArchGroupDetails indexServerArchGroupDetails = null;
            try
            {
                IndexServerApiUtils utils = new IndexServerApiUtils();
                using (new ManagedLogging.MutexLock("LegacyCloudConfigurationMutex"))
                {
                    // Returns the validated client id and fills indexServerArchGroupDetails
                    // through the ref parameter, and that object steers the branches below.
                    int clientId = utils.ValidateInput(userId, indexServerReq, ref indexServerArchGroupDetails);
                    string clientName = new dmClient().GetClientName(clientId);
                    // Only the first requested role name is used.
                    string roleName = Enumerable.ElementAt<string>(indexServerReq.roleNames, 0).ToString();
                    string clientPropertyValue = new dmClient().getClientPropertyValue(clientId, "Galaxy Instance name");
                    if (string.IsNullOrEmpty(clientPropertyValue))
                    {
                        clientPropertyValue = "Instance001";
                    }
                    // Derives the port from the last three characters of the instance name, for
                    // example "Instance002" gives spare1 = 2, portNo "20002" and portNumber 20002.
                    // A name shorter than three characters makes Substring throw, which lands in
                    // the general catch.
                    if (clientPropertyValue != "Instance001")
                    {
                        string instanceSuffix = clientPropertyValue.Substring(clientPropertyValue.Length - 3);
                        int.TryParse(instanceSuffix, out spare1);
                        portNo = "20" + instanceSuffix;
                        int.TryParse(portNo, out portNumber);
                    }
                    GlobalInitializer.getLogger().DebugLvl(cName, 1L, "Received inputs ClientId:[{0}], Client Name: [{1}], User Id:[{2}], roleName [{3}], port no [{4}]", new object[] { clientId, clientName, userId, roleName, portNo });
                    // When CV Solr cloud is enabled the legacy path is skipped entirely, and the
                    // role name is mapped to a role id for CreateLegacyCloudV2 with 4096 memory
                    // and the derived port.
                    if ((indexServerArchGroupDetails != null) && indexServerArchGroupDetails.bEnableCvSolrCloud)
                    {
                        return CreateLegacyCloudV2(userId, "", clientId, AnalyticsEngineImpl.TryGetRoleId(roleName), "", 0x1000, portNumber);
                    }
                    // Arch group details decide the state: isRoleConfigured == 1 means the index
                    // server is done; otherwise it is PARTIAL and its cloud id is kept so
                    // CreateIndexServer can resume it.
                    if ((indexServerArchGroupDetails != null) && (indexServerArchGroupDetails.indexServerClientId > 0))
                    {
                        if (indexServerArchGroupDetails.isRoleConfigured == 1)
                        {
                            resp.pseudoClientId = indexServerArchGroupDetails.indexServerClientId;
                            indexServerCloudStatus = AppMsg.OperationStatus.CONFIGURED;
                        }
                        else
                        {
                            indexServerCloudStatus = AppMsg.OperationStatus.PARTIAL;
                            cloudId = indexServerArchGroupDetails.indexServerCloudId;
                        }
                    }
                    else
                    {
                        // Without such details, an existing index server is searched for by client
                        // and role, and its status and cloud id come back through ref.
                        resp.pseudoClientId = utils.GetExistingIndexServerClientId(clientId, clientName, roleName, ref indexServerCloudStatus, ref cloudId);
                    }
                    // An already configured index server returns success with its pseudo client id
                    // and makes no further calls.
                    if ((resp.pseudoClientId > 0) && (indexServerCloudStatus == AppMsg.OperationStatus.CONFIGURED))
                    {
                        resp.genericResp = new AppMsg.GenericResp {
                            errorCode = 0
                        };
                        return resp;
                    }
                    // The ZooKeeper client is only looked up, and the HAC cluster only created,
                    // when the pool is missing or not configured.
                    int existingPoolClientId = utils.GetExistingPoolClientId(clientId, clientName, ref poolCloudStatus, ref poolCloudId);
                    if ((existingPoolClientId == 0) || (poolCloudStatus != AppMsg.OperationStatus.CONFIGURED))
                    {
                        int archGroupId = 0;
                        zooKeeperClientId = utils.GetExistingZKClientId(userId, clientId, ref archGroupId, ref zooKeeperCloudStatus);
                        if (zooKeeperCloudStatus != AppMsg.OperationStatus.CONFIGURED)
                        {
                            // The HAC cluster is created or completed for the arch group, and
                            // zooKeeperClientId is updated through ref for the pool step that
                            // follows.
                            CVGuiMsg.GenericResp hacResp = utils.CreateHACCluster(userId, archGroupId, ref zooKeeperClientId, clientId, clientName, zooKeeperCloudStatus, spare1);
                            if ((hacResp != null) && (hacResp.errorCode > 0))
                            {
                                return AddCloudErrorResp(new AppMsg.GenericResp { errorCode = hacResp.errorCode, errorMessage = hacResp.errorMessage });
                            }
                        }
                    }
                    GlobalInitializer.getLogger().DebugLvl(cName, 1L, "poolCloudStatus:[{0}], PoolCloudId: [{1}], PoolClientId: [{2}], Zookeeper ClientId:[{3}]", new object[] { poolCloudStatus, poolCloudId, existingPoolClientId, zooKeeperClientId });
                    // A pool that is not configured is created or resumed using poolCloudId, the
                    // ZooKeeper client id and the derived port.
                    if (poolCloudStatus != AppMsg.OperationStatus.CONFIGURED)
                    {
                        AppMsg.CloudOperationResp poolResp = utils.CreateIndexServerPool(userId, clientId, poolCloudId, poolCloudStatus, clientName, zooKeeperClientId, portNo, indexServerReq);
                        if (((poolResp != null) && (poolResp.genericResp != null)) && (poolResp.genericResp.errorCode != 0))
                        {
                            return AddCloudErrorResp(poolResp.genericResp);
                        }
                    }
                    // The index server is created last. cloudId is non-zero only when an earlier
                    // lookup found a partial one to resume.
                    AppMsg.CloudOperationResp indexServerResp = utils.CreateIndexServer(userId, clientId, cloudId, indexServerCloudStatus, clientName, portNo, indexServerReq);
                    if (((indexServerResp != null) && (indexServerResp.genericResp != null)) && (indexServerResp.genericResp.errorCode != 0))
                    {
                        resp = AddCloudErrorResp(indexServerResp.genericResp);
                    }
                    else
                    {
                        resp = indexServerResp;
                    }
                }
            }
            catch (CustomException exception)
            {
                resp = AddCloudErrorResp(common.utils.AddMsgGenericResp(exception.ErrorCode, exception.Message, cName));
            }
            catch (Exception generalException)
            {
                GlobalInitializer.getLogger().logException(cName, generalException);
                resp = AddCloudErrorResp(common.utils.AddMsgGenericResp(0x319d, $"Failed to create analytics cloud. Exception: [{generalException.Message}]", cName));
            }
            return resp;
        }

        /// <summary>
        /// Wraps an error in a cloud response whose cloudId and pseudoClientId stay at their
        /// default zero.
        /// </summary>
        public static AppMsg.CloudOperationResp AddCloudErrorResp(AppMsg.GenericResp genericResp)
        {
            return new AppMsg.CloudOperationResp { genericResp = genericResp };
        }

        public static bool StartService(AnalyticsEngineType serviceType)
        {
            return true;
        }

        /// <summary>
        /// Only these role ids make the configure calls run through LegacyCloudImpersonate; other
        /// roles keep the configuration's default auth module. The set is rebuilt on every call.
        /// </summary>
        private static bool DoAddLegacyImpersonate(int roleId)
        {
            return new HashSet<int> { 4, 8, 9, 0x11 }.Contains(roleId);
        }

        /// <summary>
        /// Delegates directly to dmCloud with no extra checks.
        /// </summary>
        public AppMsg.GetClientPropertiesResponse GetCloudClients(int userId, AppMsg.CloudServerType serverType, bool includeConfigured)
        {
            return new dmCloud().GetCloudClients(userId, serverType, includeConfigured);
        }
        /// <summary>
        /// Supplies the user that cloud configuration acts as: the calling user if it has QUERY
        /// permission on the cloud, otherwise the admin user. The choice is made lazily and then
        /// cached.
        /// </summary>
        public class LegacyCloudImpersonate : IImpersonateCloudUser
        {
            private int cloudId;
            private int userId;
            private int currentUserId;
            private string token;
            /// <summary>
            /// Set only when the calling user passes the permission check, so impersonation is
            /// skipped only for a user who already has access.
            /// </summary>
            private bool ignoreImpersonate;

            public LegacyCloudImpersonate(int currentUser, int inpCloudId)
            {
                this.cloudId = inpCloudId;
                this.currentUserId = currentUser;
            }

            /// <summary>
            /// Returns the cached id once resolved. If the admin lookup yields 0, nothing is cached
            /// and the next call repeats the checks.
            /// </summary>
            public int GetUserId()
            {
                if (this.userId > 0) return this.userId;

                string cName = "LegacyCloudImpersonate:GetUserId";
                bool fetchAdmin = false;

                if (this.cloudId == 0)
                {
                    LogUtil.getLogger().Error(cName, "Fetching adming user as input cloudId is 0", new object[] { });
                    fetchAdmin = true;
                }
                else if (this.currentUserId == 0)
                {
                    fetchAdmin = true;
                    LogUtil.getLogger().Error(cName, "Fetching adming user as input userId is 0 and cloudId {0}", new object[] { this.cloudId });
                }
                else if (new dmCloud().CheckUserPermissionOnCloud(this.currentUserId, this.cloudId, 0, OperationType.QUERY).Item1 > 0)
                {
                    fetchAdmin = true;
                    LogUtil.getLogger().Error(cName, "Current user [{0}] doesnt have permission on cloudId {1}, so fetching admin user", new object[] { this.currentUserId, this.cloudId });
                }
                else
                {
                    this.userId = this.currentUserId;
                    this.ignoreImpersonate = true;
                    LogUtil.getLogger().Error(cName, "Current user [{0}] have required permission for cloudId {1}", new object[] { this.currentUserId, this.cloudId });
                }

                if (fetchAdmin)
                {
                    // Writes the admin id straight into the cached userId field through ref.
                    dmSecurity.getAdminUserId(ref this.userId);
                    LogUtil.getLogger().Error(cName, "Fetched admin user [{0}] with input user {1} and cloudId {2}", new object[] { this.userId, this.currentUserId, this.cloudId });
                }

                return this.userId;
            }

            /// <summary>
            /// Calls GetUserId first so the flag is resolved before it is read.
            /// </summary>
            public bool IgnoreImpersonate()
            {
                GetUserId();
                return this.ignoreImpersonate;
            }

            /// <summary>
            /// Opens a new session with a random GUID for the resolved user on every call. The
            /// token is written into the field through ref, and whatever the field holds is
            /// returned even when creation fails.
            /// </summary>
            public string GetSessionToken()
            {
                string cName = "LegacyCloudImpersonate:GetSessionToken";
                int inpUserid = GetUserId();
                string inpUserGuid = dmSecurity.getUserGuidFromUserId(inpUserid);
                if (QSDKSessionHelper.CreateSession(Guid.NewGuid().ToString(), inpUserGuid, dmConf.getCommServClientName(), 10, ref this.token) &&
                    !string.IsNullOrWhiteSpace(this.token))
                {
                    // Logs a nine-character prefix when the token is longer than ten characters,
                    // and the whole token otherwise.
                    LogUtil.getLogger().Error(cName, "Fetched token for userid [{0}] and value starting with [{1}]", new object[] { inpUserid, this.token.Length > 10 ? this.token.Substring(0, 9) : this.token });
                }
                else
                {
                    LogUtil.getLogger().Error(cName, "Failed to fetch token for userid [{0}]", new object[] { inpUserid });
                }
                return this.token;
            }
        }
    }
}
