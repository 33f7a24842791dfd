/*
 * This class takes care of following download task:
 * 1. Add Search Items to download            : AddDownloadItems
 * 2. MultiItem Download...Item download
 * 3. Single File Download....File download
 * 4. Folder Download.....Folder Download
 * 5. Download Items: used to retry/redo till the download goes successful. 
 */

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using pelvevel.utils;
using CVGuiMsg;
using DM2WebCorrelateLib;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.CustomGen;
using com.pelvevel.biz.common;
using com.pelvevel.biz.legacy;
using UICachedMsgs = CVGuiMsg;
using com.pelvevel.biz.search;
using ItemIndexSyncRequest = DM2ContentIndexingDataContract.ItemIndexSyncRequest;
using Audit = com.pelvevel.biz.DM2Audit.Audit;
namespace com.pelvevel.biz.restore
{
    /// <summary>
    /// Abstract base for download requests; subclasses supply the download type, the retry-option
    /// XML and the Download entry point. A download runs through AddDownloadItems in this order:
    /// validate, create the download type, fill containers, fetch metadata, sync offsets, split
    /// items, update the database, submit. PerformDownload then hands the response to
    /// SubmitPowerRestore for the copy and zip step. The three item counters and the skip list
    /// belong to the instance, and nothing here resets the counters between calls.
    /// </summary>
    public abstract class DownloadManager
    {
        /// <summary>
        /// Set by the subclass in CreateDownloadType. PrepareRestoreItemsList, the before- and
        /// after-submit database hooks and SubmitPowerRestore all use it, so it must be assigned
        /// before any of them runs. AddDownloadItems calls CreateDownloadType right after
        /// validation for this reason.
        /// </summary>
        protected DownloadType downloadType;
        /// <summary>
        /// Not created here. FillDefaultContainerDetails reads its members without a null check, so
        /// a subclass must assign it before AddDownloadItems runs.
        /// </summary>
        protected ContainerDetails containerDetails;
        /// <summary>
        /// Counts items rejected by IsItemInvalid in PrepareRestoreItemsList. Like the other two
        /// counters, it only grows.
        /// </summary>
        int totalNumberOfItemsSkipped;
        /// <summary>
        /// Counts items found already restored when ForceRestore is off. Those items are still kept
        /// in the result list, but their paths go into the restored-path request.
        /// </summary>
        int totalNumberOfItemsRestored;
        /// <summary>
        /// Raised by the number of paths handed to the scheduler. The increment happens before the
        /// scheduler call, so it includes submissions that later fail with -1.
        /// </summary>
        int totalNumberOfItemsSubmitted;
        /// <summary>
        /// Passed unchanged into the index sync request built in SyncRestoreOffset; this class
        /// never assigns it.
        /// </summary>
        protected DM2ContentIndexingDataContract.ERetrieveAllContext retrieveContext;
        /// <summary>
        /// When true, SubmitPowerRestore ends by starting DownloadMonitor for the final download id
        /// and job id. This covers both the zip-only path and the commserv submit path.
        /// </summary>
        protected bool bStartMonitor;

        /// <summary>
        /// Read once, when the instance is built. At level 5 or above, AddDownloadItems logs the
        /// whole encoded response rather than a short marker.
        /// </summary>
        protected bool VERBOSE = GlobalInitializer.getLogger().GetLogLevel() >= 5;

        /// <summary>
        /// List of archive file ids whose items are skipped from download
        /// </summary>
        System.Collections.ArrayList listArchFiles = WebUtilities.getListofArcFilesTobeSkipped();

        /// <summary>
        /// Field initializers run here, so the log level and the archive-file skip list are each
        /// read once per instance and reused for all its downloads.
        /// </summary>
        protected DownloadManager()
        {
        }

        /// <summary>
        /// Called in AddDownloadItems after validation and before SetDownloadOptions. The override
        /// is expected to assign downloadType, which later steps dereference.
        /// </summary>
        protected abstract void CreateDownloadType(DM2ContentIndexingDataContract.DownloadRequest downloadReq);
        /// <summary>
        /// Its result goes to UpdateDownloadRetryOption while items are added. RetryDownload later
        /// reads the stored RETRY_OPTION column back and passes it to FillDownloadRequest.
        /// </summary>
        protected abstract string GetRetryOptionXML(DM2ContentIndexingDataContract.DownloadRequest downloadReq);
        /// <summary>
        /// Used only by RetryDownload. It rebuilds the request's options from the stored retry XML
        /// before the rebuilt request is passed to Download.
        /// </summary>
        protected abstract void FillDownloadRequest(DM2ContentIndexingDataContract.DownloadRequest downloadReq, string retryOptionXML);

        #region API

        /// <summary>
        /// Download Function..
        /// 
        /// </summary>
        /// <param name="downloadReq">Contains the list of search items to be downloaded.</param>
        /// <param name="userGuid"> Contains the UserGuid Id </param>
        /// <returns></returns>
        public abstract DM2ContentIndexingDataContract.DownloadResp Download(DM2ContentIndexingDataContract.DownloadRequest downloadReq, string userGuid);
        #endregion


        /// <summary>
        /// Stores Total Number of items Skipped for restore
        /// </summary>
        internal int TotalItemsSkipped
        {
            get { return this.totalNumberOfItemsSkipped; }
        }

        /// <summary>
        /// Stores Total Number of items Submitted for restore
        /// </summary>
        internal int TotalItemsSubmitted
        {
            get { return this.totalNumberOfItemsSubmitted; }
        }

        /// <summary>
        /// Stores Total Number of items already Restored
        /// </summary>
        internal int TotalItemsRestored
        {
            get { return this.totalNumberOfItemsRestored; }
        }

        /// <summary>
        /// Must be set before AddDownloadItems, because ValidateDownloadReq throws
        /// GENERROR_DM2_INVALID_USERGUID when it is null or empty. RetryDownload takes its own
        /// userGuid argument and does not assign this property.
        /// </summary>
        public string UserGuid
        {
            get;
            set;
        }

        #region Validation

        /// <summary>
        /// This method is called from ValidateDownloadReq.
        /// Logs the download request
        /// </summary>
        /// <param name="downloadReq"></param>
        protected virtual void PrintDownloadReq(DM2ContentIndexingDataContract.DownloadRequest downloadReq)
        {
            // Only called from ValidateDownloadReq after the null and empty checks, so
            // listOfItems.resultItem can be read here without guards.
            GlobalInitializer.getLogger().DebugLvl("PrintDownloadReq", 4, string.Format
                    ("=======Input params ...=======\n\t\tresultItem Count  : [{0}],userGuid : [{1}] ", downloadReq.listOfItems.resultItem.Count, this.UserGuid));
        }

        /// <summary>
        /// This method validates the inputs
        /// Checks for downloadReq is valid
        /// Checks if userguid is valid
        /// Checks if restore items list is more than allowed limit
        /// </summary>
        /// <param name="downloadReq"></param>
        protected virtual void ValidateDownloadReq(DM2ContentIndexingDataContract.DownloadRequest downloadReq)
        {
            // The item checks come before the user check. A null request, or a request with zero
            // items, always fails with DOWNLOADCANCELED, even when UserGuid is also missing.
            if (downloadReq == null || downloadReq.listOfItems == null || downloadReq.listOfItems.resultItem == null || downloadReq.listOfItems.resultItem.Count == 0)
            {
                throw new DownloadException((uint)pelvevel.biz.Enums.DownloadRestoreStatusEnum.DownloadRestoreErrorCode.DOWNLOADCANCELED, "There are no item to proceed for download");
            }

            if (string.IsNullOrEmpty(this.UserGuid))
            {
                throw new DownloadException((uint)ERRORCODE.GENERROR_DM2_INVALID_USERGUID, "UserGuid is null");
            }
            // Logging is placed after both checks so the item count it reads is known to exist.
            this.PrintDownloadReq(downloadReq);

            // The limit is read again on each call. The comparison is strictly greater, so with a
            // limit of 1000 a request of 1000 items passes and one of 1001 throws
            // DOWNLOADMORETHANLIMIT.
            int batchSizeLimit = WebUtilities.getBatchLimit();

            if (downloadReq.listOfItems.resultItem.Count > batchSizeLimit)
            {
                throw new DownloadException((uint)pelvevel.biz.Enums.DownloadRestoreStatusEnum.DownloadRestoreErrorCode.DOWNLOADMORETHANLIMIT, string.Format(
                    "Selected Items to restore {0} . You have exceeded restore item limits of {1}",
                     downloadReq.listOfItems.resultItem.Count, batchSizeLimit));
            }
        }

        /// <summary>
        /// Validates userguid access to commcell
        /// </summary>
        /// <param name="userGuid"></param>
        protected virtual void ValidateUserAccess(string userGuid)
        {
           
        }
        #endregion

        /// <summary>
        /// Fetch metadata of the items to be downloaded
        /// </summary>
        /// <param name="downloadReq"> </param>
        /// <returns></returns>
        protected virtual void FetchMetaDataInfo(DM2ContentIndexingDataContract.DownloadRequest downloadReq)
        {
           
            // Builds a metadata request around the caller's item list, then replaces
            // downloadReq.listOfItems with the enriched result. SyncRestoreOffset and
            // PrepareRestoreItemsList read the replaced list, not the original. This calls
            // SearchUtils directly rather than the GetMetaData overloads below.
            DM2ContentIndexingDataContract.GetResultItemsMetaDataReq req = new DM2ContentIndexingDataContract.GetResultItemsMetaDataReq();
            req.input = downloadReq.listOfItems;

            downloadReq.listOfItems = new SearchUtils().GetDataContractResultItemsMetaData(req);
        }

        /// <summary>
        /// Forwards with ignoreSync set to true.
        /// </summary>
        protected virtual DM2ContentIndexingDataContract.GResultItems GetMetaData( DM2ContentIndexingDataContract.GetResultItemsMetaDataReq req)
        {
            return this.GetMetaData(req, true);
        }

        protected virtual DM2ContentIndexingDataContract.GResultItems GetMetaData(DM2ContentIndexingDataContract.GetResultItemsMetaDataReq req, bool ignoreSync)
        {
            return new SearchUtils().GetDataContractResultItemsMetaData(req,ignoreSync);
        }
        /// <summary>
        /// Sync the Retrieve context restore count
        /// This is to update the visisted status so that same items will be appended in every retrieve batch
        /// </summary>
        /// <param name="items"> Result items</param>
        protected virtual void SyncRestoreOffset(DM2ContentIndexingDataContract.GResultItems items)
        {
            // Sends the items together with this instance's retrieveContext. AddDownloadItems
            // calls this right after FetchMetaDataInfo, so the synced items are the
            // metadata-filled ones.
            IndexUtil.SyncRestoreOffsets(new ItemIndexSyncRequest(items, this.retrieveContext, false, false, false));
            GlobalInitializer.getLogger().DebugLvl("DownloadManager:SyncRestoreOffset", 2, "SyncRestore offset done for all items..");
        }

        /// <summary>
        /// Function will take care of filling containers details with default value or retrieve from db
        /// </summary>
        /// <param name="userguid"></param>
        /// <param name="needRSolr"></param>
        protected virtual void FillDefaultContainerDetails(string userguid, bool needRSolr)
        {
            // Each container is filled on its own, and only when it is missing or has an empty
            // guid, so a caller-supplied guid is never replaced. AddDownloadItems then throws if
            // either is still missing after this.
            if (containerDetails.downloadContainer == null || string.IsNullOrEmpty(containerDetails.downloadContainer.containerGuid))
            {
                containerDetails.downloadContainer = pelvevel.biz.common.utils.GetDefaultExportSet(userguid);
            }

            if (containerDetails.resultSetContainer == null || string.IsNullOrEmpty(containerDetails.resultSetContainer.containerGuid))
            {
                // needRSolr arrives as true only when the request carries complianceData.
                containerDetails.resultSetContainer = pelvevel.biz.common.utils.GetDefaultReviewSet(userguid,-1,needRSolr);
            }
        }

        protected void InitResultItemData(ResultItemData resultItemData)
        {

           // Creates empty, non-null lists so PrepareRestoreItemsList can add to them without
           // checks. The searchId of 0 set here is overwritten with the job id right after this
           // call.
           DM2ContentIndexingDataContract.GResultItems tempResultItems = new DM2ContentIndexingDataContract.GResultItems();
            tempResultItems.resultItem = new List<DM2ContentIndexingDataContract.GResultItem>();

            InsertPowerRstSearchPathReq tempPowerResultItemPathRequest = new InsertPowerRstSearchPathReq();
            tempPowerResultItemPathRequest.paths = new List<PowerRstSearchItem>();
            tempPowerResultItemPathRequest.searchId = 0;

            InsertPowerRstSearchPathReq tempPowerRestoredItemPathRequest = new InsertPowerRstSearchPathReq();
            tempPowerRestoredItemPathRequest.paths = new List<PowerRstSearchItem>();
            tempPowerRestoredItemPathRequest.searchId = 0;

            resultItemData.PowerResultItemPathRequest = tempPowerResultItemPathRequest;
            resultItemData.PowerRestoredItemPathRequest = tempPowerRestoredItemPathRequest;
            resultItemData.ResultItems = tempResultItems;
        }

        /// <summary>
        /// Conditions checked for item to fit into downloadables
        /// Item should contain valid archfile Id
        /// Item shouldn't be present in the skip list
        /// </summary>
        protected virtual bool IsItemInvalid( DM2ContentIndexingDataContract.GResultItem item)
        {
            // Runs first. For example, an item with aFileId 0 is rejected here before the skip
            // list is consulted, and the caller counts it as skipped.
            if (item.aFileId <= 0)
            {
                GlobalInitializer.getLogger().DebugLvl("DownloadManager:IsItemInvalid", 2, " Archive FileID {0} is invalid for document {1} . Item Skipped...  ", item.aFileId, item.documentId);
                return true;
            }

            // A null skip list means no archive file is excluded by this check.
            if (listArchFiles != null)
            {
                // The skip list is compared by string, so aFileId 42 matches only an entry equal
                // to the text "42".
                if (listArchFiles.Contains(item.aFileId.ToString()))
                {
                   GlobalInitializer.getLogger().DebugLvl("DownloadManager:IsItemInvalid", 2, " Archive FileID is in invalid archive list.. Item Skipped. aFileId - [{0}], aFileOffset - [{1}], resultsetId - [{2}]", item.aFileId ,item.aFileOffset, item.ResultItemID);
                    return true;
                }
            }

            return false;
         }

        /// <summary>
        /// True only when three things hold: the status is ERSTCOMPLETED_OK or ERSTATUS_COPIED,
        /// metadata is present, and the destination file still exists. A copied item whose file was
        /// deleted returns false and is submitted again.
        /// </summary>
        protected virtual bool IsItemAlreadyRestored(DM2ContentIndexingDataContract.GResultItem item)
        {
            bool isCopied = false;
            if (item.restoreStatus == (int)DM2ContentIndexingDataContract.eRestoreState.ERSTCOMPLETED_OK || item.restoreStatus == (int)DM2ContentIndexingDataContract.eRestoreState.ERSTATUS_COPIED)
            {
                isCopied = item.metaData != null ? CVFile.Exists(item.metaData.destinationPath) : false;
            }

            return isCopied;
        }

        /// <summary>
        /// Splits the filtered items into two path requests tagged with jobId. Invalid items are
        /// counted and dropped. Every other item is added to ResultItems, and its path goes to
        /// either the already-restored request or the to-restore request. Only the to-restore
        /// request is submitted by AddDownloadItems.
        /// </summary>
        protected ResultItemData PrepareRestoreItemsList(DM2ContentIndexingDataContract.GResultItems resItemList, int jobId)
        {
            string functionName = "BaseDownloadMgr::PrepareRestoreItemsList";
            GlobalInitializer.getLogger().DebugLvl(functionName, 4, "Total Items before filter: [{0}]", resItemList.resultItem.Count);
            // FilterItems receives the list by ref and may shrink it. The before and after counts
            // are logged so dropped items can be traced.
            this.downloadType.FilterItems(ref resItemList);
            GlobalInitializer.getLogger().DebugLvl(functionName, 4, "Total Items after filter: [{0}]", resItemList.resultItem.Count);
            ResultItemData resultItemData = new ResultItemData();

           this.InitResultItemData(resultItemData);
            resultItemData.CommCellInfo = null;
            // Both requests carry the job id given to AddDownloadItems; the one-argument overload
            // passes 0.
            resultItemData.PowerResultItemPathRequest.searchId = jobId;
            resultItemData.PowerRestoredItemPathRequest.searchId = jobId;

            for (int i = 0; i < resItemList.resultItem.Count; i++)
            {
                DM2ContentIndexingDataContract.GResultItem resultItem = resItemList.resultItem[i];

                if (IsItemInvalid(resultItem))
                {
                    this.totalNumberOfItemsSkipped++;
                    continue;
                }

                PowerRstSearchItem powerResultItem = new PowerRstSearchItem();
                PowerRstSearchItem powerRestoredItem = new PowerRstSearchItem();

                powerResultItem.appId = resultItem.appId;
                powerResultItem.appType = resultItem.appType;
                powerResultItem.archiveFileId = (int)resultItem.aFileId;
                powerResultItem.archiveFileOffset = resultItem.aFileOffset;
                // The path record is built from the result item's fields. The fields below are
                // then adjusted for email and file-system items.
                powerResultItem.ccId = 0; //Set as 0, as the web console doesn't have any knowledge of CCID
                powerResultItem.ccNumber = resultItem.commcellNo;
                powerResultItem.exchLinkName = "";                                  //Set from DataContract
                powerResultItem.fileName = resultItem.fileName;                     //This is display file name
                powerResultItem.searchPathId = 0;                                   //This is not used anywhere
                powerResultItem.turboguid = resultItem.turboGuid;

                // documentId is copied only when non-empty, so an empty value leaves the record's
                // default in place.
                if(!String.IsNullOrEmpty(resultItem.documentId))
                {
                    powerResultItem.documentId = resultItem.documentId;
                }

                // For email items, exchLinkName takes the links value only when appSpecific, eMail
                // and links are all non-null; otherwise it stays empty. File-system items use
                // filePath as fileName instead of the display name.
                if (DM2WebLib.Utilities.isEmailTypeIDA(resultItem.appType, resultItem.dataType))
                {
                    DM2ContentIndexingDataContract.GAppSpecificResult emailApp = resultItem.appSpecific;
                    if (emailApp != null && emailApp.eMail != null && emailApp.eMail.links != null)
                    {
                        powerResultItem.exchLinkName = emailApp.eMail.links;
                    }
                }
                else if (DM2WebLib.Utilities.isFileSystemTypeIDA(resultItem.appType))
                {
                    powerResultItem.fileName = resultItem.filePath;
                }

                // ForceRestore skips the restored check. For an item marked copied whose file
                // still exists, ForceRestore off counts it as restored and routes its path to
                // PowerRestoredItemPathRequest. ForceRestore on routes it to
                // PowerResultItemPathRequest, so it is submitted again.
                bool bAlreadyRestored = !this.downloadType.ForceRestore  && this.IsItemAlreadyRestored(resultItem);

                if (bAlreadyRestored)
                {
                   this.totalNumberOfItemsRestored++;
                }

                //Item to be downloaded is added to this ResultItem List
                resultItemData.ResultItems.resultItem.Add(resultItem);
                // Picks which of the two requests receives this item's path, based on the
                // already-restored result.
                InsertPowerRstSearchPathReq prstItemPathRequest = bAlreadyRestored ? resultItemData.PowerRestoredItemPathRequest : resultItemData.PowerResultItemPathRequest;

                prstItemPathRequest.paths.Add(powerResultItem);

            }
            
            return resultItemData;
        }

        protected virtual void BeforeSubmitRestore(ref string downloadId, ResultItemData resultItemData, string userguid)
        {
            // downloadId is passed by ref, so the download type can assign it. AddDownloadItems
            // then uses the value returned here for the retry option, the submission and
            // response.downloadId.
            this.downloadType.UpdateDBBeforeSubmit(ref downloadId, resultItemData, userguid, containerDetails);
        }

        protected virtual void AfterSubmitRestore( string downloadId, string userguid, int jobId, InsertPowerRstSearchPathReq prsItem)
        {
           // Runs only after the scheduler returns a job id other than -1, and receives that
           // returned job id.
           this.downloadType.UpdateDBAfterSubmit( downloadId, userguid, jobId, prsItem);
        }

        /// <summary>
        /// Update retry option over download table
        /// </summary>
        /// <param name="downloadId"></param>
        /// <param name="retryOption"></param>
        protected virtual bool UpdateDownloadRetryOption(string downloadId, string retryOption)
        {
            // AddDownloadItems treats a false result as non-fatal and only logs it.
            return true;
        }

        /// <summary>
        /// Global Polymorphic Function AddDownloadItems
        /// Invoked by external interface. 
        /// </summary>
        /// <param name="downloadReq"></param>
        /// <returns></returns>
        protected virtual DM2ContentIndexingDataContract.DownloadResp AddDownloadItems(DM2ContentIndexingDataContract.DownloadRequest downloadReq)
        {
            // Starts a new download: job id 0 and an empty download id, which BeforeSubmitRestore
            // may replace.
            return this.AddDownloadItems(downloadReq, 0, String.Empty);
        }

       /// <summary>
        /// 
        /// Adds the SearchItems to be downloaded and submits the restore for them.
        /// If all items are already restored, starts the zip phase directly.
        /// </summary>
        /// <param name="downloadReq"></param>
        /// <param name="mode"></param>
        /// <param name="folderRestore"></param>
        /// <returns>Download response with the download id and job id</returns>
        protected virtual DM2ContentIndexingDataContract.DownloadResp PerformDownload(DM2ContentIndexingDataContract.DownloadRequest downloadReq,
            DM2ContentIndexingDataContract.SiteMode mode, bool folderRestore)
        {
            // AddDownloadItems rethrows its exceptions, so on failure SubmitPowerRestore is never
            // reached. On success, the response it receives already holds jobId and downloadId.
            DM2ContentIndexingDataContract.DownloadResp response = this.AddDownloadItems(downloadReq);
            response = this.SubmitPowerRestore(downloadReq, response, mode, folderRestore);
            return response;
        }

        /// <summary>
        /// Same as the three-argument overload with folderRestore false.
        /// </summary>
        protected DM2ContentIndexingDataContract.DownloadResp PerformDownload(DM2ContentIndexingDataContract.DownloadRequest downloadReq, DM2ContentIndexingDataContract.SiteMode mode) => PerformDownload(downloadReq, mode, false);

        protected virtual void SetDownloadOptions(DM2ContentIndexingDataContract.DownloadRequest downloadReq)
        {

        }

        /// <summary>
        /// This function...is the workhorse for adding download items to the download items table ..
        /// </summary>
        /// <param name="downloadReq"></param>
        /// <param name="jobId"></param>
        /// <param name="downloadId"></param>
        /// <returns>Download response with the download id and job id</returns>
        protected virtual DM2ContentIndexingDataContract.DownloadResp AddDownloadItems( 
            DM2ContentIndexingDataContract.DownloadRequest downloadReq, int jobId, string downloadId)
        {
            DM2ContentIndexingDataContract.DownloadResp response = new DM2ContentIndexingDataContract.DownloadResp();
            try
            {
                // Validation runs first so every later step can rely on a non-empty item list and
                // a set UserGuid. CreateDownloadType must come before SetDownloadOptions and
                // PrepareRestoreItemsList, since both depend on downloadType.
                this.ValidateDownloadReq(downloadReq);
                this.CreateDownloadType(downloadReq);   // Creates downloader of specific type
                this.SetDownloadOptions(downloadReq);
               
                //filling container detailss
                this.FillDefaultContainerDetails(this.UserGuid, downloadReq.complianceData != null);
                // Throws a plain Exception rather than a DownloadException. The second catch below
                // logs it and rethrows it.
                if (containerDetails.resultSetContainer == null || string.IsNullOrEmpty(containerDetails.resultSetContainer.containerGuid)
                    || containerDetails.downloadContainer == null || string.IsNullOrEmpty(containerDetails.downloadContainer.containerGuid))
                {
                    throw new Exception("Failed to get container details... ");
                }
                this.ValidateUserAccess(this.UserGuid);
                // The metadata fetch must come before the offset sync and item preparation,
                // because it replaces downloadReq.listOfItems with the enriched list that both of
                // them read.
                this.FetchMetaDataInfo(downloadReq);        // Fetch the metadata information of items to be restored
                this.SyncRestoreOffset(downloadReq.listOfItems);

                ResultItemData resultItemData = PrepareRestoreItemsList(downloadReq.listOfItems,jobId);
                if (resultItemData == null)
                {
                    throw new DownloadException((uint)ERRORCODE.GENERROR_DM2_DATABASE_SELECT, "ResultItemData is null. Could not proceed.");
                }

                // This is reached when every item was filtered out or skipped; for example, three
                // items all with aFileId 0 give 3 skipped and an empty list. Already-restored
                // items remain in ResultItems, so a fully restored selection does not end here.
                if (resultItemData.ResultItems.resultItem.Count == 0)
                {
                   throw new DownloadException((uint)pelvevel.biz.Enums.DownloadRestoreStatusEnum.DownloadRestoreErrorCode.DOWNLOADCANCELED, "There are no item to proceed for download");
                }

                GlobalInitializer.getLogger().DebugLvl("DownloadManager:AddDownloadItems", 4, String.Format(" ==== ResultItemData details  ====\n\t\tTotal Restored Item : [{0}]\n\t\tTotal Items to be restored : [{1}]",
                    resultItemData.PowerRestoredItemPathRequest != null && resultItemData.PowerRestoredItemPathRequest.paths != null ? resultItemData.PowerRestoredItemPathRequest.paths.Count : 0,
                    resultItemData.PowerResultItemPathRequest != null && resultItemData.PowerResultItemPathRequest.paths != null ? resultItemData.PowerResultItemPathRequest.paths.Count : 0));
                // Only the to-restore paths are sent to the scheduler. The restored paths reach
                // the database through resultItemData in BeforeSubmitRestore.
                InsertPowerRstSearchPathReq powerRestoreData = resultItemData.PowerResultItemPathRequest;

                this.BeforeSubmitRestore(ref downloadId,resultItemData, this.UserGuid);

               // The retry XML is stored before submission, so RetryDownload can rebuild the
               // request even when the submit that follows fails.
               if (!this.UpdateDownloadRetryOption(downloadId, GetRetryOptionXML(downloadReq)))
               {
                    GlobalInitializer.getLogger().DebugLvl("DownloadManager:AddDownloadItems", 2, "Failed to update Download table with retry options");
               }
               // Sets response.jobId, or throws. The downloadId is copied into the response only
               // after this returns, so a failed submit leaves it unset.
               this.SubmitItemsToScheduler(jobId, downloadId, response, powerRestoreData);
                response.downloadId = downloadId;
            }
            catch (DownloadException ex)
            {
                GlobalInitializer.getLogger().logException("DownloadManager:AddDownloadItems", ex);
                throw;
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("DownloadManager:AddDownloadItems", ex);
                throw;
            }

            // The full encoded response is logged only in verbose mode; otherwise a short marker
            // is written.
            if (VERBOSE)
            {
                GlobalInitializer.getLogger().DebugLvl("DownloadManager:AddDownloadItems", 5, "Response sent: [{0}]", pelvevel.biz.common.utils.EncodeWrapper(response));
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl("DownloadManager:AddDownloadItems", 5, "Response sent");
            }
            return response;
        }

        protected virtual void SubmitItemsToScheduler(int jobId, string downloadId, 
            DM2ContentIndexingDataContract.DownloadResp response, InsertPowerRstSearchPathReq prsItem)
        {
            // Zero paths means every item was already restored. jobId is then set to 0, which
            // SubmitPowerRestore reads as the signal to go straight to the zip phase for a
            // MultiItemDownload.
            if (prsItem.paths.Count > 0)
            {
                // The audit records the count before submission, so it is logged even when the
                // scheduler then returns -1.
                new Audit().performRestoreAudit(this.UserGuid, prsItem.paths.Count);

                this.totalNumberOfItemsSubmitted += prsItem.paths.Count;
                GlobalInitializer.getLogger().DebugLvl("DownloadManager:SubmitItemsToScheduler", 2, "Number of items to be submitted : [{0}]", prsItem.paths.Count);
                // Sets searchId to jobId again; PrepareRestoreItemsList already did so for this
                // request.
                prsItem.searchId = jobId;
                GlobalInitializer.getLogger().DebugLvl("DownloadManager:SubmitItemsToScheduler", 2, "The jobId before submit : {0}", prsItem.searchId);
                // The whole batch goes to the scheduler for the first path's ccNumber, so every
                // path in prsItem is submitted to that one commcell.
                int retJobId = pelvevel.biz.common.utils.GetDMSchedule(prsItem.paths[0].ccNumber).SubmitRestoreToScheduler(prsItem);
                GlobalInitializer.getLogger().DebugLvl("DownloadManager:SubmitItemsToScheduler", 2, "The jobId returned after submit : {0}", retJobId);
                // A return of -1 leaves response.jobId unset, skips the after-submit database
                // update and raises a DownloadException.
                if (retJobId != -1)
                {
                    response.jobId = retJobId;
                    this.AfterSubmitRestore(downloadId, this.UserGuid, retJobId, prsItem);
                }
                else
                {
                    throw new DownloadException((uint)ERRORCODE.RESTORE_COMSERVER_SUBMIT_FAILED, "Failed to submit items to scheduler");
                }
            }
            else
            {
                response.jobId = 0;
                GlobalInitializer.getLogger().DebugLvl("DownloadManager:SubmitItemsToScheduler", 2, "All the selected items are restored for the commcell ");
            }
        }

        protected virtual DM2ContentIndexingDataContract.DownloadResp SubmitPowerRestore(DM2ContentIndexingDataContract.DownloadRequest downloadReq, DM2ContentIndexingDataContract.DownloadResp response,
            DM2ContentIndexingDataContract.SiteMode mode, bool folderRestore)
         {
            // Only a MultiItemDownload with jobId 0 skips the second submission. Any other type
            // with jobId 0 goes through the else branch with searchId 0.
            if (response.jobId == 0 && this.downloadType is MultiItemDownload) //Multi Item Download already done
            {
                GlobalInitializer.getLogger().DebugLvl("DownloadManager:SubmitPowerRestore", 5, "All items are already restored. Starting zip phase");
                RestoreUtilities restoreUtil = new RestoreUtilities();
                // The last argument is true only when complianceData.options.downloadLink is
                // non-empty. A missing complianceData yields null options and false through the
                // null-conditional chain.
                restoreUtil.StartRestoreToZIP(response.downloadId, mode, this.UserGuid, downloadReq?.complianceData?.options, !string.IsNullOrEmpty(downloadReq?.complianceData?.options?.downloadLink));

                if (response.errList == null)
                {
                    response.errList = new List<DM2ContentIndexingDataContract.Error>();
                }
                // An informational entry is added on success, so a non-empty errList from this
                // path does not by itself mean the download failed.
                response.errList.Add(pelvevel.biz.common.utils.AddError((int)ERRORCODE.DM2_EPOWER_ALL_ITEM_ALREADY_RESTORED, "Restore to Zip started successfully..", "DownloadManager:SubmitPowerRestore"));
            }
            else
            {
                ///Submit request to Copy and to create Zip
                StartPowerRstSearchReq startPowerRstReq = this.downloadType.fillPowerRestoreData(downloadReq, mode, this.UserGuid);
                // searchId ties the copy and zip job to the first scheduler job id held in
                // response.jobId. The commcell comes from the first request item, which validation
                // guarantees exists.
                startPowerRstReq.backupSetId = 0;
                startPowerRstReq.searchId = (uint)response.jobId;
                int ccNumber = downloadReq.listOfItems.resultItem[0].commcellNo;
                startPowerRstReq.DownloadOptions = downloadReq?.complianceData?.options;

                GlobalInitializer.getLogger().DebugLvl("DownloadManager:SubmitPowerRestore", 5, "Submitting job to commserv {0}", startPowerRstReq.searchId);

                    DM2ContentIndexingMsg.ComplianceDirectorResp restoreResp = 
                    pelvevel.biz.common.utils.GetDMSchedule( ccNumber).SubmitRestoreToScheduler(
                   startPowerRstReq, null, false, this.UserGuid,folderRestore, this.downloadType.TaskCreationRestoreType);

                // if submit to commserver fails... reset the StatusID and JobId in the dmResultSet table
                if (restoreResp == null || restoreResp.jobId < 0 || restoreResp.errorCode > 0)
                {
                    dmRestoreBinItem restoreClass = new dmRestoreBinItem();
                    if (restoreClass.ResetRestoreJobIDAndRestoreStatus(response.jobId))
                    {
                        GlobalInitializer.getLogger().DebugLvl("DownloadManager:SubmitPowerRestore", 5, "Reset of status and restoreJobId in database successful.");
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl("DownloadManager:SubmitPowerRestore", 2, "Failed to reset the status and restoreJobId in database for searchId: [{0}]", response.jobId);
                    }
                    
                    int errorCode = restoreResp != null && restoreResp.errorCode > 0 ? (int)restoreResp.errorCode : (int)ERRORCODE.RESTORE_COMSERVER_SUBMIT_FAILED;
                    string errorMessage = restoreResp != null && !string.IsNullOrEmpty(restoreResp.errorString) ? restoreResp.errorString : "Failed to submit job to commserv";
                    throw new DownloadException((uint)errorCode, errorMessage);

                }
                // response.jobId is replaced by this second job's id, so the monitor below and the
                // caller see the copy and zip job rather than the first scheduler job.
                response.jobId = (int)restoreResp.jobId;
            }
            if (this.bStartMonitor)
            {
                DownloadMonitor.Instance.StartMonitor(response.downloadId, response.jobId);
            }
           return response;
        }

        /// <summary>
        /// Rebuilds a request from stored rows and calls the subclass Download. The download row is
        /// looked up by user and id, its retry XML is read, and each stored item becomes a minimal
        /// result item with ids only. Unlike AddDownloadItems, this never throws; every failure
        /// becomes an errList entry on the returned response.
        /// </summary>
        public virtual DM2ContentIndexingDataContract.DownloadResp RetryDownload(string downloadId, string userGuid)
        {
             DM2ContentIndexingDataContract.DownloadResp response = new DM2ContentIndexingDataContract.DownloadResp();
            try
            {
                //download table for downloadId only userguid user
                dmDownload downloadData = new dmDownload();
                // The lookup is filtered by userGuid, so a download id owned by another user gives
                // the not-found error.
                DataTable dtDownload = downloadData.Select(userGuid, downloadId);

                if(dtDownload == null || dtDownload.Rows == null || dtDownload.Rows.Count == 0)
                {
                    throw new DownloadException((uint)ERRORCODE.GENERROR_DM2_DATABASE_SELECT, string.Format("Cannot find download id {0} for the given user[{1}] ", downloadId, userGuid));
                }

                //retry Option xml
                string retryOptionXml = dtDownload.Rows[0].Field<string>(dmDownload.Columns.RETRY_OPTION.ToString());

                if (string.IsNullOrEmpty(retryOptionXml))
                {
                    throw new DownloadException((uint)ERRORCODE.GENERROR_DM2_INVALID_ARGUMENTS, string.Format("RetryOption is not set for this downloadId {0}. Cannot proceed to retry.", downloadId));
                }
                //downloadItems
                dtDownload = downloadData.GetDownLoadItems(downloadId);

                if (dtDownload == null || dtDownload.Rows == null || dtDownload.Rows.Count == 0)
                {
                    throw new DownloadException((uint)ERRORCODE.GENERROR_DM2_DATABASE_SELECT, string.Format("Cannot find item entries for download id {0}  ", downloadId));
                }

                GlobalInitializer.getLogger().DebugLvl("DownloadManager:RetryDownload", 2, "Found {0} entries for Download Id {1}", dtDownload.Rows.Count, downloadId);
                DM2ContentIndexingDataContract.DownloadRequest downloadReq = new DM2ContentIndexingDataContract.DownloadRequest();
                downloadReq.listOfItems = new DM2ContentIndexingDataContract.GResultItems();
                downloadReq.listOfItems.resultItem = new List<DM2ContentIndexingDataContract.GResultItem>();
                for(int i =0; i < dtDownload.Rows.Count; i++)
                {
                    DM2ContentIndexingDataContract.GResultItem resultItem = new DM2ContentIndexingDataContract.GResultItem();
                    resultItem.appType = dtDownload.Rows[i].Field<int?>(dmResultSet.Columns.APP_TYPE.ToString()) ?? 33;
                    // Null columns fall back to defaults, with aFileId, offset and commcell all 0.
                    // An item left with aFileId 0 is later rejected by IsItemInvalid and counted
                    // as skipped.
                    resultItem.aFileId = dtDownload.Rows[i].Field<long?>(dmResultSet.Columns.AFILEID.ToString()) ?? 0; ;
                    resultItem.aFileOffset = dtDownload.Rows[i].Field<long?>(dmResultSet.Columns.AFILE_OFFSET.ToString()) ?? 0;
                    resultItem.commcellNo = dtDownload.Rows[i].Field<int?>(dmResultSet.Columns.COMMCELL_ID.ToString()) ?? 0;

                    string documentId = dtDownload.Rows[i].Field<string>(dmResultSet.Columns.DOCUMENT_ID.ToString());
                    if (!string.IsNullOrEmpty(documentId))
                    {
                        resultItem.documentId = documentId;
                    }

                    string turboGuid = dtDownload.Rows[i].Field<string>(dmResultSet.Columns.TURBO_GUID.ToString());
                    if (!string.IsNullOrEmpty(turboGuid))
                    {
                        resultItem.turboGuid = turboGuid;
                    }

                    downloadReq.listOfItems.resultItem.Add(resultItem);
                }

                // The stored options are applied before the request is passed to the subclass
                // Download, with the userGuid argument.
                this.FillDownloadRequest(downloadReq, retryOptionXml);
                response = this.Download(downloadReq, userGuid);
            }
            catch(DownloadException ex)
            {
                GlobalInitializer.getLogger().logException("DownloadManager:RetryDownload", ex);
                DM2ContentIndexingDataContract.Error error = pelvevel.biz.common.utils.AddError((int)ex.ErrorCode, ex.ErrorMessage, "DownloadManager:RetryDownload");
                // If Download throws, response is still the empty object created above, so the
                // caller gets only errList. A DownloadException keeps its own code; any other
                // exception is reported as GENERROR_DM2_FAILEDTOPROCEED with its message.
                if (response.errList == null)
                {
                    response.errList = new List<DM2ContentIndexingDataContract.Error>();
                }
                response.errList.Add(error);
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("DownloadManager:RetryDownload", ex);
                DM2ContentIndexingDataContract.Error error = pelvevel.biz.common.utils.AddError((int)ERRORCODE.GENERROR_DM2_FAILEDTOPROCEED, ex.Message, "DownloadManager:RetryDownload");
                if (response.errList == null)
                {
                    response.errList = new List<DM2ContentIndexingDataContract.Error>();
                }
                response.errList.Add(error);
            }

            return response;
        }

        /// <summary>
        /// Job-completion callback. callbackMsg.param is passed to SendEmail as the download id. A
        /// mail error other than OK is copied into errList; otherwise the response is returned
        /// without errors.
        /// </summary>
        public static JobManagerMsg.GenericResp OnDownloadJobComplete(JobManagerMsg.JobCompletionCallbackMsg callbackMsg, int localeId)
        {
            JobManagerMsg.GenericResp resp = new JobManagerMsg.GenericResp();
            ApiMsg.GenericResp sendMailResp = SendEmail(callbackMsg.jobId, callbackMsg.param, localeId);

            if(sendMailResp.errorCode != (int)ERRORCODE.OK)
            {
                resp.errList = resp.errList ?? new List<JobManagerMsg.Error>();
                resp.errList.Add(new JobManagerMsg.Error() { errorCode = sendMailResp.errorCode, errLogMessage = sendMailResp.errorMessage });
            }
            return resp;
        }

        private static ApiMsg.GenericResp SendEmail(long jobId, string downloadId, int localeId)
        {
            ApiMsg.GenericResp resp = new ApiMsg.GenericResp();
            try
            {
                dmDownload download = new dmDownload();
                // At least one identifier is required. jobId takes priority when positive, and the
                // downloadId argument is then replaced by the value from the row.
                if(jobId == 0 && string.IsNullOrEmpty(downloadId))
                {
                    throw new CustomException((int)ERRORCODE.GENERROR_DM2_INVALID_ARGUMENTS, "Either jobId or downloadId is needed to send email for download completed alert");
                }
                DataTable dt = null;
                if (jobId > 0)
                {
                    dt = download.Select((int)jobId);
                    downloadId = dt.Rows[0].Field<string>(dmDownload.Columns.DOWNLOAD_ID.ToString());
                }
                else
                {
                    dt = download.Select(downloadId);
                }

                // A null table or zero rows both count as not found and are raised as
                // GENERROR_DM2_DB_SELECT_NO_RESULTS.
                if ((dt?.Rows?.Count ?? 0) == 0)
                {
                    throw new CustomException((int)ERRORCODE.GENERROR_DM2_DB_SELECT_NO_RESULTS, string.Format("Failed to get details of download job [{0}] Id:[{1}] from DB. Cannot send the mail", jobId, downloadId));
                }
                // Mail is sent only when the download has a link option. Without one, the method
                // only logs and returns the default response.
                string link = download.GetDownloadOption(downloadId);
                if (!string.IsNullOrEmpty(link))
                {
                    string userGuid = dt.Rows[0].Field<string>(dmDownload.Columns.USERGUID.ToString());
                    string contentName = dt.Rows[0].Field<string>(dmDownload.Columns.CONTENT_NAME.ToString());
                    // A null status falls back to E_KILLED. IsSuccess then decides between the
                    // completed-OK template and the completed-with-errors template.
                    int status = dt.Rows[0].Field<int?>(dmDownload.Columns.STATUS.ToString()) ?? (int)DM2ContentIndexingDataContract.DownloadStatus.E_KILLED;

                    int userId = dmSecurity.getUserIdFromUserGuid(userGuid);
                    string toAddress = dmSecurity.GetUserEmailFromUserId(userId);

                    int adminId = 0;
                    dmSecurity.getAdminUserId(out adminId);

                    // The tuple's first and third items fill the administrator name and email
                    // tokens below.
                    Tuple<string, string, string> adminInfo = dmSecurity.GetUserInfoFromUserId(adminId);

                    GlobalInitializer.getLogger().DebugLvl("DownloadManager:SendEmail", 5, "Sending download completed mail for downloadId [" + downloadId + "] to user [" + toAddress + "]");
                    ApiMsg.SendEmailTemplateMailRequest req =
                            new ApiMsg.SendEmailTemplateMailRequest
                            {
                                toEmails = new List<string> { toAddress },
                                templateTypeId = download.IsSuccess(status) ? (int)ERRORCODE.EMAIL_TYPE_DOWNLOAD_END_OK : (int)ERRORCODE.EMAIL_TYPE_DOWNLOAD_END_COMPLTETED_WITH_ERRORS,
                                tokenValues = new List<CvEntitiesMsg.NameValue>
                            {   new CvEntitiesMsg.NameValue{name = "CONTENT_NAME", value=contentName },
                                new CvEntitiesMsg.NameValue {name = "CONTENT_LINK", value= new dmGlobalParam().DefaultWebConsoleURLPrefix +"//" + link},
                                new CvEntitiesMsg.NameValue {name = "ADMINISTRATOR_NAME", value=adminInfo.Item1 },
                                new CvEntitiesMsg.NameValue {name = "ADMINISTRATOR_EMAIL", value=adminInfo.Item3 },
                                  },
                            };

                    // The mail utility's response replaces the default one, so its errorCode is
                    // what OnDownloadJobComplete checks.
                    resp = new EmailUtil().SendEmail(userId, localeId, req);
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("DownloadManager:SendEmail", 2, "Download option [" + ((int)DM2ContentIndexingDataContract.DownloadOptionId.DownloadLink).ToString() + "] is not available for downloadId [" + downloadId + "]. So not sending completed mail to user");
                }
            }
            catch (CustomException ex)
            {
                GlobalInitializer.getLogger().logException("DownloadManager:SendEmail", ex);
                resp.errorCode = ex.ErrorCode;
                resp.errorMessage = ex.Message;
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("DownloadManager:SendEmail", ex);
                resp.errorCode = (int)ERRORCODE.GENERROR_GENERAL_EXCEPTION;
                resp.errorMessage = ex.Message;
            }

            return resp;
        }
    }

    /// <summary>
    /// Carries a numeric code next to the message, for callers that report both. The message is
    /// also passed to the base class, so Message and ErrorMessage return the same text.
    /// </summary>
    public class DownloadException : System.Exception
    {
        public enum DownloadError
        {
            SUCCESSFUL,
            GENERIC_ERROR,
            WEBAUTH_EMPTY_REQ,
            WEBAUTH_EMPTY_REQ_PARAM,
            CS_ERROR_INVALID_INFO,
            CS_ERROR_INVALID_INPUT,
            CS_ERROR_INVALID_IDATA_ITEM_CANNOT_RESTORE_SPECIFIC_ITEM,
            CS_ERR_RECALL_INVALID_DATA_SRC,
            CS_ERR_RECALL_FAILED_TO_RECALL_ANY_ITEMS,
            GET_SERVICE_SUBSTORE_INFO_FAIL
        }


        public uint ErrorCode
        {
            get { return this.downloadErrCode; }
        }

        public string ErrorMessage
        {
            get { return this.downloadErrMsg; }
        }

        /// <summary>
        /// Codes are passed as uint casts of ERRORCODE and DownloadRestoreErrorCode values; the
        /// error lists in this class cast them back to int.
        /// </summary>
        public DownloadException(uint errCode, string errMessage) : base(errMessage)
        {
            this.downloadErrMsg = errMessage;
            this.downloadErrCode = errCode;
        }

        uint downloadErrCode;
        string downloadErrMsg;
    }
}
