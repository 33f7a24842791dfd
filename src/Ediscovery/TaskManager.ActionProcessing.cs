/*
 * Turns eDiscovery action requests into stored tasks and workflow submissions, and applies
 * folder-tagging operations to the index. PerformEDiscoveryRequest stores the request in the
 * shared actionRequest field. It then builds _actTaskReq and calls CreateActionRequest, which runs
 * PrepareTaskDetailsInfo, LoadDataProcessors and ProceedShare to create a review set, share it and
 * record task properties before the task is created. ProceedByTaskId later rebuilds the request
 * from a saved task and submits it as a bulk workflow over consent-approved documents. Files are
 * grouped by client or datasource before they are submitted. Folder tagging is done per
 * datasource, with a batched index-task fallback, and ends with an asynchronous audit entry.
 */
using AppMsg;
using NameValueMap = AppMsg.NameValueMap;
using com.pelvevel.biz.ConductorConfig;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.sea.DCubeDataContract;
using CommonMsg;
using CvEntitiesMsg;
using CVRecall.Message.RecallServiceMsg;
using DM2CategoryFramework;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using DM2SolrUtility;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebLib.DataManagementPlugin;
using EDiscoveryEmail;
using IRMessages;
using WebReportMsg;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Pelvevel.Utils;
using Newtonsoft.Json;
using System.Net;
using CIServer = DM2ContentIndexingMsg.CIServer;
using GResultItem = DM2ContentIndexingDataContract.GResultItem;

namespace com.pelvevel.biz.Ediscovery
{
    public partial class TaskManager
    {
        /// <summary>
        /// Builds both lookup tables once per type. Each operation gets a task name, and
        /// taskActionMap maps the name back, ignoring case. Example: MarkForDeletion becomes
        /// "action_MarkForDeletion", so "ACTION_markfordeletion" still resolves to MarkForDeletion.
        /// </summary>
        static TaskManager()
        {
            actionTaskMap = new Dictionary<EDiscoveryOperation, string>();
            taskActionMap = new Dictionary<string, EDiscoveryOperation>(StringComparer.OrdinalIgnoreCase);

            // Map every operation to its task name and back
            foreach (EDiscoveryOperation operation in Enum.GetValues(typeof(EDiscoveryOperation)))
            {
                // Delete is the one operation without the "action_" prefix. Because the reverse
                // map is keyed by name, two operations producing the same name would leave only
                // the last one in taskActionMap.
                string taskName = operation == EDiscoveryOperation.Delete ? "delete" : "action_" + operation.ToString();
                actionTaskMap[operation] = taskName;
                taskActionMap[taskName] = operation;
            }
        }

        /// <summary>
        /// Copies the given files of one client to newLocation through a download manager. It
        /// returns the manager's result, or false on any exception, which is logged rather than
        /// rethrown.
        /// </summary>
        private Boolean CopyFiles(List<GResultItem> fileList, int clientId, string newLocation)
        {
            Boolean bCopyStatus = false;

            try
            {
                DM2DownloadManager _v_download_mgr = new DM2DownloadManager(CurrentLoggedInUser);
                // Work-queue and OneDrive-export events from the download manager are forwarded to
                // this class's own events, so callers subscribed to TaskManager still receive
                // them.
                _v_download_mgr.SendWorkQueue += new SendWorkQueueEventHandler(WorkQueueEventHandler);
                _v_download_mgr.ExportOneDriveFiles += new ExportOneDriveFilesEventHandler(
                    (s, a) =>
                    {
                        ExportOneDriveFiles?.Invoke(s, a);
                    }
                );
                _v_download_mgr.IsCopyLocation = true;
                _v_download_mgr.NewLocationFullPath = newLocation;

                // Each call uses a fresh GUID job id, so concurrent copies by the same user get
                // separate staging folders.
                string jobId = Guid.NewGuid().ToString();
                string rootPath = dmConf.getRestoreFolderPath();

                // Example: with root "R" and user GUID "G", the staging folder is
                // R\G\Download\<jobId>.
                string jobDestinationPath = rootPath
                                            + "\\"
                                            + CurrentLoggedInUser.userGUID
                                            + "\\Download\\"
                                            + jobId;

                bCopyStatus = _v_download_mgr.ProcessLiveBrowseRequestForOneClient(fileList, clientId, CurrentLoggedInUser.userGUID,
                                                                                                jobId, jobDestinationPath);
            }
            catch (Exception ex)
            {
                logger.logException("TaskManager:CopyFiles", ex);
                bCopyStatus = false;
            }

            return bCopyStatus;
        }

        /// <summary>
        /// Submits one workflow per execution client and merges the responses. Files with a
        /// positive ClientId are sent to that client. Files with a ClientId of zero or less are
        /// regrouped by DatasourceId and sent to that datasource's access node. The merged
        /// errorCode is the first non-zero code seen, and errorMsg is the concatenation of every
        /// message.
        /// </summary>
        private EDiscoveryActionResp ProceedSubmittingActionToWorkflow(List<WorkflowFile> workflowFiles)
        {
            string funcName = "TaskManager:ProceedSubmittingActionToWorkflow";
            EDiscoveryActionResp actionResp = new EDiscoveryActionResp();

            int dsType = 0;

            foreach (KeyValuePair<int, List<WorkflowFile>> apair in workflowFiles.GroupBy(t => t.ClientId).ToDictionary(g => g.Key, g => g.ToList()))
            {
                // The datasource type of the first file in a client group is used for every
                // submission made for that group, including each datasource sub-group.
                dsType = apair.Value[0].DatasourceType;

                if (apair.Key > 0)
                {
                    // actionRequest is the shared request field, and its files value is
                    // overwritten before every submission. Each SubmitWorkFlow call therefore sees
                    // only the current group's files.
                    actionRequest.files = JsonConvert.SerializeObject(apair.Value);

                    logger.DebugLvl(funcName, DebugLevel.Verbose, "Submit workflow to run on this client: [{0}], file: [{1}]", apair.Key, actionRequest.files);
                    EDiscoveryActionResp newResp = SubmitWorkFlow(actionRequest, apair.Key, true, dsType);

                    actionResp.errorCode = actionResp.errorCode == 0 ? newResp.errorCode : actionResp.errorCode;
                    actionResp.errorMsg += newResp.errorMsg;
                }
                else
                {
                    foreach (KeyValuePair<string, List<WorkflowFile>> dsPair in apair.Value.GroupBy(m => m.DatasourceId).ToDictionary(g => g.Key, g => g.ToList()))
                    {
                        logger.DebugLvl(funcName, DebugLevel.Verbose, "Search for Index Server for this datasource: [{0}]", dsPair.Key);
                        // A DatasourceId that is not numeric is looked up as 0.
                        int idxClientId = GetAccessNodeClientId(int.TryParse(dsPair.Key, out int dsId) ? dsId : 0);

                        // If no access node is found, the method throws. Workflows already
                        // submitted for earlier groups are left as they are, and the merged
                        // response is discarded.
                        if (idxClientId <= 0)
                        {
                            logger.DebugLvl(funcName, DebugLevel.Warn, "Invalid execute client Id found: [{0}]", idxClientId);
                            throw new CreateTaskException(1013, "Failed to get machine information");
                        }

                        actionRequest.files = JsonConvert.SerializeObject(dsPair.Value);

                        logger.DebugLvl(funcName, DebugLevel.Verbose, "Submit workflow to run on this client: [{0}], file: [{1}]", idxClientId, actionRequest.files);
                        EDiscoveryActionResp newResp = SubmitWorkFlow(actionRequest, idxClientId, true, dsType);

                        actionResp.errorCode = actionResp.errorCode == 0 ? newResp.errorCode : actionResp.errorCode;
                        actionResp.errorMsg += newResp.errorMsg;
                    }
                }
            }

            return actionResp;
        }

        /// <summary>
        /// Reads the federated search handler id and name and the review set id from the task's
        /// stored properties, after checking the user's privilege on the task. The handler id and
        /// review set id must parse as positive integers, and the name must be non-empty. Otherwise
        /// it throws 1001. A missing key makes the dictionary indexer throw instead.
        /// </summary>
        public Tuple<int, string, int> GetTaskFederatedSearch(int taskId)
        {
            VerifyUserPrivilege(taskId);

            Dictionary<string, string> propertyDic = GetPropertiesDictionary(CurrentLoggedInUser.userId, taskId);

            if (!int.TryParse(propertyDic["taskHandlerId"], out int fsId) || fsId <= 0
                    || String.IsNullOrEmpty(propertyDic["taskHandlerName"])
                    || !int.TryParse(propertyDic["reviewSetId"], out int reviewId) || reviewId <= 0)
            {
                throw new EDiscoveryActionException(1001,
                    $"This task [{taskId}] has invalid federated search handler [{propertyDic["taskHandlerId"]}] or ReviewSet Id: [{propertyDic["reviewSetId"]}]");
            }

            logger.DebugLvl("TaskManager:GetTaskFederatedSearch", DebugLevel.Verbose, $"Task: [{taskId}], FS: [{fsId}], FS's name: [{propertyDic["taskHandlerName"]}], Review Set: [{reviewId}]");

            // Tuple order is (handler id, handler name, review set id). ProceedByTaskId relies on
            // Item1 and Item3.
            return new Tuple<int, string, int>(fsId, propertyDic["taskHandlerName"], reviewId);
        }

        // This function builds the condition for those document user agree those operation. Default document without any condition is never approved for those sensitive operation
        private string GetConsentCondition(int reviewSetId)
        {
            // Example: review set 42 gives the query "ConsentFor_42_b:true".
            return $"ConsentFor_{reviewSetId}_b" + ":true";
        }

        /// <summary>
        /// Runs a stored action as a bulk workflow over every document consented for the review
        /// set. No files are listed; the consent condition is sent as a Solr query with a JSON
        /// response type. Exceptions are not rethrown. They come back as an error response, using a
        /// CreateTaskException's code and message when there is one and otherwise 1003.
        /// </summary>
        private EDiscoveryActionResp RunActionForTaskByWorkflow(EDiscoveryActionReq baseReq, int reviewSetId, int taskId)
        {
            string funcName = "TaskManager:RunDeleteForTaskByWorkflow";

            // The final result to return
            EDiscoveryActionResp actionResp = null;

            try
            {
                string condition = GetConsentCondition(reviewSetId);

                DCubeSearchRequest searchObj = new DCubeSearchRequest()
                {
                    searchParams = new List<NameValuePair>()
                                                {
                                                    new NameValuePair() { key = "q", value = condition },
                                                    new NameValuePair() { key = "wt", value = "json" }
                                                }
                };

                baseReq.searchRequest = JsonConvert.SerializeObject(searchObj);
                baseReq.isBulkOperation = true;

                logger.DebugLvl(funcName, DebugLevel.Verbose, $"Submit workflow to process bulk operation request for this handler [{baseReq.handlerId}]");

                // Client id 0 and isBulkOperation mean the workflow selects documents through
                // searchRequest and handlerId rather than by client.
                actionResp = SubmitWorkFlow(baseReq, 0, false, 0, true, taskId);
            }
            catch (Exception ex)
            {
                actionResp ??= new EDiscoveryActionResp()
                {
                    errorCode = (ex as CreateTaskException)?.errorCode ?? 1003,
                    errorMsg = (ex as CreateTaskException)?.errorMessage ?? "Something went wrong",
                };
            }

            return actionResp;
        }
        /// <summary>
        /// Relays the download manager's work-queue events to this class's SendWorkQueue
        /// subscribers. Nothing happens when there are none.
        /// </summary>
        protected void WorkQueueEventHandler(object sender, WorkQueueEventArgs args)
        {
            SendWorkQueue?.Invoke(sender, args);
        }
        #region Folder Tasks

        /// <summary>
        /// Applies the current actionRequest operation to folder items in the index, one datasource
        /// at a time. Datasources are processed in parallel, up to five at once. For each one, the
        /// inline bulk tag update is tried first. If it returns false, the folders are sent again
        /// as batched central-index tasks to this index server. A failed batch sets the error code
        /// and appends the datasource id and a comma to errorMsg.
        /// </summary>
        private EDiscoveryActionResp RunActionForFolderTagging(List<WorkflowFile> processedItems)
        {
            string funcName = "TaskManager:RunActionForFolderTagging";

            EDiscoveryActionResp resp = new EDiscoveryActionResp();

            ConcurrentDictionary<string, List<CVCentralIndexItem>> dic = new ConcurrentDictionary<string, List<CVCentralIndexItem>>();

            // Each folder item will have one deal with type CVCentralIndexItem
            // Put all the items in to dictionary by their datasource Ids
            processedItems.ForEach(folder =>
            {
                CVCentralIndexItem item = new CVCentralIndexItem()
                {
                    name = folder.Name,
                    groupId = folder.DatasourceId,
                    creationTime = folder.CreationTime,
                    modifiedTime = folder.ModifiedTime,
                    cloudItemId = folder.FilePath,
                    categoryTag = folder.CategoryTag
                };

                // processedItems.ForEach runs in order on one thread, so this check-then-add
                // grouping does not race. Folders with the same DatasourceId end up in one list in
                // input order.
                if (dic.ContainsKey(folder.DatasourceId))
                {
                    dic[folder.DatasourceId].Add(item);
                }
                else
                {
                    List<CVCentralIndexItem> list = new() { item };
                    dic.TryAdd(folder.DatasourceId, list);
                }
            });

            // For each data source Id, mark those items to hot
            Parallel.ForEach(dic, new ParallelOptions() { MaxDegreeOfParallelism = 5 }, ds =>
            {
                // The batch size is computed per datasource and passed to the inline update, which
                // splits the items itself.
                int newmax = dmSolrMng.getNormalizedBatchSizeForDatasourceFolderTagging(ds.Key);
                // modify to use api directly with special method as no other work can be performed at same time until this operation has completed. As this is event driven.
                if (!DM2InlineIndexManager.getInstance().BulkUpdateFolderInfoTags(actionRequest.operation, ds.Value, BuildIndexUpdateQuery(actionRequest.operation, actionRequest.ignoreConflictCategoryTag, actionRequest.folderAccessTime), logger, newmax))
                {
                    // Make sure number items are split by gaps
                    foreach (List<CVCentralIndexItem> batchList in ds.Value.Section(dmSolrMng.getNormalizedBatchSizeForDatasourceFolderTagging(ds.Key)))
                    {
                        CVCentralIndexItems folderItems = new CVCentralIndexItems
                        {
                            items = batchList,
                            indexServerClientIds = new int[] { dmSolrMng.getClientId() }
                        };

                        var jsonData = JsonConvert.SerializeObject(folderItems);
                        logger.DebugLvl(funcName, DebugLevel.Verbose, $"Tagging this data source: [{ds.Key}] with the batch of data: {jsonData}");

                        // long.Parse throws if a datasource id is not numeric. The operation type
                        // is chosen as follows: ClearIgnoreFromDelete deletes the item from the
                        // central index, MarkForDeletion adds it, and every other operation adds
                        // it with proxy.
                        TaskV4Request solrReq = new TaskV4Request()
                        {
                            taskType = ServerTaskType.CI_TASK_TYPE_CV_CENTRAL_INDEX,
                            dataSourceId = long.Parse(ds.Key),
                            operationType = actionRequest.operation == EDiscoveryOperation.ClearIgnoreFromDelete ? ContentOperationType.CONTENT2_DELETE_ITEM_FROM_CENTRAL_INDEX :
                            actionRequest.operation == EDiscoveryOperation.MarkForDeletion ? ContentOperationType.CONTENT2_ADD_ITEM_TO_CENTRAL_INDEX : ContentOperationType.CONTENT2_ADD_ITEM_TO_CENTRAL_INDEX_WITH_PROXY,
                            ciData = jsonData
                        };

                        if (dmSolrMng.runSOLRTask(solrReq) != 0)
                        {
                            // Only the first failure sets the error code. Later failures keep it
                            // and just add their datasource id to the message, for example
                            // "12,15,".
                            resp.errorCode = (ushort)(resp.errorCode == 0 ? (ushort)MessageTypeV4External.SCAN_FOLDERS_FAIL_WITH_DATASOURCE : resp.errorCode);
                            resp.errorMsg += ds.Key + ",";
                        }
                    }
                }
            });

            // Do backup for audit trail
            string auditStr = (actionRequest.operation == EDiscoveryOperation.ClearIgnoreFromDelete && processedItems.Any(f => !String.IsNullOrEmpty(f.CategoryTag))) ? FormAuditWithCategory(processedItems) :
                                            $"Folder list: [{String.Join(",", processedItems.Select(t => t.FilePath).ToList())}]";

            #region Local functions

            // Formats the folder paths grouped by CategoryTag. One group gives "CategoryTag: [A],
            // Folder list: [p1,p2]". Several groups give braces joined by commas, e.g.
            // "{CategoryTag: [A], Folder list: [p1]},{CategoryTag: [], Folder list: [p2]}".
            // Untagged folders form their own group.
            string FormAuditWithCategory(List<WorkflowFile> items)
            {
                var categoryGroup = items.GroupBy(t => t.CategoryTag);

                string auditWithCategory = string.Empty;

                if (categoryGroup.Count() == 1)
                {
                    auditWithCategory = $"CategoryTag: [{categoryGroup.First().Key}], Folder list: [{String.Join(",", items.Select(u => u.FilePath).ToList())}]";
                }
                else
                {
                    List<String> sb = new();

                    foreach (var group in categoryGroup)
                    {
                        sb.Add($"{{CategoryTag: [{group.Key}], Folder list: [{String.Join(",", group.ToList().Select(u => u.FilePath).ToList())}]}}");
                    }

                    auditWithCategory = String.Join(",", sb);
                }

                return auditWithCategory;
            }

            #endregion

            // The audit entry is written on a background task and not awaited, so the response can
            // be returned before it is stored. Success is recorded as errorCode == 0 at the time
            // the audit starts.
            Task.Run(() => AppInfoTrailEntry(logger, EDiscoveryAuditTrailAction.FoldersMarking, resp.errorCode == 0, auditStr, (EDiscoveryOperation?)actionRequest.operation));

            return resp;
        }
        #endregion

        /// <summary>
        /// Builds the index field updates for an operation. ResetFolderTagging sets the reset flag.
        /// MakeNoPermission and ClearNoPermission set the broken-permission flag to true or false.
        /// MarkForDeletion and ClearIgnoreFromDelete add a flag plus the UTC time and the current
        /// user's GUID and name. Any other operation returns an empty list.
        /// </summary>
        private List<NameValueMap> BuildIndexUpdateQuery(EDiscoveryOperation optype, string ignorecategorytag, string folderaccesstime)
        {
            List<NameValueMap> fields = new();

            if (optype == EDiscoveryOperation.ResetFolderTagging)
            {
                fields.Add(new NameValueMap()
                {
                    name = "FolderTaggingReset_b",
                    value = "true"
                });
            }
            else if (optype == EDiscoveryOperation.MakeNoPermission || optype == EDiscoveryOperation.ClearNoPermission)
            {
                fields.Add(new NameValueMap()
                {
                    name = "IgnoreBrokenPermissions_b",
                    value = optype == EDiscoveryOperation.MakeNoPermission ? "true" : "false"
                });
            }
            else
            {
                switch (optype)
                {
                    case EDiscoveryOperation.MarkForDeletion:
                        {
                            fields.Add(new NameValueMap()
                            {
                                name = "MarkForDelete_bv",
                                value = "true"
                            });
                            fields.Add(new NameValueMap()
                            {
                                name = "MarkForDeleteTime_dt",
                                value = Helpers.FormSOLRDateTime(DateTime.UtcNow)
                            });
                            fields.Add(new NameValueMap()
                            {
                                name = "MarkForDeleteUserGuid_sv",
                                value = CurrentLoggedInUser.userGUID
                            });
                            fields.Add(new NameValueMap()
                            {
                                name = "MarkForDeleteUserName_sv",
                                value = CurrentLoggedInUser.userName
                            });
                        }
                        break;

                    case EDiscoveryOperation.ClearIgnoreFromDelete:
                        {
                            fields.Add(new NameValueMap()
                            {
                                name = "IgnoreFromDeletion_bv",
                                value = "true"
                            });
                            fields.Add(new NameValueMap()
                            {
                                name = "IgnoreFromDeletionTime_dt",
                                value = Helpers.FormSOLRDateTime(DateTime.UtcNow)
                            });
                            fields.Add(new NameValueMap()
                            {
                                name = "IgnoreFromDeletionUserGuid_sv",
                                value = CurrentLoggedInUser.userGUID
                            });
                            fields.Add(new NameValueMap()
                            {
                                name = "IgnoreFromDeletionUserName_sv",
                                value = CurrentLoggedInUser.userName
                            });

                            // The category field is written only when a category tag is given. The
                            // access-time TTL is written only when a tag is present too; a TTL
                            // without a tag is dropped.
                            if (!String.IsNullOrEmpty(ignorecategorytag))
                            {
                                fields.Add(new NameValueMap()
                                {
                                    name = "IgnoreFromDeletionCategory_sv",
                                    value = ignorecategorytag
                                });

                                if (!String.IsNullOrEmpty(folderaccesstime))
                                {
                                    fields.Add(new NameValueMap()
                                    {
                                        name = "FolderAccessTimeTTL_dt",
                                        value = folderaccesstime
                                    });
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }

            return fields;
        }


        /// <summary>
        /// Sends a raw query to the datasource's Solr core and returns the response body.
        /// queryParams is appended after "/select?" exactly as given, e.g. "q=*:*&amp;rows=0"
        /// yields "&lt;solrUrl&gt;/select?q=*:*&amp;rows=0". Any status other than OK throws 10663
        /// with the response body in the message.
        /// </summary>
        public string GetData(int datasourceId, string queryParams)
        {
            string funcName = "EdiscoveryQueryBuilder::GetQueryData";
            string resp = string.Empty;

            try
            {
                #region Local functions

                string BuildQueryString()
                {
                    // The datasource lookup happens inside the try, so its failures reach the same
                    // catch blocks as the HTTP call.
                    StringBuilder sb = new(new DatasourceHandler().GetDataSourceInfoWrap(CurrentLoggedInUser.userId, datasourceId).datasource.solrUrl);

                    sb.Append("/select?").Append(queryParams);

                    return sb.ToString();

                }

                #endregion

                string solrUrl = BuildQueryString();
                HttpUtil.HttpResp response = HttpUtil.HttpGet(new HttpUtil.HttpReq() { inputUrl = solrUrl });

                if (response.statusCode != HttpStatusCode.OK)
                {
                    throw new CreateTaskException(10663, $"Failed to get folder statistic: [{response.responseString}]");
                }

                resp = response.responseString;

                LogUtil.getLogger().DebugLvl(funcName, DebugLevel.Detailed, $"Successfully get response status code {response.statusCode} and message {response.responseString}");
            }
            catch (WebException webEx)
            {
                // For HTTP errors, the status is logged and the error response is closed before
                // the original exception is rethrown. Other exceptions pass through unchanged.
                CheckWebException(webEx);

                throw;
            }
            catch
            {
                throw;
            }

            #region Local function

            void CheckWebException(WebException ex)
            {
                if (ex.Response is HttpWebResponse httpWebResponse)
                {
                    logger.DebugLvl(funcName, DebugLevel.Warn, $"Http status: [{httpWebResponse.StatusCode}], Http Description: [{httpWebResponse.StatusDescription}]");
                    ex.Response.Close();
                }
            }

            #endregion

            return resp;
        }
        /// <summary>
        /// Resolves the datasource's cloud id to its index server and returns that server's client
        /// id. It throws 11209 if the datasource does not exist and 10555 if no server is found.
        /// </summary>
        private int GetIndexServerPhysicalClientId(int datasourceId)
        {
            DataSourceInfo dsInfo = new DatasourceHandler().GetDataSourceInfo(CurrentLoggedInUser.userId, datasourceId);

            if (dsInfo == null)
            {
                throw new CreateTaskException(11209, $"No datasource found for this Id: [{datasourceId}]");
            }

            CIServer server = SEACommonUtils.getSEAServer(dsInfo.cloudID);

            if (server == null)
            {
                throw new CreateTaskException(10555, $"No Index Server found for this datasource Id: [{datasourceId}]");
            }

            return server.clientId;
        }

        #region Task related public interfaces
        /// <summary>
        /// Entry point for a new action request. It validates the request, parses it and builds the
        /// task-creation request, then creates the task through CreateActionRequest. A request
        /// needs non-empty options. It also needs either a file list (non-bulk) or a positive
        /// handler id (bulk); otherwise it throws 1001.
        /// </summary>
        public void PerformEDiscoveryRequest(EDiscoveryActionReq req)
        {
            string funcName = $"{nameof(TaskManager)}:{nameof(PerformEDiscoveryRequest)}";

            logger.DebugLvl(funcName, DebugLevel.Verbose, $"Received request to invoke FileOperations workflow");

            if (req == null || (!req.isBulkOperation && String.IsNullOrEmpty(req.files)) || (req.isBulkOperation && req.handlerId <= 0) || String.IsNullOrEmpty(req.options))
            {
                throw new EDiscoveryActionException(1001, "Invalid action request");
            }

            // Must be set before ParseRequestJson and CreateActionRequest, because the later steps
            // read the operation, options and folder settings from this shared field.
            actionRequest = req;

            RequestForActionInfo pInfo = ParseRequestJson();

            // Get the email address of the current logged in user
            string email = DM2WebDB.dmSecurity.GetUserEmailFromUserId(CurrentLoggedInUser.userId);

            // The user's email is stored as a task property, so a user without one cannot create
            // action tasks (1014).
            if (String.IsNullOrEmpty(email))
            {
                throw new EDiscoveryActionException(1014, "No email address available for current user");
            }

            _actTaskReq = new EDiscoveryCreateTaskReq()
            {
                clientId = pInfo.ClientId,
                taskReq = new CommcellProfileReq()
                {
                    entity = ProfileEntity.Task,
                    operation = OperationType.Add,
                    tasks = new List<CommcellProfileTask>()
                    {
                        new CommcellProfileTask() {
                            // Only the task name and user are set here. Other properties, such as
                            // type, progress and review set details, are added later by
                            // PrepareTaskDetailsInfo and ProceedShare.
                            taskInfo = new ProfileTaskInfo() {
                                summary = pInfo.TaskName,
                                user = CurrentLoggedInUser
                            },
                            taskProps = new List<ProfileTaskProp>() {
                                new ProfileTaskProp(){ attrName = "Reviewers", attrVal = pInfo.Reviewers },
                                new ProfileTaskProp(){ attrName = "Approvers", attrVal = pInfo.Approvers },
                                new ProfileTaskProp(){ attrName = "email", attrVal = email },
                            }
                        }
                    }
                }
            };

            // Cleared so that audit entries from an earlier request on this instance are not
            // carried into this one.
            AuditTrailDic.Clear();
            CreateActionRequest();
        }

        // For those old action tasks which scheduled multiple times and some of them has never executed
        // Which leads to creating multiple task with same configuration
        public EDiscoveryActionResp ProceedByTaskId(int taskId)
        {
            // Re-runs the saved action of an existing task. The caller needs permission 222 on the
            // task entity. The task's federated search must exist and have at least one handler.
            // The first handler's id is written into the request, which is then submitted as a
            // bulk workflow limited to documents consented in the task's review set.
            string funcName = $"{nameof(TaskManager)}:{nameof(ProceedByTaskId)}";

            logger.DebugLvl(funcName, DebugLevel.Verbose, $"Received request to execute request: [{taskId}]");

            if (taskId <= 0)
            {
                throw new EDiscoveryActionException(1001, $"Invalid request id: [{taskId}]");
            }

            if (new DM2WebDB.dmSecurity().CheckPermissionOnEntity(CurrentLoggedInUser.userId, 222, EntityType.TASK, taskId) == false)
            {
                throw new EDiscoveryActionException(1014, "Current user does not have permission to perform this action");
            }

            Tuple<int, string, int> fsTuple = GetTaskFederatedSearch(taskId);

            string showAllReviewSetIds = string.Empty;

            FederatedSearchInfos fsInfos = new SearchHandler().getFederatedSearchInfos(CurrentLoggedInUser.userId, 0, fsTuple.Item1, ref showAllReviewSetIds, false);

            if (fsInfos == null || !(fsInfos.federatedSearchInfos?.Count > 0) || !(fsInfos.federatedSearchInfos[0].handlerInfos?.Count > 0))
            {
                throw new CreateTaskException(1001, $"Invalid federated search : [{fsTuple.Item1}]");
            }

            EDiscoveryActionReq baseReq = RestoreActionDetailInfoFromTask(taskId);

            baseReq.handlerId = fsInfos.federatedSearchInfos[0].handlerInfos[0].handlerId;

            return RunActionForTaskByWorkflow(baseReq, fsTuple.Item3, taskId);
        }


        #endregion

        #region Core internal functions for the EDisovery action processing
        /// <summary>
        /// Takes the non-blank task properties and prepares the review set, sharing and stored
        /// settings. It then creates the task. When creation returns a positive id, the task is
        /// shared with the data processors and the reviewers are emailed. If creation fails to
        /// return an id, it throws 15001. If any later step throws, the new task is deleted and the
        /// exception is rethrown.
        /// </summary>
        private void CreateActionRequest()
        {
            // This object contain those properties passed by UI
            _propDic = _actTaskReq.taskReq.tasks[0].taskProps
                            .Where(t => !string.IsNullOrWhiteSpace(t.attrVal))
                            .ToDictionary(t => t.attrName, t => t.attrVal);

            // ToDictionary throws on a duplicate attribute name before this check runs. The
            // snapshot is taken before PrepareTaskDetailsInfo adds its own properties, so those
            // are not in _propDic.
            if (!(_propDic?.Count > 0))
            {
                throw new EDiscoveryActionException(1001, "There is no valid request properties provided");
            }

            // Prepare the conditions of the task
            PrepareTaskDetailsInfo();

            int taskId = 0;

            try
            {
                CommcellProfileResp resp = ProcessTaskRequest(_actTaskReq, GdprRequestType.CreateAndConfigure, false);

                if (resp?.tasks?.Count > 0 && resp.tasks[0].taskInfo?.taskId > 0)
                {
                    // taskId is set only after the create call succeeds. A failure before this
                    // point leaves it at 0, so the catch block deletes nothing.
                    taskId = resp.tasks[0].taskInfo.taskId;

                    // Share the task with the users
                    ShareWithUser(_shareToUsers, CurrentLoggedInUser.userId, null, taskId, 0, 0L);

                    List<EDiscoveryEmailSet> listEmailToSend = new();

                    // Send to all the users
                    _emailToUsers.ForEach(t =>
                    {
                        listEmailToSend.Add(
                            new EDiscoveryEmailSet()
                            {
                                sendToUserId = DM2WebDB.dmSecurity.getUserIdFromUserName(t),
                                sendCcUserId = CurrentLoggedInUser.userId,
                                emailType = EDiscoveryEmail.EDiscoveryEmailType.ReviewAssignedNotice,
                            });
                    });

                    SendEDiscoveryEmail(taskId, resp.tasks[0].taskInfo.summary, listEmailToSend);
                }
                else
                {
                    throw new CreateTaskException(15001, $"Failed to create task [{_actTaskReq.taskReq.tasks[0].taskInfo.summary}");
                }
            }
            catch (Exception)
            {
                if (taskId > 0)
                {
                    DeleteTask(taskId.ToString());
                }

                throw;
            }
        }

        /// <summary>
        /// Runs before the task exists and fills in everything it needs. It rejects a duplicate
        /// task name and stores the action info. It then upserts UI properties and loads reviewers
        /// and approvers, throwing if there are none. Next it records project-owner notice pairs
        /// and fills the share and email lists. Finally it creates the federated search and hands
        /// over to ProceedShare.
        /// </summary>
        private void PrepareTaskDetailsInfo()
        {
            string funcName = $"{nameof(TaskManager)}:{nameof(PrepareTaskDetailsInfo)}";
            CommcellProfileTask task = _actTaskReq.taskReq.tasks[0];

            if (new DM2WebDB.WebReports.dmReportHandler().CheckTaskNameExist(task.taskInfo.summary))
            {
                throw new CreateTaskException(1001, $"Task name [{task.taskInfo.summary}] already exists. Please use a different name");
            }

            // Info for executing the workflow in future
            StoreRequiredActionInfoToTask();

            // Save all variable needed by UI
            void SaveTaskProp(string key, string val)
            {
                // Upsert by attribute name: an existing property is overwritten, otherwise a new
                // one is added. Single throws if the name appears more than once.
                if (task.taskProps.Any(t => t.attrName == key))
                {
                    task.taskProps.Single(t => t.attrName == key).attrVal = val;
                }
                else
                {
                    task.taskProps.Add(new ProfileTaskProp()
                    {
                        attrName = key,
                        attrVal = val
                    });
                }
            }

            SaveTaskProp("SiteMode", "2");

            // Only operations present in actionTaskMap can be stored, since the task's "type"
            // property is the mapped name.
            if (!actionTaskMap.ContainsKey(actionRequest.operation))
            {
                throw new EDiscoveryActionException(1001, $"Invalid operation: [{actionRequest.operation}]");
            }

            SaveTaskProp("type", actionTaskMap[actionRequest.operation]);
            SaveTaskProp("taskUserId", DM2WebDB.dmSecurity.GetUserEmailFromUserId(CurrentLoggedInUser.userId));
            SaveTaskProp("progress", EDiscoveryTaskProgress.Latest.ToString());

            // Prepare the name of reviewers and approvers info for futher email notifications
            Tuple<List<string>, HashSet<string>> dataProcessorsTuple = LoadDataProcessors(0);

            if (dataProcessorsTuple == null || !(dataProcessorsTuple.Item1?.Count > 0))
            {
                throw new CreateTaskException(1001, "No reviewer assigned");
            }

            RetrieveFederatedDatasourceInfo(_actTaskReq.clientId);

            if (projectOwnerIdList?.Count > 0 )
            {
                projectOwnerIdList.ForEach(t => SaveTaskNoticeUserIdPair(t, DM2WebDB.dmSecurity.getUserIdFromUserName(t)));
            }

            // The list of users who can have review data access
            _shareToUsers = dataProcessorsTuple.Item2.ToList();
            // Sharing goes to reviewers and approvers together (deduplicated), but the assignment
            // email goes only to reviewers.
            _emailToUsers = dataProcessorsTuple.Item1;

            FederatedSearchInfo fedInfo = CreateFederatedSearchForAction(dataProcessorsTuple.Item2);

            // Passing null as the reviewer list means ProceedShare sends no email here.
            // CreateActionRequest emails the reviewers after the task is created.
            ProceedShare(CurrentLoggedInUser.userId, task, fedInfo, null);
        }

        /// <summary>
        /// Loads reviewers and approvers for the task in parallel. It returns the reviewer list
        /// together with a case-insensitive set of both. WaitAll rethrows a failure from either
        /// load as an AggregateException. Example: reviewers ["userA","userB"] and approvers
        /// ["USERB"] give a set of "USERB" and "userA". Approvers are added first, so their
        /// spelling is the one kept.
        /// </summary>
        private Tuple<List<string>, HashSet<string>> LoadDataProcessors(int taskId)
        {
            string funcName = $"{nameof(TaskManager)}:{nameof(LoadDataProcessors)}";

            // Kick off two parallel tasks meanwhile to retrieve reviewers and approvers
            Task<List<string>>[] taskArray = new Task<List<string>>[]
            {
                Task.Run(() => LoadInvestigator(taskId, "Reviewers", true)),
                Task.Run(() => LoadInvestigator(taskId, "Approvers", true))
            };

            Task.WaitAll(taskArray);

            List<string> reviewerProps = taskArray[0].Result;
            List<string> approverProps = taskArray[1].Result;

            List<string> reviewerSetIds = new();

            HashSet<string> filterUserList = new(StringComparer.OrdinalIgnoreCase);

            // Assign list of users to receive the notification of reviewset notification sharing and reviewset sharing
            if (approverProps != null)
            {
                reviewerSetIds.AddRange(approverProps);
            }

            if (reviewerProps != null)
            {
                reviewerSetIds.AddRange(reviewerProps);
            }
            else
            {
                // Approvers are optional, but a null reviewer list aborts with 1001.
                throw new EDiscoveryCreationException(1001, "Reviewers List is empty");
            }

            reviewerSetIds.ForEach(t =>
            {
                if (!filterUserList.Contains(t))
                {
                    filterUserList.Add(t);
                }
            });

            logger.DebugLvl(funcName, DebugLevel.Verbose, $"Number of reviewers: [{reviewerProps?.Count ?? 0}]");
            logger.DebugLvl(funcName, DebugLevel.Verbose, $"Number of approvers: [{approverProps?.Count ?? 0}]");

            return new Tuple<List<string>, HashSet<string>>(reviewerProps, filterUserList);
        }

        /// <summary>
        /// Creates a review set for the federated datasource and shares it with _shareToUsers using
        /// the fixed mask passed below. It then stores the review set and federated search settings
        /// on the task and optionally emails the listed users. Sharing on an existing task
        /// (positive taskId) is stopped first.
        /// </summary>
        private void ProceedShare(int userId, CommcellProfileTask task, FederatedSearchInfo federatedDS, List<string> reviewerSetIds)
        {
            string funcName = $"{nameof(TaskManager)}:{nameof(ProceedShare)}";
            int reviewSetId = 0;

            // Failed process rollback
            try
            {
                // Generate Review Set
                reviewSetId = GenerateRS(federatedDS.dataSourceId, federatedDS.dataSourceName, federatedDS.federateSearchId, federatedDS.federateSearchName).reviewSetId;

                // Here we must gen the review set first as we need Review Set Id
                logger.DebugLvl(funcName, DebugLevel.Verbose, $"New ReviewSet Id [{reviewSetId}] has been created for datasource Id" +
                                                $" [{federatedDS.dataSourceId}], federated search Id [{federatedDS.federateSearchId}] for task Id [{task.taskInfo.taskId}]");

                // Stop sharing the task if it already exists
                if (task.taskInfo.taskId > 0)
                {
                    StopSharingTask(task.taskInfo.taskId);
                }

                // Share the review set with the selected users
                ShareWithUser(_shareToUsers, userId, federatedDS, task.taskInfo.taskId, reviewSetId, 1073741824L);

                // Add settings to be consumed when workflow is running
                AddingProperties(task, reviewSetId, federatedDS.federateSearchId, federatedDS.federateSearchName, projectIdToStore);

                // Send out email notification to users
                if (reviewerSetIds?.Count > 0)
                {
                    List<EDiscoveryEmailSet> listEmailToSend = new();
                    reviewerSetIds.ForEach(t =>
                    {
                        listEmailToSend.Add(
                            new EDiscoveryEmailSet()
                            {
                                sendToUserId = DM2WebDB.dmSecurity.getUserIdFromUserName(t),
                                sendCcUserId = userId,
                                emailType = EDiscoveryEmail.EDiscoveryEmailType.ReviewAssignedNotice,
                            });
                    });

                    SendEDiscoveryEmail(task.taskInfo.taskId, task.taskInfo.summary, listEmailToSend);
                }
            }
            catch (Exception ex)
            {
                // Rollback order: the federated datasource is cleaned up first, then the review
                // set is deleted if one was created. A failure while deleting is only logged, so
                // the original exception is the one rethrown.
                CleanEDiscoveryFederatedDatasource(userId, federatedDS);

                try
                {
                    if (reviewSetId > 0)
                    {
                        DeleteReviewSet(CurrentLoggedInUser.userGUID, CurrentLoggedInUser.userName, reviewSetId, task.taskInfo.taskId);
                    }
                }
                catch (Exception dummy)
                {
                    logger.logException(funcName, dummy);
                }

                if (ex is CreateTaskException)
                {
                    logger.DebugLvl(funcName, DebugLevel.Warn, "Failed to generate reviewset or sharing resource with users." +
                                                                    $"ErrorCode [{((CreateTaskException)ex).errorCode}], " +
                                                                    $"message [{((CreateTaskException)ex).errorMessage}]");
                }

                logger.logException(funcName, ex);
                throw;
            }
        }

        #endregion
    }
}
