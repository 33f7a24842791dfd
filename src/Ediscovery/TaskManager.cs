/*
 * Builds and validates eDiscovery task requests for a logged-in user and runs bulk actions on
 * search results. Creating a task turns the client's key-value properties into a rebuilt property
 * list, and it loads entity details on a background task while the task name and requester email
 * are checked. Editing a task reloads the stored task and checks view and then edit rights through
 * a short-lived permission cache keyed by user and task. It then hands reviewer data to the
 * search-handler and sharing steps. Bulk actions read the shared actionRequest field, remove
 * paging from its search criteria, and either launch an archive job or submit a workflow with an
 * optional index-update payload. Validation failures surface as CreateTaskException or
 * EDiscoveryActionException codes, while the archive paths turn exceptions into error responses.
 */
using AppMsg;
using CvEntitiesMsg;
using DM2ContentIndexing;
using DM2ContentIndexingMsg;
using DM2WebDB.WebReports;
using DM2WebLib.DM2Cache;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.sea.DCubeDataContract;

namespace com.pelvevel.biz.Ediscovery
{
    /// <summary>
    /// Provide all functions to handle a new ediscovery task
    /// </summary>
    public partial class TaskManager
    {
        #region Static variables =========================================================================

        /// <summary>
        /// Static map from each operation to its task name; taskActionMap holds the reverse lookup.
        /// Neither is filled in the code here.
        /// </summary>
        private static Dictionary<EDiscoveryOperation, string> actionTaskMap;

        // Reverse tasks map
        private static Dictionary<string, EDiscoveryOperation> taskActionMap;


        #endregion

        #region Local variables
        private readonly Object lockWorkFlowIdList = new Object();
        /// <summary>
        /// Collects values to show in the audit trail. The create path adds the resolved entities
        /// text under the key "entities".
        /// </summary>
        private Dictionary<String, String> AuditTrailDic = new Dictionary<String, String>();
        /// <summary>
        /// Per-instance request state. A TaskManager instance carries data between its steps, so
        /// one instance is tied to one request flow.
        /// </summary>
        private WebReportMsg.EDiscoveryCreateTaskReq _actTaskReq = null;
        private Dictionary<string, string> _propDic = null;
        private List<string> _shareToUsers = null;
        private List<string> _emailToUsers = null;
        private List<String> projectOwnerIdList = new List<String>();
        private readonly object lockHandlerList = new object();
        private readonly object lockErrorHandler = new object();
        private readonly object lockDatasourceList = new object();
        private readonly object lockWorkFlowList = new object();
        private readonly object lockFinalQuery = new object();
        private readonly object lockFolderTagging = new object();
        /// <summary>
        /// Maps each datasource type to the final query built for it.
        /// </summary>
        private Dictionary<string, List<string>> dicOriginalEntity = new Dictionary<string, List<string>>();
        /// <summary>
        /// Dictionary maps datasource type to the final query string
        /// </summary>
        private Dictionary<int, string> dicFinalQueryForDatasourceType = new Dictionary<int, string>();
        private string projectIdToStore = string.Empty;
        /// <summary>
        /// Parsed copy of actionRequest.searchRequest, set by CheckIfSearchRequestValid after the
        /// paging keys are removed.
        /// </summary>
        private DCubeSearchRequest actionSearchParamsReq;
        /// <summary>
        /// Starts as an empty request. The bulk-operation methods read handlerId, operation, files,
        /// appName and subClientId from it, so it has to be filled before they run.
        /// </summary>
        private AppMsg.EDiscoveryActionReq actionRequest = new AppMsg.EDiscoveryActionReq();
        private readonly object _lockTaskProp = new object();

        /// <summary>
        /// Helper created in the constructor with the same user id and locale, used here to parse
        /// workflow file JSON.
        /// </summary>
        private EdiscoveryHelper helper;
        private CvEntitiesMsg.UserEntity CurrentLoggedInUser;
        /// <summary>
        /// Set by ProcessConfigureTask from the task properties EnableRelevantDoc and
        /// EnableContentSearch. Each defaults to false unless the stored text parses as true.
        /// </summary>
        private bool enableRelevantDoc;
        private bool enableContentSearch;
        private int _localeId;
        private DM2WebLib.EvDebugDM2Wrapper _logger;
        private CvRedaction redaction;
        #endregion

        #region Constructors and properties

        /// <summary>
        /// Rejects a null user or a user id of zero or less with code 1006. Because the
        /// null-conditional comparison yields false for a null user, both cases fall into the same
        /// throw.
        /// </summary>
        public TaskManager(CvEntitiesMsg.UserEntity user, int localeId)
        {
            if (!(user?.userId > 0))
            {
                throw new CreateTaskException(1006, "Failed to get current logged in user");
            }

            // Every later privilege check and handler lookup reads the user id from this field,
            // not from a parameter.
            CurrentLoggedInUser = user;
            _localeId = localeId;
            this.helper = new EdiscoveryHelper(user.userId, localeId);
        }

        public event SendWorkQueueEventHandler SendWorkQueue;
        public event SubmitWorkflowEventHandler SubmitWorkflow;
        public event DeleteOneDriveFilesEventHandler DeleteOneDriveFiles;
        public event ExportOneDriveFilesEventHandler ExportOneDriveFiles;
        public event ShareFileEventHandler ShareFile;

        /// <summary>
        /// Creates the logger on first use and reuses it for every later call on this instance.
        /// </summary>
        public DM2WebLib.EvDebugDM2Wrapper logger
        {
            get
            {
                if (_logger == null)
                {
                    _logger = DM2WebLib.Utils.LogUtil.getLogger();
                }
                return _logger;
            }
        }
        #endregion

        #region Handle create ediscovery task request
        /// <summary>
        /// Generate an e-discovery task request. Based on what request is sent and what client set as parameter 
        /// </summary>
        /// <param name="originalTask">Original task (empty or task that need to edit) received from client</param>
        /// <param name="type">type of request</param>
        /// <param name="clientId">Client Id that request come from. Currently is associated to EdiscoveryProjectId</param>
        /// <returns>New Generated task that is ready to send to master</returns>
        private WebReportMsg.CommcellProfileTask GenerateTaskOperationRequest(WebReportMsg.CommcellProfileTask originalTask, GdprRequestType type, int clientId)
        {
            // Returns the same task object it was given, changed in place. A task with null
            // taskInfo is rejected with code 1001 before any preparation runs.
            if (originalTask.taskInfo != null)
            {
                // Only Create and Configure do preparation work. Any other request type skips
                // straight to setting the task type below.
                switch (type)
                {
                    case GdprRequestType.Create:
                        {
                            PrepareCreatingNewTaskInfo(originalTask);
                            break;
                        }
                    case GdprRequestType.Configure:
                        {
                            PrepareEditingTaskInfo(originalTask, clientId);
                            break;
                        }
                }

                // Sets the task type on every path through the switch, so even an unprepared
                // request leaves here as an eDiscovery task.
                originalTask.taskInfo.taskType = WebReportMsg.ProfileTaskType.EDiscoveryTask;
            }
            else
            {
                throw new CreateTaskException(1001, "Task detail information is missing");
            }

            return originalTask;
        }

        /// <summary>
        /// New eDiscovery task request is resolved into a task entity on Commcell
        /// client will only provide a list of key-value pair properties
        /// </summary>
        /// <param name="sourceTask"></param>
        private void PrepareCreatingNewTaskInfo(WebReportMsg.CommcellProfileTask sourceTask)
        {
            // Validates the client's property list and rebuilds it into the final task properties.
            // The entity list is resolved on a worker task in parallel with the other checks. Any
            // failure comes out as a CreateTaskException.
            var function = "TaskManager:PrepareCreatingNewTaskInfo";
            try
            {
                logger.DebugLvl(function, 10, $"Start preparing task information and task properties");
                // The summary is needed for the duplicate-name check, and at least one property
                // has to be present.
                if (sourceTask.taskInfo == null ||
                    String.IsNullOrEmpty(sourceTask.taskInfo.summary) ||
                    !(sourceTask.taskProps?.Count > 0))
                {
                    throw new CreateTaskException(1001, "Task properties is empty");
                }

                // Drops properties whose value is null or blank before building the dictionary.
                // Two properties with the same attrName make ToDictionary throw, and that ends in
                // the generic 1003 error below.
                var propDic = sourceTask.taskProps?.Where(t => !String.IsNullOrWhiteSpace(t.attrVal))
                    .ToDictionary(t => t.attrName, t => t.attrVal);

                // If every value was blank, the filtered dictionary is empty and the request is
                // rejected even though taskProps had entries.
                if (!(propDic?.Count > 0))
                {
                    throw new CreateTaskException(1001, "Invalid request properties list: Empty property value");
                }

                // The entities value is required; it is handed to LoadEntitiesAndColumnProp on the
                // worker task started just below.
                string entitiesProp = propDic.ContainsKey("entities") ? propDic["entities"] : string.Empty;

                if (string.IsNullOrEmpty(entitiesProp))
                {
                    throw new CreateTaskException(1001, "Entities list is empty");
                }

                // Prepare project entities
                Task<Tuple<int, string, string, List<WebReportMsg.ProfileTaskProp>>> entitiesTask = Task.Run(() => LoadEntitiesAndColumnProp(entitiesProp));
                
                // From here the name check and email handling run while the entity load continues
                // on a thread-pool thread. The result is only read after entitiesTask.Wait().
                logger.DebugLvl(function, 10, "Received request to create EDiscovery task with task summary [{0}]",
                    sourceTask.taskInfo.summary);

                // Check if task name already exists
                if (new dmReportHandler().CheckTaskNameExist(sourceTask.taskInfo.summary))
                { throw new CreateTaskException(1001, "Task name [" + sourceTask.taskInfo.summary + "] already exists. Please use a different name"); }

                // A new task always starts with status New, whatever the client sent.
                sourceTask.taskInfo.status = WebReportMsg.ProfileTaskStatus.New;
                //Remove two parameters because we don't want to display them in audit trail info, there is a separated field to show task applicatioin user id
                propDic.Remove("taskUserId");
                // Removing taskUserId and progress first lets the Add calls below succeed.
                // Dictionary.Add throws on a key that already exists, so a client-supplied value
                // would otherwise end in the generic 1003 error.
                propDic.Remove("progress");

                // Get email info (Client end point requester)
                var email = propDic.ContainsKey("email") ? propDic["email"] : string.Empty;
                // The requester email becomes the taskUserId property, so it cannot be blank.
                if (string.IsNullOrEmpty(email))
                {
                    throw new CreateTaskException(1001, "Requester's email address is empty");
                }

                // Progress is always reset to Incomplete for a new task, overriding any client
                // value.
                propDic.Add("taskUserId", email);
                propDic.Add("progress", WebReportMsg.EDiscoveryTaskProgress.Incomplete.ToString());
                logger.DebugLvl(function, 10, "Task progress is updated to: [{0}]", WebReportMsg.EDiscoveryTaskProgress.Incomplete.ToString());
                // Wait until all tasks are done
                entitiesTask.Wait();

                // The tuple is read as: Item1 is an error code where 0 means success, Item2 is the
                // error message, Item3 is the entities text for the audit trail, and Item4 holds
                // extra task properties.
                var entitiesResult = entitiesTask.Result;
                // A nonzero code from the entity load is rethrown as-is. For example, a result of
                // (1001, "msg", ...) becomes CreateTaskException(1001, "msg").
                if (entitiesResult.Item1 != 0)
                {
                    throw new CreateTaskException(entitiesResult.Item1, entitiesResult.Item2);
                }

                // Remove entities property from prop list
                propDic.Remove("entities");

                // Add to audit trail dictionather
                AuditTrailDic.Add("entities", entitiesResult.Item3);
                // Uses the indexer, so a property returned by the entity load replaces a client
                // property with the same name instead of throwing.
                entitiesResult.Item4?.ForEach(t => propDic[t.attrName] = t.attrVal);

                // The whole task property list is replaced with the cleaned dictionary, so blank
                // and removed entries do not reach the task.
                sourceTask.taskProps = propDic.Select(
                    t => new WebReportMsg.ProfileTaskProp() { attrName = t.Key, attrVal = t.Value }
                ).ToList();

                sourceTask.taskInfo.taskType = WebReportMsg.ProfileTaskType.EDiscoveryTask;
                logger.DebugLvl(function, 10, "Done building task creation request: [{0}]", sourceTask.taskInfo.summary);
            }
            catch(CreateTaskException ctex)
            {
                // Known failures are logged and rethrown with the same code and message. Any other
                // exception is reduced to code 1003 in the next catch.
                logger.DebugLvl(function, 1, "Failed to create task: [{0}]", ctex.errorMessage);
                logger.logException(function, ctex);
                throw new CreateTaskException(ctex.errorCode, ctex.errorMessage);
            }
            catch (Exception ex)
            {
                logger.logException(function, ex);
                throw new CreateTaskException(1003, "Failed to create new task. Please check log for more detail");
            }
        }
        #endregion
        #region Generate eDiscovery task request

        private void getHandler(int FsId, string FsName, out string handlerName, out int hanlderId)
        {
            // Out parameters are reset first, so they hold empty and 0 when the lookup throws.
            handlerName = string.Empty;
            hanlderId = 0;

            string fstype = string.Empty;
            SearchHandler search = new SearchHandler();
            // Looks up federated search details for FsId. The FsName argument is not passed on.
            FederatedSearchInfos errStatus = search.getFederatedSearchInfos(CurrentLoggedInUser.userId, FsId, 0, ref fstype, false);
            if (errStatus == null ||
                errStatus.federatedSearchInfos == null ||
                errStatus.federatedSearchInfos.Count == 0)
            {
                // An error returned by the lookup takes priority; without one the fallback code
                // 11204 is used.
                if (errStatus != null && errStatus.error != null)
                {
                    throw new CreateTaskException(errStatus.error.errorCode, errStatus.error.errLogMessage);
                }

                throw new CreateTaskException(11204,
                                            "Failed to get default handler");
            }

            // Only the first returned entry is used, even when several come back.
            hanlderId = errStatus.federatedSearchInfos[0].federateSearchId;
            handlerName = errStatus.federatedSearchInfos[0].federateSearchName;
        }
        #endregion

        #region Edit existing eDiscovery task
        /// <summary>
        /// Edit existing task. Only accept limited number of request.
        /// </summary>
        /// <param name="sourceTask"></param>
        /// <param name="projectId"></param>
        private void PrepareEditingTaskInfo(WebReportMsg.CommcellProfileTask sourceTask, int projectId = 0)
        {
            // Requires a positive taskId and at least one property. It first checks view rights on
            // the task (caching value 17 on success) and then passes the returned user id to
            // ProcessConfigureTask. Failures are logged and rethrown the same way as in the create
            // path.
            try
            {
                // Required content from client include taskId, client (current client Id - ediscovery project Id), other will vary depending on the what to edit
                if (sourceTask.taskInfo == null || 
                    sourceTask.taskInfo.taskId <= 0 ||
                    sourceTask.taskProps == null ||
                    sourceTask.taskProps.Count == 0)
                {
                    throw new CreateTaskException(1001, "Input task information is invalid");
                }

                // User privilege check
                var userId = CheckUserPrivilegeForTask(taskId: sourceTask.taskInfo.taskId, 
                    taskOpType: WebReportMsg.ProfileTaskOperationType.EDiscoveryTaskView,
                    permission: TaskPermissionCacheValue.View, 
                    permissionChecked: TaskPermissionCacheValue.ViewChecked, 
                    permissionStore: 17);

                // User has privilege. Go through different configuration options
                ProcessConfigureTask(sourceTask, projectId, userId);

                logger.DebugLvl("CVWebSvc::PrepareEditingTaskInfo", 10, "End preparing task information and task properties");
            }
            catch (CreateTaskException cex)
            {
                logger.DebugLvl("CVWebSvc::PrepareEditingTaskInfo", 1, "Failed to edit task: [{0}]", cex.errorMessage);
                logger.logException("CVWebSvc::PrepareEditingTaskInfo", cex);
                throw new CreateTaskException(cex.errorCode, cex.errorMessage);
            }
            catch (Exception ex)
            {
                logger.logException("CVWebSvc::PrepareEditingTaskInfo", ex);
                throw new CreateTaskException(1003, "Internal error. Failed to edit existing task. Please check log for more information");
            }
        }

        private int CheckUserPrivilegeForTask(int taskId, WebReportMsg.ProfileTaskOperationType taskOpType, TaskPermissionCacheValue permission, TaskPermissionCacheValue permissionChecked, int permissionStore)
        {
            // Returns the current user's id once that user holds the requested right on the task.
            // Results are cached as bit flags for 300 seconds under a key per user and task, so
            // repeated calls skip the database check.
            var function = "TaskManager:CheckUserPrivilegeForTask";
            var userId = CurrentLoggedInUser.userId;
            // Checks the field-held user id, not a passed-in one. The constructor already rejects
            // ids of zero or less.
            if (userId <= 0)
            {
                throw new CreateTaskException(1006, $"Could not verify user privilege for this action. TaskId : [{taskId}]");
            }
            logger.DebugLvl(function, 10, "Received view/edit EDiscovery task for taskId : [{0}], requesting userId : [{1}]", taskId, userId);
            

            // Different streams of ediscovery request will check different privilege status
            // For example, view task details use view Privilege
            // If existing task is editable, then check whether requested user has permission to edit this task
            var cachekey = $"Task_{userId}_{taskId}";
            // The key has the form Task_{userId}_{taskId}; user 5 and task 42 give "Task_5_42".
            var cachedValue = CacheImpl.Get(cachekey, CacheImpl.CacheEntity.EDiscoveryTaskPermission);
            // The cache decides only when the permissionChecked bit is set. Otherwise the right
            // has not been checked for this operation yet, and the database is asked.
            if (cachedValue != null && ((int)cachedValue & (int)permissionChecked) == (int)permissionChecked)
            {
                // Example: a cached value with the ViewChecked bit but without View makes a view
                // request fail here, with no database call.
                if (((int)cachedValue & (int)permission) != (int)permission)
                {
                    throw new CreateTaskException(1006, $"User doesn't have privilege to execute this action. TaskId [{taskId}]");
                }
                // Otherwise permission can be retrieved from cache
            }
            else
            {
                // Not in the cache
                // Check if user could access this task
                if (!new DM2WebDB.dmSecurity().CheckPermissionOnEntity(userId, (int)taskOpType, CvEntitiesMsg.EntityType.ProfileTask, taskId))
                {
                    // Cache the result so we don't have to look up again for next 5 minutes
                    CacheImpl.AddWithExpiry(cachekey, (int)permissionChecked, CacheImpl.CacheEntity.EDiscoveryTaskPermission, 300);
                    // Just before this throw the denial was cached as permissionChecked alone. For
                    // the next 300 seconds the cached branch then rejects the same request without
                    // a lookup.
                    throw new CreateTaskException(1006, $"User doesn't have privilege to execute this action. TaskId [{taskId}]");
                }

                // Otherwise put into cache
                CacheImpl.AddWithExpiry(cachekey, permissionStore, CacheImpl.CacheEntity.EDiscoveryTaskPermission, 300);
            }

            // On success, permissionStore is cached as given (17 for view and 83 for edit in the
            // calls shown), and that value is what later lookups test bits against.
            return userId;
        }
        /// <summary>
        /// Goal of this function id to return a different task configuration request to master
        /// depending on different request from client
        /// request type field indicates what server need to do with this task description
        /// </summary>
        /// <param name="sourceTask">Task object received from client</param>
        /// <param name="clientId">Client Id indicates which client (ediscovery data project Id) the request comes from</param>
        /// <param name="userId"></param>
        private void ProcessConfigureTask(WebReportMsg.CommcellProfileTask sourceTask, int clientId, int userId)
        {
            // Loads the stored task by id and replaces the client's taskInfo with the stored one.
            // It then either applies a status-only update or runs the full edit path: edit-right
            // check, entity and reviewer loading, feature flags, search-handler setup and sharing.
            var taskId = sourceTask.taskInfo.taskId;
            logger.DebugLvl("TaskManager::ProcessConfigureTask", 10, "Start processing configuring task. TaskId: {0}", taskId);
            try
            {
                logger.DebugLvl("TaskManager::ProcessConfigureTask", 10, "Start processing TaskConfiguration");

                // The source task contains only taskId, so we need to load existing task from machine
                WebReportMsg.CommcellProfileTask existingTask = this.GetTask(userId, taskId);

                // Convert into prop dictionary
                _propDic = existingTask.taskProps.ToDictionary(t => t.attrName, t => t.attrVal);
                // After this line only taskId from the client's taskInfo matters; every other
                // field comes from the stored task. AdjustExistingInfo still receives both objects
                // to compare.
                sourceTask.taskInfo = existingTask.taskInfo;
                logger.DebugLvl("TaskManager::ProcessConfigureTask", 10, "Number of properties: [{0}], taskId [{1}]", _propDic.Count, taskId);

                // A true result marks a status-only update, which needs just the view right
                // already checked. The edit-right check and all reconfiguration below are skipped.
                if (AdjustExistingInfo(existingTask, sourceTask))
                {
                    logger.DebugLvl("TaskManager::ProcessConfigureTask", 10, "This request is to update task status. TaskId {0}", taskId);
                }
                else
                {
                    // The full edit needs the edit right as well. On success value 83 is cached
                    // under the same user-task key.
                    CheckUserPrivilegeForTask(taskId: taskId,
                        taskOpType: WebReportMsg.ProfileTaskOperationType.EDiscoveryTaskEdit,
                        permission: TaskPermissionCacheValue.Edit,
                        permissionChecked: TaskPermissionCacheValue.EditChecked,
                        permissionStore: 83);

                    // Load entities info
                    Task<Tuple<int, string>> entityTask = Task.Run(() => LoadEntities(taskId));

                    #region Load reviewer infomation
                    // Item1 is the reviewer list passed to ProceedShare, and Item2 is a set passed
                    // to HandleFederatedSearchInfo. The entity load keeps running on its own task
                    // meanwhile.
                    Tuple<List<String>, HashSet<string>> revUserList = LoadDataProcessors(taskId);
                    if (revUserList == null || !(revUserList.Item1?.Count > 0))
                    {
                        throw new CreateTaskException(1001, "No reviewer assigned");
                    }
                    #endregion

                    #region Check what types of copilot services will be provided for the project
                    // TryParse writes into the same field that the whole expression then assigns.
                    // A missing, empty or unparseable value such as "yes" gives false; "True" or
                    // "true" gives true.
                    enableRelevantDoc = _propDic.ContainsKey("EnableRelevantDoc") &&
                        !string.IsNullOrEmpty(_propDic["EnableRelevantDoc"]) &&
                        bool.TryParse(_propDic["EnableRelevantDoc"], out enableRelevantDoc) &&
                        enableRelevantDoc;

                    enableContentSearch = _propDic.ContainsKey("EnableContentSearch") &&
                        !string.IsNullOrEmpty(_propDic["EnableContentSearch"]) &&
                        bool.TryParse(_propDic["EnableContentSearch"], out enableContentSearch) &&
                        enableContentSearch;
                    #endregion

                    // Waits for the entity load started earlier. A nonzero Item1 is rethrown with
                    // its own code and message.
                    entityTask.Wait();
                    var enResult = entityTask.Result;

                    if (enResult.Item1 != 0)
                    {
                        throw new CreateTaskException(enResult.Item1, enResult.Item2);
                    }

                    // Runs only after entities and reviewers are loaded. Its result feeds the
                    // sharing step that follows.
                    FederatedSearchInfo fsInfo = HandleFederatedSearchInfo(sourceTask, userId, clientId, revUserList.Item2);

                    ProceedShare(userId, sourceTask, fsInfo, revUserList.Item1);
                }
                
                logger.DebugLvl("TaskManager::ProcessConfigureTask", 10, "End processing configuring task. TaskId: {0}", taskId);
            }
            catch (CreateTaskException cex)
            {
                // Same pattern as the other entry points: known errors keep their code, and
                // anything else becomes 1003.
                logger.DebugLvl("TaskManager::ProcessConfigureTask", 1, "Failed to configure task: [{0}]", cex.errorMessage);
                logger.logException("TaskManager::ProcessConfigureTask", cex);
                throw new CreateTaskException(cex.errorCode, cex.errorMessage);
            }
            catch (Exception ex)
            {
                logger.logException("TaskManager::ProcessConfigureTask", ex);
                throw new CreateTaskException(1003, "Internal error. Failed to edit existing task. Please check log for more information");
            }
        }
        #endregion

        #region Bulk operations
        /// <summary>
        /// Handle bulk operations that were submitted by Workbench
        /// </summary>
        /// <returns></returns>
        private EDiscoveryActionResp PerformEDiscoveryActionBulkOperation()
        {
            // Validates the bulk request held in actionRequest, removes paging from its search
            // criteria, and starts the work asynchronously. Archive operations go to an archive
            // job; everything else goes through SubmitWorkFlow.
            var function = "TaskManager:PerformEDiscoveryActionBulkOperation";

            // if handler is valid, launch a job that will go through the list of the result, perform the configured action like export, move, copy pst..etc

            if (actionRequest.handlerId <= 0)
            {
                // A handler id of zero or less is rejected with code 1001, since both paths need
                // the handler to find the documents.
                logger.DebugLvl(function, 1, $"Handler Id: [{(actionRequest.handlerId)}], SearchRequest: [{(actionRequest.searchRequest)}]");
                throw new TaskManager.EDiscoveryActionException(1001, "Invalid bulk operation request"); 
            }

            // mark this request as asynchronous request, return back immediately after submit the request to workflow executor
            actionRequest.waitUntilComplete = false;

            // Has to run before submission, because it rewrites actionRequest.searchRequest and
            // removes rows and start.
            CheckIfSearchRequestValid();

            logger.DebugLvl(function, 10, "Submit workflow to process bulk operation request");

            // The conditional operator evaluates only one branch, so FormIndexUpdate runs only for
            // workflow submissions, not for GenerateArchiveTask.
            var response = actionRequest.operation == EDiscoveryOperation.GenerateArchiveTask ? this.PerformArchiveActionInBulk() :
                SubmitWorkFlow(actionRequest: this.actionRequest, userId: 0, isExecutionWorkflow: true, runAtClient: 0,
                    isRootWorkflow: true, exeProfileId: 0, indexUpdateJson: FormIndexUpdate(), clientHostName: "");

            logger.DebugLvl(function, 10, $"Workflow result: errorcode: [{response?.errorCode}], error Message: [{response?.errorMsg}], jobId: [{response?.jobId}]");

            return response;

            // Builds the index-update JSON passed to the workflow. Only AddTag, ApplyLabel and
            // Framgmentation produce one; every other operation gets an empty string.
            string FormIndexUpdate()
            {
                var result = string.Empty;
                try
                {
                    // Build update query to update indexed data
                    if (actionRequest.operation == EDiscoveryOperation.AddTag ||
                        actionRequest.operation == EDiscoveryOperation.ApplyLabel ||
                        actionRequest.operation == EDiscoveryOperation.Framgmentation)
                    {
                        // With no files, workFlowItems stays null, and tag and ttl stay empty
                        // strings when the update query is built.
                        var workFlowItems = string.IsNullOrEmpty(this.actionRequest.files) ? null : this.helper.ParseWorkflowFileJson(false, this.actionRequest);
                        var tag = string.Empty;
                        var ttl = string.Empty;
                        if (workFlowItems?.Count > 0)
                        {
                            // Tag and TTL are taken from the first file only and applied to the
                            // whole bulk operation.
                            tag = workFlowItems[0].CategoryTag;
                            ttl = workFlowItems[0].FolderAccessTimeTtlDtTag;
                        } 

                        var indexUpdate = BuildIndexUpdateQuery(actionRequest.operation, tag, ttl);
                        if (indexUpdate?.Count > 0)
                        {
                            // Each name-value pair from BuildIndexUpdateQuery becomes one
                            // IndexConfig in a JSON array.
                            result = JsonConvert.SerializeObject(indexUpdate.Select(i => new IndexConfig(){Name = i.name, Value = i.value}).ToList()); 
                            logger.DebugLvl(function, 10, $"Index update query for bulk operation: [{result}]");
                        }
                        else
                        {
                            logger.DebugLvl(function, 1, "Failed to build update query for folder tagging");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while building the update is logged and replaced by an empty
                    // string, so the workflow is still submitted without an index update.
                    logger.logException(function, ex);
                    result = string.Empty;
                }

                return result;
            }
        }

        /// <summary>
        /// Check if there is any invalid parameter in search request
        /// We cannot let client to define rows and start parameter
        /// </summary>
        private void CheckIfSearchRequestValid()
        {
            // Some parameters will be overriden within this function
            try
            {
                // An empty search request is left as it is and accepted.
                if (!string.IsNullOrEmpty(actionRequest.searchRequest))
                {
                    // The parsed request is kept in actionSearchParamsReq as well as written back
                    // below.
                    actionSearchParamsReq = JsonConvert.DeserializeObject<DCubeSearchRequest>(actionRequest.searchRequest);
                    if (actionSearchParamsReq == null)
                    {
                        throw new Exception("Failed to parse search criterias");
                    }

                    // Removes every rows and start parameter, so paging is not taken from the
                    // client.
                    actionSearchParamsReq.searchParams?.RemoveAll(t => t.key == "rows" || t.key == "start");
                    // Writes the cleaned criteria back, so the workflow sees the request without
                    // paging keys.
                    actionRequest.searchRequest = JsonConvert.SerializeObject(actionSearchParamsReq);
                }
            }
            catch (Exception ex)
            {
                logger.logException("TaskManager:CheckIfSearchRequestValid", ex);
                // Every parse or rewrite failure, including a null parse result, comes out as
                // EDiscoveryActionException code 1001.
                throw new EDiscoveryActionException(1001, "Failed to parse search criterias");
            }
        }

        /// <summary>
        /// Build a list of risks that should be updated as ignored
        /// There are two options:
        ///     1. Ignore all risks
        ///     2. Ignore certain risks
        /// </summary>
        /// <param name="ignoreAll"></param>
        /// <param name="dsType"></param>
        /// <param name="riskTypes"></param>
        /// <returns></returns>
        private string BuildRiskJsonString(bool ignoreAll, int dsType, List<EDiscoveryRiskType> riskTypes = null)
        {
            // Returns a JSON array of IndexConfig entries marking risks as ignored: one state
            // entry when ignoreAll is set, otherwise one entry per risk type.
            var function = "EDiscoveryActionManager:BuildRiskJsonString";

            // Set to ignore all risks
            var configs = new List<IndexConfig>();
            // Ignoring all risks writes a single state value instead of clearing each risk flag.
            if (ignoreAll)
            {
                var propertyName = "cistate";
                // The SQL Server datasource type stores the state under ItemState; every other
                // type uses cistate.
                if ((int)dataprot.platform.DataSourceType.DataSourceTypeSQLServer == dsType)
                {
                    propertyName = "ItemState";    // New data model
                }

                // Set value of 3336 to cistate column will ignore all risks
                logger.DebugLvl(function, 10, "Ignore all risks request received");
                // The value is the integer form of the CIItemApp state constant, written as text.
                configs.Add(new IndexConfig(){ Name = propertyName, Value = ((int)CIItemApp.CIITEMSTATE_FP_OFFICIAL_RECORD).ToString() });
            }
            else
            {
                // Without ignoreAll, at least one risk type is required, or CreateTaskException
                // 1001 is thrown.
                if (riskTypes == null || riskTypes.Count == 0)
                {
                    throw new CreateTaskException(1001, "Empty risk types information received");
                }

                // Other case, it will set particular risk as false
                riskTypes.ForEach(t =>
                {
                    logger.DebugLvl(function, 10, $"Risk to ignore: [{t}]");
                    // Each risk type adds an entry named Risk_ plus the enum member name, set to
                    // "false". For example, two types A and B add Risk_A and Risk_B.
                    configs.Add(new IndexConfig()
                    {
                        Name = $"Risk_{t}",
                        Value = "false"
                    });
                });
            }

            var result = configs.Count > 0 ? JsonConvert.SerializeObject(configs) : string.Empty;
            logger.DebugLvl(function, 10, $"Converted json string: [{result}]");
            return result;
        }

        /// <summary>
        /// Build Index update query for expire day
        /// </summary>
        /// <param name="expiryDate"></param>
        /// <returns></returns>
        private string BuildExpireDateJsonString(int expiryDate)
        {
            // Returns a one-entry JSON array that sets ExpiryDate to the integer as text; 30 gives
            // the value "30".
            var function = "EDiscoveryActionManager:BuildExpireDateJsonString";
            logger.DebugLvl(function, 10, $"Set expiry date: [{expiryDate}]");

            var configs = new List<IndexConfig>() {
                new IndexConfig(){ Name = "ExpiryDate", Value = expiryDate.ToString() }
            };

            var result = configs.Count > 0 ? JsonConvert.SerializeObject(configs) : string.Empty;
            logger.DebugLvl(function, 10, $"Converted json string: [{result}]");
            return result;
        }

        /// <summary>
        /// Generate new task to archive content in bulk
        /// </summary>
        private EDiscoveryActionResp PerformArchiveActionInBulk()
        {
            // Finds the handler for actionRequest.handlerId and launches an archive job on that
            // handler's datasource. Any exception is turned into an error response by GetErrorResp
            // instead of being thrown.
            var function = "TaskManager:PerformArchiveActionInBulk";
            EDiscoveryActionResp resp = null;
            try
            {
                // The lookup runs as the current user, so a handler the user cannot view comes
                // back empty.
                var handler = new SearchHandler().GetHandlers(CurrentLoggedInUser.userId, 0, actionRequest.handlerId,
                    0, 0, 0);
                // An empty result or a null first handlerInfo becomes
                // DatasourceArchiveJobInvalidInput, which GetErrorResp maps to code 1007.
                if (!(handler?.handlerInfos?.Count > 0) || handler.handlerInfos[0].handlerInfo == null)
                {
                    throw new DatasourceArchiveJobInvalidInput($"Unable to get filter details. Invalid handler ID: {actionRequest.handlerId}" +
                                                               " or user does not have permission to view");
                }

                // The datasource comes from the first handler entry. A non-empty appName is parsed
                // as an integer; non-numeric text throws FormatException, which ends as code 1003.
                var arcMgr =
                    new FSCriteriaArchiveJobManager(CurrentLoggedInUser.userId, handler.handlerInfos[0].dataSourceId,
                        0, actionRequest.handlerId){SubclientId = actionRequest.subClientId, ApplicationId = !string.IsNullOrEmpty(actionRequest.appName) ? int.Parse(actionRequest.appName) : 0};
                var jobResp = arcMgr.LauchJob();
                // Reports the first job id, or an empty id when the response has none. The message
                // is returned with error code 0.
                var str = $"Archive Job JobId: [{(!(jobResp?.jobIds?.Count > 0) ? string.Empty : jobResp.jobIds[0])}]";
                logger.DebugLvl(function, 5, str);
                resp = new EDiscoveryActionResp() {errorCode = 0, errorMsg = str};
            }
            catch (Exception ex)
            {
                this.logger.logException(function, ex);
                resp = GetErrorResp(ex);
            }

            return resp;
        }

        /// <summary>
        /// Generate archive task for selected files
        /// This function call the same FS archive job manager as for result set base
        /// It doesn't use filter, the list of document IDs is passed instead
        /// </summary>
        /// <param name="files"></param>
        /// <returns></returns>
        private EDiscoveryActionResp PerformArchiveActionSelectedFiles(List<WorkflowFile> files)
        {
            // Archives an explicit list of documents instead of a filtered result set, using the
            // same archive job manager and the same error handling as the bulk path.
            var function = "TaskManager:PerformArchiveActionInBulk";
            EDiscoveryActionResp resp = null;
            try
            {
                // An empty or null list is rejected with DatasourceArchiveJobInvalidInput, which
                // maps to code 1007.
                if (!(files?.Count > 0))
                {
                    throw new DatasourceArchiveJobInvalidInput("Empty lisf of documents");
                }

                // First check datasource
                var dsId = int.TryParse(files[0].DatasourceId, out int ds) && ds > 0 ? ds : 0;

                // The datasource is read from the first file only and applied to every document
                // id. A missing or non-positive id fails here.
                if (dsId <= 0)
                {
                    throw new DatasourceArchiveJobInvalidInput($"Invalid datasource ID [{dsId}]");
                }

                // No filter needed
                var arcMgr =
                    new FSCriteriaArchiveJobManager(CurrentLoggedInUser.userId, dsId, 0, files.Select(f => f.DocumentId).ToList())
                    {SubclientId = actionRequest.subClientId, ApplicationId = !string.IsNullOrEmpty(actionRequest.appName) ? int.Parse(actionRequest.appName) : 0}
                ;

                // Launches the job with all document ids. The message carries the first job id, or
                // an empty id if none came back.
                var jobResp = arcMgr.LauchJob();
                var str = $"Archive Job JobId: [{(!(jobResp?.jobIds?.Count > 0) ? string.Empty : jobResp.jobIds[0])}]";
                logger.DebugLvl(function, 5, str);
                resp = new EDiscoveryActionResp() { errorCode = 0, errorMsg = str };

            }
            catch (Exception ex)
            {
                logger.logException(function, ex);
                resp = GetErrorResp(ex);
            }

            return resp;
        }

        /// <summary>
        /// Return error message/code to client after parse all exceptions
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        private EDiscoveryActionResp GetErrorResp(Exception ex)
        {
            // Maps known datasource and archive exceptions to response codes; the switch uses the
            // first case whose type matches.
            var actionResp = new EDiscoveryActionResp();
            // Several unrelated exceptions share code 10640, so callers tell them apart only by
            // the message. Property errors build their message from the property name.
            switch (ex)
            {
                case DatasourceNotFoundException dex:
                    actionResp.errorCode = 10640;
                    actionResp.errorMsg = dex.Message;
                    break;
                case DatasourceTypeNotSupportedException dtex:
                    actionResp.errorCode = 10629;
                    actionResp.errorMsg = dtex.Message;
                    break;
                case DatasourceCrawlTypeNotSupportedExcepton cex:
                    actionResp.errorCode = 10640;
                    actionResp.errorMsg = cex.Message;
                    break;
                case DatasourcePropertyInvalid prex:
                    actionResp.errorCode = 10640;
                    actionResp.errorMsg = $"Property [{prex.PropertyName}]'s value is invalid";
                    break;
                case DatasourcePropertyNotFound pnex:
                    actionResp.errorCode = 10640;
                    actionResp.errorMsg = $"Property [{pnex.PropertyName}] not found";
                    break;
                case DatasourceArchiveJobInvalidInput aex:
                    actionResp.errorCode = 1007;
                    actionResp.errorMsg = aex.Message;
                    break;
                // Any other exception gives code 1003 and passes its own message through.
                default:
                    actionResp.errorCode = 1003;
                    actionResp.errorMsg = ex.Message;
                    break;
            }

            return actionResp;
        }
        #endregion
    }
}
