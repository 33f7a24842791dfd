/*
 * Runs one restore of an encoded URL through the recall service on a worker thread and turns the
 * outcome into an Error. StartRestore starts Process on a new thread and waits up to timeout
 * milliseconds. Process stores either the restored item id and a completion flag, or the exception
 * it caught, in instance fields. The waiting method then reads those fields to choose between
 * success, timeout and failure. These fields are never reset, so an instance serves a single
 * restore.
 */
using System;
using System.Threading;
using Pelvevel.Messaging.RecallService;
using com.pelvevel.biz.legacy;
using DM2ContentIndexingDataContract;
using DM2WebLib;

namespace com.pelvevel.biz.restore
{
    class RestoreItemThroughAPI
    {
        private string encodedURL;
        private EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();
        /// <summary>
        /// Join wait in milliseconds: 300000 ms is five minutes.
        /// </summary>
        private int timeout = 300000;
        /// <summary>
        /// Written by the worker thread in Process and read by StartRestoreThread after Join; null
        /// there means Process stored no exception.
        /// </summary>
        private Exception threadException;
        private string restoredItemId;
        private const string ERROR_CODE_KEY = "ErrorCode";
        private bool restoreCompleted;

        public RestoreItemThroughAPI(string encodedURL)
        {
            this.encodedURL = encodedURL;
        }

        public Error StartRestore()
        {
            return StartRestoreThread(new ThreadStart(Process));
        }

        private Error StartRestoreThread(ThreadStart proc)
        {
            Error error = new Error();
            logger.DebugLvl("RestoreItemThroughAPI::StartRestoreThread", 3, "Intiating new thread for restore with timeout [{0}]..",timeout);
            Thread t = new Thread(proc);
            t.Start();
            // Join returns when the worker ends or when the timeout passes; in the second case the
            // thread is not stopped and may still write the shared fields afterwards.
            t.Join(timeout);
            if (threadException == null)
            {
                if (restoreCompleted)
                {
                    error.errorCode = 0;
                    error.errLogMessage = restoredItemId;
                }
                else
                {
                    // Reached when Process neither stored an exception nor set restoreCompleted
                    // within the wait, so the call is reported as a timeout with code 258.
                    logger.Error("RestoreItemThroughAPI::StartRestoreThread", "RecallAPI timed out");
                    error.errorCode = 258;
                    error.errLogMessage = "Timeout";
                }
            }
            else
            {
                if(threadException.Data != null && threadException.Data.Contains(ERROR_CODE_KEY))
                {
                    // The Data entry must hold a boxed int or this cast throws; without the key,
                    // errorCode keeps whatever value a new Error holds.
                    error.errorCode = (int)threadException.Data[ERROR_CODE_KEY];
                }
                error.errLogMessage = threadException.Message;
            }
            logger.DebugLvl("RestoreItemThroughAPI::StartRestoreThread", 3, "Restore succeeded for URL:[{0}]", encodedURL);
            return error;
        }


        private void Process()
        {
            try
            {
                IRestoreResult iRestoreResult = RecallServiceManager.GetService(encodedURL).Restore(encodedURL);
                // An empty id counts as failure too; the Exception thrown here lands in the
                // general catch below and is stored as threadException.
                if (iRestoreResult == null || String.IsNullOrEmpty(iRestoreResult.RestoredItemId))
                {
                    logger.Error("RestoreItemThroughAPI::Process", "Calls to RecallService API returned null");
                    throw new Exception("Recall API failed");
                }
                logger.DebugLvl("RestoreItemThroughAPI::Process", 3, "Restore completed successfully. RestoreItemId:[{0}]", iRestoreResult.RestoredItemId);
                restoredItemId = iRestoreResult.RestoredItemId;
                // Set only after restoredItemId has been assigned.
                restoreCompleted = true;
            }
            catch (InvalidOperationException invalidOperationException)
            {
                // -1 only appears in the log line when the exception has no ErrorCode entry;
                // StartRestoreThread reads the code from Data again on its own.
                int errorCode = -1;
                if (invalidOperationException.Data != null && invalidOperationException.Data.Contains(ERROR_CODE_KEY))
                {
                    errorCode = (int)invalidOperationException.Data[ERROR_CODE_KEY];
                }
                logger.DebugLvl("RestoreItemThroughAPI::Process", 1,"Error occurred while performing the restore operation, error code:[{0}], error message:[{1}], exception:[{2}]", errorCode, invalidOperationException.Message, invalidOperationException);
                threadException = invalidOperationException;
            }
            catch (Exception ex)
            {
                logger.logException("RestoreItemThroughAPI::Process", ex);
                threadException = ex;
            }
        }
    }
}
