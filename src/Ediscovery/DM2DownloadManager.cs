/*
 * Runs eDiscovery downloads of review-set items as a subclass of DownloadManager, overriding hooks
 * of the base download flow that Download starts through PerformDownload in eDiscovery mode.
 * Validation finds the review set through the GetReviewSetFromTaskId delegate and gives
 * OfficeOnline, LiveBrowse and OfficeOneDrive items hashed ResultItemIDs. The metadata-fetch and
 * restore-offset hooks hold those items aside for the base call and then append them back.
 * AddDownloadItems sends online and crawled OneDrive items to online export managers, and
 * LiveBrowse items to each source client through the SendWorkQueue event. The files that come back
 * are either recorded against their result items through fileNameToResultSetId and
 * resultSetIdToDestination, or copied to NewLocationFullPath.
 */
using CvEntitiesMsg;
using CvManagedUtilities;
using CVManagedUtilities;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.CustomGen;
using DM2WebLib.Utils;
using System.Xml.Xsl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Web;
using System.Transactions;
using pelvevel.utils;
using System.Web;
using System.Net;
using globalPreferences;
using TMMsgDataContract;
using System.Threading.Tasks;
using com.pelvevel.biz.common;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.restore;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.sea.DCubeDataContract;
using System.IO;
using Error = DM2ContentIndexingDataContract.Error;
using Container = DM2ContentIndexingDataContract.Container;
using GResultItem = DM2ContentIndexingDataContract.GResultItem;
using GResultItems = DM2ContentIndexingDataContract.GResultItems;
using SEDSType = DM2ContentIndexingMsg.SEDSType;
using SiteMode = DM2ContentIndexingDataContract.SiteMode;
using CrawlType = TMMsgMsg.CrawlType;

namespace com.pelvevel.biz.Ediscovery
{
    /// <summary>
    /// Callers must subscribe SendWorkQueue and set GetReviewSetFromTaskId before downloading.
    /// Without a SendWorkQueue subscriber every live-browse client request reports failure. Without
    /// the delegate the review-set lookup yields 0 and ValidateDownloadReq throws.
    /// </summary>
    public class DM2DownloadManager : DownloadManager
    {
        /// <summary>
        /// Only ValidateDownloadReq logs through this logger; the other methods use the logger
        /// field below or GlobalInitializer directly.
        /// </summary>
        private EvDebugDM2Wrapper _logger = LogUtil.getLogger();

        /// <summary>
        /// Upper bound for the numeric suffix search in CopyFilesToLocation; if the name is still
        /// taken when the search reaches it, the copy throws.
        /// </summary>
        private const int MAX_FILE_SAME_NAME = 10000;
        
        // Dictionary <FileName, ResultSetId>
        private Dictionary<string, string> fileNameToResultSetId = new Dictionary<string, string>();
        // Dictionary <ResultSetId, Destination> - for updating DMResultSet table
        private Dictionary<string, string> resultSetIdToDestination = new Dictionary<string, string>();

        EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();

        /// <summary>
        /// Its userId is passed to every DatasourceHandler.GetDataSourceInfo lookup in this class.
        /// </summary>
        private CvEntitiesMsg.UserEntity _currentLoggedInUser;

        /// <summary>
        /// Only read for logging in ValidateDownloadReq; the review set is resolved from
        /// downloadReq.webconsoleData.eDiscoveryTaskId instead.
        /// </summary>
        private int taskId;

        public int TaskId
        {
            get { return taskId; }
            set { taskId = value; }
        }

        /// <summary>
        /// A subscriber must set EventResult on the WorkQueueEventArgs; OnSendWorkQueueEvent reads
        /// it after raising the event and treats it as the send result.
        /// </summary>
        public event SendWorkQueueEventHandler SendWorkQueue;
        /// <summary>
        /// Re-raised from each OneDriveOnlineDataDownloadManager that AddDownloadItems creates,
        /// with that manager's sender and arguments.
        /// </summary>
        public event ExportOneDriveFilesEventHandler ExportOneDriveFiles;

        /// <summary>
        /// Store the destination path for copy to location
        /// </summary>
        public bool IsCopyLocation = false;
        /// <summary>
        /// Target folder used by CopyFilesToLocation when IsCopyLocation is true; IsCopyLocation
        /// also stops DownloadSingleFile from recording renamed files in fileNameToResultSetId.
        /// </summary>
        public string NewLocationFullPath = null;

        /// <summary>
        /// Receives the task id and the distinct datasource ids of the request and returns a review
        /// set id; ValidateDownloadReq rejects any value of 0 or less.
        /// </summary>
        public delegate int GetReviewSetByTaskIdDelegate(int taskId, List<int> datasourceList);
        /// This would be set by subscriber
        public GetReviewSetByTaskIdDelegate GetReviewSetFromTaskId;

        /// <summary>
        /// A null user is rejected at once with DownloadException code 1006, because later
        /// datasource lookups need its userId.
        /// </summary>
        public DM2DownloadManager(CvEntitiesMsg.UserEntity currentLoggedInUser) 
        {
            if (currentLoggedInUser == null)
            {
                throw new DownloadException(1006u, 
                    "Failed to get current logged in user");
            }
            _currentLoggedInUser = currentLoggedInUser;
        }
        
        /// <summary>
        /// A datasource whose crawltype property is missing or not an integer counts as
        /// CrawlType.Crawl. Crawl datasources are reported as already restored; all others defer to
        /// the base check.
        /// </summary>
        protected override bool IsItemAlreadyRestored(GResultItem item)
        {
            DatasourceHandler dsHandler = new DatasourceHandler();
            string s = dsHandler.GetDataSourceProperty(item.dataSourceId, "crawltype");
            int crawlType = int.TryParse(s, out crawlType) ? crawlType : (int)CrawlType.Crawl;

            if (crawlType == (int)CrawlType.Crawl)
            {
                return true;
            }

            return base.IsItemAlreadyRestored(item);
        }
        
        /// <summary>
        /// Calls the base first to get the downloadId, then makes three passes over the original
        /// items: OfficeOnline items, OfficeOneDrive datasources of crawl type, and LiveBrowse
        /// items. The online passes narrow downloadReq.listOfItems.resultItem to their own items
        /// for the export manager and then put the full list back, so the base list is intact on
        /// return.
        /// </summary>
        protected override DownloadResp AddDownloadItems(DownloadRequest downloadReq)
        {
            DM2ContentIndexingDataContract.DownloadResp resp = new DM2ContentIndexingDataContract.DownloadResp(); ;
            string downloadGuid = string.Empty;
            resp = base.AddDownloadItems(downloadReq);
            downloadGuid = resp.downloadId;
            
            List<GResultItem> allOriginalItems = downloadReq.listOfItems.resultItem;
            // 1. Check online mode items first
            List<GResultItem> OneDriveItems = allOriginalItems.Where(t => t.appType == (int)DM2AppType.OfficeOnline).ToList();
            if (OneDriveItems != null && OneDriveItems.Count > 0)
            {
                downloadReq.listOfItems.resultItem = OneDriveItems;
                // containerDetails.resultSetContainer here is the review set that
                // ValidateDownloadReq stored.
                DownloadResp restoreResponse = new OnlineDataDownloadManager().TriggerExportOnlineData(downloadGuid,
                    containerDetails.resultSetContainer, downloadReq);
                if (restoreResponse.errList != null && restoreResponse.errList.Count > 0)
                {
                    // When resp has no errors it takes the export's whole error list. Otherwise
                    // only the export's first error message is appended to resp's first error, and
                    // the export's other errors are not carried over.
                    resp.errList = resp.errList ?? new List<Error>();
                    if (resp.errList.Count == 0) {
                        resp.errList = restoreResponse.errList;
                    }else {
                        resp.errList[0].errLogMessage += restoreResponse.errList[0].errLogMessage;
                    }
                }
                // verify if a file has been restored successfully and update in respective db!
                downloadReq.listOfItems.resultItem = allOriginalItems;
            }

            // checking for onedrive files...
            // restoring
            var dataSourceIds = allOriginalItems.GroupBy(x => x.dataSourceId);
            // single datasource is restored in single go!
            foreach (var dsItm in dataSourceIds)
            {
                // One lookup and at most one export per datasource id, since the items were
                // grouped by dataSourceId.
                DatasourceHandler dsHandler = new DatasourceHandler();
                DataSourceInfo dataSourceInfo = dsHandler.GetDataSourceInfo(_currentLoggedInUser.userId, dsItm.Key);
                // Declares crawlType and s together; s holds the parsed crawltype, or
                // CrawlType.Crawl when parsing fails.
                int crawlType, s = int.TryParse(dsHandler.GetDataSourceProperty(dsItm.Key, "crawltype"), out crawlType) ? crawlType : (int)CrawlType.Crawl;
                if (dataSourceInfo.dataSourceType == SEDSType.OfficeOneDrive && s == (int)CrawlType.Crawl)
                {
                    // Items with jobId 0 take their ciJobId before export. The grouping holds the
                    // same item objects, so this also changes the items in allOriginalItems.
                    dsItm.ToList().ForEach(t => t.jobId=t.jobId == 0 ? t.ciJobId : t.jobId);
                    downloadReq.listOfItems.resultItem = dsItm.ToList();
                    OneDriveOnlineDataDownloadManager odOnlineDownloadManager = new OneDriveOnlineDataDownloadManager();
                    // Forwards the inner manager's event to this instance's subscribers; the
                    // null-conditional call makes a missing subscriber harmless.
                    odOnlineDownloadManager.ExportOneDriveFiles += (sender, a) => ExportOneDriveFiles?.Invoke(sender, a);

                    DownloadResp restoreResponse = odOnlineDownloadManager.TriggerExportOnlineData(downloadGuid,
                        containerDetails.resultSetContainer, downloadReq);
                    if (restoreResponse.errList != null && restoreResponse.errList.Count > 0)
                    {
                        resp.errList = resp.errList ?? new List<Error>();
                        if (resp.errList.Count == 0)
                        {
                            resp.errList = restoreResponse.errList;
                        }
                        else
                        {
                            resp.errList[0].errLogMessage += restoreResponse.errList[0].errLogMessage;
                        }
                    }
                    // verify if a file has been restored successfully and update in respective db!
                    downloadReq.listOfItems.resultItem = allOriginalItems;
                }
            }

            // A live-browse failure does not abort the response: it becomes error 1003 carrying
            // the exception message.
            List<GResultItem> LiveBrowseItems = allOriginalItems.Where(t => t.appType == (int)DM2AppType.LiveBrowse).ToList();
            if (LiveBrowseItems != null && LiveBrowseItems.Count > 0)
            {
                try
                {
                    // resp.downloadId is the same value as downloadGuid taken from the base
                    // response.
                    ProcessLiveBrowseItems(LiveBrowseItems, resp.downloadId, downloadReq.userguid);
                }
                catch (Exception e)
                {
                    resp.errList = resp.errList ?? new List<Error>();
                    resp.errList.Add(new Error()
                    {
                        errorCode = 1003,
                        errLogMessage = e.Message
                    });
                }
                
                // verify if a file has been restored successfully and update in respective db!
                downloadReq.listOfItems.resultItem = allOriginalItems;
            }
            
            return resp;
        }

        /// <summary>
        /// Every request uses MultiItemDownload, whatever the request holds.
        /// </summary>
        protected override void CreateDownloadType(DownloadRequest downloadReq)
        {
            downloadType = new MultiItemDownload();
        }

        /// <summary>
        /// Needs PERMISSION_MANAGE on the result-set container. It reads
        /// containerDetails.resultSetContainer and downloadType, so it expects them to be set
        /// already, as ValidateDownloadReq and CreateDownloadType do.
        /// </summary>
        protected override void ValidateUserAccess(string userGuid)
        {
            // Check Task Access!
            dmContainer dmCont = new dmContainer();
            if (!dmCont.checkContainerAcces(userGuid,
                containerDetails.resultSetContainer.containerId, (int)DM2WebLib.XsltUtils.DM2ClientType.CONTAINER_TYPE_RESULTSET,
                dmContainer.Container_Access.PERMISSION_MANAGE))
            {
                throw new DownloadException((uint)DM2WebLib.DownloadErrorCode.NO_DOWNLOAD_PERMISSION,
                    "User does not have permission to download. ");
            }

            // MultiItem Validation
            downloadType.ValidateUserAccess(containerDetails, userGuid);
            // The base check runs only after both class-specific checks pass.
            base.ValidateUserAccess(userGuid);
        }

        
        /// <summary>
        /// Checks the request, resolves and stores the review set, and then rewrites identity
        /// fields of online, OneDrive and live-browse items in place, so later hooks see hashed
        /// ResultItemIDs.
        /// </summary>
        protected override void ValidateDownloadReq(DownloadRequest downloadReq)
        {
            base.ValidateDownloadReq(downloadReq);

            // Validate requested items
            // Primary requirement: all items should have datasource id
            var dataSourceIds = downloadReq.listOfItems.resultItem.Where(t => t.dataSourceId > 0)
                    .Select(t => t.dataSourceId).ToList();
            // Each item must have dataSourceId > 0. With three items where one has 0, the filtered
            // list has 2 entries, 2 != 3, and the request is rejected.
            if (dataSourceIds == null || dataSourceIds.Count == 0 || dataSourceIds.Count != downloadReq.listOfItems.resultItem.Count)
            {
                throw new DownloadException((uint)DM2ContentIndexingMsg.Error.ERROR_INVALID_INPUT,
                    "Not all requested items have valid datasourceId ");
            }

            // Temporary HACK !!!
            // Use TaskId to retrieve resultSetId
            List<int> distinctDSList = dataSourceIds.Distinct().ToList();
            // Through CheckAndReviewSet, which returns 0 when no delegate is set, so the check
            // below then throws.
            int reviewsetId = CheckAndReviewSet(downloadReq.webconsoleData.eDiscoveryTaskId, distinctDSList);
            _logger.DebugLvl("DM2DownloadManager:ValidateDownloadReq", 10, "Retrieved reviewset [{0}] for task [{1}]", reviewsetId, taskId);
            if (reviewsetId <= 0)
            {
                throw new DownloadException((uint)DM2ContentIndexingMsg.Error.ERROR_INVALID_INPUT,
                    "Failed to validate task detail to retrieve reviewset.");
            }

            dmContainer dmCont = new dmContainer();
            Container cont = dmCont.GetContainer(reviewsetId, string.Empty);
            // The container must exist and be a review set container; any other container type is
            // rejected.
            if (cont == null || (int)cont.containerType != (int)Container_Type.Review_Set_Container)
            {
                throw new DownloadException((uint)DM2ContentIndexingMsg.Error.ERROR_INVALID_INPUT,
                    "Could not validate review set.");
            }

            // Stored for ValidateUserAccess and AddDownloadItems, which read resultSetContainer.
            containerDetails.resultSetContainer = cont;
            // Items with appType 0 are treated as OfficeOnline and rewritten to that type.
            // ResultItemID becomes the MD5 of the app type number followed by filePath, aFileId 0
            // becomes -1, and an empty turboGuid becomes the MD5 of filePath.
            List<GResultItem> emails = downloadReq.listOfItems.resultItem.Where(
                t => t.appType == (int)DM2AppType.OfficeOnline || t.appType == 0).ToList();
            if (emails != null && emails.Count > 0)
            {
                emails.ForEach(t => {
                    string onlineModeItemID = string.Format("{0}{1}", (int)DM2ContentIndexingDataContract.DM2AppType.OfficeOnline, t.filePath);
                    t.ResultItemID = OnlineDataDownloadManager.GetMd5Hash(onlineModeItemID);
                    t.appType = (int)DM2AppType.OfficeOnline;
                    t.aFileId = t.aFileId == 0 ? -1 : t.aFileId;
                    t.turboGuid = string.IsNullOrEmpty(t.turboGuid) ? OnlineDataDownloadManager.GetMd5Hash(t.filePath) : t.turboGuid;
                });
            }
            // checking for onedrive files...
            List<int> oneDriveDsList = new List<int>();
            // Looks up the type of each distinct datasource once.
            distinctDSList.ForEach(t =>
            {
                if (new DatasourceHandler().GetDataSourceInfo(_currentLoggedInUser.userId,t).dataSourceType == SEDSType.OfficeOneDrive)
                {
                    oneDriveDsList.Add(t);
                }
            });
            if (oneDriveDsList.Count > 0)
            {
                // OneDrive items keep their appType and only get the hashed ResultItemID and the
                // aFileId default. group[t] always exists, since every id in oneDriveDsList came
                // from these items.
                Dictionary<int, List<GResultItem>> group = downloadReq.listOfItems.resultItem.GroupBy(t => t.dataSourceId)
                        .ToDictionary(g => g.Key, g => g.ToList());

                oneDriveDsList.ForEach(t =>
                {
                    group[t].ForEach(i =>
                    {
                        string onlineModeItemID = string.Format("{0}{1}", (int)DM2ContentIndexingDataContract.DM2AppType.OfficeOnline, i.filePath);
                        i.ResultItemID = OnlineDataDownloadManager.GetMd5Hash(onlineModeItemID);
                        i.aFileId = i.aFileId == 0 ? -1 : i.aFileId;
                    });
                });
            }

            List<GResultItem> liveBrowseItems = downloadReq.listOfItems.resultItem.Where(
                t => t.appType == (int)DM2AppType.LiveBrowse).ToList();
            if (liveBrowseItems != null && liveBrowseItems.Count > 0)
            {
                liveBrowseItems.ForEach(t => {
                    // The hash includes clientId, so the same path on two clients gives two
                    // different ids; a missing turboGuid is hashed from "clientId_filePath".
                    string onlineModeItemID = string.Format("{0}{1}{2}", (int)DM2ContentIndexingDataContract.DM2AppType.LiveBrowse, t.clientId, t.filePath);
                    t.ResultItemID = OnlineDataDownloadManager.GetMd5Hash(onlineModeItemID);
                    t.appType = (int)DM2AppType.LiveBrowse;
                    t.aFileId = t.aFileId == 0 ? -1 : t.aFileId;
                    t.turboGuid = string.IsNullOrEmpty(t.turboGuid) ? 
                        OnlineDataDownloadManager.GetMd5Hash(string.Format("{0}_{1}",t.clientId,t.filePath)) :
                        t.turboGuid;
                });
            }
        }

        /// <summary>
        /// Returns 0 when no delegate is set; override to resolve the review set another way.
        /// </summary>
        protected virtual int CheckAndReviewSet(int taskId, List<int> dataSourceList)
        {
            int reviewSetId = 0;
            if (GetReviewSetFromTaskId != null)
            {
                reviewSetId = GetReviewSetFromTaskId(taskId, dataSourceList);
            }
            return reviewSetId;
        }

        /// <summary>
        /// After the base submit, removes only the last error with code 9507 from the response;
        /// earlier 9507 entries stay, and any exception during removal is ignored.
        /// </summary>
        protected override DownloadResp SubmitPowerRestore(DownloadRequest downloadReq, DownloadResp response,
            SiteMode mode, bool folderRestore)
        {
            DownloadResp resp = base.SubmitPowerRestore(downloadReq, response,
            mode, folderRestore);
            try
            {
                if (resp.errList != null)
                {
                    // Skip online mode error items
                    int lastErrorIndx = -1;
                    // Scans from the end so the first match found is the last 9507 entry.
                    for (int i = resp.errList.Count - 1; i >= 0; i--)
                    {
                        if (resp.errList[i].errorCode == 9507)
                        {
                            lastErrorIndx = i;
                            break;
                        }
                    }
                    if (lastErrorIndx >= 0)
                    {
                        resp.errList.RemoveAt(lastErrorIndx);
                    }
                }
            }
            catch { }
            return resp;
        }

        /// <summary>
        /// Does not call the base. When no download container is set, or its guid is empty, the
        /// user's default export set is used.
        /// </summary>
        protected override void FillDefaultContainerDetails(string userguid, bool needRSolr)
        {
            // If missing destination set: use default user Export set!
            if (containerDetails.downloadContainer == null ||
                string.IsNullOrEmpty(containerDetails.downloadContainer.containerGuid))
            {
                containerDetails.downloadContainer = common.utils.GetDefaultExportSet(userguid
                    , -1);
            }
        }
        
        /// <summary>
        /// Never lets an exception escape. A DownloadException becomes an Error with its own code
        /// and the HTTP status chosen by SetHTTPResponse; any other exception becomes error 1003
        /// with HTTP 500 and its message as the status description.
        /// </summary>
        public override DownloadResp Download(DownloadRequest downloadReq, string userGuid)
        {
            string _FName = "DM2DownloadManager:Download";
            // Created up front so the catch blocks can attach errors even when PerformDownload
            // throws before returning a response.
            DownloadResp resp = new DownloadResp();
            try
            {
                UserGuid = userGuid;
                resp = PerformDownload(downloadReq, SiteMode.eDiscovery, false);
            }
            catch (DownloadException de)
            {
                GlobalInitializer.getLogger().logException(_FName, de);
                // build Error!
                Error err = common.utils.AddError((int)de.ErrorCode, de.ErrorMessage, _FName);
                if (resp.errList == null) resp.errList = new List<Error>();
                resp.errList.Add(err);

                SetHTTPResponse(de);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(_FName, e);
                // build Error!
                Error err = common.utils.AddError(1003, e.Message, _FName);
                if (resp.errList == null) resp.errList = new List<Error>();
                resp.errList.Add(err);

                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
            }
            return resp;
        }

        /// <summary>
        /// Moves OfficeOnline items, LiveBrowse items and items of crawled OneDrive datasources out
        /// of the list before the base metadata fetch, then appends them back. Order changes: [A
        /// normal, B LiveBrowse, C normal] comes back as [A, C, B].
        /// </summary>
        protected override void FetchMetaDataInfo(DM2ContentIndexingDataContract.DownloadRequest downloadReq)
        {
            var emailItems = downloadReq.listOfItems.resultItem.Where(t => t.appType == (int)DM2ContentIndexingDataContract.DM2AppType.OfficeOnline ||
               t.appType == (int)DM2ContentIndexingDataContract.DM2AppType.LiveBrowse).ToList();
            downloadReq.listOfItems.resultItem.RemoveAll(t => t.appType == (int)DM2AppType.OfficeOnline || t.appType == (int)DM2ContentIndexingDataContract.DM2AppType.LiveBrowse);

            var dataSourceIds = downloadReq.listOfItems.resultItem.GroupBy(x => x.dataSourceId);
            foreach (var dsItm in dataSourceIds)
            {
                DatasourceHandler dsHandler = new DatasourceHandler();
                DataSourceInfo dataSourceInfo = dsHandler.GetDataSourceInfo(_currentLoggedInUser.userId, dsItm.Key);
                // Same crawltype parse as in AddDownloadItems: a missing or non-numeric property
                // counts as Crawl.
                int crawlType, s = int.TryParse(dsHandler.GetDataSourceProperty(dsItm.Key, "crawltype"), out crawlType) ? crawlType : (int)CrawlType.Crawl;
                // if dataSource is onedrive, keep its items out of the metadata fetch
                if (dataSourceInfo.dataSourceType == SEDSType.OfficeOneDrive && 
                    s == (int)CrawlType.Crawl)
                {
                    // Moves the whole datasource group into the held-aside list, then removes it
                    // from the request.
                    emailItems.AddRange(downloadReq.listOfItems.resultItem.Where(t => t.dataSourceId == dsItm.Key).ToList());
                    downloadReq.listOfItems.resultItem.RemoveAll(t => t.dataSourceId == dsItm.Key);
                }
            }

            base.FetchMetaDataInfo(downloadReq);
            
            // append back all the emails!
            downloadReq.listOfItems.resultItem.AddRange(emailItems);
        }
        /// <summary>
        /// Same hold-aside pattern as FetchMetaDataInfo, but only OfficeOnline and LiveBrowse items
        /// are held out; OneDrive items go through the base sync.
        /// </summary>
        protected override void SyncRestoreOffset(GResultItems items)
        {
            var emailItems = items.resultItem.Where(t => t.appType == (int)DM2ContentIndexingDataContract.DM2AppType.OfficeOnline 
                || t.appType == (int)DM2ContentIndexingDataContract.DM2AppType.LiveBrowse).ToList();
            items.resultItem.RemoveAll(t => t.appType == (int)DM2AppType.OfficeOnline || t.appType == (int)DM2ContentIndexingDataContract.DM2AppType.LiveBrowse);
            base.SyncRestoreOffset(items);

            // append back all the emails!
            items.resultItem.AddRange(emailItems);
        }

        /// <summary>
        /// Codes 4003, ERROR_INVALID_INPUT and NO_DOWNLOAD_PERMISSION keep HTTP 200 with the error
        /// message as status description; any other code sets HTTP 500 without a description.
        /// </summary>
        protected virtual void SetHTTPResponse(DownloadException downloadEx)
        {
            switch (downloadEx.ErrorCode)
            {
                case 4003u:
                case (uint)DM2ContentIndexingMsg.Error.ERROR_INVALID_INPUT: // bad request
                case (uint)DM2WebLib.DownloadErrorCode.NO_DOWNLOAD_PERMISSION:
                    WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.OK;
                    WebOperationContext.Current.OutgoingResponse.StatusDescription = downloadEx.ErrorMessage;
                    break;
                default:
                    WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                    break;
            }
        }

        /// <summary>
        /// OfficeOnline items, LiveBrowse items and items from OfficeOneDrive datasources are never
        /// invalid here; the datasource lookup runs for every item, even when the appType alone
        /// decides.
        /// </summary>
        protected override bool IsItemInvalid(GResultItem item)
        {
            DatasourceHandler dsHandler = new DatasourceHandler();
            DataSourceInfo dataSourceInfo = dsHandler.GetDataSourceInfo(_currentLoggedInUser.userId, item.dataSourceId);

            if (item.appType == (int)DM2AppType.OfficeOnline
                || item.appType == (int)DM2AppType.LiveBrowse
                || dataSourceInfo.dataSourceType == SEDSType.OfficeOneDrive)
            {
                return false;
            }
           
            return base.IsItemInvalid(item);
        }
        
        /// <summary>
        /// Returns no retry options.
        /// </summary>
        protected override string GetRetryOptionXML(DownloadRequest downloadReq)
        {
            return string.Empty;
        }

        /// <summary>
        /// Leaves the request and retry XML unchanged.
        /// </summary>
        protected override void FillDownloadRequest(DownloadRequest downloadReq, string retryOptionXML)
        {
            
        }

        protected void ProcessLiveBrowseItems(List<GResultItem> items, string downloadId, string userGuid)
        {
            string _FName = "LiveBrowseDownLoad:Download";
            try
            {
                if (items == null || items.Count == 0)
                {
                    throw new Exception("Empty live browse item list to download");
                }
                Dictionary<int, List<GResultItem>> group = items.GroupBy(t => t.clientId)
                        .ToDictionary(g => g.Key, g => g.ToList());

                string restoreFolder = dmConf.getRestoreFolderPath();
                string destinationPathRoot = restoreFolder + "\\" + userGuid + "\\Download\\" + downloadId;
                // single datasource is restored in single go!
                List<int> failedClients = new List<int>();
                foreach (var clientItems in group)
                {
                    if (!ProcessLiveBrowseRequestForOneClient(clientItems.Value, clientItems.Key, userGuid, downloadId, destinationPathRoot))
                    {
                        failedClients.Add(clientItems.Key);
                    }
                }
                if (failedClients.Count > 0)
                {
                    throw new Exception(string.Format("Failed to download live browse items from clients [{0}]",
                        string.Join(",", failedClients)));
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(_FName, e);
                throw e;
            }
        }


        /// <summary>
        /// Reports failure by returning false instead of throwing: every exception inside is logged
        /// and turned into false. On success the fetched files go to ProceedFiles, either one file
        /// directly or all files of the extracted archive.
        /// </summary>
        public bool ProcessLiveBrowseRequestForOneClient(List<GResultItem> items, int srcClientId, 
            string UserGuid, string DownloadId, string parentFolder)
        {
            string _FName = "DM2DownloadManager:ProcessLiveBrowseDownloadForOneClient";
            bool result = true;
            try
            {
                if (items == null || items.Count == 0 || srcClientId <= 0 || string.IsNullOrEmpty(UserGuid)
                    || string.IsNullOrEmpty(DownloadId))
                {
                    throw new Exception("Invalid input for live browse download");
                }

                // The destination client is the one WebUtilities reports for this server, not the
                // source client.
                int destClientId = WebUtilities.getDestinationClientID(false);
                bool isSingleFileDownload = items.Count == 1;
                // Uses '/' when the parent folder contains any forward slash, otherwise '\'.
                string fileSeparator = (parentFolder.Contains("/")) ? "/" : "\\";

                // Step1: Ask SourceClient archieve/copy specified files to destinationClient
                // Step2: Destination Client Extract Zip file & copy extracted files to appropriate RestoreLocation using DM2WebLib Utils.
                WorkQueueReq workQueueReq = new WorkQueueReq();
                ProcessDownloadReq processDownloadReq = new ProcessDownloadReq();
                List<GResultItem> defaultFileItems = new List<GResultItem>();

                string destPath = string.Format("{0}{1}{2}{3}", parentFolder, fileSeparator
                    , srcClientId, fileSeparator);
                // Unique archive name such as "<guid>_12.zip"; replaced by the item's own leaf
                // name for a single-file download.
                string destFile = Guid.NewGuid().ToString() + "_" + srcClientId.ToString() + ".zip";
                
                workQueueReq.processDownload = true;
                processDownloadReq.destClientId = destClientId;
                processDownloadReq.destPath = destPath;
                processDownloadReq.destFile = destFile;
                processDownloadReq.paths = new List<DownloadPath>();
                foreach (GResultItem item in items)
                {
                    // Skip duplicated files with the same name
                    if (!isSingleFileDownload && fileNameToResultSetId.ContainsKey(item.fileName))
                    {
                        defaultFileItems.Add(item);
                        continue;
                    }
                    DownloadPath downLoadPath = new DownloadPath();
                    downLoadPath.localPath = item.filePath;
                    processDownloadReq.paths.Add(downLoadPath);
                    // Dictionary to store FileName => ResultSteId for updating dbs
                    fileNameToResultSetId[item.fileName] = item.ResultItemID;
                }

                // A single file comes back under its own leaf name, not as an archive, and is
                // never extracted.
                if (isSingleFileDownload)
                {
                    processDownloadReq.singleFile = true;
                    processDownloadReq.destFile = destFile = GetLeafFileName(items[0].fileName);
                }
                workQueueReq.processDownloadInfo = processDownloadReq;
                // True only when a subscriber handled the event and set EventResult.
                if (OnSendWorkQueueEvent(workQueueReq, srcClientId))
                {
                    // Extraction folder is destPath plus the archive name without ".zip", e.g.
                    // "...\12\<guid>_12\". It is only used on the multi-file path.
                    string tempDestinationPath = System.IO.Path.Combine(destPath, 
                        Path.GetFileNameWithoutExtension(destFile)) + fileSeparator;
                    string archieveFileOnDestclient = destPath + destFile;

                    // The work-queue call must have left the archive, or the single file, at
                    // destPath; if it is missing, the whole client counts as failed.
                    if (CVFile.Exists(archieveFileOnDestclient))
                    {
                        if (!isSingleFileDownload && !ZipUtil.ExtractTo(archieveFileOnDestclient, tempDestinationPath))
                        {
                            throw new Exception(string.Format("Failed to extract files [{0}]", archieveFileOnDestclient));
                        }
                        // Set-aside duplicates are fetched into the extraction folder before it is
                        // listed, so they are handed to ProceedFiles along with the extracted
                        // files.
                        if (defaultFileItems?.Count > 0)
                        {
                            DownloadSingleFile(defaultFileItems, tempDestinationPath, srcClientId, destClientId);
                        }
                        if (isSingleFileDownload)
                        {
                            ProceedFiles(new List<string>{archieveFileOnDestclient}, DownloadId);
                        }
                        else
                        {
                            // Lists the extraction folder recursively.
                            ProceedFiles(CVDirectory.GetAllFiles(tempDestinationPath, true).ToList(), DownloadId);
                        }
                    }
                    else
                    {
                        // log Serious error
                        throw new Exception(string.Format("Failed to download files from remote client: ClientId: [{0}]",
                                    srcClientId));
                    }
                }
                else
                {
                    // The exception thrown next is caught below, logged, and returns false.
                    result = false;
                    // log error
                    throw new Exception(string.Format("Failed to send request to remote client: ClientId: [{0}]",
                                srcClientId));
                }
            }
            catch (Exception e)
            {
                logger.logException(_FName, e);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// A download either records destinations in the database or copies files to
        /// NewLocationFullPath, never both.
        /// </summary>
        private void ProceedFiles(List<string> fileList, string downloadId)
        {
            if (!IsCopyLocation)
            {
                ProceedUpdateDB(fileList, downloadId);
            }
            else
            {
                logger.DebugLvl("DM2DownloadManager:ProceedUpdatingDB", 10, "It is copy to location request. No need to update " +
                    "DMResultSet and DMDownloadResultSet. Prepare to copy files to this location: [{0}]", NewLocationFullPath);
                CopyFilesToLocation(fileList);
            }
        }

        /// <summary>
        /// Maps each file's name, through fileNameToResultSetId, to its result item id and full
        /// path. resultSetIdToDestination belongs to the instance and is never cleared, so a later
        /// call sends the earlier entries again along with the new ones. A name without a mapping
        /// is only logged.
        /// </summary>
        private void ProceedUpdateDB(List<string> fileList, string downloadId)
        {
            string function = "DM2DownloadManager:ProceedUpdateDB";
            fileList.ForEach(file =>
            {
                // Keys must match this name, which is why DownloadSingleFile records renamed
                // duplicates under their numbered names.
                string fileName = CVFile.GetFileInfo(file, true, false).FileName;
                if (fileNameToResultSetId.ContainsKey(fileName))
                {
                    string resultSetId = fileNameToResultSetId[fileName];
                    if (!string.IsNullOrEmpty(resultSetId))
                    {
                        logger.DebugLvl(function, 10, "Update resultSetId [{0}] with destinationPath [{1}]",
                            resultSetId, file);
                        if (resultSetIdToDestination.ContainsKey(resultSetId))
                        {
                            resultSetIdToDestination[resultSetId] = file;
                        }
                        else
                        {
                            resultSetIdToDestination.Add(resultSetId, file);
                        }
                    }
                    else
                    {
                        logger.DebugLvl(function, 4, "Cannot find resultsetId for filename {0}", fileName);
                    }
                }
                else
                {
                    logger.DebugLvl(function, 4, "Filename {0} is not included in filename resultSetId mapping",
                        fileName);
                }
            });
            
            // Calls UpdateDestinationPath only when at least one mapping exists.
            if(resultSetIdToDestination.Count > 0)
                new OnlineDataDownloadManager().UpdateDestinationPath(resultSetIdToDestination, downloadId);
        }

        /// <summary>
        /// Copies each file into NewLocationFullPath under its own name, or under the first free
        /// numbered name. Any failure throws out of the ForEach, and the remaining files are not
        /// copied.
        /// </summary>
        private void CopyFilesToLocation(List<string> fileList)
        {
            string function = "DM2DownloadManager:CopyFilesToLocation";
            fileList.ForEach(file =>
            {
                CVFileInfo fileInfo = CVFile.GetFileInfo(file, true, false);
                string fileName = fileInfo.FileName;
                // Despite its name, sourcePath holds the target path inside NewLocationFullPath.
                string sourcePath = Path.Combine(NewLocationFullPath, fileName);
                // Copy directly the files if existing query does not have the file
                if (!CVFile.Exists(sourcePath))
                {
                    logger.DebugLvl(function, 10, "Copy {0} to {1}", file, sourcePath);
                    // Try to move file to new location
                    if(!CVFile.CopyFile(file, sourcePath, false, false))
                    {
                        throw new Exception(string.Format("Failed to copy {0} to this location {1}",
                            file, NewLocationFullPath));
                    }
                }
                // File with the same name exist in the query. Try to append the number to the file
                else
                {
                    logger.DebugLvl(function, 10, "Filename {0} already exists in {1}. Start building file name ",
                        fileName, NewLocationFullPath);
                    // Trace with "report.pdf" taken: "report(1).pdf" is checked; if it is taken
                    // too, the loop sets "report(1)" again and moves to index 2, then "report(2)"
                    // and index 3. A free "report(2).pdf" becomes the target.
                    int currentIndex = 1;
                    string currentFileName = Path.GetFileNameWithoutExtension(file);
                    string extension = fileInfo.Extension;
                    fileName = string.Format("{0}({1}){2}", currentFileName, currentIndex, extension);
                    sourcePath = Path.Combine(NewLocationFullPath, fileName);
                    while (CVFile.Exists(sourcePath) && currentIndex < MAX_FILE_SAME_NAME)
                    {
                        fileName = string.Format("{0}({1}){2}", currentFileName, currentIndex, extension);
                        sourcePath = Path.Combine(NewLocationFullPath, fileName);
                        currentIndex++;
                    }
                    // Too many files!
                    if (CVFile.Exists(sourcePath))
                    {
                        throw new Exception(string.Format("There are {0} files with same name: " +
                            "Filename {1}. Skip this file: {2}", currentIndex, fileInfo.FileName, file));
                    }
                    logger.DebugLvl(function, 10, "Copy {0} to {1}", file, sourcePath);
                    // Try to move file to new location
                    if (!CVFile.CopyFile(file, sourcePath, false, false))
                    {
                        throw new Exception(string.Format("Failed to copy file {0} to new location {1}",
                            file, NewLocationFullPath));
                    }
                }
            });
        }

        /// <summary>
        /// Serializes the request to XML and raises SendWorkQueue with token
        /// WORKTOKEN_DOWNLOAD_PATH for the source client. The result is the EventResult left by the
        /// handlers, and false when there are no subscribers.
        /// </summary>
        private bool OnSendWorkQueueEvent(WorkQueueReq wqReq, int srcClientId)
        {
            string _FName = "DM2DownloadManager:OnSendWorkQueueEvent";
            string wqReqXML = XMLHelper.encode(wqReq);
            bool retVal = false;
            logger.DebugLvl(_FName, 5, string.Format("Sending request to clientId [{0}], worktoken [{1}], XML [{2}]",
                srcClientId, WorkToken.WORKTOKEN_DOWNLOAD_PATH.ToString(), wqReqXML));
            if (SendWorkQueue != null)
            {
                WorkQueueEventArgs wqArgs = new WorkQueueEventArgs(wqReqXML, WorkToken.WORKTOKEN_DOWNLOAD_PATH,
                    srcClientId);
                SendWorkQueue(this, wqArgs);
                retVal = wqArgs.EventResult;
            }
            else
            {
                logger.DebugLvl(_FName, 1, "No subscribers for send workqueue download event");
                retVal = false;
            }
            logger.DebugLvl(_FName, 2, "Send workqueue result: [" + retVal.ToString() + "]");
            return retVal;
        }

        /// <summary>
        /// Fetches each item alone into destinationPath\temp under its leaf name, then moves it to
        /// destinationPath as "name(n).ext". dic keeps the last index used per leaf name in this
        /// call. For two "a.txt" items in an empty folder the results are "a(1).txt" and then
        /// "a(2).txt". A failed item throws, stops the rest, and leaves the temp folder in place.
        /// </summary>
        private void DownloadSingleFile(List<GResultItem> filelist,
            string destinationPath, int sourceClientId, int destClientId)
        {
            Dictionary<string, int> dic = new Dictionary<string, int>();
            string tempDest = System.IO.Path.Combine(destinationPath, "temp");
            CVDirectory.CreateDirectory(tempDest);
            filelist?.ForEach(f => {
                string leafName = GetLeafFileName(f.fileName);
                // The first occurrence searches from 0; repeats continue from the index stored for
                // that name.
                dic[leafName] = (dic.ContainsKey(leafName)) ? GetUpdatedIndex(leafName, dic[leafName], destinationPath) : GetUpdatedIndex(leafName, 0, destinationPath);
                string destFileName = string.Format("{0}({1}){2}", Path.GetFileNameWithoutExtension(leafName),
                    dic[leafName], Path.GetExtension(leafName));
                WorkQueueReq workQueueReq = new WorkQueueReq();
                workQueueReq.processDownload = true;
                workQueueReq.processDownloadInfo = new ProcessDownloadReq();
                workQueueReq.processDownloadInfo.destClientId = destClientId;
                workQueueReq.processDownloadInfo.destPath = tempDest;
                workQueueReq.processDownloadInfo.destFile = leafName;
                workQueueReq.processDownloadInfo.singleFile = true;
                workQueueReq.processDownloadInfo.paths = new List<DownloadPath>();
                workQueueReq.processDownloadInfo.paths.Add(new DownloadPath()
                {
                    localPath = f.filePath
                });
                string destinationFile = System.IO.Path.Combine(tempDest, leafName);
                if (OnSendWorkQueueEvent(workQueueReq, sourceClientId) && CVFile.Exists(destinationFile))
                {
                    CVFile.MoveFile(destinationFile, System.IO.Path.Combine(destinationPath, destFileName));
                    if (!IsCopyLocation)
                    {
                        // Recorded under the numbered name so ProceedUpdateDB can match the moved
                        // file to its result item.
                        fileNameToResultSetId[destFileName] = f.ResultItemID;
                    }
                }
                else
                {
                    throw new Exception(string.Format("Failed to send request to remote client: ClientId: [{0}], file: [{1}]",
                        sourceClientId, f.filePath));
                }
            });
            if (CVDirectory.Exists(tempDest))
            {
                CVDirectory.Delete(tempDest, true);
            }
        }

        /// <summary>
        /// Keeps the text after the last '/', '\' or ':'. "C:\docs\a.txt" gives "a.txt", a name
        /// without separators is returned whole, and null or empty input is returned unchanged. "."
        /// and ".." are rejected.
        /// </summary>
        private static string GetLeafFileName(string fileName)
        {
            string name = string.IsNullOrEmpty(fileName) ? fileName
                : fileName.Substring(fileName.LastIndexOfAny(new[] { '/', '\\', ':' }) + 1);
            if (name == "." || name == "..")
            {
                throw new Exception(string.Format("Invalid file name [{0}]", fileName));
            }
            return name;
        }

        /// <summary>
        /// Raises the index until "name(n).ext" does not exist in destinationPath, so the result is
        /// always above currentIndex. With "a.txt", start 0 and "a(1).txt" present, it returns 2.
        /// </summary>
        private int GetUpdatedIndex(string fn, int currentIndex, string destinationPath)
        {
            string fnc = Path.GetFileNameWithoutExtension(fn);
            string ext = Path.GetExtension(fn);
            do
            {
                currentIndex++;
                fn = string.Format("{0}({1}){2}", fnc, currentIndex, Path.GetExtension(ext));
            }
            while (CVFile.Exists(Path.Combine(destinationPath, fn)));
            return currentIndex;
        }
    }
}
