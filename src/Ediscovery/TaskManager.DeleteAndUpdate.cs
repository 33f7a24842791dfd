/*
 * Deletes, exports and updates eDiscovery tasks and the search data tied to them. DeleteTask
 * checks the caller's delete privilege and loads the task. It then removes any review set and
 * federated datasource recorded in the task's properties, deletes the task row and writes an audit
 * built in the shared AuditTrailDic. DeleteByTaskId and ExportByTaskId resolve the task's
 * federated search, act on it and record a TaskResult property on a background thread. The update
 * paths turn name/value pairs into JSON objects with "set" entries and post them to a datasource.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DM2WebDB;
using eDiscoveryAudit = com.pelvevel.biz.DM2Audit.EDiscoveryAudit;
using DM2WebDB.WebReports;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using com.pelvevel.biz.DM2Audit;
using com.pelvevel.biz.sea.DCubeDataContract;
using DM2WebDB.sea;
using DCubeCollection = DM2WebDB.DCubeCollection;

namespace com.pelvevel.biz.Ediscovery
{
    using AppMsg = global::AppMsg;
    public partial class TaskManager
    {
        /// <summary>
        /// Deletes the search view of each handler in the list, with status eNone. Null or empty
        /// lists do nothing. Any exception stops the remaining handlers and is only logged, never
        /// passed to the caller.
        /// </summary>
        private void CleanEDiscoveryTaskHandlers(int userId, List<SearchHandlerInfo> handlerInfos)
        {
            string functionName = "TaskManager:CleanEDiscoveryTaskHandlers";

            try
            {
                global::com.pelvevel.biz.sea.SearchHandler handlerS = new global::com.pelvevel.biz.sea.SearchHandler();
                global::com.pelvevel.biz.sea.DatasourceHandler dhlr = new global::com.pelvevel.biz.sea.DatasourceHandler();

                if (handlerInfos != null && handlerInfos.Count > 0)
                {
                    handlerInfos.ForEach(hl =>
                    {
                        handlerS.DeleteSESearchView(userId, dbSearchHandler.SESearchViewStatusTypes.eNone, hl.handlerId);
                        this.logger.DebugLvl(functionName, 10, "Handler [{0}] has been deleted", hl.handlerId);
                    });
                }
            }
            catch (Exception ex)
            {
                this.logger.logException(functionName, ex);
            }
        }

        /// <summary>
        /// Work happens in a fixed order: privilege check, then task lookup, then cleanup of the
        /// review set and federated datasource, then the DB delete, then the audit. A failure at
        /// any step is logged and rethrown, so the later steps do not run.
        /// </summary>
        public WebReportMsg.CommcellProfileResp DeleteTask(string TaskId)
        {
            WebReportMsg.CommcellProfileResp resp = null;
            try
            {
                // int.Parse throws on non-numeric input. The general catch below logs and rethrows
                // that exception.
                int taskId = int.Parse(TaskId);

                if (taskId <= 0)
                {
                    throw new CreateTaskException(1001, string.Format("Task Id is invalid [{0}]", TaskId));
                }

                logger.DebugLvl("TaskManager:DeleteTask", 10, "Start deleting task [{0}], userId [{1}]", taskId, CurrentLoggedInUser.userId);

                //1. Check if the user has permission
                int currentUserId = CheckUserPrivilegeForTask(
                    taskId,
                    WebReportMsg.ProfileTaskOperationType.eDelete,
                    TaskPermissionCacheValue.Delete,
                    TaskPermissionCacheValue.DeleteChecked,
                    136);

                //2. Get Task details
                WebReportMsg.CommcellProfileTask task = GetTask(currentUserId, taskId);

                //3. Clean up the federated datasource of the task
                Dictionary<string, string> _taskPropsDic = null;
                // Tasks without properties skip all datasource cleanup but are still deleted and
                // audited.
                if (task.taskProps != null && task.taskProps.Count > 0)
                {
                    // ToDictionary throws if two properties share an attrName. That aborts the
                    // whole delete before anything has been removed.
                    _taskPropsDic = task.taskProps.ToDictionary(t => t.attrName, t => t.attrVal);
                    int taskHandlerId = 0;
                    // Cleanup needs both taskHandlerId and taskHandlerName, and the id must parse
                    // to a value above zero. For example, "0" or "abc" skips cleanup and only
                    // logs.
                    if (_taskPropsDic.ContainsKey("taskHandlerId") &&
                        _taskPropsDic.ContainsKey("taskHandlerName") &&
                        int.TryParse(_taskPropsDic["taskHandlerId"], out taskHandlerId) &&
                        taskHandlerId > 0)
                    {
                        int reviewSetId = 0;
                        // The review set is optional. It is deleted, under the current user's GUID
                        // and name, only when reviewSetId parses to a positive number.
                        if (_taskPropsDic.ContainsKey("reviewSetId") &&
                            int.TryParse(_taskPropsDic["reviewSetId"], out reviewSetId) &&
                            reviewSetId > 0)
                        {
                            DeleteReviewSet(CurrentLoggedInUser.userGUID, CurrentLoggedInUser.userName, reviewSetId, taskId);
                        }

                        logger.DebugLvl("TaskManager:DeleteTask", 10, "FederatedSearch Id [{0}] for TaskId [{1}]", taskHandlerId, taskId);

                        sea.SearchHandler searchHandler = new sea.SearchHandler();
                        string deleteNotes = string.Empty;

                        int federatedDataSourceId = 0;
                        int ownerId = 0;
                        // Looks up the federated handler datasource by the task handler's name,
                        // not by its id. A result of 0 or less means it was not found.
                        federatedDataSourceId = helper.CheckIfExists(_taskPropsDic["taskHandlerName"], DM2ContentIndexingMsg.SEDSType.CVFS_EDISCOVERY_FED_HANDLER, ref ownerId);
                        if (federatedDataSourceId > 0)
                        {
                            logger.DebugLvl("TaskManager:DeleteTask", 10, "Datasource Id retrieved: {0} for Federated Search Id {1}", federatedDataSourceId, taskHandlerId);

                            // The third argument is 0 here because the lookup goes by datasource
                            // id. DeleteByTaskId does the opposite, passing 0 as the datasource
                            // and a search id as the third argument.
                            FederatedSearchInfos federatedSearch = searchHandler.getFederatedSearchInfos(
                                                                                                        currentUserId,
                                                                                                        federatedDataSourceId,
                                                                                                        0,
                                                                                                        ref deleteNotes,
                                                                                                        false);
                            // Cleanup runs only when exactly one federated search entry comes
                            // back. Zero entries, or two or more, only log and let the task delete
                            // go ahead.
                            if (federatedSearch == null ||
                                federatedSearch.federatedSearchInfos == null ||
                                federatedSearch.federatedSearchInfos.Count != 1)
                            {
                                if (federatedSearch != null && federatedSearch.error != null)
                                {
                                    logger.DebugLvl("TaskManager:DeleteTask", 10, "No federated search information found for this federated datasource Id [{0}]. ErrorMessage: [{1}]",
                                        federatedDataSourceId,
                                        federatedSearch.error.errLogMessage);
                                }
                                else
                                {
                                    logger.DebugLvl("TaskManager:DeleteTask", 10, "No federated search information found for this federated datasource Id [{0}]", federatedDataSourceId);
                                }
                            }
                            else
                            {
                                CleanEDiscoveryFederatedDatasource(currentUserId, federatedSearch.federatedSearchInfos[0]);
                            }
                        }
                        else
                        {
                            logger.DebugLvl("TaskManager:DeleteTask", 10, "Federated datasource for task {0} is unavailable. No further processing is executed", taskId);
                        }
                    }
                    else
                    {
                        logger.DebugLvl("TaskManager:DeleteTask", 10, "Federated datasource for task {0} is unavailable. No further processing is executed", taskId);
                    }
                }
                else
                {
                    logger.DebugLvl("TaskManager:DeleteTask", 10, "Task {0} has no properties.", taskId);
                }

                //5. Delete task 
                dmReportHandler handler = new dmReportHandler();
                // A null response counts as a failure. A non-null response with a nonzero
                // errorCode does not throw; it is passed back in resp.msg and written into the
                // audit.
                AppMsg.GenericResp deleteResp = handler.DeleteEDiscoveryTask(currentUserId, taskId);
                if (deleteResp == null)
                {
                    throw new Exception("Failed to delete task. No response from DB.");
                }

                //6. Generate audit
                AuditTrailDic.Clear();
                AuditTrailDic["DeleteResp"] = string.Format("Set to [ErrorCode: {0}, ErrorMessage: {1}]", deleteResp.errorCode, deleteResp.errorMessage);
                // _taskPropsDic stays null when the task had no properties. In that case entities
                // is audited as an empty string.
                if (_taskPropsDic != null && _taskPropsDic.ContainsKey("entities"))
                {
                    AuditTrailDic["entities"] = _taskPropsDic["entities"];
                }
                else
                {
                    AuditTrailDic["entities"] = string.Empty;
                }

                // The task summary is used as the task name in the audit record.
                AuditEDiscovery(currentUserId, 9515, taskId, task.taskInfo.summary, EDiscoveryAudit.EDiscoveryOperationType.Delete);

                resp = new WebReportMsg.CommcellProfileResp();
                resp.msg = deleteResp;

                logger.DebugLvl("TaskManager:DeleteTask", 10, "Successfully deleted task [{0}], user [{1}]]", taskId, currentUserId);
            }
            catch (CreateTaskException ex)
            {
                logger.DebugLvl("TaskManager:DeleteTask", 1, "Failed to ProcessTaskRequest: [{0}]", ex.errorMessage);
                logger.logException("TaskManager:DeleteTask", ex);
                throw ex;
            }
            catch (Exception ex)
            {
                logger.logException("TaskManager:DeleteTask", ex);
                throw ex;
            }

            return resp;
        }

        /// <summary>
        /// ExportByTaskId replaces this value on every export, so after an export it holds the
        /// instance built from that export's item list.
        /// </summary>
        public CvRedaction Redaction { get => redaction; set => redaction = value; }

        /// <summary>
        /// Masking character and visible count come from the MASK_CHAR and MASK_CHAR_NUMBER
        /// settings, with 'X' and 4 as defaults. Characters that are not letters or digits are
        /// never masked. For example, "ABC123" with 4 gives "XXC123". An empty string returns
        /// unchanged.
        /// </summary>
        private string MaskEntities(string entity)
        {
            char mask = DM2WebDB.dmSetting.GetSettingCharValue("MASK_CHAR", 'X');
            int number = DM2WebDB.dmSetting.GetSettingIntValue("MASK_CHAR_NUMBER", 4);
            char[] entityChars = entity.ToCharArray();
            //For specific entity, we show the last N characters and mask the others
            int i = entityChars.Length - 1;
            int count = 0;
            // The scan starts one position before the last character. The last character itself is
            // never counted, but it stays unmasked. Tracing "ABC123": i runs 4, 3, 2, 1, counting
            // '2', '1', 'C', 'B', and stops at i = 1.
            while (i > 0 && count < number)
            {
                i--;
                if (Char.IsLetterOrDigit(entityChars[i]))
                {
                    count++;
                }
            }
            // Masks positions 0 through i, where i is where the backward scan stopped. For the
            // "ABC123" trace that is 'A' and 'B'. A two-character "AB" stops at i = 0 and becomes
            // "XB".
            for (int j = 0; j <= i; j++)
            {
                entityChars[j] = Char.IsLetterOrDigit(entityChars[j]) ? mask : entityChars[j];
            }
            return new string(entityChars);
        }

        /// <summary>
        /// Failures inside the try block do not throw. They come back as errorCode and errorMessage
        /// in the response and are also stored as the task's TaskResult. An invalid taskId is the
        /// one exception: it throws before the try block.
        /// </summary>
        public WebReportMsg.EDiscoveryDeleteItemResp DeleteByTaskId(string TaskId)
        {
            Dictionary<int, long> handlerWorkflow = new Dictionary<int, long>();

            int errCode = 0;
            string errMessage = string.Empty;

            WebReportMsg.EDiscoveryDeleteItemResp resp = new WebReportMsg.EDiscoveryDeleteItemResp()
            {
                errorCode = errCode
            };

            // A parse failure leaves taskId at 0. The check below then rejects it, along with
            // negative values.
            int.TryParse(TaskId, out int taskId);

            if (taskId <= 0)
            {
                throw new CreateTaskException(1001, string.Concat("Invalid taskId: [", TaskId, "]"));
            }

            try
            {
                logger.DebugLvl("CVWebSvc::DeleteByTaskId", 10, "Received Delete request for task [{0}]", TaskId);

                //Get Federated Search handler info
                var searchInfo = GetTaskFederatedSearch(taskId);
                string deleteNotes = string.Empty;
                // Looks the federated search up by the first tuple item, with 0 as the datasource
                // id. The entry must carry a non-null handler list, or the request fails with code
                // 1001.
                var feds = new sea.SearchHandler().getFederatedSearchInfos(
                                                                        CurrentLoggedInUser.userId,
                                                                        0,
                                                                        searchInfo.Item1,
                                                                        ref deleteNotes,
                                                                        false);
                if (feds == null || feds.federatedSearchInfos == null || feds.federatedSearchInfos.Count == 0 || feds.federatedSearchInfos[0].handlerInfos == null)
                {
                    throw new CreateTaskException(1001, string.Format("Invalid federated search : [{0}]", searchInfo.Item1));
                }

                var _props = GetPropertiesDictionary(CurrentLoggedInUser.userId, taskId);

                // Missing or unparsable DeleteFromBackup means false. bool.TryParse ignores case,
                // so "True" gives true.
                bool deleteFromBackup = _props.ContainsKey("DeleteFromBackup") && bool.TryParse(_props["DeleteFromBackup"], out bool __db) ? __db : false;

                // Each handler of the first federated search gets its own delete workflow request.
                // A nonzero errorCode throws out of the ForEach, so later handlers are skipped,
                // while handlers already sent keep their submitted jobs.
                feds.federatedSearchInfos[0].handlerInfos?.ForEach(h =>
                {

                    var request = new AppMsg.EDiscoveryActionReq()
                    {
                        handlerId = h.handlerId,
                        deleteFromBackup = deleteFromBackup,
                        operation = AppMsg.EDiscoveryOperation.eDelete
                    };

                    AppMsg.EDiscoveryActionResp _d = RunActionForTaskByWorkflow(request, searchInfo.Item3, taskId);
                    if (_d.errorCode != 0)
                    {
                        throw new CreateTaskException(_d.errorCode, _d.errorMsg);
                    }

                    // Dictionary.Add throws if a handler id repeats. The general catch reports
                    // that as error 1003.
                    handlerWorkflow.Add(h.handlerId, _d.jobId);
                });
            }
            catch (CreateTaskException cte)
            {
                logger.DebugLvl("CVWebSvc::DeleteByTaskId", 1, "Failed to delete item by taskId: [{0}]. Failure:[{1}] ", TaskId, cte.Message);
                logger.logException("CVWebSvc::DeleteByTaskId", cte);
                errCode = resp.errorCode = cte.errorCode;
                errMessage = resp.errorMessage = cte.errorMessage;
            }
            catch (Exception ex)
            {
                logger.logException("CVWebSvc::DeleteByTaskId", ex);
                errCode = resp.errorCode = 1003;
                errMessage = resp.errorMessage = ex.Message;
            }

            // Runs without being awaited. The response returns before TaskResult is written, and
            // exceptions inside this task never reach the caller. errCode and errMessage are final
            // by this point, so the stored result matches resp.
            System.Threading.Tasks.Task.Run(() =>
            {
                List<NameValuePair> _prop = new List<NameValuePair>() {
                                                        new NameValuePair() {
                                                            key = "TaskResult",
                                                            value = string.Format("ErrorCode: [{0}], ErrorMessage: [{1}]", errCode, errMessage)}
                                                        };
                UpdateTaskResultProperties(CurrentLoggedInUser.userId, taskId, _prop);
            });

            return resp;
        }

        /// <summary>
        /// Builds the task's search result list, creates a redaction object from it, runs the
        /// export and records the outcome. Exceptions are logged and rethrown, including
        /// FormatException from a non-numeric TaskId.
        /// </summary>
        public DM2ContentIndexingDataContract.DownloadResp ExportByTaskId(string TaskId)
        {
            int taskId;
            int errorCode;
            string errorMesssage;
            string functionName = "TaskManager:ExportByTaskId";

            DM2ContentIndexingDataContract.DownloadResp resp = null;
            try
            {
                taskId = int.Parse(TaskId);

                var vaultList = GetItemList(taskId);
                // Redaction is built from the same item list the export receives, and it is stored
                // on the instance before the export call.
                Redaction = new CvRedaction(CurrentLoggedInUser.userId, vaultList);
                logger.DebugLvl(functionName, 10, "Start processing export by task Id for task [{0}]", TaskId);
                resp = PerformEDiscoveryExport(vaultList, taskId, CurrentLoggedInUser.userGUID, CurrentLoggedInUser.userId );

                // Only the first entry of errList is used. If there is no list or it is empty, the
                // result is code 0 with an empty message.
                errorCode = (resp.errList?.Count > 0) ? resp.errList[0].errorCode : 0;
                errorMesssage = (resp.errList?.Count > 0) ? resp.errList[0].errLogMessage : string.Empty;

                // Unawaited, like the one in DeleteByTaskId. progress becomes eSubmitFailed only
                // when errorCode is above zero, so a negative or zero code is recorded as eDone.
                System.Threading.Tasks.Task.Run(() =>
                {
                    List<NameValuePair> _prop = new List<NameValuePair>() {
                                                        new NameValuePair() {
                                                            key = "TaskResult",
                                                            value = string.Format("ErrorCode: [{0}], ErrorMessage: [{1}]", errorCode, errorMesssage)},
                                                        new NameValuePair() {
                                                            key = "progress",
                                                            value = errorCode > 0 ? WebReportMsg.EDiscoveryTaskProgress.eSubmitFailed.ToString() : WebReportMsg.EDiscoveryTaskProgress.eDone.ToString()}
                                                        };
                    UpdateTaskResultProperties(CurrentLoggedInUser.userId, taskId, _prop);
                });
                logger.DebugLvl(functionName, 10, "Done processing export by task Id for task [{0}]", TaskId);

            }
            catch (CreateTaskException cte)
            {
                logger.DebugLvl(functionName, 1, "Failed to export item by taskId: [{0}]. Failure:[{1}] ", TaskId, cte.errorMessage);
                logger.logException(functionName, cte);
                throw cte;
            }
            catch (Exception ex)
            {
                logger.logException(functionName, ex);
                throw ex;
            }

            return resp;
        }

        /// <summary>
        /// Builds one JSON object per index item that has customProperties and posts the whole
        /// array to the datasource as the current user. Items without customProperties are left
        /// out. The datasource id is checked only after the JSON is built.
        /// </summary>
        private void PostJsonDataToUpdateTask(string strDatasourceId, AppMsg.CVCentralIndexItemReq request)
        {
            try
            {
                string jsonD = string.Empty;
                JArray jArray = new JArray();
                int datasourceId = 0;
                int.TryParse(strDatasourceId, out datasourceId);
                foreach (AppMsg.CVCentralIndexItem item in request.indexItems)
                {
                    if (item.customProperties != null)
                    {
                        JObject jObject = new JObject();
                        // Each object is keyed by the item's guid under contentid. Every non-blank
                        // name/value pair becomes a nested {"set": value} object. For example, a
                        // pair named P with value "v" on guid g gives
                        // {"contentid":"g","P":{"set":"v"}}.
                        jObject.Add(new JProperty("contentid", item.guid));
                        foreach (var nvitem in item.customProperties.nameValues)
                        {
                            if (!string.IsNullOrWhiteSpace(nvitem.name) && !string.IsNullOrWhiteSpace(nvitem.value))
                            {
                                // When FolderTaggingReset_b is "true" (any case), the pair itself
                                // is not written. Instead the thirteen ignore-from-deletion,
                                // folder-tag and mark-for-delete fields listed below are each
                                // given a null "set".
                                if (nvitem.name == "FolderTaggingReset_b" &&
                                    nvitem.value.Equals("true", StringComparison.OrdinalIgnoreCase))
                                {
                                    JObject jObject1 = new JObject();
                                    jObject1.Add(new JProperty("set", null));
                                    jObject.Add(new JProperty("IgnoreFromDeletion_bv", jObject1));
                                    jObject.Add(new JProperty("IgnoreFromDeletionCategory_sv", jObject1));
                                    jObject.Add(new JProperty("IgnoreFromDeletionTime_dt", jObject1));
                                    jObject.Add(new JProperty("IgnoreFromDeletionUserGuid_sv", jObject1));
                                    jObject.Add(new JProperty("IgnoreFromDeletionUserName_sv", jObject1));
                                    jObject.Add(new JProperty("FolderAccessTimeTTL_dt", jObject1));
                                    jObject.Add(new JProperty("TagFilesCount_i", jObject1));
                                    jObject.Add(new JProperty("TagFoldersCount_i", jObject1));
                                    jObject.Add(new JProperty("TagSize_l", jObject1));
                                    jObject.Add(new JProperty("MarkForDelete_bv", jObject1));
                                    jObject.Add(new JProperty("MarkForDeleteTime_dt", jObject1));
                                    jObject.Add(new JProperty("MarkForDeleteUserGuid_sv", jObject1));
                                    jObject.Add(new JProperty("MarkForDeleteUserName_sv", jObject1));
                                }
                                else
                                {
                                    JObject jObject1 = new JObject();
                                    jObject1.Add(new JProperty("set", nvitem.value));
                                    // JObject.Add throws on a repeated property name. A name given
                                    // twice, or given alongside a field added by the reset branch,
                                    // fails the whole update.
                                    jObject.Add(new JProperty(nvitem.name, jObject1));
                                }
                            }
                        }
                        jArray.Add(jObject);
                    }
                }

                jsonD = jArray.ToString();

                // A datasource id that fails to parse, or is 0 or less, ends in an exception
                // without posting anything.
                if (datasourceId > 0)
                {
                    this.logger.DebugLvl("CVWebSvc::PostJsonDataToUpdateTask", 4, "Updating task information[{0}] for datasourceid[{1}]", jsonD, datasourceId);
                    PostDataResp resp = new sea.PostDataHandler().PostJSONData(this.CurrentLoggedInUser.userId, datasourceId, jsonD, this.GetCommitParam());
                    // Any HTTP status other than 200 raises the response's error message as an
                    // exception.
                    if (resp.httpStatus == 200)
                    {
                        this.logger.DebugLvl("CVWebSvc::PostJsonDataToUpdateTask", 4, "Successfully updated datasourceid[{0}]", datasourceId);
                    }
                    else
                    {
                        throw new Exception(resp.error.errLogMessage);
                    }
                }
                else
                {
                    throw new Exception("Invalid datasource Id passed." + strDatasourceId);
                }
            }
            catch (Exception ex)
            {
                this.logger.logException("CVWebSvc::PostJsonDataToUpdateTask", ex);
                // Passes on only the message. The original exception type and inner detail are
                // logged above and not rethrown.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Does nothing unless AuditTrailDic already holds entries, so callers must fill it first.
        /// Each property not yet present is added as "Set to [value]", except those named password
        /// or Password. The owner's user name is then added and a Create audit is written.
        /// </summary>
        private void AuditTaskCreation(int userId, int taskId, string taskName, List<WebReportMsg.ProfileTaskProp> taskPropChange)
        {
            if (AuditTrailDic != null && AuditTrailDic.Count > 0)
            {
                List<string> nameList = null;

                taskPropChange.ForEach(t =>
                {
                    if (t.attrName == "EntityNameList")
                    {
                        // If several EntityNameList properties are present, the last one wins. Its
                        // comma-separated names, with empty pieces dropped, are used below.
                        nameList = t.attrVal.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    }

                    if (!AuditTrailDic.ContainsKey(t.attrName) && t.attrName != "password" && t.attrName != "Password")
                    {
                        AuditTrailDic.Add(t.attrName, string.Format("Set to [{0}]", t.attrVal));
                    }
                });

                // Removes any audit entries whose key matches a name from EntityNameList. This
                // includes entries placed in AuditTrailDic before this call.
                nameList?.ForEach(t =>
                {
                    if (AuditTrailDic.ContainsKey(t))
                    {
                        AuditTrailDic.Remove(t);
                    }
                });

                AuditTrailDic["taskOwner"] = string.Format("Set to [{0}]", dmSecurity.getUserNameFromUserId(userId));

                AuditEDiscovery(userId, 9515, taskId, taskName, EDiscoveryAudit.EDiscoveryOperationType.Create);
            }
        }

        /// <summary>
        /// Push audit message by compare properties dictionary
        /// </summary>
        /// <param name="key"></param>
        /// <param name="newVal"></param>
        private void AddOneAuditFromDic(string key, string newVal)
        {
            // The old value is read from _propDic. The entry is written with Dictionary.Add, so
            // the key must not already be in AuditTrailDic or Add throws.
            bool listType = key == "Reviewers" || key == "Approvers";
            if (!_propDic.ContainsKey(key))
            {
                // A new list-type key is recorded as "Set to " with no value. Other keys are
                // recorded as "Set to [newVal]".
                AuditTrailDic.Add(key, "Set to " + (listType ? string.Empty : "[" + newVal + "]"));
            }
            else
            {
                // Equal values add nothing. For list keys, the stored JSON is read as Investigator
                // objects and only the non-empty names are kept. The entry then holds just those
                // old names, and newVal is not appended.
                if (_propDic[key] != newVal)
                {
                    if (listType)
                    {
                        List<string> newNames = JsonConvert.DeserializeObject<List<Investigator>>(
                            _propDic[key]).Where(t => !string.IsNullOrEmpty(t.Name)).Select(c => c.Name).ToList();

                        AuditTrailDic.Add(key, "Set from [" + JsonConvert.SerializeObject(newNames) + "] to ");
                    }
                    else
                    {
                        AuditTrailDic.Add(key, "Set from [" + _propDic[key] + "] to [" + newVal + "])");
                    }
                }
            }
        }

        /// <summary>
        /// An empty or null request returns errorCode 1001 without posting. Posting errors are
        /// logged and rethrown, unlike UpdateTask, which turns them into code 1003.
        /// </summary>
        public ApiMsg.GenericResp UpdateDocuments(string datasourceId, AppMsg.CVCentralIndexItemReq request)
        {
            string functionName = "TaskManager:UpdateTask";
            ApiMsg.GenericResp info = new ApiMsg.GenericResp();
            try
            {
                if (request != null && request.indexItems != null && request.indexItems.Count > 0)
                {
                    PostJsonDataToUpdateTask(datasourceId, request);
                }
                else
                {
                    info.errorCode = 1001;
                    info.errorMessage = "Invalid input passed";
                }
            }
            catch (Exception ex)
            {
                this.logger.logException(functionName, ex);
                throw ex;
            }

            return info;
        }

        /// <summary>
        /// Builds a single JSON object from the pairs and posts it as the task owner. On success it
        /// audits the document review, recording both the current user and the owner.
        /// </summary>
        private void PostJsonDataToUpdateTask(string strTaskId, List<AppMsg.NameValueMap> list)
        {
            try
            {
                string jsonD = string.Empty;
                JObject jObject = new JObject();
                int datasourceId = 0;
                int nTaskId = 0;
                int.TryParse(strTaskId, out nTaskId);
                int taskOwnerId = 0;
                string docGuid = string.Empty;
                bool isConsentSet = false;
                foreach (var nvitem in list)
                {
                    // Both comparisons below are case-sensitive. The datasourceId pair only
                    // selects the target and is not written into the JSON.
                    if (string.Compare(nvitem.name, "datasourceId", false) == 0)
                    {
                        int.TryParse(nvitem.value, out datasourceId);
                    }
                    else if (string.Compare(nvitem.name, "contentid", false) == 0)
                    {
                        // A second contentid pair makes JObject.Add throw, because the property
                        // name is already present.
                        jObject.Add(new JProperty("contentid", nvitem.value));
                        docGuid = nvitem.value;
                    }
                    else if (!string.IsNullOrWhiteSpace(nvitem.name) && !string.IsNullOrWhiteSpace(nvitem.value))
                    {
                        JObject jObject1 = new JObject();
                        jObject1.Add(new JProperty("set", nvitem.value));
                        jObject.Add(new JProperty(nvitem.name, jObject1));
                        if (nvitem.name.Contains("ConsentFor"))
                        {
                            // A ConsentFor pair sets isConsentSet to its parsed value. A value
                            // that is not a boolean sets it to false and clears docGuid. A later
                            // contentid pair sets docGuid again. For example, ConsentForX=yes
                            // followed by contentid=d1 gives docGuid d1 and false.
                            docGuid = bool.TryParse(nvitem.value, out isConsentSet) ? docGuid : string.Empty;
                        }
                    }
                    else
                    {
                        // A pair with a blank name or value clears docGuid, but it adds nothing to
                        // the JSON.
                        docGuid = string.Empty;
                    }
                }

                JArray jArray1 = new JArray { jObject };

                jsonD = jArray1.ToString();

                // The owner is looked up even when the datasource id is invalid and the call is
                // about to throw.
                taskOwnerId = this.GetTaskOwnerId(nTaskId);

                if (datasourceId > 0)
                {
                    this.logger.DebugLvl("CVWebSvc::PostJsonDataToUpdateTask", 4, "Updating task information[{0}] for taskid[{1}] ownerid[{2}]", jsonD, strTaskId, taskOwnerId);
                    PostDataResp resp = new sea.PostDataHandler().PostJSONData(taskOwnerId, datasourceId, jsonD, this.GetCommitParam());
                    if (resp.httpStatus == 200)
                    {
                        this.logger.DebugLvl("CVWebSvc::PostJsonDataToUpdateTask", 4, "Successfully updated taskid[{0}]", strTaskId);
                        AuditDocumentReview(this.CurrentLoggedInUser.userId, taskOwnerId, nTaskId, datasourceId, docGuid, isConsentSet);
                    }
                    else
                    {
                        throw new Exception(resp.error.errLogMessage);
                    }
                }
                else
                {
                    throw new Exception("Invalid datasource Id passed." + datasourceId.ToString());
                }
            }
            catch (Exception ex)
            {
                this.logger.logException("CVWebSvc::PostJsonDataToUpdateTask", ex);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Passes non-empty requests to UpdateTaskDocumentDecision. Any exception becomes errorCode
        /// 1003 with the exception message, so callers check the response and do not get an
        /// exception.
        /// </summary>
        public ApiMsg.GenericResp UpdateTask(string strTaskId, AppMsg.NameValueMaps request)
        {
            string functionName = "TaskManager:UpdateTask";
            ApiMsg.GenericResp info = new ApiMsg.GenericResp();
            try
            {
                if (request != null && request.nameValues != null && request.nameValues.Count > 0)
                {
                    UpdateTaskDocumentDecision(strTaskId, request.nameValues);
                }
                else
                {
                    info.errorCode = 1001;
                    info.errorMessage = "Invalid input passed";
                }
            }
            catch (Exception ex)
            {
                this.logger.logException(functionName, ex);
                info.errorCode = 1003;
                info.errorMessage = ex.Message;
            }

            return info;
        }

        /// <summary>
        /// Resolves the task's federated search tuple and runs the search with all three of its
        /// items. ExportByTaskId uses the resulting list for both redaction and export.
        /// </summary>
        private DM2ContentIndexingDataContract.GResultItems GetItemList(int taskId)
        {
            Tuple<int, string, int> searchInfo = GetTaskFederatedSearch(taskId);
            return PerformSearch(CurrentLoggedInUser.userId, taskId, searchInfo.Item1, searchInfo.Item2, searchInfo.Item3);
        }
    }
}
