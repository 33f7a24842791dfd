/*
 * Builds and submits the cloud configuration requests that set up an index server on a media agent
 * client: a HAC cluster, an index server pool, and the index server cloud itself. Each request
 * goes through CloudConfigurationFactory.GetInstance(...).UpdateCloudInfo. ValidateInput resolves
 * the media agent, either given directly or found through a storage policy, and checks its
 * packages. The GetExisting* methods read back existing ids and statuses, and a status of
 * CV_CLOUD_NOT_CONFIGURED turns a request into an add rather than a modify. The pool request
 * carries the HAC cluster client id, and CreateIndexServer fails unless a pool is already recorded
 * for the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DM2WebLib.Utils;
using com.pelvevel.biz.common;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.security;
using DM2WebDB;
using DM2WebLib;

namespace com.pelvevel.biz.cloud
{

    public class IndexServerApiUtils
    {
        /// <summary>
        /// Numbers, from 0, the same six properties that IndexServerArchGroupDetails holds as
        /// fields, apart from bEnableCvSolrCloud.
        /// </summary>
        internal enum IndexServerArchGroupProp
        {
            maClientId = 0,
            indexServerClientId,
            isRoleConfigured,
            indexServerCloudId,
            errorCode,
            errorString
        }

        // The name format for Index Server pseudoclient
        private const string INDEX_SERVER_PORT_NO = "20000";
        /// <summary>
        /// Sent as the JVM_MAX_MEMORY node property, both for the index server node and for the
        /// pool node.
        /// </summary>
        private const string INDEX_SERVER_JVM_MEMORY = "4096";
        /// <summary>
        /// Appended to the client name to form the pool cloud name, so client "ma1" gives
        /// "ma1_IndexServerPool"; CreateIndexServerPool and preparePoolCloudInfoRequest both build
        /// it the same way.
        /// </summary>
        private const string INDEX_SERVER_POOL_NAME_POSTFIX = "_IndexServerPool";
        /// <summary>
        /// CreateIndexServer appends this to the client name for the index server cloud name and
        /// display name, e.g. "ma1_AnalyticsServer".
        /// </summary>
        private const string INDEX_SERVER_NAME_POSTFIX = "_AnalyticsServer";
        /// <summary>
        /// Appended to the client name to form the HAC cluster cloud name, e.g. "ma1_HACCluster".
        /// </summary>
        private const string CV_HAC_CLUSTER_NAME_POSTFIX = "_HACCluster";
        /// <summary>
        /// Appended to the client's job result directory by getZKDataDirectory before backslashes
        /// are turned into forward slashes.
        /// </summary>
        private const string CV_HAC_CLUSTER_DATA_DIR_POSTFIX = @"\ZKData";
        /// <summary>
        /// Package ids are checked in Windows/Unix pairs: a client passes when either package of
        /// the pair is installed.
        /// </summary>
        private const int N_WIN_PACKAGE_MEDIAAGENT_ANALYTICS = 55;
        private const int N_WIN_PACKAGE_HIGH_AVAILABILITY_COMPUTING = 725;
        private const int N_UNIX_PACKAGES_ANALYTICS = 1306;
        private const int N_UNIX_PACKAGE_HIGH_AVAILABILITY_COMPUTING = 1157;

        // HAC Cluster default Ports
        private const int CV_ZK_LISTENER_PORT = 8090;
        /// <summary>
        /// Default HAC ports, used only when GetHACPorts returns no value for the matching key.
        /// </summary>
        private const int CV_ZK_ELECTION_PORT = 8097;
        private const int CV_ZK_DATA_PORT = 8091;
        /// <summary>
        /// Every HAC cluster request built here has a single node, and that node is always given
        /// this server id.
        /// </summary>
        private const string CV_ZK_MY_SERVERID = "1";

        /// <summary>
        /// Database accessors created once per instance and reused by the methods below.
        /// </summary>
        private DM2WebDB.dmClient client = new DM2WebDB.dmClient();
        private DM2WebDB.dmCloud cloud = new DM2WebDB.dmCloud();

        /// <summary>
        /// Returns the media agent client id and replaces indexServerDetails with a new object.
        /// When a client id is given, only bEnableCvSolrCloud is set and the other fields stay 0.
        /// When a storage policy is used instead, the fields are filled from the server's response.
        /// Errors are thrown as CustomException, never returned.
        /// </summary>
        public int ValidateInput(int userId, AppMsg.IndexServerInfo indexServerReq, ref IndexServerArchGroupDetails indexServerDetails)
        {
            String funcName = "ValidateInput";
            // A userId of 0 is rejected before anything else is looked at.
            if (userId == 0)
            {
                throw new DM2WebLib.CustomException(1006, string.Format("Invalid UserId [{0}]", userId));
            }
            
            // The request is rejected when it is null or when it has neither a client nor a
            // storage policy; a request with only spInfo passes on.
            if (indexServerReq == null || (indexServerReq.indexServerClients == null && indexServerReq.spInfo == null))
            {
                if (indexServerReq == null || indexServerReq.indexServerClients == null)
                {
                    throw new DM2WebLib.CustomException(12742, String.Format("Client or Storage policy information is not provided. Please provide clientId with HAC and Index Store package installed or provide storage policyId"));
                }
            }

            // Exactly one role name is accepted: none, or two or more, throws 12751.
            if (indexServerReq == null || indexServerReq.roleNames == null || indexServerReq.roleNames.Count == 0)
            {
                throw new DM2WebLib.CustomException(12751, string.Format("Role information is not provided. Please provide only one role name"));
            }
            else if (indexServerReq.roleNames.Count >= 2)
            {
                throw new DM2WebLib.CustomException(12751, string.Format("More than one role name is provided. Please provide only one role name"));
            }

            string roleName = indexServerReq.roleNames.ElementAt<string>(0);
            if (string.IsNullOrEmpty(roleName))
            {
                throw new DM2WebLib.CustomException(12751, string.Format("Invalid RoleName [{0}]", roleName));
            }

            indexServerDetails = new IndexServerArchGroupDetails();
            indexServerDetails.bEnableCvSolrCloud = false;
            // Only these two role names enable CvSolrCloud. That flag later removes the need for
            // the High Availability Computing package.
            if ((roleName == "Virtual Machine") || (roleName == "FileSystem Index"))
            {
                indexServerDetails.bEnableCvSolrCloud = true;
            }

            int mediaAgentClientId = 0;
            // A positive client id in the request wins over the storage policy; the storage policy
            // lookup runs only when no usable client id was given.
            if (indexServerReq.indexServerClients != null && indexServerReq.indexServerClients.clientId > 0)
            {
                mediaAgentClientId = indexServerReq.indexServerClients.clientId;
            }
            else if (indexServerReq.spInfo != null && indexServerReq.spInfo.storagePolicyId > 0)
            {
                String req;
                // The storage policy id and role name are XML-encoded into a pre-process request.
                // GetIndexServerForArchGroup answers with the media agent, any existing index
                // server client and cloud, and whether the role is already configured.
                req = XmlManagedMsg.XMLEncoder.encode(new AppMsg.AdvancedIndexingPreProcessRequestEx() { storagePolicy = new CvEntitiesMsg.StoragePolicyEntity() { storagePolicyId = indexServerReq.spInfo.storagePolicyId }, roleName = roleName });
                String resp;
                resp = client.GetIndexServerForArchGroup(req);

                AppMsg.AdvancedIndexingPreProcessResponseEx aipPreProrocessResp = new AppMsg.AdvancedIndexingPreProcessResponseEx();
                XmlManagedMsg.XMLDecoder.ReadXml(resp, aipPreProrocessResp);
                mediaAgentClientId = aipPreProrocessResp.mediaAgentInfo.clientId;
                indexServerDetails.indexServerClientId = aipPreProrocessResp.indexServerClient.clientId;
                // The bool is stored as 1 or 0 because the details object keeps this flag as an
                // int.
                indexServerDetails.isRoleConfigured = aipPreProrocessResp.isRoleConfigured ? 1 : 0;
                indexServerDetails.indexServerCloudId = aipPreProrocessResp.indexServerCloudId;
                indexServerDetails.errorCode = aipPreProrocessResp.genericError.errorCode;
                indexServerDetails.errorString = aipPreProrocessResp.genericError.errorMessage;
                GlobalInitializer.getLogger().DebugLvl(funcName, LogUtil.DebugLevel.Level1, "MediaAgent clientID [{0}], Index Server ClientId:[{1}] isRoleConfigured:[{2}], Index Server CloudId:[{3}], errorCode:[{4}], errorString:[{5}]", mediaAgentClientId, indexServerDetails.indexServerClientId, indexServerDetails.isRoleConfigured, indexServerDetails.indexServerCloudId, indexServerDetails.errorCode, indexServerDetails.errorString);
                // A nonzero error in the response is rethrown with its own code and message, after
                // the values have been logged.
                if (indexServerDetails.errorCode != 0)
                {
                    throw new DM2WebLib.CustomException(indexServerDetails.errorCode, indexServerDetails.errorString);
                }
            }

            // Reached with 0 when the client id was 0 or negative and no storage policy was
            // usable, or when the lookup returned a 0 media agent id.
            if (mediaAgentClientId == 0)
            {
                throw new DM2WebLib.CustomException(12742, string.Format("Invalid clientId [{0}]", mediaAgentClientId));
            }

            // Check the packages are installed.
            string clientName = new DM2WebDB.dmClient().GetClientName(mediaAgentClientId);
            // The index store check runs for every role. The HAC check that follows is skipped
            // when bEnableCvSolrCloud is true, i.e. for "Virtual Machine" and "FileSystem Index".
            if (!client.IsPackageInstalled(mediaAgentClientId, N_WIN_PACKAGE_MEDIAAGENT_ANALYTICS) && !client.IsPackageInstalled(mediaAgentClientId, N_UNIX_PACKAGES_ANALYTICS)) 
            {
                throw new DM2WebLib.CustomException(12742, string.Format("Index store package is not installed on client [{0}]", clientName));
            }

            if (!indexServerDetails.bEnableCvSolrCloud && !client.IsPackageInstalled(mediaAgentClientId, N_WIN_PACKAGE_HIGH_AVAILABILITY_COMPUTING) && !client.IsPackageInstalled(mediaAgentClientId, N_UNIX_PACKAGE_HIGH_AVAILABILITY_COMPUTING))
            {
                throw new DM2WebLib.CustomException(12742, string.Format("High Availability Computing package is not installed on  client [{0}]", clientName));
            }
            
            return mediaAgentClientId;
        }

        /// <summary>
        /// Creates or modifies the HAC cluster on clientId and returns a GenericResp instead of
        /// throwing. Both CustomException and other exceptions are caught and turned into the
        /// result; other exceptions get errorCode 12701. On success the result is a freshly
        /// constructed GenericResp. zkClientId is both input and output: it is filled from the
        /// response only when it is still 0 afterwards.
        /// </summary>
        public CVGuiMsg.GenericResp CreateHACCluster(int userId, int zkCloudId, ref int zkClientId, int clientId, String clientName, AppMsg.OperationStatus zkCloudStatus, int instanceNo)
        {
            String funcName = "CreateHACCluster";
            CVGuiMsg.GenericResp result = new CVGuiMsg.GenericResp();
            using (new common.TimerLog(LogUtil.getLogger(), funcName, LogUtil.DebugLevel.Level1, String.Format("PseudoClient creation for HAC cluster on client [{0}] ", clientName)))
            {
                try
                {
                    // instanceNo reaches prepareZKCloudInfoRequest, which writes it only to the
                    // debug log. The node ports there come from GetHACPorts or the defaults.
                    AppMsg.CloudInfo zkCloudInfo = prepareZKCloudInfoRequest(clientId, zkCloudId, zkClientId, zkCloudStatus, clientName, instanceNo);
                    ICloudConfiguration cloudConfiguration = CloudConfigurationFactory.GetInstance(zkCloudInfo);
                    AppMsg.CloudOperationResp cloudResponse = cloudConfiguration.UpdateCloudInfo(userId, zkCloudInfo, false);
                    if (cloudResponse != null && cloudResponse.genericResp != null && cloudResponse.genericResp.errorCode != 0)
                    {
                        // After a failure the existing cluster is read back. This refreshes
                        // zkClientId, zkCloudId and zkCloudStatus through ref, so a retry targets
                        // that cluster and becomes a modify when it is already configured.
                        zkClientId = GetExistingZKClientId(userId, clientId, ref zkCloudId, ref zkCloudStatus);
                        // Try again with new instance no for getting different ports. Just given 13 to avoid common ports used for different Parent-Index servers in CS
                        if (cloudResponse.genericResp.errorCode == 12728)
                        {
                            // Example: instanceNo 2 becomes 15 for the single retry; there is no
                            // further retry.
                            instanceNo += 13;
                            zkCloudInfo = prepareZKCloudInfoRequest(clientId, zkCloudId, zkClientId, zkCloudStatus, clientName, instanceNo);
                            cloudResponse = cloudConfiguration.UpdateCloudInfo(userId, zkCloudInfo, false);
                        }
                        // For an error other than 12728, this sees the same failed response and
                        // throws. For 12728 it checks the retried response.
                        if (cloudResponse != null && cloudResponse.genericResp != null && cloudResponse.genericResp.errorCode != 0)
                        {
                            cloudResponse.cloudId = 0;
                            cloudResponse.pseudoClientId = 0;
                            GlobalInitializer.getLogger().DebugLvl(funcName, LogUtil.DebugLevel.Level1, "Failed to create HAC cluster. ErrCode:[{0}] ErrMsg:[{1}]", cloudResponse.genericResp.errorCode, cloudResponse.genericResp.errorMessage);
                            throw new DM2WebLib.CustomException(cloudResponse.genericResp.errorCode, cloudResponse.genericResp.errorMessage);
                        }
                    }
                    // Example: the caller passes 0 and the first call succeeds with pseudoClientId
                    // 57, so zkClientId becomes 57. A nonzero id coming from the caller or from
                    // GetExistingZKClientId is kept.
                    if (zkClientId == 0 && cloudResponse != null)
                        zkClientId = cloudResponse.pseudoClientId;
                }
                catch (DM2WebLib.CustomException ex)
                {
                    result = common.utils.AddCvGuiMsgGenericResp(ex.ErrorCode, ex.Message, funcName);
                }
                catch (Exception e)
                {
                    result.errorCode = 12701;
                    result.errorMessage = e.Message;
                    LogUtil.getLogger().logException(funcName, e);
                }
            }
            return result;
        }

        
        /// <summary>
        /// Delegates entirely to TokenHelper.GetQsdkTokenForAnyTokenType.
        /// </summary>
        public String GetQsdkToken()
        {
            return TokenHelper.GetQsdkTokenForAnyTokenType();
        }



        /// <summary>
        /// Adds or modifies the index server cloud on a single node, clientID, and returns the raw
        /// response without throwing on its error code. Callers must therefore check genericResp;
        /// on failure, cloudId and pseudoClientId are zeroed. Missing pool ids are thrown as
        /// CustomException 12777 or 12780 before any request is sent.
        /// </summary>
        public AppMsg.CloudOperationResp CreateIndexServer(int userId, int clientID, int indexServerCloudId, AppMsg.OperationStatus cloudStatus, string clientName, string portNo, AppMsg.IndexServerInfo indexServerReq)
        {
            String funcName = "CreateIndexServer";
            string poolName = clientName + INDEX_SERVER_NAME_POSTFIX;
            GlobalInitializer.getLogger().DebugLvl(funcName, LogUtil.DebugLevel.Level1, "Going to create index server [{0}]", poolName);

            // The pool must already exist for this client. Its cloud id is used only to find the
            // pool's pseudo-client id, which is what the request carries.
            int PoolCloudId = cloud.GetPoolCloudIdByClientId(clientID);
            if (PoolCloudId <= 0)
            {
                throw new DM2WebLib.CustomException(12777, "Failed to get index server pool cloudId");
            }
            int poolClientId = cloud.GetPoolPseudoClientIdByCloudId(PoolCloudId);
            if (poolClientId <= 0)
            {
                throw new DM2WebLib.CustomException(12780, "Failed to get index server pool clientId");
            }

            string indexDir = string.Empty;
            // Choosing the index directory: an existing index server cloud keeps its stored data
            // directory; otherwise the request's indexDirectory is used when non-empty; otherwise
            // the client's default analytics index path.
            if (indexServerCloudId > 0)
            {
                indexDir = cloud.GetDataDirectory(indexServerCloudId);
            }
            else if (string.IsNullOrEmpty(indexServerReq.indexDirectory))
            {
                indexDir = new DM2WebDB.dmFastServer().GetDefaultAnalyticsIndexPath(clientID);
            }
            else
            {
                indexDir = indexServerReq.indexDirectory;
            }
            GlobalInitializer.getLogger().DebugLvl(funcName, LogUtil.DebugLevel.Level1, "indexPath [{0}], poolClientId [{1}]", indexDir, poolClientId);


            List<AppMsg.RoleBasedInfo> roleList = new List<AppMsg.RoleBasedInfo>();
            if (indexServerReq != null && indexServerReq.roleNames != null && indexServerReq.roleNames.Count > 0)
            {
                // Each role name becomes one CVOP_ADD entry whose roleId is looked up by name.
                foreach (string roleName in indexServerReq.roleNames)
                {
                    AppMsg.RoleBasedInfo roleBasedInfo = new AppMsg.RoleBasedInfo();
                    roleBasedInfo.operationType = CommonMsg.OperationType.CVOP_ADD;
                    roleBasedInfo.roleName = roleName;
                    // For O365 add all app roles
                    if (roleName == "Office365")
                    {
                        AppMsg.RoleBasedInfo oneDriveRoleBasedInfo = new AppMsg.RoleBasedInfo();
                        oneDriveRoleBasedInfo.operationType = CommonMsg.OperationType.CVOP_ADD;
                        oneDriveRoleBasedInfo.roleName = "OneDrive Index";
                        oneDriveRoleBasedInfo.roleId = AnalyticsEngineImpl.TryGetRoleId(oneDriveRoleBasedInfo.roleName);
                        roleList.Add(oneDriveRoleBasedInfo);
                        AppMsg.RoleBasedInfo sharePointRoleBasedInfo = new AppMsg.RoleBasedInfo();
                        sharePointRoleBasedInfo.operationType = CommonMsg.OperationType.CVOP_ADD;
                        sharePointRoleBasedInfo.roleName = "SharePoint Index";
                        sharePointRoleBasedInfo.roleId = AnalyticsEngineImpl.TryGetRoleId(sharePointRoleBasedInfo.roleName);
                        roleList.Add(sharePointRoleBasedInfo);
                        roleList.Add(new AppMsg.RoleBasedInfo() { operationType = CommonMsg.OperationType.CVOP_ADD, roleName = "Dynamic365 Index", roleId = AnalyticsEngineImpl.TryGetRoleId("Dynamic365 Index")});
                        roleList.Add(new AppMsg.RoleBasedInfo() { operationType = CommonMsg.OperationType.CVOP_ADD, roleName = "Teams Index", roleId = AnalyticsEngineImpl.TryGetRoleId("Teams Index")});
                        roleBasedInfo.roleName = "Exchange Index";
                    }
                    roleBasedInfo.roleId = AnalyticsEngineImpl.TryGetRoleId(roleBasedInfo.roleName);
                    roleList.Add(roleBasedInfo);
                }
            }

            AppMsg.CloudInfo indexPoolCloudRequest = new AppMsg.CloudInfo();
            indexPoolCloudRequest.type = AppMsg.CloudServerType.CV_SERVERTYPE_ANALYTICS_INDEX_SERVER;
            // The cloud is added only when the caller reports CV_CLOUD_NOT_CONFIGURED; any other
            // status sends a modify for cloudId indexServerCloudId.
            indexPoolCloudRequest.opType = (cloudStatus == AppMsg.OperationStatus.CV_CLOUD_NOT_CONFIGURED) ?
                                            CommonMsg.OperationType.CVOP_ADD : CommonMsg.OperationType.CVOP_MODIFY;
            indexPoolCloudRequest.configureNodes = false; //Setting this false, so that configuration files are not overwritten when user try to modify index server.
            indexPoolCloudRequest.cloudInfoEntity = new CvEntitiesMsg.SearchCloudEntity();
            indexPoolCloudRequest.cloudInfoEntity.cloudId = indexServerCloudId;
            indexPoolCloudRequest.cloudInfoEntity.cloudName = poolName;
            indexPoolCloudRequest.cloudInfoEntity.cloudDisplayName = poolName;

            indexPoolCloudRequest.cloudMetaInfos = new List<AppMsg.NameValueMap>();
            AppMsg.NameValueMap indexDirProp = new AppMsg.NameValueMap();
            // Property keys are read from the NodePropertyAttribute on the SolrCloudConfiguration
            // enum member, not written as literals, so they match the names that configuration
            // expects.
            indexDirProp.name = SolrCloudConfiguration.NodeProperty.NodeName.DATA_DIRECTORY.GetCustomAttributes<SolrCloudConfiguration.NodeProperty.NodePropertyAttribute>().ClientName;
            indexDirProp.value = indexDir;
            indexPoolCloudRequest.cloudMetaInfos.Add(indexDirProp);
            {
                // Hard coding replication to "1".
                AppMsg.NameValueMap indexreplication = new AppMsg.NameValueMap();
                indexreplication.name = "REPLICATION";
                indexreplication.value = 1.ToString();
                indexPoolCloudRequest.cloudMetaInfos.Add(indexreplication);
            }

            //Hard code LANGUAGE as 0
            {
                AppMsg.NameValueMap indexLanguageProp = new AppMsg.NameValueMap();
                indexLanguageProp.name = "LANGUAGE";
                indexLanguageProp.value = 0.ToString();
                indexPoolCloudRequest.cloudMetaInfos.Add(indexLanguageProp);
            }

            //Now create one Cloud Node
            indexPoolCloudRequest.cloudNodes = new List<AppMsg.CloudNodeInfo>();
            // The node itself is always sent as CVOP_ADD, even when the cloud operation is a
            // modify.
            AppMsg.CloudNodeInfo indexPoolCloudNodeRequest = new AppMsg.CloudNodeInfo();
            indexPoolCloudNodeRequest.opType = CommonMsg.OperationType.CVOP_ADD;
            indexPoolCloudNodeRequest.nodeClientEntity = new CvEntitiesMsg.ClientEntity();
            indexPoolCloudNodeRequest.nodeClientEntity.clientId = clientID;
            indexPoolCloudNodeRequest.nodeClientEntity.clientName = clientName;
            indexPoolCloudNodeRequest.nodeMetaInfos = new List<AppMsg.NameValueMap>();
            {
                AppMsg.NameValueMap indexProp = new AppMsg.NameValueMap();
                indexProp.name = SolrCloudConfiguration.NodeProperty.NodeName.JVM_MAX_MEMORY.GetCustomAttributes<SolrCloudConfiguration.NodeProperty.NodePropertyAttribute>().ClientName;
                indexProp.value = INDEX_SERVER_JVM_MEMORY;
                indexPoolCloudNodeRequest.nodeMetaInfos.Add(indexProp);
            }
            {
                AppMsg.NameValueMap indexProp = new AppMsg.NameValueMap();
                indexProp.name = SolrCloudConfiguration.NodeProperty.NodeName.START_PORT.GetCustomAttributes<SolrCloudConfiguration.NodeProperty.NodePropertyAttribute>().ClientName;
                // portNo is passed through unchanged as the start port; this method has no retry
                // on a port error.
                indexProp.value = portNo;
                indexPoolCloudNodeRequest.nodeMetaInfos.Add(indexProp);
            }
            {
                AppMsg.NameValueMap indexProp = new AppMsg.NameValueMap();
                indexProp.name = SolrCloudConfiguration.NodeProperty.NodeName.DATA_DIRECTORY.GetCustomAttributes<SolrCloudConfiguration.NodeProperty.NodePropertyAttribute>().ClientName;
                indexProp.value = indexDir;
                indexPoolCloudNodeRequest.nodeMetaInfos.Add(indexProp);
            }
            indexPoolCloudRequest.cloudNodes.Add(indexPoolCloudNodeRequest);

            indexPoolCloudRequest.solrCloudInfo = new AppMsg.SolrCloudInfo();
            indexPoolCloudRequest.solrCloudInfo.roles = roleList;
            indexPoolCloudRequest.solrCloudInfo.cloudPoolInfo = new CvEntitiesMsg.SearchCloudEntity();
            // The pool's pseudo-client id, not its cloud id, is placed in cloudPoolInfo.cloudId.
            indexPoolCloudRequest.solrCloudInfo.cloudPoolInfo.cloudId = poolClientId;

            AppMsg.CloudOperationResp cloudResponse = CloudConfigurationFactory.GetInstance(indexPoolCloudRequest).UpdateCloudInfo(userId, indexPoolCloudRequest, false);

            // A null response, or one without genericResp, falls to the else branch and is
            // returned as it is.
            if (cloudResponse != null && cloudResponse.genericResp != null && cloudResponse.genericResp.errorCode != 0)
            {
                cloudResponse.cloudId = 0;
                cloudResponse.pseudoClientId = 0;
                GlobalInitializer.getLogger().DebugLvl(funcName, LogUtil.DebugLevel.Level1, "Failed to create index server cloud. ErrCode:[{0}] ErrMsg:[{1}]", cloudResponse.genericResp.errorCode, cloudResponse.genericResp.errorMessage);
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(funcName, LogUtil.DebugLevel.Level1, "Index server client Id:[{0}]", cloudResponse.pseudoClientId);
            }
            return cloudResponse;
        }

        /// <summary>
        /// Adds or modifies the index server pool and returns the response; on failure, cloudId and
        /// pseudoClientId are zeroed instead of an exception being thrown. zkClientId links the
        /// pool to the HAC cluster, so it must already be known when this runs.
        /// </summary>
        public AppMsg.CloudOperationResp CreateIndexServerPool(int userId, int clientID, int poolClientId, AppMsg.OperationStatus cloudStatus, string clientName, int zkClientId, string portNo, AppMsg.IndexServerInfo indexServerReq)
        {
            String funcName = "CreateIndexServerPool";
            string poolName = clientName + INDEX_SERVER_POOL_NAME_POSTFIX;
            GlobalInitializer.getLogger().DebugLvl(funcName, LogUtil.DebugLevel.Level1, "Going to create index server pool [{0}]", poolName);

            SolrCloudConfiguration.NodeProperty nodeProperty = new SolrCloudConfiguration.NodeProperty();

            AppMsg.CloudInfo indexPoolCloudRequest = preparePoolCloudInfoRequest(clientID, zkClientId, poolClientId, cloudStatus, clientName, portNo);
            ICloudConfiguration cloudConfiguration = CloudConfigurationFactory.GetInstance(indexPoolCloudRequest);
            AppMsg.CloudOperationResp cloudResponse = cloudConfiguration.UpdateCloudInfo(userId, indexPoolCloudRequest, false);

            if (cloudResponse != null && cloudResponse.genericResp != null && cloudResponse.genericResp.errorCode != 0)
            {
                if (cloudResponse.genericResp.errorCode == 12728)
                {
                    // Try again with a different port if the given port alloted is a commonly used port for other MA processes
                    int port;
                    // Example: "20000" becomes "20010". A non-numeric value gets the text "10"
                    // appended, so "abc" becomes "abc10".
                    portNo = int.TryParse(portNo, out port) ? (port + 10).ToString() : portNo + 10.ToString();

                    // The retry forces CV_CLOUD_CONFIGURED, so both the cloud and the node are
                    // sent as CVOP_MODIFY.
                    indexPoolCloudRequest = preparePoolCloudInfoRequest(clientID, zkClientId, poolClientId, AppMsg.OperationStatus.CV_CLOUD_CONFIGURED, clientName, portNo);
                    cloudResponse = cloudConfiguration.UpdateCloudInfo(userId, indexPoolCloudRequest, false);
                }
                // A non-12728 error falls straight through to here with the original response; a
                // 12728 error is checked again on the retried response.
                if (cloudResponse != null && cloudResponse.genericResp != null && cloudResponse.genericResp.errorCode != 0)
                {
                    cloudResponse.cloudId = 0;
                    cloudResponse.pseudoClientId = 0;
                    GlobalInitializer.getLogger().DebugLvl(funcName, LogUtil.DebugLevel.Level1, "Failed to create index server pool. ErrCode:[{0}] ErrMsg:[{1}]", cloudResponse.genericResp.errorCode, cloudResponse.genericResp.errorMessage);
                }
            }
            return cloudResponse;
        }

        /// <summary>
        /// Builds, without submitting, the pool request for a single node. The cloud's and the
        /// node's opType are both CVOP_ADD for CV_CLOUD_NOT_CONFIGURED and CVOP_MODIFY otherwise.
        /// poolClientId is placed in cloudInfoEntity.cloudId.
        /// </summary>
        public AppMsg.CloudInfo preparePoolCloudInfoRequest(int clientID, int zkClientId, int poolClientId,  AppMsg.OperationStatus cloudStatus, string clientName, string portNo)
        {

            string poolName = clientName + INDEX_SERVER_POOL_NAME_POSTFIX;
            SolrCloudConfiguration.NodeProperty nodeProperty = new SolrCloudConfiguration.NodeProperty();


            AppMsg.CloudInfo indexPoolCloudRequest = new AppMsg.CloudInfo();
            indexPoolCloudRequest.type = AppMsg.CloudServerType.CV_SERVERTYPE_ANALYTICS_INDEX_POOL;
            indexPoolCloudRequest.opType = (cloudStatus == AppMsg.OperationStatus.CV_CLOUD_NOT_CONFIGURED) ?
                                            CommonMsg.OperationType.CVOP_ADD : CommonMsg.OperationType.CVOP_MODIFY;
            indexPoolCloudRequest.cloudInfoEntity = new CvEntitiesMsg.SearchCloudEntity();

            indexPoolCloudRequest.cloudInfoEntity.cloudId = poolClientId;
            indexPoolCloudRequest.cloudInfoEntity.cloudName = poolName;
            indexPoolCloudRequest.cloudInfoEntity.cloudDisplayName = poolName;

            indexPoolCloudRequest.cloudNodes = new List<AppMsg.CloudNodeInfo>();
            AppMsg.CloudNodeInfo indexPoolCloudNodeRequest = new AppMsg.CloudNodeInfo();
            indexPoolCloudNodeRequest.opType = (cloudStatus == AppMsg.OperationStatus.CV_CLOUD_NOT_CONFIGURED) ?
                                            CommonMsg.OperationType.CVOP_ADD : CommonMsg.OperationType.CVOP_MODIFY;
            indexPoolCloudNodeRequest.nodeClientEntity = new CvEntitiesMsg.ClientEntity();
            indexPoolCloudNodeRequest.nodeClientEntity.clientId = clientID;
            indexPoolCloudNodeRequest.nodeClientEntity.clientName = clientName;

            indexPoolCloudNodeRequest.nodeMetaInfos = new List<AppMsg.NameValueMap>();
            {
                AppMsg.NameValueMap indexProp = new AppMsg.NameValueMap();
                indexProp.name = SolrCloudConfiguration.NodeProperty.NodeName.JVM_MAX_MEMORY.GetCustomAttributes<SolrCloudConfiguration.NodeProperty.NodePropertyAttribute>().ClientName;
                indexProp.value = INDEX_SERVER_JVM_MEMORY;
                indexPoolCloudNodeRequest.nodeMetaInfos.Add(indexProp);
            }
            {
                AppMsg.NameValueMap indexProp = new AppMsg.NameValueMap();
                indexProp.name = SolrCloudConfiguration.NodeProperty.NodeName.START_PORT.GetCustomAttributes<SolrCloudConfiguration.NodeProperty.NodePropertyAttribute>().ClientName;
                indexProp.value = portNo;
                indexPoolCloudNodeRequest.nodeMetaInfos.Add(indexProp);
            }
            // Give some dummy directory.
            {
                AppMsg.NameValueMap indexProp = new AppMsg.NameValueMap();
                indexProp.name = SolrCloudConfiguration.NodeProperty.NodeName.DATA_DIRECTORY.GetCustomAttributes<SolrCloudConfiguration.NodeProperty.NodePropertyAttribute>().ClientName;
                // Unlike CreateIndexServer, the pool node's data directory is the literal "NA"
                // rather than a real path.
                indexProp.value = "NA";
                indexPoolCloudNodeRequest.nodeMetaInfos.Add(indexProp);
            }
            indexPoolCloudRequest.cloudNodes.Add(indexPoolCloudNodeRequest);

            indexPoolCloudRequest.solrCloudPoolInfo = new AppMsg.SolrCloudPoolInfo();
            indexPoolCloudRequest.solrCloudPoolInfo.zookerEntity = new CvEntitiesMsg.ClientGroupEntity();
            // The HAC cluster's client id is placed in the zookerEntity's clientGroupId.
            indexPoolCloudRequest.solrCloudPoolInfo.zookerEntity.clientGroupId = zkClientId;

            return indexPoolCloudRequest;
        }

        /// <summary>
        /// Builds, without submitting, a single-node HAC cluster request. It carries three ports,
        /// the fixed server id and a data directory under the client's job result directory. The
        /// cloud opType follows zkCloudStatus, and the node is always CVOP_ADD.
        /// </summary>
        public AppMsg.CloudInfo prepareZKCloudInfoRequest(int clientID, int zkCloudId, int zkClientId, AppMsg.OperationStatus zkCloudStatus, string clientName, int instanceNo)
        {

            // Prepare the zk cloud info request
            string zkName = clientName + CV_HAC_CLUSTER_NAME_POSTFIX;
            GlobalInitializer.getLogger().DebugLvl("prepareZKCloudInfoRequest", LogUtil.DebugLevel.Level1, "hacClusterName:[{0}] clientID:[{1}] zkClientId [{2}], instanceNo [{3}]", zkName, clientID, zkClientId, instanceNo);

            HACClusterConfiguration.NodeProperty nodeProperty = new HACClusterConfiguration.NodeProperty();
            // Port values already recorded for the client are read from the first node's meta
            // infos. Only the three HAC port keys are kept.
            AppMsg.CloudInfo cloudInfo = new DM2WebDB.dmCloud().GetHACPorts(clientID);
            HashSet<string> keys = new HashSet<string>() { "zkDataPort", "zkElectionPort", "zkListenerPort" };
            Dictionary<string, string> pDict = null;
            // When there is no cloud info, no node list or no meta infos, pDict stays null, and
            // each port getter falls back to its default.
            List<AppMsg.NameValueMap> nodeProp = cloudInfo?.cloudNodes?.ElementAt(0)?.nodeMetaInfos;
            if (nodeProp != null && nodeProp.Any())
            {
                // A port name that appears twice among the meta infos makes ToDictionary throw
                // ArgumentException.
                pDict = nodeProp
                    .Where(i => keys.Contains(i.name))
                    .ToDictionary(i => i.name, i => i.value);
            }

            AppMsg.CloudInfo zkCloudInfoRequest = new AppMsg.CloudInfo();
            {
                zkCloudInfoRequest.type = AppMsg.CloudServerType.CV_SERVERTYPE_HAC_CLUSTER;
                zkCloudInfoRequest.opType = (zkCloudStatus == AppMsg.OperationStatus.CV_CLOUD_NOT_CONFIGURED) ?
                                                CommonMsg.OperationType.CVOP_ADD : CommonMsg.OperationType.CVOP_MODIFY;
                zkCloudInfoRequest.cloudInfoEntity = new CvEntitiesMsg.SearchCloudEntity();

                zkCloudInfoRequest.cloudInfoEntity.cloudId = zkCloudId;
                zkCloudInfoRequest.cloudInfoEntity.cloudName = zkName;
                zkCloudInfoRequest.cloudInfoEntity.cloudDisplayName = zkName;

                zkCloudInfoRequest.cloudNodes = new List<AppMsg.CloudNodeInfo>();
                AppMsg.CloudNodeInfo zkCloudNodeRequest = new AppMsg.CloudNodeInfo();
                {
                    zkCloudNodeRequest.opType = CommonMsg.OperationType.CVOP_ADD;
                    zkCloudNodeRequest.nodeClientEntity = new CvEntitiesMsg.ClientEntity();
                    zkCloudNodeRequest.nodeClientEntity.clientId = clientID;
                    zkCloudNodeRequest.nodeClientEntity.clientName = clientName;
                }
                zkCloudNodeRequest.nodeMetaInfos = new List<AppMsg.NameValueMap>();
                {
                    AppMsg.NameValueMap indexProp = new AppMsg.NameValueMap();
                    indexProp.name = HACClusterConfiguration.NodeProperty.NodeName.DATA_PORT.GetCustomAttributes<HACClusterConfiguration.NodeProperty.NodePropertyAttribute>().ClientName;
                    // Each port value comes from pDict when it has the key, otherwise from the
                    // matching CV_ZK_* default.
                    indexProp.value = getZKDataPort(pDict);
                    zkCloudNodeRequest.nodeMetaInfos.Add(indexProp);
                }
                {
                    AppMsg.NameValueMap indexProp = new AppMsg.NameValueMap();
                    indexProp.name = HACClusterConfiguration.NodeProperty.NodeName.LISTENER_PORT.GetCustomAttributes<HACClusterConfiguration.NodeProperty.NodePropertyAttribute>().ClientName;
                    indexProp.value = getZKListenerPort(pDict);
                    zkCloudNodeRequest.nodeMetaInfos.Add(indexProp);
                }
                {
                    AppMsg.NameValueMap indexProp = new AppMsg.NameValueMap();
                    indexProp.name = HACClusterConfiguration.NodeProperty.NodeName.ELECTION_PORT.GetCustomAttributes<HACClusterConfiguration.NodeProperty.NodePropertyAttribute>().ClientName;
                    indexProp.value = getZKElectionPort(pDict);
                    zkCloudNodeRequest.nodeMetaInfos.Add(indexProp);
                }
                {
                    AppMsg.NameValueMap indexProp = new AppMsg.NameValueMap();
                    indexProp.name = HACClusterConfiguration.NodeProperty.NodeName.SERVER_ID.GetCustomAttributes<HACClusterConfiguration.NodeProperty.NodePropertyAttribute>().ClientName;
                    indexProp.value = CV_ZK_MY_SERVERID;
                    zkCloudNodeRequest.nodeMetaInfos.Add(indexProp);
                }
                {
                    AppMsg.NameValueMap indexProp = new AppMsg.NameValueMap();
                    indexProp.name = HACClusterConfiguration.NodeProperty.NodeName.DATA_DIRECTORY.GetCustomAttributes<HACClusterConfiguration.NodeProperty.NodePropertyAttribute>().ClientName;
                    indexProp.value = getZKDataDirectory(clientID);
                    zkCloudNodeRequest.nodeMetaInfos.Add(indexProp);
                }

                zkCloudInfoRequest.cloudNodes.Add(zkCloudNodeRequest);
            }

            return zkCloudInfoRequest;
        }

        /// <summary>
        /// On a Dictionary, FirstOrDefault returns a default KeyValuePair whose Value is null when
        /// the key is missing, and ?. yields null for a null dictionary. Both cases therefore
        /// return the default port. Example: {"zkDataPort":"8191"} gives "8191"; null gives "8091".
        /// </summary>
        public string getZKDataPort(Dictionary<string, string> PortsDict)
        {
            string dataPort = PortsDict?.FirstOrDefault(x => x.Key == "zkDataPort").Value;
            if (dataPort == null)
                dataPort = CV_ZK_DATA_PORT.ToString();
            return dataPort;
        }

        /// <summary>
        /// Same lookup as getZKDataPort for "zkElectionPort", falling back to 8097.
        /// </summary>
        public string getZKElectionPort(Dictionary<string, string> PortsDict)
        {
            string electionPort = PortsDict?.FirstOrDefault(x => x.Key == "zkElectionPort").Value;
            if (electionPort == null)
                electionPort = CV_ZK_ELECTION_PORT.ToString();
            return electionPort;
        }

        /// <summary>
        /// Same lookup for "zkListenerPort", falling back to 8090.
        /// </summary>
        public string getZKListenerPort(Dictionary<string, string> PortsDict)
        {
            string listenerPort = PortsDict?.FirstOrDefault(x => x.Key == "zkListenerPort").Value;
            if (listenerPort == null)
                listenerPort = CV_ZK_LISTENER_PORT.ToString();
            return listenerPort;
        }
        /// <summary>
        /// Example: a job result directory "C:\Jobs" gives "C:\Jobs\ZKData", returned as
        /// "C:/Jobs/ZKData". A null directory concatenates as empty, giving "/ZKData".
        /// </summary>
        public string getZKDataDirectory(int clientId)
        {
            string zkDataDir = new DM2WebDB.dmClient().GetJobResultDirectory(clientId) + CV_HAC_CLUSTER_DATA_DIR_POSTFIX;
            zkDataDir = zkDataDir.Replace('\\', '/');
            GlobalInitializer.getLogger().DebugLvl("getZKDataDirectory", LogUtil.DebugLevel.Level1, "zkDataDir:[{0}]", zkDataDir);

            return zkDataDir;
        }

        /// <summary>
        /// Finds the client's existing index server cloud for a role, returning its pseudo-client
        /// id and setting indexServerCloudId. Both are 0 when no positive cloud id is found.
        /// cloudStatus is left as the caller passed it in that case.
        /// </summary>
        public int GetExistingIndexServerClientId(int clientID, string clientName, string roleName, ref AppMsg.OperationStatus cloudStatus, ref int indexServerCloudId)
        {
            int indexServerClientId = 0;
            indexServerCloudId = 0;

            HashSet<int> cloudIds = AnalyticsEngineImpl.GetCloudIdByClientId(clientID);
            if (cloudIds != null && cloudIds.Count > 0)
            {
                foreach (int cloudId in cloudIds)
                {
                    if (cloudId > 0)
                    {
                        // Any standalone cloud met before a role match throws 12711 and ends the
                        // search.
                        if (AnalyticsEngineImpl.IsStandaloneCloud(cloudId))
                        {
                            throw new DM2WebLib.CustomException(12711, String.Format("Current client is already part of standalone index server"));
                        }
                        else
                        {
                            // Check if the server has the deisred role
                            List<DM2ContentIndexingMsg.CIServer> ciSvrList = AnalyticsEngineImpl.GetServers(roleName, cloudId);
                            if (ciSvrList != null && ciSvrList.Count > 0)
                            {
                                // A cloud that already serves the role wins immediately, and its
                                // real status is read.
                                indexServerCloudId = cloudId;
                                indexServerClientId = AnalyticsEngineImpl.GetIndexServerClientIdByCloudId(indexServerCloudId);
                                cloudStatus = AnalyticsEngineImpl.GetCloudStatus(indexServerCloudId);
                                break;
                            }
                            else
                            {
                                // A cloud without the role is only remembered, with status
                                // CV_CLOUD_CONFIGURED, and the loop goes on. With no role match,
                                // the last such cloud enumerated from the HashSet is returned.
                                indexServerCloudId = cloudId;
                                indexServerClientId = AnalyticsEngineImpl.GetIndexServerClientIdByCloudId(indexServerCloudId);
                                cloudStatus = AppMsg.OperationStatus.CV_CLOUD_CONFIGURED;
                            }
                        }
                    }
                }
            }
            GlobalInitializer.getLogger().DebugLvl("GetExistingIndexServerClientId", LogUtil.DebugLevel.Level3, "Index server clientId:[{0}], status:[{1}]", indexServerClientId, cloudStatus);
            return indexServerClientId;
        }


        /// <summary>
        /// Returns the pool's pseudo-client id, or 0 with status CV_CLOUD_NOT_CONFIGURED when no
        /// pool cloud id above 0 is recorded for the client. The pool cloud id is passed back
        /// through PoolCloudId either way.
        /// </summary>
        public int GetExistingPoolClientId(int clientID, string clientName, ref AppMsg.OperationStatus cloudStatus, ref int PoolCloudId)
        {            
            int poolClientId = 0;
            cloudStatus = AppMsg.OperationStatus.CV_CLOUD_NOT_CONFIGURED;
            PoolCloudId = cloud.GetPoolCloudIdByClientId(clientID);
            if (PoolCloudId > 0)
            {
                poolClientId = cloud.GetPoolPseudoClientIdByCloudId(PoolCloudId);
                cloudStatus = AnalyticsEngineImpl.GetCloudStatus(PoolCloudId);
            }
            return poolClientId;
        }

        /// <summary>
        /// dmCloud.GetZKCloudStatus fills all three values by ref. zkClientId starts at 0, so 0 is
        /// returned unless that call sets it.
        /// </summary>
        public int GetExistingZKClientId(int userId, int clientID, ref int zkCloudId, ref AppMsg.OperationStatus zkCloudStatus)
        {
            int zkClientId = 0;
            cloud.GetZKCloudStatus(clientID, ref zkClientId, ref zkCloudId, ref zkCloudStatus);
            GlobalInitializer.getLogger().DebugLvl("GetExistingZKClientId", LogUtil.DebugLevel.Level1, "HAC Cluster clientId:[{0}], status:[{1}], zkCloudId:[{2}]", zkClientId, zkCloudStatus.ToString(), zkCloudId);

            return zkClientId;
        }
    }
}
