/*
 * Handles create, reconfigure and delete requests for a cloud, plus node, role and reconfigure
 * requests, and returns each outcome as a response object instead of throwing. Each public entry
 * point first sets the acting user (possibly impersonated), then runs shared validation followed
 * by the subclass's custom hook. It then loads or writes the cloud's database record into the
 * shared field cloudDbresp, calls an overridable internal operation, and may finally promote the
 * cloud's status to COMPLETED. The remaining helpers call the agent on client machines with retry
 * and error mapping, create pseudo clients and instances through XML QAPI requests, and ping an
 * index server. userId and cloudDbresp are instance state that helpers read, so the entry point's
 * setup steps must run before them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using DM2WebLib.Utils;
using System.Threading.Tasks;
using System.Net;
using DM2WebDB;
using com.pelvevel.biz.common;
using static com.pelvevel.biz.common.utils;
using System.Linq;
using com.pelvevel.biz.http;
using com.pelvevel.biz.indexing;
using XmlManagedMsg;
using QAPICsWrapper;
using DM2WebLib;
using CVGuiMsg;
using com.pelvevel.biz.reconfigure;
using DM2WebLib.BrowseUtils;

using System.IO;

namespace com.pelvevel.biz.cloud
{
    /// <summary>
    /// Subclasses supply the three abstract validation hooks and override the internal operations.
    /// The default internal operations throw NotImplementedException, which the entry points catch
    /// and return as UNKNOWN_EXCEPTION responses carrying the exception message.
    /// </summary>
    public abstract class BaseCloudConfiguration : HttpBaseModule, ICloudConfiguration
    {
        /// <summary>
        /// GetDistributedInstanceName returns this by default, so it names the instance in both the
        /// pseudo client request and the instance creation request unless a subclass overrides that
        /// method.
        /// </summary>
        public const string CV_INSTANCE_NAME_INDEX_SERVER_SOLR = "dynamicIndexInstance";
        public const string CV_INSTANCE_NAME_INDEX_SERVER_CTREE = "classicIndexInstance";
        public const string CV_INSTANCE_NAME_DEFAULT = "defaultInstanceName";
        /// <summary>
        /// Database access object used for cloud id lookups, index server, node and role
        /// validation, the cloud write, status updates and node status reads; one per configuration
        /// object.
        /// </summary>
        protected dmCloud dmCloudInstance = new dmCloud();
        /// <summary>
        /// Effective user for the current request, set by InitializeUserInfo at the start of every
        /// public entry point. It is the impersonated user when impersonation is active, and it
        /// feeds permission checks, request payloads and QAPI calls.
        /// </summary>
        protected int userId;
        /// <summary>
        /// Cloud record for the current request: written by PerformCloudOperation in
        /// UpdateCloudInfo, or by GetSolrCloudInfo in the node, role and reconfigure entry points.
        /// UpdateCloudStatus, HasValidNodes and ReconfigureCloudOperation read it, so it must be
        /// set before they run. The async task in UpdateCloudInfo also reads it after the call
        /// returns.
        /// </summary>
        protected dmCloud.InternalCloudInfoResp cloudDbresp = null;
        /// <summary>
        /// Fixed at construction and passed to the index server and node validation calls so the
        /// database checks apply to this kind of server.
        /// </summary>
        protected AppMsg.CloudServerType serverType;
        /// <summary>
        /// Optional impersonation source set through OverrideDefaultAuthModule. When set and not
        /// ignoring impersonation, it replaces both the user id and the QAPI session token.
        /// </summary>
        protected IImpersonateCloudUser impersonateCloudInfo;
        //Range of error codes [12701 - 12760] and [12800 - 12900]
        protected abstract bool DoCustomCloudInfoValidation(AppMsg.CloudInfo inpCloudInfo);
        /// <summary>
        /// Called last by DoBasicNodeOperationValidation, always with null metaProperties from that
        /// caller. Its return value is ignored by UpdateNodeOperation, so rejecting input requires
        /// throwing a CustomException.
        /// </summary>
        protected abstract bool DoCustomNodeOperationValidation(int cloudId, List<AppMsg.CloudNodeInfo> nodesInfo, Dictionary<string, object> metaProperties);
        /// <summary>
        /// Called last by DoBasicRoleOperationValidation, even when rolesInfo.roles is null or
        /// empty. As with the other hooks, only a thrown exception stops the operation.
        /// </summary>
        protected abstract bool DoCustomRoleOperationValidation(int cloudId, List<AppMsg.RoleBasedInfo> rolesInfo);

        public BaseCloudConfiguration(AppMsg.CloudServerType serverType)
        {
            // Stored for the lifetime of the object, so one instance serves one server type.
            this.serverType = serverType;
        }

        /// <summary>
        /// Entry point for CREATE, RECONFIGURE and DELETE. The flow is validation, then either
        /// delete or (for CREATE) name normalization and pseudo client creation, then the database
        /// write, then the internal operation run sync or async. All failures come back in
        /// genericResp rather than as exceptions, and the finally block makes sure the cloud and
        /// pseudo client ids still reach the caller.
        /// </summary>
        public AppMsg.CloudOperationResp UpdateCloudInfo(int inputUserId, AppMsg.CloudInfo cloudInfo, bool async)
        {
            string functionName = nameof(BaseCloudConfiguration) + ":" + nameof(UpdateCloudInfo);
            AppMsg.CloudOperationResp opResp = new AppMsg.CloudOperationResp();
            try
            {
                // The caller's async flag is honored only when the HonorAsync setting is true; the
                // setting defaults to false, so by default every request runs synchronously.
                if (!dmSetting.GetSettingBoolValue("HonorAsync", false))
                {
                    async = false;
                }
                LogUtil.getLogger().DebugLvl(functionName, 1, "Input received for cloud operation performed by user {0} with input {1} in {2} mode", inputUserId, cloudInfo.EncodeWrapper(), async ? "async" : "sync");
                // Must run before validation, because the permission checks and the database
                // validations use the userId field this sets.
                InitializeUserInfo(inputUserId);
                // Besides throwing on bad input, this may fill cloudInfoEntity.cloudId from the
                // cloud name. Its boolean result is not checked here.
                DoBasicCloudInfoValidation(cloudInfo);
                if (cloudInfo.opType == CommonMsg.OperationType.DELETE)
                {
                    // Delete skips the database write and the status update in this method, so it
                    // relies entirely on the subclass's DeleteCloudInfoInternal.
                    opResp = DeleteCloudInfoInternal(cloudInfo);
                }
                else
                {
                    //Do one time instance creation for solr index server if current index server doesn't have an associated instance
                    if (cloudInfo.opType == CommonMsg.OperationType.CREATE && !DoCustomInstanceCreation(cloudInfo))
                    {
                        // The display name is filled from the raw name before the name is
                        // stripped. As a result, the display name keeps the user's original text,
                        // while cloudName becomes the version with special characters removed. If
                        // only the display name is given, the name is copied from it and then
                        // stripped.
                        string cloudName = cloudInfo.cloudInfoEntity.cloudName;
                        var cloudDisplayName = cloudInfo.cloudInfoEntity.cloudDisplayName;
                        if (string.IsNullOrWhiteSpace(cloudDisplayName))
                        {
                            cloudDisplayName = cloudName;
                            cloudInfo.cloudInfoEntity.cloudDisplayName = cloudDisplayName;
                        }
                        if (string.IsNullOrWhiteSpace(cloudName))
                        {
                            cloudName = cloudDisplayName;
                            cloudInfo.cloudInfoEntity.cloudName = cloudName;
                        }
                        // StringUtil.RemoveSpecialCharacters can leave nothing (for example, a
                        // name made only of removed characters); the check that follows turns that
                        // into an input error before any pseudo client is created.
                        cloudName = StringUtil.RemoveSpecialCharacters(cloudName);
                        if (string.IsNullOrWhiteSpace(cloudName))
                        {
                            throw new CustomException(ErrorCode.INPUT_PARSER_ERROR_CODE, "Input request cloud name doesn't have any valid characters");
                        }
                        cloudInfo.cloudInfoEntity.cloudName = cloudName;
                        // The pseudo client is created before the database write. An error here
                        // throws, so PerformCloudOperation never runs and cloudDbresp stays as it
                        // was. A subclass whose DoCustomInstanceCreation returns true skips this
                        // whole block, including the name normalization.
                        GenericResp pseudoOpResp = CreateAnalyticsPseudoClient(cloudInfo);
                        if (pseudoOpResp != null && pseudoOpResp.errorCode > 0)
                        {
                            throw new CustomException(pseudoOpResp.errorCode, pseudoOpResp.errorMessage);
                        }
                    }
                    // Writes the create or reconfigure to the database and keeps the returned
                    // record in the shared field, which later status updates and the finally block
                    // depend on.
                    cloudDbresp = dmCloudInstance.PerformCloudOperation(userId, cloudInfo);
                    if (cloudDbresp.ErrorCode > 0)
                    {
                        // Falls back to a fixed message when the database gives an error code
                        // without text.
                        opResp.genericResp = AddMsgGenericResp(cloudDbresp.ErrorCode, (string.IsNullOrWhiteSpace(cloudDbresp.ErrorStr)) ? "Database operation failed to update cloud info" : cloudDbresp.ErrorStr, functionName);
                    }
                    else
                    {
                        opResp.cloudId = cloudDbresp.CloudId;
                        // In async mode the caller gets SUCCESS_CODE and the new cloud id at once.
                        // The internal operation and status update then run on a background task,
                        // and their outcome is not returned to the caller. That task still reads
                        // this object's userId and cloudDbresp after the method has returned.
                        if (async)
                        {
                            opResp.genericResp = new AppMsg.GenericResp { errorCode = ErrorCode.SUCCESS_CODE };
                            TaskFactory factory = new TaskFactory();
                            factory.StartNew(() =>
                            {
                                AppMsg.CloudOperationResp tempResp = UpdateCloudInfoInternal(cloudInfo);
                                if (tempResp != null)
                                {
                                    UpdateCloudStatus(tempResp.genericResp);
                                }
                            });
                            LogUtil.getLogger().DebugLvl(functionName, 1, "Returning async response processing to client for cloudId {0}", opResp.cloudId);
                        }
                        else
                        {
                            // In sync mode, a non-null internal response replaces opResp as a
                            // whole, including its cloudId. The finally block then puts the
                            // database cloud id back. A null internal response keeps the
                            // database-only response, whose genericResp is unset.
                            AppMsg.CloudOperationResp internalResp = UpdateCloudInfoInternal(cloudInfo);

                            if (internalResp != null)
                            {
                                opResp = internalResp;
                                UpdateCloudStatus(opResp.genericResp);
                            }
                        }
                    }
                }
            }
            catch (CustomException exp)
            {
                // Validation and pseudo client failures arrive here with their own codes; any HTTP
                // status set by validation stays in place.
                opResp.genericResp = AddMsgGenericResp(exp.ErrorCode, exp.Message, functionName);
            }
            catch (Exception exp)
            {
                // Anything unexpected, including NotImplementedException from a non-overridden
                // internal operation, is reported as UNKNOWN_EXCEPTION and its stack is logged.
                opResp.genericResp = AddMsgGenericResp(ErrorCode.UNKNOWN_EXCEPTION, exp.Message, functionName);
                LogUtil.getLogger().logException(functionName, exp);
            }
            finally
            {
                // Runs on success and failure alike. When cloudDbresp is null, the lifted
                // comparison is false and nothing is copied. Otherwise, a failed internal step
                // still reports which cloud and pseudo client were created.
                if (cloudDbresp?.CloudId > 0)
                {
                    opResp.cloudId = cloudDbresp.CloudId;
                }
                if (cloudDbresp?.PseudoClientId > 0)
                {
                    opResp.pseudoClientId = cloudDbresp.PseudoClientId;
                }
                
            }

            // Logs the effective userId, which differs from inputUserId when impersonation is
            // active.
            LogUtil.getLogger().DebugLvl(functionName, 1, "Response returned for cloud operation performed by user {0} is {1}", userId, opResp.EncodeWrapper());
            return opResp;
        }

        /// <summary>
        /// Entry point for adding or changing nodes on an existing cloud. It validates the request,
        /// loads the cloud record, runs the subclass's node operation, and then may mark the cloud
        /// COMPLETED. Starts from SUCCESS_CODE, and any exception replaces that with an error
        /// response.
        /// </summary>
        public AppMsg.GenericResp UpdateNodeOperation(int inputUserId, AppMsg.NodeOperation nodesInfo)
        {
            string functionName = nameof(BaseCloudConfiguration) + ":" + nameof(UpdateNodeOperation);
            AppMsg.GenericResp nodeOpResp = new AppMsg.GenericResp { errorCode = ErrorCode.SUCCESS_CODE };
            try
            {
                LogUtil.getLogger().DebugLvl(functionName, 1, "Input received for node operation performed by user {0} with input {1}", inputUserId, nodesInfo.EncodeWrapper());
                InitializeUserInfo(inputUserId);
                DoBasicNodeOperationValidation(nodesInfo);
                // Loaded after validation so UpdateCloudStatus and HasValidNodes can read the
                // cloud's id and current status.
                cloudDbresp = dmCloudInstance.GetSolrCloudInfo(nodesInfo.cloudId);

                nodeOpResp = UpdateNodeOperationInternal(nodesInfo);

                // A null response from the internal operation counts as success in
                // UpdateCloudStatus.
                UpdateCloudStatus(nodeOpResp);

            }
            catch (CustomException exp)
            {
                nodeOpResp = AddMsgGenericResp(exp.ErrorCode, exp.Message, functionName);
            }
            catch (Exception exp)
            {
                nodeOpResp = AddMsgGenericResp(ErrorCode.UNKNOWN_EXCEPTION, exp.Message, functionName);
                LogUtil.getLogger().logException(functionName, exp);
            }
            LogUtil.getLogger().DebugLvl(functionName, 1, "Response returned for node operation performed by user {0} is {1}", userId, nodeOpResp.EncodeWrapper());
            return nodeOpResp;
        }
        /// <summary>
        /// Same flow as UpdateNodeOperation, but for roles: role validation, then cloud record
        /// load, then RoleOperation, then a status update.
        /// </summary>
        public AppMsg.GenericResp UpdateRoles(int inputUserId, AppMsg.RoleOperation rolesInfo)
        {
            string functionName = nameof(BaseCloudConfiguration) + ":" + nameof(UpdateRoles);
            AppMsg.GenericResp nodeOpResp = new AppMsg.GenericResp { errorCode = ErrorCode.SUCCESS_CODE };
            try
            {
                LogUtil.getLogger().DebugLvl(functionName, 1, "Input received for role operation performed by user {0} with input {1}", inputUserId, rolesInfo.EncodeWrapper());
                InitializeUserInfo(inputUserId);
                DoBasicRoleOperationValidation(rolesInfo);
                // Needed by UpdateCloudStatus, and by any subclass RoleOperation that reads the
                // cloud record.
                cloudDbresp = dmCloudInstance.GetSolrCloudInfo(rolesInfo.cloudId);

                nodeOpResp = RoleOperation(rolesInfo);

                UpdateCloudStatus(nodeOpResp);

            }
            catch (CustomException exp)
            {
                nodeOpResp = AddMsgGenericResp(exp.ErrorCode, exp.Message, functionName);
            }
            catch (Exception exp)
            {
                nodeOpResp = AddMsgGenericResp(ErrorCode.UNKNOWN_EXCEPTION, exp.Message, functionName);
                LogUtil.getLogger().logException(functionName, exp);
            }
            LogUtil.getLogger().DebugLvl(functionName, 1, "Response returned for node operation performed by user {0} is {1}", userId, nodeOpResp.EncodeWrapper());
            return nodeOpResp;
        }
        /// <summary>
        /// Reapplies a cloud's stored configuration. The response starts empty rather than as
        /// SUCCESS_CODE, and ReconfigureCloudOperation may return null, which is why the final log
        /// uses a null-conditional call.
        /// </summary>
        public AppMsg.GenericResp ReconfigureCloud(int inputUserId, AppMsg.CloudInfo cloudInfo)
        {
            string functionName = nameof(BaseCloudConfiguration) + ":" + nameof(ReconfigureCloud);
            AppMsg.GenericResp nodeOpResp = new AppMsg.GenericResp { };
            try
            {
                LogUtil.getLogger().DebugLvl(functionName, 1, "Input received for reconfigure operation performed by user {0} with input {1}", inputUserId, cloudInfo.EncodeWrapper());
                InitializeUserInfo(inputUserId);
                DoBasicReconfigureCloudOperationValidation(cloudInfo);
                // ReconfigureCloudOperation requires this record; without a non-zero CloudId it
                // returns an error instead of reconfiguring.
                cloudDbresp = dmCloudInstance.GetSolrCloudInfo(cloudInfo.cloudInfoEntity.cloudId);

                nodeOpResp = ReconfigureCloudOperation(cloudInfo);

                UpdateCloudStatus(nodeOpResp);

            }
            catch (CustomException exp)
            {
                nodeOpResp = AddMsgGenericResp(exp.ErrorCode, exp.Message, functionName);
            }
            catch (Exception exp)
            {
                nodeOpResp = AddMsgGenericResp(ErrorCode.UNKNOWN_EXCEPTION, exp.Message, functionName);
                LogUtil.getLogger().logException(functionName, exp);
            }
            LogUtil.getLogger().DebugLvl(functionName, 1, "Response returned for reconfigure cloud operation performed by user {0} is {1}", userId, nodeOpResp?.EncodeWrapper());
            return nodeOpResp;
        }

        /// <summary>
        /// Takes effect only for entry points called after it, because InitializeUserInfo and
        /// GetQsdkToken read the field each time they run.
        /// </summary>
        public void OverrideDefaultAuthModule(IImpersonateCloudUser impersonateCloudInfo)
        {
            this.impersonateCloudInfo = impersonateCloudInfo;
        }

        ///<summary> Basic validations done is as follows:
        ///<li>InpCloudInfo cannot be null.</li>
        ///<li>Operation type cannot be outside defined range <see cref="CommonMsg.OperationType"/> and UNKNOWN is not applicable during this operation</li>
        ///<li>Solr cloud Name which is unique or ID should be provided when deleting</li>
        ///</summary>
        protected bool DoBasicCloudInfoValidation(AppMsg.CloudInfo inpCloudInfo)
        {
            string functionName = nameof(BaseCloudConfiguration) + ":" + nameof(DoBasicCloudInfoValidation);

            // SetStatus records HTTP 412 on the module before the exception is thrown, so the
            // caller sees both the HTTP status and the error code from the catch in the entry
            // point.
            if (inpCloudInfo == null)
            {
                SetStatus(HttpStatusCode.PreconditionFailed);
                throw new CustomException(ErrorCode.NOT_PROVIDED_CLOUD_INFO_ERROR_CODE, "Cloud information not provided");
            }

            if (!IsValidCloudOpType(inpCloudInfo.opType))
            {
                SetStatus(HttpStatusCode.PreconditionFailed);
                throw new CustomException(12721, "Invalid operation type provided. Value " + inpCloudInfo.opType);
            }

            // The entity must identify the cloud by at least one of name, display name or id. A
            // CREATE carrying only a display name passes this check.
            if (inpCloudInfo.cloudInfoEntity == null ||
                    (inpCloudInfo.cloudInfoEntity.cloudName == null &&
                    inpCloudInfo.cloudInfoEntity.cloudDisplayName == null &&
                    inpCloudInfo.cloudInfoEntity.cloudId == 0))
            {
                SetStatus(HttpStatusCode.PreconditionFailed);
                throw new CustomException(ErrorCode.NOT_PROVIDED_CLOUD_INFO_ERROR_CODE, "Cloud information not provided");
            }

            // Only the name is used to resolve an id; a request with just a display name keeps
            // cloudId at 0.
            if (inpCloudInfo.cloudInfoEntity.cloudId == 0 && inpCloudInfo.cloudInfoEntity.cloudName != null)
            {
                inpCloudInfo.cloudInfoEntity.cloudId = dmCloudInstance.GetCloudIdFromCloudName(inpCloudInfo.cloudInfoEntity.cloudName);
            }
            // The permission check runs only once an id is known. A request whose id stays 0 skips
            // it here and is stopped below if it is a DELETE or RECONFIGURE.
            if (inpCloudInfo.cloudInfoEntity.cloudId > 0 && !CloudUtils.DoCheckCloudPermission(inpCloudInfo.cloudInfoEntity.cloudId, userId, 0, inpCloudInfo.opType))
            {
                SetStatus(HttpStatusCode.Unauthorized);
                throw new CustomException(ErrorCode.NO_PERMISSION_CLOUD_ERROR_CODE, "Permission denied on cloud");
            }

            // These two operations act on an existing cloud, so they need an id after the name
            // lookup above.
            if (inpCloudInfo.opType == CommonMsg.OperationType.DELETE || inpCloudInfo.opType == CommonMsg.OperationType.RECONFIGURE)
            {
                if (inpCloudInfo.cloudInfoEntity.cloudId == 0)
                {
                    SetStatus(HttpStatusCode.PreconditionFailed);
                    throw new CustomException(ErrorCode.NOT_PROVIDED_CLOUD_ID_ERROR_CODE, "Cloud Id not supplied for current operation type.");
                }
            }
            //Checking index server duplication with the same server name
            LogUtil.getLogger().Error(nameof(DoBasicCloudInfoValidation), "CloudId :{0}", inpCloudInfo.cloudInfoEntity.cloudId);
            // Runs a chain of checks: server duplication first, then nodes, then roles. Each later
            // check runs only if the previous one returned no positive error code, and resp always
            // holds the latest result. DELETE skips the node and role checks.
            AppMsg.GenericResp resp = dmCloudInstance.ValidateIndexServer(userId, inpCloudInfo, serverType);
            if (!(resp?.errorCode > 0) && inpCloudInfo.opType != CommonMsg.OperationType.DELETE)
            {
                if (inpCloudInfo.cloudNodes?.Count > 0)
                {
                    AppMsg.NodeOperation nodeOperation = new AppMsg.NodeOperation { cloudId = inpCloudInfo.cloudInfoEntity.cloudId, nodes = inpCloudInfo.cloudNodes };
                    // The CREATE flag and the pool cloud id (0 when absent) are passed so node
                    // validation can tell new clouds apart from existing ones.
                    resp = dmCloudInstance.ValidateIndexServerNode(userId, nodeOperation, serverType, inpCloudInfo.opType == CommonMsg.OperationType.CREATE, inpCloudInfo.solrCloudInfo?.cloudPoolInfo?.cloudId ?? 0);
                }
                if (!(resp?.errorCode > 0) && inpCloudInfo.solrCloudInfo?.roles?.Count > 0)
                {
                    AppMsg.RoleOperation roleOperation = new AppMsg.RoleOperation { cloudId = inpCloudInfo.cloudInfoEntity.cloudId, roles = inpCloudInfo.solrCloudInfo.roles };
                    resp = dmCloudInstance.ValidateIndexServerRole(userId, roleOperation, inpCloudInfo.opType == CommonMsg.OperationType.CREATE);
                }
            }
            // The localized text replaces only the message. The thrown code is still
            // resp.errorCode, not the code returned by GetLocalizedErrMsg.
            if (resp?.errorCode > 0)
            {
                SetStatus(HttpStatusCode.PreconditionFailed);
                Tuple<int, string> error_detail = GetLocalizedErrMsg(resp.errorCode, resp.errorMessage, inpCloudInfo.cloudInfoEntity.cloudDisplayName);
                resp.errorMessage = error_detail.Item2;
                throw new CustomException(resp.errorCode, resp.errorMessage);
            }

            // The hook's result becomes this method's result, but UpdateCloudInfo ignores it, so a
            // custom validation must throw to reject input.
            return DoCustomCloudInfoValidation(inpCloudInfo);
        }

        /// <summary>
        /// Rewrites only invalid-argument errors: either code variant maps to
        /// ErrorCode.INDEX_SERVER_INVALID_ARGUMENTS_CODE, with a localized message filled from
        /// paramsInOrder. Any other code returns UNKNOWN_EXCEPTION with the original message
        /// unchanged. For example, input code 500 with message "x" yields (UNKNOWN_EXCEPTION, "x").
        /// </summary>
        private Tuple<int, string> GetLocalizedErrMsg(long errorCode, string errorMsg, params string[] paramsInOrder)
        {
            LocalizedMessage lobj = new LocalizedMessage();
            List<string> translatedParamsInOrder = new List<string>();
            int errcode = ErrorCode.UNKNOWN_EXCEPTION;
            string localizedMsg = errorMsg;
            if (errorCode == CsErrCodes.INDEX_SERVER_INVALID_ARGUMENTS_CODE || errorCode == ErrorCode.INDEX_SERVER_INVALID_ARGUMENTS_CODE)
            {
                errcode = ErrorCode.INDEX_SERVER_INVALID_ARGUMENTS_CODE;
                if (paramsInOrder != null)
                {
                    foreach (var param in paramsInOrder)
                        translatedParamsInOrder.Add(param);
                }
                localizedMsg = lobj.getLocalizedMessage(ErrorCode.INDEX_SERVER_INVALID_ARGUMENTS_CODE, translatedParamsInOrder);
            }
            return Tuple.Create(errcode, localizedMsg);
        }

        /// <summary>
        /// Unlike cloud info validation, the missing-info and permission failures here set no HTTP
        /// status. Node validation runs as a non-create operation with pool cloud id 0.
        /// </summary>
        protected bool DoBasicNodeOperationValidation(AppMsg.NodeOperation nodeOperation)
        {
            if (nodeOperation == null || nodeOperation.cloudId == 0)
            {
                throw new CustomException(ErrorCode.NOT_PROVIDED_CLOUD_INFO_ERROR_CODE, "Cloud information not provided");
            }
            if (!CloudUtils.DoCheckCloudPermission(nodeOperation.cloudId, userId, 0))
            {
                throw new CustomException(ErrorCode.NO_PERMISSION_CLOUD_ERROR_CODE, "Permission denied on cloud");
            }
            AppMsg.GenericResp resp = dmCloudInstance.ValidateIndexServerNode(userId, nodeOperation, serverType, false, 0);
            if (resp?.errorCode > 0)
            {
                SetStatus(HttpStatusCode.PreconditionFailed);
                throw new CustomException(resp.errorCode, resp.errorMessage);
            }
            return DoCustomNodeOperationValidation(nodeOperation.cloudId, nodeOperation.nodes, null);
        }

        /// <summary>
        /// Roles are checked against the database only when the list is non-empty. The custom hook
        /// still runs with whatever list was sent.
        /// </summary>
        protected bool DoBasicRoleOperationValidation(AppMsg.RoleOperation rolesInfo)
        {
            if (rolesInfo == null || rolesInfo.cloudId == 0)
            {
                throw new CustomException(ErrorCode.NOT_PROVIDED_CLOUD_INFO_ERROR_CODE, "Cloud information not provided");
            }
            if (!CloudUtils.DoCheckCloudPermission(rolesInfo.cloudId, userId, 0))
            {
                throw new CustomException(ErrorCode.NO_PERMISSION_CLOUD_ERROR_CODE, "Permission denied on cloud");
            }
            // Logs the cloud id being validated; the level used has no effect on the flow.
            LogUtil.getLogger().Error(nameof(DoBasicRoleOperationValidation), "CloudId :{0}", rolesInfo.cloudId);
            AppMsg.GenericResp resp = null;
            if (rolesInfo?.roles?.Count > 0)
            {
                resp = dmCloudInstance.ValidateIndexServerRole(userId, rolesInfo, false);
                if (resp?.errorCode > 0)
                {
                    SetStatus(HttpStatusCode.PreconditionFailed);
                    throw new CustomException(resp.errorCode, resp.errorMessage);
                }
            }
            return DoCustomRoleOperationValidation(rolesInfo.cloudId, rolesInfo.roles);
        }

        /// <summary>
        /// Checks only the id and the caller's permission. No index server, node or role validation
        /// runs for reconfigure.
        /// </summary>
        protected bool DoBasicReconfigureCloudOperationValidation(AppMsg.CloudInfo cloudInfo)
        {
            if (cloudInfo?.cloudInfoEntity?.cloudId <= 0)
            {
                throw new CustomException(ErrorCode.NOT_PROVIDED_CLOUD_INFO_ERROR_CODE, "Cloud information not provided");
            }
            if (!CloudUtils.DoCheckCloudPermission(cloudInfo.cloudInfoEntity.cloudId, userId, 0))
            {
                throw new CustomException(ErrorCode.NO_PERMISSION_CLOUD_ERROR_CODE, "Permission denied on cloud");
            }
            return true;
        }
        /// <summary>
        /// The default false makes UpdateCloudInfo normalize names and create a pseudo client on
        /// CREATE. An override returning true skips both.
        /// </summary>
        protected virtual bool DoCustomInstanceCreation(AppMsg.CloudInfo cloudInfo)
        {
            return false;
        }

        /// <summary>
        /// Overrides must return the operation's result; a null return keeps the caller's
        /// database-only response. Without an override, the thrown exception becomes
        /// UNKNOWN_EXCEPTION.
        /// </summary>
        protected virtual AppMsg.CloudOperationResp UpdateCloudInfoInternal(AppMsg.CloudInfo cloudInfo)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Called for DELETE after validation, and its response is returned to the caller
        /// unchanged.
        /// </summary>
        protected virtual AppMsg.CloudOperationResp DeleteCloudInfoInternal(AppMsg.CloudInfo cloudInfo)
        {
            throw new NotImplementedException();
        }

        protected virtual AppMsg.GenericResp UpdateNodeOperationInternal(AppMsg.NodeOperation nodesInfo)
        {
            throw new NotImplementedException();
        }
        protected virtual AppMsg.GenericResp RoleOperation(AppMsg.RoleOperation roleOperation)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// The configuration that gets reapplied is read from the properties stored on the cloud's
        /// pseudo client, found by cloudDbresp.PseudoClientId. It is then pushed through
        /// UpdateCloudInfoInternal as a RECONFIGURE. Errors are returned, not thrown.
        /// </summary>
        protected virtual AppMsg.GenericResp ReconfigureCloudOperation(AppMsg.CloudInfo roleOperation)
        {
            string functionName = nameof(BaseCloudConfiguration) + ":" + nameof(ReconfigureCloud);
            AppMsg.GenericResp nodeOpResp = new AppMsg.GenericResp();
            try
            {
                if (cloudDbresp == null || cloudDbresp.CloudId == 0)
                {
                    throw new CustomException(ErrorCode.NOT_PROVIDED_CLOUD_INFO_ERROR_CODE, "Cloud information not populated for reconfigure operation");
                }
                // Queried as the effective user, so the impersonated user's permissions apply when
                // impersonation is on.
                var clientPropertiesResp = new dmClient().GetClientProperties(new AppMsg.GetClientPropertiesRequest
                {
                    processinginstructioninfo = new CvEntitiesMsg.ProcessingInstructionInfo { user = new CvEntitiesMsg.UserEntity { userId = userId } },
                    association = new AppMsg.Associations { entity = new List<CvEntitiesMsg.GenericEntity> { new CvEntitiesMsg.GenericEntity { clientId = cloudDbresp.PseudoClientId } } }
                });

                if (clientPropertiesResp == null)
                {
                    nodeOpResp = AddMsgGenericResp(ErrorCode.FIREWALL_UPDATE_FAILED, "Couldn't fetch any client properties response for pseudoclient", functionName);
                }
                else if (clientPropertiesResp.errors != null && clientPropertiesResp.errors.Count > 0 && clientPropertiesResp.errors[0].errorCode > 0)
                {
                    // Only the first error entry is looked at; its code is cast from the
                    // response's type to int.
                    nodeOpResp = AddMsgGenericResp((int)clientPropertiesResp.errors[0].errorCode, clientPropertiesResp.errors[0].errorString, functionName);
                }
                else if (clientPropertiesResp?.clientProperties?.FirstOrDefault()?.pseudoClientInfo?.distributedClusterInstanceProperties?.clusterConfig?.cloudInfo != null)
                {
                    var cloudInfo = clientPropertiesResp.clientProperties[0].pseudoClientInfo.distributedClusterInstanceProperties.clusterConfig.cloudInfo;
                    //Don't want roles info to be passed.
                    if (cloudInfo.solrCloudInfo?.roles != null)
                    {
                        // Clearing roles keeps the reapply from repeating role changes.
                        cloudInfo.solrCloudInfo.roles = null;
                    }
                    cloudInfo.opType = CommonMsg.OperationType.RECONFIGURE;
                    //Discarding unsuccessful node deletions
                    if (cloudInfo.cloudNodes?.Count > 0)
                    {
                        // For example, three stored nodes with one FAILED leave two nodes, and
                        // both are reapplied as RECONFIGURE.
                        cloudInfo.cloudNodes.RemoveAll(i => i.status == AppMsg.OperationStatus.FAILED);
                        cloudInfo.cloudNodes.ForEach(i => i.opType = CommonMsg.OperationType.RECONFIGURE);
                    }
                    // Passes on null when the internal operation returns null.
                    nodeOpResp = UpdateCloudInfoInternal(cloudInfo)?.genericResp;
                }
                else
                {
                    nodeOpResp = AddMsgGenericResp(ErrorCode.FIREWALL_UPDATE_FAILED, "Couldn't fetch client properties for pseudoclient", functionName);
                }
            }
            catch (CustomException exp)
            {
                nodeOpResp = AddMsgGenericResp(exp.ErrorCode, exp.Message, functionName);
            }
            catch (Exception exp)
            {
                nodeOpResp = AddMsgGenericResp(ErrorCode.UNKNOWN_EXCEPTION, exp.Message, functionName);
                LogUtil.getLogger().logException(functionName, exp);
            }
            return nodeOpResp;
        }

        ///<summary>
        /// Valid operation types are <see cref="CommonMsg.OperationType.CREATE"/>, <see cref="CommonMsg.OperationType.RECONFIGURE"/> and <see cref="CommonMsg.OperationType.DELETE"/>
        /// <returns> true : valid operation mode and any other value is invalid operation mode</returns>
        ///</summary>
        protected bool IsValidCloudOpType(CommonMsg.OperationType inpType)
        {
            // Anything outside these three, such as UNKNOWN, is rejected by
            // DoBasicCloudInfoValidation with code 12721.
            HashSet<CommonMsg.OperationType> acceptedSet = new HashSet<CommonMsg.OperationType> { CommonMsg.OperationType.CREATE, CommonMsg.OperationType.RECONFIGURE, CommonMsg.OperationType.DELETE };
            return acceptedSet.Contains(inpType);

        }

        /// <summary>
        /// Acts only when the last response succeeded or is null, and only when the stored status
        /// is PARTIALLY_COMMITTED or FAILED. For example, a FAILED cloud whose nodes all report
        /// COMPLETED is set to COMPLETED in both the database and cloudDbresp. cloudDbresp must be
        /// non-null before this is called.
        /// </summary>
        protected void UpdateCloudStatus(AppMsg.GenericResp genericResp)
        {
            if (genericResp == null || genericResp.errorCode == ErrorCode.SUCCESS_CODE)
            {
                if (cloudDbresp.status == AppMsg.OperationStatus.PARTIALLY_COMMITTED || cloudDbresp.status == AppMsg.OperationStatus.FAILED)
                {
                    //Since current status is currently not available in framework, incase nodes are there then make cloud active
                    if (HasValidNodes())
                    {
                        dmCloudInstance.UpdateCloudStatus(cloudDbresp.CloudId, AppMsg.OperationStatus.COMPLETED);
                        cloudDbresp.status = AppMsg.OperationStatus.COMPLETED;
                    }
                }
            }
        }
        /// <summary>
        /// Sends the key list as JSON to the analytics service on the client through the managed
        /// wrapper, then maps the agent's result. It returns true on success and throws
        /// CustomException otherwise, so it never returns false.
        /// </summary>
        protected bool InvokeClientCode(int clientId, AppMsg.KeyInfoList keyLists)
        {
            string functionName = nameof(BaseCloudConfiguration) + ":" + nameof(InvokeClientCode);
            string jsonStr = keyLists.EncodeWrapper();
            LogUtil.getLogger().DebugLvl(functionName, 1, "Request received for client machine [{0}] with property [{1}]", clientId, jsonStr);
            // Starts at -1 and is filled by the wrapper through ref; ValidateReturnErrorCode
            // treats anything other than SUCCESS_CODE as a failure.
            int errcode = -1;
            bool ret = false;
            using (var cvAnalyticsInterface = new CVCICliWrapper.ManagedCVAnalyticsOperation())
            {

                int retryCount = 0;
                // At most three calls. Each call that returns 12728 is followed by a 3 second
                // sleep, including the third, so a persistent 12728 costs about 9 seconds before
                // being mapped as an error.
                while (retryCount < 3)
                {
                    ret = cvAnalyticsInterface.BringUpCloudAnalyticsService(clientId, (int)GetDistributedClusterType(), ref errcode, jsonStr);
                    //Retry until locks is freed.
                    if (errcode != 12728) break;
                    Thread.Sleep(3000);
                    retryCount++;
                }

            }
            string errorMsg = null;
            // Some agent codes, such as the port-check success codes, map to SUCCESS_CODE even
            // when the returned flag is false.
            int errorCode = ValidateReturnErrorCode(ret, clientId, errcode, keyLists, ref errorMsg);
            if (errorCode == ErrorCode.SUCCESS_CODE)
            {
                LogUtil.getLogger().Error(functionName, $"Client updated with cvd response [code [{errcode}] , flag [{ret}] and mapped error information [{errorCode} : {errorMsg}]");
            }
            else
            {
                LogUtil.getLogger().Error(functionName, "Client update failed with cvd return code [{3}], mapped error code {0}, message [{1}] and return value {2}", errorCode, errorMsg, ret, errcode);
                throw new CustomException(errorCode, errorMsg);
            }
            return true;
        }

        /// <summary>
        /// Unlike InvokeClientCode, this makes a single attempt and never throws for agent
        /// failures. Success requires both a true return and error code 0. On failure the agent's
        /// code is kept when positive, otherwise CLOUD_DELETE_FAILED_ERROR_CODE is used.
        /// </summary>
        protected AppMsg.GenericResp InvokeDeleteClientCode(int clientId)
        {
            string functionName = nameof(BaseCloudConfiguration) + ":" + nameof(InvokeDeleteClientCode);
            LogUtil.getLogger().DebugLvl(functionName, 1, "Uninstalling analytics engine on cientId {0} ", clientId);
            AppMsg.GenericResp genericResp = new AppMsg.GenericResp();
            using (var cvAnalyticsInterface = new CVCICliWrapper.ManagedCVAnalyticsOperation())
            {
                int errorcode = -1;

                bool ret = cvAnalyticsInterface.BringDownCloudAnalyticsService(clientId, (int)GetDistributedClusterType(), ref errorcode);
                if (ret && errorcode == 0)
                {
                    LogUtil.getLogger().DebugLvl(functionName, 1, "Analytics service uninstalled successfully in client [{0}]", clientId);
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(functionName, 1, "Client uninstall failed for {2} and returned error code {0} and return value {1}", errorcode, ret, clientId);
                    genericResp.errorCode = (errorcode > 0) ? errorcode : ErrorCode.CLOUD_DELETE_FAILED_ERROR_CODE;
                    genericResp.errorMessage = $"Failed to delete cloud on node id {clientId}";
                }

            }

            return genericResp;
        }

        /// <summary>
        /// True only when the cloud has at least one node and every node reports COMPLETED. For
        /// example, two COMPLETED nodes give true, one COMPLETED and one FAILED give false, and no
        /// nodes give false.
        /// </summary>
        protected bool HasValidNodes()
        {
            List<dmCloud.InternalNodeInfoResp> cloudNodeInfo = dmCloudInstance.GetSolrCloudNodeClientInfoWithStatus(cloudDbresp.CloudId, false);
            if (cloudNodeInfo != null && cloudNodeInfo.Count > 0)
            {
                return !cloudNodeInfo.Exists(i => i.Status != AppMsg.OperationStatus.COMPLETED);
            }
            return false;
        }

        /*Pseudo client and instance creation/create start*/
        ///<summary>Override based on multi index server needs</summary>
        protected virtual AppMsg.CreatePseudoClientRequest GetCreatePseudoClientRequest(AppMsg.CloudInfo cloudInfo)
        {
            // Builds a VIRTUAL_SERVER pseudo client named after the display name, carrying the
            // full cloud info as its cluster config. Instance name, cluster type and storage
            // policy come from the overridable getters, so subclasses can change these parts
            // without rebuilding the request.
            AppMsg.CreatePseudoClientRequest createClientRequest = new AppMsg.CreatePseudoClientRequest
            {
                processinginstructioninfo = new CvEntitiesMsg.ProcessingInstructionInfo { user = new CvEntitiesMsg.UserEntity { userId = userId } },
                clientInfo = new AppMsg.PseudoClientsInfo
                {
                    clientType = AppMsg.ClientType.VIRTUAL_SERVER,
                    distributedClusterInstanceProperties = new AppMsg.DistributedClusterInstance
                    {
                        instance = new CvEntitiesMsg.InstanceEntity { instanceName = GetDistributedInstanceName() },
                        clusterType = GetDistributedClusterType(),
                        clusterConfig = new AppMsg.DistributedClusterConfig { cloudInfo = cloudInfo },
                        storageDevice = new AppMsg.StorageDevice { dataBackupStoragePolicy = new CvEntitiesMsg.StoragePolicyEntity { storagePolicyId = GetStoragePolicyId(cloudInfo) } }
                    }
                },
                entity = new CvEntitiesMsg.GenericEntity { clientName = cloudInfo.cloudInfoEntity.cloudDisplayName }
            };

            return createClientRequest;
        }
        protected virtual int GetStoragePolicyId(AppMsg.CloudInfo cloudInfo)
        {
            // A plan overrides any explicit policy. For example, policy 5 with plan 9 uses the
            // policy looked up for plan 9, policy 5 with no plan stays 5, and neither gives 0.
            int storagePolicyId = cloudInfo.storagePolicy?.storagePolicyId ?? 0;
            int planId = cloudInfo.planInfo?.planId ?? 0;
            if (planId > 0)
            {
                storagePolicyId = this.dmCloudInstance.GetStoragePolicyIdFromPlan(planId);
            }

            return storagePolicyId;
        }

        protected virtual AppMsg.DistributedClusterType GetDistributedClusterType()
        {
            // Used in the pseudo client request, the instance request and both agent calls, so an
            // override changes all of them together.
            return AppMsg.DistributedClusterType.ANALYTICS_CLOUD;
        }

        protected virtual string GetDistributedInstanceName()
        {
            return CV_INSTANCE_NAME_INDEX_SERVER_SOLR;
        }

        /// <summary>
        /// Succeeds silently only for a CreatePseudoClientResponse whose response has no positive
        /// error code. Any other decoded object, including null, throws. A reported error goes
        /// through GetLocalizedErrMsg and uses that method's code, so codes other than
        /// invalid-argument ones become UNKNOWN_EXCEPTION.
        /// </summary>
        protected virtual void ParsePseudoClientResp(AppMsg.CloudInfo cloudInfo, object clientResp)
        {
            string functionName = nameof(BaseCloudConfiguration) + ":" + nameof(ParsePseudoClientResp);
            if (clientResp is AppMsg.CreatePseudoClientResponse)
            {
                AppMsg.CreatePseudoClientResponse createResp = clientResp as AppMsg.CreatePseudoClientResponse;
                if (createResp.response == null)
                {
                    throw new CustomException(ErrorCode.UNKNOWN_EXCEPTION, "Failed to create pseudoClient as no entity response returned");
                }
                else if (createResp.response.errorCode > 0)
                {
                    LogUtil.getLogger().Error(functionName, "Failed to create pseudo client for analytics cloud with Errorcode {0}, message [{1}]", createResp.response.errorCode, createResp.response.errorString);
                    var translatedErrCode_msg = GetLocalizedErrMsg(createResp.response.errorCode, createResp.response.errorString, cloudInfo.cloudInfoEntity.cloudDisplayName);
                    createResp.response.errorString = translatedErrCode_msg.Item2;
                    throw new CustomException(translatedErrCode_msg.Item1, (string.IsNullOrWhiteSpace(createResp.response.errorString)) ? "Failed to create pseudoClient" : createResp.response.errorString);
                }
            }
            else
            {
                throw new CustomException(ErrorCode.UNKNOWN_EXCEPTION, "Failed to create pseudoClient as no response returned");
            }
        }

        /// <summary>
        /// Checks a data directory in two steps: a local character check, then a path validation on
        /// the node through the agent. The result is returned as a response and never thrown;
        /// unexpected exceptions map to code 12744.
        /// </summary>
        protected AppMsg.GenericResp ValidateDataInfoOnNode(int clientId, string dataDirectory, int cloudId)
        {
            string functionName = nameof(IndexServerCloudConfiguration) + ":NodeOperation";
            AppMsg.GenericResp opResp = new AppMsg.GenericResp();
            try
            {
                AppMsg.GenericResp invalidPathError = InvalidDirectoryPathCheck(clientId, dataDirectory);
                if (invalidPathError?.errorCode > 0)
                {
                    throw new CustomException(invalidPathError.errorCode, invalidPathError.errorMessage);
                }

                // Path validation mode plus the path itself. ValidateReturnErrorCode reads the
                // PATHINFO key to put the path into directory-related error messages.
                AppMsg.KeyInfoList validatePropertyList = new AppMsg.KeyInfoList
                {
                    keyList = new List<AppMsg.RegistryKeyInfo>
                    {
                        new AppMsg.RegistryKeyInfo { keyName = SolrCloudConfiguration.NodeProperty.GetServerName(SolrCloudConfiguration.NodeProperty.NodeName.PATHVALIDATEMODE), value = "true" },
                        new AppMsg.RegistryKeyInfo { keyName = SolrCloudConfiguration.NodeProperty.GetServerName(SolrCloudConfiguration.NodeProperty.NodeName.PATHINFO), value = dataDirectory }
                    }
                };

                // InvokeClientCode throws on failure, so errors reach the catch blocks below
                // rather than the else branch.
                if (InvokeClientCode(clientId, validatePropertyList))
                {
                    LogUtil.getLogger().DebugLvl(functionName, 2, "Data directory [{2}] validated for clientId {0} and cloudId {1} with success status", clientId, cloudId, dataDirectory);
                }
                else
                {
                    throw new CustomException(ErrorCode.INDEX_SERVER_REGISTER_FAILED_CODE, $"Failed to validate path [{dataDirectory}] for clientId {clientId} and cloudId {cloudId}");
                }
            }
            catch (CustomException exp)
            {
                opResp = AddMsgGenericResp(exp.ErrorCode, exp.Message, functionName);
            }
            catch (Exception exp)
            {
                opResp = AddMsgGenericResp(12744, exp.Message, functionName);
                LogUtil.getLogger().logException(functionName, exp);
            }
            return opResp;
        }

        /// <summary>
        /// Asks the node's agent to pull its firewall configuration. Failures are only logged: the
        /// returned response is never changed from its initial value, so callers always see the
        /// same empty result.
        /// </summary>
        protected AppMsg.GenericResp PullClientFWConfig(int clientId)
        {
            string functionName = nameof(BaseCloudConfiguration) + ":" + nameof(PullClientFWConfig);
            AppMsg.GenericResp genericResp = new AppMsg.GenericResp();
            try
            {
                AppMsg.KeyInfoList pullFWConfigProperty = new AppMsg.KeyInfoList
                {
                    keyList = new List<AppMsg.RegistryKeyInfo>
                    {
                        new AppMsg.RegistryKeyInfo { keyName = SolrCloudConfiguration.NodeProperty.GetServerName(SolrCloudConfiguration.NodeProperty.NodeName.PULLFWCONFIG), value = "true" }
                    }
                };

                if (InvokeClientCode(clientId, pullFWConfigProperty))
                {
                    LogUtil.getLogger().DebugLvl(functionName, 2, "FWConfig pull call succeded on client {0}", clientId);
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(functionName, 1, "FWConfig pull call failed on client {0}", clientId);
                }
            }
            catch (CustomException exp)
            {
                LogUtil.getLogger().DebugLvl(functionName, 1, "FWConfig pull call failed on client {0} with error code {1} and message {2}", clientId, exp.ErrorCode, exp.Message);
            }
            catch (Exception exp)
            {
                LogUtil.getLogger().logException(functionName, exp);
            }
            return genericResp;
        }
        /// <summary>
        /// Checks the path only when the first row of the client's version data marks it as
        /// Windows; no rows or a non-Windows client means no check. Failures come back as code
        /// 12702 in the response, including any exception raised while reading that row.
        /// </summary>
        protected AppMsg.GenericResp InvalidDirectoryPathCheck(int clientId, string dataDirectory)
        {
            string functionName = nameof(BaseCloudConfiguration) + ":" + nameof(InvalidDirectoryPathCheck);
            AppMsg.GenericResp genericResp = new AppMsg.GenericResp();
            try
            {
                LogUtil.getLogger().DebugLvl(functionName, 1, " Input: clientId [{0}], Data directory [{1}]", clientId, dataDirectory);
                bool isIlegal = false;
                bool isWindox = false;
                string ilegalCharFound = "";
                dmClient dm = new dmClient();
                DataTable dt = null;
                dt = dm.GetVersionOfClient(clientId);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    isWindox = Convert.ToBoolean(dt.Rows[0]["isWindows"]);
                }

                if (isWindox)
                {

                    // The character set comes from Path.GetInvalidFileNameChars on the machine
                    // running this code. Whitespace, control characters and both slashes are
                    // skipped so that folder separators stay legal.
                    char[] invalidChars = Path.GetInvalidFileNameChars();
                    foreach (char invalidChar in invalidChars)
                    {
                        if (char.IsWhiteSpace(invalidChar) || char.IsControl(invalidChar) || invalidChar == '\\' || invalidChar == '/') //Allow slashes for folder path
                        {
                            continue;
                        }
                        // A colon is skipped only when its first occurrence is at index 1, as in a
                        // drive prefix. For example, C:\index passes, while data:1 (first colon at
                        // index 4) is flagged.
                        if (invalidChar == ':' && dataDirectory.IndexOf(invalidChar) == 1) //Allow ':' for windows drive eg C:
                        {
                            continue;
                        }
                        // Every checked character is added to the message list, whether or not it
                        // appears in the path.
                        ilegalCharFound = ilegalCharFound + invalidChar + " ";
                        if (dataDirectory.Contains(invalidChar))
                        {
                            isIlegal = true;
                        }
                    }
                }
                if (isIlegal)
                {
                    throw new CustomException(12702, $"Index directory path should not contain any of these characters: {ilegalCharFound}");
                }
            }
            catch (CustomException exp)
            {
                genericResp = AddMsgGenericResp(exp.ErrorCode, exp.Message, functionName);
            }
            catch (Exception exp)
            {
                genericResp = AddMsgGenericResp(12702, exp.Message, functionName);
                LogUtil.getLogger().logException(functionName, exp);
            }
            return genericResp;
        }
        /// <summary>
        /// Pings the server's ping endpoint until it returns HTTP 200 or the retry limit is
        /// reached. The delay grows with each attempt and there is no sleep after the last one.
        /// With the default limit of 5, up to five attempts run with waits of 7, 14, 21 and 28
        /// seconds (70 seconds in total). A limit of 1 or less means a single attempt.
        /// </summary>
        protected bool IsIndexServerUp(string solrBaseUrl)
        {
            string functionName = nameof(BaseCloudConfiguration) + ":" + nameof(IsIndexServerUp);
            string pingUrl = HttpUtil.CombineUrl(solrBaseUrl, CloudConsts.REST_PING);
            bool isIndexServerUp = false;
            int retryCount = 0;
            // Read from configuration with a cached lookup; the default is 5 attempts.
            int maxRetry = dmConf.GetGenericIntValWithCache("MaxRetryOnIndexPingCheck", 5);
            HttpUtil.HttpResp httpResp = null;
            HttpUtil.HttpReq httpRequest = new HttpUtil.HttpReq
            {
                inputUrl = pingUrl,
                logReq = false,
                timeOut = HttpUtil.GetDefaultPingTimeOut,
                logResp = false,
                supressExceptionStack = true
            };
            do
            {
                retryCount++;
                httpResp = HttpUtil.HttpGet(httpRequest);
                // Only HTTP 200 counts as up; any other status, or a failed request, leads to a
                // retry.
                bool pingSucceded = httpResp.statusCode == System.Net.HttpStatusCode.OK;
                if (pingSucceded)
                {
                    isIndexServerUp = true;
                    break;
                }
                else if (retryCount >= maxRetry)
                {
                    break;
                }
                Thread.Sleep(retryCount * 7 * 1000);
            }
            while (true);

            if (isIndexServerUp)
            {
                LogUtil.getLogger().DebugLvl(functionName, 1, "Ping check succeeded on url {0} with {1} retry", pingUrl, retryCount);
            }
            else
            {
                LogUtil.getLogger().DebugLvl(functionName, 1, "Ping check failed on url {0} with {1} retry count, and http info [Status:[{2}], Response:[{3}], Exception:[{4}]]..", pingUrl, retryCount, httpResp.statusCode, HttpUtil.GetUnformattedPrintString(httpResp.responseString), httpResp.exceptionStr);
            }
            return isIndexServerUp;
        }

        /// <summary>Maps and returns error code and message based on agent error code</summary>
        private int ValidateReturnErrorCode(bool cvdReturnStatus, int clientId, int errorCode, AppMsg.KeyInfoList keyLists, ref string errorMsg)
        {
            int errCode;
            if (errorCode == ErrorCode.SUCCESS_CODE && cvdReturnStatus == true)
            {
                errCode = ErrorCode.SUCCESS_CODE;
                errorMsg = $"Client [{clientId}] properties updated successfully ";
            }
            else
            {
                try
                {
                    LocalizedMessage lobj = new LocalizedMessage();
                    List<string> paramsInOrder = new List<string>();
                    string clientName = "";
                    string jvmMinSizeMB = "4096";
                    dmClient dbObj = new dmClient();
                    // Resolves the name of the target client from its id, for use in messages;
                    // currClientName is this server's own client name.
                    dbObj.GetClient(ref clientName, ref clientId);
                    var currClientName = dmConf.getClientName();
                    var dmGlobalParamObj = new dmGlobalParam();
                    object defaultMinJVMSizeInMB = dmGlobalParamObj.GetGlobalParam(MasterName.GlobalParamNames.ANALYTICS_JVM_MIN_REQUIRED_MEMORY);

                    // The 4096 MB default is replaced by the global parameter when that parameter
                    // is present and not empty.
                    if (defaultMinJVMSizeInMB != null && !String.IsNullOrEmpty(defaultMinJVMSizeInMB.ToString()))
                        jvmMinSizeMB = defaultMinJVMSizeInMB as string;

                    switch (errorCode)
                    {
                        case ErrorCode.INSTANCE_DIRECORY_ALREADY_EXIST_CODE:
                            errCode = errorCode;
                            // The path is the first key named DATA_DIRECTORY or PATHINFO, so both
                            // node setup and path validation requests can fill it. When neither
                            // key is present, an empty string is used.
                            paramsInOrder.Add(keyLists.keyList.Where(i => i.keyName == SolrCloudConfiguration.NodeProperty.GetServerName(SolrCloudConfiguration.NodeProperty.NodeName.DATA_DIRECTORY) ||
                                                                          i.keyName == SolrCloudConfiguration.NodeProperty.GetServerName(SolrCloudConfiguration.NodeProperty.NodeName.PATHINFO)).Select(item => item.value).FirstOrDefault() ?? string.Empty);
                            paramsInOrder.Add(clientName);
                            errorMsg = lobj.getLocalizedMessage(ErrorCode.INSTANCE_DIRECORY_ALREADY_EXIST_CODE, paramsInOrder);
                            break;
                        case ErrorCode.ANALYTICS_PORT_CHECK_FAILED:
                            errCode = errorCode;
                            // The port comes from the START_PORT key. Unlike the path cases there
                            // is no empty-string fallback, so an absent key adds null.
                            paramsInOrder.Add(keyLists.keyList.Where(i => i.keyName == SolrCloudConfiguration.NodeProperty.GetServerName(SolrCloudConfiguration.NodeProperty.NodeName.START_PORT)).Select(item => item.value).FirstOrDefault());
                            paramsInOrder.Add(clientName);
                            errorMsg = lobj.getLocalizedMessage(errCode, paramsInOrder);
                            break;
                        case ErrorCode.ANALYTICS_INCORRECT_ELECTION_PORT:
                            errCode = errorCode;
                            // The election, data and listener port cases follow the same pattern:
                            // the matching port from the cluster keys, then the client name.
                            paramsInOrder.Add(keyLists.keyList.Where(i => i.keyName == HACClusterConfiguration.NodeProperty.GetServerName(HACClusterConfiguration.NodeProperty.NodeName.ELECTION_PORT)).Select(item => item.value).FirstOrDefault());
                            paramsInOrder.Add(clientName);
                            errorMsg = lobj.getLocalizedMessage(errCode, paramsInOrder);
                            break;
                        case ErrorCode.ANALYTICS_INCORRECT_DATA_PORT:
                            errCode = errorCode;
                            paramsInOrder.Add(keyLists.keyList.Where(i => i.keyName == HACClusterConfiguration.NodeProperty.GetServerName(HACClusterConfiguration.NodeProperty.NodeName.DATA_PORT)).Select(item => item.value).FirstOrDefault());
                            paramsInOrder.Add(clientName);
                            errorMsg = lobj.getLocalizedMessage(errCode, paramsInOrder);
                            break;
                        case ErrorCode.ANALYTICS_INCORRECT_LISTERNER_PORT:
                            errCode = errorCode;
                            paramsInOrder.Add(keyLists.keyList.Where(i => i.keyName == HACClusterConfiguration.NodeProperty.GetServerName(HACClusterConfiguration.NodeProperty.NodeName.LISTENER_PORT)).Select(item => item.value).FirstOrDefault());
                            paramsInOrder.Add(clientName);
                            errorMsg = lobj.getLocalizedMessage(errCode, paramsInOrder);
                            break;
                        // These codes take the same parameters as the existing-directory case: the
                        // path, then the client name.
                        case 12727:
                        case 12731:
                            errCode = errorCode;
                            paramsInOrder.Add(keyLists.keyList.Where(i => i.keyName == SolrCloudConfiguration.NodeProperty.GetServerName(SolrCloudConfiguration.NodeProperty.NodeName.DATA_DIRECTORY) ||
                                                                          i.keyName == SolrCloudConfiguration.NodeProperty.GetServerName(SolrCloudConfiguration.NodeProperty.NodeName.PATHINFO)).Select(item => item.value).FirstOrDefault() ?? string.Empty);
                            paramsInOrder.Add(clientName);
                            errorMsg = lobj.getLocalizedMessage(errCode, paramsInOrder);
                            break;
                        case 12732:
                        case 12733:
                        case 12805:
                        case 12806:
                            errCode = errorCode;
                            paramsInOrder.Add(clientName);
                            errorMsg = lobj.getLocalizedMessage(errCode, paramsInOrder);
                            break;
                        // Takes both the target client's name and this server's own client name,
                        // in that order.
                        case 12734:
                            errCode = errorCode;
                            paramsInOrder.Add(clientName);
                            paramsInOrder.Add(currClientName);
                            errorMsg = lobj.getLocalizedMessage(errCode, paramsInOrder);
                            break;
                        // Takes only the path, without a client name.
                        case 12735:
                            errCode = errorCode;
                            paramsInOrder.Add(keyLists.keyList.Where(i => i.keyName == SolrCloudConfiguration.NodeProperty.GetServerName(SolrCloudConfiguration.NodeProperty.NodeName.DATA_DIRECTORY) ||
                                                                          i.keyName == SolrCloudConfiguration.NodeProperty.GetServerName(SolrCloudConfiguration.NodeProperty.NodeName.PATHINFO)).Select(item => item.value).FirstOrDefault() ?? string.Empty);
                            errorMsg = lobj.getLocalizedMessage(errCode, paramsInOrder);
                            break;
                        // Parameters are the requested analyticsMaxJvm value (empty when absent),
                        // the client name and the minimum JVM size in MB. The warning case below
                        // uses the same three values.
                        case ErrorCode.ANALYTICS_MIN_JVM_CHECK_FAILED:
                            errCode = errorCode;
                            paramsInOrder.Add(keyLists.keyList.Where(i => i.keyName == "analyticsMaxJvm").Select(item => item.value).FirstOrDefault() ?? string.Empty);
                            paramsInOrder.Add(clientName);
                            paramsInOrder.Add(jvmMinSizeMB);
                            errorMsg = lobj.getLocalizedMessage(ErrorCode.ANALYTICS_MIN_JVM_CHECK_FAILED, paramsInOrder);
                            break;
                        case ErrorCode.ANALYTICS_JVM_DATA_WAREHOUSE_WARNING:
                            errCode = errorCode;
                            paramsInOrder.Add(keyLists.keyList.Where(i => i.keyName == "analyticsMaxJvm").Select(item => item.value).FirstOrDefault() ?? string.Empty);
                            paramsInOrder.Add(clientName);
                            paramsInOrder.Add(jvmMinSizeMB);
                            errorMsg = lobj.getLocalizedMessage(ErrorCode.ANALYTICS_JVM_DATA_WAREHOUSE_WARNING, paramsInOrder);
                            break;
                        // These agent codes count as success, and errorMsg is left as the caller
                        // passed it.
                        case ErrorCode.ANALYTICS_SOLR_PORT_CHECK_SUCCESS:
                        case ErrorCode.ANALYTICS_HAC_PORT_CHECK_SUCCESS:
                            errCode = ErrorCode.SUCCESS_CODE;
                            break;
                        default:
                            // An unknown positive agent code is kept. Zero or negative codes
                            // become INDEX_SERVER_REGISTER_FAILED_CODE, and the message is always
                            // the generic register-failed text with no parameters.
                            errCode = (errorCode > 0) ? errorCode : ErrorCode.INDEX_SERVER_REGISTER_FAILED_CODE;
                            errorMsg = lobj.getLocalizedMessage(ErrorCode.INDEX_SERVER_REGISTER_FAILED_CODE, paramsInOrder);
                            break;
                    }
                }
                catch (Exception e)
                {
                    errCode = ErrorCode.UNKNOWN_EXCEPTION;
                    errorMsg = e.Message;
                }
            }
            return errCode;
        }

        /// <summary>
        /// Creates the cloud's pseudo client through an XML QAPI request sent to the CommServe host
        /// under the effective user's token. Errors are returned in the response rather than
        /// thrown, and UpdateCloudInfo turns a positive errorCode into an exception. configureNodes
        /// stays false on the same cloudInfo that UpdateCloudInfo later writes to the database.
        /// </summary>
        private CVGuiMsg.GenericResp CreateAnalyticsPseudoClient(AppMsg.CloudInfo cloudInfo)
        {
            string functionName = nameof(BaseCloudConfiguration) + ":" + nameof(CreateAnalyticsPseudoClient);
            CVGuiMsg.GenericResp opResp = new CVGuiMsg.GenericResp();
            using (new TimerLog(LogUtil.getLogger(), functionName, 1, $"PseudoClient creation for client [{cloudInfo.cloudInfoEntity.cloudDisplayName}] ", true))
            {
                try
                {
                    //Not creating nodes here
                    cloudInfo.configureNodes = false;
                                        
                    string request = GetCreatePseudoClientRequest(cloudInfo).EncodeWrapper();

                    string commserve = dmConf.getCommServHostName();
                    string apiFamily = Convert.ToInt32(CVQAPIRequest.QCOMMANDS.m_CVAPI_CMD_CLIENT).ToString();
                    string actionType = Convert.ToInt32(CVQAPIRequest.QAPI_OperationSubType.ADDCLIENT).ToString();
                    uint wlevel = unchecked(0x1E0CCC6A);
                    string cmd_params = " -cs " + commserve;
                    // GetQsdkToken supplies the impersonated session when impersonation is active,
                    // so the QAPI call runs as the same user as userId.
                    string response = CVQAPIRequest.ExecuteQAPIReqXMLResult(userId, GetQsdkToken(), 0, functionName, request, apiFamily, actionType, wlevel, cmd_params, null, false, null);
                    LogUtil.getLogger().Error(functionName, "PseudoClient create api returned response [{0}] for request [{1}]", HttpUtil.GetUnformattedPrintString(response), HttpUtil.GetUnformattedPrintString(request));
                    object objOut = XMLDecoder.ReadXml(response);
                    // Throws on any unsuccessful or unexpected response; the catch blocks below
                    // turn that into the returned error.
                    ParsePseudoClientResp(cloudInfo, objOut);
                }
                catch (CustomException exp)
                {
                    opResp = AddCvGuiMsgGenericResp(exp.ErrorCode, exp.Message, functionName);
                }
                catch (Exception exp)
                {
                    opResp.errorCode = ErrorCode.UNKNOWN_EXCEPTION;
                    opResp.errorMessage = exp.Message;
                    LogUtil.getLogger().logException(functionName, exp);
                }
            }
            return opResp;
        }

        /*Pseudo client and instance creation/create end*/

        /*instance creation/create start*/
        protected virtual AppMsg.CreateInstanceRequest GetCreateInstanceRequest(int indexServerClientId)
        {
            // Requests an instance on the given client with the overridable instance name and
            // cluster type; the application id is fixed.
            AppMsg.CreateInstanceRequest createIndexServerInstanceReq = new AppMsg.CreateInstanceRequest
            {
                processinginstructioninfo = new CvEntitiesMsg.ProcessingInstructionInfo { user = new CvEntitiesMsg.UserEntity { userId = userId } },
                instanceProperties = new AppMsg.InstanceInformation
                {
                    instance = new CvEntitiesMsg.InstanceEntity { applicationId = 64 /* ADD_SAMPLE_INSTANCE - 64*/, clientId = indexServerClientId, instanceName = GetDistributedInstanceName() },
                    distributedClusterInstance = new AppMsg.DistributedClusterInstance { clusterType = GetDistributedClusterType() }
                }
            };
            return createIndexServerInstanceReq;
        }

        /// <summary>
        /// Creates the index server instance through the same QAPI path as the pseudo client, and
        /// returns errors in the response instead of throwing.
        /// </summary>
        protected CVGuiMsg.GenericResp CreateSolrServerInstance(int indexServerClientId)
        {
            string functionName = nameof(BaseCloudConfiguration) + ":" + nameof(CreateSolrServerInstance);
            CVGuiMsg.GenericResp opResp = new CVGuiMsg.GenericResp();

            using (new TimerLog(LogUtil.getLogger(), functionName, 1, $"Instance creation for client [{indexServerClientId}] ", true))
            {
                try
                {

                    string request = GetCreateInstanceRequest(indexServerClientId).EncodeWrapper();

                    string commserve = dmConf.getCommServHostName();
                    string apiFamily = Convert.ToInt32(CVQAPIRequest.QCOMMANDS.m_CVAPI_CMD_CLIENT).ToString();
                    string actionType = Convert.ToInt32(CVQAPIRequest.QAPI_OperationSubType.ADDCLIENT).ToString();
                    uint wlevel = unchecked(0x1E62637E);
                    string cmd_params = " -cs " + commserve;
                    string response = CVQAPIRequest.ExecuteQAPIReqXMLResult(userId, GetQsdkToken(), 0, functionName, request, apiFamily, actionType, wlevel, cmd_params, null, false, null);
                    LogUtil.getLogger().Error(functionName, "create instance api returned response [{0}] for request [{1}]", HttpUtil.GetUnformattedPrintString(response), HttpUtil.GetUnformattedPrintString(request));
                    object objOut = XMLDecoder.ReadXml(response);

                    if (objOut is AppMsg.CreateInstanceResponse)
                    {
                        AppMsg.CreateInstanceResponse createInstanceResp = objOut as AppMsg.CreateInstanceResponse;
                        if (createInstanceResp.response == null)
                        {
                            throw new CustomException(ErrorCode.UNKNOWN_EXCEPTION, "Failed to create dynamic index instance no entity response returned");
                        }
                        else if (createInstanceResp.response.errorCode > 0)
                        {
                            // The code is cast from the response's type to int; a blank error
                            // string is replaced by a fixed message.
                            throw new CustomException((int)createInstanceResp.response.errorCode, (string.IsNullOrWhiteSpace(createInstanceResp.response.errorString)) ? "Failed to create dynamic index instance" : createInstanceResp.response.errorString);
                        }
                    }
                }
                catch (CustomException exp)
                {
                    opResp = AddCvGuiMsgGenericResp(exp.ErrorCode, exp.Message, functionName);
                }
                catch (Exception exp)
                {
                    opResp.errorCode = ErrorCode.UNKNOWN_EXCEPTION;
                    opResp.errorMessage = exp.Message;
                    LogUtil.getLogger().logException(functionName, exp);
                }
            }
            return opResp;
        }

        /// <summary>
        /// Deletes a client by raising the shared DcubeEventHandler event and reading the handler's
        /// results from the event args. The userId parameter is used here, not the field. If no
        /// handler is subscribed, the event is not raised and DeleteResponse keeps its initial
        /// value.
        /// </summary>
        protected string DeleteClientWrapper(int clientId, int userId, bool forceDelete, int localeId = 0)
        {
            string functionName = nameof(BaseCloudConfiguration) + ":" + nameof(DeleteClientWrapper);
            LogUtil.getLogger().DebugLvl(functionName, 1, $"Delete client [{clientId}] with user [{userId}]");
            var clientDeleteInput = new Ediscovery.ClientDeleteEventArgs(Ediscovery.EventType.DeleteClient, clientId, userId, localeId, forceDelete);
            Ediscovery.StaticEventUtilities.DcubeEventHandler?.Invoke(this, clientDeleteInput);
            LogUtil.getLogger().DebugLvl(functionName, 1, $"Delete client [{clientId}] api returned [{clientDeleteInput.IsSuccessful}]");
            return clientDeleteInput.DeleteResponse;
        }
        /*instance creation/create end*/
        private void InitializeUserInfo(int inputUserId)
        {
            // Impersonation wins when a source is set and not ignoring; otherwise the caller's id
            // is used. GetQsdkToken applies the same condition, so the user id and the session
            // token always refer to the same user.
            string functionName = nameof(BaseCloudConfiguration) + ":" + nameof(InitializeUserInfo);
            if (impersonateCloudInfo != null && !impersonateCloudInfo.IgnoreImpersonate())
            {
                userId = impersonateCloudInfo.GetUserId();
                LogUtil.getLogger().Error(functionName, "Impersonating current userId [{0}] with user [{1}]", inputUserId, userId);
            }
            else
            {
                userId = inputUserId;
                LogUtil.getLogger().DebugLvl(functionName, 2, "Initializing current context with user [{0}]", inputUserId);
            }

        }

        /// <summary>
        /// Returns the impersonated session token under the same condition InitializeUserInfo uses,
        /// and otherwise a token from TokenHelper for the current request.
        /// </summary>
        private string GetQsdkToken()
        {
            string token = null;
            if (impersonateCloudInfo != null && !impersonateCloudInfo.IgnoreImpersonate())
            {
                LogUtil.getLogger().DebugLvl($"{nameof(BaseCloudConfiguration)}:{nameof(GetQsdkToken)}", 2, "Retrieving qsdk token from impersonated user {0}", userId);
                token = impersonateCloudInfo.GetSessionToken();
            }
            else
            {
                token = global::com.pelvevel.biz.security.TokenHelper.GetQsdkTokenForAnyTokenType();
            }
            return token;
        }
    }
}
