/*
 * Builds eDiscovery dashboard summaries and runs related lookups and updates for the current user.
 * Two methods fetch the user's profile tasks through dmClient, drop tasks typed "action", and then
 * either count them by progress value or filter them by a requested status. Other methods total
 * case metrics from client properties, build a search query from a saved handler or a JSON file
 * list, count mailboxes from a datasource property with a database fallback, and push a new
 * blending configuration to the database and then to a servlet. Many methods only wrap database or
 * security handlers. Shared state comes from the base class: UserId, the SubmitWorkQueue event and
 * several constants.
 */
using VelviVio;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using com.pelvevel.biz.http;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.sea.DCubeDataContract;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebDB.dto;
using DM2WebDB.sea;
using DM2WebLib;
using static DM2WebLib.HttpUtil;
using DM2WebLib.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebReportMsg;
using WorkflowFile = com.pelvevel.biz.sea.WorkflowFile;

namespace com.pelvevel.biz.Ediscovery
{
    public partial class EdiscoveryHelper : HttpBaseModule
    {
        /// <summary>
        /// Lookup from provider name to the provider type that serves it. Keys use the default
        /// string comparer, so they match ordinally and case-sensitively.
        /// </summary>
        private static Dictionary<string, Type> EdiscoveryDataProviderMap = new Dictionary<string, Type>
        {
            { "EDiscovery_Clients",             typeof(EDiscoveryClientsDataProvider)},
            { "EDiscovery_Users",               typeof(EDiscoveryUsersDataProvider)}
        };

        /// <summary>
        /// Packs the monitoring-enabled flag, and optionally the datasource deletion state, into a
        /// FileMonitoringParamsInfo. It XML-encodes that and raises SubmitWorkQueue with
        /// WORK_TOKEN_FILE_MONITORING_CHANGED for the access node. Nothing is sent when
        /// requestedInfo is null, and a failed submission is only logged.
        /// </summary>
        private void submitFileMonitoringParams(int datasourceId, Dictionary<string, string> requestedInfo, string accessNodeId)
        {
            string methodName = "EDiscoveryHelper:submitFileMonitoringParams";
            var debug = LogUtil.getLogger();

            try
            {
                if (requestedInfo != null)
                {
                    if (!string.IsNullOrEmpty(accessNodeId))
                    {
                        // requestedInfo must hold "subclientid" as an integer string. A missing
                        // key throws KeyNotFoundException and a non-number throws FormatException;
                        // both are caught below and logged, so no token is queued.
                        var appId = int.Parse(requestedInfo["subclientid"]);
                        var parameters = new FileMonitoringParamsInfo()
                        {
                            appId = appId
                        };
                        var paramList = new List<FileMonitoringParam>();

                        FileMonitoringParam param1 = new FileMonitoringParam();
                        param1.paramName = FileMonitoringParamName.fmEnabled;
                        // The PROPERTY_ENABLE_MONITORING entry is required in the same way, and
                        // its string value is passed through unchanged.
                        param1.value = requestedInfo[PROPERTY_ENABLE_MONITORING];

                        paramList.Add(param1);

                        // The state parameter is added only when the caller supplied a
                        // DeleteDataSource entry, so the list holds either one or two parameters.
                        if (requestedInfo?.Count > 0 && requestedInfo.ContainsKey("DeleteDataSource"))
                        {
                            FileMonitoringParam param2 = new FileMonitoringParam();
                            param2.paramName = FileMonitoringParamName.fmDataSourceState;
                            param2.value = requestedInfo["DeleteDataSource"];

                            paramList.Add(param2);
                        }

                        parameters.paramList = paramList;
                        var inputXml = XMLHelper.encode(parameters);
                        debug.DebugLvl(methodName, DebugLevel.Debug4, "File monitoring properties changed. Going to submit workqueue token WORK_TOKEN_FILE_MONITORING_CHANGED, info: [" + inputXml + "], clientId: [" + accessNodeId + "]");

                        // accessNodeId must parse as an int; it names the client the token is
                        // queued for, and a non-numeric value lands in the catch block.
                        WorkQueueEventArgs eventArgs = new WorkQueueEventArgs(int.Parse(accessNodeId), 0, WorkToken.WORK_TOKEN_FILE_MONITORING_CHANGED, inputXml);
                        // The null-conditional call skips raising the event when no handler is
                        // attached. Success is read back only from eventArgs.EventResult, so
                        // handlers report their outcome through that property.
                        SubmitWorkQueue?.Invoke(this, eventArgs);

                        if (eventArgs.EventResult)
                        {
                            debug.DebugLvl(methodName, DebugLevel.Normal, "Successfully submitted workqueue request");
                        }
                        else
                        {
                            debug.DebugLvl(methodName, DebugLevel.Urgent, "Failed to submit workqueue request");
                        }
                    }
                    else
                    {
                        // Reached when requestedInfo exists but no access node id was given.
                        debug.DebugLvl(methodName, DebugLevel.Urgent, "Failed to load datasource information");
                    }
                }
            }
            catch (Exception ex)
            {
                debug.logException(methodName, ex);
            }
        }

        /// <summary>
        /// Returns the project name, or a fixed error sentence when the handler reports a positive
        /// dbResult. Callers can only tell the two apart by comparing the returned text.
        /// </summary>
        public string getProjectInfoFromDatasource(int datasourceId)
        {
            int dbResult = 0;
            string projectName = new dbDatasourceHandler().getEdiscoveryProjNameFromDatasource(datasourceId, out dbResult);
            if (dbResult > 0)
            {
                return "Error while retrieving project name.";
            }
            return projectName;
        }


        /// <summary>
        /// Get Count of New Tasks and Pending Tasks from Commcell Queue server
        /// </summary>
        public GenericActivateSummary getRequestManagerSummary()
        {
            string methodName = "EdiscoveryHelper:getRequestManagerSummary";
            CommcellProfileResp commcellProfileResp = null;
            EvDebugDM2Wrapper debug = LogUtil.getLogger();
            GetCommcellProfileReq profileReq = new GetCommcellProfileReq() { userId = UserId };
            int countOfTasks = 0;
            int countOfNewRequests = 0;
            int countOfOpenRequests = 0;
            // Returned as constructed on every path that does not reach the counting block: an
            // error message, no tasks, a null response or an exception.
            GenericActivateSummary result = new GenericActivateSummary();

            try
            {
                // Profile data is requested for the logged-in UserId taken from the base class.
                commcellProfileResp = new dmClient().PerformGetCommCellProfileData(profileReq);
                if (commcellProfileResp != null)
                {
                    // A missing msg is treated as success, the same as errorCode 0.
                    if (commcellProfileResp.msg == null || commcellProfileResp.msg.errorCode == 0)
                    {
                        if (commcellProfileResp.tasks != null && commcellProfileResp.tasks.Count > 0)
                        {
                            // Tasks with a TYPE property equal to "action" are removed first, so
                            // they never enter totalCount or either counter.
                            commcellProfileResp.tasks.RemoveAll(t => t.taskProps != null && t.taskProps.Any(p => p.attrName == TYPE && p.attrVal == "action"));
                            // Each task is rewritten in place: only id, summary and start date are
                            // kept, and its properties are cut down to "progress" before counting.
                            commcellProfileResp.tasks.ForEach((t) =>
                            {
                                var oldInfo = t.taskInfo;
                                t.taskInfo = new ProfileTaskInfo();
                                t.taskInfo.taskId = oldInfo.taskId;
                                t.taskInfo.summary = oldInfo.summary;

                                t.taskInfo.startDate = oldInfo.startDate;
                                t.taskProps.RemoveAll(c => c.attrName != "progress");
                                t.taskProps.ForEach(prop =>
                                {
                                    // Each progress property is tested on its own. The new set and
                                    // the open set do not overlap, so one property raises at most
                                    // one counter. For example, three tasks with eNew, ePended and
                                    // some other value give total 3, open 1 and new 1.
                                    if (prop.attrVal.Equals(EDiscoveryTaskProgress.eNew.ToString()))
                                    {
                                        countOfNewRequests++;
                                    }

                                    // Six values count as open: running, pended and
                                    // progress-changed, each in a plain form and an "exceeding job
                                    // start time" form. getRequestList uses the same set for
                                    // OPEN_REQUESTS.
                                    if (prop.attrVal.Equals(EDiscoveryTaskProgress.eRunning.ToString())
                                        || prop.attrVal.Equals(EDiscoveryTaskProgress.ePended.ToString())
                                        || prop.attrVal.Equals(EDiscoveryTaskProgress.eProgressChanged.ToString())
                                        || prop.attrVal.Equals(EDiscoveryTaskProgress.eRunningExceedingJobStartTime.ToString())
                                        || prop.attrVal.Equals(EDiscoveryTaskProgress.ePendedExceedingJobStartTime.ToString())
                                        || prop.attrVal.Equals(EDiscoveryTaskProgress.eProgressChangedExceedingJobStartTime.ToString()))
                                    {
                                        countOfOpenRequests++;
                                    }
                                });
                            });
                            // The total includes tasks whose progress falls in neither group.
                            countOfTasks = commcellProfileResp.tasks.Count;
                            result.totalCount = countOfTasks;
                            result.totalOpenRequests = countOfOpenRequests;
                            result.totalNewRequests = countOfNewRequests;
                            LogUtil.getLogger().DebugLvl(methodName, DebugLevel.Normal, "Response values., Total Requests [{0}], Toatla Open Requests [{1}], Total New Requests [{2}]", countOfTasks, countOfOpenRequests, countOfNewRequests);
                            return result;
                        }
                    }

                    // Reached when msg carries a nonzero errorCode or the task list is null or
                    // empty; the summary is then returned as constructed.
                    debug.DebugLvl(methodName, DebugLevel.Debug4, "No task was found OR Error happened while requesting tasks");
                }
                else
                {
                    // A null response is treated as the user having no access to tasks and is
                    // logged at Debug4.
                    commcellProfileResp = new CommcellProfileResp();
                    commcellProfileResp.msg = new AppMsg.GenericResp();
                    commcellProfileResp.msg.errorCode = (int)ErrMsg.ErrorMessages.ErrNotAuthorized;
                    commcellProfileResp.msg.errorMessage = "Either user does not have access to tasks or there is no tasks for logged in user";
                    debug.DebugLvl(methodName, DebugLevel.Debug4, "Either user does not have access to tasks or there is no tasks for logged in user");
                }
            }
            catch (Exception ex)
            {
                debug.logException(methodName, ex);
            }

            return result;
        }


        /// <summary>
        /// FSO totals come straight from the database for the current UserId.
        /// </summary>
        public GenericActivateSummary getFSOSummary()
        {
            return new dbEdiscovery().getFSOSummary(UserId);
        }


        /// <summary>
        /// The request is serialized to XML and handed to the database layer as a string.
        /// </summary>
        public GenericActivateSummary getGDPRSummary(AppMsg.GetEDiscoveryClientPropertiesRequest req)
        {
            string strGetGDPRReq = XMLHelper.encode(req);
            return new dbEdiscovery().getGDPRSummary(strGetGDPRReq);
        }


        /// <summary>
        /// Totals case figures from client properties. totalCount is the number of client entries,
        /// custodians are summed from each client's info, and each backup set's metrics XML is
        /// decoded to add item counts and sizes. If any step throws, the exception is logged and
        /// null is returned instead of partial totals.
        /// </summary>
        public GenericActivateSummary getCaseManagerSummary(AppMsg.GetEDiscoveryClientPropertiesResponse caseManagerList, int userId)
        {
            string methodName = "EDiscoveryHel[per:getCaseManagerSummary";
            var debug = LogUtil.getLogger();
            GenericActivateSummary result = null;
            try
            {
                int countOfClientInfo = 0;
                int countOfCustodians = 0;
                long countOfEmails = 0;
                long sizeOfEmails = 0;

                if (caseManagerList != null)
                {
                    var clients = caseManagerList.eDiscoveryClientProp;
                    if (clients != null)
                    {
                        // Every client entry counts as a case, including clients with no backup
                        // sets.
                        countOfClientInfo = clients.Count;
                        if (clients.Count > 0)
                        {

                            foreach (AppMsg.EDiscoveryClientProperties client in clients)
                            {
                                AppMsg.EDiscoveryInfo info = client.eDiscoveryClientInfo;
                                countOfCustodians = countOfCustodians + info.numberOfCustodians;

                                List<AppMsg.MetricsBackupSet> backupSets = client.metricsBackupSetList;
                                if (backupSets != null && backupSets.Count > 0)
                                {
                                    string strDecoded = "";
                                    foreach (AppMsg.MetricsBackupSet backupSet in backupSets)
                                    {
                                        // Backup sets with empty metrics text add nothing to the
                                        // item and size totals.
                                        strDecoded = backupSet.metrics;
                                        if (!string.IsNullOrEmpty(strDecoded))
                                        {
                                            // The decoded object is cast to CaseManagerMetrics. A
                                            // payload of another type throws InvalidCastException,
                                            // which the catch below turns into a null result.
                                            AppMsg.CaseManagerMetrics CaseManagerMetrics = (AppMsg.CaseManagerMetrics)XmlManagedMsg.XMLDecoder.Unserialize(strDecoded, "", "", "");

                                            // Totals are longs so that large item counts and byte
                                            // sizes do not overflow int. For example, two sets
                                            // with 10 and 5 items and sizes 1000 and 500 give 15
                                            // emails and size 1500.
                                            countOfEmails = countOfEmails + Convert.ToInt64(CaseManagerMetrics.numberOfItems);
                                            sizeOfEmails = sizeOfEmails + Convert.ToInt64(CaseManagerMetrics.sizeOfItems);
                                        }
                                    }
                                }

                            }

                        }

                    }
                }
                // The result object is created only after all loops finish, so a null return
                // always means an exception.
                result = new GenericActivateSummary();
                result.totalCount = countOfClientInfo;
                result.totalSizeOfFiles = sizeOfEmails;
                result.totalCustodians = countOfCustodians;
                result.totalEmails = countOfEmails;
                debug.DebugLvl(methodName, DebugLevel.Debug4, "Response values, Total Cases = [{0}], Total Custodians = [{1}], Total Emails = [{2}], Total Size = [{3}]",
                    countOfClientInfo, countOfCustodians, countOfEmails, sizeOfEmails);
            }
            catch (Exception ex)
            {
                debug.logException(methodName, ex);
            }


            return result;
        }

        /// <summary>
        /// Fetches and strips tasks the same way as getRequestManagerSummary, then narrows them by
        /// statusType. OPEN_REQUESTS keeps the six open progress values, NEW_REQUESTS keeps eNew,
        /// and any other text is parsed as an EDiscoveryTaskProgress name. Unlike the summary, it
        /// returns the tasks themselves.
        /// </summary>
        public CommcellProfileResp getRequestList(string statusType)
        {
            string methodName = "EdiscoveryHelper:getRequestManagerSummary";
            CommcellProfileResp commcellProfileResp = null;
            EvDebugDM2Wrapper debug = LogUtil.getLogger();
            GetCommcellProfileReq profileReq = new GetCommcellProfileReq() { userId = UserId };

            try
            {
                commcellProfileResp = new dmClient().PerformGetCommCellProfileData(profileReq);
                if (commcellProfileResp != null)
                {
                    if (commcellProfileResp.msg == null || commcellProfileResp.msg.errorCode == 0)
                    {
                        if (commcellProfileResp.tasks != null && commcellProfileResp.tasks.Count > 0)
                        {
                            commcellProfileResp.tasks.RemoveAll(t => t.taskProps != null && t.taskProps.Any(p => p.attrName == TYPE && p.attrVal == "action"));
                            if (OPEN_REQUESTS.Equals(statusType))
                            {
                                // A task is removed when any of its progress properties lies
                                // outside the open set. Tasks with null taskProps, or with no
                                // progress property, are kept.
                                commcellProfileResp.tasks.RemoveAll(t => t.taskProps != null && t.taskProps.Any(p => p.attrName == "progress" && (
                                                                                                                                (p.attrVal != EDiscoveryTaskProgress.eRunning.ToString()) &&
                                                                                                                                (p.attrVal != EDiscoveryTaskProgress.ePended.ToString()) &&
                                                                                                                                (p.attrVal != EDiscoveryTaskProgress.eProgressChanged.ToString()) &&
                                                                                                                                (p.attrVal != EDiscoveryTaskProgress.eProgressChangedExceedingJobStartTime.ToString()) &&
                                                                                                                                (p.attrVal != EDiscoveryTaskProgress.eRunningExceedingJobStartTime.ToString()) &&
                                                                                                                                (p.attrVal != EDiscoveryTaskProgress.ePendedExceedingJobStartTime.ToString()))
                                                                                                                            ));
                                debug.DebugLvl(methodName, DebugLevel.Debug4, "Total numbetr of Open cases returned = [{0}]", commcellProfileResp.tasks.Count);
                            }
                            else if (NEW_REQUESTS.Equals(statusType))
                            {
                                // Same rule for the new filter: only tasks whose progress
                                // properties are all eNew, or that have none, remain.
                                commcellProfileResp.tasks.RemoveAll(t => t.taskProps != null && t.taskProps.Any(p => p.attrName == "progress" && p.attrVal != EDiscoveryTaskProgress.eNew.ToString()));
                                debug.DebugLvl(methodName, DebugLevel.Debug4, "Total numbetr of New cases returned = [{0}]", commcellProfileResp.tasks.Count);
                            }
                            else
                            {
                                EDiscoveryTaskProgress taskProgress;
                                // Enum.TryParse with this overload is case-sensitive and also
                                // accepts numeric strings. On failure taskProgress keeps the
                                // enum's zero value, and filtering goes ahead with that value.
                                Enum.TryParse(statusType, out taskProgress);
                                commcellProfileResp.tasks.RemoveAll(t => t.taskProps != null && t.taskProps.Any(p => p.attrName == "progress" && p.attrVal != taskProgress.ToString()));
                                debug.DebugLvl(methodName, DebugLevel.Debug4, "Numbetr of cases returned for status [{0}] = [{1}]", taskProgress.ToString(), commcellProfileResp.tasks.Count);
                            }

                            // Each remaining task is trimmed to id, summary and start date, and
                            // keeps only its TYPE, progress, Reviewers and email properties.
                            commcellProfileResp.tasks.ForEach((t) =>
                            {
                                var oldInfo = t.taskInfo;
                                t.taskInfo = new ProfileTaskInfo();
                                t.taskInfo.taskId = oldInfo.taskId;
                                t.taskInfo.summary = oldInfo.summary;

                                t.taskInfo.startDate = oldInfo.startDate;
                                t.taskProps.RemoveAll(c => c.attrName != TYPE && c.attrName != "progress" && c.attrName != "Reviewers" && c.attrName != "email");
                            });
                            return commcellProfileResp;
                        }
                    }

                    // Here the response is returned as received: its error message is intact and
                    // its tasks are untouched.
                    debug.DebugLvl(methodName, DebugLevel.Debug4, "No task was found OR Error happened while requesting tasks");
                }
                else
                {
                    // A null response is replaced with a not-authorized error response, and that
                    // is what the caller receives.
                    commcellProfileResp = new CommcellProfileResp();
                    commcellProfileResp.msg = new AppMsg.GenericResp();
                    commcellProfileResp.msg.errorCode = (int)ErrMsg.ErrorMessages.ErrNotAuthorized;
                    commcellProfileResp.msg.errorMessage = "Either user does not have access to tasks or there is no tasks for logged in user";
                    debug.DebugLvl(methodName, DebugLevel.Debug4, "Either user does not have access to tasks or there is no tasks for logged in user");
                }
            }
            catch (Exception ex)
            {
                // After an exception, whatever commcellProfileResp held is returned, which may be
                // null or partly filtered.
                debug.logException(methodName, ex);
            }

            return commcellProfileResp;
        }


        public ProxyRoleResp getProxyRole(int clientId, string filerName, bool isPseudoClient)
        {
            EvDebugDM2Wrapper debug = LogUtil.getLogger();
            string methodName = "EDiscoveryHelper:getProxyRole";
            debug.DebugLvl(methodName, DebugLevel.Debug2, "Call to getProxyRole for ClientId-[{0}] and Filer-[{1}]", clientId, filerName);
            return new dbEdiscovery().getProxyRole(clientId, filerName, isPseudoClient);
        }

        /// <summary>
        /// The arguments are reordered for dmSecurity, which takes permissionId before entityType
        /// and clientId last.
        /// </summary>
        public bool CheckPermissionOnEntity(int userId, int clientId, CvEntitiesMsg.EntityType entityType, int permissionId)
        {
            return new dmSecurity().CheckPermissionOnEntity(userId, permissionId, entityType, clientId);
        }

        public List<ArchivingSubclientInfo> getArchiveSubClients(int backupSetId, int clientId, string sourceSubClId)
        {
            EvDebugDM2Wrapper debug = LogUtil.getLogger();
            string methodName = "EDiscoveryHelper:getArchiveSubClients";
            debug.DebugLvl(methodName, DebugLevel.Debug2, "Call to getArchiveSubClients for ClientId-[{0}] , BackupSetId-[{1}] and Source SubClientId-[{2}]", clientId, backupSetId, sourceSubClId);
            return new dbEdiscovery().getArchiveSubClients(backupSetId, clientId, sourceSubClId);
        }

        /// <summary>
        /// Builds the query from one of two inputs. A saved search (searchRequest plus handlerId)
        /// wins over a JSON file list. Null is returned when both are empty or when any step
        /// throws, and the caller sees only the logged message.
        /// </summary>
        public string buildSolrQueryFromSearchRequest(int userId, AppMsg.EDiscoveryActionReq actionRequest)
        {
            string methodName = "EDiscoveryHelper:buildSolrQueryFromSearchRequest";
            EvDebugDM2Wrapper debug = LogUtil.getLogger();
            string solrQuery = null;
            try
            {
                if (!string.IsNullOrEmpty(actionRequest?.searchRequest))
                {
                    // The saved handler is looked up by handlerId for this user; the datasource of
                    // its first handler entry drives the query.
                    var handlerResp = new SearchHandler().GetHandlers(userId, 0, actionRequest.handlerId, 0, 0, 0, 0, false);
                    // At least one handler entry with a non-null handlerInfo is required. A
                    // missing handler or a lack of view rights both end here.
                    if (handlerResp == null || !(handlerResp.handlerInfos?.Count > 0) || handlerResp.handlerInfos[0].handlerInfo == null)
                    {
                        throw new DatasourceArchiveJobInvalidInput(string.Format("Unable to get filter details. Invalid handler ID: {0}", actionRequest.handlerId) + " or user does not have permission to view");
                    }

                    var m = new FSCriteriaArchiveJobManager(userId, handlerResp.handlerInfos[0].dataSourceId, 0, actionRequest.handlerId, actionRequest.searchRequest);
                    solrQuery = m.SolrQuery;
                }
                else if (!string.IsNullOrEmpty(actionRequest?.files))
                {
                    List<WorkflowFile> files = null;
                    // files must be a JSON array. JArray.Parse throws on an object or malformed
                    // text, and that is caught below.
                    var tokens = JArray.Parse(actionRequest.files).ToList();
                    if (tokens == null || tokens.Count == 0)
                    {
                        throw new Exception("Empty file list");
                    }

                    // Each element must be a JSON object. A missing dsid or CONTENT_ID becomes an
                    // empty string.
                    files = tokens.Select(f => new WorkflowFile()
                    {
                        DatasourceId = (f["dsid"] != null) ? f["dsid"].ToObject<string>() : string.Empty,
                        DocumentId = (f[CONTENT_ID] != null) ? f[CONTENT_ID].ToObject<string>() : string.Empty
                    }).ToList();

                    int dataSourceId = 0;
                    // Only the first file's dsid picks the datasource, and every document id is
                    // passed along. For example, entries with dsid "12" and "15" produce
                    // datasource 12 with both documents.
                    int.TryParse(files[0].DatasourceId, out dataSourceId);
                    // Negative values are clamped to 0, which the check below rejects. "abc", ""
                    // and "-3" all end in DatasourceArchiveJobInvalidInput.
                    dataSourceId = (dataSourceId > 0) ? dataSourceId : 0;
                    if (dataSourceId <= 0)
                    {
                        debug.DebugLvl(methodName, DebugLevel.Urgent, string.Format("Invalid datasource ID [{0}]", dataSourceId));
                        throw new DatasourceArchiveJobInvalidInput(string.Format("Invalid datasource ID [{0}]", dataSourceId));
                    }

                    var m = new FSCriteriaArchiveJobManager(userId, dataSourceId, 0, files.Select(f => f.DocumentId).ToList());
                    solrQuery = m.SolrQuery;
                }
                else
                {
                    debug.DebugLvl(methodName, DebugLevel.Urgent, "Empty search request!");
                }
            }
            catch (Exception ex)
            {
                // Every exception, including the invalid-input ones thrown above, is logged here
                // and not rethrown.
                debug.DebugLvl(methodName, DebugLevel.Urgent, "Error while building solr query form search request!");
                debug.DebugLvl(methodName, DebugLevel.Urgent, ex.Message);
            }

            debug.DebugLvl(methodName, DebugLevel.Debug4, string.Format("Solr query or match criteria [{0}]", solrQuery));
            return solrQuery;
        }

        public ArchivingSubclientInfo getArchiveRule(int subClientId)
        {
            EvDebugDM2Wrapper debug = LogUtil.getLogger();
            string methodName = "EDiscoveryHelper:getArchiveRule";
            debug.DebugLvl(methodName, DebugLevel.Debug2, string.Format("Call to getArchiveRule for SubClientId-[{0}]", subClientId));
            return new dbEdiscovery().getArchiveRule(subClientId);
        }

        /// <summary>
        /// Returns 0 both when the user lacks the checked permission on the datasource and when
        /// nothing is found, so callers cannot tell the two cases apart.
        /// </summary>
        public int getMailBoxCount(int datasourceId, int userId)
        {
            EvDebugDM2Wrapper debug = LogUtil.getLogger();
            string methodName = "EDiscoveryHelper:getMailBoxCount";
            int count = 0;
            try
            {
                if (!new dmSecurity().CheckPermissionOnEntity(userId, 201, CvEntitiesMsg.EntityType.SEA_SDS, datasourceId))
                {
                    debug.DebugLvl(methodName, DebugLevel.Urgent, string.Format("User-[{0}] does not have view permission for datasourceId-[{1}]", userId, datasourceId));
                    return 0;
                }

                debug.DebugLvl(methodName, DebugLevel.Debug2, string.Format("Call to getMailBoxCount for DatasourceId-[{0}]", datasourceId));
                var mgr = new DatasourceHandler();
                // All three properties are fetched at once: the first feeds the fast path, and the
                // other two feed the database fallback.
                var dsProps = mgr.GetDataSourceProperties(datasourceId, new List<string> { "additionalinfo", "crawltype", "backedupsubclientids" });
                if (dsProps != null && dsProps.Count > 0)
                {
                    string mbPropvalue;
                    // TryGetValue leaves null when the property is absent, which sends control to
                    // the database fallback.
                    dsProps.TryGetValue("additionalinfo", out mbPropvalue);

                    if (!string.IsNullOrEmpty(mbPropvalue))
                    {
                        // additionalinfo holds a JSON array of mailboxes, and the count is simply
                        // its length. Malformed JSON throws, and the catch below turns that into a
                        // 0 result.
                        EUserMailbox[] mbItems = JsonConvert.DeserializeObject<EUserMailbox[]>(mbPropvalue);
                        // An empty array leaves the count at 0 without trying the database
                        // fallback.
                        if (mbItems != null && mbItems.Length != 0)
                        {
                            count = mbItems.Length;
                            debug.DebugLvl(methodName, DebugLevel.Debug10, string.Format("Mailbox count for  datasource -[{0}] is [{1}]", datasourceId, mbItems.Length));
                        }
                        else
                        {
                            debug.DebugLvl(methodName, DebugLevel.Urgent, string.Format("AdditionalInfo propery for datasource [{0}] is not having any mailbox items info", datasourceId));
                        }
                    }
                    else
                    {
                        debug.DebugLvl(methodName, DebugLevel.Debug10, string.Format("AdditionalInfo prop not set for  datasource [{0}], calling query to retrieve it", datasourceId));
                        string backedupsubclientids;
                        // backedupsubclientids is parsed as one int. "123" gives 123, while "1,2"
                        // or a missing value gives 0, and that is still passed to the query.
                        dsProps.TryGetValue("backedupsubclientids", out backedupsubclientids);
                        string crawltype;
                        dsProps.TryGetValue("crawltype", out crawltype);
                        int subclId = 0;
                        Int32.TryParse(backedupsubclientids, out subclId);
                        int crawlType = 0;
                        Int32.TryParse(crawltype, out crawlType);

                        count = new dbEdiscovery().getMailBoxCount(datasourceId, subclId, crawlType);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged without a stack trace, and the caller gets 0.
                debug.DebugLvl(methodName, DebugLevel.Urgent, "Error while getting mailbox count for datasource!");
                debug.DebugLvl(methodName, DebugLevel.Urgent, ex.Message);
            }

            return count;
        }

        /// <summary>
        /// Writes a new blending configuration for a datasource. It builds an SEDataSource holding
        /// only the lookup-params property, obtains the lookup schema, and stores the property in
        /// the database. Unless the datasource is marked database-only, it then posts a MANAGEDS
        /// request to the search servlet. Returns true only when that post succeeds or is skipped.
        /// A nonzero database result throws.
        /// </summary>
        public bool UpdateDataBlendingConfigForDS(int userId, DataSourceInfo dsInfo, string newBlendingConfig)
        {
            bool returnVal = false;
            var mgr = new DatasourceHandler();
            var sds = new
                DM2ContentIndexingMsg.SEDataSource
                {
                    datasourceId = dsInfo.dataSourceId,
                    datasourceName = dsInfo.dataSourceName,
                    datasourceType = dsInfo.dataSourceType,
                    properties = new List<SEProperty>()
                    {
                        new SEProperty
                        {
                            propertyName = PROPERTY_LOOK_UP_PARAMS,
                            propertyNameSEA = PROPERTY_LOOK_UP_PARAMS,
                            propertyValue = newBlendingConfig
                        }
                    }
                };
            // The schema returned here is passed to GetJsonObject below, so this call has to come
            // before the JSON payload is built.
            var schema = mgr.retrieveLookupSchemaAndDelete(userId, sds);
            var affectedRows = UpdateDSProperties(dsInfo.dataSourceId, sds.properties);

            // An UpdateDSProperties result of 0 is the success path; any other value falls to the
            // throw at the end.
            if (affectedRows == 0)
            {
                JObject JsonObj = mgr.GetJsonObject(dsInfo, sds, null, false, userId, schema);

                // When the datasource's coreAttribute marks it as database-only, the database
                // write alone counts as success.
                if (CollectionHandler.ignoreAnyServerCall(dsInfo.coreAttribute))
                {
                    LogUtil.getLogger().DebugLvl("EdiscoveryHelper:UpdateDataBlendingConfigForDS", DebugLevel.Debug2, "Current datasource " + dsInfo.dataSourceName + " has attribute set to db only, not required to make any servlets calls");
                    returnVal = true;
                }
                else
                {
                    // The servlet URL is taken from the search server assigned to the datasource's
                    // cloud and client.
                    string url = SEACommonUtils.getServletURL(SEACommonUtils.getSEAServer(dsInfo.cloudID, dsInfo.clientId).cIServerURL);
                    string jsonInput = JsonObj.ToString();
                    NameValueCollection urlParams = new NameValueCollection();
                    // The servlet reads the request kind from the TYPE parameter and the
                    // datasource JSON from "object".
                    urlParams.Add(TYPE, SeaConstants.RequestType.MANAGEDS.ToString());
                    urlParams.Add("object", jsonInput);
                    HttpResp svcResp = HttpUtil.HttpPostCollection(new HttpReq() { inputUrl = url, urlParams = urlParams, logReq = true, logResp = true });
                    // An empty body becomes null and is logged as a failure. A body that is not
                    // JSON makes JObject.Parse throw, and this method does not catch that.
                    JObject respObj = string.IsNullOrWhiteSpace(svcResp.responseString) ? null : JObject.Parse(svcResp.responseString);
                    if (respObj == null || !string.IsNullOrWhiteSpace(svcResp.exceptionStr))
                    {
                        string message = string.IsNullOrWhiteSpace(svcResp.exceptionStr) ? "Response object is null or errorResp exists" : svcResp.exceptionStr;
                        LogUtil.getLogger().DebugLvl("EdiscoveryHelper:UpdateDataBlendingConfigForDS", DebugLevel.Urgent, "Failed to update data source config. Reason [" + message + "]");
                    }
                    else if ((!SEACommonUtils.IsJTokenNullOrEmpty(respObj[SeaConstants.DataSourceConsts.error.ToString()]) && (int)respObj[SeaConstants.DataSourceConsts.error.ToString()][SeaConstants.DataSourceConsts.errorCode.ToString()] > 0) || (int)respObj[SeaConstants.DataSourceConsts.datasourceId.ToString()] == 0)
                    {
                        // Reached when the error object carries an errorCode above 0 or the
                        // servlet returns datasourceId 0. Either case counts as failure and leaves
                        // returnVal false.
                        LogUtil.getLogger().DebugLvl("EdiscoveryHelper:UpdateDataBlendingConfigForDS", DebugLevel.Urgent, "Failed to update data source config. Reason [" + (string)respObj[SeaConstants.DataSourceConsts.error.ToString()][SeaConstants.SchemaConsts.errorMessage.ToString()] + "]");
                    }
                    else
                    {
                        returnVal = true;
                    }
                }
            }
            else
            {
                // A failed database update throws rather than returning false, so callers must
                // handle both outcomes.
                throw new Exception(string.Format("Failed to update blending configuration in the Database for dsId [{0}]", dsInfo.dataSourceId));
            }

            return returnVal;
        }
    }
}
