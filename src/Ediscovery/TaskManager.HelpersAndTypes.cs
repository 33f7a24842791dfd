/*
 * Holds helper methods and nested types that the task manager uses. AuditDocReview checks its
 * inputs and then writes an audit entry for an accept or decline decision on a background task,
 * passing the decision through the shared AuditTrailDic. GetFilterQueryFromHandler reads a task's
 * properties to find its federated search handler and turns that handler's parameters into filter
 * strings. The rest are string helpers, JSON-mapped data classes, exception types and constant
 * holders.
 */
using AppMsg;
using CvEntitiesMsg;
using CVXmlConsole;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using DM2CrossLib;
using DM2Debug;
using DM2DMUtils;
using DM2DMUtils.Encryption;
using DM2WebDB;
using DM2WebDB.CommServ;
using DM2WebDB.ContentIndexing;
using DM2WebDB.ContentIndexing.Search;
using DM2WebDB.Recall;
using DM2WebDB.SearchAndRecall.PluginManager;
using DM2WebDBEntities;
using DM2WebDBEntities.SearchAndRecall;
using DM2WebLib;
using static DM2WebLib.Constants;
using DM2WebLib.Utils;
using InfoRetrievalServiceCore.CSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RecallInterfaceCore.CSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.XPath;
using WebReportMsg;
using com.pelvevel.biz.DM2Audit;
using com.pelvevel.biz.restore;
using com.pelvevel.biz.sea;

namespace com.pelvevel.biz.Ediscovery
{
    public partial class TaskManager
    {
        /// <summary>
        /// Audit Document Review result
        /// </summary>
        private void AuditDocReview(int userId, int taskOwnerId, int taskId, int datasourceId, string query, bool accepted)
        {
            // The method returns as soon as the audit is scheduled. The surrounding try/catch only
            // covers the input check and the Task.Run call, not the work done later inside the
            // lambda.
            var function = "TaskManager:AuditDocumentReview";
            try
            {
                if (userId > 0 && taskId > 0 && datasourceId > 0 && !string.IsNullOrEmpty(query))
                {
                    // The task is never awaited, so the caller does not wait for the audit to
                    // finish.
                    var auditTask = Task.Run(() =>
                    {
                        // The task name is looked up under taskOwnerId, while the audit entry is
                        // recorded for userId, the reviewer.
                        var taskName = GetTask(taskOwnerId, taskId).taskInfo.summary;
                        logger.DebugLvl(function, 10, "Received Audit Request for this: datasource Id [{0}], filter: [{1}], accepted: [{2}], userId [{3}]",
                            datasourceId, query, accepted, userId);

                        if (!string.IsNullOrEmpty(query))
                        {
                            // AuditTrailDic is shared state. It is cleared and given exactly one
                            // entry, keyed by the query, just before AuditEDiscovery is called.
                            // For example, accepted = true stores "Set to [Accept]".
                            AuditTrailDic.Clear();
                            AuditTrailDic[query] = string.Format("Set to [{0}]", accepted ? "Accept" : "Decline");
                            AuditEDiscovery(userId, 9515, taskId, taskName, EDiscoveryAudit.EDiscoveryOperationType.Update);

                            logger.DebugLvl(function, 10, "Done Auditing Request for this: datasource Id [{0}], filter: [{1}], accepted: [{2}], userId [{3}]",
                                datasourceId, query, accepted, userId);
                        }
                        else
                        {
                            logger.DebugLvl(function, 2, "Empty query");
                        }
                    });
                }
                else
                {
                    // Reached when any id is zero or negative or the query is empty; nothing is
                    // audited.
                    logger.DebugLvl(function, 2, "Invalid input for audit document review. UserId: [{0}], taskId: [{1}], datasourceId: [{2}], filter: [{3}], review result: [{4}]", 
                        userId, taskId, datasourceId, query, accepted);
                }
            }
            catch (Exception exp)
            {
                logger.logException(function, exp);
            }
        }

        /// <summary>
        /// Returns an empty list unless every lookup step succeeds. When all succeed, the list
        /// holds the handler's append filters, then its default filters, then its raw append
        /// filters.
        /// </summary>
        private List<string> GetFilterQueryFromHandler(int userId, int taskId)
        {
            var function = "TaskManager::GetFilterQueryFromHandler";
            // ToDictionary throws if two task properties share the same attrName.
            var taskPropDic = GetTask(userId, taskId).taskProps.ToDictionary(t => t.attrName, t => t.attrVal);
            var resut = new List<string>();
            // Both properties must exist and taskHandlerId must parse as an int. The parsed id is
            // only logged; the datasource lookup below uses the handler name.
            if (taskPropDic.ContainsKey("taskHandlerId") && taskPropDic.ContainsKey("taskHandlerName") && int.TryParse(taskPropDic["taskHandlerId"], out var federatedId))
            {
                logger.DebugLvl(function, 10, "FederatedSearch Id [{0}] for TaskId [{1}]", federatedId, taskId);
                var sh = new SearchHandler();
                var msg = string.Empty;
                var federatedSearch = 0;
                // The datasource is looked up by the handler's name, typed as a federated query
                // client.
                var fdId = helper.CheckIfExists(taskPropDic["taskHandlerName"], DM2ContentIndexingMsg.SEDSType.SE_FED_QUERY_CLIENT, ref federatedSearch);
                // A non-positive id falls through and returns the empty list without logging.
                if (fdId > 0)
                {
                    logger.DebugLvl(function, 10, "Datasource Id retrieved: {0} for Federated Search Id", fdId, federatedId);
                    var fsInfo = sh.getFederatedSearchInfos(userId, fdId, 0, ref msg, false);
                    // Each level is null- and count-checked because only the first federated
                    // search and its first handler are used.
                    if (fsInfo != null && fsInfo.federatedSearchInfos?.Count > 0 && fsInfo.federatedSearchInfos[0].handlerInfos?.Count > 0 && fsInfo.federatedSearchInfos[0].handlerInfos[0] != null && fsInfo.federatedSearchInfos[0].handlerInfos[0].handlerInfo != null)
                    {
                        var hlInfo = fsInfo.federatedSearchInfos[0].handlerInfos[0].handlerInfo;
                        // The order of these three calls decides the order of the filters in the
                        // returned list.
                        resut.AddRange(ConstructFilterQuery(hlInfo.appendParams));
                        resut.AddRange(ConstructFilterQuery(hlInfo.defaultParams));
                        resut.AddRange(ConstructFilterRawQuery(hlInfo.rawAppendParams));
                    }
                    else
                    {
                        logger.DebugLvl(function, 2, $"Empty search handler for this task [{taskId}], " +
                            "no filter from handler is available");
                    }
                }
            }
            else
            {
                logger.DebugLvl(function, 2, $"No search handler for this task [{taskId}], no filter from handler is available");
            }

            return resut;
        }

        /// <summary>
        /// Drops every character for which Char.IsWhiteSpace is true, so "a b\tc" becomes "abc". A
        /// null input throws from LINQ's Where.
        /// </summary>
        private string RemoveWhiteSpace(string input)
        {
            return new string(input.Where(c => !Char.IsWhiteSpace(c)).ToArray());
        }

        internal static string DecryptString(string encryptedString)
        {
            // The input length is passed by reference as the capacity argument to
            // DecryptInputString.
            int capacity = encryptedString.Length;
            return dmConf.DecryptInputString(encryptedString, ref capacity);
        }

        /// <summary>
        /// Strips a leading "{...}" block by cutting through the first "}". For example, "
        /// {!tag=x}name:foo" becomes "name:foo". When there is no such block, the original string
        /// is returned untrimmed, so " a " stays " a ". A string like "{abc" with no "}" is also
        /// returned unchanged. endIndex is always above 0 when a "}" is found, because index 0
        /// holds "{".
        /// </summary>
        internal static string RemoveLocalParams(string fqFilter)
        {
            var result = fqFilter;
            var trimQuery = fqFilter.Trim();
            if (trimQuery.StartsWith("{"))
            {
                var endIndex = trimQuery.IndexOf('}');
                if (endIndex > 0)
                {
                    result = trimQuery.Remove(0, endIndex + 1);
                }
            }

            return result;
        }

        /// <summary>
        /// Maps a JSON object with "name" and "value" keys.
        /// </summary>
        class IndexConfig
        {
            [Newtonsoft.Json.JsonProperty(PropertyName = "name")]
            public string Name { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "value")]
            public string Value { get; set; }
        }
        /// <summary>
        /// Carries a numeric error code along with the message. errorMessage holds the same text
        /// passed to the base Exception.
        /// </summary>
        public class CreateTaskException : Exception
        {
            public int errorCode;
            public string errorMessage = string.Empty;

            public CreateTaskException(int errCode, string errMsg) : base(errMsg)
            {
                errorCode = errCode;
                errorMessage = errMsg;
            }
        }

        /// <summary>
        /// Maps the JSON keys "id", "name", "text" and "$$hashKey" onto properties.
        /// </summary>
        class Investigator
        {
            [Newtonsoft.Json.JsonProperty(PropertyName = "id")]
            public Int32 Id { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "name")]
            public string Name { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "text")]
            public string Text { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "$$hashKey")]
            public string HashKey { get; set; }
        }

        /// <summary>
        /// Four permission flags read from JSON; a missing key leaves its flag false.
        /// </summary>
        public class PermissionJsonObject
        {
            [Newtonsoft.Json.JsonProperty(PropertyName = "create")]
            public bool Create { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "view")]
            public bool View { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "edit")]
            public bool Edit { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "delete")]
            public bool Delete { get; set; }
        }


        /// <summary>
        /// String values that name the export, delete and action task types.
        /// </summary>
        public class EDiscoveryTaskType
        {
            public const string TASK_EXPORT_TYPE="export";
            public const string TASK_DELETE_TYPE = "delete";
            public const string TASK_ACTION_TYPE = "action";
        }

        /// <summary>
        /// Groups a federated datasource id, a handler id and name, and a review set id. The
        /// constructor takes them in that order.
        /// </summary>
        struct ReviewSetInfo
        {
            public int federatedDsId;
            public int handlerid;
            public string handlerName;
            public int reviewSetId;

            public ReviewSetInfo(int fs, int hl, string hlname, int rs)
            {
                this.federatedDsId = fs;
                this.handlerid = hl;
                this.handlerName = hlname;
                this.reviewSetId = rs;
            }

            
        }
        /// <summary>
        /// Because it derives from CreateTaskException, any catch for CreateTaskException also
        /// catches it, with the same errorCode and errorMessage.
        /// </summary>
        private class EDiscoveryActionException : CreateTaskException
        {
            public EDiscoveryActionException(int errCode, string errMsg): base ( errCode,  errMsg)
            {

            }

            
        }
        /// <summary>
        /// Workflow names, action labels and property keys. Values containing {0}, {1} or {2} are
        /// string.Format templates; ACTION_TASK_NAME_PREFIX needs three arguments, while
        /// SUB_CLIENT_NAME, ACTION_REQUESTED_FILE and CONSENT_B need one each.
        /// </summary>
        public class ApprovalWorkFlowProperties
        {
            public const string ApprovalWorkFlowName = "GDPR task approval";
            public const string FileOperationsWorkFlowName = "FileOperations";
            public const string BulkFileOperationWorkFlowName = "FileOperationsBulk";

            public const string DELETE = "Delete";
            public const string BACKUP_AND_DELETE = "Backup and delete";
            public const string SET_PERMISSIONS = "Add or Remove permissions";
            public const string MOVE_TO_DIFFERENT_LOCATION = "Move to a different location";
            public const string SUB_CLIENT_NAME = "OnDemand_Backup_{0}";
            public const string APPNAME_WINDOWS_FILE_SYSTEM = "Windows File System";
            public const string ACTION_TASK_NAME_PREFIX = "Action_{0}_{1}_{2}";
           
            public const string ACTION_OPERATION = "Operation";
            public const string ACTION_DESTINATION = "NewDestination";
            public const string ACTION_USERNAME = "UserName";
            public const string ACTION_PASSWORD = "Password";
            public const string ACTION_STORAGEPOLITY = "Plan";
            /// <summary>
            /// The key text is "Plan", not the constant's name.
            /// </summary>
            public const string ACTION_SUBCLIENTNAME = "SubClientName";
            public const string ACTION_APPNAME = "AppName";
            public const string ACTION_PROXYCLIENT = "ProxyClient";
            public const string ACTION_DELETEFILEPOSTBACKUP = "DeleteFilePostBackUp";
            public const string ACTION_REQUESTED_FILE = "File_{0}";

            public const string ACTION_RESULT_ERROR_CODE = "ErrorCode";
            public const string ACTION_RESULT_ERROR_MESSAGE = "ErrorMsg";
            public const string ACTION_RESULT_WORKFLOW_ID  = "WorkflowId";
            public const string ACTION_IS_BULK_OPERATION = "IsBulkOperation";
            public const string ACTION_HANDLER_ID= "HandlerId";
            public const string ACTION_SEARCH_PARAMS = "SearchParams";
            public const string ACTION_SET_RETENTION = "Set expiry date";
            public const string ACTION_SET_IGNORE_RISK = "Set ignored risk";
            public const string ACTION_TAGGING_MARK_FOR_DELETE = "Mark Delete";

            public const string CONSENT_B = "ConsentFor_{0}_b";
        }

        /// <summary>
        /// One file entry for an action, mapped from the JSON keys "file", "dsid" and "contentid".
        /// </summary>
        class EDiscoveryActionFiles
        {
            [JsonProperty(PropertyName = "file")]
            public string file { get; set; }
            [JsonProperty(PropertyName = "dsid")]
            public int dsId { get; set; }
            [JsonProperty(PropertyName = "contentid")]
            public string contentId { get; set; }
        }
    }
}
