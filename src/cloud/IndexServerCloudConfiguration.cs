/*
 * Validates and carries out create, update and delete requests for index server clouds, working
 * inside the inherited cloud configuration flow. Validation runs first.
 * DoCustomCloudInfoValidation checks the pool information on adds, then passes the nodes and roles
 * to the node and role checks, which throw CustomException at the first rule broken. The update
 * path applies node changes, then the cloud status, then role changes, and each step reads the
 * cloud record in the inherited cloudDbresp, so that record must be loaded first. Deleting a cloud
 * removes its collections, its data source, its database entry and its pseudo client, in that
 * order.
 */
using System;
using System.Linq;
using System.Text;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebDB;
using System.Collections.Generic;
using com.pelvevel.biz.common;
using static DM2WebDB.dmCloud;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.indexing;
using com.pelvevel.biz.indexing.util;
using com.pelvevel.biz.commcell;
using AppMsg;
using OperationType = CommonMsg.OperationType;
using Error = DM2ContentIndexingMsg.Error;
using DM2WebLib.utils;
using System.Threading.Tasks;
using System.Data;
using com.pelvevel.biz.indexing.role;

namespace com.pelvevel.biz.cloud
{
    /*
   * Class to handle cloud index server operations
   */
    public class IndexServerCloudConfiguration : BaseCloudConfiguration
    {
        /// <summary>
        /// Hands the server type straight to the base class and keeps no state of its own. Every
        /// member after this one works on inherited fields such as cloudDbresp, userId and
        /// dmCloudInstance.
        /// </summary>
        public IndexServerCloudConfiguration(AppMsg.CloudServerType servertype) : base(servertype)
        {

        }

        #region Overridden methods

        protected override bool DoCustomCloudInfoValidation(AppMsg.CloudInfo inpCloudInfo)
        {
            // Only an Add must carry a pool with a non-zero cloudId. Other operation types skip
            // this check, because they act on a cloud that already exists.
            if (inpCloudInfo.opType == OperationType.Add && (inpCloudInfo.solrCloudInfo == null || inpCloudInfo.solrCloudInfo.cloudPoolInfo == null || inpCloudInfo.solrCloudInfo.cloudPoolInfo.cloudId == 0))
            {
                throw new CustomException((int)Error.WebErrorCode.CLOUD_INFO_NOT_PROVIDED, "Request doesnt have required index serve pool information");
            }
            // Of the cloud's metadata, only the data directory entry is passed on, keyed by its
            // lower-cased name so the node check can look it up without caring about case. If
            // cloudMetaInfos is null the whole chain yields null, and the node check then reads
            // the directory from the stored cloud instead. Two entries whose names differ only in
            // case become duplicate keys, and ToDictionary rejects duplicate keys with an
            // exception.
            DoCustomNodeOperationValidation(inpCloudInfo.cloudInfoEntity.cloudId, inpCloudInfo.cloudNodes, inpCloudInfo.cloudMetaInfos?.Where(item => SolrCloudConfiguration.NodeProperty.GetClientName(SolrCloudConfiguration.NodeProperty.NodeName.DATA_DIRECTORY).Equals(item.name, StringComparison.InvariantCultureIgnoreCase))?.ToDictionary(item => item.name.ToLower(), item => item.value));
            // Roles are checked only for valid operation types. Whether a role already exists is
            // decided later, in RoleOperation.
            DoCustomRoleOperationValidation(inpCloudInfo.cloudInfoEntity.cloudId, inpCloudInfo.solrCloudInfo?.roles);
            return true;
        }

        // The cloud's metadata as read from its name-value pairs.
        private bool DoCustomNodeOperationValidation(int cloudId, List<AppMsg.CloudNodeInfo> nodesInfo, Dictionary<string, string> metaProperties)
        {
            // Converts the string values to object so the call reaches the overridden overload.
            // Null metadata stays null.
            return DoCustomNodeOperationValidation(cloudId, nodesInfo, metaProperties?.ToDictionary(p => p.Key, p => (object)p.Value));
        }

        protected override bool DoCustomNodeOperationValidation(int cloudId, List<AppMsg.CloudNodeInfo> nodesInfo, Dictionary<string,object> metaProperties)
        {
            // A null node list passes without any checks, so cloud-level requests that carry no
            // nodes are allowed through.
            if (nodesInfo != null)
            {
                if (nodesInfo.Exists(item => !IsValidCloudOpType(item.opType)))
                {
                    throw new CustomException((int)Error.WebErrorCode.INVALID_OPERATION_TYPE, "Invalid operation type provided for node operation");
                }
                // Every node must name a client with a positive id, because later steps key
                // existing nodes and data directory checks on that id.
                if (nodesInfo.Exists(item => item.nodeClientEntity == null || item.nodeClientEntity.clientId <= 0))
                {
                    throw new CustomException((int)Error.WebErrorCode.INVALID_CLOUD_NODE_INFORMATION, "Node information not supplied");
                }
                List<InternalNodeInfoResp> existingNodeIds = null;
                // Existing nodes are fetched only for a cloud that already has an id. When cloudId
                // is 0, existingNodeIds stays null, so any Delete in the request fails the next
                // check.
                if (cloudId > 0)
                {
                    existingNodeIds = dmCloudInstance.GetSolrCloudNodeClientInfoWithStatus(cloudId, false);
                }
                // A Delete is allowed only for a client that is already a node of this cloud,
                // matched by client id. For example, deleting client 7 when the cloud's nodes are
                // 3 and 5 throws INVALID_CLOUD_NODE_INFORMATION.
                if (nodesInfo.Exists(item => item.opType == OperationType.Delete && (existingNodeIds == null || !existingNodeIds.Exists(node => node.ClientId == item.nodeClientEntity.clientId))))
                {
                    throw new CustomException((int)Error.WebErrorCode.INVALID_CLOUD_NODE_INFORMATION, "Nodes supplied doesn't exists in input cloudId " + cloudId);
                }
                // The data directory only matters for nodes being added or changed. A request made
                // up only of deletes skips this block.
                if (nodesInfo.Exists(item => item.opType != OperationType.Delete))
                {
                    // The directory is chosen in this order: the lower-cased data directory key
                    // from the request metadata, then the directory stored for an existing cloud,
                    // then null for a new cloud that gave none.
                    string dataDirectory = metaProperties?.ContainsKey(SolrCloudConfiguration.NodeProperty.GetClientName(SolrCloudConfiguration.NodeProperty.NodeName.DATA_DIRECTORY).ToLower()) == true ? metaProperties[SolrCloudConfiguration.NodeProperty.GetClientName(SolrCloudConfiguration.NodeProperty.NodeName.DATA_DIRECTORY).ToLower()].ToString() : cloudId > 0 ? dmCloudInstance.GetDataDirectory(cloudId) : null;
                    // Each non-delete node is validated in parallel against the same directory.
                    // Only results with a positive errorCode are kept, so an empty list means
                    // every node passed.
                    var results = nodesInfo.Where(i => i.opType != OperationType.Delete).AsParallel().Select(i => ValidateDataInfoOnNode(i.nodeClientEntity.clientId, dataDirectory, cloudId))?.ToList()?.Where(i => i.errorCode > 0)?.Select(i => i)?.ToList();
                    if (results != null && results.Count > 0)
                    {
                        int errorcode = 0;
                        string errorMessage = null;
                        // A single failure is rethrown with its own code and message. Several
                        // failures are merged into one message instead.
                        if (results.Count == 1)
                        {
                            errorcode = results[0].errorCode;
                            errorMessage = results[0].errorMessage;
                        }
                        else
                        {
                            // Each message is appended as ",[msg]" and the leading comma is
                            // removed afterwards. For example, failures "a" and "b" give
                            // ",[a],[b]", which becomes "[a],[b]". Because the parallel query is
                            // not ordered, which failure counts as first, and so which code is
                            // used, can vary between runs.
                            StringBuilder errorXml = new StringBuilder();
                            results.ForEach(i => {
                                errorXml.AppendFormat(",[{0}]", i.errorMessage);
                            });
                            errorcode = results[0].errorCode;
                            errorMessage = errorXml.Remove(0, 1).ToString();
                        }
                        if(errorcode > 0)
                        throw new CustomException(errorcode, errorMessage);
                    }
                }
            }
            return true;
        }

        protected override bool DoCustomRoleOperationValidation(int cloudId, List<AppMsg.RoleBasedInfo> rolesInfo)
        {
            // Only operation types are checked here. Null or empty role lists pass.
            if (rolesInfo != null && rolesInfo.Exists(item => !IsValidCloudOpType(item.operationType)))
            {
                throw new CustomException((int)Error.WebErrorCode.INVALID_OPERATION_TYPE, "Invalid operation type provided for role operation");
            }
            return true;
        }

        
        
        protected override bool DoCustomInstanceCreation(AppMsg.CloudInfo cloudInfo)
        {
            string function = "IndexServerCloudConfiguration:DoCustomInstanceCreation";
            // Without an index server client that has a positive id, nothing is created and false
            // is returned. Every other path either returns true or throws.
            if (cloudInfo?.indexServerClient != null && cloudInfo.indexServerClient.clientId > 0)
            {
                LogUtil.getLogger().DebugLvl(function, Constants.DM2LOGLVL.DM2DebugLevelALL, "Input clientid:[{0}]", cloudInfo.indexServerClient.clientId);
                DataTable dtInstanceInfo =  dmCloudInstance.GetAllIndexServerInstances(cloudInfo.indexServerClient.clientId);
                // Exactly one instance row must come back for the client. No rows and several rows
                // both end in the same exception.
                if (dtInstanceInfo != null && dtInstanceInfo.Rows != null && dtInstanceInfo.Rows.Count == 1)
                {
                    int clusterType = 0;
                    // The cluster type comes from the first column of that row. If it does not
                    // parse, the failure is only logged, clusterType stays 0, and 0 is then
                    // compared like any other value.
                    if (!int.TryParse(dtInstanceInfo.Rows[0][0].ToString(), out clusterType))
                    {
                        LogUtil.getLogger().DebugLvl(function, Constants.DM2LOGLVL.DM2DebugLevelALL, "Invalid cluster type:[{0}]", dtInstanceInfo.Rows[0][0].ToString());
                    }
                    // A Solr server instance is created only for the CTREE server cluster type,
                    // and an error from that creation is rethrown. Any other type throws.
                    if (clusterType == (int)DM2ContentIndexingConstants.IndexingClusterType.CTREE_SERVER)
                    {
                        CVGuiMsg.GenericResp operationResult = CreateSolrServerInstance(cloudInfo.indexServerClient.clientId);
                        if(operationResult != null && operationResult.errorCode > 0)
                            throw new CustomException(operationResult.errorCode, operationResult.errorMessage);
                        return true;
                    }
                    else
                    {
                        throw new CustomException(12701, "Invalid Cluster type provided. Please provide CTREE server cluster type");
                    }
                }
                else
                {
                    throw new CustomException(12701, "Failed to get instance information or multiple intances found");
                }
            }
            return false;
        }

        protected override AppMsg.CloudOperationResp UpdateCloudInfoInternal(AppMsg.CloudInfo cloudInfo)
        {
            string function = "IndexServerCloudConfiguration:UpdateCloudInfoInternal";
            var response = new AppMsg.CloudOperationResp();
            try
            {
                // Nodes are updated before roles. RoleOperation later fetches the cloud's nodes
                // and throws when there are none, so role changes depend on the node changes made
                // here.
                if (cloudInfo.cloudNodes != null && cloudInfo.cloudNodes.Count > 0)
                {
                    // The cloud id comes from the loaded cloudDbresp, not from the request, so the
                    // caller must load cloudDbresp before this point.
                    response.genericResp = UpdateNodeOperationInternal(
                        new AppMsg.NodeOperation
                        {
                            nodes = cloudInfo.cloudNodes,
                            cloudId = cloudDbresp.CloudId
                        });
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(function, Constants.DM2LOGLVL.DM2DebugLevelALL,"Current operation doesn't have any node entries.");
                }
                // The status update and role changes run only if the node step succeeded or was
                // skipped. A failed node step is returned as it is.
                if (response.genericResp == null || response.genericResp.errorCode == 0)
                {
                    UpdateCloudStatus(response.genericResp);
                    if (cloudInfo.solrCloudInfo != null && cloudInfo.solrCloudInfo.roles != null && cloudInfo.solrCloudInfo.roles.Count > 0)
                    {
                        LogUtil.getLogger().DebugLvl(function, Constants.DM2LOGLVL.DM2DebugLevelALL, "Trying to perform role operation");
                        // The role result replaces the node result in the response, so when both
                        // run, only the role outcome is reported.
                        response.genericResp = RoleOperation(new AppMsg.RoleOperation { cloudId = cloudDbresp.CloudId, roles = cloudInfo.solrCloudInfo.roles });
                    }
                    else
                    {
                        LogUtil.getLogger().DebugLvl(function,Constants.DM2LOGLVL.DM2DebugLevelALL, "Current request have empty role operation to perform. Cloud [{0}]", cloudDbresp?.CloudId);
                    }
                }
            }
            catch (CustomException ex)
            {
                // Both catch blocks turn exceptions into an error response rather than rethrowing.
                // CustomException keeps its own code, any other exception gets 12701 and is logged
                // with its stack, and the caller must inspect genericResp.errorCode.
                response.genericResp = common.utils.AddMsgGenericResp(ex.ErrorCode, ex.Message, function);
            }
            catch (Exception ex)
            {
                response.genericResp = common.utils.AddMsgGenericResp(12701, ex.Message, function);
                LogUtil.getLogger().logException(function, ex);
            }
            return response;
        }


        protected override AppMsg.GenericResp UpdateNodeOperationInternal(AppMsg.NodeOperation nodeOperation)
        {
            string function = "IndexServerCloudConfiguration:UpdateNodeOperationInternal";
            var response = new AppMsg.GenericResp();
            try
            {
                // Shares its guard with RoleOperation: both refuse to run until cloudDbresp holds
                // a cloud with a non-zero id.
                if(cloudDbresp == null || cloudDbresp.CloudId == 0)
                {
                    throw new CustomException((int)Error.WebErrorCode.CLOUD_INFO_NOT_FETCHED, "Cloud information not populated for node operation");
                }
                List<AppMsg.CloudNodeInfo> updateNodes = new List<AppMsg.CloudNodeInfo>();
                // Each node is copied with only its operation type, client and a fresh status.
                // Deletes are marked sSuccess at once, and other operations start as sInProgress.
                // Any other fields on the incoming nodes are dropped.
                nodeOperation.nodes.ForEach(i => { updateNodes.Add(new AppMsg.CloudNodeInfo { opType = i.opType, status = i.opType == OperationType.Delete ? AppMsg.OperationStatus.sSuccess : AppMsg.OperationStatus.sInProgress, nodeClientEntity = i.nodeClientEntity }); });
                // This replaces the list on the caller's NodeOperation object, so the caller sees
                // the rebuilt nodes after the call returns.
                nodeOperation.nodes = updateNodes;
                response = dmCloudInstance.UpdateNodeOperation(userId, nodeOperation);
                if (response != null && response.errorCode > 0)
                    throw new CustomException(response.errorCode, response.errorMessage);
            }
            catch (CustomException ex)
            {
                response = common.utils.AddMsgGenericResp(ex.ErrorCode, ex.Message, function);
            }
            catch (Exception ex)
            {
                response = common.utils.AddMsgGenericResp(12701, ex.Message, function);
                LogUtil.getLogger().logException(function, ex);
            }
            return response;
        }

        protected override AppMsg.GenericResp RoleOperation(AppMsg.RoleOperation roleOperation)
        {
            string function = "IndexServerCloudConfiguration:RoleOperation";
            AppMsg.GenericResp resp = null;
            try
            {
                if (cloudDbresp == null || cloudDbresp.CloudId == 0)
                {
                    throw new CustomException((int)Error.WebErrorCode.CLOUD_INFO_NOT_FETCHED, "Cloud information not populated for role operation");
                }
                int cloudId = cloudDbresp.CloudId;
                Dictionary<int, AppMsg.RoleBasedInfo> addRoles = null, deleteRoles = null;
                IndexingWrapper dmCloudConfiguration = new IndexingWrapper();
                // Nodes are fetched with status included. At least one node must be configured,
                // because collections for added roles are built from this node list.
                List<InternalNodeInfoResp> erverNodes = dmCloudInstance.GetSolrCloudNodeClientInfoWithStatus(cloudId, true);
                if (erverNodes == null || erverNodes.Count == 0)
                {
                    throw new CustomException((int)Error.WebErrorCode.SOLR_CLOUDNODE_NOT_CONFIGURED, string.Format("No Nodes were configured for current cloud ({0},{1})", cloudId, cloudDbresp.CloudName));
                }
                List<int> existingRoles = dmCloudInstance.GetSolrCloudRoleInfos(cloudId);
                RoleCreationMap roleCreationMap = RoleCreationMap.GetInstance();

                // Only Add and Delete entries are acted on. Entries with any other operation type
                // are ignored.
                var roleOperations = roleOperation.roles.Where(i => i.operationType == OperationType.Add || i.operationType == OperationType.Delete)
                    .GroupBy(i => i.operationType);
                if (roleOperations != null && roleOperations.Any())
                {
                    foreach(var ops in roleOperations)
                    {
                        // Within each operation type, repeated roleIds are reduced to the first
                        // entry, which keeps the later Dictionary keys unique. For example, two
                        // Adds for role 5 become one Add.
                        var roles = ops.GroupBy(i => i.roleId).Select(i => i.First()).ToDictionary(i => i.roleId, i => i);
                        if (ops.Key == OperationType.Add)
                            addRoles = roles;
                        else if (ops.Key == OperationType.Delete)
                            deleteRoles = roles;
                    }
                }
                // Whenever at least one Add is requested, role 16 is added as well, unless the
                // request already has it or the cloud already holds it.
                if (addRoles != null && !addRoles.ContainsKey(16))
                {
                    if (existingRoles == null || !existingRoles.Contains(16))
                    {
                        addRoles.Add(16, new AppMsg.RoleBasedInfo { operationType = OperationType.Add,roleId= 16 });
                    }
                }
                LogUtil.getLogger().DebugLvl(function, Constants.DM2LOGLVL.DM2DebugLevelALL, "Role ids to process- Add:[{0}] , Delete:[{1}]", addRoles != null ? string.Join(",", addRoles.Keys.ToArray()) : "none", deleteRoles != null ? string.Join(",", deleteRoles.Keys.ToArray()) : "none");
                // Deletes run before adds, so a role that is both deleted and added in one request
                // is removed first and then created again.
                if (deleteRoles != null && deleteRoles.Count > 0)
                {
                    /*
                     * Functionality for deletions of role
                     * 1. Delete the collections for which the role is mapped
                     * 2. Delete the role
                     */
                    foreach (var role in deleteRoles)
                    {
                        // The role's collections are removed before its database entry. Collection
                        // failures there are only logged, so the role entry is still deleted.
                        RemoveRoleUtil(cloudId, role.Key);
                        // Each role is deleted in its own database call. A failure stops the loop,
                        // and roles deleted earlier in it stay deleted.
                        resp = dmCloudInstance.UpdateRoleOperation(userId, new AppMsg.RoleOperation { cloudId = cloudId, roles = new List<AppMsg.RoleBasedInfo> { new AppMsg.RoleBasedInfo { roleId = role.Key,status = OperationStatus.sSuccess,operationType = OperationType.Delete } } });
                        if (resp != null && resp.errorCode > 0)
                            throw new CustomException(resp.errorCode, resp.errorMessage);
                        AnalyticsEngineImpl.RefreshEngineInfo(AnalyticsEngineImpl.EAnalyticsRemoveCaller.SOLR_CLOUD_CONFIGRATION, " remove roles");
                    }
                }
                if (addRoles != null && addRoles.Count > 0)
                {
                    Dictionary<int, List<RoleCreationMap.RoleCollection>> roleCollections;
                    /*
                     * Functionality for only additions of role
                     * 1. Get the collections of each role
                     * 2. Create the collections in solr cloud
                     */

                    if (existingRoles != null && existingRoles.Count > 0)
                    {
                        // Roles the cloud already holds are removed from the add set and are not
                        // created again. For example, with existing roles [16, 3] and requested
                        // adds {16, 5}, only 5 remains.
                        var existingRolesMap = existingRoles.Intersect(addRoles.Keys);
                        if (existingRolesMap != null && existingRolesMap.Any())
                        {
                            int removeCnt = 0;
                            existingRolesMap.ToList().ForEach(i => {
                                if (addRoles.Remove(i))
                                    removeCnt++;
                             });
                            LogUtil.getLogger().DebugLvl(function, Constants.DM2LOGLVL.DM2DebugLevelALL, "Roles [{0}] already exists in the database, those will be skipped.Remove Count is {1}", string.Join(",", existingRolesMap.ToArray()), removeCnt);
                        }
                    }
                    // Only roles for which the map returns collections are processed below. A
                    // requested role with no entry in the result gets no database entry and no
                    // collections.
                    roleCollections = roleCreationMap.GetRoleCollections(addRoles.Keys.ToList());
                    if (roleCollections != null && roleCollections.Count > 0)
                    {
                        foreach (var role in roleCollections)
                        {
                            int currRoleId = role.Key;
                            // The role entry is looked up from the add set, so every role returned
                            // by the map must be one of the keys passed in. Otherwise the lookup
                            // throws and is reported as error 12701.
                            var currRole = addRoles[currRoleId];
                            var roleCollects = role.Value;
                            // The role is recorded as sInProgress, with its meta info, before any
                            // of its collections are created. It moves to sSuccess or sFailed once
                            // its collections are done.
                            resp = dmCloudInstance.UpdateRoleOperation(userId, new AppMsg.RoleOperation { cloudId = cloudId, roles = new List<AppMsg.RoleBasedInfo> { new AppMsg.RoleBasedInfo { operationType = currRole.operationType, roleId = currRoleId, status = AppMsg.OperationStatus.sInProgress, roleMetaInfos = currRole.roleMetaInfos } } });
                            if (resp != null && resp.errorCode > 0)
                                throw new CustomException(resp.errorCode, resp.errorMessage);
                            AnalyticsEngineImpl.RefreshEngineInfo(AnalyticsEngineImpl.EAnalyticsRemoveCaller.SOLR_CLOUD_CONFIGRATION, " add roles");
                            foreach (var collection in roleCollects)
                            {
                                string currCollectionName = collection.CollectioName;
                                // Dynamic collections either have no default collection at all,
                                // when they are template only, or get a name derived from the
                                // cloud name. Static collections keep the name given in the map.
                                if (collection.IsDynamicCollectioName)
                                {
                                    if (collection.IsDynamicCollectionTemplateOnly)
                                    {
                                        LogUtil.getLogger().DebugLvl(function, Constants.DM2LOGLVL.DM2DebugLevelMore, "Current role collection uses dynamic core with just template, ignore creating default collections. Role: [{0}], Source [{1}], SubSource [{2}] ", collection.RoleId, collection.SourceType.ToString(), collection.SubSourceType.ToString());
                                        continue;
                                    }    

                                    currCollectionName = RoleCreationMap.GetRoleCollectionCollectionName(collection, cloudDbresp.CloudName);
                                    LogUtil.getLogger().DebugLvl(function, Constants.DM2LOGLVL.DM2DebugLevelMore, "Current role collection uses dynamic core for Role: [{0}], Source [{1}], SubSource [{2}] with name [{3}]", collection.RoleId, collection.SourceType.ToString(), collection.SubSourceType.ToString(), currCollectionName);

                                }

                                // The request is built for all of the cloud's nodes fetched above,
                                // and the data source name is derived from the cloud name and the
                                // collection name.
                                indexing.internaldc.CollectionInternalReq request = IndexingUtil.GetCollectionRequest(new indexing.datacontract.CollectionReq
                                {
                                    cloudId = cloudId,
                                    collectionName = currCollectionName,
                                    dataSourceName = IndexingUtil.GetDataSourceName(cloudDbresp.CloudName, currCollectionName),
                                    sourceType = collection.SourceType,
                                    subSourceType = collection.SubSourceType
                                }, erverNodes, collection);
                                //Workaround for now until role dependency for collection list work properly
                                if(request.additionalFlags == null)
                                {
                                    // Only a request with no flags gets this default. Flags set by
                                    // GetCollectionRequest are left alone.
                                    request.additionalFlags = new indexing.internaldc.CollectionAdditionalFlags { reuseIfCloudExists = true };
                                }
                                indexing.datacontract.CollectionResp collectionResp = dmCloudConfiguration.CreateIdxCollection(request, userId);
                                // A single failed collection rolls back the role: the collections
                                // it already created are removed, the role is marked sFailed, and
                                // the exception ends the whole operation. Roles finished earlier
                                // in the loop keep their sSuccess status.
                                if (collectionResp != null && collectionResp.error != null && collectionResp.error.errorCode > 0)
                                {
                                    RemoveRoleUtil(cloudId, currRoleId);
                                    dmCloudInstance.UpdateRoleStatus(cloudId, currRoleId, OperationStatus.sFailed);
                                    throw new CustomException(collectionResp.error.errorCode, collectionResp.error.errorMsg);
                                }
                            }
                            // Marked successful only after every collection of the role was
                            // created or skipped.
                            dmCloudInstance.UpdateRoleStatus(cloudId, currRoleId, OperationStatus.sSuccess);
                        }
                    }
                }
            }
            catch(CustomException ex)
            {
                resp = common.utils.AddMsgGenericResp(ex.ErrorCode, ex.Message, function);
            }
            catch (Exception ex)
            {
                resp = common.utils.AddMsgGenericResp(12701, ex.Message, function);
                LogUtil.getLogger().logException(function, ex);
            }
            // resp holds the last database response. If neither adds nor deletes were processed,
            // an empty response is returned instead of null.
            return resp ?? new AppMsg.GenericResp();
        }

        protected override AppMsg.CloudOperationResp DeleteCloudInfoInternal(AppMsg.CloudInfo cloudInfo)
        {
            string function = "IndexServerCloudConfiguration:DeleteCloudInfoInternal";
            var response = new AppMsg.CloudOperationResp();
            try
            {
                int cloudId = cloudInfo.cloudInfoEntity.cloudId;
                // The cloud record is always fetched again here, replacing whatever cloudDbresp
                // held. RemoveRoleUtil and the log lines below read this same field.
                cloudDbresp = dmCloudInstance.GetSolrCloudInfo(cloudId);
                if (cloudDbresp.ErrorCode > 0)
                {
                    response.genericResp = common.utils.AddMsgGenericResp(cloudDbresp.ErrorCode, (string.IsNullOrWhiteSpace(cloudDbresp.ErrorStr) ? "Couldnt fetch any information for input cloud id" + cloudId :
                        cloudDbresp.ErrorStr), function);
                }
                else
                {
                    // The setting defaults to true. When it is on, failures to delete the data
                    // source or the cloud entry are only logged, and the deletion carries on to
                    // the pseudo client.
                    bool isForceDeleteEnabled = dmConf.GetGenericBoolVal("forceCloudDeletion", true);
                    if (isForceDeleteEnabled)
                    {
                        LogUtil.getLogger().Error(function, "Force cloud deletion flag is enabled for cloud id [{0}] and name [{1}]", cloudDbresp.CloudId, cloudDbresp.CloudDisplayName);
                    }
                    //Fetch the list of all collection id associated and call the action to delete them.
                    List<InternalCloudCollectionInfo> cloudCollections = dmCloudInstance.GetCollectionInfoByProperties(cloudId);
                    if (cloudCollections != null && cloudCollections.Count > 0)
                    {
                        LogUtil.getLogger().Error(function, "Following collection will be deleted from cloud [{0}:{1}] - [{2}]", cloudDbresp.CloudId, cloudDbresp.CloudName, string.Join(",", cloudCollections.Select(item => string.Format("\n({0}:{1})", item.DataSourceId, item.CollectionName))));
                        // The bulk delete's HTTP result is only logged. Its status never stops the
                        // steps that follow, whatever the force setting.
                        HttpUtil.HttpResp dmResp = CloudAPI.DeleteBulkCollections(cloudId, cloudCollections, null);
                        LogUtil.getLogger().Error(function, "HttpResponse with status code [{0}] and response [{1}]", dmResp.statusCode, dmResp.responseString);
                    }
                    else
                    {
                        LogUtil.getLogger().Error(function, "No collection exists for current cloudId [{0}]", cloudId);
                    }
                    DatasourceHandler cloudDataSourceMgr = new DatasourceHandler();
                    // The cloud's data source is deleted after its collections and before the
                    // cloud entry itself.
                    DM2ContentIndexingMsg.Error errorCode = cloudDataSourceMgr.DeleteCloudDataSource(userId, cloudId);                                                  
                    if(errorCode != null && errorCode.errorCode > 0)
                    {
                        if (isForceDeleteEnabled)
                        {
                            LogUtil.getLogger().Error(function, "Failed to delete datasource for cloud id [{0}] and name [{1}], with error info [{2}:{3}]", cloudDbresp.CloudId, cloudDbresp.CloudDisplayName,errorCode.errorCode, errorCode.errLogMessage);
                        }
                        else
                        {
                            throw new CustomException(errorCode.errorCode, errorCode.errLogMessage);
                        }
                    }
                    // The request itself is passed to the database layer, which carries out the
                    // cloud-level operation. Its error is handled the same way as the data source
                    // error above.
                    var tempResp = dmCloudInstance.PerformCloudOperation(userId, cloudInfo);
                    if (tempResp.ErrorCode > 0)
                    {
                        if (isForceDeleteEnabled)
                        {
                            LogUtil.getLogger().Error(function, "Failed to perform cloud operation for cloud id [{0}] and name [{1}], with error info [{2}:{3}]", cloudDbresp.CloudId, cloudDbresp.CloudDisplayName,tempResp.ErrorCode, tempResp.ErrorStr);
                        }
                        else
                        {
                            throw new CustomException(tempResp.ErrorCode, tempResp.ErrorStr);
                        }
                    }

                    // The pseudo client is deleted only if it has a positive id and a host name
                    // that is not blank. Its result is logged and never turned into an error.
                    if (cloudDbresp.PseudoClientId > 0 && !string.IsNullOrWhiteSpace((dmClient.GetClientHostName(cloudDbresp.PseudoClientId))))
                    {
                        LogUtil.getLogger().DebugLvl(function, Constants.DM2LOGLVL.DM2DebugLevelMore, "Invoking pseudo client delete for client [{0}]", cloudDbresp.PseudoClientId);
                        var clientDeleteRsp = DeleteClientWrapper(cloudDbresp.PseudoClientId, userId, true);
                        LogUtil.getLogger().Error(function, "Response retrieved for pseudo client delete on client [{0}] is [{1}]", cloudDbresp.PseudoClientId, clientDeleteRsp);
                    }
                    else
                    {
                        LogUtil.getLogger().Error(function, "Pseudoclient entry doesn't exists value [{0}] for cloud [{1}]", cloudDbresp.PseudoClientId, cloudDbresp.CloudDisplayName);
                    }
                    AnalyticsEngineImpl.RefreshEngineInfo(AnalyticsEngineImpl.EAnalyticsRemoveCaller.SOLR_CLOUD_CONFIGRATION, " delete cloud");
                }
            }
            catch (CustomException ex)
            {
                response.genericResp = common.utils.AddMsgGenericResp(ex.ErrorCode, ex.Message, function);
            }
            catch (Exception ex)
            {
                // Unexpected exceptions here get SOLR_CLOUD_DELETE_ISSUE instead of the 12701 used
                // by the other methods, while CustomException keeps its own code.
                response.genericResp = common.utils.AddMsgGenericResp((int)Error.WebErrorCode.SOLR_CLOUD_DELETE_ISSUE, ex.Message, function);
                LogUtil.getLogger().logException(function, ex);
            }
            return response;
        }

        private void RemoveRoleUtil(int cloudId,int roleId)
        {
            string function = "IndexServerCloudConfiguration:RemoveRoleUtil";
            // Collections are found by the role's name. A role with no name yields nothing, and
            // the method then does nothing at all.
            string trsKeyName = AnalyticsEngineImpl.TryGetRoleName(roleId);
            if(!string.IsNullOrWhiteSpace(trsKeyName))
            {
                // Matches the cloud's collections whose roletypename property equals the role
                // name.
                List<InternalCloudCollectionInfo> roleCollectionInfos = dmCloudInstance.GetCollectionInfoByProperties(cloudId, null, null, 0, "roletypename", trsKeyName);
                if (roleCollectionInfos != null && roleCollectionInfos.Count > 0)
                {
                    // Reads cloudDbresp for logging, so it must be loaded before the call. Both
                    // callers load it before calling.
                    LogUtil.getLogger().Error(function, "Following collection will be deleted from cloud [{0}:{1}] for role [{2}:{3}] - [{4}]", cloudDbresp.CloudId, cloudDbresp.CloudName,roleId,trsKeyName, string.Join(",", roleCollectionInfos.Select(item => string.Format("({0}:{1})", item.DataSourceId, item.CollectionName))));
                    // At most three collections are deleted at once. Each iteration creates its
                    // own IndexingWrapper, so no wrapper instance is shared between threads.
                    ParallelOptions parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = 3 };
                    Parallel.ForEach(roleCollectionInfos, parallelOptions, new Action<InternalCloudCollectionInfo>(item =>
                    {
                        IndexingWrapper dmCloudConfiguration = new IndexingWrapper();
                        var errorCode = dmCloudConfiguration.DeleteIdxCollection(userId, item.DataSourceId, null, true, true);
                        // If the current user is denied access to the data source, the delete is
                        // retried once under the user who created that data source. Any other
                        // error gets no retry.
                        if (errorCode != null && errorCode.errorCode > 0 && errorCode.errorCode == (int)Error.WebErrorCode.USER_ACCESS_DENIED_ON_DATASOURCE)
                        {
                            DM2WebDB.dmSecurity securityDB = new DM2WebDB.dmSecurity();
                            int entityOwnerId = securityDB.GetCreatorForEntity(CvEntitiesMsg.EntityType.sDataSource, item.DataSourceId);
                            LogUtil.getLogger().DebugLvl(function, Constants.DM2LOGLVL.DM2DebugLevelMore,"Current user [{0}] doesnt have permission on datasource [{1}:{2}] so impersonating as owner user [{3}]",userId,item.DataSourceId,item.CollectionName, entityOwnerId);
                            errorCode = dmCloudConfiguration.DeleteIdxCollection(entityOwnerId, item.DataSourceId, null, true, true);
                        }
                        // Failures are only logged, and no exception leaves the loop. The caller
                        // carries on, and the role entry is deleted or marked failed even when
                        // some collections remain.
                        if (errorCode != null && errorCode.errorCode > 0)
                        {
                            LogUtil.getLogger().DebugLvl(function,Constants.DM2LOGLVL.DM2DebugLevelMore, "Failed to delete collection {0}, datasourceId {1} and cloudid {2} with error info [{3}:{4}]", item.CollectionName, item.DataSourceId, item.CloudId,errorCode.errorCode, errorCode.errorMsg);
                        }
                        else
                        {
                            LogUtil.getLogger().DebugLvl(function,Constants.DM2LOGLVL.DM2DebugLevelALL, "Collection [{0}:{1}] with cloudid {2} deleted successfully",item.CollectionName, item.DataSourceId ,item.CloudId);
                        }
                        
                    }));
                }
                else
                {
                    // Reached when the role has a name but no collections on this cloud.
                    LogUtil.getLogger().Error(function, "No datasource exists for current cloudId [{0}] and role [{1}:{2}]", cloudId,roleId,trsKeyName);
                }
            }
        }
        #endregion
    }
}
