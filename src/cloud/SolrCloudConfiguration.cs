/*
 * Configures a Solr index-server pool cloud by overriding the hooks of BaseCloudConfiguration. It
 * validates requests, adds, updates and removes the pool's nodes, and tears down the whole pool.
 * It shares several values with the base class: cloudDbresp, userId and dmCloudInstance. The class
 * also keeps its own state: zkCloudClientId, stored by the non-REMOVE path of
 * DoCustomCloudInfoValidation, and two caches of Zookeeper server data that node operations read
 * through ZKServers. UpdateNodeOperationInternal needs cloudDbresp to be populated first, and it
 * fans each node out to NodeOperation in parallel. NodeOperation records progress and final status
 * in the database. The nested NodeProperty class turns a node's name-value metadata into the
 * registry key list that is pushed to the node's client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using static System.String;
using DM2WebDB;
using DM2WebLib.Utils;

using DM2WebLib;
namespace com.pelvevel.biz.cloud
{
    /// <summary>
    /// Index-server pool flavour of the cloud configuration; the cluster type, the validation rules
    /// and the node lifecycle below differ from other BaseCloudConfiguration subclasses.
    /// </summary>
    public class SolrCloudConfiguration : BaseCloudConfiguration
    {
        #region METHODS GETTERS

        /// <summary>
        /// Cached comma-joined "host:port" list of Zookeeper servers; stays null until ZKServers
        /// first finds at least one server.
        /// </summary>
        private string izkServer = null;
        /// <summary>
        /// Lazily builds the Zookeeper connect string, e.g. servers zk1 and zk2 both on port 2181
        /// give "zk1:2181,zk2:2181"; while the cache is blank it is rebuilt on each get.
        /// </summary>
        private string ZKServers
        {
            get
            {
                if (IsNullOrWhiteSpace(izkServer))
                {
                    // Reads zkCloudClientId and cloudDbresp, so it needs the validation step and
                    // the cloud record to have run first; GetZKServerInfos throws rather than
                    // returning an empty list, so the Count check only matters for a null result.
                    var serverInfos = GetZKServerInfos(userId, zkCloudClientId, cloudDbresp.CloudId);
                    if (serverInfos?.Count > 0)
                        izkServer = String.Join(",", serverInfos.Select(i => String.Format("{0}:{1}", i.ZKNodeServerHostName, i.ZKNodeListenerPort)).ToArray());
                }
                return izkServer;
            }
        }
        #endregion

        #region DATA-MEMBERS
        /// <summary>
        /// Cache of the validated Zookeeper server list, filled by the first successful
        /// GetZKServerInfos call; later calls return this same list whatever arguments they pass.
        /// </summary>
        private List<dmCloud.InternalZKInfoResp> izkServerInfos = null;
        /// <summary>
        /// Client group id of the Zookeeper entity from the request; remains 0 until
        /// DoCustomCloudInfoValidation runs for a non-REMOVE operation.
        /// </summary>
        private int zkCloudClientId;
        #endregion
        #region CONSTRUCTOR

        /// <summary>
        /// Only forwards the server type to the base; zkCloudClientId starts at 0 and both
        /// Zookeeper caches start null.
        /// </summary>
        public SolrCloudConfiguration(AppMsg.CloudServerType servertype) : base(servertype)
        {

        }

        #endregion

        #region ABSTRACT-METHODS-IMPLEMENTATION
        /// <summary>
        /// Tells the base class which distributed cluster type this configuration manages.
        /// </summary>
        protected override AppMsg.DistributedClusterType GetDistributedClusterType()
        {
            return AppMsg.DistributedClusterType.INDEX_STORE_POOL_DCLUSTER;
        }

        /// <summary>
        /// Returns normally only when clientResp is a CreatePseudoClientResponse whose inner
        /// response is present and has errorCode 0 or less; every other case throws a
        /// CustomException. cloudInfo is not read.
        /// </summary>
        protected override void ParsePseudoClientResp(AppMsg.CloudInfo cloudInfo, Object clientResp)
        {
            string FUNCTION_TAG = "BaseCloudConfiguration:ParsePseudoClientResp";
            // The "is" test is also false for a null clientResp, so a missing response falls
            // through to the 12771 throw at the end.
            if (clientResp is AppMsg.CreatePseudoClientResponse)
            {
                AppMsg.CreatePseudoClientResponse createpseudoClientResp = clientResp as AppMsg.CreatePseudoClientResponse;
                if (createpseudoClientResp.response == null)
                {
                    throw new CustomException(12771, "Failed to create pseudoClient as no entity response returned");
                }
                else if (createpseudoClientResp.response.errorCode > 0)
                {
                    LogUtil.getLogger().Error(FUNCTION_TAG, "Failed to create pseudo client for analytics cloud with Errorcode {0}, message [{1}]", createpseudoClientResp.response.errorCode, createpseudoClientResp.response.errorString);
                    int errorCode = 12771;
                    // Response error code 3 maps to 12773; any other positive code maps to 12771,
                    // e.g. errorCode 5 throws 12771.
                    if (createpseudoClientResp.response.errorCode == 3)
                    {
                        errorCode = 12773;
                    }
                    // A blank errorString is replaced by the generic text so the exception always
                    // carries a message.
                    throw new CustomException(errorCode, IsNullOrWhiteSpace(createpseudoClientResp.response.errorString) ? "Failed to create pseudoClient" : createpseudoClientResp.response.errorString);
                }
            }
            else
            {
                throw new CustomException(12771, "Failed to create pseudoClient as no response returned");
            }
        }

        /// <summary>
        /// Applies node changes first. Status update and role handling run only when that step
        /// returned no error or was skipped. Every failure is folded into cloudOpResp.genericResp
        /// instead of escaping to the caller.
        /// </summary>
        protected override AppMsg.CloudOperationResp UpdateCloudInfoInternal(AppMsg.CloudInfo cloudInfo)
        {
            string FUNCTION_TAG = "SolrCloudConfiguration:UpdateCloudInfoInternal";
            AppMsg.CloudOperationResp cloudOpResp = new AppMsg.CloudOperationResp();
            try
            {
                if (cloudInfo.cloudNodes != null && cloudInfo.cloudNodes.Count > 0)
                {
                    // The cloud id comes from the shared cloudDbresp, not from cloudInfo, so the
                    // cloud record must already be loaded; UpdateNodeOperationInternal throws
                    // 12706 otherwise.
                    cloudOpResp.genericResp = UpdateNodeOperationInternal(new AppMsg.NodeOperation() { nodes = cloudInfo.cloudNodes, cloudId = cloudDbresp.CloudId });
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(FUNCTION_TAG, 1, "Current operation doesn't have any node entries.");
                }
                // genericResp is still null when no nodes were supplied, so this branch runs and
                // UpdateCloudStatus receives null in that case.
                if (cloudOpResp.genericResp == null || cloudOpResp.genericResp.errorCode == 0)
                {
                    UpdateCloudStatus(cloudOpResp.genericResp);
                    if ((cloudInfo.solrCloudInfo != null) && (cloudInfo.solrCloudInfo.roles != null) && cloudInfo.solrCloudInfo.roles.Count > 0)
                    {
                        LogUtil.getLogger().DebugLvl(FUNCTION_TAG, 1, "Trying to perform role operation");
                        // RoleOperation in this class always throws NotSupportedException, so a
                        // non-empty roles list ends in the general catch below with code 12701.
                        cloudOpResp.genericResp = RoleOperation(new AppMsg.RoleOperation() { cloudId = cloudDbresp.CloudId, roles = cloudInfo.solrCloudInfo.roles });
                    }
                    else
                    {
                        LogUtil.getLogger().DebugLvl(FUNCTION_TAG, 1, "Current request have empty role operation to perform. Cloud [{0}");
                    }
                }

                // Runs whether or not the node step reported an error, but is skipped when an
                // exception is thrown earlier in the try block.
                common.AnalyticsEngineImpl.RefreshEngineInfo(common.AnalyticsEngineImpl.EAnalyticsRemoveCaller.SOLR_CLOUD_CONFIGRATION, " index server pool");
            }
            catch (CustomException ce)
            {
                // CustomException keeps its own code and message; any other exception becomes
                // 12701 and is also logged with its stack.
                cloudOpResp.genericResp = common.utils.AddMsgGenericResp(ce.ErrorCode, ce.Message, FUNCTION_TAG);
            }
            catch (Exception e)
            {
                cloudOpResp.genericResp = common.utils.AddMsgGenericResp(12701, e.Message, FUNCTION_TAG);
                LogUtil.getLogger().logException(FUNCTION_TAG, e);
            }
            return cloudOpResp;
        }

        /// <summary>
        /// Deletes the pool in stages. First it reloads the cloud record, then it calls the delete
        /// API. It then logs dependent clouds, removes every node, updates the database and deletes
        /// the pseudo client. When forceCloudDeletion is on, failures in the API, node and database
        /// stages are logged and skipped instead of aborting.
        /// </summary>
        protected override AppMsg.CloudOperationResp DeleteCloudInfoInternal(AppMsg.CloudInfo cloudInfo)
        {
            string FUNCTION_TAG = "SolrCloudConfiguration:DeleteCloudInfoInternal";
            AppMsg.CloudOperationResp cloudOpResp = new AppMsg.CloudOperationResp();

            try
            {
                int cloudId = cloudInfo.cloudInfoEntity.cloudId;
                // Overwrites the shared cloudDbresp so the node removals below, which read
                // cloudDbresp inside NodeOperation, act on this cloud.
                cloudDbresp = dmCloudInstance.GetSolrCloudInfo(cloudId);
                if (cloudDbresp.ErrorCode > 0)
                {
                    cloudOpResp.genericResp = common.utils.AddMsgGenericResp(cloudDbresp.ErrorCode, IsNullOrWhiteSpace(cloudDbresp.ErrorStr) ? ("Couldnt fetch any information for input cloud id" + cloudId) : cloudDbresp.ErrorStr, FUNCTION_TAG);
                }
                else
                {
                    #region Validate Flag
                    // Defaults to true when the setting is absent, so deletion continues past most
                    // failures unless the flag is explicitly turned off.
                    bool force_CloudDeletion = dmConf.GetGenericBoolVal("forceCloudDeletion", true);
                    if (force_CloudDeletion) LogUtil.getLogger().Error(FUNCTION_TAG, "Force cloud deletion flag is enabled for cloud id [{0}] and name [{1}]", cloudDbresp.CloudId, cloudDbresp.CloudDisplayName);
                    #endregion
                    #region updatecloud
                    var generalDeleteResp = indexing.CloudAPI.DeleteCloud(cloudId);
                    // Only HTTP 200 counts as success; any other status goes through the error
                    // classification below.
                    if (generalDeleteResp.statusCode == HttpStatusCode.OK)
                    {
                        LogUtil.getLogger().DebugLvl(FUNCTION_TAG, 1, "Cloud {0} deleted successfully", cloudId);
                    }
                    else
                    {
                        int errorCode = 12710;
                        // The detail prefers the exception message and falls back to the raw
                        // response body; a CustomException then replaces both the code and the
                        // text.
                        string logDetails = string.Format("Error during delete collection with StatusCode [{0}] and message [{1}]", generalDeleteResp.statusCode, generalDeleteResp.exception != null ? generalDeleteResp.exception.Message : generalDeleteResp.responseString);
                        if ((generalDeleteResp.exception != null) && (generalDeleteResp.exception is CustomException))
                        {
                            var cex = (generalDeleteResp.exception as CustomException);
                            errorCode = cex.ErrorCode;
                            logDetails = cex.Message;
                        }
                        // 12709 is tolerated whatever the force flag says; other codes throw only
                        // when the force flag is off.
                        if (errorCode == 12709)
                        {
                            //server is disabled and user wanted to delete it
                            LogUtil.getLogger().DebugLvl(FUNCTION_TAG, 1, "Cloud doesn't exists, returned message [{0}] and status code {1}", logDetails, generalDeleteResp.statusCode);
                        }
                        else if (force_CloudDeletion)
                        {
                            LogUtil.getLogger().Error(FUNCTION_TAG, "Failed to delete cloud api for cloud id [{0}] and name [{1}], with error info [{2}:{3}]", cloudDbresp.CloudId, cloudDbresp.CloudDisplayName, errorCode, logDetails);
                        }
                        else
                        {
                            throw new CustomException(errorCode, logDetails);
                        }
                    }
                    #endregion
                    #region Update Datasource
                    // The ids found are only written to the log here; when
                    // DoCustomCloudInfoValidation has run for this REMOVE request, a non-empty
                    // list would already have been rejected with 12781.
                    List<int> solrcloudIds = dmCloudInstance.GetSolrCloudIdsForCloudPool(cloudId);
                    if (solrcloudIds != null && solrcloudIds.Count > 0)
                    {
                        LogUtil.getLogger().Error(FUNCTION_TAG, "Performing datasource delete on cloud [{0}] for input server pool cloud [{1}]", String.Join(",", solrcloudIds.ToArray()), cloudId);
                    }
                    else
                    {
                        LogUtil.getLogger().Error(FUNCTION_TAG, "Couldn't retrieve any cloud for input server pool cloud [{0}]", cloudId);
                    }
                    #endregion
                    #region Update Client
                    List<int> clientids = dmCloudInstance.GetSolrCloudNodeClientInfos(cloudId);
                    if (clientids != null && clientids.Count > 0)
                    {
                        // Each client id of the pool becomes a REMOVE entry so the normal node
                        // path tears it down.
                        List<AppMsg.CloudNodeInfo> cloudNodesInfo = clientids.Select(id => new AppMsg.CloudNodeInfo() { opType = CommonMsg.OperationType.REMOVE, nodeClientEntity = new CvEntitiesMsg.ClientEntity() { clientId = id } }).ToList();
                        // UpdateNodeOperationInternal drops ids not in the cloud and runs the
                        // removals in parallel, returning the first failure it collects.
                        cloudOpResp.genericResp = UpdateNodeOperationInternal(new AppMsg.NodeOperation() { cloudId = cloudId, nodes = cloudNodesInfo });
                        if ((cloudOpResp.genericResp != null) && (cloudOpResp.genericResp.errorCode > 0))
                        {
                            if (force_CloudDeletion)
                            {
                                LogUtil.getLogger().Error(FUNCTION_TAG, "Failed to perform node operation for cloud id [{0}] and name [{1}], with error info [{2}:{3}]", cloudDbresp.CloudId, cloudDbresp.CloudDisplayName, cloudOpResp.genericResp.errorCode, cloudOpResp.genericResp.errorMessage);
                            }
                            else
                            {
                                throw new CustomException(cloudOpResp.genericResp.errorCode, cloudOpResp.genericResp.errorMessage);
                            }
                        }
                    }
                    else
                    {
                        LogUtil.getLogger().DebugLvl(FUNCTION_TAG, 1, "No clients retrieved for cloudId {0}", cloudId);
                    }
                    #endregion
                    #region Update database
                    // Applies the full request to the database record; with the force flag on, a
                    // failure here is logged and deletion continues.
                    dmCloud.InternalCloudInfoResp iresp = dmCloudInstance.PerformCloudOperation(userId, cloudInfo);
                    if (iresp.ErrorCode > 0)
                    {
                        if (force_CloudDeletion)
                        {
                            LogUtil.getLogger().Error(FUNCTION_TAG, "Failed to perform cloud operation for cloud id [{0}] and name [{1}], with error info [{2}:{3}]", cloudDbresp.CloudId, cloudDbresp.CloudDisplayName, iresp.ErrorCode, iresp.ErrorStr);
                        }
                        else
                        {
                            throw new CustomException(iresp.ErrorCode, iresp.ErrorStr);
                        }
                    }
                    #endregion
                    #region update pseudoclient
                    // The pseudo client is deleted only when its id is positive and its host name
                    // still resolves to a non-blank value.
                    if ((cloudDbresp.PseudoClientId > 0) && !IsNullOrWhiteSpace(dmClient.GetClientHostName(cloudDbresp.PseudoClientId)))
                    {
                        LogUtil.getLogger().DebugLvl(FUNCTION_TAG, 2, "Invoking pseudo client delete for client [{0}]", cloudDbresp.PseudoClientId);
                        // The response string is only logged; its content never changes
                        // cloudOpResp.
                        string response = DeleteClientWrapper(cloudDbresp.PseudoClientId, userId, true);
                        LogUtil.getLogger().Error(FUNCTION_TAG, "Response retrieved for pseudo client delete on client [{0}] is [{1}]", cloudDbresp.PseudoClientId, response);
                    }
                    else
                    {
                        LogUtil.getLogger().Error(FUNCTION_TAG, "Pseudoclient entry doesn't exists value [{0}] for cloud [{1}]", cloudDbresp.PseudoClientId, cloudDbresp.CloudDisplayName);
                    }
                    #endregion
                    // Reached only when no stage threw, i.e. after a clean run or after failures
                    // absorbed by the force flag.
                    common.AnalyticsEngineImpl.RefreshEngineInfo(common.AnalyticsEngineImpl.EAnalyticsRemoveCaller.SOLR_CLOUD_CONFIGRATION, " delete cloud");
                }
            }
            catch (CustomException ce)
            {
                // Here unexpected exceptions map to 12710 rather than the 12701 used by the update
                // paths.
                cloudOpResp.genericResp = common.utils.AddMsgGenericResp(ce.ErrorCode, ce.Message, FUNCTION_TAG);
            }
            catch (Exception e)
            {
                cloudOpResp.genericResp = common.utils.AddMsgGenericResp(12710, e.Message, FUNCTION_TAG);
                LogUtil.getLogger().logException(FUNCTION_TAG, e);
            }
            return cloudOpResp;
        }

        /// <summary>
        /// Uses the base default instance name; this class has no instance name of its own.
        /// </summary>
        protected override string GetDistributedInstanceName()
        {
            return CV_INSTANCE_NAME_DEFAULT;
        }

        /// <summary>
        /// Returns true or throws a CustomException. For non-REMOVE requests it requires pool and
        /// Zookeeper info and records the Zookeeper group. For REMOVE it refuses while index clouds
        /// still depend on the pool. It then runs the node and role checks.
        /// </summary>
        protected override bool DoCustomCloudInfoValidation(AppMsg.CloudInfo inpCloudInfo)
        {

            string FUNCTION_TAG = "SolrCloudConfiguration::DoCustomCloudInfoValidation";
            // A missing entity gives 0, and with cloud id 0 node validation loads no existing
            // nodes, so any REMOVE node entry then fails.
            int t_cloudId = inpCloudInfo.cloudInfoEntity != null ? inpCloudInfo.cloudInfoEntity.cloudId : 0;
            if (inpCloudInfo.opType != CommonMsg.OperationType.REMOVE)
            {
                #region check server info
                if (inpCloudInfo.solrCloudPoolInfo == null)
                {
                    throw new CustomException(12706, "SolrCloudPool information not provided");
                }
                #endregion
                #region check zookeeper info
                if ((inpCloudInfo.solrCloudPoolInfo.zookerEntity == null) || (inpCloudInfo.solrCloudPoolInfo.zookerEntity.clientGroupId == 0))
                {
                    throw new CustomException(12812, "Zookeeper informtion not supplied");
                }

                // Stored for later ZKServers and GetZKServerInfos calls; the REMOVE path leaves
                // the previous value, 0 on a fresh instance.
                zkCloudClientId = inpCloudInfo.solrCloudPoolInfo.zookerEntity.clientGroupId;

                #endregion
            }
            else
            {
                //Below code tries to retrieve all cloud that are part of input server pool cloud, and allows to delete server pool only if there are
                //no other index clouds tied to ISP cloud
                List<int> t_solrcloudIds = dmCloudInstance.GetSolrCloudIdsForCloudPool(inpCloudInfo.cloudInfoEntity.cloudId);
                // Any dependent index cloud blocks deletion; the message lists only ids whose
                // names resolve, e.g. ids 5 and 7 where 7 has no name lists only the name of 5.
                if (t_solrcloudIds != null && t_solrcloudIds.Count > 0)
                {
                    LogUtil.getLogger().Error(FUNCTION_TAG, "List of cloudId [{0}] that are part of input server pool cloud [{1}]", String.Join(",", t_solrcloudIds.ToArray()), inpCloudInfo.cloudInfoEntity.cloudId);
                    throw new CustomException(12781, string.Format("Please delete index server(s) [{0}] before deleting client", String.Join(",", t_solrcloudIds.Select(id => new { cloudId = id, cloudName = common.AnalyticsEngineImpl.GetCloudNameByCloudId(id) }).Where(a => !IsNullOrWhiteSpace(a.cloudName)).Select(a => a.cloudName).ToArray())));
                }
            }
            // cloudNodes may be null, in which case node validation does nothing.
            DoCustomNodeOperationValidation(t_cloudId, inpCloudInfo.cloudNodes);
            // Null roles make the role check a no-op here.
            DoCustomRoleOperationValidation(t_cloudId, null);
            return true;
        }

        /// <summary>
        /// Checks run in a fixed order: operation types, then node entities, then REMOVE targets
        /// against the cloud's nodes, then the single-Zookeeper node limit. A null list skips all
        /// of them.
        /// </summary>
        protected override bool DoCustomNodeOperationValidation(int cloudId, List<AppMsg.CloudNodeInfo> nodesInfo, Dictionary<string, Object> metaProperties = null)
        {
            if (nodesInfo != null)
            {
                if (nodesInfo.Exists(item => !IsValidCloudOpType(item.opType)))
                {
                    throw new CustomException(12721, "Invalid operation type provided for node operation");
                }
                // The null entity check must come before the later lambdas, which read
                // nodeClientEntity.clientId without guarding.
                if (nodesInfo.Exists(item => item.nodeClientEntity == null || item.nodeClientEntity.clientId <= 0))
                {
                    throw new CustomException(12742, "Node information not supplied");
                }
                List<dmCloud.InternalNodeInfoResp> existingNodeIds = null;
                // Existing nodes are looked up only for an existing cloud; for a new cloud (id 0)
                // the list stays null.
                if (cloudId > 0)
                {
                    existingNodeIds = dmCloudInstance.GetSolrCloudNodeClientInfoWithStatus(cloudId, false);
                }
                // A REMOVE entry must name a client already in the cloud; with no existing list
                // every REMOVE entry fails.
                if (nodesInfo.Exists(item => (item.opType == CommonMsg.OperationType.REMOVE) && (existingNodeIds == null || !existingNodeIds.Exists(node => node.ClientId == item.nodeClientEntity.clientId))))
                {
                    throw new CustomException(12742, "Nodes supplied doesn't exists in input cloudId " + cloudId);
                }

                // Also throws 12815, 12816 or 12817 when the Zookeeper list is missing or invalid,
                // so this validation can fail on Zookeeper data alone.
                var result = GetZKServerInfos(userId, zkCloudClientId, cloudId);
                // With exactly one Zookeeper server the pool may hold one distinct node: request
                // {11} plus existing {10} gives 2 and throws 12818, while request {10} plus
                // existing {10} gives 1 and passes.
                if (result?.Count == 1)
                {
                    var totalnodes = nodesInfo.Select(item => item.nodeClientEntity.clientId);
                    if (existingNodeIds != null)
                        totalnodes = totalnodes.Union(existingNodeIds.Select(item => item.ClientId));
                    if (totalnodes.Distinct().Count() > 1)
                        throw new CustomException(12818, "Multinode Index Store Pool configuration is not supported with one node HAC cluster.");                   
                }
            }

            return true;
        }
        /// <summary>
        /// Only the operation type of each role entry is checked; a null list passes.
        /// </summary>
        protected override bool DoCustomRoleOperationValidation(int cloudId, List<AppMsg.RoleBasedInfo> rolesInfo)
        {
            if (rolesInfo != null)
            {
                if (rolesInfo.Exists(item => !IsValidCloudOpType(item.operationType)))
                {
                    throw new CustomException(12721, "Invalid operation type provided for role operation");
                }
            }
            return true;
        }

        /// <summary>
        /// Requires the shared cloudDbresp. It prunes the caller's node list in place, then runs
        /// NodeOperation on every remaining entry in parallel. It returns the first collected
        /// failure, or an empty GenericResp when every node succeeded.
        /// </summary>
        protected override AppMsg.GenericResp UpdateNodeOperationInternal(AppMsg.NodeOperation nodeOperation)
        {
            string FUNCTION_TAG = "SolrCloudConfiguration:UpdateNodeOperationInternal";
            AppMsg.GenericResp genericResp = new AppMsg.GenericResp();
            try
            {
                if (cloudDbresp == null || cloudDbresp.CloudId == 0)
                {
                    throw new CustomException(12706, "Cloud information not populated for node operation");
                }
                List<int> allClientIDsForCloud = dmCloudInstance.GetSolrCloudNodeClientInfos(cloudDbresp.CloudId, false) ?? new List<int>();
                // RemoveAll mutates nodeOperation.nodes itself, e.g. REMOVE entries for clients 4
                // and 9 where only 4 belongs to the cloud leave just 4 and report 1 removed.
                int removedNodes = nodeOperation.nodes.RemoveAll(item => (item.opType == CommonMsg.OperationType.REMOVE) && !allClientIDsForCloud.Contains(item.nodeClientEntity.clientId));
                if (removedNodes > 0)
                {
                    LogUtil.getLogger().DebugLvl(FUNCTION_TAG, 1, "Removed {0} entries from input whose operation type is delete but doesn't exists to cloud", removedNodes);
                }
                // PLINQ without AsOrdered runs NodeOperation calls concurrently, so which failure
                // lands first in responses is not fixed; the calls share cloudDbresp and the
                // Zookeeper caches.
                List<AppMsg.GenericResp> responses = nodeOperation.nodes.AsParallel().Select(i => NodeOperation(i)).ToList().Where(i => i.errorCode > 0).Select(i => i).ToList();
                if (responses != null && responses.Count > 0)
                {
                    // Only the first failure is returned; the full list of codes and messages goes
                    // to the debug log.
                    genericResp = responses[0];
                    System.Text.StringBuilder errorMessage = new System.Text.StringBuilder();
                    responses.ForEach(i => errorMessage.AppendFormat(",[Code: {0}, Message: {1}]", i.errorCode, i.errorMessage));
                    genericResp = responses[0];
                    LogUtil.getLogger().DebugLvl(FUNCTION_TAG, 1, "Error occured during processing node. ErrorCode : {0}, ErrorMsg : {1}", genericResp.errorCode, errorMessage.ToString());
                }

                // Runs after any result, successful or failed, but not when an exception is thrown
                // earlier.
                common.AnalyticsEngineImpl.RefreshEngineInfo(common.AnalyticsEngineImpl.EAnalyticsRemoveCaller.SOLR_CLOUD_CONFIGRATION, " index server pool node");
            }
            catch (CustomException ce)
            {
                genericResp = common.utils.AddMsgGenericResp(ce.ErrorCode, ce.Message, FUNCTION_TAG);
            }
            catch (Exception e)
            {
                genericResp = common.utils.AddMsgGenericResp(12701, e.Message, FUNCTION_TAG);
                LogUtil.getLogger().logException(FUNCTION_TAG, e);
            }
            return genericResp;
        }

        /// <summary>
        /// Role operations are rejected outright for the pool; callers such as
        /// UpdateCloudInfoInternal receive the exception through their general catch.
        /// </summary>
        protected override AppMsg.GenericResp RoleOperation(AppMsg.RoleOperation roleOperation)
        {
            throw new NotSupportedException("RoleOperation on IndexServer pool level is not supported");
        }

        #endregion

        #region UTILITIES
        /// <summary>
        /// Validates the Zookeeper server list: it must be non-empty, every port must be positive
        /// and every host name non-empty. The cache is set only after all checks pass, so a failed
        /// lookup is retried on the next call.
        /// </summary>
        private List<dmCloud.InternalZKInfoResp> GetZKServerInfos(int t_userId, int t_zkCloudClientId, int t_cloudId)
        {
            if (izkServerInfos == null)
            {
                List<dmCloud.InternalZKInfoResp> serverInfos = dmCloudInstance.GetZookeeperServersInfo(t_userId, t_zkCloudClientId, t_cloudId);
                if (serverInfos == null || serverInfos.Count == 0)
                {
                    throw new CustomException(12815, "Zookeeper node information not provided.");
                }
                if (serverInfos.Exists(item => item.ZKNodeListenerPort <= 0))
                {
                    throw new CustomException(12816, "Zookeeper node port no is invalid.");
                }
                // Empty host names are rejected along with null ones; whitespace-only names pass
                // this check.
                if (serverInfos.Exists(item => item.ZKNodeServerHostName == null || string.IsNullOrEmpty(item.ZKNodeServerHostName)))
                {
                    throw new CustomException(12817, "Zookeeper node server name is invalid.");
                }
                izkServerInfos = serverInfos;
            }

            return izkServerInfos;
        }
        /// <summary>
        /// Handles one node. REMOVE tolerates a client-side failure and always updates the
        /// database. ADD and UPDATE build node properties, push them to the client, pull firewall
        /// config and probe the Solr URL. The final node status is written in the finally block.
        /// </summary>
        private AppMsg.GenericResp NodeOperation(AppMsg.CloudNodeInfo nodeInfo)
        {
            var FUNCTION_TAG = "SolrCloudConfiguration:NodeOperation";
            var genericResp = new AppMsg.GenericResp();
            NodeProperty nodeProperty = null;
            // Null means the finally block writes no status; an UPDATE that fails before the
            // health probe leaves the stored status untouched, while ADD sets FAILED early.
            AppMsg.OperationStatus? nodeOpStatus = null;
            int nodeId = 0;
            int cloudId = 0;
            try
            {
                cloudId = cloudDbresp.CloudId;
                nodeId = nodeInfo.nodeClientEntity.clientId;

                // Resolved before branching; only the ADD/UPDATE path requires it to be non-blank.
                string nodeName = dmClient.GetClientHostName(nodeId);
                #region DELETE OPERATIONS
                if (nodeInfo.opType == CommonMsg.OperationType.REMOVE)
                {
                    // A failed client-side delete is only logged; the node is still marked OK and
                    // removed from the database below.
                    genericResp = InvokeDeleteClientCode(nodeId);
                    if (genericResp?.errorCode > 0)
                    {
                        LogUtil.getLogger().DebugLvl(FUNCTION_TAG, 1, "Failed to perform node deletion on client [{0}] with error code [{1}] and message [{2}], but will proceed to clean database", nodeId, genericResp.errorCode, genericResp.errorMessage);
                    }
                    nodeInfo.status = AppMsg.OperationStatus.OK;
                    AppMsg.NodeOperation op = new AppMsg.NodeOperation() { cloudId = cloudId, nodes = new List<AppMsg.CloudNodeInfo>() { nodeInfo } };
                    // A database failure here is thrown, caught below and returned as this node's
                    // error response.
                    genericResp = dmCloudInstance.UpdateNodeOperation(userId, op);
                    if (genericResp != null && genericResp.errorCode > 0)
                    {
                        throw new CustomException(genericResp.errorCode, genericResp.errorMessage);
                    }
                    LogUtil.getLogger().DebugLvl(FUNCTION_TAG, 2, "Node entry deleted for clientId {0} and cloudId{1}", nodeId, cloudId);
                }
                #endregion
                #region ADD OR UPDATE OPERATIONS
                else
                {
                    if (IsNullOrWhiteSpace(nodeName))
                    {
                        throw new CustomException(12742, string.Format("Invalid clientId passed {0}", nodeId));
                    }
                    if (nodeInfo.opType == CommonMsg.OperationType.ADD)
                    {
                        //FIRST EDIT NODE AS PENDING
                        nodeOpStatus = AppMsg.OperationStatus.FAILED;
                        // For ADD, FAILED is preset as the final status and the node is stored as
                        // PENDING first, so any later exception leaves the node recorded as FAILED
                        // by the finally block.
                        nodeInfo.status = AppMsg.OperationStatus.PENDING;
                        AppMsg.NodeOperation op = new AppMsg.NodeOperation() { cloudId = cloudId, nodes = new List<AppMsg.CloudNodeInfo>() { nodeInfo } };
                        genericResp = dmCloudInstance.UpdateNodeOperation(userId, op);
                        if (genericResp != null && genericResp.errorCode > 0)
                        {
                            throw new CustomException(genericResp.errorCode, genericResp.errorMessage);
                        }
                        LogUtil.getLogger().DebugLvl(FUNCTION_TAG, 2, "Node properties updated for clientId {0} and cloudId{1} with pending status {2}", nodeId, cloudId, nodeInfo.status.ToString());
                    }

                    // Metadata is mandatory for ADD and UPDATE; without it the node fails with
                    // 12743 after an ADD has already been stored as PENDING.
                    if (nodeInfo.nodeMetaInfos != null && nodeInfo.nodeMetaInfos.Count > 0)
                    {
                        nodeProperty = new NodeProperty();
                        // Only names matching a NodeName client name are kept, stored under the
                        // server name, e.g. "PORTNO"="8983" becomes "analyticsPort"="8983";
                        // unknown names are dropped.
                        Dictionary<string, string> clientServerMap = NodeProperty.GetClientServeNameMap();
                        foreach (AppMsg.NameValueMap nvmap in nodeInfo.nodeMetaInfos)
                        {
                            if ((nvmap.name != null) && (nvmap.value != null) && clientServerMap.ContainsKey(nvmap.name))
                            {
                                nodeProperty.Add(clientServerMap[nvmap.name], nvmap.value);
                            }
                        }
                        // The cloud's data directory is used when the request gave none.
                        if (IsNullOrEmpty(nodeProperty.DataDirectory))
                        {
                            nodeProperty.DataDirectory = dmCloudInstance.GetDataDirectory(cloudId);
                        }
                        // These values always overwrite any from the request. An empty string for
                        // the Zookeeper data directory is sent as-is instead of the "ZkData"
                        // default, because the key now exists in the map. A cloud named pool1 gets
                        // ZkPath "/ContentStore/pool1".
                        nodeProperty.ZookeeperDataDirectory = Empty;
                        nodeProperty.ZookeeperServer = ZKServers ?? Empty;
                        nodeProperty.ZookeeperPath = String.Format("/ContentStore/{0}", cloudDbresp.CloudName);
                    }
                    else
                    {
                        throw new CustomException(12743, string.Format("No node propeties provided for clientId {0}", nodeId));
                    }

                    //INVOKE CLIENT CODE TO UPDATE NODE INFO ON INDEX SERVER
                    if (InvokeClientCode(nodeId, nodeProperty.GetNodeProperties()) == true)
                    {
                        // Reached only when the client accepted the registry keys; otherwise the
                        // node fails with 12745 below.
                        common.AnalyticsEngineImpl.RefreshEngineInfo(common.AnalyticsEngineImpl.EAnalyticsRemoveCaller.SOLR_CLOUD_CONFIGRATION, String.Format(" node configration updated for client [{0}:{1}]", nodeId, nodeName));


                        // For UPDATE the PENDING state is stored only after the client push
                        // succeeded, unlike ADD which stores it before.
                        if (nodeInfo.opType == CommonMsg.OperationType.UPDATE)
                        {
                            nodeInfo.status = AppMsg.OperationStatus.PENDING;
                            AppMsg.NodeOperation op = new AppMsg.NodeOperation() { cloudId = cloudId, nodes = new List<AppMsg.CloudNodeInfo>() { nodeInfo } };
                            genericResp = dmCloudInstance.UpdateNodeOperation(userId, op);
                            if (genericResp != null && genericResp.errorCode > 0)
                            {
                                throw new CustomException(genericResp.errorCode, genericResp.errorMessage);
                            }
                            LogUtil.getLogger().DebugLvl(FUNCTION_TAG, 2, "Node properties updated for clientId {0} and cloudId{1} with status {2}", nodeId, cloudId, nodeInfo.status.ToString());
                        }

                        // Called only after the properties were applied on the client.
                        PullClientFWConfig(nodeId);


                        // StartPort reads only values placed in the map, so it is 0 when no PORTNO
                        // entry arrived.
                        string url = String.Format("http://{0}:{1}/solr", nodeName, nodeProperty.StartPort);
                        if (!IsIndexServerUp(url))
                        {
                            // A down server is reported as 12723 without throwing, and FAILED is
                            // written as the final status.
                            nodeOpStatus = AppMsg.OperationStatus.FAILED;
                            genericResp = common.utils.AddMsgGenericResp(12723, string.Format("Index server on node {0} with port {1} is not up and running", nodeName, nodeProperty.StartPort), FUNCTION_TAG);
                        }
                        else
                        {
                            nodeOpStatus = AppMsg.OperationStatus.OK;
                        }
                    }
                    else
                    {
                        // Client configuration failure; for ADD the preset FAILED status is still
                        // written in the finally block.
                        throw new CustomException(12745, string.Format("Failed to configure solr server on clientid {0} and node {1}", nodeId, nodeName));
                    }
                }
                #endregion
            }
            catch (CustomException ce)
            {
                genericResp = common.utils.AddMsgGenericResp(ce.ErrorCode, ce.Message, FUNCTION_TAG);
            }
            catch (Exception e)
            {
                genericResp = common.utils.AddMsgGenericResp(12701, e.Message, FUNCTION_TAG);
                LogUtil.getLogger().logException(FUNCTION_TAG, e);
            }
            finally
            {
                // Writes the final status only for ADD or UPDATE and a known node. A failed write
                // replaces the response with 12744, while an exception during the write is only
                // logged and the earlier response stands.
                if (nodeOpStatus.HasValue && nodeId > 0)
                {
                    try
                    {
                        if (!dmCloudInstance.UpdateCloudNodeStatus(cloudId, nodeId, nodeOpStatus.Value))
                        {
                            genericResp = common.utils.AddMsgGenericResp(12744, string.Format("Failed to update client node {0} and cloudId {1} with final status {2}", nodeId, cloudId, nodeOpStatus.ToString()), FUNCTION_TAG);
                        }
                        else
                        {
                            LogUtil.getLogger().DebugLvl(FUNCTION_TAG, 1, "Client node {0} and cloudId {1} updated with status {2}", nodeId, cloudId, nodeOpStatus.ToString());
                        }
                    }
                    catch (Exception e)
                    {
                        LogUtil.getLogger().logException(FUNCTION_TAG, e);
                    }
                }
            }
            return genericResp;
        }
        #endregion

        #region HELPER
        /// <summary>
        /// Collects node settings keyed by server (registry) name. The NodeName attributes supply
        /// each key's client name, server name, default, registry type and derivation rule.
        /// </summary>
        public class NodeProperty
        {
            /// <summary>
            /// Keys are server names such as "analyticsPort"; values are strings regardless of
            /// registry type.
            /// </summary>
            private Dictionary<string, string> map = new Dictionary<string, string>();

            /// <summary>
            /// Metadata on each NodeName value; read back through GetCustomAttributes by the
            /// helpers below.
            /// </summary>
            [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
            public class NodePropertyAttribute : Attribute
            {
                private string clientName;
                private string serverName;
                private string defaultValue;
                private ECustomValue customValue;
                private ERegistryType registryType;

                public string ServerName
                {
                    get { return serverName; }
                    set { serverName = value; }
                }

                public string ClientName
                {
                    get { return clientName; }
                    set { clientName = value; }
                }

                public string DefaultValue
                {
                    get { return defaultValue; }
                    set { defaultValue = value; }
                }

                public ECustomValue CustomValue
                {
                    get { return customValue; }
                    set { customValue = value; }
                }

                public ERegistryType RegistryType
                {
                    get { return registryType; }
                    set { registryType = value; }
                }

            }

            /// <summary>
            /// STOP_INFO marks a value that GetValue derives from the start port when the map has
            /// none.
            /// </summary>
            public enum ECustomValue
            {
                NONE,
                STOP_INFO
            }

            /// <summary>
            /// The enum name is sent as the type string of each registry key.
            /// </summary>
            public enum ERegistryType
            {
                REG_SZ,
                REG_DWORD
            }
            /// <summary>
            /// Returns null when no data directory was set, which NodeOperation uses to trigger the
            /// fallback.
            /// </summary>
            public string DataDirectory
            {
                get { return (map.ContainsKey(NodeName.DATA_DIRECTORY.GetCustomAttributes<NodePropertyAttribute>().ServerName)) ? map[NodeName.DATA_DIRECTORY.GetCustomAttributes<NodePropertyAttribute>().ServerName] : null; }
                set { map[NodeName.DATA_DIRECTORY.GetCustomAttributes<NodePropertyAttribute>().ServerName] = value; }
            }

            /// <summary>
            /// Returns 0 when the port key is absent; otherwise the result of
            /// ConversionUtil.ParseInt with 0 passed as its second argument.
            /// </summary>
            public int StartPort
            {
                get
                {
                    int i = 0;
                    if (map.ContainsKey(GetServerName(NodeName.START_PORT)))
                    {
                        i = ConversionUtil.ParseInt(map[GetServerName(NodeName.START_PORT)], i);
                    }
                    return i;
                }
            }

            /// <summary>
            /// Write-only setters; the values are read back only through GetNodeProperties.
            /// </summary>
            public String StopPort
            {
                set { map[NodeName.STOP_PORT.GetCustomAttributes<NodePropertyAttribute>().ServerName] = value; }
            }

            public String ZookeeperServer
            {
                set { map[NodeName.ZOOKEEPER_SERVER.GetCustomAttributes<NodePropertyAttribute>().ServerName] = value; }
            }

            public String ZookeeperDataDirectory
            {
                set { map[NodeName.ZOOKEEPER_DATA_DIRECTORY.GetCustomAttributes<NodePropertyAttribute>().ServerName] = value; }
            }

            public String ZookeeperPath
            {
                set { map[NodeName.ZOOKEEPER_PATH.GetCustomAttributes<NodePropertyAttribute>().ServerName] = value; }
            }

            public String EmbeddedZookeeper
            {
                set { map[NodeName.ENABLE_EMBEDDED_ZK.GetCustomAttributes<NodePropertyAttribute>().ServerName] = value; }
            }

            /// <summary>
            /// Declaration order is the order in which GetNodeProperties emits keys.
            /// </summary>
            public enum NodeName
            {
                [NodePropertyAttribute(ClientName = "PORTNO", ServerName = "analyticsPort", DefaultValue = "20000", RegistryType = ERegistryType.REG_DWORD)]
                START_PORT,
                [NodePropertyAttribute(ClientName = "INDEXLOCATION", ServerName = "analyticsDataDir", RegistryType = ERegistryType.REG_SZ)]
                DATA_DIRECTORY,
                [NodePropertyAttribute(ClientName = "JVMMAXMEMORY", ServerName = "analyticsMaxJvm", DefaultValue = "4096", RegistryType = ERegistryType.REG_DWORD)]
                JVM_MAX_MEMORY,
                /// <summary>
                /// When no stop port is set, GetValue derives it as start port plus 10 and falls
                /// back to 20010 otherwise.
                /// </summary>
                [NodePropertyAttribute(ClientName = "analytics_stopport", ServerName = "analyticsStopPort", CustomValue = ECustomValue.STOP_INFO, RegistryType = ERegistryType.REG_DWORD, DefaultValue = "20010")]
                STOP_PORT,
                [NodePropertyAttribute(ClientName = "bEnableDataCubeCluster", ServerName = "bEnableDataCubeCluster", DefaultValue = "true", RegistryType = ERegistryType.REG_SZ)]
                ENABLE_DATACUBECLOUD,
                [NodePropertyAttribute(ClientName = "bEmbededZK", ServerName = "bEmbededZK", DefaultValue = "false", RegistryType = ERegistryType.REG_SZ)]
                ENABLE_EMBEDDED_ZK,
                [NodePropertyAttribute(ClientName = "ZkServer", ServerName = "ZkServer", RegistryType = ERegistryType.REG_SZ)]
                ZOOKEEPER_SERVER,
                [NodePropertyAttribute(ClientName = "ZkPath", ServerName = "ZkPath", RegistryType = ERegistryType.REG_SZ)]
                ZOOKEEPER_PATH,
                [NodePropertyAttribute(ClientName = "analyticsZkDataDir", ServerName = "analyticsZkDataDir", RegistryType = ERegistryType.REG_SZ, DefaultValue = "ZkData")]
                ZOOKEEPER_DATA_DIRECTORY,
                [NodePropertyAttribute(ClientName = "PathValidateMode", ServerName = "PathValidateMode", RegistryType = ERegistryType.REG_SZ)]
                PATHVALIDATEMODE,
                [NodePropertyAttribute(ClientName = "PathInfo", ServerName = "PathInfo", RegistryType = ERegistryType.REG_SZ)]
                PATHINFO,
                [NodePropertyAttribute(ClientName = "PullFWConfig", ServerName = "PullFWConfig", RegistryType = ERegistryType.REG_SZ)]
                PULLFWCONFIG
            }

            /// <summary>
            /// Overwrites any existing value for the key.
            /// </summary>
            public void Add(string key, string value)
            {
                map[key] = value;
            }

            /// <summary>
            /// Emits one key per NodeName, using the map value first, then the derived or default
            /// value. Keys with neither are omitted. With only analyticsPort=8983 set, it emits the
            /// port, analyticsMaxJvm 4096, analyticsStopPort 8993, bEnableDataCubeCluster true,
            /// bEmbededZK false and analyticsZkDataDir ZkData.
            /// </summary>
            public AppMsg.KeyInfoList GetNodeProperties()
            {
                AppMsg.KeyInfoList keyInfoList = new AppMsg.KeyInfoList();
                keyInfoList.keyList = new List<AppMsg.RegistryKeyInfo>();
                foreach (NodeName nodeName in EnumExtension.GetValues<NodeName>())
                {
                    String value = null;
                    String regName = NodeProperty.GetServerName(nodeName);
                    String regType = GetRegistryType(nodeName);
                    if (map.ContainsKey(regName))
                    {
                        value = map[regName];
                    }
                    else
                    {
                        String defaultValue = GetValue(nodeName);
                        if (defaultValue != null)
                            value = defaultValue;
                    }
                    if (value != null)
                    {
                        keyInfoList.keyList.Add(new AppMsg.RegistryKeyInfo() { keyName = regName, value = value, type = regType });
                    }
                }
                return keyInfoList;
            }

            /// <summary>
            /// Computes a fallback for a key missing from the map; the derived value wins over the
            /// attribute default when it can be computed.
            /// </summary>
            public String GetValue(NodeName name)
            {
                String value = null;
                NodePropertyAttribute nodeAttribute = name.GetCustomAttributes<NodePropertyAttribute>();
                if (nodeAttribute.CustomValue != ECustomValue.NONE)
                {
                    if ((nodeAttribute.CustomValue == ECustomValue.STOP_INFO) && map.ContainsKey(GetServerName(NodeName.START_PORT)))
                    {
                        int portno;
                        // A non-numeric or non-positive start port leaves value null, so the
                        // attribute default 20010 is used; start port 20000 yields 20010 too.
                        if (int.TryParse(map[GetServerName(NodeName.START_PORT)], out portno) && portno > 0)
                        {
                            value = (portno + 10).ToString();
                        }
                    }
                }
                if (value == null)
                {
                    value = nodeAttribute.DefaultValue;
                }
                return value;
            }
            /// <summary>
            /// Returns "REG_SZ" or "REG_DWORD" for the given key.
            /// </summary>
            public static String GetRegistryType(NodeName name)
            {
                return name.GetCustomAttributes<NodePropertyAttribute>().RegistryType.ToString();
            }

            /// <summary>
            /// The server name doubles as the map key and the registry key name.
            /// </summary>
            public static String GetServerName(NodeName name)
            {
                return name.GetCustomAttributes<NodePropertyAttribute>().ServerName;
            }

            /// <summary>
            /// Returns the raw attribute default without the STOP_INFO derivation that GetValue
            /// applies.
            /// </summary>
            public static String GetDefaultValue(NodeName name)
            {
                return name.GetCustomAttributes<NodePropertyAttribute>().DefaultValue;
            }

            /// <summary>
            /// The client name is the metadata name expected in incoming requests.
            /// </summary>
            public static String GetClientName(NodeName name)
            {
                return name.GetCustomAttributes<NodePropertyAttribute>().ClientName;
            }

            public static Dictionary<string, string> GetClientServeNameMap()
            {
                // Rebuilt on each call; ToDictionary throws on duplicate keys, and the twelve
                // client names declared above are all distinct.
                return EnumExtension.GetValues<NodeName>().ToDictionary(item => GetClientName(item), item => GetServerName(item));
            }
        }
        #endregion
    }
}
