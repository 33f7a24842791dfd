/*
 * Builds, audits and carries out e-discovery actions as one part of TaskManager.
 * SubmitActionTaskRequest turns an action request into a task made of name/value properties and
 * saves it. Each property added through AddNewProperty, or each change passed to
 * AddNewAuditChange, is also written into the shared AuditTrailDic, so those calls must come
 * before AuditEDiscovery, which reads the dictionary into a summary and sends the audit on a
 * background task. Other members look up file paths and client or data source ids, build graph
 * queries, and cache the per-type handler query. Live-browse deletes are sent as one workflow per
 * client, and copies go one file at a time, with the results written back to the file list.
 */
using pelvevel.utils;
using CvEntitiesMsg;
using DM2ContentIndexing;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PluginManager;
using Amib.Threading;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WebReportMsgCM;
using static XmlManagedMsg.CommonConstants;
using com.pelvevel.biz.sea;
using DCubeDataContract = com.pelvevel.biz.sea.DCubeDataContract;
using static com.pelvevel.biz.sea.DCubeSearch;
using System.IO;
using static com.pelvevel.biz.sea.SEACommonUtils;
using DM2WebLib.UnManagedWrappers;
using GResultItem = DM2ContentIndexingDataContract.GResultItem;
using IRBooleanOperator = DM2ContentIndexingMsg.IRBooleanOperator;

namespace com.pelvevel.biz.Ediscovery
{
    public partial class TaskManager
    {
        #region tasks methods

        /// <summary>
        /// Builds a CREATE request holding exactly one DATA_PROCESS task and saves it through
        /// SaveTaskToDatabase. A CreateTaskException is rethrown as it is; any other failure
        /// becomes an EDiscoveryActionException with code 1003.
        /// </summary>
        private WebReportMsg.CommcellProfileResp SubmitActionTaskRequest(int userId, AppMsg.EDiscoveryActionReq eDiscoveryReq)
        {
            string function = "TaskManager:BuildActionTaskRequest";
            WebReportMsg.CommcellProfileResp webResp = null;

            try
            {
                logger.DebugLvl(function, 10, "Submit action task with userId: [{0}], ", userId);

                #region Buid web request

                WebReportMsg.CommcellProfileReq wrReq = new WebReportMsg.CommcellProfileReq()
                {
                    entity = WebReportMsg.ProfileEntity.TASK,
                    operation = CommonMsg.OperationType.CREATE,
                    tasks = new List<WebReportMsg.CommcellProfileTask>()
                  };

                WebReportMsg.CommcellProfileTask task = new WebReportMsg.CommcellProfileTask();
                wrReq.tasks.Add(task);

                #region Task Info

                // The summary joins the operation, the user name with each backslash turned into
                // an underscore, and the current Unix time. For example, a COPY request by user
                // DOMAIN\jo gives "Action_COPY_DOMAIN_jo_<unix time>".
                task.taskInfo = new WebReportMsg.ProfileTaskInfo()
                {
                    summary = string.Format("Action_{0}_{1}_{2}", eDiscoveryReq.operation.ToString(), CurrentLoggedInUser.userName.Replace('\\', '_'), DM2WebLib.Utilities.DateTimeToUnixTime(DateTime.Now)),
                    taskType = WebReportMsg.ProfileTaskType.DATA_PROCESS,
                };

                #endregion

                #region Task Props

                task.taskProps = new List<WebReportMsg.ProfileTaskProp>();

                    // Each AddNewProperty call also adds an audit entry, so these three properties
                    // always appear in the audit summary of the task.
                    AddNewProperty(task.taskProps, "Operation", eDiscoveryReq.operation.ToString());
                    AddNewProperty(task.taskProps, "type", "action");
                    AddNewProperty(task.taskProps, "IsBulkOperation", eDiscoveryReq.isBulkOperation.ToString());

                    if (!eDiscoveryReq.isBulkOperation)
                    {
                        List<EDiscoveryActionFiles> fileList = JsonConvert.DeserializeObject<List<EDiscoveryActionFiles>>(eDiscoveryReq.files);
                        int count = 0;
                        fileList.ForEach(t => AddNewProperty(task.taskProps, string.Format("File_{0}", count++), string.Format("{0}_{1}_{2}",DM2WebLib.Utils.StringUtil.RemoveSpecialCharacters(t.file), t.dsId, t.contentId)));
                    }
                    else
                    {
                        // A bulk request carries no file list. It stores the handler id and the
                        // search parameters from the actionSearchParamsReq field, so that field
                        // must be filled before this call. A parameter with key q in first place
                        // becomes property "0_SearchParams_q". If the field or its list is null,
                        // no search properties are added.
                        AddNewProperty(task.taskProps, "HandlerId", eDiscoveryReq.handlerId.ToString());
                        int count = 0;
                        actionSearchParamsReq?.searchParams?.ForEach(t => AddNewProperty(task.taskProps, string.Format("{0}_{1}_{2}", count++, "SearchParams", t.key), t.value));
                    }

                // Only DELETE and COPY add extra properties. An operation without a case is
                // logged, and the task is still saved with the common properties.
                switch (eDiscoveryReq.operation)
                {
                    case AppMsg.EDiscoveryOperation.DELETE:

                        AddNewProperty(task.taskProps, "SubClientName", eDiscoveryReq.subClientName);
                        AddNewProperty(task.taskProps, "Plan", eDiscoveryReq.storagePolicy);
                        AddNewProperty(task.taskProps, "DeleteFilePostBackUp", eDiscoveryReq.deleteFilePostBackup.ToString());

                        break;
                    case AppMsg.EDiscoveryOperation.COPY:

                        AddNewProperty(task.taskProps, "NewDestination", eDiscoveryReq.newDestination);
                        AddNewProperty(task.taskProps, "UserName", eDiscoveryReq.username);
                        // The password is stored as a task property. AddNewProperty leaves it out
                        // of the debug log and out of the audit trail.
                        AddNewProperty(task.taskProps, "Password", eDiscoveryReq.password);

                        break;
                    case AppMsg.EDiscoveryOperation.DELETE_LIVE_BROWSE:
                    case AppMsg.EDiscoveryOperation.ACCESS_PROTECTED_DATA:
                        //No additional parameters needed for these opeartions

                        break;
                    default:
                        logger.DebugLvl(function, 10, "Action operation not defined yet. [{0}]", eDiscoveryReq.operation.ToString());

                        break;
                }

                #endregion

                // The true flag and the Create request type are passed straight to
                // SaveTaskToDatabase. The response of that call is what this method returns.
                webResp = SaveTaskToDatabase(userId, wrReq, TaskManager.GdprRequestType.Create, true);
                #endregion
            }
            catch (CreateTaskException cex)
            {
                logger.DebugLvl(function, 1, "Failed to build task creation request for the action. ErrorCode [{0}], Message: [{1}]", cex.errorCode, cex.errorMessage);
                logger.logException(function, cex);

                throw cex;
            }
            catch (Exception e)
            {
                logger.logException(function, e);
                throw new EDiscoveryActionException(1003, string.Format("Failed to build task creation request for the action. Error: [{0}]", e.Message));

            }
            return webResp;
        }

        /// <summary>
        /// Adds a name/value pair to the task property list. Unless the name is exactly "password"
        /// or "Password", it also logs the pair and records "Set to [value]" in AuditTrailDic under
        /// the property name. Other spellings, such as "PASSWORD", are still logged and audited.
        /// </summary>
        private void AddNewProperty(List<WebReportMsg.ProfileTaskProp> list, string taskPropName, string taskPropValue)
        {
            string function = "TaskManager:AddNewProperty";
            WebReportMsg.ProfileTaskProp prop = new WebReportMsg.ProfileTaskProp()
            {
                attrName = taskPropName,
                attrVal = taskPropValue

            };

            if (taskPropName != "password" && taskPropName != "Password")
            {
                logger.DebugLvl(function, 10, "Adding property [{0}], value [{1}]", taskPropName, taskPropValue);

                AuditTrailDic.Add(taskPropName, string.Format("Set to [{0}]", taskPropValue));
            }

            list.Add(prop);
        }

        /// <summary>
        /// Records one audit entry for a property that is being updated. A missing old property
        /// gives "Set to [new]". A different old value gives "Set from [old] to [new]". An
        /// unchanged value records nothing. Any exception while recording is logged and swallowed,
        /// so auditing never stops the caller.
        /// </summary>
        private void AddNewAuditChange(WebReportMsg.ProfileTaskProp prop, string propertyName, string newVal)
        {
            try
            {
                if (prop == null)
                {
                    AuditTrailDic.Add(propertyName, string.Format("Set to [{0}]", newVal));
                }
                else if (prop.attrVal != newVal)
                {
                    AuditTrailDic.Add(propertyName, string.Format("Set from [{0}] to [{1}]", prop.attrVal, newVal));
                }
            }
            catch (Exception e)
            {
                logger.logException("TaskManager:AddNewAuditChange", e);
            }
        }

        /// <summary>
        /// Turns every entry in AuditTrailDic into one summary string, each entry written as "key:
        /// value    ;". For example, {Operation: "Set to [COPY]"} gives "Operation: Set to [COPY]
        /// ;". The summary is sent with the entity id and name as three audit parameters. When the
        /// dictionary is null or empty, the summary stays empty and the audit is still sent.
        /// </summary>
        private void AuditEDiscovery(int userId, int entityType, int entityId, string entityName, DM2Audit.EDiscoveryAudit.EDiscoveryOperationType type)
        {
            string function = "TaskManager:AuditTaskCreation";
            try
            {
                string auditSummary = string.Empty;
                if (AuditTrailDic != null && AuditTrailDic.Count > 0)
                {
                    foreach (var dicRecord in AuditTrailDic)
                    {
                        auditSummary += string.Format("{0}: {1}    ;", dicRecord.Key, dicRecord.Value);
                    }

                }
                else
                {
                    logger.DebugLvl(function, 10, "Provided audit list: [{0}]", AuditTrailDic == null ? "null" : AuditTrailDic.Count.ToString());
                }
                List<AuditParamDetails> auditDetails = new List<AuditParamDetails>()
                      {
                    new AuditParamDetails()
                    {
                        paramMsgId = 1612,
                        paramDatas = new List<string>() { entityId.ToString() }

                    },
                    new AuditParamDetails()
                    {
                        paramMsgId = 1613,
                        paramDatas = new List<string>() { entityName}

                    },
                                    new AuditParamDetails()
                    {
                        paramMsgId = 1614,
                        paramDatas = new List<string>() { auditSummary}

                    },
                  };

                // The audit runs on a thread-pool task that is not awaited. The catch below covers
                // only building the summary and the parameter list, not the audit call itself.
                Task.Run(() =>
                {
                    DM2Audit.EDiscoveryAudit audit = new DM2Audit.EDiscoveryAudit();
                    audit.Audit(userId, auditDetails, entityType, entityId, type);
                });



                logger.DebugLvl(function, 10, "Audit: taskId [{0}], taskName [{1}], list count: [{2}]", entityId, entityName, AuditTrailDic == null ? "null" : AuditTrailDic.Count.ToString());

            }
            catch (Exception ex)
            {
                logger.logException(function, ex);
            }
        }

        /// <summary>
        /// Returns a new collection with the single pair enablecommit=true. It is static, so it
        /// reads no instance state.
        /// </summary>
        public static System.Collections.Specialized.NameValueCollection GetCommitParam()
        {
            System.Collections.Specialized.NameValueCollection param = new System.Collections.Specialized.NameValueCollection();
            param.Add("enablecommit", "true");
            return param;
        }

        /// <summary>
        /// Audits one accept or decline decision on a document. The call returns at once, and the
        /// lookup and the audit run on a background task. Input that is out of range (a
        /// non-positive id or an empty contentId) is only logged.
        /// </summary>
        private void AuditDocumentReview(int userId, int taskOwnerId, int taskId, int datasourceId, string contentId, bool accepted)
        {
            string function = "TaskManager:AuditDocumentReview";
            try
            {
                if (userId > 0 && taskId > 0 && datasourceId > 0 && !string.IsNullOrEmpty(contentId))
                {
                    Task.Run(() =>
                    {
                        // The task is read through its owner's id, and that owner is also the user
                        // for the path lookup. Exceptions thrown inside this task are not caught
                        // by the outer catch, which only covers starting it.
                        var taskName = this.GetTask(taskOwnerId, taskId).taskInfo.summary;
                        logger.DebugLvl(function, 10, "Received Audit Request for this: datasource Id [{0}], contentId: [{1}], accepted: [{2}], userId [{3}]", datasourceId, contentId, accepted, userId);

                        string filePath = GetFullPath(taskOwnerId, datasourceId, contentId);
                        if (!string.IsNullOrEmpty(filePath))
                        {
                            // AuditTrailDic is cleared first, so the audit summary holds only this
                            // document's path and its result, for example "\\share\a.doc: Set to
                            // [Accept]    ;". The audit uses entity type 9515 with the task id and
                            // name.
                            AuditTrailDic.Clear();
                            AuditTrailDic[filePath] = string.Format("Set to [{0}]", accepted ? "Accept" : "Decline");
                            AuditEDiscovery(userId, 9515, taskId, taskName,DM2Audit.EDiscoveryAudit.EDiscoveryOperationType.Update);
                            logger.DebugLvl(function, 10, "Done Auditing Request for this: datasource Id [{0}], contentId: [{1}], accepted: [{2}], userId [{3}]", datasourceId, contentId, accepted, userId);
                        }
                        else
                        {
                            logger.DebugLvl(function, 2, "Cannot find full path for this contentId: [{0}], datasource Id: [{1}]", contentId, datasourceId);
                        }

                    });
                }
                else
                {
                    logger.DebugLvl(function, 2, "Invalid input for audit document review. UserId: [{0}], taskId: [{1}], datasourceId: [{2}], contentId: [{3}], review result: [{4}]", userId, taskId, datasourceId, contentId, accepted);
                }


            }
            catch (Exception ex)
            {
                logger.logException(function, ex);
            }
        }

        /// <summary>
        /// Finds the full path of a document by its content id. It gets the default handler of the
        /// data source, runs the query q=contentid:&lt;id&gt; with wt=json, and returns the
        /// filePath of the first parsed hit. It returns an empty string when the search fails or
        /// finds no hits. A missing handler or any other exception is logged and rethrown.
        /// </summary>
        private string GetFullPath(int userId, int datasourceId, string contentId)
        {
            string path = string.Empty;
            try
            {
                sea.SearchHandler handler = new sea.SearchHandler();
                var handlerResponse = handler.GetDefaultHandler(userId, datasourceId);

                if (handlerResponse == null || handlerResponse.handlerInfos == null || handlerResponse.handlerInfos.Count == 0)
                {
                    throw new Exception(string.Format("Cannot find default handler for this datasource [{0}], user Id [{1}]", datasourceId, userId));
                }
                logger.DebugLvl("TaskManager:GetFullPath", 10, "Found default handler [{0}] for this datasource [{1}]", handlerResponse.handlerInfos[0].handlerId, datasourceId);

                var searchEngine = new DCubeSearch().getInstance(DCubeSearchType.Handler);
                var query = string.Format("{0}:{1}", "contentid", contentId);

                sea.DCubeDataContract.DCubeSearchRequest requestParams = new sea.DCubeDataContract.DCubeSearchRequest()
                {
                    searchParams = new List<sea.DCubeDataContract.NameValuePair>()
                                      {
                                         new sea.DCubeDataContract.NameValuePair() { key = "q", value = query},
                                         new sea.DCubeDataContract.NameValuePair() {key = "wt", value = "json"}
                                      }
                };


                string searchResult = string.Empty;
                var error = searchEngine.PerformSearch(userId, handlerResponse.handlerInfos[0].handlerId, handlerResponse.handlerInfos[0].handlerName, null, requestParams, ref searchResult);
                // A null error or an error code of 0 counts as success, but only when some result
                // text came back.
                if ((error == null || (error != null && error.errorCode == 0)) && !string.IsNullOrWhiteSpace(searchResult))
                {
                        logger.DebugLvl("TaskManager:GetFullPath", 10, "Found result for this contentId [{0}], datasourceId [{1}]", contentId, datasourceId);
                        long totalHits = 0;
                        List<DM2ContentIndexingDataContract.GResultItem> itemList = ParseResponse(searchResult, out totalHits);
                        logger.DebugLvl("TaskManager:GetFullPath", 10, "Number of hits: [{0}]", totalHits);

                        if (itemList != null && itemList.Count > 0)
                        {
                            path = itemList[0].filePath;
                        }
                        else
                        {
                            logger.DebugLvl("TaskManager:GetFullPath", 10, "No hits from list");
                        }
                }
                else
                {
                    logger.DebugLvl("TaskManager:GetFullPath", 10, "Error submitting search query [{0}]", error?.errLogMessage);
                }

            }
            catch (Exception e)
            {
                logger.logException("TaskManager:GetFullPath", e);
                throw e;
            }
            return path;
        }

        /// <summary>
        /// Removes every user the task was shared with, except the task owner and the current user.
        /// It reads the security associations of the task entity (type 9515) as its owner, collects
        /// the names of users with a positive id, and calls UnShareTaskWithUser once with all of
        /// them. Nothing is called when no such user is found, and errors are only logged.
        /// </summary>
        private void StopSharingTask(int taskId)
        {
            try
            {
                dmSecurity secAgent = new dmSecurity();
                AppMsg.GetSecurityAssociationRequest eventsAssociationInformation = new AppMsg.GetSecurityAssociationRequest()
                {
                    processHiddenPermission = 1,
                    entityAssociated = new AppMsg.Associations()
                    {
                        entity = new List<CvEntitiesMsg.GenericEntity>
                                                                  {
                                                                      new CvEntitiesMsg.GenericEntity()
                                                                      {
                                                                         _type_ = (CvEntitiesMsg.EntityType)9515,
                                                                          entityType = 9515,
                                                                          entityId = taskId
                                                                      }
                                                                  }
                    }
                };
                
                int taskOwner = this.GetTaskOwnerId(taskId);
                AppMsg.GetSecurityAssociationResponse resp = secAgent.GetSecurityAssociationForEntities(this.GetTaskOwnerId(taskId), eventsAssociationInformation);
                if (resp != null && resp.securityAssociations != null && resp.securityAssociations.Count > 0)
                {
                   List<string> listOfusers = new List<string>();

                       foreach (var assoc in resp.securityAssociations)
                        {
                            if(assoc.securityAssociations != null && assoc.securityAssociations.associations != null && assoc.securityAssociations.associations.Count > 0)
                            {
                            assoc.securityAssociations.associations.ForEach(t => {
                                if(t.userOrGroup != null && t.userOrGroup.Count > 0)
                                  {
                                    t.userOrGroup.ForEach(c =>
                                    {
                                        // User entries with an id of 0 or less are skipped. A user
                                        // listed in more than one association is added once for
                                        // each association.
                                        if (c.userId > 0 && c.userId != taskOwner && c.userId != CurrentLoggedInUser.userId)
                                        {
                                            listOfusers.Add(c.userName);
                                        }
                                    });
                                  }
                            });
                            }
                        }
                    if(listOfusers.Count > 0)
                    {
                        this.UnShareTaskWithUser(listOfusers, taskOwner, taskId);
                    }
                }

            }
            catch (Exception e)
            {
                logger.logException("TaskManager:GetTaskShareUsers", e);
            }
        }

        /// <summary>
        /// Treats a file as live-browse data when its path is not a UNC path and its client differs
        /// from the destination client id that getDestinationClientID(false) gives back.
        /// </summary>
        private bool CheckIfLiveBrowse(string filepath, int clientId)
        {
            return !WebUtilities.CheckUncPath(filepath) && WebUtilities.getDestinationClientID(false) != clientId;

        }

        /// <summary>
        /// Builds a graph filter query without an edge filter or extra options, then appends
        /// parameter-substitution placeholders. For example, childQuery "a" and parentQuery "b"
        /// give "fq={!graph
        /// ...}${childQuery}&amp;fq=${parentQuery}&amp;childQuery=(a)&amp;parentQuery=(b)", so the
        /// placeholders are filled from the parameters that follow them.
        /// </summary>
        private string BuildGraphQueryWithMacro(string fromField, string toField, bool returnRoot, string traversalFilter, 
            string childQuery, string parentQuery)
        {
            string graphQuery = this.BuildGraphQuery(fromField, toField, returnRoot, traversalFilter,string.Empty, string.Empty);
           
            string macroQuery;
            macroQuery = "${childQuery}&fq=${parentQuery}&" +
                String.Format("childQuery=({0})&parentQuery=({1})", childQuery, parentQuery);
          
            return graphQuery + macroQuery;
        }

        /// <summary>
        /// Formats a graph filter query, with returnRoot in lower case and traversalFilter in
        /// single quotes. For example, from=parent, to=id, returnRoot true, traversalFilter x and
        /// empty extras give "fq={!graph from=parent to=id returnRoot=true traversalFilter='x'}".
        /// additionalOptions goes inside the braces and edgeFilter goes after them.
        /// </summary>
        private string BuildGraphQuery(string fromField, string toField, bool returnRoot, string traversalFilter, string edgeFilter, string additionalOptions)
        {

            string subQuery = string.Format("!graph from={0} to={1} returnRoot={2} traversalFilter='{3}'{4}",
                fromField, toField, returnRoot.ToString().ToLower(), traversalFilter, additionalOptions);
            subQuery = "fq={" + subQuery + "}" + edgeFilter;
            return subQuery;
        }

        /// <summary>
        /// Reads the "dsid" array from a JSON object and returns its first entry. For example,
        /// {"dsid":[7,9]} returns 7. A missing or empty array, or JSON that does not parse, ends in
        /// a CreateTaskException with code 1003.
        /// </summary>
        private int GetDatasourceIdFromFileList(string fileList)
        {
            string function = "TaskManager:GetDatasourceIdFromFileList";
            int datasourceId = 0;
            try
            {
                JObject obj = JObject.Parse(fileList);
                List<int> sourceIdList = obj["dsid"] != null ? obj["dsid"].ToObject<List<int>>() : null;

                if (sourceIdList == null || sourceIdList.Count == 0)
                {
                    throw new Exception("There is no datasource Id in the request");
                }

                datasourceId = sourceIdList[0];
            }
            catch (Exception e)
            {
                logger.logException(function, e);
                throw new CreateTaskException(1003, string.Format("Failed to get datasource ID from list of files: [{0}]", e.Message));
            }

            return datasourceId;
        }


        /// <summary>
        /// Gets the client id of the node that reaches the data source. It first uses the data
        /// source's accessnodeclientid property. When that is missing or not positive, it uses the
        /// client id of the index server for the data source's cloud. Every failure, including the
        /// 11209 and 10555 exceptions thrown here, is rethrown as code 10553, and the earlier
        /// message is kept in the text.
        /// </summary>
        private int GetAccessNodeClientId(int datasourceId)
        {

            string function = "TaskManager:GetAccessNodeClientId";
            int clientId = 0;
            try
            {

                if (datasourceId <= 0)
                {
                    throw new CreateTaskException(11209, string.Format("Invalid datasourceId received: [{0}]", datasourceId));
                }


                var accessNodeClientIdStr = new DatasourceHandler().GetDataSourceProperty(datasourceId, "accessnodeclientid");
                int result;
                // A text value that does not parse, or that is zero or less, becomes 0: "42" gives
                // 42, while "-5", "abc" and null all give 0. A value of 0 sends control to the
                // index server fallback.
                clientId = int.TryParse(accessNodeClientIdStr, out result) ? result > 0 ? result : 0 : 0;

                //try to get server if as client Id
                if (clientId <= 0)
                {
                    var datasource = new DatasourceHandler().GetDataSourceInfo(CurrentLoggedInUser.userId, datasourceId);

                    if (datasource == null)
                    {
                        throw new CreateTaskException(11209, string.Format("No datasource found for this Id: [{0}]", datasourceId));
                    }

                    var seaServer = SEACommonUtils.getSEAServer(datasource.cloudID);
                    if (seaServer == null)
                    {
                        throw new CreateTaskException(10555, string.Format("No Index Server found for this datasource Id: [{0}]", datasourceId));
                    }

                    clientId = seaServer.clientId;
                }
            }
            catch (Exception e)
            {
                logger.logException(function, e);
                throw new CreateTaskException(10553, string.Format("Failed to get Index Server Id: [{0}]", e.Message));
            }


            return clientId;
        }


        /// <summary>
        /// Deletes live-browse items by starting one DELETE_LIVE_BROWSE workflow per source client.
        /// For example, items on clients 3, 3 and 5 give two workflow calls. The job ids that start
        /// are saved to the task's properties in the background. When no exception occurred, the
        /// Error returned is the default new instance. An empty or null list is thrown as code 1001
        /// and then wrapped as 1003 by the outer catch.
        /// </summary>
        private DM2ContentIndexingDataContract.Error ProcessDeleteLiveBrowseDataForTask(List<GResultItem> itemList, int taskId)
        {
            string function = "TaskManager:ProcessDeleteLiveBrowseDataForTask";
            DM2ContentIndexingDataContract.Error error = new DM2ContentIndexingDataContract.Error();
            try
            {
                if (itemList == null || itemList.Count == 0)
                {
                    throw new CreateTaskException(1001, "There is no file to be deleted");
                }

                ConcurrentQueue<Exception> exceptions = new ConcurrentQueue<Exception>();
                var grouppedItems = itemList.GroupBy(t => t.clientId).ToDictionary(g => g.Key, g => g.ToList());
                Dictionary<int, long> workflowJobIdList =  new Dictionary<int, long>();

                Parallel.ForEach(grouppedItems, clientGroup =>
                {
                    try
                    {
                        // ClientId is set to 0 in each file entry, and the client is sent to
                        // SubmitWorkFlow as its own argument.
                        List<WorkflowFile> fileList = clientGroup.Value.Select(t => new WorkflowFile() {
                                                                DatasourceId = t.dataSourceId.ToString(),
                                                                DocumentId = t.documentId,
                                                                FilePath = t.filePath,
                                                                ClientId = 0}).ToList();
                        
                        AppMsg.EDiscoveryActionReq req = new AppMsg.EDiscoveryActionReq()
                        {
                            operation = AppMsg.EDiscoveryOperation.DELETE_LIVE_BROWSE,
                            files = JsonConvert.SerializeObject(fileList)

                        };

                        var resp = SubmitWorkFlow(req, clientGroup.Key, false);
                        // Only a call with error code 0 and a nonzero job id counts as started. A
                        // client whose call fails gets a log line only, and no entry is added to
                        // the error result.
                        if (resp.errorCode == 0 && resp.jobId != 0)
                        {
                            logger.DebugLvl(function, 10, "Successfully invoking workflow to selete data for task [{0}], user [{1}], source client machine [{2}], jobId [{3}]",
                                 taskId, CurrentLoggedInUser.userId, clientGroup.Key, resp.jobId);

                            // The parallel bodies all add to the same Dictionary, so each add is
                            // done under lockWorkFlowList. Each client key occurs only once,
                            // because the items were grouped by client.
                            lock (lockWorkFlowList)
                            {
                                workflowJobIdList.Add(clientGroup.Key, resp.jobId);
                            }

                        }
                        else
                        {
                            logger.DebugLvl(function, 1, "Error happend when invoking workflow for task [{0}], user [{1}], source client machine [{2}]", taskId, CurrentLoggedInUser.userId, clientGroup.Key);
                        }

                    }
                    catch (Exception e1)
                    {
                        logger.logException(function, e1);
                        exceptions.Enqueue(e1);
                    }
                });

                if (workflowJobIdList.Count > 0)
                {
                    logger.DebugLvl(function, 10, "Start updating task properties with workflow information for task [{0}]", taskId);

                    // The property update runs on a task that is not awaited, so the method
                    // returns before the job ids are stored.
                    Task.Run(() =>
                    {
                        this.UpdateTaskPropertiesForDeleteLiveBrowse(CurrentLoggedInUser.userId, taskId, workflowJobIdList);
                    });
                }

                // Only the first exception in the queue is reported. It keeps its own code and
                // message when it is a CreateTaskException, and otherwise it becomes code 1003.
                if (exceptions.Count > 0)
                {

                    if (exceptions.ElementAt(0) is CreateTaskException)
                    {
                        error.errorCode = ((CreateTaskException)exceptions.ElementAt(0)).errorCode;
                        error.errLogMessage = ((CreateTaskException)exceptions.ElementAt(0)).errorMessage;
                    }
                    else
                    {
                        error.errorCode = 1003;
                        error.errLogMessage = string.Format("Failed to delete live browse data: [{0}]", exceptions.ElementAt(0).Message);
                    }
                }


            }
            catch (Exception e)
            {
                logger.logException(function, e);
                throw new CreateTaskException(1003, string.Format("Failed to delete live browse data: [{0}]", e.Message));
            }

            return error;
        }


        /// <summary>
        /// Returns the handler query for the data source type, from dicFinalQueryForDatasourceType
        /// when it is cached. Otherwise it builds one term for each stored value in
        /// dicOriginalEntity, using that entity's index field name, ORs the terms together, and
        /// ANDs the result with CISTATE=1. For example, entity A with values a and b and entity B
        /// with value c give (a OR b OR c) AND CISTATE:1. The query is then cached for later calls.
        /// </summary>
        private string BuildFinalHandlerQuery(DCubeDataContract.DataSourceInfo datasources, EdiscoveryQueryBuilder queryBuilder)
        {
            string finalHandlerQuery = string.Empty;
            int datasourceType = (int)datasources.dataSourceType;
            if (dicFinalQueryForDatasourceType.ContainsKey(datasourceType))
            {
                finalHandlerQuery = dicFinalQueryForDatasourceType[datasourceType];
            }
            else if (dicOriginalEntity != null && dicOriginalEntity.Count > 0)
            {
                List<string> paramList = new List<string>();

                foreach (var item in dicOriginalEntity)
                {
                    if (item.Value != null && item.Value.Count > 0)
                    {
                        string entityName = queryBuilder.GetFieldIdxName(item.Key, datasources.dataSourceId, datasources.dataSourceType, CurrentLoggedInUser.userId);
                        item.Value.ForEach(c =>
                        {
                            paramList.Add(queryBuilder.FormatEnCryptedValue(entityName, c, enableContentSearch));
                        });

                    }
                }

                // Entities whose value lists are all empty give no terms, and that is treated the
                // same as having no entity data at all.
                if (paramList.Count == 0)
                {
                    throw new CreateTaskException(1001, "Failed to get sensitive information from database");
                }

                finalHandlerQuery = queryBuilder.BuildQuery(paramList, IRBooleanOperator.OR);
                if (String.IsNullOrEmpty(finalHandlerQuery))
                {
                    throw new CreateTaskException(1001, "There is no entity information stored in database");
                }
                finalHandlerQuery = queryBuilder.BuildQuery(new List<string> { finalHandlerQuery, queryBuilder.BuildQuery("CISTATE", new List<string>() { "1" }, false) }, IRBooleanOperator.AND);
                // The key is checked again under the lock, so when two threads build the same type
                // at once, only the first result is stored. Each thread still returns the query it
                // built itself.
                lock (lockFinalQuery)
                {
                    if (!dicFinalQueryForDatasourceType.ContainsKey(datasourceType))
                    {
                        dicFinalQueryForDatasourceType.Add(datasourceType, finalHandlerQuery);
                    }
                }

            }
            else
            {
                throw new CreateTaskException(1001, "There is no entity information stored in database");
            }
            return finalHandlerQuery;
        }


        #region copy

        /// <summary>
        /// Copies each file to actionRequest.newDestination, using the credentials in the
        /// actionRequest field. It first checks that the current user has permission 202 on every
        /// distinct data source. On success, files holds JSON of only the files that were copied.
        /// Any failure, including a missing permission or no copies at all, gives error code 1003
        /// and a fixed message.
        /// </summary>
        private AppMsg.EDiscoveryActionResp ProceedCopyToLocation(List<WorkflowFile> fileList)
        {
            AppMsg.EDiscoveryActionResp response = new AppMsg.EDiscoveryActionResp() { errorCode = 0 };
            NetworkConnection nc = null;

            try
            {
                string[] datasources = fileList.Select(t => t.DatasourceId).GroupBy(g => g).Select(g => g.Key).ToList().ToArray();
                dmSecurity secAgent = new dmSecurity();
                Array.ForEach(datasources, ds =>
                {
                    int dataSourceId1;
                    // A data source id that is not a number skips the permission check. A failed
                    // check throws out of Array.ForEach, which goes to the catch before any file
                    // is copied.
                    if (int.TryParse(ds, out dataSourceId1) && !secAgent.CheckPermissionOnEntity(CurrentLoggedInUser.userId, 202, EntityType.DATASOURCE, dataSourceId1))
                    {
                        throw new Exception("Current User does not have permisions to execute action");
                    }
                });

                if (WebUtilities.CheckUncPath(actionRequest.newDestination))
                {
                    bool secureStorage;
                    string errorMessage;
                    // A UNC destination is connected with the request's username and password
                    // first. It fails only when the storage is not secure and no connection came
                    // back. Local destinations skip this step.
                    nc = WebUtilities.MakeConnectionToSharedFolder(actionRequest.newDestination, actionRequest.username, actionRequest.password, true, out secureStorage, out errorMessage);
                    if (!secureStorage && nc == null)
                    {
                        throw new Exception(string.Format("Failed to access location: [{0}]. Error: {1}", actionRequest.newDestination, errorMessage));
                    }
                }

                fileList.ForEach(file =>
                {
                    List<GResultItem> filelistForDataSourceOpt = new List<GResultItem>()
                {
                    new GResultItem()
                    {
                        // Each file is copied on its own, as a one-item list. appType is 201 only
                        // for a file with a positive client id whose path CheckIfLiveBrowse treats
                        // as live browse, and it is 200 in every other case.
                        documentId = file.DocumentId,
                        fileName = Path.GetFileName(file.FilePath),
                        filePath = file.FilePath,
                        dataSourceId = int.Parse(file.DatasourceId),
                        appType = ((file.ClientId > 0) && CheckIfLiveBrowse(file.FilePath, file.ClientId)) ? 201 : 200,
                        aFileId = -1L,
                        clientId = file.ClientId
                    }
                };

                    file.isCopied = this.CopyFiles(filelistForDataSourceOpt, file.ClientId, actionRequest.newDestination);
                    if (file.isCopied)
                    {
                        logger.DebugLvl("TaskManager:ProceedCopyToLocation", 10, "Done Copying file :[{0}] to this location: [{1}]", file.FilePath, actionRequest.newDestination);
                    }

                });

                // The share connection is released only after the whole copy loop ends. An
                // exception thrown earlier jumps to the catch, which does not dispose it.
                if (nc != null)
                {
                    nc.Dispose();
                }

                // isCopied is set on each file in the loop above, so a partial copy still succeeds
                // and reports only the files that were copied.
                List<WorkflowFile> copiedFiles = fileList.Where(f => f.isCopied).ToList();
                if (copiedFiles == null || copiedFiles.Count == 0)
                {
                    throw new Exception(string.Format("Failed to copy files to this location: [{0}]", actionRequest.newDestination));
                }

                response.files = Newtonsoft.Json.JsonConvert.SerializeObject(copiedFiles);

            }
            catch (Exception e)
            {

                logger.logException("TaskManager:ProceedCopyToLocation", e);
                response.errorCode = 1003;
                response.errorMsg = "Failed to proceed copying files";
            }
            return response;



        }

        #endregion
        #endregion
    }
}
