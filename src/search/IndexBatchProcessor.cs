/*
 * Queues index collect requests and runs them in the background. AddRequest creates or resumes an
 * EdgeProcessor for the transaction, attaches a CollectParam to it and puts it on a shared
 * blocking queue. One long-running consumer, started by the static constructor, takes processors
 * in order and starts each InitiateProcess on its own task. When more than MaxParallelBatch tasks
 * are outstanding, it waits for any one of them to finish.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using AppMsg;
using Pelvevel.InfoRetrieval;
using DM2WebLib;
using DM2WebLib.Utils;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Holds the collect file path, type and indexing options that are given to
    /// EdgeProcessor.AddRequest; they can only be set through the constructor.
    /// </summary>
    public class CollectParam
    {
        private string filePath;
        private CollectType collectType;
        private IndexingOptions indexingOptions;
        public string FilePath
        {
            get { return filePath; }
        }
        public CollectType CollectType
        {
            get { return collectType; }
        }

        public IndexingOptions IndexingOptions
        {
            get { return indexingOptions; }
        }
        public CollectParam(string filePath, CollectType collectType, IndexingOptions indexingOptions)
        {
            this.filePath = filePath;
            this.collectType = collectType;
            this.indexingOptions = indexingOptions;
        }
    }
    public static class IndexBatchProcessor
    {
        /// <summary>
        /// The consumer blocks once the running count exceeds this, so up to 16 tasks can be
        /// outstanding before it waits.
        /// </summary>
        static int MaxParallelBatch = 15;
        private static BlockingCollection<EdgeProcessor> inputBuffer = new BlockingCollection<EdgeProcessor>();
        /// <summary>
        /// Runs once on first use of the class, so the consumer starts no later than the first
        /// AddRequest call.
        /// </summary>
        static IndexBatchProcessor()
        {
            TaskFactory taskFactory = new TaskFactory(TaskCreationOptions.LongRunning, TaskContinuationOptions.None);
            taskFactory.StartNew(() => ProcessTask(IndexBatchProcessor.inputBuffer));
        }

        private static void ProcessTask(BlockingCollection<EdgeProcessor> inputBuffer)
        {
            List<Task> all_tasks = new List<Task>();
            while (!inputBuffer.IsCompleted)
            {
                try
                {
                    // Take blocks until a processor is queued; exceptions are caught below so the
                    // loop keeps running.
                    EdgeProcessor processor = inputBuffer.Take();
                    IndexBatchLogger.Logger.DebugLvl("IndexBatchProcesssor:ProcessTask", 1,
                        "Starting transaction:{0}, Waiting transaction:{1}, Running transaction:{2}", processor.TransactionID, inputBuffer.Count, all_tasks.Count);
                    TaskFactory taskFactory = new TaskFactory();
                    all_tasks.Add(taskFactory.StartNew(() => processor.InitiateProcess()));
                }
                catch (Exception ex)
                {
                    IndexBatchLogger.Logger.Error("IndexBatchProcessor:ProcessTask", "Failed to process error:{0}", ex.Message);
                }

                if (all_tasks.Count > MaxParallelBatch)
                {
                    IndexBatchLogger.Logger.DebugLvl("IndexBatchProcessor:ProcessTask", 2, 
                        "Exceeded maxmimum threshold:{0}, Current count:{1}", MaxParallelBatch, all_tasks.Count);
                    // Blocks the consumer until one task ends, so no new processor is started
                    // meanwhile; the RemoveAll below then drops every finished, faulted or
                    // cancelled task.
                    Task.WaitAny(all_tasks.ToArray());
                }

                all_tasks.RemoveAll(item => item.Status == TaskStatus.RanToCompletion 
                || item.Status == TaskStatus.Faulted
                || item.Status == TaskStatus.Canceled);
            }

        }

        /// <summary>
        /// When the processor for this transaction is already STARTED, its earlier collect is
        /// resumed if allowed: the old transaction directory is removed, with failures only logged,
        /// and the request takes the stored collect path and type. If resuming is not allowed, the
        /// call throws.
        /// </summary>
        public static EdgeProcessor AddRequest(AppMsg.CVCentralIndexItemReq req)
        {
            string logHeader = "IndexBatchProcessor:AddRequest";           
            IndexBatchLogger.Logger.DebugLvl(logHeader, 1, "Adding collect request {0}", req.transactionID);
            EdgeProcessor processor = EdgeProcessor.Create(req.tranClientId, req.appId.subclientId, req.transactionID);
            if(processor.Status.status == ProcessingStatus.STARTED)
            {
                // start of previously failed search transaction
                if(processor.AllowProcessingPendingBatch)
                {
                    IndexBatchLogger.Logger.DebugLvl(logHeader, 1, "Found pending collects which was not processed at all:Transaction:{0}, file path:{1}", processor.TransactionID, processor.Status.parameter);
                    try
                    {
                        Directory.Delete(processor.TransactionPath);
                    }
                    catch(Exception ex)
                    {
                        IndexBatchLogger.Logger.DebugLvl(logHeader, 1, "Failed to delete the old transaction:{0}, error:{1}", processor.TransactionPath, ex.Message);
                    }
                    req.collectPath = processor.Status.parameter;
                    req.collectType = processor.Status.collectType;
                }
                else
                {
                    throw new Exception(string.Format("Found pending batch:{0}, but pending batch processing is not supported for this collect type", processor.Status.parameter));
                }
            }
            processor.AddRequest(new CollectParam(req.collectPath, req.collectType, req.indexingOptions));
            // Enqueued only after the request is attached, so the consumer never starts a
            // processor without its CollectParam.
            inputBuffer.Add(processor);
            return processor;
        }
    }

    internal class IndexBatchLogger
    {
        public IndexBatchLogger()
        {
        }

        /// <summary>
        /// Shared logger used by both the consumer loop and AddRequest.
        /// </summary>
        public static EvDebugDM2Wrapper Logger = LogUtil.getLogger("IndexBatchProcessor");
    }
}
