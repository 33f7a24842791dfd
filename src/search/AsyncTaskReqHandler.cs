/*
 * Keeps a process-wide registry of async tasks keyed by a GUID task id, and turns every outcome
 * into an AsyncTaskResp instead of throwing. beginTask picks a processor by task type, validates
 * the request, assigns an id, starts process on a thread pool task and registers the processor.
 * getTaskStatus looks the processor up by id, and endTask removes it and calls finish. The
 * expected order is beginTask, then any number of status calls, then endTask once; after that the
 * id is unknown.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

using DM2ContentIndexingMsg;
using DM2WebLib;
using Pelvevel.InfoRetrieval;

namespace com.pelvevel.biz.search
{
    public static class AsyncTaskReqHandler
    {
        /// <summary>
        /// Entries are removed only by endTask, so a task that is never ended stays here after it
        /// completes.
        /// </summary>
        static ConcurrentDictionary<string, IAsyncTaskProcessor> taskProcessors = new ConcurrentDictionary<string, IAsyncTaskProcessor>();

        /// <summary>
        /// Returns a new processor per call, so no counters or errors are shared between tasks.
        /// Every type other than SEARCH_AND_UPDATE_FOR_USER yields null, which beginTask reports as
        /// ERROR_FAILED_TOGET_PROCESSOR.
        /// </summary>
        static IAsyncTaskProcessor getProcessor(AsyncTaskType taskType)
        {
            if (taskType == AsyncTaskType.SEARCH_AND_UPDATE_FOR_USER)
            {
                return new AsyncSearchAndUpdateTaskProcessor();
            }
            return null;
        }

        static string generateTaskId()
        {
            return Guid.NewGuid().ToString();
        }

        public static AsyncTaskResp beginTask(AsyncTaskReq req)
        {
            string func = "AsyncTaskReqHandler:beginTask";
            AsyncTaskResp resp = new AsyncTaskResp();
            try
            {
                IAsyncTaskProcessor processor = getProcessor(req.taskType);
                if (processor == null)
                {
                    throw new CustomException(AsyncTaskErrorCodes.ERROR_FAILED_TOGET_PROCESSOR, string.Format("Failed to get processor for taskType {0}", req.taskType));
                }
                // Validation runs before an id is made, so a rejected request gets no id and is
                // never registered.
                processor.EnsureValidRequest(req);
                string taskId = generateTaskId();
                // The id is written into the request so that process logs it under the same id
                // returned to the caller.
                req.taskId = taskId;

                TaskFactory tf = new TaskFactory();
                // The started Task is not kept or awaited, so its outcome is seen only through the
                // processor's state and errors.
                tf.StartNew(() =>
                {
                    processor.process(req);

                });
                taskProcessors[taskId] = processor;

                resp.state = AsyncTaskState.SUBMITTED;
                resp.taskId = taskId;

                IndexAsyncTaskLogger.Logger.DebugLvl(func, 1, "Submitted task type{0} taskid{1}", new object[] { req.taskType, taskId });
            }
            catch (CustomException exp)
            {
                // A CustomException from lookup or validation reaches the caller with its own code
                // and message, and the state is set to ERROR.
                IndexAsyncTaskLogger.Logger.logException(func, exp);
                resp.state = AsyncTaskState.ERROR;
                resp.error = exp.Message;
                resp.errorCode = exp.ErrorCode;
            }
            catch (Exception ex)
            {
                IndexAsyncTaskLogger.Logger.logException(func, ex);
                resp.state = AsyncTaskState.ERROR;
                resp.errorCode = AsyncTaskErrorCodes.ERROR_FAILED_TO_BEGIN;
                resp.error = string.Format("Failed to get submit task for taskType {0}", req.taskType);
            }
            return resp;
        }

        /// <summary>
        /// Reports ERROR_INVALID_TASKID both for an empty id and for an id that was never
        /// registered or has already been ended.
        /// </summary>
        public static AsyncTaskResp getTaskStatus(AsyncTaskReq req)
        {
            string func = "AsyncTaskReqHandler:getTaskStatus";
            AsyncTaskResp resp = new AsyncTaskResp();
            try
            {
                if (string.IsNullOrEmpty(req.taskId))
                {
                    throw new CustomException(AsyncTaskErrorCodes.ERROR_INVALID_TASKID, "Invalid task id in request");
                }

                IAsyncTaskProcessor processor = null;
                if (taskProcessors.TryGetValue(req.taskId, out processor) == false)
                {
                    throw new CustomException(AsyncTaskErrorCodes.ERROR_INVALID_TASKID, "Invalid task id in request " + req.taskId);
                }

                // The processor's response replaces the local one, so its state and counts are
                // passed through as they are.
                resp = processor.getStatus();
            }
            catch (CustomException exp)
            {
                IndexAsyncTaskLogger.Logger.logException(func, exp);
                resp.state = AsyncTaskState.ERROR;
                resp.error = exp.Message;
                resp.errorCode = exp.ErrorCode;
            }
            catch (Exception ex)
            {
                IndexAsyncTaskLogger.Logger.logException(func, ex);
                resp.state = AsyncTaskState.ERROR;
                resp.errorCode = AsyncTaskErrorCodes.ERROR_FAILED_TO_GETSTATE;
                resp.error = "Failed to get status of task for token " + req.taskId;
            }
            return resp;
        }

        public static AsyncTaskResp endTask(AsyncTaskReq req)
        {
            string func = "AsyncTaskReqHandler:endTask";
            AsyncTaskResp resp = new AsyncTaskResp();
            try
            {
                if (string.IsNullOrEmpty(req.taskId))
                {
                    throw new CustomException(AsyncTaskErrorCodes.ERROR_INVALID_TASKID, "Invalid task id in request");
                }

                IAsyncTaskProcessor processor=null;
                // The processor is removed before finish is called, so a repeated endTask for the
                // same id fails with ERROR_INVALID_TASKID.
                if (taskProcessors.TryRemove(req.taskId, out processor) == false)
                {
                    throw new CustomException(AsyncTaskErrorCodes.ERROR_INVALID_TASKID, "Failed to find processor for task id " + req.taskId);
                }

                // finish only signals cancellation, so background work may still be running when
                // endTask returns.
                resp = processor.finish();

                IndexAsyncTaskLogger.Logger.DebugLvl(func, 1, "End task id {0}", new object[] { req.taskId });
            }
            catch (CustomException exp)
            {
                IndexAsyncTaskLogger.Logger.logException(func, exp);
                resp.state = AsyncTaskState.ERROR;
                resp.error = exp.Message;
                resp.errorCode = exp.ErrorCode;
            }
            catch (Exception ex)
            {
                IndexAsyncTaskLogger.Logger.logException(func, ex);
                resp.state = AsyncTaskState.ERROR;
                resp.errorCode = AsyncTaskErrorCodes.ERROR_FAILED_TO_END;
                resp.error = "Failed to end  task for token " + req.taskId;
            }
            return resp;

        }
    }
}
