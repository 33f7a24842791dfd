/*
 * Helper types nested in TaskManager build the XML input for a workflow, group folder tagging
 * updates by datasource and write audit records, collect data processor names and properties, and
 * turn search parameters into lists of filter queries. Each context class holds a TaskManager
 * reference and a function name, so its methods can call that instance and log under the caller's
 * name. The file also declares the task enums, and a handler that sends delete and export actions
 * for one datasource type to event subscribers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Xml;
using System.IO;
using System.IO.Compression;

using DM2ContentIndexingMsg;
using DM2WebLib;
using CVInfoRetrievalServiceCore = com.pelvevel.biz.infoRetrievalServiceCore;
using DM2Audit = com.pelvevel.biz.DM2Audit;
using com.pelvevel.biz.sea;

using au.org.everyday.logger;
using System.ServiceModel;
using ExternalSolutionServiceClient = com.pelvevel.biz.ExternalSolutionService;
using ESSDataContract = com.pelvevel.biz.ExternalSolutionService.datacontract;
using DMSubclientManagement;
using OperationType = CommonMsg.OperationType;



namespace com.pelvevel.biz.Ediscovery
{
    public partial class TaskManager
    {
        #region Inner classes

        /// <summary>
        /// Per-request values for BuildWorkflowInput, which takes them by ref. isBulkOperation
        /// picks between the search-based inputs and the file and client inputs.
        /// </summary>
        private struct WorkflowInputContext
        {
            public bool isBulkOperation;
            public AppMsg.EDiscoveryActionReq req;
            public string files;
            public int executedClientId;
            public TaskManager taskManager;
            public int dsType;
            public string indexUpdate;
            public int originalTaskId;
            public string function;
        }

        /// <summary>
        /// Holds the inputs that are built up before the XML is made. ApprovalList must be non-null
        /// before BuildWorkflowInput runs, because ForEach is called on it directly.
        /// </summary>
        private class WorkflowInputBuilder
        {
            public string userList;
            public string opType;
            public List<string> ApprovalList;
            public string encryptedPassword;

            /// <summary>
            /// Each user gets a trailing space. Starting from null, AppendUser("a") then
            /// AppendUser("b") gives "a b ", because C# concatenation treats null as empty.
            /// </summary>
            internal void AppendUser(string t)
            {
                this.userList = this.userList + t + " ";
            }

            /// <summary>
            /// Builds an &lt;inputs&gt; root and appends one child element per input in a fixed
            /// order, then returns the whole document as an XML string. Repeated inputs, such as
            /// second approvals, become repeated sibling elements with the same name.
            /// </summary>
            internal string BuildWorkflowInput(ref TaskManager.WorkflowInputContext context)
            {
                TaskManager.WorkflowInputDocument input = new TaskManager.WorkflowInputDocument();
                input.doc = new XmlDocument();
                input.inputNode = input.doc.CreateElement(WorkflowInput.inputs.ToString());
                input.doc.AppendChild(input.inputNode);
                input.AddInput(WorkflowInput.INP_OPERATION, this.opType);
                // A bulk request sends the handler id as the search keyword. Otherwise the
                // selected files come from context.files when that is non-empty, and from
                // req.files when it is not.
                input.AddInput(context.isBulkOperation ? WorkflowInput.INP_SEARCH_KEYWORD : WorkflowInput.INP_SELECTED_FILES, context.isBulkOperation ? String.Format("{0}", context.req.handlerId) : !string.IsNullOrEmpty(context.files) ? context.files : context.req.files);
                input.AddInput(WorkflowInput.INP_DEST_LOC, context.req.newDestination);
                input.AddInput(WorkflowInput.INP_DEST_USER, context.req.username);
                input.AddInput(WorkflowInput.INP_STORAGE_POLICY, context.req.storagePolicy);
                input.AddInput(WorkflowInput.INP_SUB_CLIENT_NAME, context.req.subClientName);
                input.AddInput(WorkflowInput.INP_APP_NAME, "Windows File System");
                input.AddInput(WorkflowInput.INP_PROXY_CLIENT, context.req.proxyClient);
                // bool.ToString gives "True" or "False", so ToLower produces "true" or "false".
                input.AddInput(WorkflowInput.INP_WAIT_FOR_JOBS, context.req.waitUntilComplete.ToString().ToLower());
                input.AddInput(WorkflowInput.INP_DELETE_FILES_POST_BACKUP, context.req.deleteFilePostBackup.ToString().ToLower());
                // Adds one second-approval element per entry, in list order. An empty list adds
                // none.
                this.ApprovalList.ForEach(new Action<string>(input.AddSecondApproval));
                // A bulk request passes the search request. Otherwise it passes the executed
                // client id as a decimal string.
                input.AddInput(context.isBulkOperation ? WorkflowInput.INP_SEARCH_REQUEST : WorkflowInput.INP_CLIENT_ID, context.isBulkOperation ? context.req.searchRequest : String.Format("{0}", context.executedClientId));
                // The index config depends on the operation: REPLACE_BROKEN_ACL gets the risk
                // JSON, UPDATE_EXPIRY gets the expire-date JSON built with 0, and every other
                // operation gets context.indexUpdate as given.
                input.AddInput(WorkflowInput.INP_INDEX_CONFIG, context.req.operation == AppMsg.EDiscoveryOperation.REPLACE_BROKEN_ACL ? context.taskManager.BuildRiskJsonString(context.req.ignoreAllRisks, context.dsType, context.req.ignoreRiskTypeList) : context.req.operation == AppMsg.EDiscoveryOperation.UPDATE_EXPIRY ? context.taskManager.BuildExpireDateJsonString(0) : context.indexUpdate);
                // The three retention inputs carry request values only for UPDATE_EXPIRY, and "0"
                // otherwise. For example, UPDATE_EXPIRY with 1 year, 6 months and 0 days sends
                // "1", "6" and "0".
                input.AddInput(WorkflowInput.INP_RETENTION_YEARS, context.req.operation == AppMsg.EDiscoveryOperation.UPDATE_EXPIRY ? String.Format("{0}", context.req.numOfYearsRemain) : "0");
                input.AddInput(WorkflowInput.INP_RETENTION_MONTHS, context.req.operation == AppMsg.EDiscoveryOperation.UPDATE_EXPIRY ? String.Format("{0}", context.req.numOfMonthsRemain) : "0");
                input.AddInput(WorkflowInput.INP_RETENTION_DAYS, context.req.operation == AppMsg.EDiscoveryOperation.UPDATE_EXPIRY ? String.Format("{0}", context.req.numOfDaysRemain) : "0");
                input.AddInput(WorkflowInput.INP_USERLIST, this.userList);
                input.AddInput(WorkflowInput.INP_DELETE_FROM_BACKUP, context.req.deleteFromBackup.ToString().ToLower());
                // The task id element is written only for a positive originalTaskId. Zero or a
                // negative value leaves it out.
                if (context.originalTaskId > 0)
                {
                    input.AddInput(WorkflowInput.INP_TASK_ID, context.originalTaskId.ToString());
                }
                // The XML is logged before the password element is appended, so the logged text
                // holds no password. The password line must stay after this log call.
                if (context.taskManager.logger.GetLogLevel() == DM2WebLib.EvDebugDM2Wrapper.EV_LEVEL_DEBUG)
                    context.taskManager.logger.DebugLvl(context.function, DM2WebLib.EvDebugDM2Wrapper.EV_LEVEL_DEBUG, "Input to workflow (Password removed): [" + input.doc.OuterXml + "]");
                input.AddInput(WorkflowInput.INP_DEST_PASSWORD, this.encryptedPassword);
                return input.doc.OuterXml;
            }
        }

        /// <summary>
        /// A thin wrapper over an XmlDocument. doc and inputNode must both be set, with inputNode
        /// attached to doc, before AddInput is called.
        /// </summary>
        private class WorkflowInputDocument
        {
            public XmlDocument doc;
            public XmlElement inputNode;

            internal void AddSecondApproval(string t)
            {
                this.AddInput(WorkflowInput.INP_SECOND_APPROVAL, t);
            }

            /// <summary>
            /// The element name is the enum member name from ToString. Each call appends a new
            /// element under inputNode with the text as its only child, and never replaces an
            /// existing one.
            /// </summary>
            internal void AddInput(WorkflowInput nodename, string text)
            {
                XmlElement node = this.doc.CreateElement(nodename.ToString());
                this.inputNode.AppendChild(node);
                node.AppendChild(this.doc.CreateTextNode(text));
            }
        }

        /// <summary>
        /// Shared state for folder tagging. AddTaggingItem groups index items by datasource id in
        /// dic. UpdateDatasourceItems then sends each group and merges the result into resp. The
        /// audit methods record the action.
        /// </summary>
        private class FolderTaggingContext
        {
            public TaskManager taskManager;

            public string function;

            /// <summary>
            /// Maps a datasource id to the index items that will be sent to that datasource in one
            /// update.
            /// </summary>
            public ConcurrentDictionary<string, List<AppMsg.CVCentralIndexItem>> dic;

            /// <summary>
            /// The response that is returned for the whole action. Its error fields collect the
            /// results from every datasource update.
            /// </summary>
            public AppMsg.EDiscoveryActionResp resp;

            public string auditStr;

            /// <summary>
            /// Builds the custom name/value properties from the current operation and the file's
            /// category and access-time tags, and wraps them in an index item keyed by the file's
            /// document id.
            /// </summary>
            internal void AddTaggingItem(WorkflowFile f)
            {
                this.taskManager.logger.DebugLvl(this.function, DM2WebLib.EvDebugDM2Wrapper.EV_LEVEL_DEBUG, String.Format("Processing tagging folder [{0}] , datasource: [{1}], applicationid: [{2}], clientid: [{3}]", f.FilePath, f.DatasourceId, f.SubClientId, f.ClientId));
                List<AppMsg.NameValueMap> nameValues = this.taskManager.BuildIndexUpdateQuery(this.taskManager.actionRequest.operation, f.CategoryTag, f.FolderAccessTimeTtlDtTag);
                AppMsg.CVCentralIndexItem indexItem = new AppMsg.CVCentralIndexItem
                {
                    guid = f.DocumentId,
                    customProperties = new AppMsg.NameValueMaps
                    {
                        nameValues = nameValues
                    }
                };
                // TryAdd does nothing if the key is already present, so all items for one
                // datasource end up in a single list.
                if (!this.dic.ContainsKey(f.DatasourceId))
                {
                    this.dic.TryAdd(f.DatasourceId, new List<AppMsg.CVCentralIndexItem>());
                }
                this.dic[f.DatasourceId].Add(indexItem);
            }

            /// <summary>
            /// Sends the items of one datasource to UpdateDocuments as a copied list. A non-zero
            /// error code from the update replaces the current code, while a zero keeps the earlier
            /// one. For example, results of 5 then 0 leave 5. Error messages are concatenated with
            /// no separator.
            /// </summary>
            internal void UpdateDatasourceItems(KeyValuePair<string, List<AppMsg.CVCentralIndexItem>> p)
            {
                AppMsg.CVCentralIndexItemReq itemReq = new AppMsg.CVCentralIndexItemReq
                {
                    indexItems = p.Value.ToList<AppMsg.CVCentralIndexItem>()
                };
                ApiMsg.GenericResp updateResp = this.taskManager.UpdateDocuments(p.Key, itemReq);
                // The response fields are changed only while holding the TaskManager's
                // lockFolderTagging, so callers that share that lock update them one at a time.
                lock (this.taskManager.lockFolderTagging)
                {
                    this.resp.errorCode = ((updateResp.errorCode != 0) ? updateResp.errorCode : this.resp.errorCode);
                    this.resp.errorMsg += updateResp.errorMessage;
                }
            }

            /// <summary>
            /// Audits the current operation for the logged-in user, using the text collected in
            /// auditStr.
            /// </summary>
            internal void AuditCurrentAction()
            {
                this.AuditAction(this.taskManager.CurrentLoggedInUser.userId, this.taskManager.actionRequest.operation, this.auditStr);
            }

            /// <summary>
            /// Saves a temporary AUDIT_EDISCOVERY task and uses its id to write an audit entry with
            /// two parameters: the action name and auditInfo. It then deletes that task. Any
            /// exception is logged and not rethrown, so auditing never fails the caller.
            /// </summary>
            internal void AuditAction(int userId, AppMsg.EDiscoveryOperation op, string auditInfo)
            {
                try
                {
                    this.taskManager.logger.DebugLvl(this.function, DM2WebLib.EvDebugDM2Wrapper.EV_LEVEL_DEBUG, "Generating a request to audit info");
                    string actionName = string.Empty;
                    // Only five operations are mapped to a name. Any other operation keeps an
                    // empty name in both the summary and the audit parameter.
                    switch (op)
                    {
                        case AppMsg.EDiscoveryOperation.MARK_FOR_DELETION:
                            actionName = "Mark For Delete";
                            break;
                        case AppMsg.EDiscoveryOperation.ADD_TO_EXCEPTION_LIST:
                            actionName = "Add To Exception List";
                            break;
                        case AppMsg.EDiscoveryOperation.REMOVE_FROM_EXCEPTION_LIST:
                            actionName = "Remove From Exception List";
                            break;
                        case AppMsg.EDiscoveryOperation.IGNORE_BROKEN_ACL:
                            actionName = "Ignore broken permissions";
                            break;
                        case AppMsg.EDiscoveryOperation.RESET_IGNORE_BROKEN_ACL:
                            actionName = "Reset Ignore broken permissions";
                            break;
                    }
                    WebReportMsg.CommcellProfileReq profileReq = new WebReportMsg.CommcellProfileReq
                    {
                        entity = WebReportMsg.ProfileEntity.TASK,
                        operation = OperationType.UPDATE,
                        tasks = new List<WebReportMsg.CommcellProfileTask>
                        {
                            new WebReportMsg.CommcellProfileTask
                            {
                                // The summary joins the action name, the user id and the current
                                // Unix time, for example "Action_Mark For Delete_12_" followed by
                                // the time.
                                taskInfo = new WebReportMsg.ProfileTaskInfo
                                {
                                    summary = String.Format("Action_{0}_{1}_{2}", actionName, userId, DM2WebLib.Utilities.DateTimeToUnixTime(DateTime.Now)),
                                    taskType = WebReportMsg.ProfileTaskType.AUDIT_EDISCOVERY
                                },
                                taskProps = new List<WebReportMsg.ProfileTaskProp>
                                {
                                    new WebReportMsg.ProfileTaskProp
                                    {
                                        attrName = "type",
                                        attrVal = "action"
                                    }
                                }
                            }
                        }
                    };
                    WebReportMsg.CommcellProfileResp profileResp = this.taskManager.SaveTaskToDatabase(userId, profileReq, TaskManager.GdprRequestType.Create, false);
                    // The task id falls back to 0 when the response is null, has no tasks, or its
                    // first task has no taskInfo. A null count compares as false.
                    int taskId = (profileResp?.tasks?.Count > 0) ? profileResp.tasks[0].taskInfo?.taskId ?? 0 : 0;
                    this.taskManager.logger.DebugLvl(this.function, DM2WebLib.EvDebugDM2Wrapper.EV_LEVEL_DEBUG, String.Format("Generated task Id for Audit: {0}", taskId));
                    // The audit is written only when a real task id came back. Otherwise only the
                    // debug line above records the attempt.
                    if (taskId > 0)
                    {
                        List<DM2ContentIndexingMsg.AuditParamDetails> auditParams = new List<DM2ContentIndexingMsg.AuditParamDetails>
                        {
                            new DM2ContentIndexingMsg.AuditParamDetails
                            {
                                paramMsgId = 1613,
                                paramDatas = new List<string>
                                {
                                    actionName
                                }
                            },
                            new DM2ContentIndexingMsg.AuditParamDetails
                            {
                                paramMsgId = 1614,
                                paramDatas = new List<string>
                                {
                                    auditInfo
                                }
                            }
                        };
                        DM2Audit.EDiscoveryAudit.EDiscoveryOperationType auditOp = DM2Audit.EDiscoveryAudit.EDiscoveryOperationType.Update;
                        new DM2Audit.EDiscoveryAudit().Audit(userId, auditParams, (int)WebReportMsg.ProfileTaskType.AUDIT_EDISCOVERY, taskId, auditOp);
                        // The temporary task is removed after auditing. A failure to remove it is
                        // only logged.
                        DM2WebDataContract.dmErrorDetails errorDetails = new DM2WebDB.WebReports.dmReportHandler().DeleteEDiscoveryTask(userId, taskId);
                        if (errorDetails.errorCode != 0)
                        {
                            this.taskManager.logger.DebugLvl(this.function, DM2WebLib.EvDebugDM2Wrapper.EV_LEVEL_ERROR, String.Format("Unable to remove audit request: [{0}]", taskId));
                        }
                    }
                }
                catch (TaskManager.CreateTaskException ex)
                {
                    // CreateTaskException has its error code and message logged before the
                    // exception itself. Any other exception is only logged.
                    this.taskManager.logger.DebugLvl(this.function, DM2WebLib.EvDebugDM2Wrapper.EV_LEVEL_ERROR, String.Format("Failed to build task creation request for the action. ErrorCode [{0}], Message: [{1}]", ex.errorCode, ex.errorMessage));
                    this.taskManager.logger.logException(this.function, ex);
                }
                catch (Exception e)
                {
                    this.taskManager.logger.logException(this.function, e);
                }
            }
        }

        /// <summary>
        /// Item2 holds the distinct data processor names. Item1 is not touched by these methods.
        /// </summary>
        private class DataProcessorContext
        {
            public Tuple<List<string>, HashSet<string>> dataProcessorsTuple;

            public TaskManager taskManager;

            public string function;

            /// <summary>
            /// Adds a name to the set only if it is not already there, so duplicates are ignored.
            /// </summary>
            internal void AddDataProcessor(string t)
            {
                if (!this.dataProcessorsTuple.Item2.Contains(t))
                {
                    this.dataProcessorsTuple.Item2.Add(t);
                }
            }

            /// <summary>
            /// The property dictionary always takes the newest value, but the audit trail keeps the
            /// first value seen for each key. For example, setting "x" to "1" and then "2" leaves
            /// _propDic["x"] as "2" and AuditTrailDic["x"] as "1".
            /// </summary>
            internal void SetProperty(string key, string value)
            {
                this.taskManager._propDic[key] = value;
                this.taskManager.logger.DebugLvl(this.function, DM2WebLib.EvDebugDM2Wrapper.EV_LEVEL_DEBUG, key + " is set to " + value);
                if (!this.taskManager.AuditTrailDic.ContainsKey(key))
                {
                    this.taskManager.AuditTrailDic[key] = value;
                }
            }
        }

        private class FilterQueryContext
        {
            public TaskManager taskManager;

            public string function;

            /// <summary>
            /// Keeps only the "q" and "fq" entries that have at least one value, and adds their
            /// cleaned filters. Null parameters are logged and give an empty list. Non-null
            /// parameters with no usable q or fq also give an empty list, but without the log line.
            /// </summary>
            internal List<string> GetFilterQueries(Dictionary<string, List<string>> parameters)
            {
                List<string> queries = new List<string>();
                Dictionary<string, List<string>> filterParams = (parameters != null) ? (from param in parameters
                                                                                  where (param.Key == "q" || param.Key == "fq") && param.Value?.Count > 0
                                                                                  select param).ToDictionary((KeyValuePair<string, List<string>> k) => k.Key, (KeyValuePair<string, List<string>> k) => k.Value) : null;
                if (filterParams != null)
                {
                    foreach (KeyValuePair<string, List<string>> keyValuePair in filterParams)
                    {
                        queries.AddRange(this.GetFilters(keyValuePair.Key, keyValuePair.Value));
                    }
                }
                else
                {
                    this.taskManager.logger.DebugLvl(this.function, 2, "Empty filter list received");
                }
                return queries;
            }

            /// <summary>
            /// Parses each raw parameter string into retList through a RawParamContext. A null or
            /// empty list is logged and gives an empty result.
            /// </summary>
            internal List<string> ParseRawParams(List<string> rawParams)
            {
                TaskManager.RawParamContext paramContext = new TaskManager.RawParamContext();
                paramContext.filterContext = this;
                paramContext.retList = new List<string>();
                if (rawParams?.Count > 0)
                {
                    rawParams.ForEach(new Action<string>(paramContext.ParseRawParam));
                }
                else
                {
                    this.taskManager.logger.DebugLvl(this.function, 2, "Empty raw params");
                }
                return paramContext.retList;
            }

            /// <summary>
            /// Empty, whitespace and match-all "*:*" filters are removed from the passed list
            /// itself, so the caller's list is changed. "fq" values go through RemoveLocalParams; "q" values are
            /// returned as given.
            /// </summary>
            internal List<string> GetFilters(string key, List<string> filters)
            {
                List<string> retList = new List<string>();
                filters?.RemoveAll(new Predicate<string>(this.IsEmptyFilter));
                if (filters?.Count > 0)
                {
                    if (key == "fq")
                    {
                        filters.ForEach(delegate(string v)
                        {
                            retList.Add(TaskManager.RemoveLocalParams(v));
                            return;
                        });
                    }
                    else
                    {
                        retList.AddRange(filters);
                    }
                }
                else
                {
                    this.taskManager.logger.DebugLvl(this.function, 2, "Found no valid filter");
                }
                return retList;
            }

            /// <summary>
            /// A filter counts as empty if it is null, whitespace, or equal to "*:*" once
            /// RemoveWhiteSpace has run on it.
            /// </summary>
            internal bool IsEmptyFilter(string s)
            {
                return string.IsNullOrWhiteSpace(s) || this.taskManager.RemoveWhiteSpace(s) == "*:*";
            }
        }

        /// <summary>
        /// Pulls q and fq values out of strings in the form name=value joined by '&amp;', adding
        /// them to retList.
        /// </summary>
        private class RawParamContext
        {
            public List<string> retList;

            public TaskManager.FilterQueryContext filterContext;

            /// <summary>
            /// Caches the delegate for AddParam so that it is created once and reused on later
            /// calls.
            /// </summary>
            public Action<string> addParamAction;

            /// <summary>
            /// Splits on '&amp;' and keeps the non-blank pieces that contain '='. For example,
            /// "q=a&amp;&amp;fq=b&amp;rows=10" yields "q=a", "fq=b" and "rows=10", and AddParam
            /// then ignores rows.
            /// </summary>
            internal void ParseRawParam(string r)
            {
                IEnumerable<string> pairs = from pair in r.Split('&', StringSplitOptions.None)
                                            where !string.IsNullOrWhiteSpace(pair) && pair.Contains('=')
                                            select pair;
                if (pairs == null)
                {
                    return;
                }
                pairs.ToList<string>()?.ForEach(this.addParamAction ?? (this.addParamAction = new Action<string>(this.AddParam)));
            }

            /// <summary>
            /// Splits at the first '=', so "fq=a=b" gives the name "fq" and the value "a=b". Values
            /// equal to "*:*" once RemoveWhiteSpace has run are dropped. fq values pass through
            /// RemoveLocalParams, q values are kept as given, and any other name is ignored. Values
            /// are not URL-decoded.
            /// </summary>
            internal void AddParam(string u)
            {
                int index = u.IndexOf('=');
                string name = u.Substring(0, index);
                string value = u.Substring(index + 1, u.Length - name.Length - 1);
                if (this.filterContext.taskManager.RemoveWhiteSpace(value) != "*:*")
                {
                    if (name == "fq")
                    {
                        this.retList.Add(TaskManager.RemoveLocalParams(value));
                        return;
                    }
                    if (name == "q")
                    {
                        this.retList.Add(value);
                    }
                }
            }
        }

        /// <summary>
        /// retList must be set before AddFilter is used. Each added filter passes through
        /// RemoveLocalParams first.
        /// </summary>
        private class FilterListContext
        {
            public List<string> retList;

            internal void AddFilter(string v)
            {
                this.retList.Add(TaskManager.RemoveLocalParams(v));
            }
        }
        #endregion



        #region Enums

        /// <summary>
        /// The members number from 1 to 5 in order. AuditAction saves its temporary task with
        /// Create.
        /// </summary>
        public enum GdprRequestType
        {
            Create = 1,
            Configure,
            Update,
            Delete,
            CreateAndConfigure
        }

        /// <summary>
        /// View is 1 by implicit numbering. Every non-zero member is a distinct single bit: 1, 2, 4
        /// and 8 for the actions, and 16 to 128 for the checked markers, so the values can be
        /// combined without overlap.
        /// </summary>
        public enum TaskPermissionCacheValue
        {
            None = 0,
            View,
            Edit = 2,
            Create = 4,
            Delete = 8,
            DeleteChecked = 128,
            EditChecked = 64,
            CreateChecked = 32,
            ViewChecked = 16
        }

        /// <summary>
        /// List is 1 and Detail is 2.
        /// </summary>
        public enum TaskViewType
        {
            List = 1,
            Detail
        }
        #endregion
    }

    /// <summary>
    /// The base handler rejects delete and export with NotSupportedException. Only the subclass
    /// chosen by GetDataSourceActionHandler performs them, by raising events whose subscribers do
    /// the work and fill the returned lists.
    /// </summary>
    internal class DataSourceActionHandler
    {
        protected EvDebugDM2Wrapper _logger;

        public EvDebugDM2Wrapper logger
        {
            get
            {

                // The logger is fetched on first use and reused after that.
                if (_logger == null)
                {
                    _logger = DM2WebLib.Utils.LogUtil.getLogger();
                }
                return _logger;
            }
        }

        /// <summary>
        /// Subscribers receive the files to delete and put their result in the event args' RetList.
        /// </summary>
        public event DeleteOneDriveFilesEventHandler DeleteOneDriveFiles;
        
        virtual public List<WorkflowFile> PerformDeleteAction(List<WorkflowFile> files)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Type 27 gets the OneDrive handler. Every other value gets the base handler, whose delete
        /// and export throw.
        /// </summary>
        public static DataSourceActionHandler GetDataSourceActionHandler(int dstype)
        {
            DataSourceActionHandler handler = null;
            if (dstype == 27)
            {
                handler = new OneDriveDataSourceActionHandler();
            }
            else
            {
                handler = new DataSourceActionHandler();
            }
            return handler;
        }

        virtual public List<string> PerformExportAction(List<DM2ContentIndexingDataContract.GResultItem> files, string path)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Raises DeleteOneDriveFiles with the files. With no subscriber the event is skipped, and
        /// RetList is returned as the args object holds it.
        /// </summary>
        public virtual List<WorkflowFile> OnOneDriveDeleteEvent(List<WorkflowFile> files)
        {            
            DeleteOneDriveFilesEventArgs eventObj = new DeleteOneDriveFilesEventArgs(files);
            DeleteOneDriveFiles?.Invoke(this, eventObj);
            return eventObj.RetList;
        }
    }

    internal class OneDriveDataSourceActionHandler : DataSourceActionHandler
    {
        public event ExportOneDriveFilesEventHandler ExportOneDriveFiles;

        /// <summary>
        /// The file count is logged before the try block, so only exceptions raised while the event
        /// runs are caught. In that case the empty list is returned.
        /// </summary>
        public override List<WorkflowFile> PerformDeleteAction(List<WorkflowFile> files)
        {
            var function = "OneDriveDataSourceActionHandler:PerformDeleteAction";
            List<WorkflowFile> resp = new List<WorkflowFile>();
            logger.DebugLvl(function, DM2WebLib.EvDebugDM2Wrapper.EV_LEVEL_DEBUG, String.Format("Performing Delete action for [{0}] files from one drive", files.Count));
            try
            {
                resp = OnOneDriveDeleteEvent(files);
            }
            catch(Exception)
            {
                logger.DebugLvl(function, DM2WebLib.EvDebugDM2Wrapper.EV_LEVEL_ERROR, "Exception performing Delete action for files from one drive");
            }
            return resp;
        }

        /// <summary>
        /// Passes the files and target path to ExportOneDriveFiles subscribers and returns their
        /// DownloadRetList. If a subscriber throws, the error is logged and an empty list is
        /// returned.
        /// </summary>
        public override List<string> PerformExportAction(List<DM2ContentIndexingDataContract.GResultItem> files, string path)
        {
            var function = "OneDriveDataSourceActionHandler:PerformExportAction";
            List<string> resp = new List<string>();
            logger.DebugLvl(function, DM2WebLib.EvDebugDM2Wrapper.EV_LEVEL_DEBUG, String.Format("Performing Export action for [{0}] files from one drive", files.Count));
            try
            {
                ExportOneDriveFilesEventArgs eventObj = new ExportOneDriveFilesEventArgs(files, path);
                ExportOneDriveFiles?.Invoke(this, eventObj);
                resp = eventObj.DownloadRetList;
            }
            catch (Exception)
            {
                logger.DebugLvl(function, DM2WebLib.EvDebugDM2Wrapper.EV_LEVEL_ERROR, "Exception performing Export action for files from one drive");
            }
            return resp;
        }
    }


}
