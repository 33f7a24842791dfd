/*
 * Exports the items found for an e-discovery task and turns the export into a share link that is
 * stored on the task and emailed to the requester. It also checks a user's task permission through
 * a short-lived cache, pages a federated search, and checks that requested data sources belong to
 * the task's review set. Finally it builds the XML input for the task's approval workflow and
 * records the workflow id. The export path runs in order: download request, background save of the
 * download id, a blocking wait for the export file, share-link creation, then the task save. The
 * methods share the logged-in user (CurrentLoggedInUser), the audit dictionary AuditTrailDic and,
 * during workflow invocation, the property dictionary _propDic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Threading.Tasks;
using System.Diagnostics;
using System.IO;

using DM2WebDB;
using DM2WebBiz;
using CvXmlMsg;
using CvEntitiesMsg;
using DM2WebLib;
using DM2WebLib.DM2Cache;
using ICSharpCode.SharpZipLib.Zip;
using DM2ContentIndexingMsg;
using Redaction = com.pelvevel.biz.Ediscovery;

namespace com.pelvevel.biz.Ediscovery
{
    //------------------------------------------------------------------------------------------
    // This Class should be a Singleton or its methods must be declared as static
    // ------------------------------------------------------------------------------------------
    public partial class TaskManager
    {
        /// <summary>
        /// Starts the download in ExportForEDiscovery mode, then blocks until the export file
        /// exists, shares it and saves the link as the EDiscoveryShareLink task property. The
        /// returned response still reports failures in its errList, such as an empty file path. Any
        /// exception, including the 1003 errors thrown here for a missing task or an empty link, is
        /// logged and rethrown as a generic EDiscoveryActionException 1003.
        /// </summary>
        private DM2ContentIndexingDataContract.DownloadResp PerformEDiscoveryExport(DM2ContentIndexingDataContract.GResultItems listItem, int taskId, string userGUID, int userId)
        {
            DM2ContentIndexingDataContract.DownloadResp exportResp = null;
            try
            {
                DM2DownloadManager dmDownloadManager = new DM2DownloadManager(CurrentLoggedInUser);
                // The download manager's callbacks are wired back into this class: work-queue
                // events go to WorkQueueEventHandler, OneDrive export events are relayed to this
                // class's own subscribers (a no-op when there are none), and review-set lookups go
                // to CheckAndGetReviewSet, which validates data source ids against the task.
                dmDownloadManager.SendWorkQueue += new SendWorkQueueEventHandler(WorkQueueEventHandler);
                dmDownloadManager.ExportOneDriveFiles += new ExportOneDriveFilesEventHandler((s, a) => { ExportOneDriveFiles?.Invoke(s, a); });
                dmDownloadManager.GetReviewSetFromTaskId = CheckAndGetReviewSet;
                DM2ContentIndexingDataContract.DownloadRequest downloadRequest = new DM2ContentIndexingDataContract.DownloadRequest();
                downloadRequest.webconsoleData = new DM2ContentIndexingDataContract.WebConsoleDownloadRequest();
                downloadRequest.webconsoleData.webconsoleDownloadMode = DM2ContentIndexingDataContract.WebConsoleDownloadMode.ExportForEDiscovery;
                downloadRequest.webconsoleData.eDiscoveryTaskId = taskId;
                downloadRequest.userguid = userGUID;
                downloadRequest.listOfItems = listItem;
                exportResp = dmDownloadManager.Download(downloadRequest, userGUID);

                //Running export request successfully
                if (exportResp.errList == null || exportResp.errList.Count == 0 || exportResp.errList[0].errorCode == 0)
                {
                    // Adding downloadId property to the task as soon as guid has been created
                    string guid = exportResp.downloadId;
                    logger.DebugLvl("TaskManager:PerformEDiscoveryExport", 10, "DownloadId [{0}] for task [{1}]", taskId, guid);
                    // Saving the download id is fire-and-forget: the task is not awaited, its
                    // failures are only logged, and the id may not yet be stored when the later
                    // steps read the task.
                    Task.Run(() =>
                    {
                        logger.DebugLvl("TaskManager:PerformEDiscoveryExport", 10, "Start updating task info after export [{0}]", taskId);
                        try
                        {
                            Dictionary<string, string> tempDic = new Dictionary<string, string>();
                            tempDic.Add("EDiscoveryDownloadId", guid);
                            UpdateEDiscoveryTaskProperties(userId, taskId, tempDic);
                            logger.DebugLvl("TaskManager:PerformEDiscoveryExport", 10, "Done updating task info after export [{0}]", taskId);
                        }
                        catch (CreateTaskException ex)
                        {
                            logger.DebugLvl("TaskManager:PerformEDiscoveryExport", 1, "Failed to update task [{0}] with this downloadId [{1}]. Error: [{2}]", taskId, guid, ex.errorMessage);
                            logger.logException("TaskManager:PerformEDiscoveryExport", ex);
                        }
                        catch (Exception ex)
                        {
                            logger.logException("TaskManager:PerformEDiscoveryExport", ex);
                        }
                    });

                    // Starting a task and waiting on it at once keeps this call synchronous;
                    // ExportToShareLink returns an empty string instead of throwing when the job
                    // fails.
                    Task<string> fileTask = Task<string>.Factory.StartNew(() => { return ExportToShareLink(guid, taskId); });
                    fileTask.Wait();

                    string downloadedFilePath = fileTask.Result;
                    if (!string.IsNullOrWhiteSpace(downloadedFilePath))
                    {
                        // clientId may hold a comma-separated list, and only its first non-empty
                        // entry is used; for example ",12,15" gives "12".
                        var props = GetPropertiesDictionary(CurrentLoggedInUser.userId, taskId);
                        string clientId = string.Empty;
                        if (props.ContainsKey("clientId"))
                        {
                            string[] clientIds = props["clientId"].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            if (clientIds.Length != 0) clientId = clientIds[0];
                        }

                        logger.DebugLvl("TaskManager:PerformEDiscoveryExport", 10, "File path is {0} , clientId[{1}]", downloadedFilePath, clientId);
                        // The indexer throws when taskUserId is absent, and the outer catch turns
                        // that into error 1003.
                        string requestorEmailId = props["taskUserId"];
                        int clientIdValue = 0;
                        // Get Share file link
                        string shareLink = int.TryParse(clientId, out clientIdValue) ? GetSharedLink(clientIdValue, downloadedFilePath, requestorEmailId) : string.Empty;

                        if (!string.IsNullOrWhiteSpace(shareLink))
                        {
                            // The task is re-read so the saved request carries its full current
                            // property list, with the link replaced in place or appended and the
                            // change recorded in AuditTrailDic.
                            WebReportMsg.CommcellProfileTask task = GetTask(CurrentLoggedInUser.userId, taskId);
                            if (task != null)
                            {
                                if (task.taskProps == null) throw new Exception("Task properties cannot by empty.");
                                int index = task.taskProps.FindIndex(x => x.attrName.CompareTo("EDiscoveryShareLink") == 0);
                                if (index >= 0)
                                {
                                    AuditTrailDic.Add("EDiscoveryShareLink", string.Format("Set from [{0}] to [{1}]", task.taskProps[index].attrVal, shareLink));
                                    task.taskProps[index].attrVal = shareLink;
                                }
                                else
                                {
                                    AuditTrailDic.Add("EDiscoveryShareLink", string.Format("Set to [{0}]", shareLink));
                                    task.taskProps.Add(new WebReportMsg.ProfileTaskProp() { attrName = "EDiscoveryShareLink", attrVal = shareLink });
                                }

                                logger.DebugLvl("TaskManager:PerformEDiscoveryExport", 10, "Saving link[{0}] to the task properties [{1}]", shareLink, taskId);
                                WebReportMsg.CommcellProfileReq req = new WebReportMsg.CommcellProfileReq()
                                {
                                    entity = WebReportMsg.ProfileEntity.ePROF_TASK,
                                    operation = CommonMsg.OperationType.eModifyProperties,
                                    tasks = new List<WebReportMsg.CommcellProfileTask>() { task }
                                };

                                // The notice goes to the task's "email" property with the task
                                // owner copied; a failure here is only logged and does not prevent
                                // the save below.
                                try
                                {
                                    EDiscoveryEmail.EDiscoveryEmailSet emailToRequester = new EDiscoveryEmail.EDiscoveryEmailSet();
                                    emailToRequester.alternateSendToUserEmail = task.taskProps.Where(t => t.attrName == "email").FirstOrDefault().attrVal;
                                    emailToRequester.sendCcUserId = GetTaskOwnerId(taskId);
                                    emailToRequester.emailType = EDiscoveryEmail.EDiscoveryEmailType.SharedLinkAvailableNotice;
                                    emailToRequester.shareLink = shareLink;

                                    SendEDiscoveryEmail(taskId, string.Empty, new List<EDiscoveryEmail.EDiscoveryEmailSet>() { emailToRequester });
                                }
                                catch (Exception ex)
                                {
                                    logger.logException("TaskManager:PerformEDiscoveryExport", ex);
                                }

                                // As soon as we got a link update the task properties
                                SaveTaskToDatabase(userId, req, GdprRequestType.Update, true);
                            }
                            else
                            {
                                throw new EDiscoveryActionException(1003, string.Format("Task not found task Id [{0}]", taskId));
                            }
                        }
                        else
                        {
                            throw new EDiscoveryActionException(1003, string.Format("Share link is emtpy [{0}]", taskId));
                        }
                    }
                    else
                    {
                        logger.DebugLvl("TaskManager:PerformEDiscoveryExport", 1, "Download file path is empty");
                        // The accepted download is reported as failed: errList is replaced with a
                        // single entry with code 1003, so any earlier entries are dropped.
                        exportResp.errList = new List<DM2ContentIndexingDataContract.Error>();
                        exportResp.errList.Add(new DM2ContentIndexingDataContract.Error() { errLogMessage = "Download file path is empty", errorCode = 1003 });
                    }
                }
                else
                {
                    logger.DebugLvl("TaskManager:PerformEDiscoveryExport", 10, "Error running export request for task [{0}]", taskId);
                }

                return exportResp;

            }
            catch (Exception ex)
            {
                logger.logException("TaskManager:PerformEDiscoveryExport", ex);
                throw new EDiscoveryActionException(1003, string.Format("Failed to export items for task Id [{0}]", taskId));
            }
        }

        /// <summary>
        /// Builds the console root by cutting WebConsoleURL at "/webconsole": a value of
        /// X/webconsole/... gives X. If the value lacks that segment, IndexOf returns -1 and
        /// Substring throws. Returns null when no EDISCUSR user is found or the share response
        /// carries an error.
        /// </summary>
        private string GetSharedLink(int clientid, string filePath, string requestorEmailId)
        {
            string shareLink = null;

            object url = new dmGlobalParam().GetGlobalParam("WebConsoleURL");
            if (url == null)
            {
                throw new Exception("WebConsoleURL not found in DB.");
            }
            String CvWebRootUrl = ((string)url);
            String ConsoleRootUrl = CvWebRootUrl.Substring(0, CvWebRootUrl.IndexOf("/webconsole"));


            AppMsg.GetEDiscoveryClientPropertiesResponse ediscoveryClientPropertiesRepsonse = new AppMsg.GetEDiscoveryClientPropertiesResponse();
            eDiscovery appMgr = new eDiscovery();
            AppMsg.GetEDiscoveryClientPropertiesRequest ediscoveryClientPropertiesRequest = appMgr.getEDiscoveryClientRequest(AppMsg.ListPropertyLevels.CommcellLevelProperty, _localeId, CurrentLoggedInUser.userId, clientid, AppMsg.EDiscoverySubType.Invalid);
            XMLHelper.ReadXml(appMgr.getEDiscoveryClient(ediscoveryClientPropertiesRequest, _localeId, CurrentLoggedInUser.userId), ediscoveryClientPropertiesRepsonse);
            UserEntity ediscUser = null;
            // Scans the client's user capabilities for a user name starting with EDISCUSR; when
            // several match, the last one wins.
            if (ediscoveryClientPropertiesRepsonse != null && ediscoveryClientPropertiesRepsonse.eDiscoveryClientProp[0].eDiscoveryClientInfo.userCapabilities != null)
            {
                foreach (AppMsg.UserCapability uCapability in ediscoveryClientPropertiesRepsonse.eDiscoveryClientProp[0].eDiscoveryClientInfo.userCapabilities)
                {
                    if (uCapability != null && uCapability.user != null && uCapability.user.userName.StartsWith("EDISCUSR"))
                    {
                        ediscUser = uCapability.user;
                    }
                }
            }

            if (ediscUser != null)
            {
                // Get Share file link
                AppMsg.CreateShareFolderReq shareFileReq = new EDiscoveryFileHandling(CurrentLoggedInUser.userId).ProcessAndGetShareRequest(clientid, ediscUser, requestorEmailId, filePath);

                if (shareFileReq != null)
                {
                    ShareDataEventArgs argsShare = new ShareDataEventArgs(shareFileReq);
                    // The share is created by whichever handler subscribes to ShareFile, and its
                    // result is read back from argsShare.ShareFileResp after the invoke.
                    ShareFile?.Invoke(this, argsShare);
                    AppMsg.SharedFoldersResp appMgrMessage = argsShare.ShareFileResp;
                    // An error code above zero is only logged, so shareLink stays null.
                    if (appMgrMessage.resp != null && appMgrMessage.resp.errorCode > 0)
                    {
                        logger.DebugLvl("CVWebSvc::GetSharedLink", 1, "Error getting share link file Path is  [{0}]", appMgrMessage.resp.errorMessage);
                    }
                    else
                    {
                        if (appMgrMessage != null && appMgrMessage.shareInfo != null && appMgrMessage.shareInfo.browseInfo != null && appMgrMessage.shareInfo.browseInfo.emailInfo != null)
                        {
                            // The link is the console root followed directly by the browse URL
                            // from the share response.
                            shareLink = string.Format("{0}{1}", ConsoleRootUrl, appMgrMessage.shareInfo.browseInfo.emailInfo.browseUrl);
                            logger.DebugLvl("CVWebSvc::GetSharedLink", 2, "Share file Path is [{0}], input file [{1}] emailId[{2}]", shareLink, filePath, requestorEmailId);
                        }
                    }
                }
                else
                {
                    throw new Exception("Unable to get ProcessAndGetShareRequest.");
                }
            }
            return shareLink;
        }

        /// <summary>
        /// Delegates to dmConf, passing GetTaskPropertiesFromDB as the loader it calls when it
        /// needs the task's properties.
        /// </summary>
        private Dictionary<string, string> GetPropertiesDictionary(int userId, int taskId)
        {
            return dmConf.GetPropertiesDictionary(userId, taskId, GetTaskPropertiesFromDB);
        }

        private Dictionary<string, string> GetTaskPropertiesFromDB(int userId, int taskId)
        {
            WebReportMsg.CommcellProfileTask task = GetTask(userId, taskId);
            // A task with no properties fails with 1001. ToDictionary throws ArgumentException
            // when two properties share an attribute name.
            if (task.taskProps == null || task.taskProps.Count == 0) throw new EDiscoveryActionException(1001, string.Format("This task [{0}] hasn't been assigned a valid federated search", taskId));
            return task.taskProps.ToDictionary(t => t.attrName, t => t.attrVal);
        }

        /// <summary>
        /// Resolves the federated search handler named by the taskHandlerName property, fetches its
        /// info and returns the data source ids of its handlers as a set. Exactly one federated
        /// search info with at least one handler is required, otherwise 11204 is thrown. Other
        /// failures are rethrown as 1003.
        /// </summary>
        private Dictionary<int, int> GetDatasourceList(Dictionary<string, string> PropDic, int userId, int taskId)
        {
            string function = "TaskManager:GetDatasourceList";
            Dictionary<int, int> datasourceMapList = null;
            try
            {
                //Find all datasources belong to this federated datasourceId
                global::com.pelvevel.biz.sea.SearchHandler bizSearch = new global::com.pelvevel.biz.sea.SearchHandler();
                string handlerName = PropDic["taskHandlerName"];
                int dataSourceId = 0;
                // A handler id of zero or less means no federated handler with this name was
                // found.
                int searchHandlerId = helper.CheckIfExists(handlerName, DM2ContentIndexingMsg.SEDSType.TYPE_FEDERATED, ref dataSourceId);
                if (searchHandlerId <= 0) throw new EDiscoveryActionException(1001, string.Format("Failed to get federated datasource Id this taskid [{0}], user [{1}]", taskId, userId));

                logger.DebugLvl(function, 10, "Datasource Id retrieved: {0} for Federated Search Name {1}", searchHandlerId, handlerName);

                string CvError = string.Empty;
                global::com.pelvevel.biz.sea.DCubeDataContract.FederatedSearchInfos fsInfo = bizSearch.getFederatedSearchInfos(userId, searchHandlerId, 0, ref CvError);
                if (fsInfo == null || fsInfo.federatedSearchInfos == null || fsInfo.federatedSearchInfos.Count != 1
                                   || fsInfo.federatedSearchInfos[0].handlerInfos == null || fsInfo.federatedSearchInfos[0].handlerInfos.Count == 0)
                {
                    throw new EDiscoveryActionException(11204, string.Format("Failed to retrieve information for this datasourceid: {0}", searchHandlerId));
                }
                // Add datasources to an overall SEARCH datasource list HashMap
                datasourceMapList = fsInfo.federatedSearchInfos[0].handlerInfos.Select(h => h.dataSourceId).ToDictionary(t => t, t => t);
                if (datasourceMapList == null || datasourceMapList.Count == 0) throw new EDiscoveryActionException(11204, string.Format("There is no actual handlers or datasources assigned to this federated datasource {0}", searchHandlerId));

                logger.DebugLvl(function, 10, "Number of datasources: {0} retrieved from this datasource {1}", datasourceMapList.Count, searchHandlerId);

                return datasourceMapList;
            }
            catch (CreateTaskException ex)
            {
                logger.DebugLvl(function, 1, "Failed to get datasource list taskId: [{0}]. Failure:[{1}] ", taskId, ex.errorMessage);
                logger.logException(function, ex);
                throw new EDiscoveryActionException(ex.errorCode, ex.errorMessage);
            }
            catch (Exception ex)
            {
                logger.logException(function, ex);
                throw new EDiscoveryActionException(1003, string.Format("Failed to get list of Handlers for this taskid [{0}], user [{1}]. Failure: [{2}]", taskId, userId, ex.Message));
            }
        }

        /// <summary>
        /// Returns the path of the finished export file, or an empty string when the job does not
        /// end in Success or ArchiveIndingFailOrPartialSuccess. Exceptions are logged and
        /// swallowed, so callers must test for an empty path.
        /// </summary>
        private string ExportToShareLink(string downloadId, int taskId)
        {
            string function = "TaskManager:ExportToShareLink";

            string path = string.Empty;
            try
            {
                logger.DebugLvl(function, 1, "Running thread to get the path of downloadId [{0}]", downloadId);

                var dmAgent = new global::com.pelvevel.biz.restore.DownLoad();
                Task<DM2ContentIndexingDataContract.EJobStatus> task = Task.Run(() =>
                {
                    // Blocks until the download job ends, passing a new CvRedaction instance's
                    // ReceivedExtractedResultEntryFilename method to the poll.
                    return dmAgent.PollUntilCompleteToNewFileName(downloadId, new Redaction.CvRedaction().ReceivedExtractedResultEntryFilename);
                });
                task.Wait();
                var status = task.Result;
                if (status == DM2ContentIndexingDataContract.EJobStatus.Success || status == DM2ContentIndexingDataContract.EJobStatus.ArchiveIndingFailOrPartialSuccess)
                {
                    var props = GetTaskPropertiesFromDB(CurrentLoggedInUser.userId, taskId);
                    bool isRedactionEnabled;
                    // Redaction runs only when ENABLE_REDACTION parses as true through
                    // Boolean.TryParse ("true" in any case). Values such as "1" or "yes" leave it
                    // off. The redacted path uses the third item of the federated-search tuple, or
                    // 0 when no tuple is returned.
                    if (props?.ContainsKey("ENABLE_REDACTION") == true && Boolean.TryParse(props["ENABLE_REDACTION"], out isRedactionEnabled) && isRedactionEnabled)
                    {
                        var res = GetTaskFederatedSearch(taskId);
                        path = Redaction.Process(taskId, downloadId, res != null ? res.Item3 : 0);
                    }
                    else
                    {
                        path = dmAgent.GetDownLoadFilePath(CurrentLoggedInUser.userGUID, downloadId);
                    }
                }
                else
                {
                    logger.DebugLvl(function, 1, "Failing to get the path [{0}]", status);
                }
            }
            catch (CreateTaskException ex)
            {
                logger.logException(function, ex);
            }
            catch (Exception ex)
            {
                logger.logException(function, ex);
            }
            return path;
        }

        /// <summary>
        /// Caches each user and task permission result under "Task_{userId}_{taskId}". Bit 64 marks
        /// a cached entry and bit 2 grants access. A stored 83 (64+16+2+1) passes without a new
        /// check, while a stored 64 has bit 2 clear and throws 1006. With no cached entry, the
        /// permission is checked against the database and the outcome is cached with expiry
        /// argument 300.
        /// </summary>
        private void VerifyUserPrivilege(int taskId)
        {
            string cacheKey = string.Format("Task_{0}_{1}", CurrentLoggedInUser.userId, taskId);
            var cachedValue = CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.CvMessagingEventsManager);
            if (cachedValue != null && ((int)cachedValue & 64) == 64)
            {
                if (((int)cachedValue & 2) != 2)
                    throw new EDiscoveryActionException(1006, "User doesn't have privilege to execute this action");
            }
            else
            {
                if (!(new dmSecurity().CheckPermissionOnEntity(CurrentLoggedInUser.userId, 222, CvEntitiesMsg.EntityType.Task, taskId)))
                {
                    CacheImpl.AddWithExpiry(cacheKey, 64, CacheImpl.CacheEntity.CvMessagingEventsManager, 300, 0);
                    throw new EDiscoveryActionException(1006, "User doesn't have privilege to execute this action");
                }

                CacheImpl.AddWithExpiry(cacheKey, 83, CacheImpl.CacheEntity.CvMessagingEventsManager, 300, 0);
            }

            logger.DebugLvl("TaskManager:VerifyUserPrivilege", 10, "User [{0}] has permission to execute this action from taskId [{1}]", CurrentLoggedInUser.userName, taskId);
        }

        /// <summary>
        /// Pages the federated search 50 rows at a time. totalHits starts at 0, so the first
        /// request with start 0 always runs, and each parsed response resets totalHits. With 120
        /// hits, requests start at 0, 50 and 100, then 150 ends the loop. With exactly 100 hits, a
        /// final request starts at 100. On an error or an empty response the loop stops and the
        /// rows gathered so far are returned.
        /// </summary>
        private DM2ContentIndexingDataContract.GResultItems PerformSearch(int userId, int taskId, int searchHandlerId, string searchHandlerName, int ReviewSetId)
        {
            string function = "TaskManager:PerformSearch";
            DM2ContentIndexingDataContract.GResultItems finalResultItems = null;
            try
            {
                finalResultItems = new DM2ContentIndexingDataContract.GResultItems();
                finalResultItems.resultItem = new List<DM2ContentIndexingDataContract.GResultItem>();

                global::com.pelvevel.biz.sea.DCubeSearch.BaseSearch bizSearch = new global::com.pelvevel.biz.sea.DCubeSearch().getInstance(global::com.pelvevel.biz.sea.DCubeSearch.DCubeSearchType.Federated);
                string CvError = string.Empty;
                // The q parameter of every page is the consent condition built for the review set.
                string condition = GetConsentCondition(ReviewSetId);

                long totalHits = 0;
                for (uint i = 0; i <= totalHits; i += 50)
                {
                    global::com.pelvevel.biz.sea.DCubeDataContract.DCubeSearchRequest request = new global::com.pelvevel.biz.sea.DCubeDataContract.DCubeSearchRequest
                    {
                        searchParams = new List<global::com.pelvevel.biz.sea.DCubeDataContract.NameValuePair>
                    {
                        new global::com.pelvevel.biz.sea.DCubeDataContract.NameValuePair { key = "q", value = condition},
                        new global::com.pelvevel.biz.sea.DCubeDataContract.NameValuePair { key = "wt", value = "json"},
                        new global::com.pelvevel.biz.sea.DCubeDataContract.NameValuePair { key = "rows", value = 50.ToString()},
                        new global::com.pelvevel.biz.sea.DCubeDataContract.NameValuePair { key = "start", value = i.ToString() }
                    }
                    };

                    // The JSON response text comes back through the CvError ref string, not
                    // through the returned error.
                    DM2ContentIndexingMsg.Error err = bizSearch.PerformSearch(userId, searchHandlerId, searchHandlerName, null, request, ref CvError);
                    if (err == null || err.errorCode == 0)
                    {
                        if (!string.IsNullOrWhiteSpace(CvError))
                        {
                            logger.DebugLvl(function, 10, "Search handler Id : {0}", searchHandlerId);
                            // Parse JSON response
                            List<DM2ContentIndexingDataContract.GResultItem> tempItems = ParseResponse(CvError, out totalHits);
                            logger.DebugLvl(function, 10, "Number of hits: [{0}]", totalHits);
                            if (tempItems != null && tempItems.Count > 0)
                            {
                                finalResultItems.resultItem.AddRange(tempItems);
                            }
                            else
                            {
                                logger.DebugLvl(function, 10, "No hits from list");
                            }
                            // Only a successful, non-empty response reaches continue; every other
                            // case falls through to the log and the break.
                            continue;
                        }
                    }

                    logger.DebugLvl(function, 10, "Error submitting search query [{0}]", err?.errLogMessage);
                    break;
                }

                return finalResultItems;
            }
            catch (CreateTaskException ex)
            {
                logger.DebugLvl(function, 1, "Failed to perform search for this task {0} {1}", taskId, ex.errorMessage);
                throw new EDiscoveryActionException(ex.errorCode, string.Format("Failed to perform search for this task {0} {1}", taskId, ex.errorMessage));
            }
            catch (Exception ex)
            {
                logger.logException(function, ex);
                throw new EDiscoveryActionException(1003, string.Format("Failed to perform search for this task {0}. Failure: [{1}]", taskId, ex.Message));
            }
        }

        /// <summary>
        /// EdiscoveryQueryBuilder parses the JSON rows and also outputs the total hit count used
        /// for paging.
        /// </summary>
        private List<DM2ContentIndexingDataContract.GResultItem> ParseResponse(string response, out long totalHits)
        {
            return new global::com.pelvevel.biz.sea.EdiscoveryQueryBuilder().ParseResponse(response, out totalHits);
        }

        /// <summary>
        /// Replaces errList with a new list holding only this error, so earlier errors are
        /// discarded.
        /// </summary>
        private void AddError(DM2ContentIndexingDataContract.DownloadResp exportResp, int errorCode, string errorMessage)
        {
            DM2ContentIndexingDataContract.Error error = new DM2ContentIndexingDataContract.Error();
            error.errorCode = errorCode;
            error.errLogMessage = errorMessage;
            exportResp.errList = new List<DM2ContentIndexingDataContract.Error>();
            exportResp.errList.Add(error);
        }

        /// <summary>
        /// Used as the download manager's GetReviewSetFromTaskId callback. It returns 0 without
        /// checking anything when taskId is not positive or the id list is null or empty. Otherwise
        /// every requested data source must belong to the task's federated search (else 1001), and
        /// the reviewSetId property must parse as an integer. A missing reviewSetId key surfaces as
        /// 1003.
        /// </summary>
        private int CheckAndGetReviewSet(int taskId, List<int> datasourceIdList)
        {
            Dictionary<int, int> taskDsList;
            int ReviewSetId = 0;
            string function = "TaskManager:CheckAndGetReviewSet";
            try
            {
                if (taskId > 0 && datasourceIdList != null && datasourceIdList.Count > 0)
                {
                    int currentUserId = CurrentLoggedInUser.userId;
                    Dictionary<string, string> taskPropDic = GetPropertiesDictionary(currentUserId, taskId);

                    taskDsList = GetDatasourceList(taskPropDic, currentUserId, taskId);

                    // Verify
                    datasourceIdList.ForEach(id =>
                    {
                        if (!taskDsList.ContainsKey(id)) throw new EDiscoveryActionException(1001, string.Format("This datasource [{0}] does not belong to this task [{1}]", id, taskId));
                    });

                    // Get Review set
                    if (!Int32.TryParse(taskPropDic["reviewSetId"], out ReviewSetId)) throw new EDiscoveryActionException(1001, string.Format("Failed to get reviewsetId this task [{0}]", taskId));
                }
                else
                {
                    logger.DebugLvl(function, 2, "Invalid input: taskId [{0}]. Failed to verify and get reviewsetId", taskId);
                }
                return ReviewSetId;
            }
            catch (CreateTaskException ex)
            {
                logger.DebugLvl(function, 1, "Failed to check and get review set.TaskId: [{0}]", taskId);
                logger.logException(function, ex);
                throw ex;
            }
            catch (Exception ex)
            {
                logger.logException(function, ex);
                throw new EDiscoveryActionException(1003, string.Format("Failed to get reviewset Id for this task {0}. Failure: [{1}]", taskId, ex.Message));
            }
        }

        /// <summary>
        /// Parses TaskId and checks the caller's permission before it loads the task properties
        /// into the shared _propDic field. A type, at least one approver and a custodian email are
        /// required, each missing one giving 1001, before the approval workflow starts. A
        /// non-numeric TaskId throws FormatException, which is logged and rethrown like every other
        /// failure.
        /// </summary>
        public AppMsg.EDiscoveryActionResp InvokeWorkflow(string TaskId, string extraCopyKey)
        {
            string function = "TaskManager:InvokeWorkflow";
            AppMsg.EDiscoveryActionResp WorkFlowIdInfo = new AppMsg.EDiscoveryActionResp();

            // The log level is read once, so the approver loop below runs only at level 10 or
            // higher.
            bool DEBUG = logger.GetLogLevel() >= 10;
            try
            {
                int taskId = int.Parse(TaskId);

                logger.DebugLvl(function, 10, "Received invoke workflow request for Task [{0}]", taskId);

                VerifyUserPrivilege(taskId);

                _propDic = GetPropertiesDictionary(CurrentLoggedInUser.userId, taskId);

                logger.DebugLvl(function, 10, "Number of properties for Task [{0}] is [{1}]", taskId, _propDic.Count);

                if (!_propDic.ContainsKey("type") || string.IsNullOrEmpty(_propDic["type"])) throw new EDiscoveryActionException(1001, string.Format("There is no task type in this task's properties. Task Id [{0}]", taskId));
                var type = _propDic["type"];

                logger.DebugLvl(function, 10, "Task [{0}], type [{1}]", taskId, type);

                List<string> ApprovalList = LoadInvestigator(taskId, "Approvers", false);
                if (ApprovalList == null || ApprovalList.Count == 0) throw new EDiscoveryActionException(1001, string.Format("There is no approvers assigned in this task's properties. Task Id [{0}]", taskId));

                if (DEBUG)
                {
                    ApprovalList.ForEach(t =>
                    {
                        logger.DebugLvl(function, 10, "Task [{0}], approver [{1}]", taskId, t);
                    });
                }

                if (!_propDic.ContainsKey("email") || string.IsNullOrEmpty(_propDic["email"])) throw new EDiscoveryActionException(1001, string.Format("There is no custodian's email in this task's properties. Task Id [{0}]", taskId));
                var custodianUserEmail = _propDic["email"];

                logger.DebugLvl(function, 10, "Start running workflow for task [{0}]", taskId);

                WorkFlowIdInfo = RunTaskWorkFlowRequest(CurrentLoggedInUser.userId, taskId, type, ApprovalList, custodianUserEmail);
            }
            catch (CreateTaskException ex)
            {
                logger.DebugLvl(function, 1, "Failed to invoke workflow [{0}]", TaskId);
                logger.logException(function, ex);
                throw ex;
            }
            catch (Exception ex)
            {
                logger.logException(function, ex);
                throw ex;
            }
            return WorkFlowIdInfo;
        }

        private AppMsg.EDiscoveryActionResp RunTaskWorkFlowRequest(int userId, int taskId, string taskType, List<string> ApprovalList, string custodianUserEmail)
        {
            string function = "TaskManager:RunTaskWorkFlowRequest";
            // Runs the workflow named "GDPR task approval". A response with a zero jobId or a
            // nonzero errorCode is still returned, so the caller must check it.
            AppMsg.EDiscoveryActionResp jobInfo = RunActionWorkFlow("GDPR task approval", userId, BuildWorkFlowInput(taskId, taskType, ApprovalList, custodianUserEmail), false);

            if (jobInfo.errorCode == 0 && jobInfo.jobId != 0)
            {
                logger.DebugLvl(function, 10, "Workflow Id [{0}], task [{1}], user [{1}]", jobInfo.jobId, taskId, userId);
            }
            else
            {
                logger.DebugLvl(function, 10, "Error happend when invoking workflow for task [{0}], user [{1}]", taskId, userId);
            }

            return jobInfo;
        }

        /// <summary>
        /// Builds the workflow input XML. Under the root element come the operation type, the task
        /// id, one approver element per approver name that resolves to a user GUID, and finally a
        /// notify element holding the custodian email. Empty names, unresolved users and users
        /// without a GUID are skipped silently; for example, approvers "a", "" and an unknown "b"
        /// yield one approver element.
        /// </summary>
        private string BuildWorkFlowInput(int taskId, string taskType, List<string> ApprovalList, string custodianUserEmail)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement inputNode = doc.CreateElement(WorkflowInput.inputs.ToString());
            doc.AppendChild(inputNode);

            XmlElement typeNode = doc.CreateElement(WorkflowInput.INP_OPERATION_TYPE);
            typeNode.InnerText = taskType;
            inputNode.AppendChild(typeNode);

            XmlElement taskIdNode = doc.CreateElement(WorkflowInput.INP_TASK_ID);
            taskIdNode.InnerText = string.Format("{0}", taskId);
            inputNode.AppendChild(taskIdNode);

            ApprovalList?.ForEach(t =>
            {
                if (!string.IsNullOrEmpty(t))
                {
                    // Each approver name is looked up in the logged-in user's session, and only
                    // the first returned user's GUID is used.
                    XmlDocument sDoc = SecurityAPI.Impersonation.GetUserByName(CurrentLoggedInUser.sessionId, CurrentLoggedInUser.userId, t);
                    if (sDoc != null)
                    {
                        SecurityAPI.SecurityResp resp = Utility.ReadSecurityRespXml(sDoc);
                        if (resp != null && resp.users != null && resp.users.Count > 0 && !string.IsNullOrWhiteSpace(resp.users[0].userGUID))
                        {
                            XmlElement item = doc.CreateElement(WorkflowInput.INP_APPROVER_USERS);
                            item.InnerText = resp.users[0].userGUID;
                            inputNode.AppendChild(item);
                        }
                    }
                }
            });
            XmlElement teamAdmin = doc.CreateElement(WorkflowInput.INP_NOTIFY_USERS);
            teamAdmin.InnerText = custodianUserEmail;
            inputNode.AppendChild(teamAdmin);

            string inputDoc = doc.OuterXml;

            logger.DebugLvl("EDiscovery:BuildWorkFlowInput", 10, "GDPR approval input: [" + inputDoc + "]");
            return inputDoc;
        }

        /// <summary>
        /// Stores the workflow id as the WorkFlowId task property. Failures, including a missing
        /// task, are logged and swallowed.
        /// </summary>
        private void UpdateTaskProgress(int userId, int taskId, long workFlowId)
        {
            string function = "TaskManager:UpdateTaskProgress";
            try
            {
                WebReportMsg.CommcellProfileTask task = GetTask(userId, taskId);

                WebReportMsg.CommcellProfileReq req = new WebReportMsg.CommcellProfileReq();
                req = new WebReportMsg.CommcellProfileReq()
                {
                    entity = WebReportMsg.ProfileEntity.ePROF_TASK,
                    operation = CommonMsg.OperationType.eModifyProperties,
                    tasks = new List<WebReportMsg.CommcellProfileTask>()
                };

                // The saved task carries the original taskInfo plus only the single WorkFlowId
                // property, sent as a modify-properties request rather than the full property
                // list.
                WebReportMsg.CommcellProfileTask taskProp = new WebReportMsg.CommcellProfileTask();
                taskProp.taskInfo = task.taskInfo;
                taskProp.taskProps = new List<WebReportMsg.ProfileTaskProp>();
                taskProp.taskProps.Add(new WebReportMsg.ProfileTaskProp() { attrName = "WorkFlowId", attrVal = workFlowId.ToString() });
                // The audit dictionary is cleared first, so only the WorkFlowId change is audited.
                // The existing entry, or null when absent, lets AddNewAuditChange record the old
                // value.
                AuditTrailDic.Clear();
                var AcceptedField = task.taskProps.Where(t => t.attrName == "WorkFlowId").FirstOrDefault();
                AddNewAuditChange(AcceptedField, "WorkFlowId", workFlowId.ToString());

                logger.DebugLvl(function, 10, string.Format("Updating task [{0}], ", taskId) + string.Format("user [{0}] with property [{1}], value [{2}]", userId, "WorkFlowId", workFlowId));
                req.tasks.Add(taskProp);
                SaveTaskToDatabase(userId, req, GdprRequestType.Update, true);
            }
            catch (Exception ex)
            {
                logger.logException(function, ex);
            }
        }
    }
}
