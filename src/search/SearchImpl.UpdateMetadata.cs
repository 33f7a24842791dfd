/*
 * Updates a subclient's central index entries and runs search-and-update jobs through an
 * asynchronous task handler. UpdateMetadata fills in default indexing options and picks the index
 * server, either by recovery point or from the request. It hands the request to a
 * CentralIndexSearchCriteria and turns failures into a GenericResp error code instead of throwing.
 * MoveOrRenameItems sorts the request's items into file and directory batches and sends each batch
 * to UpdatePath on one criteria object. DoSearchAndUpdate begins a task, polls its status until it
 * leaves the queued and in-progress states, and ends the task once it has begun.
 */
using System;
using static Pelvevel.InfoRetrieval.Constants;
using DM2ContentIndexingMsg;
using DM2ContentIndexingService.SolrServiceHandler.SearchCriteria;
using DM2ContentIndexingService.SolrServiceHandler.Utils;
using DM2WebLib;
using static com.pelvevel.biz.common.utils;
using System.Collections.Generic;
using AppMsg;
using GenericResp = AppMsg.GenericResp;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.search.enums;
using com.pelvevel.biz.search.singleindexquery;
using Pelvevel.InfoRetrieval;
using ContentStoreCVMsgUtils;
using CVRecall.Clients.RecallServiceClient;
using CVRecall.Messaging.RecallServiceCore.Constants;
using DM2WebDB;
using Galaxy.Diagnostics;
using System.Threading;
using CvDAI.SearchExecution;
using CvDAI.SearchExecution.Queries.Request;
using SearchParameters = DM2ContentIndexingMsg.SearchParameters;
using UserInfo = DM2ContentIndexingMsg.UserInfo;
using SearchAndUpdateReq = DM2ContentIndexingMsg.SearchAndUpdateReq;
using ContentIndexingDataAccessLayer;
using ContentIndexingDataAccessLayer.querystructure;

namespace com.pelvevel.biz.search
{
    public partial class SearchImpl
    {
        /// <summary>
        /// Delegate for a check that takes a search request and an optional client id list and
        /// reports success; ensureCIServer in the download center class has the same parameter
        /// list.
        /// </summary>
        protected delegate bool EnsureSearchServer(CVSearchReq searchReq, System.Collections.Generic.List<int> clientIdList = null);

        protected enum FilterType
        {
            FileFilter,
            EMailFilter,
            CommonFilter
        }

        #region UpdateItemInIndex
       private bool searchAuditRequired = true;
        /// <summary>
        /// Read once per instance from the logger's level at construction, so raising the log level
        /// later does not turn it on for an existing instance; the download center Search uses it
        /// to log the request after preparation.
        /// </summary>
        protected bool VERBOSE = (GlobalInitializer.getLogger().GetLogLevel() >= 5);

        private SearchProvider ciServerType = SearchProvider.SOLR;
        protected string solrRole = CIEngineRole.None;
        /// <summary>
        /// Returns a GenericResp with no error fields set on success; every failure path replaces
        /// it with a new response that carries a code and message, so callers check errorCode
        /// rather than catching.
        /// </summary>
        public AppMsg.GenericResp UpdateMetadata(AppMsg.CVCentralIndexItemReq updateReq)
        {
            var genericResp = new GenericResp();

            const string METHOD_NAME = "SearchImpl:UpdateMetadata";
            try
            {
                // The method diagnostic is created with a mutex name prefix, the subclient id and
                // a timeout value; the inner catch maps a TimeoutException to 3014, which the log
                // text ties to waiting on that per-subclient mutex.
                using (var methodDiag = MethodDiagFactory.CreateMethodDiag(METHOD_NAME, EdgeOperationType.UpdateMetadata, updateReq.appId.subclientId, updateReq, genericResp, "Mutex_Central_Index_", 1800000))
                {
                    try
                    {

                        // Build when app sends a link without indexing options
                        if (updateReq.indexingOptions == null)
                        {
                            // Writes the defaults into the caller's request object, so UpdateIndex
                            // and the caller both see the filled-in options afterwards.
                            updateReq.indexingOptions = SearchUtils.GetDefaultIndexingOption();
                        }

                        int recoveryPID = 0;
                        // A recovery point is used only when the point is flagged as set, its id
                        // is flagged as set and the id is positive; any other combination leaves
                        // recoveryPID at 0 and takes the normal path.
                        if (updateReq.isrecoveryPointSet && updateReq.recoveryPoint.isrecoveryPointIdSet &&
                            updateReq.recoveryPoint.recoveryPointId > 0)
                        {
                            recoveryPID = updateReq.recoveryPoint.recoveryPointId;
                        }

                        if (recoveryPID > 0)
                        {
                            // Wraps the recovery point id in a one-entry server list, so
                            // GetIndexServer resolves the index server from that point rather than
                            // from the request.
                            var serverDetails = new CIServers()
                            {
                                listOfCIServer = new List<CIServer>() { new CIServer() { recoveryPointId = recoveryPID } },
                            };

                            CentralIndexSearchCriteria.Create(updateReq.appId.subclientId,
                                    GetIndexServer(updateReq.appId.subclientId, serverDetails), 0)
                                .UpdateIndex(updateReq, true);
                        }
                        else
                        {
                            // No recovery point: the index server comes from the request itself,
                            // and Create is called without the third argument used in the recovery
                            // branch.
                            CentralIndexSearchCriteria.Create(updateReq.appId.subclientId,
                                    GetIndexServer(updateReq))
                                .UpdateIndex(updateReq, true);
                        }
                    }
                    catch (TimeoutException e)
                    {
                        // Gives the caller a fixed busy code instead of the exception text; the
                        // exception itself is not logged here.
                        GlobalInitializer.getLogger()
                            .Error(METHOD_NAME, "Mutex timeout for subclient:{0}", updateReq.appId.subclientId);
                        genericResp = new GenericResp
                        {
                            errorCode = 3014,
                            errorMessage = "Another operation is in process for this subclient"
                        };
                    }
                    catch (CustomException e)
                    {
                        // A CustomException keeps its own error code and message in the response.
                        genericResp = new GenericResp {errorCode = e.ErrorCode, errorMessage = e.Message};
                        GlobalInitializer.getLogger().logException(METHOD_NAME, e);
                    }
                    catch (Exception e)
                    {
                        // Any other exception inside the diagnostic scope becomes the generic code
                        // 3001 with the exception message.
                        genericResp = new GenericResp() {errorMessage = e.Message, errorCode = 3001};
                        GlobalInitializer.getLogger().logException(METHOD_NAME, e);
                    }
                }
            }
            catch (Exception e)
            {
                // Catches failures that happen outside the inner try, such as creating or
                // disposing the method diagnostic, and reports them as 3001 as well.
                genericResp = new GenericResp() { errorMessage = e.Message, errorCode = 3001 };
                GlobalInitializer.getLogger().logException(METHOD_NAME, e);
            }

            return genericResp;
        }

        /// <summary>
        /// Only items with a non-empty guid and no oldProperties are sent on; items with a
        /// parentGuid go in the file batch, the rest in the directory batch. For example, items g1
        /// with a parent, g2 without one, and g3 with oldProperties give files [g1], dirs [g2], and
        /// g3 is dropped. Exceptions are not caught here.
        /// </summary>
        private static void MoveOrRenameItems(CVCentralIndexItemReq updateReq)
        {
            // Build when app sends a link without indexing options
            if (updateReq.indexingOptions == null)
            {
                updateReq.indexingOptions = SearchUtils.GetDefaultIndexingOption();
            }
            // The two batch requests take appId, noCommit, opType, indexingOptions and jobId from
            // the original, so both updates run under the same subclient, job and options.
            CVCentralIndexItemReq files = new CVCentralIndexItemReq();
            files.appId = updateReq.appId;
            files.noCommit = updateReq.noCommit;
            files.opType = updateReq.opType;
            files.indexingOptions = updateReq.indexingOptions;
            files.jobId = updateReq.jobId;

            CVCentralIndexItemReq dirs = new CVCentralIndexItemReq();
            dirs.appId = updateReq.appId;
            dirs.noCommit = updateReq.noCommit;
            dirs.opType = updateReq.opType;
            dirs.indexingOptions = updateReq.indexingOptions;
            dirs.jobId = updateReq.jobId;

            if (updateReq.indexItems != null)
            {
                // The lists are created only when the request has items; with null indexItems both
                // batches keep null lists, and the count checks below skip both UpdatePath calls.
                files.indexItems = new List<CVCentralIndexItem>();
                dirs.indexItems = new List<CVCentralIndexItem>();

                foreach (var item in updateReq.indexItems)
                {
                    if (!string.IsNullOrEmpty(item.guid) && item.oldProperties == null)
                    {
                        if (item.parentGuid != null)
                        {
                            files.indexItems.Add(item);
                        }
                        else
                        {
                            dirs.indexItems.Add(item);
                        }
                    }
                }
            }

            CentralIndexSearchCriteria ci = CentralIndexSearchCriteria.Create(updateReq.appId.subclientId,
                GetIndexServer(updateReq));
            // Validation runs only for index operations, and on the full original request rather
            // than on the split batches.
            if (updateReq.opType == IndexOperationType.ES_OP_INDEX)
            {
                ci.ValidateRequest(updateReq);
            }

            if (files != null && files.indexItems != null && files.indexItems.Count > 0)
            {
                // Files go first with true as the last argument, then directories with false; both
                // calls share the one criteria object built above.
                ci.UpdatePath(files, false, true);
            }

            if (dirs != null && dirs.indexItems != null && dirs.indexItems.Count > 0)
            {
                ci.UpdatePath(dirs, false, false);
            }

        }
        #endregion UpdateItemInIndex
        /// <summary>
        /// Blocks the caller until the task finishes. A begin failure throws 10651 before the try,
        /// so endTask is not called for a task that never started. Any final state other than
        /// COMPLETED throws 3507 with the task's error code and text.
        /// </summary>
        public DM2ContentIndexingMsg.SearchAndUpdateResp DoSearchAndUpdate(DM2ContentIndexingMsg.SearchAndUpdateReq searchAndUpdateReq)
        {
            var asyncBeginTaskReq = new DM2ContentIndexingMsg.AsyncTaskReq();
            asyncBeginTaskReq.searchAndUpdateReq = searchAndUpdateReq;
            asyncBeginTaskReq.taskType = DM2ContentIndexingMsg.AsyncTaskType.SEARCHUPDATE_TASK;
            var asyncBeginTaskResp = AsyncTaskReqHandler.beginTask(asyncBeginTaskReq);
            if (asyncBeginTaskResp.errorCode > 0)
            {
                throw new DM2WebLib.CustomException(10651,
                    string.Format("BeginTask errorcode {0} erromsg {1}", asyncBeginTaskResp.errorCode,
                        asyncBeginTaskResp.error));
            }

            try
            {
                var asyncGetTaskStausReq = new DM2ContentIndexingMsg.AsyncTaskReq();
                asyncGetTaskStausReq.taskId = asyncBeginTaskResp.taskId;

                DM2ContentIndexingMsg.AsyncTaskResp asyncGetTaskStausResp;
                // Ensures the found count is logged once, on the first poll that reports more than
                // zero matches, instead of on every poll.
                bool isAlreadyLogged = false;
                do
                {
                    asyncGetTaskStausResp = new DM2ContentIndexingMsg.AsyncTaskResp();
                    asyncGetTaskStausResp = AsyncTaskReqHandler.getTaskStatus(asyncBeginTaskReq);
                    if ((asyncGetTaskStausResp.searchAndUpdateResp?.numFound > 0) && isAlreadyLogged == false)
                    {
                        GlobalInitializer.getLogger().DebugLvl("SearchImpl:DoSearchAndUpdate", 10, string.Format("TaskId {0} numFound {1} numUpdated {2}",
                            asyncBeginTaskResp.taskId,
                            asyncGetTaskStausResp.searchAndUpdateResp.numFound,  asyncGetTaskStausResp.searchAndUpdateResp.numFound));
                        isAlreadyLogged = true;

                    }
                }
                // Queued and in-progress are the only states that keep polling; the loop has no
                // delay or poll limit, so it runs until the handler reports another state.
                while (asyncGetTaskStausResp.state == DM2ContentIndexingMsg.AsyncTaskState.IN_PROGERSS ||
                       asyncGetTaskStausResp.state == DM2ContentIndexingMsg.AsyncTaskState.QUEUED);

                if (asyncGetTaskStausResp.state != DM2ContentIndexingMsg.AsyncTaskState.COMPLETED)
                {
                    throw new DM2WebLib.CustomException(3507,
                        string.Format("ProcessTask - errorcode {0} error {1}", asyncGetTaskStausResp.errorCode,
                            asyncGetTaskStausResp.error));
                }
                else
                {
                    return asyncGetTaskStausResp.searchAndUpdateResp;
                }
            }
            finally
            {
                // Runs on the success return and on the 3507 throw, so a task that began is always
                // ended.
                AsyncTaskReqHandler.endTask(asyncBeginTaskReq);
            }
        }
    }
}
