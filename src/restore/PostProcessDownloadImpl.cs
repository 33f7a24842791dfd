/*
 * Converts the items of a finished download into another format, PDF in the one subclass that
 * exists, by sending each file to the preview service. The static PostProcess validates the
 * request, reads the job's options, and creates the PDF subclass only when convertToPDF is set.
 * The instance PostProcess runs Initialize synchronously and then starts PostProcessAsync on the
 * thread pool. It returns immediately with the number of pending items. The background run works
 * through pending items in batches, converts each batch in parallel, and bulk-writes the new
 * statuses. A timer cancels the shared token if the job is suspended or killed, and
 * FinalizePostProcess moves any rows still pending back to not-started.
 */
using com.pelvevel.biz.common;
using com.pelvevel.biz.jobStatus;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.search;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace com.pelvevel.biz.restore
{
    /// <summary>
    /// This class is inspired by the original "PstPost" service, and only it does not do actual 
    /// PST Post Processing. Instead it helps in converting email items directly into PDF files
    /// </summary>
    public abstract class PostProcessDownloadImpl
    {
        #region Definitions
        protected PostProcessDownloadReq downloadReq;
        /// <summary>
        /// Default batch size; Initialize replaces it with the nNumPDFFilesPerBatch setting.
        /// </summary>
        protected long pageSize = 50;
        /// <summary>
        /// Upper bound for concurrent conversions in Parallel.ForEach; Initialize replaces it from
        /// configuration.
        /// </summary>
        protected int maxParallelPreviewReq = Environment.ProcessorCount;
        protected Timer jobStatusTimer;
        protected int jobStatusCheckIntervalInMin = 1;
        /// <summary>
        /// Path helper built with a backslash separator, used by GetOutputFile and
        /// CreatePreviewRequest to split and join download paths.
        /// </summary>
        protected PathImpl pathImpl = new PathImpl("\\");
        protected dmDownload download = new dmDownload();
        protected dmClient dmclient = new dmClient();
        /// <summary>
        /// Pending-item count taken once in Initialize. It sets the batch count and the
        /// success/failure totals, and items that become pending later are not counted.
        /// </summary>
        protected long pendingItemsToProcess;
        /// <summary>
        /// Shared between the status timer, which cancels it, and the batch loop and
        /// Parallel.ForEach, which observe it.
        /// </summary>
        protected CancellationTokenSource jobCancelToken = new CancellationTokenSource();
        /// <summary>
        /// Created only when Initialize finds pending items; it is passed to every bulk status
        /// update.
        /// </summary>
        protected DataTable updateStatusTable;

        /// <summary>
        /// Status that marks a row as waiting for post processing; it is set by Initialize, fetched
        /// by the batch loop and reset by FinalizePostProcess.
        /// </summary>
        private EDMDownloadStatus initialDownloadItemStatus = EDMDownloadStatus.DM_POWERRESTORE_PDF_POSTPROCESS_PENDING;
        #endregion

        protected PostProcessDownloadImpl(PostProcessDownloadReq req)
        {
            this.downloadReq = req;
        }

        /// <summary>
        /// 1. Checks if job option is Present or not.
        /// 2. instantiates the correct type based on job options
        /// 3. Invokes the post processor 
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static PostProcessDownloadResp PostProcess(PostProcessDownloadReq request)
        {
            PostProcessDownloadResp resp = new PostProcessDownloadResp();

            // A null request, a job id of 0 or an empty download id yields error 1001 without any
            // database or job lookup.
            if (request == null || request.jobId == 0 || string.IsNullOrEmpty(request?.downloadId))
            {
                GlobalInitializer.getLogger().DebugLvl("PostProcessDownload" + ":" + nameof(PostProcess), 1, "Request has either invalid job id or invalid download Id");
                AddError(resp, 1001, "Request has either invalid job id or invalid download Id");
                return resp;
            }

            PostProcessDownloadImpl impl = CreateType(request.jobId, request);

            // A null impl means the job options did not ask for conversion; the response is
            // returned without an error.
            if (impl == null)
            {
                GlobalInitializer.getLogger().DebugLvl("PostProcessDownload" + ":" + nameof(PostProcess), 1, (ulong)request.jobId, "No post processing required for current job ");
                return resp;
            }

            resp = impl.PostProcess();

            return resp;
        }

        protected static PostProcessDownloadImpl CreateType(long jobId, PostProcessDownloadReq request)
        {
            // Call webservice IceLib contract API to get job options based on job ID
            TMMsgMsg.GetTaskDetailResp task = JobStatus.GetJobOptions(1, jobId);
            PostProcessDownloadImpl impl = null;

            // Only the first subtask's restore options are checked; a missing task, an empty
            // subtask list or any null link in the chain leaves impl null.
            if (task?.taskInfo?.subTasks?.Count > 0)
            {
                if (task.taskInfo.subTasks[0]?.options?.restoreOptions?.commonOptions?.convertToPDF == true)
                {
                    GlobalInitializer.getLogger().DebugLvl("PostProcessDownload" + "::" + nameof(CreateType), 5, (ulong)request.jobId, "PostProcessDownloadPDF is instantiated as jobOption [convertToPDF] is true");

                    impl = new PostProcessDownloadPDFImpl(request);
                }
            }

            return impl;
        }


        public PostProcessDownloadResp PostProcess()
        {
            PostProcessDownloadResp resp = new PostProcessDownloadResp();

            try
            {
                Initialize();

                // The count is filled in before the background run starts, so the caller learns
                // the workload without waiting for conversion.
                resp.pendingItemsCount = this.pendingItemsToProcess;

                // The task is not awaited, and its GenericResp is not part of the returned
                // response. Its errors reach only the log, and the run continues after this method
                // returns.
                Task.Run(() => PostProcessAsync());

                GlobalInitializer.getLogger().DebugLvl("PostProcessDownload" + ":" + nameof(this.PostProcessAsync), 2, "Successfully start post processing of download items. Returning to caller ...");
            }
            catch (Exception ex)
            {
                // Only failures in Initialize or in starting the task land here, reported as 1003.
                PostProcessDownloadImpl.AddError(resp, 1003, ex.Message);
                GlobalInitializer.getLogger().logException("PostProcessDownload" + ":" + nameof(this.PostProcessAsync), ex);
            }

            return resp;
        }

        /// <summary>
        /// Logic to post processing of email items
        /// </summary>
        public GenericResp PostProcessAsync()
        {
            GenericResp response = new GenericResp();

            long successfulItemsCount = 0;

            try
            {
                using (TimerLog log = new TimerLog(GlobalInitializer.getLogger(), "PostProcessDownload" + ":" + nameof(PostProcessAsync), 2, $"DownloadId:[{downloadReq.downloadId}] -- Post processing ", true))
                {
                    // Number of batches, rounded up: with 120 pending items and a page size of 50,
                    // 2.4 rounds up to 3. A page size of 0 makes the quotient infinite or NaN,
                    // Convert.ToInt32 throws OverflowException, and the general catch reports
                    // 9536.
                    int iterationCount = Convert.ToInt32(Math.Ceiling(pendingItemsToProcess * 1d / pageSize));
                    GlobalInitializer.getLogger().DebugLvl("PostProcessDownload" + ":" + nameof(PostProcessAsync), 2, (ulong)downloadReq.jobId, $"DownloadId:[{downloadReq.downloadId}] -- Total pending items in download = [{pendingItemsToProcess}]. Items will be post processed in batches of [{pageSize}]");


                    for (int pageNum = 1; pageNum <= iterationCount; pageNum++)
                    {
                        // Checked once per batch, outside the inner try, so a cancellation goes
                        // straight to the outer OperationCanceledException handler.
                        jobCancelToken.Token.ThrowIfCancellationRequested();

                        using (TimerLog preProcessLog = new TimerLog(GlobalInitializer.getLogger(), "PostProcessDownload" + ":" + nameof(PostProcessAsync), 2, $"DownloadId:[{downloadReq.downloadId}] -- Post processing of batch: [{pageNum}] of [{iterationCount}]. ", true))
                        {
                            List<dmDownload.DownloadSetUpdateInfo> downloadItems = null;

                            try
                            {
                                // Always reads page 1 of the items still in the pending status.
                                // This works because each batch writes its converted or failed
                                // items out of that status before the next fetch.
                                downloadItems = download.GetDownloadItemsByStatus(downloadReq.downloadId, 1, (int)pageSize, (int)initialDownloadItemStatus, "ModifiedTime", "");

                                if (downloadItems?.Count > 0)
                                {
                                    ConvertDownloadItems(downloadItems);
                                }
                            }
                            catch (Exception ex)
                            {
                                GlobalInitializer.getLogger().logException("PostProcessDownload" + ":" + nameof(PostProcessAsync), ex);
                                GlobalInitializer.getLogger().DebugLvl("PostProcessDownload" + ":" + nameof(PostProcessAsync), 1, (ulong)downloadReq.jobId, $"DownloadId:[{downloadReq.downloadId}] -- Batch [{pageNum}] of [{iterationCount}] failed to post process download. Exception:[{ex.Message}] [{ex.GetType()}]");

                                // Parallel.ForEach wraps exceptions from its body in an
                                // AggregateException, which is why the inner exception is checked
                                // too. A content-indexing failure or a cancellation stops the
                                // whole run, while any other batch failure is logged and the loop
                                // moves on to the next batch.
                                if (ex is ContentIndexingException || ex.InnerException is ContentIndexingException)
                                {
                                    GlobalInitializer.getLogger().DebugLvl("PostProcessDownload" + ":" + nameof(PostProcessAsync), 1, (ulong)downloadReq.jobId, "DownloadId:[" + downloadReq.downloadId + "] -- ContentIndexingException is considered as hard failure. So aborting the post process of download ");
                                    throw;
                                }

                                if (ex is OperationCanceledException || ex.InnerException is OperationCanceledException)
                                {
                                    GlobalInitializer.getLogger().DebugLvl("PostProcessDownload" + ":" + nameof(PostProcessAsync), 1, (ulong)downloadReq.jobId, "DownloadId:[" + downloadReq.downloadId + "] -- Terminating post processing as job is cancelled ");
                                    throw;
                                }
                            }
                            finally
                            {
                                // Remove the items which are still in initial status to prevent it from being fetched if user invokes resume again
                                if (downloadItems?.Count > 0)
                                {
                                    // Items whose status UpdateStatus never changed, for example
                                    // because the batch failed before reaching them, are left out
                                    // of the bulk write and stay pending for FinalizePostProcess.
                                    downloadItems.RemoveAll(stat => stat.status == initialDownloadItemStatus);

                                    // Only items marked complete count as successes; items with
                                    // system-error status are written but not counted.
                                    successfulItemsCount += downloadItems.Count(i => i.status == EDMDownloadStatus.DM_DOWNLOAD_COMPLETE);

                                    download.UpdateDMDownloadSetBulk(downloadReq.downloadId, updateStatusTable, downloadItems);
                                }
                            }
                        }

                    }

                }
            }
            catch (OperationCanceledException)
            {
                // A cancelled job is not reported as an error in the response.
                GlobalInitializer.getLogger().DebugLvl("PostProcessDownload" + ":" + nameof(PostProcessAsync), 1, (ulong)downloadReq.jobId, $"Job is cancelled. Terminating the post processing");
            }
            catch (ContentIndexingException e)
            {
                GlobalInitializer.getLogger().logException("PostProcessDownload" + ":" + nameof(PostProcessAsync), e);
                AddError(response, 9537, e.Message);
            }
            catch (CustomException e)
            {
                GlobalInitializer.getLogger().logException("PostProcessDownload" + ":" + nameof(PostProcessAsync), e);
                // A CustomException keeps its own error code, unlike the fixed 9537 and 9536 used
                // for the other failures.
                AddError(response, e.ErrorCode, e.Message);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("PostProcessDownload" + ":" + nameof(PostProcessAsync), e);
                AddError(response, 9536, e.Message);
            }
            finally
            {
                // Cancel the job status Timer
                if (jobStatusTimer != null)
                {
                    // Stops further job-status checks, whatever way the run ended.
                    jobStatusTimer.Dispose();
                }

                // Adds 9536 when there was work but no item succeeded, even if an exception
                // already added an error.
                if (successfulItemsCount == 0 && this.pendingItemsToProcess > 0)
                {
                    PostProcessDownloadImpl.AddError(response, 9536, "Failed to generate PDF for all the downloaded items");
                }

                // Runs on every exit path, so rows left pending do not stay in that status.
                FinalizePostProcess();

                // The failed count is the initial pending count minus successes, so it includes
                // items never reached because of cancellation or an abort.
                GlobalInitializer.getLogger().DebugLvl("PostProcessDownload" + ":" + nameof(PostProcessAsync), 1, (ulong)downloadReq.jobId, $"DownloadId:[{downloadReq.downloadId}] -- Total Items: [{this.pendingItemsToProcess}]; Successful Items: [{successfulItemsCount}]; Failed Items: [{this.pendingItemsToProcess - successfulItemsCount}]");
            }

            return response;
        }

        /// <summary>
        /// Common logic required for finalizing the post processing of downloads
        /// </summary>
        protected void FinalizePostProcess()
        {
            try
            {
                GlobalInitializer.getLogger().DebugLvl(nameof(PostProcessDownloadImpl) + ":" + nameof(FinalizePostProcess), 5, (ulong)downloadReq.jobId, "DownloadId:[" + downloadReq.downloadId + "] Starting to mark post process pending items (if any ) as undefined");

                // Mark the items which are in pending or in initial state as undefined
                download.UpdateDownloadResultSetStatus(downloadReq.downloadId, (int)initialDownloadItemStatus, (int)EDMDownloadStatus.DM_DOWNLOAD_NOT_STARTED);

                GlobalInitializer.getLogger().DebugLvl(nameof(PostProcessDownloadImpl) + ":" + nameof(FinalizePostProcess), 5, (ulong)downloadReq.jobId, "DownloadId:[" + downloadReq.downloadId + "] Successfully marked post process pending items (if any ) as undefined ");
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, because this runs inside a finally block and must
                // not replace the outcome of the run.
                GlobalInitializer.getLogger().logException(nameof(PostProcessDownloadImpl) + ":" + nameof(FinalizePostProcess), ex);
            }
        }

        protected static void AddError(PostProcessDownloadResp resp, int errorCode, string errorMessage)
        {
            // This response holds a single error, so a later call overwrites an earlier one.
            resp.error = new Error
            {
                errLogMessage = errorMessage,
                errorCode = errorCode
            };
        }

        protected static void AddError(GenericResp resp, int errorCode, string errorMessage)
        {
            // Here errors accumulate: the list is created on first use and each call appends to
            // it.
            resp.errList = resp.errList ?? new List<Error>();
            resp.errList.Add(new Error() { errLogMessage = errorMessage, errorCode = errorCode });
        }

        #region Process Methods
        protected virtual void Initialize()
        {
            GlobalInitializer.getLogger().DebugLvl("PostProcessDownload" + ":" + nameof(Initialize), 5, (ulong)downloadReq.jobId, "DownloadId:[" + downloadReq.downloadId + "] Starting to mark undefined items as pending post processing ");

            // Mark all the items in undefined state as pending so that post processing can happen
            download.UpdateDownloadResultSetStatus(downloadReq.downloadId, (int)EDMDownloadStatus.DM_DOWNLOAD_NOT_STARTED, (int)initialDownloadItemStatus);

            pendingItemsToProcess = download.GetDownLoadItemsCount(downloadReq.downloadId, (int)initialDownloadItemStatus);

            if (pendingItemsToProcess > 0)
            {
                updateStatusTable = download.createDownloadSetTempTable();
            }

            // Settings are read on each call, with the field defaults 50 and the processor count
            // used as fallbacks.
            pageSize = dmConf.GetWebSearchServerRegistrySettingAsNumber("nNumPDFFilesPerBatch", 50);
            maxParallelPreviewReq = (int)dmConf.GetWebSearchServerRegistrySettingAsNumber("nMaxParallelPDFConversionReq", Environment.ProcessorCount);

            // Start the Job Status timer to check job status periodically
            this.jobStatusTimer = new Timer(
                (e) => { CheckJobStatus(downloadReq.jobId); },
                null,
                TimeSpan.Zero,
                TimeSpan.FromMinutes(jobStatusCheckIntervalInMin));
        }

        /// <summary>
        /// Converts all the downloaded items to a specific format by parallely processing them
        /// </summary>
        /// <param name="downloadItems">Information on the downloaded items to be converted</param>
        protected virtual void ConvertDownloadItems(List<dmDownload.DownloadSetUpdateInfo> downloadItems)
        {
            using (TimerLog log = new TimerLog(GlobalInitializer.getLogger(), "PostProcessDownload" + ":" + "ConvertBatchItems", 2, "Conversion to PDF", true))
            {

                // The job token stops new iterations once it is cancelled, and Parallel.ForEach
                // then throws OperationCanceledException.
                Parallel.ForEach(downloadItems, new ParallelOptions { MaxDegreeOfParallelism = maxParallelPreviewReq, CancellationToken = jobCancelToken.Token }, item =>
                {
                    if (dmclient.IsJournalOrEml(item.appId))
                    {
                        // For journal file type, the path is pointed to the individual email item and hence need to convert
                        // the path back to container file for doing the restore. Here we are handling for the post processing
                        item.filePath = ExchangeUtil.GetJournalMailPath(item.filePath, SiteMode.COMPLIANCESEARCH);
                    }

                    // The target path is derived before conversion so that an output left by an
                    // earlier attempt can be found and reused.
                    string newPath = GetOutputFile(item.filePath);

                    // When reuse is on and the output already exists, conversion is skipped and
                    // the existing file is reported as the result.
                    if (!this.ReuseFileIfExists || !CVFile.Exists(newPath))
                    {
                        if (CVFile.Exists(item.filePath))
                        {
                            PreviewRequest previewRequest = CreatePreviewRequest(item.documentId, item.filePath, dmclient.IsJournalOrEml(item.appId));

                            newPath = ConvertItem(previewRequest);

                        }
                        else
                        {
                            // A missing input leaves newPath as the derived output path;
                            // UpdateStatus then marks the item failed unless that file already
                            // exists.
                            GlobalInitializer.getLogger().DebugLvl("PostProcessDownload" + ":" + "ConvertBatchItems", 1, "Input file [" + item.filePath + "] does not exists. Cannot convert to PDF ");
                        }
                    }

                    // Each iteration changes only its own item, and the batch loop writes those
                    // changes to the database afterwards.
                    UpdateStatus(newPath, item);

                });

            }
        }

        protected virtual PreviewRequest CreatePreviewRequest(string documentId, string inputFile, bool journal)
        {
            // Output goes to the input file's own directory, and the subclass's operation type
            // selects the conversion.
            return new PreviewRequest()
            {
                documentId = documentId,
                RestoredItemPath = inputFile,
                OutputDir = pathImpl.GetDirectoryName(inputFile),
                OnDemandProcessAttachments = true,
                IsImageToBeReplaced = true,
                ExtractionMode = GetPreviewServiceOperationType(),
                IsJournal = journal
            };
        }

        protected virtual string ConvertItem(PreviewRequest previewReq)
        {
            string previewAnalysisOutputFilePath = null;

            GlobalInitializer.getLogger().DebugLvl("PostProcessDownload" + ":" + nameof(ConvertItem), 4, (ulong)downloadReq.jobId, "DownloadId: [" + downloadReq.downloadId + "] -- Converting file ["+previewReq.RestoredItemPath+"] to PDF : documentId: [" +previewReq.documentId+"].");

            PreviewResponse response = SearchUtils.invokePreviewServiceViaDoAnalysis(previewReq);

            if (response.Success)
            {
                // The output path is read from the name-value property the subclass names, matched
                // case-insensitively; only the first value is used.
                var outFile = response?.CustomProperties?.nameValues?.Find(nv => string.Equals(nv.name, this.PreviewResponseOPFileConst, StringComparison.InvariantCultureIgnoreCase));
                if (outFile?.values?.Count > 0)
                {
                    previewAnalysisOutputFilePath = outFile.values[0];
                }
            }
            //Failed to Convert to PDF
            else
            {
                GlobalInitializer.getLogger().DebugLvl("PostProcessDownload" + ":" + nameof(ConvertItem), 1, (ulong)downloadReq.jobId, $"DownloadId: [{downloadReq.downloadId}] -- Failed to convert to PDF for file [{previewReq.RestoredItemPath}], Error: [{response.ErrNo}]");
            }

            // Null when conversion failed or the response named no output file.
            return previewAnalysisOutputFilePath;
        }

        protected virtual void UpdateStatus(string newPath, dmDownload.DownloadSetUpdateInfo itemStatus)
        {
            // Success requires both a non-empty path and an existing file, so a path returned for
            // a file that was never written still counts as a failure.
            if (!string.IsNullOrEmpty(newPath) && CVFile.Exists(newPath))
            {
                itemStatus.newPath = newPath;
                itemStatus.status = EDMDownloadStatus.DM_DOWNLOAD_COMPLETE;

                GlobalInitializer.getLogger().DebugLvl("PostProcessDownload" + ":" + nameof(UpdateStatus), 5, (ulong)downloadReq.jobId, "DownloadId: [" + downloadReq.downloadId + "] -- Successfully generated PDF [" + newPath + "] . Updating DB status to success");
                return;
            }

            // This is treated as soft failure - so we are continuing to process other items without stopping
            itemStatus.newPath = null;
            // A failed item is written with system-error status, which takes it out of the pending
            // status and out of later batch fetches.
            itemStatus.status = EDMDownloadStatus.DM_POWERRESTORE_SYSTEMERROR;
            GlobalInitializer.getLogger().DebugLvl("PostProcessDownload" + ":" + nameof(UpdateStatus), 1, (ulong)downloadReq.jobId, "DownloadId: [" + downloadReq.downloadId + "] -- Failed to generate PDF for [" + itemStatus.filePath + "]. NewPath: [" + newPath + "]. Updating DB status to failure");
        }


        /// <summary>
        /// Checks the status of the job and if it has been suspended or killed stops further processing by cancelling the 
        /// post processing
        /// </summary>
        /// <param name="state"></param>
        protected void CheckJobStatus(object state)
        {
            bool? status = JobStatus.IsJobSuspendedOrKilled(Convert.ToInt64(state));

            // A null result, where the state is unknown, does not cancel the run; only an explicit
            // true does.
            if (status.HasValue && status.Value)
            {
                // Cancels both the batch loop and any Parallel.ForEach in progress through the
                // shared token.
                this.jobCancelToken.Cancel();
            }
        }

        protected virtual string GetOutputFile(string orgFile)
        {
            string directory = pathImpl.GetDirectoryName(orgFile);

            string seedFileName = pathImpl.GetFileName(orgFile);

            int index = seedFileName.LastIndexOf('.');
            // Only a dot after the first character is treated as an extension separator:
            // "C:\\dl\\a.b.msg" gives "C:\\dl\\a.b.pdf", while ".hidden" keeps its whole name and
            // becomes ".hidden.pdf".
            if (index > 0)
            {
                seedFileName = seedFileName.Substring(0, index);
            }

            return pathImpl.CombinePath(directory, seedFileName + this.FileExtension);
        }

        /// <summary>
        /// Allows the derived class to tell the parent what file extension to expect
        /// </summary>
        protected virtual string FileExtension
        {
            get
            {
                // GetOutputFile appends this extension when it names the converted file.
                return ".pdf";
            }
        }

        /// <summary>
        /// Asks the derived class if the files should be re-used from previous attempt or though it always converts
        /// </summary>
        protected virtual bool ReuseFileIfExists
        {
            get
            {
                // With true, an output file from a previous run is reused instead of converting
                // the item again.
                return true;
            }
        }
        #endregion

        /// <summary>
        /// Tells the preview service which conversion to perform for every item.
        /// </summary>
        protected abstract CEOperationType GetPreviewServiceOperationType();

        /// <summary>
        /// Name of the response property that carries the converted file's path, read by
        /// ConvertItem.
        /// </summary>
        protected abstract string PreviewResponseOPFileConst { get; }
    }
}
