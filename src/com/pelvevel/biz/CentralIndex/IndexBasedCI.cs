/*
 * Drives index-based content indexing for one request by creating a ContentIndexingBase for the
 * subclient, initializing it, and waiting on its producer and consumer tasks before committing.
 * IndexContent loops, fetching batches through FindItemsForCI and starting tasks for each result
 * item, until a batch is short, empty or fatally failed. IndexContentFromFile instead queues the
 * request's own items into the blocking collection returned by GetTaskDelegates, closes it, waits
 * and commits once. Both fill an IndexBasedCIResp: 3022 for argument errors, 3001 for other
 * errors, or the code carried by a ContentIndexingException. Each call replaces the ciObject
 * field, whose SuccessItemCount gives the success and failed counts.
 */
using DM2ContentIndexingMsg;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Tuple = System.Tuple;

// Used for process Index based CI requests and responses

namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    public class IndexBasedCI
    {
        /// <summary>
        /// Set by each call and read in the finally blocks; it stays null if creation fails, and
        /// the counts then fall back to 0.
        /// </summary>
        ContentIndexingBase ciObject;
        string roleName;
        public int numberOfPipelines = 1;

        /// <summary>
        ///  For Content Indexing
        /// </summary>
        public IndexBasedCI(string roleName)
        {
            this.roleName = roleName;
        }

        /// <summary>
        /// Content indexes data(metadata/filecontent etc) and returns response
        /// Interface for command line which runs continously in loop untill all data is content indexed
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public AppMsg.IndexBasedCIResp IndexContent(AppMsg.CVCentralIndexItemReq req)
        {
            // The error object exists from the start, so the catch and finally blocks can write to
            // it directly; an errorCode of 0 means success.
            AppMsg.IndexBasedCIResp response = new AppMsg.IndexBasedCIResp() { error = new AppMsg.GenericResp() };
            const string function = "IndexBasedCI:IndexContent";
            Stopwatch sw = Stopwatch.StartNew();
            DM2ContentIndexingMsg.CVSearchResp searchResp = null;
            int batchId = 0;

            try
            {
                // A missing appId or a subclient id of 0 throws an ArgumentException, which the
                // outer catch turns into error code 3022.
                if (req.appId == null || req.appId.subclientId == 0)
                {
                    throw new ArgumentException("Subclient ID is missing");
                }

                // Create chooses the implementation for the subclient; Initialize runs before the
                // configuration is assigned.
                ciObject = ContentIndexingBase.Create(req.appId.subclientId);
                ciObject.Initialize(req);
                ciObject.configuration = new CIConfiguration();

                bool continueLoopAfterProcess = true;
                // The batch id is read once and used only in log text.
                batchId = ciObject.CurrentBatchId;

                while (continueLoopAfterProcess)
                {
                    try
                    {
                        // Checked before every fetch, so a fatal error in an earlier batch stops
                        // the loop without another query.
                        if (ciObject.FatalErrorOccured)
                        {
                            IndexLogger.Logger.DebugLvl(function, 1, req.jobId, "Fatal error occured, skipping remaining items.");
                            break;
                        }

                        searchResp = ciObject.FindItemsForCI();

                        // A null or empty result ends the loop through the else branch.
                        if (searchResp?.searchResult != null && searchResp?.searchResult.resultItem != null && searchResp.searchResult.resultItem.Count > 0)
                        {
                            IndexLogger.Logger.DebugLvl(function, 2, req.jobId,
                                "Number of files to be content indexed : {0} for batch:{1}", searchResp.proccessingInfo.totalHits, batchId);

                            // No more item to be fetched
                            if(searchResp.searchResult.resultItem.Count < ciObject.QueryBatchSize)
                            {
                                continueLoopAfterProcess = false;
                            }

                            // list of tasks for different pipe lines
                            List<Task> taskList = new List<Task>();
                            // Tasks are started per result item and gathered into one list, so
                            // WaitAll covers every item in the batch.
                            foreach (GResultItem result in searchResp.searchResult.resultItem)
                            {
                                if (ciObject.FatalErrorOccured)
                                {
                                    IndexLogger.Logger.DebugLvl(function, 1, req.jobId, $"Fatal error occured, skipping remaining items for batch:{batchId}");
                                    break;
                                }

                                // each item is being processed seperately. This will return queue RequestPathWaitingForSafeRes which gets consumed by task Producer2 
                                Tuple<List<Task>, BlockingCollection<SearchTextReq>> previewTaskTuple = ciObject.GetTaskDelegates(result);
                                taskList.AddRange(previewTaskTuple.Item1);
                            }

                            // all pipelines need to complete their tasks
                            Task.WaitAll(taskList.ToArray());
                            // Commit runs only after every task in the batch has finished; if
                            // WaitAll throws, this batch is not committed, but
                            // continueLoopAfterProcess is unchanged, so the loop continues.
                            ciObject.Commit();
                        }
                        else
                        {
                            continueLoopAfterProcess = false;
                            IndexLogger.Logger.DebugLvl(function, 5, req.jobId, $"No new files to be content indexed.");
                        }
                    }
                    catch (AggregateException ae)
                    {
                        // A ContentIndexingException sets its own error code, any other exception 3001;
                        // every inner exception is marked handled and the loop goes on.
                        ae.Flatten().Handle(x =>
                        {
                            // The last ContentIndexingException seen sets the code, while any
                            // other exception sets 3001 only if no code is set yet.
                            if (x is search.ContentIndexingException)
                            {
                                response.error.errorMessage = x.Message;
                                response.error.errorCode = (x as search.ContentIndexingException).errorCode;
                            }
                            else if (response.error.errorCode == 0)
                            {
                                response.error.errorMessage = x.Message;
                                response.error.errorCode = 3001;
                            }

                            // The whole aggregate is logged once for each inner exception.
                            IndexLogger.Logger.logException(function, ae);
                            return true;
                        });
                    }
                    catch (Exception ex)// Catching the exception from the Task(Producer and consumer)
                    {
                        // Any other exception records 3001 and ends the loop.
                        response.error.errorMessage = ex.Message;
                        response.error.errorCode = 3001;
                        IndexLogger.Logger.DebugLvl(function, 1, req.jobId, "Failed to run content index, error :{0}", ex);
                        continueLoopAfterProcess = false;
                    }
                }
            }
            catch (ArgumentException ex)
            {
                // Argument errors raised before the loop are reported with code 3022.
                IndexLogger.Logger.Error(function, ex.Message);
                response.error.errorMessage = ex.Message;
                response.error.errorCode = 3022;
                IndexLogger.Logger.logException(function, ex);
            }
            catch (Exception ex)
            {
                response.error.errorMessage = ex.Message;
                response.error.errorCode = 3001;
                IndexLogger.Logger.logException(function, ex);
            }
            finally
            {
                // A null indexItems makes the lifted subtraction null, so the failed count becomes
                // 0; with 10 items and 7 successes it is 3.
                response.ciFailedItems = req?.indexItems?.Count - (ciObject?.SuccessItemCount ?? 0) ?? 0;
                response.ciSuccessItems = ciObject?.SuccessItemCount ?? 0;

                IndexLogger.Logger.DebugLvl(function, 3, req.jobId,
                    "Successful [{0}] and Failed [{1}] counts for batch:{2}", response.ciSuccessItems, response.ciFailedItems, batchId);

                sw.Stop();

                if (response.error.errorCode == 0)
                {
                    // Integer division truncates, so 10,999 ms counts as 10 s and is logged at
                    // level 2; only 11 s or more is logged at level 1.
                    long timeElaspedInSec = sw.ElapsedMilliseconds / 1000;
                    int numberOfItems = 0;
                    // The count comes only from the last batch fetched, not from all batches.
                    if (searchResp != null && searchResp.searchResult != null && searchResp.searchResult.resultItem != null)
                    {
                        numberOfItems = searchResp.searchResult.resultItem.Count;
                    }
                    // for debugging slowness 
                    int debugLevel = timeElaspedInSec > 10 ? 1 : 2;
                    IndexLogger.Logger.DebugLvl(function, debugLevel, req.jobId, $"Total time taken :{timeElaspedInSec} Seconds, item count [{numberOfItems}] for the batch:{batchId}");
                }
            }

            return response;
        }

        /// <summary>
        /// For other than backup & restore based Content Indexing. The data to be indexed is read from the request (req.xmlfile)
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public AppMsg.IndexBasedCIResp IndexContentFromFile(AppMsg.CVCentralIndexItemReq req, CIConfiguration config = null)
        {
            // As in IndexContent, an errorCode of 0 at the end means success.
            AppMsg.IndexBasedCIResp response = new AppMsg.IndexBasedCIResp() {error = new AppMsg.GenericResp()};
            const string function = "IndexBasedCI:IndexContentFromFile";
            Stopwatch stopwatch = Stopwatch.StartNew();
            int batchId = 0;

            try
            {
                // Unlike IndexContent, a null request is also caught here and becomes an
                // ArgumentException with code 3022.
                if (req == null || req.appId == null || req.appId.subclientId == 0)
                {
                    throw new ArgumentException("Subclient ID is missing");
                }

                if (req.indexItems != null)
                {
                    IndexLogger.Logger.DebugLvl(function, 2, req.jobId, $"Indexing items [{req.indexItems.Count}]");
                }
                else
                {
                    IndexLogger.Logger.DebugLvl(function, 2, req.jobId, "Called without any items, commit will be done if nocommit=false.");
                }

                try
                {
                    int entityExtractionPolicyId = req.entityExtractionPolicyId;
                    int dcPlanId = 0;

                    // A DC plan is looked up only for ESEARCH_INDEXING; for other operations it
                    // stays 0, and no plan policy is fetched.
                    if (req.opType == AppMsg.IndexOperationType.ESEARCH_INDEXING)
                    {
                        dcPlanId = common.DataSourceImpl.GetDCPlanId(req.appId.subclientId);
                    }

                    ciObject = ContentIndexingBase.Create(req.appId.subclientId, req.opType);
                    //call DM2WebDB.dmCloud::GetDataDataClassificationPlanEntityExtractionPolicy to get DataClassificationPlanEntityExtractionPolicy
                    if (entityExtractionPolicyId == 0 && dcPlanId > 0)
                    {
                        // The plan's extraction policy is used only when the request carries none
                        // and a plan exists.
                        entityExtractionPolicyId = new DM2WebDB.dmCloud().GetDataDataClassificationPlanEntityExtractionPolicy(dcPlanId);
                    }
                    // These are assigned before Initialize, so they are already set while it runs.
                    ciObject.DCPlanId = dcPlanId;
                    ciObject.EntityExtractionPolicyId = entityExtractionPolicyId;
                    ciObject.Initialize(req);
                    batchId = ciObject.CurrentBatchId;

                    // Uses the caller's configuration when one is given, and a new default one
                    // otherwise.
                    ciObject.configuration = config != null ? config : new CIConfiguration();

                    // CA field filtering is on exactly when an extraction policy id is positive.
                    ciObject.FilterCAFields = entityExtractionPolicyId > 0 ? true : false;
                    ciObject.PushMetaDataOnly = common.DataSourceImpl.GetPushMetaDataOnlyForSubClient(req.appId.subclientId);

                    IndexLogger.Logger.DebugLvl(function, 3, req.jobId, "entityExtractionPolicyId [{0}] dcPlanId [{1}] ", entityExtractionPolicyId , dcPlanId);

                    // Without an input this returns the started pipeline tasks and the queue they
                    // consume; items added below are processed as they arrive.
                    Tuple<List<Task>, BlockingCollection<SearchTextReq>> delegatesAndCollections = ciObject.GetTaskDelegates();
                    List<Task> delegates = delegatesAndCollections.Item1;
                    BlockingCollection<SearchTextReq> requestPathWaitingForSafeRes = delegatesAndCollections.Item2;

                    if(req.indexItems != null)
                    {
                        foreach (AppMsg.CVCentralIndexItem item in req.indexItems)
                        {
                            // After a fatal error, the remaining items are not queued.
                            if (ciObject.FatalErrorOccured)
                            {
                                break;
                            }

                            // An item needs a GUID plus at least one of a path, indexingFlag 0 or
                            // the file datatype. An item with a GUID but no path, indexingFlag 2
                            // and a non-file datatype is skipped.
                            if ((!string.IsNullOrWhiteSpace(item.itemPath) 
                                    || item.indexingFlag == 0 
                                    || item.datatype == (int)CEEntityDescriptorAttributes.CECE_File)
                                && !string.IsNullOrWhiteSpace(item.guid))
                            {
                                // VersionGuid falls back to oldPath when it is null, and an item
                                // counts as journal when cvflags is exactly "5" or "7".
                                requestPathWaitingForSafeRes.Add(
                                    new SearchTextReq
                                    {
                                        ItemPath = item.itemPath,
                                        ItemGuid = item.guid,
                                        VersionGuid = item.versionGuid == null ? item.oldPath : item.versionGuid,
                                        CustomProperties = item.customProperties,
                                        ExtractionType = (CEOperationType)item.indexingFlag,
                                        SpecialFlags = item.specialFlags,
                                        IdxItemXML = item.idxItemXML,
                                        IsJournal = (string.Compare(item.cvflags, "5") == 0 || string.Compare(item.cvflags, "7") == 0),
                                    });
                            }
                            else
                            {
                                IndexLogger.Logger.DebugLvl(function, 1, req.jobId, "Skipping invalid entry.File guid[{0}]/ file name[{1}] is empty for batch:{2}", item.guid, item.itemPath, batchId);
                            }
                        }
                    }

                    // Need to call it after adding items to blocking collection
                    requestPathWaitingForSafeRes.CompleteAdding();
                    // Waiting happens only after CompleteAdding, so the consumers can see the end
                    // of the queue; Commit then runs once for the whole request.
                    Task.WaitAll(delegates.ToArray());
                    ciObject.Commit();
                }
                catch (AggregateException ae)
                {
                    // Uses the same error handling as IndexContent, but here the request ends
                    // after it, because there is no loop.
                    ae.Flatten().Handle(x =>
                    {
                        if (x is search.ContentIndexingException)
                        {
                            response.error.errorMessage = x.Message;
                            response.error.errorCode = (x as search.ContentIndexingException).errorCode;
                        }
                        else if (response.error.errorCode == 0)
                        {
                            response.error.errorMessage = x.Message;
                            response.error.errorCode = 3001;
                        }

                        IndexLogger.Logger.logException(function, ae);
                        return true;
                    });
                }
                catch (Exception ex)// Catching the exception from the Task(Producer and consumer)
                {
                    response.error.errorMessage = ex.Message;
                    response.error.errorCode = 3001;
                    IndexLogger.Logger.DebugLvl(function, 1, req.jobId, "Failed to run content index, error :{0} for batch:{1}", ex, batchId);
                }
            }
            catch (ArgumentException ex)
            {
                IndexLogger.Logger.Error(function, ex.Message);
                response.error.errorMessage = ex.Message;
                response.error.errorCode = 3022;
                IndexLogger.Logger.logException(function, ex);
            }
            catch (Exception ex)
            {
                response.error.errorMessage = ex.Message;
                response.error.errorCode = 3001;
                IndexLogger.Logger.logException(function, ex);
            }
            finally
            {
                // Skipped entries and items that never ran count as failed, because the failed
                // count is the request's item count minus the successes.
                response.ciFailedItems = req?.indexItems?.Count - (ciObject?.SuccessItemCount ?? 0) ?? 0;
                response.ciSuccessItems = ciObject?.SuccessItemCount ?? 0;

                // req can be null on the ArgumentException path, so the job id falls back to 0;
                // the req.jobId use below is reached only with error code 0, which a null request
                // cannot give.
                IndexLogger.Logger.DebugLvl(function, 3, req?.jobId ?? 0,
                    "Successful [{0}] and Failed [{1}] counts for batch:{2}", response.ciSuccessItems, response.ciFailedItems, batchId);

                stopwatch.Stop();

                if (response.error.errorCode == 0)
                {
                    long timeElaspedInSec = stopwatch.ElapsedMilliseconds / 1000;
                    int numberOfItems = 0;
                    if (req != null && req.indexItems != null)
                    {
                        // Counts every item in the request, including entries skipped as invalid.
                        numberOfItems = req.indexItems.Count;
                    }
                    // for debugging slowness 
                    int debugLevel = timeElaspedInSec > 10 ? 1 : 2;
                    IndexLogger.Logger.DebugLvl(function, debugLevel, req.jobId, $"Total time taken {timeElaspedInSec} Seconds, item count [{numberOfItems}] for the batch:{batchId}");
                }
            }

            return response;
        }

    }
}
