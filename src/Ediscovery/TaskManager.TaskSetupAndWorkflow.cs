using AppMsg;
using com.pelvevel.biz.sea;
using DM2WebLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WebReportMsg;

namespace com.pelvevel.biz.Ediscovery
{
    public partial class TaskManager
    {
        private int _entityTaskId;

        /// <summary>
        /// Entity names of a new task (comma list) give the EntityNameList property; returns
        /// (error code, message, audit text, properties to add).
        /// </summary>
        private Tuple<int, string, string, List<ProfileTaskProp>> LoadEntitiesAndColumnProp(string entitiesProp)
        {
            List<string> names = SplitEntityNames(entitiesProp);
            if (names.Count == 0)
            {
                return new Tuple<int, string, string, List<ProfileTaskProp>>((int)CVWebSvcErrors.ErrInvalid, "Entities list is empty", string.Empty, null);
            }

            string nameList = string.Join(",", names);
            List<ProfileTaskProp> props = new List<ProfileTaskProp>() { new ProfileTaskProp() { attrName = "EntityNameList", attrVal = nameList } };
            return new Tuple<int, string, string, List<ProfileTaskProp>>((int)CVWebSvcErrors.ErrNone, string.Empty, $"Set to [{nameList}]", props);
        }

        private void appendEntityInfo(Dictionary<string, string> propDic, int taskId)
        {
            _entityTaskId = taskId;
            string nameList;
            lock (_lockTaskProp)
            {
                nameList = string.Join(",", SplitEntityNames(propDic.ContainsKey("entities") ? propDic["entities"] : string.Empty));
                propDic["EntityNameList"] = nameList;
            }
            appendEntityInfo(nameList);
        }

        /// <summary>Each entity's stored values (the task property of its name, a list like the entities one) give dicOriginalEntity.</summary>
        private void appendEntityInfo(string entityNameList)
        {
            lock (_lockTaskProp)
            {
                foreach (string name in SplitEntityNames(entityNameList).Where(t => _propDic.ContainsKey(t)))
                {
                    dicOriginalEntity[name] = SplitEntityNames(_propDic[name]);
                }
            }
            AuditTrailDic["entities"] = $"Set to [{entityNameList}]";
        }

        private CommcellProfileReq initTaskRequest(Dictionary<string, string> propDic)
        {
            List<ProfileTaskProp> taskProps;
            lock (_lockTaskProp)
            {
                taskProps = propDic.Select(t => new ProfileTaskProp() { attrName = t.Key, attrVal = t.Value }).ToList();
            }
            return new CommcellProfileReq()
            {
                entity = ProfileEntity.TASK,
                tasks = new List<CommcellProfileTask>()
                {
                    new CommcellProfileTask()
                    {
                        taskInfo = new ProfileTaskInfo() { taskId = _entityTaskId, taskType = ProfileTaskType.EDiscoveryTask },
                        taskProps = taskProps
                    }
                }
            };
        }

        private static List<string> SplitEntityNames(string entities)
        {
            return (entities ?? string.Empty).Trim('[', ']').Split(',').Select(t => t.Trim().Trim('"').Trim()).Where(t => t.Length > 0).Distinct().ToList();
        }

        /// <summary>Keeps an owner's user id as a task property so notices can reach the owner.</summary>
        private void SaveTaskNoticeUserIdPair(string userName, int userId)
        {
            List<ProfileTaskProp> props = _actTaskReq.taskReq.tasks[0].taskProps;
            string key = $"NoticeUserId_{userName}";
            props.RemoveAll(t => t.attrName == key);
            props.Add(new ProfileTaskProp() { attrName = key, attrVal = userId.ToString() });
        }

        /// <summary>Time range "after,before" (one line each also accepted) of an archive trigger.</summary>
        private Tuple<string, string> GetTriggeringSettingsWithMessageEnter(string timeRange)
        {
            string[] parts = timeRange.Split(new[] { ',', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim()).ToArray();
            return new Tuple<string, string>(parts.Length > 0 ? parts[0] : string.Empty, parts.Length > 1 ? parts[1] : string.Empty);
        }

        /// <summary>Value of the operation a workflow variant (e.g. DELETE_PingBack) stands for.</summary>
        private static int GetOpEnumValue(string operation)
        {
            EDiscoveryOperation op;
            string baseOp = operation;
            while (!Enum.TryParse(baseOp, true, out op))
            {
                int cut = baseOp.LastIndexOf('_');
                if (cut <= 0)
                {
                    return 0;
                }
                baseOp = baseOp.Substring(0, cut);
            }
            return (int)op;
        }

        /// <summary>Audits a folder action under the user's name; failures are logged only.</summary>
        private void AppInfoTrailEntry(EvDebugDM2Wrapper log, EDiscoveryAuditTrailAction action, bool succeeded, string auditInfo, EDiscoveryOperation? operation)
        {
            try
            {
                log.DebugLvl("TaskManager:AppInfoTrailEntry", 10, $"[{action}] operation [{operation}] succeeded [{succeeded}]: {auditInfo}");
                new FolderTaggingContext() { taskManager = this, function = "TaskManager:AppInfoTrailEntry" }.AuditAction(CurrentLoggedInUser.userId, operation ?? actionRequest.operation, $"{(succeeded ? "Succeeded" : "Failed")}: {auditInfo}");
            }
            catch (Exception ex)
            {
                log.logException("TaskManager:AppInfoTrailEntry", ex);
            }
        }

        /// <summary>Writes the index fields of the action (indexUpdate: JSON list of name/value) to the files it runs on, per datasource.</summary>
        private void NcscUpdate(int dsType, EDiscoveryOperation operation, List<WorkflowFile> files, string indexUpdate)
        {
            string function = "TaskManager:NcscUpdate";
            List<IndexConfig> fields = string.IsNullOrEmpty(indexUpdate) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<List<IndexConfig>>(indexUpdate);
            if (!(fields?.Count > 0) || !(files?.Count > 0))
            {
                return;
            }

            logger.DebugLvl(function, 10, $"Updating [{files.Count}] files of dsType [{dsType}] for operation [{operation}]");
            foreach (IGrouping<string, WorkflowFile> ds in files.GroupBy(f => f.DatasourceId))
            {
                CVCentralIndexItemReq itemReq = new CVCentralIndexItemReq()
                {
                    indexItems = ds.Select(f => new CVCentralIndexItem()
                    {
                        guid = f.DocumentId,
                        customProperties = new NameValueMaps() { nameValues = fields.Select(i => new NameValueMap() { name = i.Name, value = i.Value }).ToList() }
                    }).ToList()
                };
                ApiMsg.GenericResp resp = UpdateDocuments(ds.Key, itemReq);
                if (resp?.errorCode != 0)
                {
                    logger.DebugLvl(function, 2, $"Index update of datasource [{ds.Key}] failed: [{resp?.errorMessage}]");
                }
            }
        }

        /// <summary>
        /// The bulk submit's names for SubmitWorkFlow (generic only to stand beside the one of the same parameter types):
        /// the root workflow is the bulk one, run at runAtClient as an execution, tracked by the action task made first (its bulk
        /// branch reads the search params only this path sets; GetBulkJobOperationStatus reads its dsid and WorkflowId). userId,
        /// exeProfileId and clientHostName have no counterpart there (the logged-in user, no profile, no host).
        /// </summary>
        private AppMsg.EDiscoveryActionResp SubmitWorkFlow<T>(T actionRequest, int userId, bool isExecutionWorkflow, int runAtClient, bool isRootWorkflow,
            int exeProfileId, string indexUpdateJson, string clientHostName) where T : AppMsg.EDiscoveryActionReq
        {
            return SubmitWorkFlow(actionRequest, runAtClient, isExecutionWorkflow, 0, isRootWorkflow, 0, indexUpdateJson);
        }
    }
}
