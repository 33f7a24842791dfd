/*
 * Runs an indexing transaction as a producer and a consumer working at the same time. The
 * in-memory parser fills a blocking queue while a background task drains it and sends each request
 * to the index. The constructor switches the base processor into in-memory, parallel mode, with no
 * pending-batch processing and no deletion of the collect file. InitiateProcess starts the
 * consumer before parsing and waits for it. Its finally block clears the queue, closes the output
 * writer and writes the final status. A consumer failure is stored on the parser and cancels the
 * parser's token, which ClearQueue checks.
 */
using AppMsg;
using AppMsg.InfoRetrieval;
using DM2WebLib;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace com.pelvevel.biz.search
{
	public class EdgeParallelProcessor : EdgeProcessor
	{
		/// <summary>
		/// inMemoryParser must be set here, before Parser is first read, because the base property
		/// creates the parser only once and reads this flag at that moment.
		/// </summary>
		public EdgeParallelProcessor(int clientId, int apid, string transactionID) : base(clientId, apid, transactionID)
		{
			AllowParallelProcessing = true;
			AllowProcessingPendingBatch = false;
			DeleteCollectAfterProcessing = false;
			inMemoryParser = true;
		}

		/// <summary>
		/// Empties the queue only after cancellation, which discards requests left behind by a
		/// consumer failure. Errors are logged and swallowed so that InitiateProcess's finally
		/// block still reaches UpdateStatus.
		/// </summary>
		private void ClearQueue()
		{
			try
			{
				if (Parser is InMemoryCollectFileParser)
				{
					InMemoryCollectFileParser inMemoryCollectFileParser = Parser as InMemoryCollectFileParser;
					if (inMemoryCollectFileParser.cancelProcessing.IsCancellationRequested && inMemoryCollectFileParser.RequestQueue != null)
					{
						IndexBatchLogger.Logger.DebugLvl("EdgeParallelProcessor:ClearQueue", 5, "Started ClearQueue....", Array.Empty<object>());
						while (inMemoryCollectFileParser.RequestQueue.Count > 0)
						{
							CollectReqParam collectReqParam;
							inMemoryCollectFileParser.RequestQueue.TryTake(out collectReqParam);
						}
						IndexBatchLogger.Logger.DebugLvl("EdgeParallelProcessor:ClearQueue", 5, "Cleared out all items from queue", Array.Empty<object>());
					}
				}
			}
			catch (Exception e)
			{
				IndexBatchLogger.Logger.logException("EdgeParallelProcessor:ClearQueue", e);
			}
		}

		public override void InitiateProcess()
		{
			string text = "EdgeParallelProcessor:InitiateProcess";
			ProcessingStatus processingStatus = ProcessingStatus.ProcessPending;
			string statusMsg = string.Empty;
			long total = 0L;
			long processed = 0L;
			try
			{
				IndexBatchLogger.Logger.Error(text, "Started processing:{0}", new object[]
				{
					collectParam.FilePath
				});
				List<System.Threading.Tasks.Task> list = new List<System.Threading.Tasks.Task>();
				System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
				// The consumer task starts before parsing, so requests are drained while the
				// parser is still producing them. Any other parser type is rejected.
				if (Parser is InMemoryCollectFileParser)
				{
					InMemoryCollectFileParser inMemoryParser = Parser as InMemoryCollectFileParser;
					System.Threading.Tasks.TaskFactory taskFactory = new System.Threading.Tasks.TaskFactory();
					list.Add(taskFactory.StartNew(delegate()
					{
						ProcessRequests(inMemoryParser.RequestQueue);
					}, inMemoryParser.cancelProcessing.Token));
				}
				else
				{
					throw new Exception("Parallel processing is supported for in memory processing only!");
				}
				// Status moves to Processing only after parsing returns. A parse failure throws
				// past this line into the catch blocks below.
				if (ParseAndCreateRequestObjects())
				{
					UpdateStatus(ProcessingStatus.Processing, 0L, 0L, statusMsg);
				}
				// Waiting rethrows a consumer failure as its own exception type, which the matching
				// catch handles.
				System.Threading.Tasks.Task.WhenAll(list).GetAwaiter().GetResult();
				stopwatch.Stop();
				IndexBatchLogger.Logger.Error(text, "Finished processing, time taken:{0}, TransactionID:{1}, File path:{2}", new object[]
				{
					stopwatch.Elapsed,
					TransactionID,
					collectParam.FilePath
				});
				processingStatus = ProcessingStatus.ProcessDone;
				// Both counts take the total from the saved status file, so a finished run is
				// recorded with processed equal to total.
				total = Status.total;
				processed = Status.total;
			}
            catch (CustomException ex)
            {
                IndexBatchLogger.Logger.logException(text, ex);
				// Error code 3039 is recorded as ProcessThrottled with the exception text, and
				// every other CustomException as ProcessFailed. Both are rethrown after the
				// finally block has written the status.
				if (ex.ErrorCode == 3039)
				{
					processingStatus = ProcessingStatus.ProcessThrottled;
					statusMsg = ex.Message;
				}
				else
				{
					processingStatus = ProcessingStatus.ProcessFailed;
				}
                throw;
            }
			catch (Exception ex)
			{
				IndexBatchLogger.Logger.logException(text, ex);
				processingStatus = ProcessingStatus.ProcessFailed;
				throw;
			}
			finally
			{
				// Runs on success and failure alike, and its UpdateStatus overwrites the
				// Processing status written after parsing.
				ClearQueue();
				if (fs != null)
				{
					fs.Close();
				}
				UpdateStatus(processingStatus, total, processed, statusMsg);
			}
		}

		/// <summary>
		/// GetConsumingEnumerable blocks while the queue is empty and ends only when the queue is
		/// marked complete and empty.
		/// </summary>
		private void ProcessRequests(BlockingCollection<CollectReqParam> blockingCollection)
		{
			GenericResp genericResp = null;
			using (IEnumerator<CollectReqParam> enumerator = blockingCollection.GetConsumingEnumerable().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					CollectReqParam reqObj = enumerator.Current;
					genericResp = ProcessEachRequest(reqObj.RequestObject, reqObj.OperationName);
					// A null response or error code 3020 counts as success. Any other positive
					// code stores the exception on the parser, cancels it and throws, which leaves
					// this task faulted.
					if (genericResp != null && genericResp.errorCode > 0 && genericResp.errorCode != 3020)
					{
						IndexBatchLogger.Logger.Error("EdgeParallelProcessor:ProcessRequests", "Failed to process {0}, error:{1}", new object[]
						{
							collectParam.FilePath,
							genericResp.errorMessage
						});
						CustomException e = new CustomException(genericResp.errorCode, genericResp.errorMessage);
						if (Parser is InMemoryCollectFileParser)
						{
							InMemoryCollectFileParser inMemoryCollectFileParser = Parser as InMemoryCollectFileParser;
							inMemoryCollectFileParser.setCustomException(e);
							inMemoryCollectFileParser.cancelProcessing.Cancel();
						}
						throw e;
					}
					if (reqObj.RequestObject != null && reqObj.RequestObject.indexItems != null)
					{
						// Sums index items across every batch this instance handles. Requests
						// without items add nothing.
						totalItemsProcessed += reqObj.RequestObject.indexItems.Count;
					}
					IndexBatchLogger.Logger.DebugLvl("EdgeParallelProcessor:ProcessRequests", 3, "Indexed {0} items for {1}", new object[]
					{
						totalItemsProcessed,
						collectParam.FilePath
					});
				}
			}
		}

		private int totalItemsProcessed;
	}
}
