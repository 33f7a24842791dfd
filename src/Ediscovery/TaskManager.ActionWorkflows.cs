/*
 * Carries out eDiscovery file actions and tracks the tasks behind them. A launch request is first
 * validated and the user's modify right on each affected data source is checked; it is then routed
 * by operation. Most operations end in a workflow input built as XML. A deletion is handed to data
 * source specific handlers. The workflow is submitted through the SubmitWorkflow event, and the
 * user gets a temporary run permission when it is needed. Task properties are updated through a
 * shared audit dictionary, which is cleared before each set of changes and saved along with the
 * task.
 */
namespace com.pelvevel.biz.Ediscovery
{
    using AppMgrCliWrapper;
    using global::com.pelvevel.biz.sea.DCubeDataContract;
    using CommonMsg;
    using cvEmailTemplateMgrCore;
    using CVRecall.Base.SOLR;
    using cvSetting = CVRecall.Base.Config.CVSettings;
    using CVRecall.DataProviders.SOLR.Search;
    using CvEntitiesMsg;
    using DM2ContentIndexingDataContract;
    using DM2ContentIndexingMsg;
    using DM2WebCore;
    using DM2WebDB;
    using DM2WebDB.sea;
    using DM2WebLib;
    using DM2WebLib.CommonConstants;
    using DM2WebLib.DM2Cache;
    using DM2WebLib.DM2DcUtility;
    using DM2WebLib.DM2EntityUtils;
    using DM2WebLib.DM2IPCPipes;
    using DM2WebLib.DM2IPCPipes.Common;
    using DM2WebLib.DM2IPCPipes.IPCMsgs;
    using DM2WebLib.DM2IPCPipes.MsgObjs;
    using DM2WebLib.DM2LiveBrowse;
    using DM2WebLib.DM2LiveBrowse.LiveBrowseResults;
    using DM2WebLib.DM2PluginMsg;
    using DM2WebLib.DM2QAPISmtp;
    using DM2WebLib.PluginManager;
    using IcaEmailProc;
    using com.pelvevel.biz;
    using global::com.pelvevel.biz.sea;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading.Tasks;
    using System.Xml.Serialization;
    using SEDSType = DM2ContentIndexingMsg.SEDSType;

    public partial class TaskManager
    {
        /// <summary>
        /// Validates and dispatches a launch request in three stages: request shape, the modify
        /// permission (id 202) on every data source involved, then the handler for the operation.
        /// Nothing is dispatched until every permission check has passed. Every exception is logged
        /// and rethrown, so the caller gets either a full response or an exception.
        /// </summary>
        public AppMsg.EDiscoveryActionResp PerformEDiscoveryActionLaunchTask(AppMsg.EDiscoveryActionReq req)
        {
            string function = "TaskManager:PerformEDiscoveryActionLaunchTask";
            // Starts as an empty response. Every successful branch replaces it with the result of
            // the handler that branch calls.
            AppMsg.EDiscoveryActionResp eDiscoveryActionResp = new AppMsg.EDiscoveryActionResp();
            try
            {
                this.logger.DebugLvl(function, 10, "Received request to invoke FileOperations workflow", new object[] { });
                // A non-bulk request needs a file list and a bulk request needs a positive handler
                // id; anything else is rejected before any permission check.
                if (req == null || (!req.isBulkOperation && string.IsNullOrEmpty(req.files)) || (req.isBulkOperation && req.handlerId <= 0))
                {
                    throw new EDiscoveryActionException(1001, "Invalid request");
                }
                // The request is kept on the instance because the bulk path and the file parsing
                // read it from there rather than from a parameter.
                actionRequest = req;
                // One SearchHandler and one dmSecurity serve all permission checks below,
                // including those made inside the lambdas.
                SearchHandler searchHandler = new SearchHandler();
                dmSecurity dmSecObj = new dmSecurity();
                if (req.isBulkOperation)
                {
                    // The stored status type of the search view decides where the data sources
                    // come from. A managed search has a single handler. A multi-handler search has
                    // a federated list of views. Any other type is rejected.
                    var resp = new dbSearchHandler().GetSearchViewStatusType(req.handlerId);
                    if (resp == dbSearchHandler.SESearchViewStatusTypes.ManagedSearch)
                    {
                        // Only the first returned handler's data source is checked for a managed
                        // search.
                        var searchResp = searchHandler.GetHandlers(CurrentLoggedInUser.userId, 0, req.handlerId, 0, 0, 0, SEDSType.undefined);
                        if (searchResp == null || !(searchResp.handlerInfos?.Count > 0))
                        {
                            // Uses the error message from the response when there is one, and a
                            // generic message when the response or its error is null.
                            throw new Exception(searchResp?.error?.errLogMessage ?? "Failed to load search information");
                        }
                        if (!dmSecObj.CheckPermissionOnEntity(this.CurrentLoggedInUser.userId, 202, EntityType.DATASOURCE, searchResp.handlerInfos[0].dataSourceId))
                        {
                            throw new Exception("Current User does not have permisions to modify this data source");
                        }
                    }
                    else if (resp == dbSearchHandler.SESearchViewStatusTypes.MultiHandlerSearch)
                    {
                        string filter = string.Empty;
                        // filter is passed by reference. Its value is not read again in this
                        // method.
                        var searchResp = searchHandler.GetFederatedSearchViewInfos(this.CurrentLoggedInUser.userId, req.handlerId, null, ref filter);
                        if (searchResp == null || !(searchResp.searchViewList?.Count > 0))
                        {
                            throw new Exception(searchResp?.error?.errLogMessage ?? "Failed to load search information");
                        }
                        searchResp.searchViewList.ForEach(f =>
                        {
                            // Every view in a multi-handler search must have a data source with a
                            // positive id the user may modify; one bad view stops the whole
                            // request.
                            if (f.datasourceInfo == null || f.datasourceInfo.dataSourceId <= 0 || !dmSecObj.CheckPermissionOnEntity(this.CurrentLoggedInUser.userId, 202, EntityType.DATASOURCE, f.datasourceInfo.dataSourceId))
                            {
                                throw new Exception("Current User does not have permisions to modify this data source");
                            }
                        });
                    }
                    else
                    {
                        throw new Exception("Unsupported search handler type");
                    }
                    // Reached only after the view type was recognised and every data source passed
                    // the permission check.
                    eDiscoveryActionResp = this.PerformEDiscoveryActionBulkOperation();
                }
                else
                {
                    // This list adds ARCHIVE_SELECTED_FILES, which the matching list in
                    // PerformEDiscoveryAction does not have.
                    bool isAction = req.operation == AppMsg.EDiscoveryOperation.MOVEAWAY || req.operation == AppMsg.EDiscoveryOperation.MOVE_TO_LIBRARY || req.operation == AppMsg.EDiscoveryOperation.ARCHIVEPOLICY || req.operation == AppMsg.EDiscoveryOperation.MARKED_FOR_ARCHIVING || req.operation == AppMsg.EDiscoveryOperation.ARCHIVE_SELECTED_FILES;
                    // Action operations never wait for completion; of the rest, only the listed
                    // operations run synchronously.
                    req.waitUntilComplete = !(isAction) &&
                            (
                             req.operation == AppMsg.EDiscoveryOperation.DELETE ||
                             req.operation == AppMsg.EDiscoveryOperation.COPYANDSENDTOLOCATION ||
                             req.operation == AppMsg.EDiscoveryOperation.SETEXPIRYDATE ||
                             req.operation == AppMsg.EDiscoveryOperation.TAGMESSAGEPOLICY ||
                             req.operation == AppMsg.EDiscoveryOperation.SETREVIEWSTATUS ||
                             req.operation == AppMsg.EDiscoveryOperation.CLEAR_REVIEWSTATUS ||
                             req.operation == AppMsg.EDiscoveryOperation.TAG ||
                             req.operation == AppMsg.EDiscoveryOperation.RELEASE_HOLD_REASON ||
                             req.operation == AppMsg.EDiscoveryOperation.CLEAR_TAG);

                    // Only the operation is logged here. The file list is not.
                    this.logger.DebugLvl(function, 10, $"Workflow operation: [{req.operation.ToString()}], ");

                    // Each parsed entry carries a DatasourceType and a DatasourceId held as a
                    // string, as the TryParse in the loop below shows.
                    var workflowFileJsons = this.helper.ParseWorkflowFileJson(isAction, actionRequest);
                    // Data source ids are checked once each; ids that do not parse or are not
                    // positive are skipped without a check.
                    workflowFileJsons.GroupBy(i => i.DatasourceId).Select(g => g.Key).ToList().ForEach(d =>
                    {
                        if (int.TryParse(d, out int dsId) && dsId > 0)
                        {
                            if (!dmSecObj.CheckPermissionOnEntity(this.CurrentLoggedInUser.userId, 202, EntityType.DATASOURCE, dsId))
                            {
                                throw new Exception("Current User does not have permisions to modify this data source");
                            }
                        }
                    });

                    // MARKED_FOR_ARCHIVING and any operation not listed fall to the default and
                    // are rejected.
                    switch (req.operation)
                    {
                        // These eight operations go through ProceedSubmittingActionToWorkflow.
                        // MOVEAWAY, MOVE_TO_LIBRARY and ARCHIVEPOLICY are action operations, so
                        // they are parsed with isAction set and never wait. DELETE,
                        // COPYANDSENDTOLOCATION, SETEXPIRYDATE and TAGMESSAGEPOLICY wait.
                        // ADDORREMOVEPERMISSIONS is in neither list and does not wait.
                        case AppMsg.EDiscoveryOperation.DELETE:
                        case AppMsg.EDiscoveryOperation.MOVEAWAY:
                        case AppMsg.EDiscoveryOperation.ADDORREMOVEPERMISSIONS:
                        case AppMsg.EDiscoveryOperation.COPYANDSENDTOLOCATION:
                        case AppMsg.EDiscoveryOperation.MOVE_TO_LIBRARY:
                        case AppMsg.EDiscoveryOperation.ARCHIVEPOLICY:
                        case AppMsg.EDiscoveryOperation.SETEXPIRYDATE:
                        case AppMsg.EDiscoveryOperation.TAGMESSAGEPOLICY:
                            eDiscoveryActionResp = this.ProceedSubmittingActionToWorkflow(workflowFileJsons);
                            break;
                        // COPYTOLOCATION is neither an action nor on the wait list, so
                        // waitUntilComplete is false for it.
                        case AppMsg.EDiscoveryOperation.COPYTOLOCATION:
                            eDiscoveryActionResp = this.ProceedCopyToLocation(workflowFileJsons);
                            break;
                        // Every operation in this tagging group is on the wait list, so each of
                        // them runs with waitUntilComplete set to true.
                        case AppMsg.EDiscoveryOperation.TAG:
                        case AppMsg.EDiscoveryOperation.SETREVIEWSTATUS:
                        case AppMsg.EDiscoveryOperation.CLEAR_REVIEWSTATUS:
                        case AppMsg.EDiscoveryOperation.RELEASE_HOLD_REASON:
                        case AppMsg.EDiscoveryOperation.CLEAR_TAG:
                            eDiscoveryActionResp = this.RunActionForFolderTagging(workflowFileJsons);
                            break;
                        // ARCHIVE_SELECTED_FILES is on the action list, so its files are parsed as
                        // an action and the request never waits.
                        case AppMsg.EDiscoveryOperation.ARCHIVE_SELECTED_FILES:
                            eDiscoveryActionResp = this.PerformArchiveActionSelectedFiles(workflowFileJsons);
                            break;
                        default:
                            // The 1001 code is the same one used for a malformed request, so a
                            // caller cannot tell an unsupported operation from bad input by the
                            // code alone.
                            throw new CreateTaskException(1001, $"The operation request is not valid :[{req.operation}]");
                    }
                }
            }
            catch (CreateTaskException createTaskEx)
            {
                // A task exception is logged at level 1 with its code and message, not as a full
                // exception, and then rethrown to the caller.
                this.logger.DebugLvl(function, 1, $"Failed to perform action. Errorcode [{createTaskEx.errorCode}], ErrorMessage [{createTaskEx.errorMessage}]");
                throw createTaskEx;
            }
            catch (Exception ex)
            {
                // The response built so far is dropped. The caller gets the exception, never a
                // partly filled response.
                this.logger.logException(function, ex);
                throw ex;
            }
            return eDiscoveryActionResp;

        }

        /// <summary>
        /// Deletes files at once, grouped by data source type, instead of launching a workflow.
        /// Files that any handler reports back are collected, and the method returns normally with
        /// error code 1 and those files. Unlike the launch method, it passes req straight to the
        /// parser instead of keeping it on the instance.
        /// </summary>
        public AppMsg.EDiscoveryActionResp PerformEDiscoveryAction(AppMsg.EDiscoveryActionReq req)
        {
            string function = "TaskManager:PerformEDiscoveryAction";
            AppMsg.EDiscoveryActionResp eDiscoveryActionResp = new AppMsg.EDiscoveryActionResp();
            // Collects across every data source type group, so the response lists the failures
            // from all handlers together.
            List<WorkflowFile> failedToDeleteFiles = new List<WorkflowFile>();
            try
            {
                this.logger.DebugLvl(function, 10, "Received request to invoke FileOperations action");
                bool isAction = req.operation == AppMsg.EDiscoveryOperation.MOVEAWAY || req.operation == AppMsg.EDiscoveryOperation.MOVE_TO_LIBRARY || req.operation == AppMsg.EDiscoveryOperation.ARCHIVEPOLICY || req.operation == AppMsg.EDiscoveryOperation.MARKED_FOR_ARCHIVING;

                // This null check comes after req.operation was already read above, so a null
                // request fails there instead.
                if (req == null || (!req.isBulkOperation && string.IsNullOrEmpty(req.files)) || (req.isBulkOperation && req.handlerId <= 0))
                {
                    throw new EDiscoveryActionException(1001, "Invalid request");
                }

                // Parsed with this method's own isAction, which leaves out ARCHIVE_SELECTED_FILES.
                var workflowFileJsons = this.helper.ParseWorkflowFileJson(isAction, req);
                // Files are grouped by data source type so each group goes to the handler for that
                // type.
                foreach (var groupByDsType in workflowFileJsons.GroupBy(f => f.DatasourceType))
                {
                    // The handler is picked by the group key, so each data source type gets its
                    // own handler for that type's files.
                    var ds = DataSourceActionHandler.GetDataSourceActionHandler(groupByDsType.Key);
                    // A handler is subscribed per group; the handler's event is forwarded to this
                    // class's own event at call time.
                    ds.DeleteOneDriveFiles += (s, a) => this.DeleteOneDriveFiles?.Invoke(s, a);

                    // Only DELETE is supported here; any other operation throws on the first
                    // group.
                    if (req.operation is AppMsg.EDiscoveryOperation.DELETE)
                    {
                        // The handler gets only its group's files. The files it returns are the
                        // ones it reports back, and an empty result adds nothing.
                        var fileToProcess = ds.PerformDeleteAction(groupByDsType.ToList());
                        if (fileToProcess.Count > 0)
                        {
                            failedToDeleteFiles.AddRange(fileToProcess);
                        }
                    }
                    else
                    {
                        throw new CreateTaskException(1001, $"The operation request is not valid :[{req.operation}]");
                    }
                }
            }
            catch (CreateTaskException createTaskEx)
            {
                // As in the launch method, task exceptions are logged by code and message and then
                // rethrown.
                this.logger.DebugLvl(function, 1, $"Failed to perform action. Errorcode [{createTaskEx.errorCode}], ErrorMessage [{createTaskEx.errorMessage}]");
                throw createTaskEx;
            }
            catch (Exception ex)
            {
                this.logger.logException(function, ex);
                throw ex;
            }

            // Files that a handler could not delete are returned as JSON with error code 1, while
            // the call itself still returns normally.
            if (failedToDeleteFiles.Count > 0)
            {
                // Reached only when every group was processed without an exception, so partial
                // failures show up here and not as thrown errors.
                eDiscoveryActionResp.errorCode = 1;
                eDiscoveryActionResp.errorMsg = "Failed to delete files from one drive";
                eDiscoveryActionResp.files = JsonConvert.SerializeObject(failedToDeleteFiles);
            }
            else
            {
                // A run with no reported files is returned as a plain success with an empty
                // message and no files field set.
                eDiscoveryActionResp.errorCode = 0;
                eDiscoveryActionResp.errorMsg = "";
            }
            return eDiscoveryActionResp;
        }
        /// <summary>
        /// Gets job statuses for profile tasks whose "dsid" attribute equals strEntityId. The
        /// WorkflowId property of each task is read as a job id, that job's status is fetched, and
        /// the statuses are gathered into one list. A failure is logged and rethrown, while an
        /// empty result gives an empty list, not null.
        /// </summary>
        public JobStatusResponse GetBulkJobOperationStatus(string strEntityId)
        {
            string function = "TaskManager:GetBulkJobOperationStatus";
            JobStatusResponse response = new JobStatusResponse()
            {
                jobStatusList = new List<JobDetails>(),
            };
            try
            {
                // The lookup request is XML encoded and passed as the only argument to the
                // wr_GetCommCellProfileData stored procedure. It is made as the current user.
                var taskInputObj = new WebReportMsg.GetCommcellProfileReq();
                taskInputObj.prop = new WebReportMsg.ProfileTaskProp();
                taskInputObj.prop.attrName = "dsid";
                taskInputObj.prop.attrVal = strEntityId;
                taskInputObj.userId = this.CurrentLoggedInUser.userId;
                string requestMsg = XmlManagedMsg.XMLEncoder.encode(taskInputObj);

                var responseGetTask = DM2WebDB.WebReports.DBLayer.CommServ.GetMsgObjectFromStoredProc<WebReportMsg.CommcellProfileResp>("wr_GetCommCellProfileData", new object[] { requestMsg });
                if (responseGetTask != null && responseGetTask.tasks?.Count > 0)
                {
                    foreach (var profileTask in responseGetTask.tasks)
                    {
                        // The attribute name must match exactly and case-sensitively, and a task
                        // without WorkflowId is skipped. Each task is queried on its own, with a
                        // list holding one job id.
                        var profTaskProp = profileTask.taskProps.Find(x => string.Compare(x.attrName, "WorkflowId") == 0);
                        if (profTaskProp != null)
                        {
                            global::com.pelvevel.biz.jobStatus.JobStatus jbstatus = new global::com.pelvevel.biz.jobStatus.JobStatus();
                            int jobId = 0;
                            // A WorkflowId that does not parse leaves jobId at 0, which is still
                            // queried.
                            int.TryParse(profTaskProp.attrVal, out jobId);
                            JobStatusResponse jobStatusResponse = jbstatus.GetStatusForJobs(new List<int>() { jobId });
                            if (jobStatusResponse != null && jobStatusResponse.jobStatusList?.Count > 0)
                            {
                                // The profile task is deleted while its job is still active; a
                                // delete failure is only logged so the status list is still
                                // returned.
                                if (jobStatusResponse.jobStatusList[0].status == EJobStatus.ActiveStatus)
                                {
                                    try
                                    {
                                        // When taskInfo is null, the null-conditional chain passes
                                        // null as the task id string.
                                        this.DeleteTask(profileTask?.taskInfo?.taskId.ToString());
                                    }
                                    catch (Exception ex)
                                    {
                                        this.logger.logException(function, ex);
                                    }
                                }
                                // Only the first status decides whether the task is deleted, but
                                // every returned status is appended to the response.
                                response.jobStatusList.AddRange(jobStatusResponse.jobStatusList);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.logger.logException(function, ex);
                throw ex;
            }

            return response;
        }
        /// <summary>
        /// Builds the workflow input XML and, for action operations, creates a task. It then starts
        /// "FileOperations", or "FileOperationsBulk" for bulk requests, and records the run status
        /// on that task. Any exception, from any stage, is rethrown as CreateTaskException 1003
        /// with the original message.
        /// </summary>
        private AppMsg.EDiscoveryActionResp SubmitWorkFlow(AppMsg.EDiscoveryActionReq req, int executedClientId, bool isAction, int dsType = 0, bool isBulkOperation = false, int originalTaskId = 0, string indexUpdate = "", string files = "")
        {
            string function = "TaskManager:SubmitWorkFlow";
            AppMsg.EDiscoveryActionResp eDiscoveryActionResp = new AppMsg.EDiscoveryActionResp();

            try
            {
                // The input is built before any task exists, so a request that cannot be turned
                // into XML fails without leaving a task behind.
                string wfInput = this.BuildActionWorkFlowInput(req, executedClientId, dsType, isBulkOperation, originalTaskId, indexUpdate, files);
                int taskId = 0;
                // Only action operations get a task created first; its id is needed to record the
                // run status after the workflow starts.
                if (isAction)
                {
                    // The task is created for the current user from the original request.
                    var response = this.SubmitActionTaskRequest(this.CurrentLoggedInUser.userId, req);
                    // A task id of 0 counts as a failed create, so a task with id 0 is never used.
                    if (response == null || response.tasks == null || response.tasks.Count == 0 || response.tasks[0].taskInfo == null || response.tasks[0].taskInfo.taskId == 0)
                    {
                        throw new EDiscoveryActionException(1007, $"Failed to create task for action: operation: [{req.operation}], files: [{req.files}]");
                    }
                    taskId = response.tasks[0].taskInfo.taskId;
                }
                // start workflow
                eDiscoveryActionResp = this.RunActionWorkFlow(isBulkOperation ? "FileOperationsBulk" : "FileOperations", this.CurrentLoggedInUser.userId, wfInput, req.waitUntilComplete);
                if (isAction)
                {
                    // need to update tasks properties with the run status
                    this.UpdateActionExecuteStatus(eDiscoveryActionResp, taskId, eDiscoveryActionResp.jobId, true, true, req.handlerId);
                }
            }
            catch (Exception ex)
            {
                this.logger.logException(function, ex);
                // An EDiscoveryActionException from building the input is replaced here too, so
                // the caller sees one exception type with code 1003.
                throw new CreateTaskException(1003, $"Failed to submit workflow: [{ex.Message}]");
            }

            return eDiscoveryActionResp;
        }
        /// <summary>
        /// Looks up the workflow id by name and makes sure the user may run it, granting a
        /// temporary permission when not. It then raises SubmitWorkflow and copies the error code,
        /// message and job id from the event arguments. Any failure becomes error code 1003 in the
        /// returned response.
        /// </summary>
        internal AppMsg.EDiscoveryActionResp RunActionWorkFlow(string workFlowName, int userId, string input, bool waitForResponse)
        {
            string function = "TaskManager:RunActionWorkFlow";
            AppMsg.EDiscoveryActionResp eDiscoveryActionResp = new AppMsg.EDiscoveryActionResp();
            bool toRemoveTempPermission = false;
            int workflowId = 0;
            int adminUserId = 0;

            try
            {
                this.logger.DebugLvl(function, 10, $"Workflow [{workflowId}], userId: [{userId}], " +
                    $"input: [{input}], waitForResponse: [{waitForResponse}]");

                dmWorkflow workflowObject = new dmWorkflow();
                int workflowType;
                // The type that GetWorkflowDetails returns is not used by this method. Only the id
                // matters.
                workflowObject.GetWorkflowDetails(workFlowName, out workflowType, out workflowId);

                if (workflowId <= 0)
                {
                    throw new Exception("Unable to find workflow information. Name: [" + workFlowName + "]");
                }

                // If the admin id cannot be read, no grant is made and the workflow is still
                // submitted, so it may then fail for lack of rights.
                if (!this.CheckWorkflowExecutePermission(userId, workflowId))
                {
                    // Either a failed lookup or an admin id of 0 counts as no admin, and no grant
                    // is attempted in that case.
                    if (!dmSecurity.getAdminUserId(ref adminUserId) || adminUserId == 0)
                    {
                        this.logger.DebugLvl(function, 2, $"Failed to get information to give execute permission to user [{userId}], workflow [{workFlowName}]");
                    }
                    else
                    {
                        this.logger.DebugLvl(function, 10, $"User [{userId}] does not have permission to execute workflow [{workFlowName}]. Start process to give permission");

                        // The flag is set before the grant call so that a grant that throws
                        // partway is still rolled back in the finally block.
                        toRemoveTempPermission = true;
                        this.ProcessExecutePermissionToWorkflow(workflowId, userId, adminUserId, true);
                    }
                }
                else
                {
                    this.logger.DebugLvl(function, 10, $"User [{userId}] has permission to execute workflow [{workFlowName}]");
                }

                // The same arguments object is passed to the subscriber and read back afterwards.
                // A subscriber reports its result by setting ErrorCode, ErrorMessage and JobId on
                // it.
                WorkflowEventArgs args = new WorkflowEventArgs(workFlowName, userId, input, waitForResponse);

                // With no subscriber the event is skipped and the response keeps error code 0 and
                // job id 0, which reads as success.
                this.SubmitWorkflow?.Invoke(this, args);

                // These are read right after Invoke returns, so a subscriber must have set them by
                // then. Values set later are not seen.
                eDiscoveryActionResp.errorCode = args.ErrorCode;
                eDiscoveryActionResp.errorMsg = args.ErrorMessage;
                eDiscoveryActionResp.jobId = args.JobId;
            }
            catch (Exception ex)
            {
                // Errors here are turned into error code 1003 in the response rather than
                // rethrown, so callers must check errorCode.
                this.logger.logException(function, ex);
                // The message repeats the code 1003, not the text of the caught exception, which
                // goes only to the log.
                eDiscoveryActionResp.errorCode = 1003;
                eDiscoveryActionResp.errorMsg = $"Error: Failed to start workflow [{workFlowName}], error Code [{eDiscoveryActionResp.errorCode}]";                
            }
            finally
            {
                // The temporary grant is always undone here, even when submission threw, so the
                // user keeps no lasting run right on the workflow; a failed removal is only
                // logged.
                if (toRemoveTempPermission)
                {
                    try
                    {
                        this.ProcessExecutePermissionToWorkflow(workflowId, userId, adminUserId, false);
                        this.logger.DebugLvl(function, 10, $"Successfully removed permission to execute workflow [{workFlowName}]");
                    }
                    catch (Exception exc2) { this.logger.logException(function, exc2); }
                }
            }
            return eDiscoveryActionResp;
        }
        /// <summary>
        /// Builds three single-item lists: permission 113, the user, and the workflow as the
        /// entity. These are shared with the admin id, or unshared when toGive is false. The grant
        /// and the revoke build identical lists, so the revoke undoes exactly what the grant added.
        /// </summary>
        private void ProcessExecutePermissionToWorkflow(int workflowId, int userId, int adminUserId, bool toGive)
        {
            List<PermissionEntity> permissionRemEntities = new List<PermissionEntity>()
                {
                    new PermissionEntity()
                    {
                        permissionId = 113// 113 RUN_EDISCOVERY_WORKFLOW,
                    }
                };

            List<GenericEntity> users = new List<GenericEntity>()
                {
                    new GenericEntity()
                    {
                        userId =  userId
                    }
                };

            List<GenericEntity> entities = new List<GenericEntity>()
                {
                    new GenericEntity()
                    {
                        // The workflow entity is given both the WORKFLOW_ENTITY type marker and
                        // the integer value of EntityType.Workflow.
                        entityId = workflowId,
                        _type_ = EntityType.WORKFLOW_ENTITY,
                        entityType = (int)EntityType.Workflow
                    }
                };

            if (toGive)
            {
                // The share and unshare are done as the admin user, since the current user lacks
                // the right being granted.
                this.ShareEntity(adminUserId, users, entities, permissionRemEntities);
            }
            else
            {
                this.UnshareEntity(adminUserId, users, entities, permissionRemEntities);
            }
        }

        /// <summary>
        /// Checks permission 113 on the workflow entity, the same id the temporary grant uses. A
        /// false result is cached, so later runs inside the cache lifetime go through the grant and
        /// revoke again.
        /// </summary>
        private bool CheckWorkflowExecutePermission(int userId, int workflowId)
        {
            string function = "TaskManager::CheckWorkflowExecutePermission";
            bool isExists = false;
            // Cache key example: user 5 and workflow 42 give "Workflow_5_42_113". Both a true and
            // a false result are cached, so a right granted or revoked later is not seen until the
            // cache entry goes.
            string permissionCacheKey = $"Workflow_{ userId }_{ workflowId }_113";
            var permExists = CacheImpl.Get(permissionCacheKey, CacheImpl.CacheEntity.ENT);
            if (permExists != null)
            {
                // The cached object is cast straight to bool; the key must only ever be written
                // with a bool value.
                isExists = (bool)permExists;                
                this.logger.DebugLvl(function, 10, $"Found if user has permission from cache: [{isExists}]");
            }
            else
            {
                dmSecurity dmSecurityObj = new dmSecurity();
                // Only this uncached path asks the security layer, and its result is stored under
                // the key for later calls.
                isExists = dmSecurityObj.CheckPermissionOnEntity(userId, 113, EntityType.Workflow, workflowId);
                CacheImpl.Add(permissionCacheKey, isExists, CacheImpl.CacheEntity.ENT);
            }
            return isExists;
        }
        /// <summary>
        /// Returns true when the text holds any '&lt;' or '&gt;'. For example "a&lt;b" gives true
        /// and "ab" gives false. A null argument throws.
        /// </summary>
        private bool IsDirty(string xmlText)
        {
            return xmlText.IndexOfAny(new[] { '<', '>' }) >= 0;
        }

        /// <summary>
        /// Builds the XML input for the file operations workflow from the request. It encrypts the
        /// password, maps the operation name, resolves the files JSON and fills the validation and
        /// archive properties. It picks an operation variant by data source type and then fills
        /// either the per-file or the bulk template. A task exception is rethrown, and anything
        /// else becomes EDiscoveryActionException 1003.
        /// </summary>
        private string BuildActionWorkFlowInput(AppMsg.EDiscoveryActionReq req, int executedClientId, int dsType = 0, bool isBulkOperation = false, int originalTaskId = 0, string indexUpdate = "", string files = "")
        {
            StringBuilder input = new StringBuilder();
            string function = "TaskManager:BuildActionWorkFlowInput";
            try
            {
                // A null approvers list becomes empty so the approvers element is always written.
                List<string> ApprovalList = req.approvers == null ? new List<string>() : req.approvers;
                string encryptedPassword = string.Empty;
                if (!string.IsNullOrEmpty(req.password))
                {
                    // The password arrives Base64 encoded; it is decoded before being encrypted
                    // for the workflow input.
                    string pwd = dmConf.DecodeBase64(req.password);
                    encryptedPassword = dmConf.getEncryptedString(pwd);
                }
                
                // The display text depends only on the operation. Operations that GetOperation
                // does not list give an empty opType.
                string opType = this.GetOperation(req.operation);
                string userList = "";
                if (req.operation == AppMsg.EDiscoveryOperation.ADDORREMOVEPERMISSIONS)
                {
                    if (req?.userList?.Count > 0)
                    {
                        // Each user is prepended, so the list ends up in reverse order.
                        req.userList.ForEach(u => userList = $"<SPList>{u}</SPList>{userList}");
                    }
                    this.logger.DebugLvl(function, 10, $"operation type is {req.operation} perform user permission [{userList}]on files, opType{opType}.");
                }

                string filesJson = files;
                // Files passed in are used as given; only when none are passed is the list built
                // from the request, and only then is the index update run.
                if (string.IsNullOrEmpty(filesJson))
                {
                    // The second element of the result is the file list. It is defaulted to an
                    // empty list so NcscUpdate never gets null.
                    var resJson = this.helper.BuildFileListInJsonString(req);
                    var finalJsonList = resJson.Item2 != null ? resJson.Item2 : new List<WorkflowFile>();
                    // NcscUpdate runs only on this path, with the data source type, the operation,
                    // the built list and the indexUpdate value.
                    this.NcscUpdate(dsType, req.operation, finalJsonList, indexUpdate);
                    filesJson = resJson.FilesInJson;
                }

                // Per-file template with sixteen slots, {0} to {15}. Slot {8} is an attribute list
                // inside the opening files tag, and slot {9} holds the encoded file list.
                string FILE_BASED_WF_INPUT_XML = @"<root><taskId>{0}</taskId><reqCmd>{1}</reqCmd><info userId ='{2}'>" +
                                                "<commCellId>{3}</commCellId><agentIds>{4}</agentIds></info>" +
                                                "<opType>{5}</opType><password>{6}</password><files cnt='{7}' {8}>{9}</files>" +
                                                "<validationProperties>{10}</validationProperties><archiveProperties>{11}</archiveProperties>" +
                                                "<approvers>{12}</approvers><restore>{13}</restore>" +
                                                "<moveToArchive>{14}</moveToArchive><restoreToTargetAfterMoveToArchive>{15}</restoreToTargetAfterMoveToArchive></root>";

                // Bulk template with fourteen slots. It has no files element. The search is
                // identified by the search handle and the federated view id, and the indexUpdate
                // value is carried.
                string BULK_FILE_BASED_WF_INPUT_XML = @"<root><reqCmd>{0}</reqCmd><info userId ='{1}'><scSrchHandle>{2}</scSrchHandle>" +
                                                      "<scFedViewId>{3}</scFedViewId></info><opType>{4}</opType><password>{5}</password>" +
                                                      "<taskId>{6}</taskId><indexUpdate>{7}</indexUpdate><approvers>{8}</approvers>" +
                                                      "<validationProperties>{9}</validationProperties><archiveProperties>{10}</archiveProperties>" +
                                                      "<restore>{11}</restore>" +
                                                      "<moveToArchive>{12}</moveToArchive><restoreToTargetAfterMoveToArchive>{13}</restoreToTargetAfterMoveToArchive></root>";

                // Angle brackets are escaped so the files JSON cannot close the CDATA or element
                // it is placed into.
                if (this.IsDirty(filesJson))
                {
                    // For example "a<b>" becomes "a&lt;b&gt;". In the per-file path this happens
                    // before the Base64 encoding, and the bulk template has no slot for the files
                    // JSON.
                    filesJson = filesJson.Replace("<", "&lt;");
                    filesJson = filesJson.Replace(">", "&gt;");
                }

                
                // The code below writes into validationProps and archiveProps right away, so it
                // relies on WFInput creating both of them.
                CVCommon.CVReportingLib.WFInput wfInput = new CVCommon.CVReportingLib.WFInput()
                {
                    encryptedPassword = dmConf.getEncryptedString(req.password),
                    opType = opType
                };
                string validationProps = null;
                // A time range with a mode other than SIZE fills trigger settings; otherwise the
                // validation properties are replaced by an encrypted empty element.
                if (!string.IsNullOrEmpty(req.archivingTriggeringTimeRange) && req.archivingTriggeringMode.Trim().ToUpper() != "SIZE")
                {
                    wfInput.validationProps.triggerSettings.mode = req.archivingTriggeringMode;
                    // Item1 of the returned pair becomes the "after" bound and Item2 the "before"
                    // bound of the trigger window.
                    var tg = this.GetTriggeringSettingsWithMessageEnter(req.archivingTriggeringTimeRange);
                    wfInput.validationProps.triggerSettings.after = tg.Item1;
                    wfInput.validationProps.triggerSettings.before = tg.Item2;
                }
                else
                {
                    // Setting this to null makes the ?? at format time use the encrypted empty
                    // element. Otherwise the trigger settings are serialised to XML inside CDATA.
                    wfInput.validationProps = null;
                    validationProps = dmConf.getEncryptedString(@"<![CDATA[<validationProps/>]]>");
                }


                // A target tenant is kept only when validation properties were built. In the SIZE
                // or no-range case it is dropped.
                if (!string.IsNullOrEmpty(req.targetDomainTenant) && wfInput.validationProps != null)
                {
                    wfInput.validationProps.targetDomainTenant = req.targetDomainTenant;
                }


                // Each archive property is copied into custProps under its own key before any
                // derived reference properties are added.
                if (req.archiveProperties != null && req.archiveProperties.Count > 0)
                {
                    string restoreFailback = "";
                    req.archiveProperties.ForEach(e =>
                    {
                        // An empty value for Restorable marks the restore as failback, which adds
                        // a failback property below.
                        if (e.Key.CompareTo("Restorable") == 0 && e.Value.CompareTo("") == 0)
                        {
                            restoreFailback = "failback = \"true\" ";
                        }

                        wfInput.archiveProps.propertyList.custProps.Add(e.Key,e.Value);
                    });

                    // The reference metadata below is added only when both refPath and
                    // parentRefPath are non-empty.
                    if (req.refPath != null && req.refPath != "" && req.parentRefPath != null && req.parentRefPath != "")
                    {
                        // Revision defaults to 1 and stays 1 only when the key is missing or
                        // empty; a value that fails to parse sets it to 0.
                        int currentVersion = 1;
                        // The key is the RefRevision constant, a dot and the integer value of
                        // EModalContextType.Base. For example a stored "3" gives revision 3.
                        if (req.archiveProperties.TryGetValue(
                                $"{Constants.ArchiveProperties.RefRevision}.{(int)EModalContextType.Base}",
                                out string revision) && !String.IsNullOrEmpty(revision))
                        {
                            int.TryParse(revision, out currentVersion);
                        }

                        // refPath fills the file path, the full path and the restore folder path.
                        // parentRefPath becomes the original file object id.
                        wfInput.archiveProps.propertyList.custProps.Add("origFilePath", req.refPath);
                        wfInput.archiveProps.propertyList.custProps.Add("origFileFullPath", req.refPath);
                        wfInput.archiveProps.propertyList.custProps.Add("originalFileObjectId", req.parentRefPath);
                        if (restoreFailback.Length > 0)
                        {
                            wfInput.archiveProps.propertyList.custProps.Add("origRestoreFolderPath", req.refPath);
                        }
                        else
                        {
                            wfInput.archiveProps.propertyList.custProps.Add("origRestoreFolderPath", req.refPath);
                        }

                        // Parent backup set, client id and the modified and created times are
                        // taken from the request as they are.
                        wfInput.archiveProps.propertyList.custProps.Add("parentBackupSet", req.parentBackupSetId);
                        wfInput.archiveProps.propertyList.custProps.Add("origClientId", req.parentClientId);
                        wfInput.archiveProps.propertyList.custProps.Add("initialDateOfModification", req.timestampModified);
                        wfInput.archiveProps.propertyList.custProps.Add("initialDateOfCreation", req.timestampCreated);
                        wfInput.archiveProps.propertyList.custProps.Add("revisionNumber", currentVersion.ToString());
                        wfInput.archiveProps.propertyList.custProps.Add("metadataSegmentTypeGuid", "{27EC86A3-280C-492d-9637-C9DF8F6630AE}");
                        // Example: a refPath of abc gives the accessPathGuid "{abc}".
                        wfInput.archiveProps.propertyList.custProps.Add("accessPathGuid", $"{{{req.refPath}}}");
                        // The Unix time in seconds at build time, so building twice gives
                        // different values.
                        wfInput.archiveProps.propertyList.custProps.Add("backupTimestamp", $"{DateTimeOffset.Now.ToUnixTimeSeconds()}");
                        wfInput.archiveProps.propertyList.custProps.Add("applicationType", "0");
                        wfInput.archiveProps.propertyList.custProps.Add("isOnDemandClient", "false");
                        wfInput.archiveProps.propertyList.custProps.Add("isConvertedToInPlace", "false");
                        if (!string.IsNullOrEmpty(restoreFailback))
                        {
                            // Added only when Restorable was present with an empty value.
                            wfInput.archiveProps.propertyList.custProps.Add("failback", "true");
                        }
                    }
                }

                logger.DebugLvl(function, 10,
                    $"dsType [{dsType.ToString()}] isBulkOperation: {isBulkOperation.ToString()} " +
                    $"operation [{req.operation.ToString()}] restoreToTarget: [{req.restoreToTarget.ToString()}]");
                string finalXML = "";
                string finalOperation = req.operation.ToString();
                int operation = 0;
                // Written into the restore element as the lower-case text "true" or "false".
                string restoreOnly = req.restoreOnly ? "true" : "false";

                // For Search data sources, MOVEAWAY and DELETE use a ping-back variant when live
                // browse is on; the other listed operations and the not-live-browse cases use a
                // binder query variant.
                if (dsType == (int)DM2ContentIndexingDataContract.EDSType.Search
                    && (req.operation == AppMsg.EDiscoveryOperation.MOVEAWAY
                        || req.operation == AppMsg.EDiscoveryOperation.DELETE
                        || req.operation == AppMsg.EDiscoveryOperation.ARCHIVEPOLICY
                        || req.operation == AppMsg.EDiscoveryOperation.ARCHIVE_SELECTED_FILES))
                {
                    //add ping back
                    if (req.liveBrowseEnabled
                        && (req.operation == AppMsg.EDiscoveryOperation.MOVEAWAY
                            || req.operation == AppMsg.EDiscoveryOperation.DELETE))
                    {
                        // For example DELETE on a Search source with live browse on gives
                        // "DELETE_PingBack".
                        finalOperation = $"{req.operation.ToString()}_PingBack";
                    }
                    else
                    {
                        // For example DELETE without live browse gives "DELETE_BinderQuery", and
                        // ARCHIVEPOLICY gives "ARCHIVEPOLICY_BinderQuery" in either case.
                        finalOperation = $"{req.operation.ToString()}_BinderQuery";
                    }
                }
                else if (dsType == (int)DM2ContentIndexingDataContract.EDSType.Search
                         && (req.operation == AppMsg.EDiscoveryOperation.MOVE_TO_LIBRARY))
                {
                    // MOVE_TO_LIBRARY on a Search source gives "MOVE_TO_LIBRARY_UserBinderQuery".
                    // Other data source types keep the plain operation name.
                    finalOperation = $"{req.operation.ToString()}_UserBinderQuery";
                }

                if (!isBulkOperation)
                {
                    // Maps the variant name chosen above to its enum value.
                    operation = GetOpEnumValue(finalOperation);
                    // The files JSON is Base64 encoded as UTF-8 before going into CDATA, so
                    // characters outside ASCII survive.
                    var fInput = dmConf.GetBase64String(filesJson, dmConf.EncodingType.UTF8);

                    // reqCmd gets the plain operation name, not the variant, and commCellId and
                    // agentIds are left empty. The count comes from req.filesCount, not from the
                    // files JSON. A search name of "my search" becomes sname="my+search".
                    finalXML = string.Format(FILE_BASED_WF_INPUT_XML,

                        // <taskId>
                        originalTaskId,

                        // <reqCmd>
                        req.operation.ToString(),

                        // <info userId ='{2}'>
                        this.CurrentLoggedInUser.userId,

                        // <commCellId>
                        "",

                        // <agentIds>
                        "",

                        // <opType>
                        opType,

                        // <password>
                        encryptedPassword,

                        // <files cnt='{7}'>
                        req.filesCount.ToString(),

                        req.searchName == null || req.searchName.Length == 0 ? "" : $"sname = \"{WebUtility.UrlEncode(req.searchName)}\" accuracy=\"100\" criteria=\"0\"",

                        // <files...> {9}
                        "<![CDATA[" + fInput + "]]>",

                        // <validationProperties>{10}
                        validationProps ?? $"<![CDATA[{wfInput.validationProps.ToXmlString(CvWorkflow.dbWorkflow.Namespace)}]]>",

                        // <archiveProperties>{11}
                        $"<![CDATA[{wfInput.archiveProps.ToXmlString(CvWorkflow.dbWorkflow.Namespace)}]]>",
                        
                        // <approvers>{12}
                        $"<![CDATA[{dmConf.GetStringXMLFormat(ApprovalList)}]]>",

                        // <restore>{13}
                        restoreOnly,

                        // <moveToArchive>{14}/moveToArchive>
                        req.archiveStatus,

                        // <restoreToTargetAfterMoveToArchive>
                        req.restoreToTarget.ToString());                        
                }
                else
                {
                    
                    // Bulk operations always use the ping-back with restore variant, overriding
                    // the name chosen above.
                    finalOperation = $"{req.operation.ToString()}_PingBack_With_Restore";

                    // For example DELETE gives "DELETE_PingBack_With_Restore", whatever the data
                    // source type.
                    operation = GetOpEnumValue(finalOperation);
                    // The bulk input has no password-free shortcut. The same encrypted password,
                    // approvers and property blocks as the per-file path are written, with the
                    // search handle and view id in place of files.
                    finalXML = String.Format(BULK_FILE_BASED_WF_INPUT_XML,

                        // <reqCmd>
                        req.operation.ToString(),

                        // <info userId ='{1}'>
                        this.CurrentLoggedInUser.userId,

                        // <scSrchHandle>
                        req.srchHandle,

                        // <scFedViewId>
                        req.fedViewId,

                        // <opType>
                        opType,

                        // <password>
                        encryptedPassword,

                        // <taskId>
                        originalTaskId,

                        // <indexUpdate>
                        indexUpdate,

                        // <approvers>{8}
                        $"<![CDATA[{dmConf.GetStringXMLFormat(ApprovalList)}]]>",

                        // <validationProperties>{9}
                        validationProps ?? $"<![CDATA[{wfInput.validationProps.ToXmlString(CvWorkflow.dbWorkflow.Namespace)}]]>",

                        // <archiveProperties>{10}
                        $"<![CDATA[{wfInput.archiveProps.ToXmlString(CvWorkflow.dbWorkflow.Namespace)}]]>",
                        
                        // <restore>{11}
                        restoreOnly,

                        // <moveToArchive>{12}/moveToArchive>
                        req.archiveStatus,

                        // <restoreToTargetAfterMoveToArchive>
                        req.restoreToTarget.ToString());
                }

                return finalXML;
            }
            catch (CreateTaskException exc)
            {
                // A task exception is logged by code and message and rethrown unchanged.
                logger.DebugLvl(function, 1, $"Failed to perform action. Errorcode [{exc.errorCode}], ErrorMessage [{ exc.errorMessage}]");
                throw exc;
            }
            catch (Exception exc1)
            {
                // The wrapped exception keeps only the message text. SubmitWorkFlow wraps it again
                // as a CreateTaskException with code 1003.
                logger.logException(function, exc1);
                throw new EDiscoveryActionException(1003, $"Failed to build input to invoke workflow. Error : {exc1.Message}");
            }
        }

        /// <summary>
        /// Maps an operation to the display text for the opType element. TAGMESSAGEPOLICY, TAG,
        /// SETREVIEWSTATUS and CLEAR_REVIEWSTATUS all share "Set ignored risk". COPYTOLOCATION, for
        /// example, gives an empty string.
        /// </summary>
        private string GetOperation(AppMsg.EDiscoveryOperation op)
        {
            // Operations not listed give an empty opType.
            string opType = string.Empty;
            switch (op)
            {
                case AppMsg.EDiscoveryOperation.DELETE:
                    opType = "Delete";
                    break;
                case AppMsg.EDiscoveryOperation.MOVEAWAY:
                    opType = "Backup and delete";
                    break;
                case AppMsg.EDiscoveryOperation.ADDORREMOVEPERMISSIONS:
                    opType = "Add or Remove permissions";
                    break;
                case AppMsg.EDiscoveryOperation.COPYANDSENDTOLOCATION:
                    opType = "Move to a different location";
                    break;
                case AppMsg.EDiscoveryOperation.SETEXPIRYDATE:
                    opType = "Set expiry date";
                    break;
                case AppMsg.EDiscoveryOperation.TAGMESSAGEPOLICY:
                case AppMsg.EDiscoveryOperation.TAG:
                case AppMsg.EDiscoveryOperation.SETREVIEWSTATUS:
                case AppMsg.EDiscoveryOperation.CLEAR_REVIEWSTATUS:
                    opType = "Set ignored risk";
                    break;
            }
            return opType;
        }

        /// <summary>
        /// Loads the task, overwrites properties whose names match a pair and adds the rest, then
        /// saves it as an update with auditing. A null or empty list does nothing. Every exception
        /// is logged and not rethrown, so a failed update is silent to the caller.
        /// </summary>
        private void UpdateTaskResultProperties(int userId, int taskId, List<NameValuePair> listToUpdate)
        {
            string function = "TaskManager:UpdateTaskPropertiesForDelete";
            Dictionary<string, WebReportMsg.ProfileTaskProp> dic;
            WebReportMsg.CommcellProfileReq taskUpdateReq;
            try
            {
                if (listToUpdate?.Count > 0)
                {
                    logger.DebugLvl(function, 10,
                        "Updating task [{0}] with list of files requested and actual deleted, user [{1}]", taskId, userId);

                    // When the task is not found, reading tasks[0].taskProps below throws and the
                    // catch only logs it.
                    taskUpdateReq = this.FormUpdateTaskReq(userId, taskId);

                    // The audit trail is cleared first so only changes from this update are saved
                    // with it.
                    this.AuditTrailDic.Clear();
                    // ToDictionary throws on duplicate property names; that is caught below and
                    // the update is skipped.
                    dic = taskUpdateReq.tasks[0].taskProps.ToDictionary(t => t.attrName, t => t);

                    // Names are matched by the dictionary's default comparer, which is exact and
                    // case-sensitive.
                    listToUpdate.ForEach(t =>
                    {
                        if (dic.ContainsKey(t.key))
                        {
                            // The audit change is recorded before the value is overwritten so it
                            // can see the old value.
                            this.AddNewAuditChange(dic[t.key], t.key, t.value);
                            dic[t.key].attrVal = t.value;
                        }
                        else
                        {
                            // The new property is added to the task's own list, so it is saved
                            // even though the lookup dictionary is not updated.
                            this.AddNewProperty(taskUpdateReq.tasks[0].taskProps, t.key, t.value);
                        }
                    });
                    this.SaveTaskToDatabase(userId, taskUpdateReq, GdprRequestType.Update, true);
                }
            }
            catch (Exception ex)
            {
                this.logger.logException(function, ex);
            }
        }

        /// <summary>
        /// Wraps the fetched task in an UPDATE request for a profile task with exactly one task.
        /// The task is not checked for null here.
        /// </summary>
        private WebReportMsg.CommcellProfileReq FormUpdateTaskReq(int userId, int taskId)
        {
            var taskData = this.GetTask(userId, taskId);
            var taskUpdateReq = new WebReportMsg.CommcellProfileReq()
            {
                entity = WebReportMsg.ProfileEntity.PROFILETASK,
                operation = OperationType.UPDATE,
                tasks = new List<WebReportMsg.CommcellProfileTask>() { taskData }
            };
            return taskUpdateReq;
        }

        /// <summary>
        /// Records which workflow was started for each client. For example client 7 with workflow
        /// 1234 adds "WorkFlowId_Client_7" with the value "1234". Properties are always added,
        /// never matched, and any failure is only logged.
        /// </summary>
        private void UpdateTaskPropertiesForDeleteLiveBrowse(int userId, int taskId, Dictionary<int, long> ClientWorkflowMap)
        {
            string function = "TaskManager:UpdateTaskForDeleteLiveBrowse";
            try
            {
                logger.DebugLvl(function, 10,
                    "Updating task [{0}] with list of workflow invoked to delete files for list of clients, user [{1}]", taskId, userId);
                var taskUpdateReq = FormUpdateTaskReq(userId, taskId);

                // Cleared before the properties are added, so the save carries only this update's
                // audit entries.
                this.AuditTrailDic.Clear();
                foreach (var dictItem in ClientWorkflowMap)
                {
                    // One property per client, named by client id and holding that client's
                    // workflow id.
                    AddNewProperty(taskUpdateReq.tasks[0].taskProps, $"WorkFlowId_Client_{dictItem.Key}", dictItem.Value.ToString());
                }

                SaveTaskToDatabase(userId, taskUpdateReq, GdprRequestType.Update, true);
            }
            catch (Exception ex)
            {
                this.logger.logException(function, ex);
            }
        }

        /// <summary>
        /// Reads ENABLE_REDACTION from the task and switches redaction on when it is exactly
        /// "true". A null task gives a null result and changes nothing. Errors are logged and not
        /// rethrown.
        /// </summary>
        private void EnableRedaction(WebReportMsg.CommcellProfileTask requestedTask)
        {
            WebReportMsg.ProfileTaskProp propertyEnableRedaction = null;
            try
            {
                // Redaction is only ever switched on here, never off; any value other than "true"
                // leaves it as it was.
                propertyEnableRedaction = requestedTask?.taskProps.Find(x => x.attrName == "ENABLE_REDACTION");
                if (propertyEnableRedaction != null && propertyEnableRedaction.attrVal == "true")
                {
                    this.Redaction.RedactionON = true;
                }
            }
            catch (Exception exc)
            {
                this.logger.logException("EnableRedaction",exc);
            }
        }
        /// <summary>
        /// Applies name and value pairs to a stored task, auditing each change, and saves it as one
        /// update. Unlike the other update helpers, failures propagate. A missing task throws
        /// EDiscoveryActionException 1003, and null task properties throw a plain exception.
        /// </summary>
        private void UpdateEDiscoveryTaskProperties(int userId, int taskId, Dictionary<string, string> PropList)
        {
            var task = this.GetTask(userId, taskId);
            if (task != null)
            {
                if (task.taskProps == null)
                {
                    throw new Exception(string.Format("Task properties cannot by empty. TaskId :[{0}]", taskId));
                }


                // Redaction is read from the stored values before PropList is applied. A PropList
                // that sets ENABLE_REDACTION to "true" does not switch it on in this call.
                this.EnableRedaction(task);
                this.AuditTrailDic.Clear();

                // Every save from this method is an update, whether properties were changed or
                // added.
                GdprRequestType reqType = GdprRequestType.Update;
             
                foreach (var item in PropList)
                {
                    // Names are matched case-sensitively, so a key differing only in case is added
                    // as a new property.
                    int idx = task.taskProps.FindIndex(x => x.attrName.CompareTo(item.Key) == 0);
                    
                        if (idx >= 0)
                        {
                            // Only real value changes are audited, but the value is written either
                            // way.
                            if (task.taskProps[idx].attrVal != item.Value)
                            {
                                // A duplicate key in the audit dictionary throws here and stops
                                // the update.
                                this.AuditTrailDic.Add(item.Key, $"Set from [{task.taskProps[idx].attrVal}] to [{item.Value}]");
                            }

                            // The value is written even when it is unchanged, so the saved task
                            // always reflects PropList.
                            task.taskProps[idx].attrVal = item.Value;
                        }
                        else
                        {
                            // Properties missing from the task are appended with the given name
                            // and value and audited as newly set.
                            task.taskProps.Add(new WebReportMsg.ProfileTaskProp()
                            {
                                attrName = item.Key,
                                attrVal = item.Value
                            });
                            this.AuditTrailDic.Add(item.Key, $"Set to [{item.Value}]");
                        }

                        // do not log password in log file
                        if (item.Key != "Password" && item.Key != "password")
                        {
                            this.logger.DebugLvl("TaskManager:UpdateOneProperty", 10,
                                "Saving property [{0}] this value[{1}] to the task properties [{2}]", item.Key, item.Value, taskId);
                        }
                }

                // The request is built here from the task already loaded and changed, instead of
                // fetching it again through FormUpdateTaskReq.
                WebReportMsg.CommcellProfileReq taskUpdateReq = new WebReportMsg.CommcellProfileReq()
                {
                    entity = WebReportMsg.ProfileEntity.PROFILETASK,
                    operation = OperationType.UPDATE,
                    tasks = new List<WebReportMsg.CommcellProfileTask>() { task }
                };


                // Saved with the audit entries gathered in the loop. Those entries were cleared
                // before the loop, so none from an earlier update are included.
                this.SaveTaskToDatabase(userId, taskUpdateReq, reqType, true);
            }
            else
            {
                throw new EDiscoveryActionException(1003, $"Task not found task Id [{taskId}]");
            }
        }
    }
}
