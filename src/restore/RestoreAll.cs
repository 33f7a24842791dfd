/*
 * Restores or downloads every item of a search result or container. It fetches the items in pages
 * of `limit` items, submits each page to the restore or download services, and then starts the
 * restore once all pages are in. restoreAll picks one of three fetch delegates by context and
 * fetches and submits the first page on the calling thread. It hands any further pages to
 * ProcessParallel, which RunParallel runs either inline or on several named threads. The workers
 * share the page offset from GetOffset, the item counters, two error lists and
 * successBatchResponse. successBatchResponse is the per-commcell submission info that
 * BatchSubmission merges and that later pages and the final StartRestore or FinalSubmission call
 * read. A response error recorded by any thread stops the workers at their next check and skips
 * the final restore step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.Recovery;
using com.pelvevel.biz.search;
using com.pelvevel.biz.task;
using com.pelvevel.biz.container;
using com.pelvevel.biz.container.type;
using com.pelvevel.biz.common;
using com.pelvevel.biz.DM2Audit;
using DM2ContentIndexingDataContract;
using DM2WebLib;
using DM2WebLib.CustomGen;
using DM2WebLib.DM2Cache;
using DM2WebLib.CVRabbitMQHelper;
using DM2WebLib.Utils;
using Newtonsoft.Json;
using com.pelvevel.biz.msgqueue.jmq.messageTypes;
using com.pelvevel.biz.task.search;
using com.pelvevel.biz.BulkJobOption;

namespace com.pelvevel.biz.restore
{
    /// <summary>
    /// Holds the state of one restore-all run. Every field below is per instance and is shared by
    /// all worker threads that RunParallel starts for that run, which is why the mutable ones have
    /// their own locks.
    /// </summary>
    public class RestoreAll
    {
        /// <summary>
        /// Read once when the instance is created. It is true when the logger level is 5 or more
        /// and gates the full dump of the encoded request at the start of restoreAll.
        /// </summary>
        private bool VERBOSE = GlobalInitializer.getLogger().GetLogLevel() >= 5;

        /// <summary>
        /// Errors raised while fetching pages, kept as DM2 Error objects by the three fetch
        /// delegates through AddErrorList. They are separate from response.errList, which holds the
        /// errors returned to the caller. restoreAll and ProcessParallel copy the first fetch error
        /// across when they stop. Guarded by lockObjForErrorList.
        /// </summary>
        private List<DM2ContentIndexingDataContract.Error> errList = new List<Error>();
        /// <summary>
        /// Empty until the first successful search fetch stores the id that the search returned.
        /// Every later page reuses it, and MassageEventOper copies it into the event parameters.
        /// </summary>
        private string queryId = string.Empty;
        /// <summary>
        /// Running totals that BatchSubmission adds after each page, each under its own lock object
        /// below. The submitted total feeds the bulk batch cap in ProcessParallel and the zip
        /// decision in restoreAll, and all three totals appear in the final stats log.
        /// </summary>
        private long totalNumberOfItemsSubmitted = 0;
        private long totalNumberOfRestoredItems = 0;
        private long totalNumberOfSkippedItems = 0;
        /// <summary>
        /// Total reported by the first fetch. GetOffset hands out offsets only below this value, so
        /// items that appear in the source after the first page are not paged in by the workers.
        /// </summary>
        private long initialTotalCount = 0;
        /// <summary>
        /// Page size for every fetch and the step by which offsets advance. Example: with limit
        /// 1000, restoreAll submits offset 0 itself and the workers receive 1000, 2000 and so on.
        /// </summary>
        private uint limit = (uint)global::pelvevel.utils.WebUtilities.getBatchLimit();
        /// <summary>
        /// Download entry reused by every page. TryGetDownloadId sets it for bulk job runs.
        /// Otherwise BatchSubmission takes it from the first submission result that carries one,
        /// and after that BatchSubmission does not overwrite it.
        /// </summary>
        private string downloadID = string.Empty;
        /// <summary>
        /// Guards currentOffset inside GetOffset so that no two workers receive the same page.
        /// </summary>
        private object lockForOffset = new object();
        private object lockFortotalNumberOfItemsSubmitted = new object();
        private object lockFortotalNumberOfRestoredItems = new object();
        private object lockFortotalNumberOfSkippedItems = new object();
        /// <summary>
        /// Reader-writer locks. The first guards successBatchResponse: workers read and copy it,
        /// and BatchSubmission writes merges into it. The second guards errList and the third
        /// guards response.errList.
        /// </summary>
        private readonly ReaderWriterLockSlim lockObjForSuccessBatch = new ReaderWriterLockSlim();
        private readonly ReaderWriterLockSlim lockObjForErrorList = new ReaderWriterLockSlim();
        private readonly ReaderWriterLockSlim lockObjForErrorListInfo = new ReaderWriterLockSlim();
        /// <summary>
        /// Cap on items submitted in one run, read from configuration in restoreAll, where 0 means
        /// no cap. It is checked only before each worker page, so the last page can carry the total
        /// past the cap.
        /// </summary>
        private int bulkBatchLimit = 0;
        /// <summary>
        /// Event object passed in by the caller. MassageEventOper adjusts it and every submission
        /// route in BatchSubmission receives it.
        /// </summary>
        private EventOperation eventOperation;
        /// <summary>
        /// Set by EnableQuitFlag. Workers check it before each page, and only when a job id is
        /// present.
        /// </summary>
        private bool isQuitFlagSet = false;
        private long totalSearchHits = 0;
        private long totalContainerItems = 0;
        /// <summary>
        /// Built by CheckIfMultiNodeCodeFlowToExecute. When doExecuteAsNewMultiNodeFlow is true the
        /// wrapper pages the search itself, so workers stop on its SearchCompleted flag instead of
        /// on GetOffset.
        /// </summary>
        MulitNodeSearchWrapper multiNodeWrapper;
        bool doExecuteAsNewMultiNodeFlow;
        /// <summary>
        /// Merged submission result across all pages, holding one commcell entry per commcell
        /// number with its download id and search id. It stays null until a submission returns
        /// commcell info. restoreAll treats null as nothing submitted and otherwise feeds its list
        /// to the final restore step.
        /// </summary>
        private CVGuiDataContract.AddRetrieveItemsResp successBatchResponse = null;
        /// <summary>
        /// First positive search id returned by a submission while no job id was given.
        /// BatchSubmission hands it to later Restore and DownLoad calls for runs whose jobId is 0
        /// or less.
        /// </summary>
        private int extSearchId;
        /// <summary>
        /// Response returned by restoreAll. Errors from every thread collect in its errList through
        /// AddErrorListInfo, and the final restore step replaces the whole object with its own
        /// result.
        /// </summary>
        private CVGuiDataContract.StartPowerRestoreResp response = new CVGuiDataContract.StartPowerRestoreResp();
        /// <summary>
        /// Next offset for GetOffset to hand out. restoreAll sets it to limit before the workers
        /// start, because offset 0 is the page it already submitted itself.
        /// </summary>
        private long currentOffset = 0;
        private DM2WebDB.EDMRestoreOffsetSyncOption syncOption;
        /// <summary>
        /// Set by the caller before restoreAll. When true, TryGetDownloadId may reuse an existing
        /// download entry, and the final start-restore step is replaced by the optional zip
        /// trigger.
        /// </summary>
        public bool isBulkJobOperation = false;

        /// <summary>
        /// Common shape of the three page fetchers. Each returns the items from start (the
        /// multinode fetcher returns the wrapper's next page) and writes the source's total hit
        /// count through totalHits. On failure a fetcher returns null and records the error in
        /// errList.
        /// </summary>
        private delegate GResultItems GetGResultItemsDelegate(RestoreAllReq restoreAllRequest, long start, ref long totalHits);

        /// <summary>
        /// Asks a running bulk job to stop. ProcessParallel reads the flag only between pages and
        /// only when jobId is positive. A page already being submitted completes first, and the
        /// first page submitted in restoreAll is not affected.
        /// </summary>
        public void EnableQuitFlag()
        {
            GlobalInitializer.getLogger().DebugLvl("EnableQuitFlag", 1, " Quit Flag is set ");
            isQuitFlagSet = true;
        }
        /// <summary>
        /// returns total hit of last executed search
        /// </summary>
        /// <returns></returns>
        public long GetSearchHits()
        {
            return totalSearchHits;
        }

        /// <summary>
        /// Total container items reported by the first fetch of a review-set or export-set run. It
        /// stays 0 for search runs, which fill totalSearchHits instead.
        /// </summary>
        public long GetReviewSetCount()
        {
            return totalContainerItems;
        }
        /// <summary>
        /// Entry point for callers without a job. When the bulk-operation-as-job setting is on, the
        /// whole request goes to a bulk job created by the factory and only its submission response
        /// is returned. Otherwise the full restore runs now with compliance policy and forceAll off
        /// and no job id.
        /// </summary>
        public CVGuiDataContract.StartPowerRestoreResp restoreAll(RestoreAllReq restoreAllRequest, EventOperation eventOper)
        {
            //Check if single bulk job submission is enabled
            //If yes create one job and return its ID
            if (Helper.isBulkOperAsJobFlagSet())
            {
                GlobalInitializer.getLogger().DebugLvl("restoreAll", 3, "Bulk operation as Job option is enabled.");
                IBulkJobCreateReq bulkJobInst = BulkJobCreateReqFactory.GetObject(
                    BulkJobCreateReqFactory.BulkOperationType.RestoreOperation);
                CVGuiDataContract.StartPowerRestoreResp retVal = null;
                if (bulkJobInst != null)
                {
                    object locRetVal = bulkJobInst.SubmitJob(restoreAllRequest, eventOper);
                    // A factory that yields no object, a null result and a result of another type
                    // all end in the generic could-not-start-job error built below.
                    if (locRetVal != null && locRetVal is CVGuiDataContract.StartPowerRestoreResp)
                    {
                        retVal = (locRetVal as CVGuiDataContract.StartPowerRestoreResp);
                    }
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("restoreAll", 1, 
                        "Could not create object for submitting bulk job request");
                }

                if(retVal == null)
                {
                    retVal = CreateRespWithError();
                }
                return retVal;
            }

            return restoreAll(restoreAllRequest, false, false, 0, eventOper);
        }

            /// <summary>
            /// Restores all items of a search or a review set.
            /// The first batch is fetched and submitted on the calling thread. When more items remain,
            /// the remaining batches are fetched and submitted either sequentially or by a configurable
            /// number of worker threads, which share the offset, the error lists and the success response.
            /// 
            /// Each individual submission happens in two steps
            /// 1. Submit to CI service
            /// 2. Submit to particular UI service
            /// 
            /// Once all batches are submitted, the final restore submission is made.
            /// </summary>
            /// <param name="restoreAllRequest"></param>
            /// <returns></returns>
            public CVGuiDataContract.StartPowerRestoreResp restoreAll(DM2ContentIndexingDataContract.RestoreAllReq restoreAllRequest, bool isCompliancepolicy, bool forceAll, int jobId, EventOperation eventOper)
        {
            // Only the error list of the shared response is cleared here. Counters, queryId,
            // offsets, downloadID and successBatchResponse keep whatever an earlier call on this
            // instance left. Every early exit jumps to LOGRESPONSE, so the response is still
            // logged and returned with the errors added so far.
            DateTime start = DateTime.Now;

            response.errList = new List<CVGuiDataContract.ErrorInfo>();
            GlobalInitializer.getLogger().DebugLvl("RestoreAll::restoreAll", 3, "Request received");

            try
            {
                if (VERBOSE) GlobalInitializer.getLogger().DebugLvl("RestoreAll::restoreAll", 5, "Request : [{0}]", common.utils.EncodeWrapper(restoreAllRequest));
                // Input checks add an error and fall through to the response. The final else
                // branch holds the whole run.
                if (restoreAllRequest == null)
                {
                    AddErrorListInfo(common.utils.AddErrorInfo((uint)InputErrorCode.NULL_VALUE, "Input is null..", "RestoreAll::restoreAll"), null);
                }
                else if (restoreAllRequest.userInfo == null || string.IsNullOrEmpty(restoreAllRequest.userInfo.userGuid))
                {
                    AddErrorListInfo(common.utils.AddErrorInfo((uint)InputErrorCode.USER_DETAILS_NOT_FOUND, "User Details is not provided..", "RestoreAll::restoreAll"), null);
                }
                else
                {
                    //PR : #188152: Maestro-Unable to perform Restore operation from legacy Compliance search QS window.
                    //In case of retrieving all from search qs initally we need to fetch id by container guid.
                    if (restoreAllRequest.eContext == ERetrieveAllContext.Export_Set)
                    {
                        GlobalInitializer.getLogger().DebugLvl("RestoreAll::restoreAll", 4, "Context is exportSet and trying to fetch entire container info based on containerGuid supplied [{0}] for user [{1}]",
                            restoreAllRequest.container.containerGuid, restoreAllRequest.userInfo.userGuid);

                        // The user's full container replaces the partial one in the request, so
                        // later page requests, submissions and the final step all carry its
                        // details. A failed lookup ends the run before anything is fetched.
                        Container containerList = ContainerUtils.GetContainerForUser(restoreAllRequest.container.containerGuid, restoreAllRequest.userInfo.userGuid);
                        if (containerList == null)
                        {
                            AddErrorListInfo(common.utils.AddErrorInfo((uint)InputErrorCode.NULL_VALUE, "Unable to find review set details for supplied containerGuid.", "RestoreAll::restoreAll"), null);
                            goto LOGRESPONSE;
                        }
                        restoreAllRequest.container = containerList;
                    }
                    eventOperation = eventOper;

                    //Fetch the first offset
                    long totalCount = 0;
                    GResultItems gResItems = null;

                    GetGResultItemsDelegate gResultItemsDel;

                    // When true, a failed page fetch in the worker loop is not turned into a
                    // response error. Fetch errors on the first page end the run either way.
                    Boolean ignoreBatchFailureOnGresultItem = DM2WebDB.dmSetting.GetSettingBoolValue("IGNORE_BATCH_FAILURE_ON_GRESULTSET_FETCH", false);
                    syncOption = DM2WebDB.dmSetting.GetRestoreOffsetSyncOption();

                    // Multinode search is used only when both the setting is on and the wrapper
                    // applies and initializes; otherwise the plain paged search is used. Review
                    // sets and export sets page through the container. Any other context is
                    // rejected before a fetch.
                    if (restoreAllRequest.eContext == ERetrieveAllContext.Search)
                    {
                        //GetItems from container through getmetadata. This happens for review set
                        if (DM2WebDB.dmSetting.GetSettingBoolValue("ENABLE_MULTINODE_SEARCH_AS_SEQUENTIAL_IN_BULKOPERATION"
                            , false) && CheckIfMultiNodeCodeFlowToExecute(restoreAllRequest))
                        {
                            gResultItemsDel = new GetGResultItemsDelegate(delegateMethodForMultiNodeSearchQuery);
                        }
                        else
                        {
                            gResultItemsDel = new GetGResultItemsDelegate(delegateMethodForSearchQuery);
                        }
                    }
                    else if (restoreAllRequest.eContext == ERetrieveAllContext.Review_Set ||
                        restoreAllRequest.eContext == ERetrieveAllContext.Export_Set)
                    {
                        gResultItemsDel = new GetGResultItemsDelegate(delegateMethodForReviewSet);
                    }
                    else
                    {
                        AddErrorListInfo(common.utils.AddErrorInfo((uint)InputErrorCode.INVALID_INPUT,
                            string.Format("Invalid Context. Context : [{0}]", restoreAllRequest.eContext.ToString()),
                            "RestoreAll::restoreAll"), null);
                        goto LOGRESPONSE;
                    }

                    // The first page is fetched from offset 0 on this thread. totalCount comes
                    // back through ref and drives the stats, GetOffset's limit and whether workers
                    // are needed.
                    gResItems = gResultItemsDel(restoreAllRequest, 0, ref totalCount);
                    GlobalInitializer.getLogger().DebugLvl("RestoreAll::restoreAll", 1, "TotalCount : [{0}]", totalCount);
                    GlobalInitializer.getLogger().DebugLvl("RestoreAll::restoreAll", 1, "Ignore batch failure while getting GesultItem flag is [{0}]", ignoreBatchFailureOnGresultItem);
                    //some stats related code
                    this.initialTotalCount = totalCount;
                    if (restoreAllRequest.eContext == ERetrieveAllContext.Search)
                        totalSearchHits = totalCount;
                    else if (restoreAllRequest.eContext == ERetrieveAllContext.Review_Set ||
                        restoreAllRequest.eContext == ERetrieveAllContext.Export_Set)
                        totalContainerItems = totalCount;

                    // Fetch errors land in errList rather than in the response, so the first one
                    // is copied into the response before leaving.
                    if (isErrorListExists())
                    {
                        AddErrorListInfo(common.utils.AddErrorInfo((uint)errList[0].errorCode, errList[0].errLogMessage, "RestoreAll::restoreAll"), null);
                        GlobalInitializer.getLogger().DebugLvl("RestoreAll::restoreAll", 2, "Error while retrieving GResultItems. Exiting..");
                        goto LOGRESPONSE;
                    }

                    //Update the restore offset for exposed identity properties, so that next time it will start only new properties which was added after this synch
                    ItemIndexSyncRequest syncReq = new ItemIndexSyncRequest(gResItems, restoreAllRequest.eContext, false, false, false);
                    IndexUtil.SyncRestoreOffsets(syncReq);

                    //Dynamic limit applies only for bulk operation
                    bulkBatchLimit = dmConf.getBulkBatchLimit();
                    // Negative configured values are treated the same as an unset cap.
                    if (bulkBatchLimit <= 0)
                    {
                        bulkBatchLimit = 0;
                        GlobalInitializer.getLogger().DebugLvl("RestoreAll::restoreAll", 4, " Bulk Operation batch limit is not set.");
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl("RestoreAll::restoreAll", 3, " Bulk operation batch limit is set to [{0}]", bulkBatchLimit);
                    }

                    //If event operation object is not null modificy it with required data
                    if (eventOperation != null)
                    {
                        MassageEventOper();
                    }


                    //clean download item pending items
                    if (jobId > 0 && restoreAllRequest.restoreType != (int)DM2WebDB.EDMRestoreType.NORMAL_RESTORE)
                    {
                        //Always try to get the downloadId and then clenaup download items
                        TryGetDownloadId(restoreAllRequest.downLoadDesc, restoreAllRequest.downloadContainer.containerGuid);

                        // TryGetDownloadId finds an id only for bulk job runs that have a
                        // description and a set id. Otherwise downloadID stays as it was, and when
                        // it is empty the cleanup of pending download items is skipped.
                        if (string.IsNullOrEmpty(downloadID))
                        {
                            GlobalInitializer.getLogger().DebugLvl("RestoreAll::restoreAll", 1, "Skipped clean download items step as DownloadID not found");
                        }
                        else
                        {
                            DM2WebDB.dmDownload downLoad = new DM2WebDB.dmDownload();
                            downLoad.CleanDownloadItems(downloadID);
                        }
                    }

                    //Submit first set to CI service then submit to right UI service. Here glodal submit result will be set at the end
                    CVGuiDataContract.AddRetrieveItemsResp batchResponse = BatchSubmission(gResItems, restoreAllRequest.container, restoreAllRequest.userInfo.userGuid,
                        restoreAllRequest.restoreType, restoreAllRequest.downLoadDesc, restoreAllRequest.downloadContainer, null, forceAll, isCompliancepolicy, jobId,
                        restoreAllRequest.grouping, restoreAllRequest.eContext);

                    if (batchResponse == null)
                    {
                        AddErrorListInfo(common.utils.AddErrorInfo((uint)ReturnErrorCode.NULL_VALUE, " batchResponse is null", "RestoreAll::restoreAll"), null);
                        goto LOGRESPONSE;
                    }

                    // The run continues when every error is ALREADY_RESTORED, or when every error
                    // is in canSkipError's set. Any other mix stops it. Example:
                    // [ALREADY_RESTORED] continues, and [ALREADY_RESTORED, another code] stops.
                    if (batchResponse.errList != null && batchResponse.errList.Count > 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl("RestoreAll::restoreAll", 1, "Batch Response : [{0}]", common.utils.EncodeWrapper(batchResponse));
                        // In case of, all the items are already restored error code is 9502. This is not error actually. Hence skipped.
                        if (!isRestoredAllErrorCode(batchResponse.errList) && !canSkipError(batchResponse.errList))
                        {
                            AddErrorListInfo(null, batchResponse.errList);
                            GlobalInitializer.getLogger().DebugLvl("RestoreAll::restoreAll", 1, "Error in the batchresponse. Exiting..");
                            goto LOGRESPONSE;
                        }
                    }


                    //if totalCount is more than current limit then, fork as many thread require and fetch remaining count and process it parallelly
                    if (totalCount > limit)
                    {
                        LocalVariable var = new LocalVariable();
                        var.gResultItemsDel = gResultItemsDel;
                        var.ignoreBatchFailureOnGresultItem = ignoreBatchFailureOnGresultItem;
                        var.restoreAllRequest = restoreAllRequest;
                        var.isCompliancepolicy = isCompliancepolicy;
                        var.forceAll = forceAll;
                        var.jobId = jobId;
                        var.eventOper = eventOper;

                        currentOffset = limit; //This will serve as offset for all remaining batch

                        //the entire logic of "Submit to CI " and "submit to UI " and offset management happen inside following method
                        RunParallel(var);
                    }

                    // Null here means no submission returned commcell info, for example when every
                    // item was already restored. The first page's errors are then what the caller
                    // receives.
                    if (successBatchResponse == null)
                    {
                        GlobalInitializer.getLogger().DebugLvl("RestoreAll::restoreAll", 1, "Success Batch Response is null");
                        if (batchResponse != null)
                        {
                            response.errList = batchResponse.errList;
                        }
                        else
                        {
                            response = null;
                        }
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl("RestoreAll::restoreAll", 1, "Stats : \r\n\t\t\t\t\t\t\tTotal Count\t: [{0}]" +
                                "\r\n\t\t\t\t\t\t\tNumber of items " +
                                "\r\n\t\t\t\t\t\t\t\tSubmitted to commserver :[{1}]" +
                                "\r\n\t\t\t\t\t\t\t\tAlready restored        :[{2}]" +
                                "\r\n\t\t\t\t\t\t\t\tSkipped                 :[{3}]",
                                totalCount, totalNumberOfItemsSubmitted, totalNumberOfRestoredItems, totalNumberOfSkippedItems);

                        //Perfrom audit event only for bulk job. In case of individual job, audit event will be performed in addRestoreItems() method wich onlyh called for already downloaded items
                        if (jobId > 0)
                        {
                            Audit audit = new Audit();
                            audit.performRestoreAudit(restoreAllRequest.userInfo.userGuid, totalCount, restoreAllRequest.restoreType);
                        }

                        if (this.initialTotalCount != totalCount)
                        {
                            GlobalInitializer.getLogger().DebugLvl("RestoreAll::restoreAll", 1, @"WARNING: Initial total coun[{0}] doesnot match with the totalCount[{1}] retrived at the last batch. 
								Please verify that there no running CI job or any modification at container level.", initialTotalCount, totalCount);
                        }

                        GlobalInitializer.getLogger().DebugLvl("RestoreAll::restoreAll", 1, "Final success batch response. [{0}]", common.utils.EncodeWrapper(successBatchResponse));


                        //Final submission/now start the restore
                        DM2ContentIndexingDataContract.Container container = null;
                        // When the request has no container guid, the user's default review set
                        // supplies the guid that FinalSubmission sends.
                        if (restoreAllRequest.container == null || string.IsNullOrEmpty(restoreAllRequest.container.containerGuid))
                        {
                            container = common.utils.GetDefaultReviewSet(restoreAllRequest.userInfo.userGuid, 0, true);
                        }
                        else
                        {
                            container = restoreAllRequest.container;
                        }

                        // Compliance policy runs, bulk job runs and runs with a recorded batch error
                        // skip the final start-restore step, and only the zip trigger below may follow.
                        if (!isCompliancepolicy && !isBulkJobOperation && !isErrorListInfoExists())
                        {
                            // Same switch as in BatchSubmission. Pages submitted through the bulk
                            // download manager are started by StartRestore, and the others by
                            // FinalSubmission with one request per commcell.
                            if (dmConf.isNewDownloadSeq() ||
                                restoreAllRequest.restoreType == (int)DM2WebDB.EDMRestoreType.RESTORE_TO_FOLDER)
                            {
                                this.response = StartRestore(restoreAllRequest.userInfo, successBatchResponse.commCellInfo,
                                restoreAllRequest.restoreType);
                            }
                            else
                            {
                                this.response = FinalSubmission(restoreAllRequest.userInfo, container.containerGuid, successBatchResponse.commCellInfo,
                                restoreAllRequest.restoreType);
                            }
                        }
                        else
                        {
                            GlobalInitializer.getLogger().DebugLvl("RestoreAll::restoreAll", 1, " Final submisssion is not required. " +
                                "isCompliacypolicy [{0}], isBulkJobOptiob [{1}] ", isCompliancepolicy, isBulkJobOperation);

                            //In case of Bulk job operation, if individual job not submitted, restore to zip trigger needs to be started
                            //To trigger restore to zip, we need to have at least 
                            //1. Download Id and 
                            //2. Type of restore operation as zip
                            if (isBulkJobOperation &&
                                successBatchResponse.commCellInfo != null &&
                                successBatchResponse.commCellInfo.Count > 0)
                            {
                                // The zip trigger runs only when all of these hold: no commcell
                                // received a search id, no item was newly submitted, the first
                                // entry carries a download id, and the restore type is download or
                                // export set.
                                bool atleastOneJobSubmitted = successBatchResponse.commCellInfo.Exists(item => item.searchId > 0);
                                if (atleastOneJobSubmitted == false && totalNumberOfItemsSubmitted == 0 &&
                                    !string.IsNullOrWhiteSpace(successBatchResponse.commCellInfo[0].downLoadId)
                                    )
                                {
                                    if ((restoreAllRequest.restoreType == (int)DM2WebDB.EDMRestoreType.DOWNLOAD) ||
                                        (restoreAllRequest.restoreType == (int)DM2WebDB.EDMRestoreType.EXPORT_SET))
                                    {
                                        GlobalInitializer.getLogger().DebugLvl("RestoreAll::restoreAll", 1, "All items are already restored. " +
                                            "Zip phase will be started");

                                        // The restore job id is recorded on the download entry
                                        // first. The session passed to the zip start is the job id
                                        // when it is positive, and the download id otherwise.
                                        RestoreUtilities reUtil = new RestoreUtilities();
                                        DownLoadSet downloadution = new DownLoadSet(restoreAllRequest.userInfo.userGuid);
                                        downloadution.UpdateRestoreJobID(successBatchResponse.commCellInfo[0].downLoadId, jobId);
                                        string sesstionInfo = string.Empty;
                                        if (jobId > 0)
                                        {
                                            sesstionInfo = jobId.ToString();
                                        }
                                        else
                                        {
                                            sesstionInfo = successBatchResponse.commCellInfo[0].downLoadId;
                                        }
                                        
                                        reUtil.StartRestoreToZIP(successBatchResponse.commCellInfo[0].downLoadId,
                                        SiteMode.CLASSIC, sesstionInfo, restoreAllRequest?.options, 
                                        false);
                                        GlobalInitializer.getLogger().DebugLvl("RestoreAll::restoreAll", 1, "Restore to Zip started successfully..");

                                        // After starting the zip the run still reports
                                        // ALREADY_RESTORED as an error, so the caller sees that no
                                        // new items were submitted.
                                        AddErrorListInfo(common.utils.AddErrorInfo((uint)InputErrorCode.ALREADY_RESTORED,
                                                    "All selected items are already restored ", "RestoreAll::restoreAll"), null);
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (DM2WebLib.CustomException exception)
            {
                // Custom exceptions keep their own error code. Any other exception is reported
                // below under REVIEW_SET_OUT_OF_WHACK with its message.
                GlobalInitializer.getLogger().logException("RestoreAll::restoreAll", exception);
                AddErrorListInfo(common.utils.AddErrorInfo((uint)exception.ErrorCode, exception.Message, "RestoreAll::restoreAll"), null);
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("RestoreAll::restoreAll", ex);
                AddErrorListInfo(common.utils.AddErrorInfo((uint)ReturnErrorCode.REVIEW_SET_OUT_OF_WHACK, ex.Message, "RestoreAll::restoreAll"), null);
            }
        // Common exit for success, early exits and exceptions. The elapsed time logged covers
        // fetching, all worker pages and the final step.
        LOGRESPONSE:
            GlobalInitializer.getLogger().DebugLvl("RestoreAll::restoreAll", 1, "Response : [{0}]", common.utils.EncodeWrapper(response));
            DateTime end = DateTime.Now;
            GlobalInitializer.getLogger().DebugLvl("RestoreAll::restoreAll", 1,
                "Total time taken by RestoreAll method :[{0}]ms " , (end - start).TotalMilliseconds);
            GlobalInitializer.getLogger().DebugLvl("RestoreAll::restoreAll", 3, "Response sent");
            return response;
        }

        /// <summary>
        /// Arguments of one restoreAll call, passed to RunParallel. Every worker thread receives
        /// the same instance and only reads it.
        /// </summary>
        private class LocalVariable
        {
            public GetGResultItemsDelegate gResultItemsDel;
            public bool ignoreBatchFailureOnGresultItem;
            public RestoreAllReq restoreAllRequest;
            public bool isCompliancepolicy;
            public bool forceAll;
            public int jobId;
            public EventOperation eventOper;
        }

        /// <summary>
        /// Runs ProcessParallel on several new threads when ENABLE_MULTITHREAD_FOR_BULK is on and
        /// NUM_THREADS_TO_SPAWN (default 3) is above 1, and otherwise once on the calling thread.
        /// Either way it returns only after all workers finish, so restoreAll then sees the final
        /// counters and merged commcell info.
        /// </summary>
        private void RunParallel(LocalVariable var)
        {
            string locProTag = "RestoreAll:RunParallel()";
            List<Thread> threadVector = new List<Thread>();

            bool isMultiThreadEnalbed = DM2WebDB.dmSetting.GetSettingBoolValue("ENABLE_MULTITHREAD_FOR_BULK", false);
            // Example: with the setting off the count is 0 and processing is sequential. With the
            // setting on and a count of 1, it is also sequential, because the check below needs
            // more than 1.
            int noOfThreadToSpawn = (isMultiThreadEnalbed == true) ? 
                DM2WebDB.dmSetting.GetSettingIntValue("NUM_THREADS_TO_SPAWN", 3) : 0;
            GlobalInitializer.getLogger().DebugLvl(locProTag, 1, " Spawn multiThread flag [{0}]", isMultiThreadEnalbed);
            if(noOfThreadToSpawn > 1)
            {
                GlobalInitializer.getLogger().DebugLvl(locProTag, 1, " Number of thread to spawn [{0}]", noOfThreadToSpawn);
                //spwan as many threads as speicfied
                for (int i = 0; i < noOfThreadToSpawn; i++)
                {
                    Thread processSubmission = new Thread(delegate ()
                    {
                        ProcessParallel(var);
                    });
                    // Thread names appear in log tags and in GetOffset's log. ProcessParallel uses
                    // 'MainThread' when the name is null, as on the sequential path.
                    processSubmission.Name = string.Format("Thread#{0}", (i+1));
                    threadVector.Add(processSubmission);
                }

                //Start the thread - in order as spawn encoutners metadat
                foreach (Thread th in threadVector)
                {
                    th.Start();
                    // Each start is followed by a 5-second pause, so with 3 threads the joins
                    // begin after at least 15 seconds and the earlier threads get a head start on
                    // the offsets.
                    Thread.Sleep(5000); 
                }

                //Wait till all thread complete processing
                GlobalInitializer.getLogger().DebugLvl(locProTag, 1, " Waiting for thread to complete");
                foreach (Thread th in threadVector)
                {
                    th.Join();
                }

                GlobalInitializer.getLogger().DebugLvl(locProTag, 1, " All thread completed processing");
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(locProTag, 1, " Since number of threads to spawn option" +
                    " is not available, it will fall back to sequential processing");

                ProcessParallel(var);
            }


        }

        /// <summary>
        /// Worker loop: take an offset, check the shared stop conditions, fetch that page, sync its
        /// restore offsets, submit it with a copy of the merged commcell info, and repeat. It ends
        /// when offsets run out, a page is empty, an error is recorded, or the quit flag or batch
        /// cap is hit. An exception becomes a response error, which stops the other workers at
        /// their next check.
        /// </summary>
        private void ProcessParallel(LocalVariable var)
        {
            string funcTag = string.Format("ProcessParallel({0})", Thread.CurrentThread.Name ?? "MainThread");

            try
            {
                GlobalInitializer.getLogger().DebugLvl(funcTag, 1, " Current thread Name " +
                    "[{0}], threadId [{1}]", Thread.CurrentThread.Name ?? "MainThread",
                    Thread.CurrentThread.ManagedThreadId);
                //do fetch and submit in order.
                GetGResultItemsDelegate gResultItemsDel = var.gResultItemsDel;
                Boolean ignoreBatchFailureOnGresultItem = var.ignoreBatchFailureOnGresultItem;
                RestoreAllReq restoreAllRequest = var.restoreAllRequest;
                Boolean isCompliancepolicy = var.isCompliancepolicy;
                Boolean forceAll = var.forceAll;
                int jobId = var.jobId;

                CVGuiDataContract.AddRetrieveItemsResp batchResponse = null;
                // Stays 0 on the multinode path, where the wrapper pages the search and the
                // fetcher ignores the offset.
                long currOffSet = 0; 
                do
                {
                    //Get the offset
                    if (doExecuteAsNewMultiNodeFlow)
                    {
                        if(multiNodeWrapper.SearchCompleted)
                        {
                            GlobalInitializer.getLogger().DebugLvl(funcTag, 3, " Search completed in multinode..");
                            break;
                        }
                    }
                    else if ((currOffSet = GetOffset(Thread.CurrentThread.Name ?? "MainThread")) <= 0)
                    {
                        break;
                    }

                    GlobalInitializer.getLogger().DebugLvl(funcTag, 2, " Current thread Name " +
                    "[{0}], threadId [{1}]. Running offset [{2}]", Thread.CurrentThread.Name ?? "MainThread",
                    Thread.CurrentThread.ManagedThreadId, currOffSet);

                    // Both lists are shared across threads, so an error recorded by any worker or
                    // by restoreAll stops this worker before it fetches another page.
                    if (isErrorListExists() || isErrorListInfoExists())
                    {
                        GlobalInitializer.getLogger().DebugLvl(funcTag, 1, " Error happened " +
                            " stopped procesing. ThreadName [{0}]", Thread.CurrentThread.Name ?? "MainThread");
                        break;
                    }

                    //In case of bulk job operation well need to verify if job quit flag is set or not
                    if(jobId > 0 && isQuitFlagSet)
                    {
                        AddErrorListInfo(common.utils.AddErrorInfo((uint)ReturnErrorCode.BULK_OPERATION_USER_QUIT, 
                            " Quit flag is set, exiting the process", funcTag), null);
                        break;
                    }

                    //Verify if bulk limit reached
                    if(bulkBatchLimit > 0 && bulkBatchLimit <= this.totalNumberOfItemsSubmitted)
                    {
                        GlobalInitializer.getLogger().DebugLvl(funcTag, 1, " Bulk Batch has reached the limit, final submission will be made. " +
                            "BatchLimit : [{0}], Total number submitted : [{1}]", bulkBatchLimit, this.totalNumberOfItemsSubmitted);
                        break;
                    }

                    long localCount = 0; 
                    // localCount is only logged; the offsets keep following initialTotalCount from
                    // the first fetch.
                    GResultItems localGResItems= gResultItemsDel(restoreAllRequest, currOffSet, ref localCount);                    
            
                    // With the ignore flag set, a failed fetch adds nothing to the response. The
                    // fetcher returned null, so the empty-page check below ends this worker, and
                    // the other workers stop at their next look at errList.
                    if (!ignoreBatchFailureOnGresultItem && isErrorListExists())
                    {
                        //some error from last fetch 
                        using (ReadWriterLockMgr lockManager = new ReadWriterLockMgr(lockObjForErrorList))
                        {
                            lockManager.ReadLock();
                            AddErrorListInfo(common.utils.AddErrorInfo((uint)errList[0].errorCode, errList[0].errLogMessage, funcTag), null);
                        }
                        GlobalInitializer.getLogger().DebugLvl(funcTag, 1, "Error while retrieving GResultItems. " +
                            "Total count returned : [{0}], current index : [{1}] and total items submitted [{2}]... Exiting...", localCount, currOffSet, totalNumberOfItemsSubmitted);
                        break;
                    }
                    
                    // An empty page ends this worker only. Others continue until their own offsets
                    // or pages run out.
                    if (localGResItems == null || localGResItems.resultItem == null || localGResItems.resultItem.Count == 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl(funcTag, 1, " No items found for this batch, final submission will be made. " +
                            "Total count returned : [{0}], current index : [{1}] and total items submitted [{2}]" , localCount,currOffSet, totalNumberOfItemsSubmitted);
                        break;    
                    }

                    ItemIndexSyncRequest syncReq = new ItemIndexSyncRequest(localGResItems, restoreAllRequest.eContext, false, false, false);
                    IndexUtil.SyncRestoreOffsets(syncReq);

                    DM2ContentIndexingDataContract.AddRetrieveItemsResp successBatch = null;
                    // The shared merged result is read under the read lock and converted by an XML
                    // round trip into the DM2 contract type. This submission gets its own object
                    // instead of the one BatchSubmission keeps merging into.
                    using (ReadWriterLockMgr lockManager = new ReadWriterLockMgr(lockObjForSuccessBatch))
                    {
                        lockManager.ReadLock();
                        successBatch = (successBatchResponse == null) ? null :
                                (DM2ContentIndexingDataContract.AddRetrieveItemsResp)ConvertCVGuiToFromDM2CI(successBatchResponse, "DM2ContentIndexingDataContract",
                                    XmlUtil.GetDataContractAssemblyName());
                    }
                    batchResponse = BatchSubmission(localGResItems, restoreAllRequest.container,restoreAllRequest.userInfo.userGuid,
                            restoreAllRequest.restoreType, restoreAllRequest.downLoadDesc, restoreAllRequest.downloadContainer, successBatch,
                            forceAll, isCompliancepolicy, jobId, restoreAllRequest.grouping, restoreAllRequest.eContext);
                    

                    if (batchResponse == null)
                    {
                        //log error
                        AddErrorListInfo(common.utils.AddErrorInfo((uint)ReturnErrorCode.NULL_VALUE, " batchResponse is null", funcTag), null);
                        break;
                    }

                    if (batchResponse.errList != null && batchResponse.errList.Count > 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl(funcTag, 1, "Batch Response : [{0}]", common.utils.EncodeWrapper(batchResponse));
                        // In case of, all the items are already restored error code is 9502. This is not error actually. Hence skipped.
                        if ( !isRestoredAllErrorCode(batchResponse.errList) && !canSkipError(batchResponse.errList))
                        {
                            AddErrorListInfo(null, batchResponse.errList);
                            GlobalInitializer.getLogger().DebugLvl(funcTag, 1, "Error in the batchresponse. Exiting..");
                            break;
                        }
                    }

                    // Checked again after the submission, so an error raised by this or another
                    // thread during the page ends the loop without taking another offset.
                    if (isErrorListExists() || isErrorListInfoExists())
                    {
                        GlobalInitializer.getLogger().DebugLvl(funcTag, 1, " Error happened " +
                                    " stopped procesing. ThreadName [{0}]", Thread.CurrentThread.Name ?? "MainThread");
                        break;
                    }
                }while (true);

                GlobalInitializer.getLogger().DebugLvl(funcTag, 1, " Exiting. ..Current thread Name " +
                    "[{0}], threadId [{1}]", Thread.CurrentThread.Name ?? "MainThread",
                    Thread.CurrentThread.ManagedThreadId);

            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(funcTag, ex);
                AddErrorListInfo(common.utils.AddErrorInfo((uint)ReturnErrorCode.REVIEW_SET_OUT_OF_WHACK, ex.Message, funcTag), null);
            }
        }

        /// <summary>
        /// Converts between the GUI and DM2 contract classes by encoding the object to XML and
        /// decoding it into the given namespace and assembly. The result depends on both types
        /// serializing to matching XML.
        /// </summary>
        private object ConvertCVGuiToFromDM2CI(object request, string outputNameSapce, string assembly)
        {
            string xmlReqeust = XmlManagedMsg.XMLEncoder.encode(request);
            return XmlManagedMsg.XMLDecoder.ReadXml(xmlReqeust, null, outputNameSapce, assembly);
        }


        /// <summary>
        /// This methods takes GresultItems and fowards to UI servers based on restoretype
        /// </summary>
        /// <param name="restoreItems"></param>
        /// <param name="container"></param>
        /// <param name="userGuid"></param>
        /// <param name="restoreType"></param>
        /// <param name="downLoadDesc"></param>
        /// <param name="downloadContainer"></param>
        /// <param name="commCellInfoList"></param>
        /// <param name="forceAll"></param>
        /// <param name="isCompliancePolicy"></param>
        /// <param name="jobId"></param>
        /// <param name="grouping"></param>
        /// <param name="retrieveCtx"></param>
        /// <returns></returns>
        public CVGuiDataContract.AddRetrieveItemsResp BatchSubmission(GResultItems restoreItems, DM2ContentIndexingDataContract.Container container,
            string userGuid, int restoreType,
            string downLoadDesc, DM2ContentIndexingDataContract.Container downloadContainer,
            AddRetrieveItemsResp commCellInfoList,
            bool forceAll, bool isCompliancePolicy, int jobId , eGroupingField grouping, ERetrieveAllContext retrieveCtx)
        {
            // Returns null when the page or its item list is null, and when an exception is thrown
            // before a route returns; callers treat null as a failed page. Otherwise it returns
            // the route's response after merging its commcell info into successBatchResponse.
            string funcName = string.Format("RestoreAll:BatchSubmission({0})", Thread.CurrentThread.Name ?? string.Empty);
            CVGuiDataContract.AddRetrieveItemsResp retVal = null;
            GlobalInitializer.getLogger().DebugLvl(funcName, 4, "Request received");
            try
            {
                DM2ContentIndexingDataContract.AddRetrieveItemsReq req = new DM2ContentIndexingDataContract.AddRetrieveItemsReq(); 

                if (restoreItems == null || restoreItems.resultItem == null)
                {
                    GlobalInitializer.getLogger().DebugLvl(funcName, 1, "Input GResultItems is null.");
                    goto LOGRESPONSE;
                }

                req.listOfItems = restoreItems;
                req.reviewSetId = container?.containerGuid;
                req.userguid = userGuid;

                req.container = container;
                req.commCellInfoList = commCellInfoList;

                // Normal restores go through Restore.addRestoreItems. The new download sequence
                // and restore-to-folder go through BulkJobDownloadManager, and the other download
                // types through DownLoad.addDownLoadItems. Each route's counts are added to the
                // shared totals.
                if (restoreType == (int)DM2WebDB.EDMRestoreType.NORMAL_RESTORE)
                {
                    Restore rest = new Restore();
                    // extSearchId is passed on only for runs without a job id, so pages after the
                    // first carry the search id that an earlier page returned.
                    if(jobId <= 0 &&extSearchId > 0)
                    {
                        rest.externalSearchId = extSearchId;
                    }

                    GlobalInitializer.getLogger().DebugLvl(funcName, 5, "Normal RestoreType... directly calls addRestoreItems()");
                    retVal = rest.addRestoreItems(req, (int)DM2WebDB.EDMRestoreType.NORMAL_RESTORE, null, null,
                        forceAll, isCompliancePolicy, jobId, eGroupingField.RESULT_SET, eventOperation, true);
                    AddNumberOfSubmitted(rest.totalItemsSubmitted);
                    AddNumberOfRestoredItems(rest.totalNumberOfRestoredItems);
                    AddNumberOfSkippedItems(rest.totalNumberOfItemsSkipped);

                }
                else
                {
                    DM2ContentIndexingDataContract.DownLoadReq dwnLoadReq = new DM2ContentIndexingDataContract.DownLoadReq();
                    dwnLoadReq.insertPoerRstReq = req;
                    dwnLoadReq.container = downloadContainer;
                    dwnLoadReq.downLoadDesc = downLoadDesc;
                    dwnLoadReq.restoreType = restoreType;
                    if (dmConf.isNewDownloadSeq() ||
                        restoreType == (int)DM2WebDB.EDMRestoreType.RESTORE_TO_FOLDER)
                    {
                        // The manager gets the shared downloadID and the page's items. Its
                        // DownloadResp is then converted into the same AddRetrieveItemsResp shape
                        // that the other routes return.
                        DownloadRequest downlaodReq = new DownloadRequest();
                        downlaodReq.listOfItems = restoreItems;
                        downlaodReq.complianceData = new ComplianceDownloadRequest();

                        //Hard coding mode as classic
                        downlaodReq.complianceData.restoreType = restoreType;
                        downlaodReq.complianceData.destContainer = downloadContainer;
                        downlaodReq.complianceData.originatingContainer = container;
                        downlaodReq.complianceData.grouping = grouping;
                        downlaodReq.complianceData.downLoadDesc = downLoadDesc;
                        downlaodReq.complianceData.mode = SiteMode.CLASSIC;

                        BulkJobDownloadManager jobManager = new BulkJobDownloadManager();
                        jobManager.UserGuid = userGuid;
                        jobManager.DownloadId = downloadID;
                        jobManager.JobId = jobId;
                        jobManager.Context = retrieveCtx;

                        DownloadResp downloadResp = jobManager.SubmitItems(downlaodReq);
                        AddNumberOfSubmitted(jobManager.TotalItemsSubmitted);
                        AddNumberOfRestoredItems(jobManager.TotalItemsRestored);
                        AddNumberOfSkippedItems(jobManager.TotalItemsSkipped);

                        retVal = new CVGuiDataContract.AddRetrieveItemsResp();
                        if(downloadResp.errList != null)
                        {
                            retVal.errList = new List<CVGuiDataContract.ErrorInfo>();
                            foreach (DM2ContentIndexingDataContract.Error err in downloadResp.errList)
                            {
                                retVal.errList.Add(common.utils.AddErrorInfo(((uint)err.errorCode), err.errLogMessage, funcName));
                            }
                        }

                        CVGuiDataContract.InsertPowerRstCommCellInfo ccInfo =
                            new CVGuiDataContract.InsertPowerRstCommCellInfo();
                        // A page on this route yields one commcell entry. A job id of 0 is
                        // recorded as all items already restored, and the commcell number comes
                        // from the page's first item.
                        ccInfo.allItemRestored = downloadResp.jobId == 0;
                        ccInfo.searchId = downloadResp.jobId;
                        ccInfo.downLoadId = downloadResp.downloadId;
                        ccInfo.commcellNo = downlaodReq.listOfItems.resultItem[0].commcellNo;
                        retVal.commCellInfo = new List<CVGuiDataContract.InsertPowerRstCommCellInfo>();
                        retVal.commCellInfo.Add(ccInfo);

                    }
                    else
                    {
                        DownLoad download = new DownLoad();
                        download.extdownloadId = downloadID;
                        if (jobId <= 0 && extSearchId > 0)
                        {
                            download.extSearchId = extSearchId;
                        }
                        //don't add items into index for exportset/downloadset results
                        var isContentIndex = retrieveCtx == ERetrieveAllContext.Search;

                        GlobalInitializer.getLogger().DebugLvl(funcName, 4, "context is: {0}, add to index: [{1}]",
                            retrieveCtx, isContentIndex);


                        GlobalInitializer.getLogger().DebugLvl(funcName, 5, "RestoreType : [{0}]... calls download.addDownLoadItems()", restoreType);


                        retVal = download.addDownLoadItems(dwnLoadReq, isCompliancePolicy, forceAll, jobId, grouping, eventOperation, isContentIndex);
                        AddNumberOfSubmitted(download.totalItemsSubmitted);
                        AddNumberOfRestoredItems(download.totalNumberOfRestoredItems);
                        AddNumberOfSkippedItems(download.totalNumberOfSkippedItems);
                    }
                    
                }

                // Merges this page's commcell info into successBatchResponse under the write lock.
                // The first result is adopted whole, and its download id and first positive search
                // id become shared for later pages. The loop then breaks, since the adopted list
                // already holds every entry of retVal.
                if (retVal != null && retVal.commCellInfo != null && retVal.commCellInfo.Count > 0)
                {
                    using (ReadWriterLockMgr lockManager = new ReadWriterLockMgr(lockObjForSuccessBatch))
                    {
                        lockManager.WriteLock();

                        //One more logic of saving commcell info as per submisison
                        foreach (CVGuiDataContract.InsertPowerRstCommCellInfo ccmInfo in retVal.commCellInfo)
                        {
                            if (successBatchResponse == null || successBatchResponse.commCellInfo == null)
                            {
                                GlobalInitializer.getLogger().DebugLvl(funcName, 1, "Assinging batchresponse to list. Response [{0}]",
                                common.utils.EncodeWrapper(retVal));

                                if (!string.IsNullOrWhiteSpace(ccmInfo.downLoadId) &&
                                        string.IsNullOrWhiteSpace(downloadID))
                                {
                                    GlobalInitializer.getLogger().DebugLvl(funcName, 1, "Assigning download [{0}] to be " +
                                        "used by all upcoming request", ccmInfo.downLoadId);
                                    downloadID = ccmInfo.downLoadId;
                                }
                                successBatchResponse = retVal;


                                //If jobId is 0, check if searchId is gretaer than 0. 
                                //If any commccell have searchId greater than zero then assign atleast one seasrchId as extSeessionId
                                if (jobId > 0 || extSearchId > 0)
                                {
                                    break;
                                }


                                if (!successBatchResponse.commCellInfo.Exists( item => item.searchId > 0))
                                {
                                    break;
                                }

                                extSearchId = successBatchResponse.commCellInfo.Where(item => item.searchId > 0)
                                            .Select(item => item.searchId).First();
                                GlobalInitializer.getLogger().DebugLvl(funcName, 1, "Assigning searchId [{0}] to be used " +
                                    "as jobId for next calls", extSearchId);
                                break;
                            }
                            
                            // For later results, a commcell not yet listed is added, and a listed
                            // one with search id 0 is replaced when this page brings a positive
                            // id; otherwise the old entry stays. Example: the list holds commcell
                            // 2 with id 0, and a page returns commcell 2 with id 57 and commcell 3
                            // with id 0, giving commcell 2 with id 57 plus commcell 3 with id 0.
                            var oldTask = successBatchResponse.commCellInfo.Find(item => item.commcellNo == ccmInfo.commcellNo);

                            bool skipInsertOnly = (oldTask == null) ? true : false;

                            //In case of search id is 0, it will retain search entry with 0 search id and skip any entry with searchId
                            //In cases, when jobId is still zero, if the new submisions returns a search id which is greater than zero, 
                            //it means that zipping phase is not completed. It will remove current entry and add the new one
                            if (oldTask != null && oldTask.searchId == 0 && ccmInfo.searchId > 0)
                            {
                                GlobalInitializer.getLogger().DebugLvl(funcName, 1, "Removing commcell entry in success response " +
                                    "as current searchID =0 but new entry have valid searchID. Commcellnumber [{0}], searchId [{1}]", ccmInfo.commcellNo, ccmInfo.searchId);
                                successBatchResponse.commCellInfo.Remove(oldTask);
                                skipInsertOnly = true;
                            }

                            if (skipInsertOnly)
                            {
                                GlobalInitializer.getLogger().DebugLvl(funcName, 1, "Adding commcellInfo to list. Object [{0}]",
                                    common.utils.EncodeWrapper(ccmInfo));
                                successBatchResponse.commCellInfo.Add(ccmInfo);

                                // Also adopts the first positive search id seen when the first
                                // adopted result carried none and no job id was given.
                                if(jobId <= 0 && extSearchId <= 0 && ccmInfo.searchId > 0)
                                {
                                    extSearchId = ccmInfo.searchId;
                                    GlobalInitializer.getLogger().DebugLvl(funcName, 1, "Assigning searchId [{0}] to be used " +
                                        "as jobId for next calls", extSearchId);
                                }
                            }
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                // Exceptions are only logged. The caller gets retVal as it stood, which is null if
                // the failure came before a route returned.
                GlobalInitializer.getLogger().logException(funcName, ex);
            }
        LOGRESPONSE:
            GlobalInitializer.getLogger().DebugLvl(funcName, 4, "Response sent");
            return retVal;
        }

        /// <summary>
        /// Function to start restore. Applicable for 11.25(ECAAS)
        /// </summary>
        /// <param name="userInfo"></param>
        /// <param name="commcellInfoList"></param>
        /// <param name="restoreType"></param>
        /// <returns></returns>
        private CVGuiDataContract.StartPowerRestoreResp StartRestore(UserInfo userInfo, List<CVGuiDataContract.InsertPowerRstCommCellInfo> commcellInfoList, int restoreType)
        {
            // Starts the restore for the new download sequence using only the first commcell
            // entry. That entry's download id and search id seed a DownloadResp, and a single
            // placeholder item holding just its commcell number is sent. An empty list throws on
            // the index and ends in the catch with a REVIEW_SET_OUT_OF_WHACK error.
            string funcName = "RestoreAll::FinalSubmission";
            GlobalInitializer.getLogger().DebugLvl(funcName, 4, "Request received");
            CVGuiDataContract.StartPowerRestoreResp retVal = new CVGuiDataContract.StartPowerRestoreResp();

            try
            {
                BulkJobDownloadManager jobManger = new BulkJobDownloadManager();
                jobManger.UserGuid = userInfo.userGuid;
                DownloadRequest req = new DownloadRequest();
                req.complianceData = new ComplianceDownloadRequest();
                req.complianceData.restoreType = restoreType;
                req.complianceData.mode = SiteMode.CLASSIC;

                DownloadResp downLoadResp = new DownloadResp();
                CVGuiDataContract.InsertPowerRstCommCellInfo downLoadInfo = commcellInfoList[0];

                downLoadResp.downloadId = downLoadInfo.downLoadId;
                downLoadResp.jobId = downLoadInfo.searchId;

                req.listOfItems = new GResultItems();
                req.listOfItems.resultItem = new List<GResultItem>();

                GResultItem ac = new GResultItem();
                ac.commcellNo = downLoadInfo.commcellNo;

                req.listOfItems.resultItem.Add(ac);
                downLoadResp = jobManger.StartRestore(req, downLoadResp);

                retVal.startPowerRestoreRespData = new List<CVGuiDataContract.StartPowerRestoreRespData>();
                CVGuiDataContract.StartPowerRestoreRespData respData = new CVGuiDataContract.StartPowerRestoreRespData();
                respData.jobId = downLoadResp.jobId;
                respData.commCellNo = ac.commcellNo;

                retVal.errList = new List<CVGuiDataContract.ErrorInfo>();
                // Only the all-items-already-restored code is passed back, translated to
                // ALREADY_RESTORED. Other error codes from the manager are not copied into the
                // response.
                if(downLoadResp.errList != null)
                {
                    foreach(DM2ContentIndexingDataContract.Error err in downLoadResp.errList)
                    {
                        if(err.errorCode == (uint)ReturnErrorCode.ALL_ITEMS_ALREADY_RESTORED)
                        {
                            retVal.errList.Add(common.utils.AddErrorInfo((uint)ReturnErrorCode.ALREADY_RESTORED, err.errLogMessage, funcName));
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(funcName, ex);
                if (retVal.errList == null)
                {
                    retVal.errList = new List<CVGuiDataContract.ErrorInfo>();
                }
                retVal.errList.Add(common.utils.AddErrorInfo((uint)ReturnErrorCode.REVIEW_SET_OUT_OF_WHACK, ex.Message, funcName));
            }

            GlobalInitializer.getLogger().DebugLvl(funcName, 4, "Response sent");

            return retVal;
        }

        /// <summary>
        /// Submits List of items to DM2, which further fowards the list through JMS to all respective commcell which have downloaded items
        /// </summary>
        /// <param name="userInfo"></param>
        /// <param name="containerGuid"></param>
        /// <param name="commcellInfoList"></param>
        /// <param name="restoreType"></param>
        /// <returns>Start restore response. If exception - empty response</returns>
        private CVGuiDataContract.StartPowerRestoreResp FinalSubmission(UserInfo userInfo, string containerGuid ,
            List<CVGuiDataContract.InsertPowerRstCommCellInfo> commcellInfoList, int restoreType)
        {
            // Builds one start-restore entry per commcell in the merged list, then sends them all
            // in a single startRestoreProcess call. Each entry carries the user, review set guid,
            // download id, already-restored flag and a search request for that commcell's search
            // id. An empty list returns a NULL_VALUE error, and an exception returns an empty
            // response with no error list.
            string funcName = "RestoreAll::FinalSubmission";
            GlobalInitializer.getLogger().DebugLvl(funcName, 4, "Request received");
            CVGuiDataContract.StartPowerRestoreResp retVal = new CVGuiDataContract.StartPowerRestoreResp();
            try
            {
                if (commcellInfoList == null || commcellInfoList.Count <= 0)
                {
                    GlobalInitializer.getLogger().DebugLvl(funcName, 1, " Commcellinfo list is null");
                    retVal.errList = new List<CVGuiDataContract.ErrorInfo>();
                    CVGuiDataContract.ErrorInfo err = new CVGuiDataContract.ErrorInfo();
                    err.errorCode = (uint)ReturnErrorCode.NULL_VALUE;
                    err.errorString = " Commcellinfo list is null";
                    retVal.errList.Add(err);
                    return retVal;
                }
                //Creates submit request. This contains commcell details
                CVGuiDataContract.StartPowerRestoreReq startPowerRstReq = new CVGuiDataContract.StartPowerRestoreReq();
                List<CVGuiDataContract.StartPowerRestoreReqData> startPowerReqData = new List<CVGuiDataContract.StartPowerRestoreReqData>();


                foreach (CVGuiDataContract.InsertPowerRstCommCellInfo commCellInfo in commcellInfoList)
                {
                    //The req will contain taskid which is sent by DM2 lib in earlier response
                    CVGuiDataContract.StartPowerRestoreReqData data = new CVGuiDataContract.StartPowerRestoreReqData();
                    data.userGUID = userInfo.userGuid;
                    data.commCellNo = commCellInfo.commcellNo;

                    data.restoreByRvwSet = false; 
                    data.reviewSetId = containerGuid;
                    data.downLoadId = commCellInfo.downLoadId;
                    data.allItemsRestored = commCellInfo.allItemRestored;

                    //Fix for Bug #135295
                    data.restoreType = restoreType;

                    CVGuiDataContract.StartPowerRstSearchReq powerRstSearchReq = RestoreUtilities.InitializePowerRstSearchReq(
                        userInfo.userName, commCellInfo.searchId);
                    // Inbox restores also carry the user's alias, name and mail address.
                    if (restoreType == ((int)DM2WebDB.EDMRestoreType.RESTORE_ITEM_TO_INBOX))
                    {
                        CVGuiDataContract.RestoreToInBoxReq restoreToInBoxReq = new CVGuiDataContract.RestoreToInBoxReq();
                        restoreToInBoxReq.aliasName = userInfo.aliasName;
                        restoreToInBoxReq.userName = userInfo.userName;
                        restoreToInBoxReq.smtpAddress = userInfo.smtpAddress;
                        data.restoreToInbox = restoreToInBoxReq;
                    }
                    data.startPowerRequest = powerRstSearchReq;
                    startPowerReqData.Add(data);
                }

                startPowerRstReq.startPowerRestoreReqData = startPowerReqData;
                retVal = new Restore().startRestoreProcess(startPowerRstReq);
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(funcName, ex);
            }
            GlobalInitializer.getLogger().DebugLvl(funcName, 4, "Response sent");
            return retVal;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="restoreAllRequest"></param>
        /// <param name="start"></param>
        /// <param name="totalCount"></param>
        /// <returns></returns>
        private GResultItems delegateMethodForSearchQuery(RestoreAllReq restoreAllRequest, long start, ref long totalCount)
        {
            // Fetches one page of search hits at start through DoSearchWithQuery with the shared
            // queryId, and reports the total hits, which is 0 when processing info is missing.
            // Errors go to errList and leave the result null.
            string funcName = string.Format("RestoreAll::delegateMethodForSearchQuery({0})", Thread.CurrentThread.Name ?? string.Empty);
            GlobalInitializer.getLogger().DebugLvl(funcName, 4, "Request received");
            GResultItems retVal = null;
            try
            {
                GlobalInitializer.getLogger().DebugLvl(funcName, 2, "Search query fired for start index : [{0}] and limit [{1}]", start, limit);
                
                CVSearchResp searchResponse = common.utils.DoSearchWithQuery(restoreAllRequest.searchRequest, limit, (ulong)start, queryId);
                if (searchResponse != null)
                {
                    if (searchResponse.errList != null && searchResponse.errList.Count > 0)
                    {
                        AddErrorList(null, searchResponse.errList);
                        GlobalInitializer.getLogger().DebugLvl(funcName, 1, "Error while returing get items");
                    }
                    else
                    {
                        // The first successful page stores the query id, so every later page on
                        // any thread pages through the same query instead of running a new search.
                        if (String.IsNullOrEmpty(queryId))
                        {
                            queryId = searchResponse.queryId;
                        }
                        totalCount = (searchResponse.proccessingInfo == null) ? 0 : searchResponse.proccessingInfo.totalHits;

                        // PST and NSF targets take the raw search hits. Every other restore type
                        // gets the items with metadata from GetMetaDataInfo.
                        if (restoreAllRequest.restoreType == (int)DM2WebDB.EDMRestoreType.RESTORE_TO_FILE || restoreAllRequest.restoreType == (int)DM2WebDB.EDMRestoreType.RESTORE_TO_MAILBOX)
                        {
                            retVal = searchResponse.searchResult;
                            GlobalInitializer.getLogger().DebugLvl(funcName, 2, "Meta data fetch is not required for PST/NSF restores. RestoreType[{0}]", restoreAllRequest.restoreType);
                        }
                        else
                        {
                            retVal = GetMetaDataInfo(searchResponse.searchResult, restoreAllRequest.userInfo.userGuid);
                        }
                    }
                }
                else
                {
                    AddErrorList(common.utils.AddError((int)ReturnErrorCode.NULL_VALUE, "response object is null", funcName), null);
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(funcName, ex);
                AddErrorList(common.utils.AddError((int)ReturnErrorCode.REVIEW_SET_OUT_OF_WHACK, ex.Message.ToString(), funcName), null);
            }

            GlobalInitializer.getLogger().DebugLvl(funcName, 4, "Response sent");
            return retVal;
        }

        private DM2ContentIndexingDataContract.GetContainerItemReq CreateGetItemReq(DM2ContentIndexingDataContract.RestoreAllReq restoreAllRequest, long start,
            bool forFetchingGroupItemsOnly, string groupByColumn = "")
        {
            // Builds a container page request from the request's container and user, paging from
            // start with limit rows. It adds an ordering so that consecutive offsets walk the same
            // sequence of items.
            string funcName = "RestoreAll::CreateGetItemReq";
            string userGuid = string.Empty;
            if (restoreAllRequest.userInfo != null)
            {
                userGuid = restoreAllRequest.userInfo.userGuid;
            }

            DM2ContentIndexingDataContract.GetContainerItemReq getItemReq = new DM2ContentIndexingDataContract.GetContainerItemReq();

            getItemReq.containerOpReq = new DM2ContentIndexingDataContract.ContainerOperationReq();

            getItemReq.containerOpReq.container = restoreAllRequest.container;
            getItemReq.containerOpReq.userGuid = userGuid;

            DM2ContentIndexingDataContract.PagingData pagingData = new DM2ContentIndexingDataContract.PagingData();
            pagingData.startIndex = (int)start;
            pagingData.pageSize = Convert.ToInt32(limit);
            pagingData.fetchEmails = pagingData.fetchFiles = true;

            // Export sets page the download container instead, selecting the export items of
            // srcDownLoadID and optionally narrowing them by the requested status.
            if (restoreAllRequest.eContext == ERetrieveAllContext.Export_Set)
            {
                getItemReq.containerOpReq.container = restoreAllRequest.downloadContainer;
                getItemReq.entityId = restoreAllRequest.srcDownLoadID;
                getItemReq.operateOnEntityType = DM2ContentIndexingDataContract.DM2EntityType.GETDOWNLOAD_EXPORT_ITEM;

                pagingData.orderByClause = string.Empty;

                //Filter the items of export set by the requested status
                if (restoreAllRequest.status > 0)
                {
                    //This override is required, because now GetC0ntainerItem call fetches particulare downloadset from exportset container
                    DM2ContentIndexingDataContract.AdvancedFilter filter = new DM2ContentIndexingDataContract.AdvancedFilter();
                    filter.whereClauses = new List<DM2ContentIndexingDataContract.FilterCondition>();
                    DM2ContentIndexingDataContract.FilterCondition fCond = new DM2ContentIndexingDataContract.FilterCondition();
                    fCond.columnName = Constants.Status_Filter;
                    fCond.values = new List<string>();
                    fCond.values.Add(restoreAllRequest.status.ToString());

                    filter.whereClauses.Add(fCond);
                    getItemReq.filter = filter;
                }
            }

            // A filter on the request builds a new AdvancedFilter, replacing any status filter set
            // above, and asks for result items only, not grouping results.
            if (restoreAllRequest.filter != null)
            {
                getItemReq.filter = new DM2ContentIndexingDataContract.AdvancedFilter();
                getItemReq.filter.groupByColumn = restoreAllRequest.filter.groupByColumn;
                getItemReq.filter.ignoreGroupingResults = true;
                getItemReq.filter.ignoreResultItems = false;

                getItemReq.filter.whereClauses = restoreAllRequest.filter.whereClauses;

                if (restoreAllRequest.filter.groupByPagingData != null)
                {
                    pagingData.fetchEmails = restoreAllRequest.filter.groupByPagingData.fetchEmails;
                    pagingData.fetchFiles = restoreAllRequest.filter.groupByPagingData.fetchFiles;
                }
                    
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(funcName, 4, "Advance Filter is empty.");
            }

            // Group-only mode requests grouping results on groupByColumn with the paging data
            // attached to the grouping. The one call in this class passes false.
            if (forFetchingGroupItemsOnly)
            {
                if (string.IsNullOrWhiteSpace(groupByColumn) == false)
                {
                    if (getItemReq.filter == null)
                    {
                        getItemReq.filter = new DM2ContentIndexingDataContract.AdvancedFilter();
                    }

                    getItemReq.filter.groupByColumn = groupByColumn;

                    getItemReq.filter.groupByPagingData = pagingData;
                    getItemReq.filter.ignoreGroupingResults = false;
                    getItemReq.filter.ignoreResultItems = true;
                }
                

                // Ordering is by the first column in group mode, by last update time for export
                // sets and by container item id otherwise.
                pagingData.orderByClause = "1 ASC";
            }
            else if (restoreAllRequest.eContext == ERetrieveAllContext.Export_Set)
            {
                pagingData.orderByClause = string.Format(" DMResultSet.{0} ", (DM2WebDB.dmResultSet.Columns.U_LAST_UPDATED.ToString()));
            }
            else
            {
                pagingData.orderByClause = string.Format(" DMContainerItem.{0} ", (DM2WebDB.dmResultSet.Columns.ID.ToString()));
            }

            getItemReq.pagingData = pagingData;

            return getItemReq;
        }
        

        private GResultItems delegateMethodForReviewSet(RestoreAllReq restoreAllRequest, long start, ref long totalCount)
        {
            // Fetches one container page at start through ContainerManagement.GetItems. totalCount
            // is written only when the page has items. An empty page returns null with no error;
            // on the first page that makes BatchSubmission return null and restoreAll report a
            // null batch response.
            string funcName = string.Format("RestoreAll::delegateMethodForReviewSet({0})", Thread.CurrentThread.Name ?? string.Empty);
            GlobalInitializer.getLogger().DebugLvl(funcName, 4, "Request received");
            GResultItems retVal = null;
            try
            {
                string userGuid = string.Empty;
                if (restoreAllRequest.userInfo != null)
                {
                    userGuid = restoreAllRequest.userInfo.userGuid;
                }

                DM2ContentIndexingDataContract.GetContainerItemReq getItemReq = CreateGetItemReq(restoreAllRequest, start, false,"");
                DM2ContentIndexingDataContract.GetContainerItemResp getItemResp = new ContainerManagement().GetItems(getItemReq);

                if (getItemResp != null)
                {
                    if (getItemResp.errList != null && getItemResp.errList.Count > 0)
                    {
                        AddErrorList(null, getItemResp.errList);
                        GlobalInitializer.getLogger().DebugLvl(funcName, 1, "Error while returing get items");
                    }
                    else
                    {
                        
                        if (getItemResp.resultItems != null && 
                            getItemResp.resultItems.resultItem != null && getItemResp.resultItems.resultItem.Count > 0)
                        {
                            // Custom-location restore types skip the metadata step here, as do PST
                            // and NSF targets.
                            if (restoreAllRequest.restoreType == (int)DM2WebDB.EDMRestoreType.RESTORE_TO_FILE ||
                                    restoreAllRequest.restoreType == (int)DM2WebDB.EDMRestoreType.RESTORE_TO_MAILBOX ||
                                    RestoreUtilities.IsRestoreToCustomLocationCategory(restoreAllRequest.restoreType))
                            {
                                retVal = getItemResp.resultItems;
                                GlobalInitializer.getLogger().DebugLvl(funcName, 2, "Meta data fetch is not required for PST/NSF/Restore to custom location restores. RestoreType[{0}]", restoreAllRequest.restoreType);
                            }
                            else
                            {
                                retVal = GetMetaDataInfo(getItemResp.resultItems, userGuid);
                            }
                            totalCount = getItemResp.totalHits;

                        }
                        else
                        {
                            GlobalInitializer.getLogger().DebugLvl(funcName, 2, "GetItems returned null");
                        }
                    }
                }
                else
                {
                    AddErrorList(common.utils.AddError((int)ReturnErrorCode.NULL_VALUE, "response object is null", funcName), null);
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(funcName, ex);
                AddErrorList(common.utils.AddError((int)ReturnErrorCode.REVIEW_SET_OUT_OF_WHACK, ex.Message.ToString(), funcName), null);
            }
            GlobalInitializer.getLogger().DebugLvl(funcName, 4, "Response sent");
            return retVal;
        }

        /// <summary>
        /// Fetches the next set of items from the multinode search wrapper.
        /// The search itself is started and paged by the wrapper, hence start offset is not used here.
        /// </summary>
        /// <param name="restoreAllRequest"></param>
        /// <param name="start"></param>
        /// <param name="totalCount"></param>
        /// <returns></returns>
        private GResultItems delegateMethodForMultiNodeSearchQuery(RestoreAllReq restoreAllRequest, long start,
            ref long totalCount)
        {
            string funcName = string.Format("delegateMethodForMultiNodeSearchQuery({0})", Thread.CurrentThread.Name ?? string.Empty);
            GlobalInitializer.getLogger().DebugLvl(funcName, 4, "Request received");
            GResultItems retVal = null;
            try
            {
                // Fetches the next page from the wrapper. Wrapper errors are checked first and
                // copied into errList, and the total comes from the wrapper rather than from the
                // page.
                CVSearchResp searchResponse = multiNodeWrapper.GetSearchItems(queryId);

                if(multiNodeWrapper.isErrorListExists())
                {
                    GlobalInitializer.getLogger().DebugLvl(funcName, 1, "Some error exists while fetching search itesm");
                    AddErrorList(null, multiNodeWrapper.GetErrorList());
                }
                else if (searchResponse != null)
                {
                    if (searchResponse.errList != null && searchResponse.errList.Count > 0)
                    {
                        AddErrorList(null, searchResponse.errList);
                        GlobalInitializer.getLogger().DebugLvl(funcName, 1, "Error while returning get items");
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(queryId))
                        {
                            queryId = searchResponse.queryId;
                        }
                        totalCount = multiNodeWrapper.TotalHits;

                        if (restoreAllRequest.restoreType == (int)DM2WebDB.EDMRestoreType.RESTORE_TO_FILE 
                            || restoreAllRequest.restoreType == (int)DM2WebDB.EDMRestoreType.RESTORE_TO_MAILBOX
                            || RestoreUtilities.IsRestoreToCustomLocationCategory(restoreAllRequest.restoreType))
                        {
                            retVal = searchResponse.searchResult;
                            GlobalInitializer.getLogger().DebugLvl(funcName, 2, "Meta data fetch is not required for PST/NSF restores. RestoreType[{0}]", restoreAllRequest.restoreType);
                        }
                        else
                        {
                            retVal = GetMetaDataInfo(searchResponse.searchResult, restoreAllRequest.userInfo.userGuid);
                        }
                    }
                }
                else
                {
                    AddErrorList(common.utils.AddError((int)ReturnErrorCode.NULL_VALUE, "response object is null", funcName), null);
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(funcName, ex);
                AddErrorList(common.utils.AddError((int)ReturnErrorCode.REVIEW_SET_OUT_OF_WHACK, ex.Message.ToString(), funcName), null);
            }

            GlobalInitializer.getLogger().DebugLvl(funcName, 4, "Response sent");
            return retVal;
        }

        /// <summary>
        /// Fetches the meta data information of the given items
        /// </summary>
        /// <param name="input">Input GResultItems</param>
        /// <returns></returns>
        private GResultItems GetMetaDataInfo(GResultItems input , string userGuid)
        {
            // On an exception the input items are returned unchanged and only the log records it,
            // so the page is still submitted without the added metadata.
            string funcName = "RestoreAll::GetMetaDataInfo";
            GlobalInitializer.getLogger().DebugLvl(funcName, 4, "Request received");
            try
            {
                DM2ContentIndexingDataContract.GetResultItemsMetaDataReq getMetaResItemsReq = new DM2ContentIndexingDataContract.GetResultItemsMetaDataReq();
                getMetaResItemsReq.input = input;

                SearchUtils searchUtils = new SearchUtils();

                //Keep in mind : if there are any column specific change to be done, please do it in dmResultSet <getBaseSelect> method only
                input = searchUtils.GetDataContractResultItemsMetaData(getMetaResItemsReq, true);
                
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(funcName, ex);
            }

            GlobalInitializer.getLogger().DebugLvl(funcName, 4, "Response sent");
            return input;
        }

        private bool CheckIfMultiNodeCodeFlowToExecute(DM2ContentIndexingDataContract.RestoreAllReq restoreAllRequest)
        {
            // Builds a new multiNodeWrapper from the search request. doExecuteAsNewMultiNodeFlow
            // becomes true only when the wrapper applies and Initialize with the page size
            // succeeds. If the wrapper does not apply the flag is left as it was, which is false
            // on a new instance. An exception is logged and the current flag is returned.
            string funcName = "CheckIfMultiNodeCodeFlowToExecute";
            
            try
            {
                GlobalInitializer.getLogger().DebugLvl(funcName, 3, "Trying to see if Multinodeflow should execute.");
                multiNodeWrapper = new MulitNodeSearchWrapper(restoreAllRequest.searchRequest);
                bool shouldExecuteNewCodeFlaow = multiNodeWrapper.IsMultiNodeChangeApplicable;
                GlobalInitializer.getLogger().DebugLvl(funcName, 2, "Enable multinode code flow is set {0}",
                    shouldExecuteNewCodeFlaow.ToString());
                if (shouldExecuteNewCodeFlaow)
                {
                    if(!multiNodeWrapper.Initialize((int)limit))
                    {
                        GlobalInitializer.getLogger().DebugLvl(funcName, 2, " Multinode wrapper failed to initialize," +
                            " new code path will not execute ");
                        doExecuteAsNewMultiNodeFlow = false;
                    }else
                    {
                        GlobalInitializer.getLogger().DebugLvl(funcName, 2, " Successfully initialized Multinode wrapper ," +
                            " new code path will execute ");
                        doExecuteAsNewMultiNodeFlow = true;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(funcName, ex);
            }

            return doExecuteAsNewMultiNodeFlow;
        }

        public static bool isRestoredAllErrorCode(List<CVGuiDataContract.ErrorInfo> errInfoList)
        {
            // True only when every error in a non-empty list is ALREADY_RESTORED. Example: one or
            // several such errors give true, adding any other code gives false, and a null or
            // empty list gives false. The single-error test is a shortcut for the count comparison
            // below.
            bool retVal = false;
            if (errInfoList != null && errInfoList.Count > 0)
            {
                if ((errInfoList.Count == 1) && (errInfoList[0].errorCode == ((uint)ReturnErrorCode.ALREADY_RESTORED)))
                {
                    retVal = true;
                }

                if (retVal == false)
                {
                    //For bulk operation, if some thing else error occured in other appp server,
                    //current app server will return all items are already restored, which will deceive GUI by notifying 
                    //the execution have completed
                    List<CVGuiDataContract.ErrorInfo> oResAllRestoredError = errInfoList.FindAll(
                    item => (item.errorCode == (uint)ReturnErrorCode.ALREADY_RESTORED));
                    if (oResAllRestoredError != null && oResAllRestoredError.Count == errInfoList.Count)
                    {
                        retVal = true;
                    }
                }
            }
            return retVal;
        }

        public bool canSkipError(List<CVGuiDataContract.ErrorInfo> errInfoList)
        {
            // Same rule as isRestoredAllErrorCode for the three codes below: true only when every
            // error in a non-empty list is one of them, so a single unrelated error makes the page
            // fail.
            bool retVal = false;
            List<int> skipErrorCode = new List<int> {
                (int)ReturnErrorCode.DOWNLAOD_ID_NOT_AVAILABLE,
                (int)ReturnErrorCode.CONTAINER_NO_VALID_COMMCELL,
                (int)ReturnErrorCode.CURRENT_USER_NOT_CONTAINER_OWNER
            };

            if (errInfoList != null && errInfoList.Count > 0)
            {
                //If there is only one error, verify whether it can be skipped
                if ((errInfoList.Count == 1) && skipErrorCode.Contains((int)errInfoList[0].errorCode))
                {
                    retVal = true;
                }


                if (retVal == false)
                {
                    List<CVGuiDataContract.ErrorInfo> oConDoesntHaveBackup = errInfoList.FindAll(
                    item => (skipErrorCode.Contains((int)item.errorCode)));
                    if (oConDoesntHaveBackup != null && oConDoesntHaveBackup.Count == errInfoList.Count)
                    {
                        retVal = true;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Function to modify EventOp object. 
        /// For RestoreAll operation we need to set 2 parameters ?
        /// [1] query id in paramList
        /// [2] set reuse request id as guid
        /// </summary>
        public void MassageEventOper()
        {
            // queryId is set only after a search page was fetched, so container runs add no query
            // parameter. An existing reuseRequestId is kept, and only an empty one gets a new
            // guid.
            if (eventOperation != null)
            {
                if (!string.IsNullOrEmpty(queryId))
                {
                    eventOperation.paramList = ItemUtils.AddParam(eventOperation.paramList, DM2ContentIndexingDataContract.ParamName.QUERY_ID, queryId);
                }

                if (string.IsNullOrEmpty(eventOperation.reuseRequestId))
                {
                    eventOperation.reuseRequestId = Guid.NewGuid().ToString();
                }
            }
        }

        /// <summary>
        /// Function to create CVGuDataContrct.StartPowerResp objet in case of error.
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private CVGuiDataContract.StartPowerRestoreResp CreateRespWithError(string msg = "Job could not be submitted")
        {
            // Builds a response holding a single BULK_OPERATION_COULD_NOT_START_JOB error with the
            // given message.
            CVGuiDataContract.StartPowerRestoreResp retVal = new CVGuiDataContract.StartPowerRestoreResp();
            retVal.errList = new List<CVGuiDataContract.ErrorInfo>();
            retVal.errList.Add(common.utils.AddErrorInfo(
                (uint)ReturnErrorCode.BULK_OPERATION_COULD_NOT_START_JOB, msg, "CreateRespWithError"));
            return retVal;
        }

        private void TryGetDownloadId(string downloadDesc, string downloadSetId)
        {
            // Runs only for bulk job runs with both a description and a download set id. It looks
            // up an existing download entry by those values and adopts its id as downloadID. No
            // row or a blank id leaves downloadID unchanged, so the first submission supplies one.
            // Exceptions are logged and swallowed.
            string funcName = "RestoreAll:TryGetDownloadId";
            try
            {
                if(isBulkJobOperation && !string.IsNullOrWhiteSpace(downloadDesc) && !string.IsNullOrWhiteSpace(downloadSetId))
                {
                    GlobalInitializer.getLogger().DebugLvl(funcName, 1, "Trying to get the downloadId, for input download description [{0}]," +
                        " downloadSetId [{1}] ", downloadDesc, downloadSetId);
                    DownLoadSet oDown = new DownLoadSet();
                    DataTable dt = oDown.Select(string.Empty, downloadDesc, downloadSetId);
                    if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                    {
                        string locDownloadId = dt.Rows[0].Field<string>(DM2WebDB.dmDownload.Columns.A_DOWNLOAD_ID.ToString());
                        if (!string.IsNullOrWhiteSpace(locDownloadId))
                        {
                            downloadID = locDownloadId;
                            GlobalInitializer.getLogger().DebugLvl(funcName, 1, " Reusing already existing downloadId" +
                                " [{0}] for description[{1}] and downloadSetId [{2}]",
                                downloadID, downloadDesc, downloadSetId);
                        }
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(funcName, 1, " Could not find any downlaod entry for description[{0}]" +
                                " and downloadSetId [{1}], so will be created dynamically in the flow",
                                downloadDesc, downloadSetId);
                    }
                }
            }catch(Exception ex)
            {
                GlobalInitializer.getLogger().logException(funcName, ex);
            }
        }

        /// <summary>
        /// Returns the next offset to be processed and moves the shared offset forward by one batch.
        /// The offset is guarded by a lock, so only one thread at a time gets a given offset.
        /// Returns 0 once the total count is reached.
        /// </summary>
        /// <returns></returns>

        long GetOffset(String thrdName)
        {
            long retVal = 0; 
            String funcName = "RestoreAll:GetOffset()";


            lock (lockForOffset)
            {
                // Example with limit 1000 and a first total of 3500: calls return 1000, 2000 and
                // 3000, after which currentOffset is 4000 and every later call returns 0.
                if (currentOffset < initialTotalCount)
                {
                    retVal = currentOffset;
                    currentOffset += limit;
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(funcName, 1,
                        " Offset have reached total count. CurentOffset [{0}], totalCount [{1}]", currentOffset,
                        initialTotalCount);
                    retVal = 0;
                }
            }


            GlobalInitializer.getLogger().DebugLvl(funcName, 3," Returning Offset [{0}] to thread [{1}]", retVal, 
                string.IsNullOrEmpty(thrdName) ? "anonymous" : thrdName);

            return retVal; 
        }

        /// <summary>
        /// Each counter has its own lock because workers add their page totals concurrently from
        /// BatchSubmission.
        /// </summary>
        void AddNumberOfSubmitted(long val)
        {
            lock (lockFortotalNumberOfItemsSubmitted)
            {
                totalNumberOfItemsSubmitted += val; 
            }
        }
        void AddNumberOfRestoredItems(long val)
        {
            lock (lockFortotalNumberOfRestoredItems)
            {
                totalNumberOfRestoredItems += val; 
            }
        }

        void AddNumberOfSkippedItems(long val)
        {
            lock (lockFortotalNumberOfSkippedItems)
            {
                totalNumberOfSkippedItems += val;
            }
        }


        /// <summary>
        /// Adds err when it is given and otherwise every error of errCollection; when both are
        /// given only err is kept. Creates errList when it is null.
        /// </summary>
        void AddErrorList(DM2ContentIndexingDataContract.Error err, IEnumerable<DM2ContentIndexingDataContract.Error> errCollection)
        {
            using (ReadWriterLockMgr lockObj = new ReadWriterLockMgr(lockObjForErrorList))
            {
                lockObj.WriteLock();

                if (errList == null)
                {
                    errList = new List<DM2ContentIndexingDataContract.Error>();
                }

                if (err != null)
                {
                    errList.Add(err);
                }
                else if (errCollection != null)
                {
                    errList.AddRange(errCollection);
                }
            }
        }

        /// <summary>
        /// Takes the read lock so that a worker checking for fetch errors does not see the list
        /// mid-update.
        /// </summary>
        Boolean isErrorListExists()
        {
            Boolean retVal = false; 
            using (ReadWriterLockMgr lockObj = new ReadWriterLockMgr(lockObjForErrorList))
            {
                lockObj.ReadLock();

                if (errList != null && errList.Count > 0)
                {
                    retVal = true; 
                }
            }

            return retVal; 
        }


        /// <summary>
        /// Writes to response.errList under its own lock, recreating the response object if
        /// restoreAll set it to null. Any entry then makes isErrorListInfoExists true, which stops
        /// the workers and blocks the final restore step.
        /// </summary>
        void AddErrorListInfo(CVGuiDataContract.ErrorInfo err, IEnumerable<CVGuiDataContract.ErrorInfo> errCollection)
        {
            using (ReadWriterLockMgr lockObj = new ReadWriterLockMgr(lockObjForErrorListInfo))
            {
                lockObj.WriteLock();

                //Create object on fly if its not exists
                if(response == null)
                {
                    response = new CVGuiDataContract.StartPowerRestoreResp();
                }

                if (response.errList == null)
                {
                    response.errList = new List<CVGuiDataContract.ErrorInfo>();
                }

                if (err != null)
                {
                    response.errList.Add(err);
                }
                else if (errCollection != null)
                {
                    response.errList.AddRange(errCollection);
                }
            }
        }

        /// <summary>
        /// Read-locked check of the caller-facing error list. ProcessParallel and the final step in
        /// restoreAll use it as the shared stop signal.
        /// </summary>
        Boolean isErrorListInfoExists()
        {
            Boolean retVal = false;
            using (ReadWriterLockMgr lockObj = new ReadWriterLockMgr(lockObjForErrorListInfo))
            {
                lockObj.ReadLock();

                if (response != null && response.errList != null && response.errList.Count > 0)
                {
                    retVal = true;
                }
            }
                

            return retVal;
        }
    }

}
