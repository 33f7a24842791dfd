/*
 * Runs one search-and-update job in the background: the request is checked, the index server URLs
 * are grouped by their path from "/solr" onward, and every URL in a group is then updated batch by
 * batch with a cursor. process runs the groups in parallel, and searchAndupdate runs up to 8 URLs
 * of a group at once. Every worker adds to the shared totals with Interlocked and writes to the
 * concurrent error, exception and summary collections. getStatus can read these at any time, so
 * counts are partial while the state is IN_PROGRESS. process relies on EnsureValidRequest having
 * accepted the request, because it slices each URL at "/solr".
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using DM2WebLib;
using DM2ContentIndexingMsg;
using XmlManagedMsg;
using Pelvevel.InfoRetrieval;


namespace com.pelvevel.biz.search
{
    public class AsyncSearchAndUpdateTaskProcessor : IAsyncTaskProcessor
    {

        /// <summary>
        /// A single token source serves both parallel loops and every batch check. finish cancels
        /// it, so work stops between batches, not in the middle of a request.
        /// </summary>
        CancellationTokenSource cancelTokeSource = new CancellationTokenSource();

        /// <summary>
        /// If this holds any entry, process sets FAILED instead of COMPLETED and getStatus reports
        /// ERROR_IN_PROCESSING.
        /// </summary>
        ConcurrentBag<string> errors = new ConcurrentBag<string>();

        ConcurrentQueue<Exception> exceptions = new ConcurrentQueue<Exception>();

        /// <summary>
        /// One entry per URL that reached its try block, failed ones included, because the entry is
        /// added in the finally block.
        /// </summary>
        ConcurrentBag<string> completedStats = new ConcurrentBag<string>();

        /// <summary>
        /// Starts as SUBMITTED, becomes IN_PROGRESS when process begins, and ends as FAILED or
        /// COMPLETED.
        /// </summary>
        AsyncTaskState state = AsyncTaskState.SUBMITTED;

        /// <summary>
        /// Rows updated across all URLs, summed with Interlocked.Add by the parallel workers.
        /// </summary>
        long totalUpdated;

        /// <summary>
        /// The totalHits of the first response from each URL, summed across URLs.
        /// </summary>
        long totalFound;

        /// <summary>
        /// Throws a CustomException with ERROR_INVALID_REQ at the first check that fails, so the
        /// caller learns only one problem per call.
        /// </summary>
        public void EnsureValidRequest(AsyncTaskReq req)
        {
            if(req.searchAndUpdateReq == null)
            {
                throw new CustomException(AsyncTaskErrorCodes.ERROR_INVALID_REQ, "searchAndUpdateReq is not set");
            }

            if(req.searchAndUpdateReq.ciServers == null || req.searchAndUpdateReq.ciServers.Count == 0)
            {
                throw new CustomException(AsyncTaskErrorCodes.ERROR_INVALID_REQ, "searchAndUpdateReq ciservers is not set");
            }

            if(req.searchAndUpdateReq.updateFields == null || req.searchAndUpdateReq.updateFields.updateTagIds == null || req.searchAndUpdateReq.updateFields.updateTagIds.tagIds == null || req.searchAndUpdateReq.updateFields.updateTagIds.tagIds.Count == 0)
            {
                throw new CustomException(AsyncTaskErrorCodes.ERROR_INVALID_REQ, "searchAndUpdateReq updateFields/updateTagIds is not set");
            }

            if(string.IsNullOrEmpty(req.searchAndUpdateReq.searchParams))
            {
                throw new CustomException(AsyncTaskErrorCodes.ERROR_INVALID_REQ, "searchAndUpdateReq searchParams is not set");
            }

            foreach (CIServer ciserver in req.searchAndUpdateReq.ciServers)
            {
                if(string.IsNullOrEmpty(ciserver.cIServerURL))
                {
                    throw new CustomException(AsyncTaskErrorCodes.ERROR_INVALID_REQ, "searchAndUpdateReq ciserver url not set");
                }

                if(ciserver.cIServerURL.LastIndexOf("/solr") < 0)
                {
                    throw new CustomException(AsyncTaskErrorCodes.ERROR_INVALID_REQ, "searchAndUpdateReq incorrect ciserver url " + ciserver.cIServerURL);
                }
            }
        }

        /// <summary>
        /// For each URL, this opens its own query layer, sends a first update with the starting
        /// cursor "*" and 2000 rows, and then repeats with the returned cursor while fewer rows
        /// have been updated than were found. For example, with 4500 hits and batches that update
        /// 2000, 2000 and 500 rows, the loop ends after the third call at 4500.
        /// </summary>
        void searchAndupdate(string taskId, List<string> ciServerUrls, string searchParam, SearchAndUpdateFields updateFields)
        {
            string func = "AsyncSearchAndUpdateTaskProcessor:searchAndupdate";
            int batchSize = 2000;
            ParallelOptions po = new ParallelOptions();
            po.MaxDegreeOfParallelism = 8;
            po.CancellationToken = cancelTokeSource.Token;
            Parallel.ForEach(ciServerUrls, po, (ciserverUrl) =>
            {
                IndexAsyncTaskLogger.Logger.DebugLvl(func, 2, "Processing task {0} url{1}", new object[] { taskId, ciserverUrl });
                po.CancellationToken.ThrowIfCancellationRequested();
                long numUpdated = 0;
                long numFound = 0;
                // This call sits outside the try block, so a failure here leaves the loop body and
                // reaches process's catch instead of this URL's error handling.
                IQueryLayer qlayer = QueryLayerFactory.GetQueryLayer(SearchProvider.EDGE, QueryLayerType.QUERY_LAYER_4, false, false);
                try
                {
                    po.CancellationToken.ThrowIfCancellationRequested();
                    HostInfo info = new HostInfo();
                    info.URL = ciserverUrl;
                    var hosts = new List<HostInfo> { info };
                    // Each query layer is initialized with only this one host, so the batches for
                    // each URL go to that server alone.
                    qlayer.Initialize(hosts);

                    string updateXml = XMLEncoder.encode(updateFields);
                    string cursorMarker = "*";
                    Dictionary<string, string> parameterKVPairs = new Dictionary<string, string>
                        {
                            {Pelvevel.InfoRetrieval.Constants.EdgeExtendedParams.ROWS.ToString(), batchSize.ToString()},
                            {Pelvevel.InfoRetrieval.Constants.EdgeExtendedParams.CURSOR_MARK.ToString(), cursorMarker},
                            {Pelvevel.InfoRetrieval.Constants.EdgeExtendedParams.SEARCH_PARAMS.ToString(), searchParam}
                        };
                    CVSearchResp resp = qlayer.UpdateDocuments(updateXml, parameterKVPairs);
                    // numFound comes only from the first response. Later hit counts are ignored
                    // even if the matching set changes.
                    numFound = resp.proccessingInfo.totalHits;
                    Interlocked.Add(ref totalFound, resp.proccessingInfo.totalHits);
                    numUpdated = numUpdated + resp.proccessingInfo.updatedRows;
                    cursorMarker = resp.proccessingInfo.nextCursorMark;

                    IndexAsyncTaskLogger.Logger.DebugLvl(func, 10, "task {0} updated {1} hits {2} cursormark {3} url {4}", new object[] { taskId, numUpdated, numFound, cursorMarker, ciserverUrl });
                    Interlocked.Add(ref totalUpdated, resp.proccessingInfo.updatedRows);
                    while (numUpdated < numFound)
                    {
                        po.CancellationToken.ThrowIfCancellationRequested();
                        parameterKVPairs[Pelvevel.InfoRetrieval.Constants.EdgeExtendedParams.CURSOR_MARK.ToString()] = cursorMarker;
                        CVSearchResp resp1 = qlayer.UpdateDocuments(updateXml, parameterKVPairs);
                        // The loop ends early if a batch updates nothing or returns the same
                        // cursor, so it cannot spin forever when the updated count never reaches
                        // numFound.
                        if (resp1.proccessingInfo.updatedRows <= 0 || cursorMarker == resp1.proccessingInfo.nextCursorMark)
                        {
                            break;
                        }

                        numUpdated = numUpdated + resp1.proccessingInfo.updatedRows;
                        cursorMarker = resp1.proccessingInfo.nextCursorMark;

                        Interlocked.Add(ref totalUpdated, resp1.proccessingInfo.updatedRows);
                        IndexAsyncTaskLogger.Logger.DebugLvl(func, 10, "task {0} updated {1} hits {2} cursormark {3} url {4}", new object[] { taskId, numUpdated, numFound, cursorMarker, ciserverUrl });

                    }
                }
                catch(Exception ex)
                {
                    // A failure, including a cancellation raised inside the try block, is logged,
                    // queued and turned into an error line with the partial counts. Because it is
                    // caught here, the other URLs keep running.
                    IndexAsyncTaskLogger.Logger.logException(func, ex);
                    exceptions.Enqueue(ex);
                    errors.Add(string.Format("Failed to update documents for {0} hits {1} updated {2}", ciserverUrl, numFound, numUpdated));
                }
                finally
                {
                    completedStats.Add(string.Format("Updated documents for {0} hits {1} updated {2}", ciserverUrl, numFound, numUpdated));
                    // After at least one row was updated, this sends an empty InsertDocuments call
                    // with COMMIT set to false. URLs that updated nothing skip the call.
                    if (numUpdated > 0)
                    {
                        Dictionary<string, string> closeParams = new Dictionary<string, string>
                        {
                            {Pelvevel.InfoRetrieval.Constants.EdgeExtendedParams.COMMIT.ToString(), false.ToString()}
                        };
                        qlayer.InsertDocuments(string.Empty, closeParams);
                    }
                    IndexAsyncTaskLogger.Logger.DebugLvl(func, 2, "End processing task {0} updated {1} hits {2} url {3}", new object[] { taskId, numUpdated, numFound, ciserverUrl});
                }

            });
        }
        public void process(AsyncTaskReq req)
        {
            string func = "AsyncSearchAndUpdateTaskProcessor:process";
            state = AsyncTaskState.IN_PROGRESS;
            try
            {
                IndexAsyncTaskLogger.Logger.DebugLvl(func, 1, "Processing task {0}", new object[] { req.taskId });
                SearchAndUpdateReq searchAndUpdateReq = req.searchAndUpdateReq;
                Dictionary<string, List<string>> indexServerUrls = new Dictionary<string, List<string>>();
                foreach (CIServer ciserver in searchAndUpdateReq.ciServers)
                {
                    string url = ciserver.cIServerURL.Substring(ciserver.cIServerURL.LastIndexOf("/solr"));
                    List<string> urls = null;
                    if(indexServerUrls.TryGetValue(url, out urls) == false)
                    {
                        urls = indexServerUrls[url] = new List<string>();
                    }
                    urls.Add(ciserver.cIServerURL);
                }

                ParallelOptions po = new ParallelOptions();
                po.CancellationToken = cancelTokeSource.Token;
                // No MaxDegreeOfParallelism is set here, so the groups run with the default
                // parallelism, and each group adds up to 8 URL workers of its own.
                Parallel.ForEach(indexServerUrls, po, (kvp) =>
                {
                    po.CancellationToken.ThrowIfCancellationRequested();
                    List<string> ciServerUrls = kvp.Value;
                    searchAndupdate(req.taskId, ciServerUrls, searchAndUpdateReq.searchParams, searchAndUpdateReq.updateFields);
                });

                
            }
            catch (Exception ex)
            {
                // This catches whatever escapes the parallel loops, such as a cancellation before
                // a group or URL starts, or a query layer creation failure.
                IndexAsyncTaskLogger.Logger.logException(func, ex);
                exceptions.Enqueue(ex);
                errors.Add("Error in processing searchAndUpdateReq " + req.taskId);
            }
            finally
            {
                // Any single URL failure recorded in errors marks the whole task FAILED, even if
                // the other URLs succeeded.
                if (errors.IsEmpty == false)
                {
                    this.state = AsyncTaskState.FAILED;
                }
                else
                {
                    this.state = AsyncTaskState.COMPLETED;
                }
                IndexAsyncTaskLogger.Logger.DebugLvl(func, 1, "Finished processing task {0} state {1} numUpdated {2} numFound {3}", new object[] { req.taskId, this.state, this.totalUpdated, this.totalFound });
            }
        }

        /// <summary>
        /// Builds a fresh snapshot on each call and can be called while process is still running.
        /// </summary>
        public AsyncTaskResp getStatus()
        {
            AsyncTaskResp resp = new AsyncTaskResp();
            resp.state = state;
            if (errors.IsEmpty == false)
            {
                resp.errorCode = AsyncTaskErrorCodes.ERROR_IN_PROCESSING;
                resp.error = "Error in processing searchAndUpdateReq";
            }

            SearchAndUpdateResp statsResp = new SearchAndUpdateResp();
            statsResp.numFound = totalFound;
            statsResp.numUpdated = totalUpdated;
            // ToList copies the bags, so the caller gets lists it can hold on to. Their order does
            // not follow the order in which entries were added.
            statsResp.errors = errors.ToList();
            statsResp.summary = completedStats.ToList();
            resp.searchAndUpdateResp = statsResp;
            return resp;
        }
        /// <summary>
        /// Requests cancellation and returns at once without waiting for the workers, so the
        /// returned state may still be IN_PROGRESS.
        /// </summary>
        public AsyncTaskResp finish()
        {
            cancelTokeSource.Cancel();
            return getStatus();
        }
    }
}
