/*
 * Runs content indexing for one subclient as a two-stage producer/consumer pipeline. Requests that
 * the caller adds to the collection returned by GetTaskDelegates go to one long-running task,
 * which runs CreateText on each and passes the result through a second bounded collection. A
 * second long-running task then stores each item with InsertText. Create picks a concrete subclass
 * from the subclient's application and indexing client type, and subclasses supply the find,
 * download, text, insert and commit steps. Both stages share one cancellation source, so a
 * ContentIndexingException in either stage marks a fatal error and stops the whole pipeline.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppMsg;
using GenericResp = AppMsg.GenericResp;
using NameValueMaps = AppMsg.NameValueMaps;
using DM2ContentIndexingMsg;
using DM2IndexRetrieval;
using DM2WebDB;
using DM2WebLib;
using Newtonsoft.Json;
using com.pelvevel.biz.search;
using com.pelvevel.biz.CentralIndex;

namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    public abstract class ContentIndexingBase
    {
        /// <summary>
        /// Process-wide counter. Each new instance takes the next value through
        /// Interlocked.Increment, so instances built at the same time never share an id until the
        /// counter is reset.
        /// </summary>
        private static int GLOBAL_BATCH_ID = 0;

        /// <summary>
        /// The initializer runs before the constructor body, so the id is already set when the
        /// constructor logs it; the first instance in a process gets 1.
        /// </summary>
        public int CurrentBatchId { get; } = Interlocked.Increment(ref GLOBAL_BATCH_ID);

        /// <summary>
        /// Shared by every instance and batch. It is only changed through Interlocked and is read
        /// only for logging.
        /// </summary>
        private static long TotalRunningExtractionThread;
        /// <summary>
        /// These three values are set once in the static constructor and then stay fixed for the
        /// life of the process.
        /// </summary>
        private static readonly int ParallelTextExtThread;
        private static readonly int ParallelDocInsertExtThread;
        private static readonly int MaxParallelTextThread;
        /// <summary>
        /// Sized to MaxParallelTextThread in the static constructor. In this class only its
        /// CurrentCount is read, for logging.
        /// </summary>
        protected static SemaphoreSlim _semaphoreSlim;

        /// <summary>
        /// Zero means the setting has not been read yet; see QueryBatchSize.
        /// </summary>
        private int _queryBatchSize;
        private ulong _jobId;
        private const string ContentIndexingQueryBatchSize = "ContentIndexingQueryBatchSize";
        private int _defaultQueryBatchSize = 1000;
        protected int subclientId;
        public CVCentralIndexItemReq indexRequest;
        public CIConfiguration configuration = null;
        /// <summary>
        /// Capacity of both pipeline collections. When 10 items are waiting, Add blocks, which
        /// holds back the stage that feeds it. GetTaskDelegatesImpl reads this value, so it must be
        /// set before that call.
        /// </summary>
        public int BufferSize = 10;
        public Dictionary<string, string> extraParams = new Dictionary<string, string>();
        public int SuccessItemCount = 0;
        protected int entityExtractionPolicyId = 0;
        protected int dcPlanId = 0;
        protected bool pushMetaDataOnly = false;
        /// <summary>
        /// One source per instance that is never replaced. After it is cancelled, every later
        /// pipeline built by the same instance starts with a cancelled token.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();

        //ctor: constructor 
        public ContentIndexingBase()
        {
            IndexLogger.Logger.DebugLvl("ContentIndexingBase()~", 3, $"Initialized with batch:{CurrentBatchId}, and parallel factors Extraction Thread: {ParallelTextExtThread}, Push thread: {ParallelDocInsertExtThread}, Max allowed Text extraction thread: {MaxParallelTextThread}");
            // Once ids pass 10000 the counter restarts, so the next instance gets 1 and ids repeat
            // over a long run. Instances created at the same moment can still receive ids above
            // 10000 before the exchange happens.
            if (CurrentBatchId > 10000)
            {
                Interlocked.Exchange(ref GLOBAL_BATCH_ID, 0);
            }
        }

        public abstract CVSearchResp FindItemsForCI();
        public abstract RetrieveResp DownloadFile(GResultItem resultItem);
        public abstract PreviewResponse CreateText(SearchTextReq req);
        public abstract GenericResp InsertText(SearchTextReq req);
        public abstract void Commit();

        protected ActionLogFileParser actionLogParser;

        public int QueryBatchSize
        {
            get
            {
                // The setting is read lazily. If it resolves to 0, it is read again on every
                // access.
                if (_queryBatchSize == 0)
                {
                    _queryBatchSize = (int)dmConf.GetWebSearchServerRegistrySettingAsNumber(ContentIndexingQueryBatchSize, _defaultQueryBatchSize);
                }
                return _queryBatchSize;
            }
        }

        public ulong JobId
        {
            get
            {
                // Stays 0 until indexRequest is set with a nonzero jobId. After that the value is
                // cached, so later changes to indexRequest are not seen.
                if (_jobId == 0)
                {
                    if (this.indexRequest != null && this.indexRequest.jobId != 0)
                    {
                        _jobId = this.indexRequest.jobId;
                    }
                }
                return _jobId;
            }
        }

        /// <summary>
        /// Runs once, before the first instance or static member is used, so the thread limits and
        /// the semaphore size are fixed for the life of the process.
        /// </summary>
        static ContentIndexingBase()
        {
            ParallelTextExtThread = PopulateParallelFactor("Extraction", "ParallelTextExtractionCount");
            ParallelDocInsertExtThread = PopulateParallelFactor("Push", "ParallelInsertExtractionCount");
            MaxParallelTextThread = GetMaxAllowedExtractionRequest();
            _semaphoreSlim = new SemaphoreSlim(MaxParallelTextThread);
        }

        #region Thread based CI Implementation 
        /// <summary>
        /// Returns the thread count for one pipeline stage. Machines with 6 or more processors use
        /// the configured value when it is positive. Otherwise the count scales with processor
        /// count: 8 processors give 2, 12 give 3, and 32 give 4.
        /// </summary>
        private static int PopulateParallelFactor(string module, string key)
        {
            const string functionName = "IndexBasedCI:PopulateParallelFactor";
            int count = 1;
            try
            {
                int cpucount = Environment.ProcessorCount;
                int configCount = dmConf.GetGenericIntValWithCache(key, 0);
                // Below 6 processors the count is always 1, and any configured value is ignored.
                if (cpucount < 6)
                {
                    count = 1;
                    IndexLogger.Logger.DebugLvl(functionName, 1, $"Setting {module} thread count as {count}, as machine had only {cpucount} processor count");
                }
                else
                {
                    //Increase or decrease factor of thread by cpu count
                    int val = (cpucount < 10) ? 2 : ((cpucount < 16) ? 3 : 4);
                    //if the value is read from registry, then consider registry value over cpu count
                    count = (configCount > 0) ? configCount : val;
                    IndexLogger.Logger.DebugLvl(functionName, 1, $"Setting {module} thread count as {count}, with current machine processor count of {cpucount}");
                }

            }
            catch (Exception ex)
            {
                // If the configuration read throws, count is still 1 here.
                IndexLogger.Logger.logException(functionName, ex);
            }
            return count;
        }

        /// <summary>
        /// Uses the configured limit when it is positive. Otherwise it takes four per processor,
        /// clamped to the range 20 to 120: 4 processors give 20, 16 give 64, and 40 give 120.
        /// </summary>
        private static int GetMaxAllowedExtractionRequest()
        {
            const string functionName = "IndexBasedCI:GetMaxAllowedExtractionRequest";
            int maxThread = 20;
            try
            {
                //get from config
                maxThread = dmConf.GetGenericIntValWithCache("MaxAllowedExtractionRequest", 0);
                int cpucount = Environment.ProcessorCount;

                if (maxThread <= 0)
                {
                    maxThread = Math.Min(120, Math.Max(cpucount * 4, 20));
                }

                IndexLogger.Logger.DebugLvl(functionName, 1, $"Setting max allowed extraction request count as {maxThread}, with current machine processor count of {cpucount}");
            }
            catch (Exception ex)
            {
                // If the configuration read throws, maxThread keeps its starting value of 20.
                IndexLogger.Logger.logException(functionName, ex);
            }
            return maxThread;
        }

        /// <summary>
        /// Builds a new object that copies the seven request options, so changes the caller makes
        /// to it do not reach indexRequest. When the request or its options are null, the defaults
        /// from SearchUtils are used instead.
        /// </summary>
        public IndexingOptions GetIndexingOptions()
        {
            IndexingOptions options = null;

            if (this.indexRequest?.indexingOptions != null)
            {
                options = new IndexingOptions()
                {
                    checkPermission = indexRequest.indexingOptions.checkPermission,
                    coreType = indexRequest.indexingOptions.coreType,
                    flush = indexRequest.indexingOptions.flush,
                    increaseTicks = indexRequest.indexingOptions.increaseTicks,
                    versionFlag = indexRequest.indexingOptions.versionFlag,
                    allowParallelProcessing = indexRequest.indexingOptions.allowParallelProcessing,
                    routingKey = indexRequest.indexingOptions.routingKey
                };
            }
            else
            {
                options = SearchUtils.GetDefaultIndexingOption();
            }

            return options;
        }

        /// <summary>
        /// Removes every queued item. The stages call this after a fatal error so that a producer
        /// blocked on Add to this bounded collection is released.
        /// </summary>
        protected void ClearBlock(BlockingCollection<SearchTextReq> blockingCollection)
        {
            const string functionName = "IndexBasedCI:ClearBlock";
            if (blockingCollection == null)
            {
                throw new ArgumentNullException(nameof(blockingCollection));
            }
            IndexLogger.Logger.DebugLvl(functionName, 1, indexRequest.jobId, "Clearing block count: {0} for batch:{1}", blockingCollection.Count, CurrentBatchId);
            // Loops on Count and TryTake, so any item added after the loop sees zero stays in the
            // collection.
            while (blockingCollection.Count > 0)
            {
                blockingCollection.TryTake(out var _);
            }
        }

        /// <summary>
        /// FatalErrorOccured Flag
        /// </summary>
        public bool FatalErrorOccured { get; protected set; }
        /// <summary>
        /// Wires the two stages together. TextGeneratorTask takes its parameters as (output,
        /// input), so it consumes the returned outBuffer and fills inBuffer, and InsertTextTask
        /// consumes inBuffer. The caller feeds requests into the returned collection.
        /// </summary>
        protected Tuple<List<Task>, BlockingCollection<SearchTextReq>> GetTaskDelegatesImpl(object input = null)
        {
            // LongRunning asks the scheduler for dedicated threads, because each stage blocks for
            // the whole batch.
            TaskFactory factory = new TaskFactory(TaskCreationOptions.LongRunning, TaskContinuationOptions.None);
            List<Task> taskList = new List<Task>();

            BlockingCollection<SearchTextReq> inBuffer = new BlockingCollection<SearchTextReq>(BufferSize);
            BlockingCollection<SearchTextReq> outBuffer = new BlockingCollection<SearchTextReq>(BufferSize);

            //Create the Background Task passing the function pointers.
            taskList.Add(factory.StartNew(() => TextGeneratorTask(inBuffer, outBuffer)));
            taskList.Add(factory.StartNew(() => InsertTextTask(inBuffer)));

            // The caller must call CompleteAdding on the returned collection once all requests are
            // added. The text stage only finishes, and then completes the insert stage's input,
            // after that.
            return Tuple.Create(taskList, outBuffer);
        }

        public bool FilterCAFields { get; set; } = false;

        public int EntityExtractionPolicyId
        {
            get => entityExtractionPolicyId;
            set => entityExtractionPolicyId = value;
        }

        protected virtual void setExactSearchEnabled()
        {

        }

        public virtual bool IsExactSearchEnabled()
        {
            return false;
        }

        public int DCPlanId
        {
            get => dcPlanId;
            set => dcPlanId = value;
        }

        public bool PushMetaDataOnly
        {
            get => pushMetaDataOnly;
            set => pushMetaDataOnly = value;
        }

        protected const string PREVIEW_DC_POLICY_ID = "dcpolicyid";
        protected const string PREVIEWDCPLANID = "dcplanid";
        protected const string PREVIEWEECACHETOKEN = "eeCacheToken";
        protected const string GENERATE_ORIG_ATTACH = "genOrigAttData";
        public const string ENTITY = "entity";
        public const string ENTITIES = "entities";
        public const string ERROR_MESSAGE = "ErrorMessage";
        public const string ERROR_CODE = "ErrorCode";
        public const string IS_CA_RESULT = "isCAResult";
        public const string COUNT_ENTITY_TOTAL_ENTITIES_EXTRACTED = "count_entity_total_entities_extracted";
        protected const string INDEXSERVERLANGUAGE = "IndexServerLanguage";

        public virtual bool IsDataSource()
        {
            // An instance counts as a data source only when it has a positive entity extraction
            // policy id.
            return this.entityExtractionPolicyId > 0;
        }

        public virtual Tuple<List<Task>, BlockingCollection<SearchTextReq>> GetTaskDelegates(object input = null)
        {
            return GetTaskDelegatesImpl(input);
        }

        public virtual List<string> SelectContentAnalyzerResponseFields()
        {
            // These fields are kept alongside entity fields when FilterCAFields is on; see
            // FilterContentAnalyzerResponse.
            return new List<string>() { "CAState", IS_CA_RESULT, COUNT_ENTITY_TOTAL_ENTITIES_EXTRACTED };
        }

        /// <summary>
        /// Trims the content analyzer properties in place and leaves a null response unchanged.
        /// With FilterCAFields on, it keeps names starting with the entity prefix, ErrorCode,
        /// ErrorMessage and the fields from SelectContentAnalyzerResponseFields. With it off, only
        /// ErrorCode and ErrorMessage survive.
        /// </summary>
        public virtual void FilterContentAnalyzerResponse(ref PreviewResponse previewResponse)
        {
            const string function = "ContentIndexingEmailDatasource:FilterContentAnalyzerResponse";

            if (previewResponse == null )
            {
                return;
            }

            List<string> defaultFields = new List<string>() { ERROR_CODE, ERROR_MESSAGE };

            if (previewResponse?.CustomProperties?.nameValues?.Count > 0)
            {
                //filter from content analyzer for only active policy entities
                if (FilterCAFields)
                {
                    var CAResponseFields = this.SelectContentAnalyzerResponseFields();
                    if (CAResponseFields?.Count > 0)
                    {
                        defaultFields.AddRange(CAResponseFields);
                    }
                    IndexLogger.Logger.DebugLvl(function, 10, indexRequest.jobId, $"Applying filter");
                    // Names starting with "entities" already start with "entity". For example,
                    // {entity_ssn, CAState, foo} becomes {entity_ssn, CAState}.
                    previewResponse.CustomProperties.nameValues.RemoveAll(x => !x.name.StartsWith(ENTITY) && !x.name.StartsWith(ENTITIES) && !defaultFields.Contains(x.name));
                }
                else //if no plan is there then no need of persisting the custom properties of content analyzer
                {
                    IndexLogger.Logger.DebugLvl(function, 10, indexRequest.jobId, $"Planid is not set, clearing all except errorCode and errorMessage custom properties of content Analyzer.");
                    if (previewResponse?.CustomProperties?.nameValues?.Count > 0)
                    {
                        // For example, {entity_ssn, ErrorCode} becomes {ErrorCode}.
                        previewResponse.CustomProperties.nameValues.RemoveAll(x => !defaultFields.Contains(x.name));
                    }
                }
            }
        }


        /// <summary>
        /// Text stage. It takes requests from input in parallel, up to ParallelTextExtThread at a
        /// time, and adds enriched requests to output. Requests with no extraction type pass
        /// through unchanged. Requests that fail or get a null result from CreateText are dropped.
        /// A ContentIndexingException stops both stages and is rethrown once the loop ends.
        /// </summary>
        protected void TextGeneratorTask(BlockingCollection<SearchTextReq> output, BlockingCollection<SearchTextReq> input)
        {
            const string function = "IndexBasedCI:TextGeneratorTask";
            Exception cancelException = null;
            int processedDocsCnt = 0;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            try
            {
                ParallelOptions po = new ParallelOptions
                {
                    CancellationToken = _cts.Token,
                    MaxDegreeOfParallelism = ParallelTextExtThread
                };

                Parallel.ForEach(input.GetConsumingPartitioner(), po, req =>
                {
                    // Lets workers still running stop quickly after another worker cancels the
                    // shared source.
                    po.CancellationToken.ThrowIfCancellationRequested();
                    try
                    {
                        if (req.ExtractionType != 0)
                        {
                            Interlocked.Increment(ref TotalRunningExtractionThread);
                            IndexLogger.Logger.DebugLvl(function, 3, indexRequest.jobId, $"Total current running threads {Interlocked.Read(ref TotalRunningExtractionThread)} and batch:{CurrentBatchId} with remaining lock {_semaphoreSlim.CurrentCount}.");
                            var previewTextResp = CreateText(req);
                            if (previewTextResp != null)
                            {
                                if (!previewTextResp.Success)
                                {
                                    //Content Analyzer package is not installed exception, stop all the sub processes and return the request with SoftFailure error code.
                                    if (previewTextResp.ErrNo == 10012)
                                    {
                                        IndexLogger.Logger.DebugLvl(function, 1, "Cannot process on content analysis request because content analyzer package is not installed.");
                                        throw new ContentIndexingException("Content Analyzer package is not installed.", 3042);
                                    }
                                }

                                // FileContent is checked first, so when both flags are set only
                                // PreviewPath is checked. A missing path is only logged, and the
                                // item is still forwarded.
                                if ((req.ExtractionType & CEOperationType.FileContent) == CEOperationType.FileContent)
                                {
                                    if (string.IsNullOrEmpty(previewTextResp.PreviewPath) || !CVFile.Exists(previewTextResp.PreviewPath))
                                    {
                                        IndexLogger.Logger.DebugLvl(function, 4, indexRequest.jobId, $"previewTextResp.PreviewPath is empty");
                                    }
                                }
                                else if ((req.ExtractionType & CEOperationType.Text) == CEOperationType.Text)
                                {
                                    if (string.IsNullOrEmpty(previewTextResp.SearchTextPath) || !CVFile.Exists(previewTextResp.SearchTextPath))
                                    {
                                        IndexLogger.Logger.DebugLvl(function, 4, indexRequest.jobId, $"previewTextResp.SearchTextPath is empty");
                                    }
                                }


                                //custom properties with types can be null 
                                if (previewTextResp?.CustomProperties?.nameValues?.Count > 0)
                                {
                                    // Merges into the request's own map, which reqToAdd then
                                    // shares. If the request's CustomProperties is null, the
                                    // general catch below handles the error and the item is
                                    // dropped.
                                    req.CustomProperties.nameValues.AddRange(previewTextResp.CustomProperties.nameValues);
                                }

                                // ItemPath now holds the extracted text path, not the source path.
                                // The ErrNo from the response travels with the item to the insert
                                // stage.
                                SearchTextReq reqToAdd = new SearchTextReq
                                {
                                    ItemGuid = req.ItemGuid,
                                    VersionGuid = req.VersionGuid,
                                    ItemPath = previewTextResp.SearchTextPath,
                                    PreviewPath = previewTextResp.PreviewPath,
                                    ExtractionType = req.ExtractionType,
                                    CustomProperties = req.CustomProperties,
                                    IsJournal = req.IsJournal,
                                    GeoLocationTags = previewTextResp.GeoLocationTags,
                                    ErrNo = previewTextResp.ErrNo,
                                    SpecialFlags = req.SpecialFlags
                                };

                                if (!string.IsNullOrEmpty(previewTextResp.FaceDetectionResp))
                                {
                                    reqToAdd.FaceDetectionResponse = previewTextResp.FaceDetectionResp;
                                }
                                // Blocks while output already holds BufferSize items.
                                output.Add(reqToAdd);
                                // Counts only items that went through CreateText, not pass-through
                                // items.
                                Interlocked.Increment(ref processedDocsCnt);
                            }
                            else
                            {
                                // The item is not forwarded, so it is never inserted.
                                IndexLogger.Logger.DebugLvl(function, 1, indexRequest.jobId, "CreateText returned null for item {0} in batch:{1}", req.ItemGuid, CurrentBatchId);
                            }
                        }
                        else
                        {
                            output.Add(req);
                            IndexLogger.Logger.DebugLvl(function, 2, indexRequest.jobId, "Skipping CreateText for {0} based on input option for batch:{1}", req.ItemGuid, CurrentBatchId);
                        }
                    }
                    catch (ContentIndexingException cex)
                    {
                        // Public flag the caller can read after the tasks end to detect the
                        // failure.
                        this.FatalErrorOccured = true;
                        // Drains the stage's input so a producer blocked on the bounded collection
                        // can return.
                        ClearBlock(input);
                        IndexLogger.Logger.logException(function, cex);
                        cancelException = cex;
                        // Both stages use this token, so the insert stage also stops.
                        // Parallel.ForEach then ends with OperationCanceledException, which is
                        // caught below.
                        this._cts.Cancel();
                    }
                    catch (Exception ex)
                    {
                        // Any other error affects only this item. It is logged and dropped, and
                        // the loop continues.
                        IndexLogger.Logger.DebugLvl(function, 1, indexRequest.jobId, $"Failed during {nameof(CreateText)} call in batch:{CurrentBatchId} for path {req.ItemPath}, error:{ex.Message}");
                    }
                    finally
                    {
                        Interlocked.Decrement(ref TotalRunningExtractionThread);
                    }
                });
            }
            catch (OperationCanceledException)
            {
                IndexLogger.Logger.DebugLvl(function, 2, indexRequest.jobId, $"Operation Cancelled Exception raised for batch:{CurrentBatchId}");
                // Rethrows the stored error so the task faults with it. Cancellation without a
                // stored error ends the stage quietly.
                if (cancelException != null)
                {
                    throw cancelException;
                }
            }
            finally
            {
                sw.Stop();
                IndexLogger.Logger.DebugLvl(function, 2, indexRequest.jobId, $"Processing of {processedDocsCnt} documents for batch:{CurrentBatchId} took [{sw.ElapsedMilliseconds}] milliseconds");
                // Runs on success and on failure, so the insert stage's consuming loop can finish
                // instead of waiting forever.
                output.CompleteAdding();
            }
        }

        /// <summary>
        /// Insert stage. It stores requests from input in parallel, up to
        /// ParallelDocInsertExtThread at a time. A non-empty errorMessage, or any other exception,
        /// fails just that item. A ContentIndexingException flags a fatal error, drains input,
        /// cancels both stages and is rethrown.
        /// </summary>
        protected void InsertTextTask(BlockingCollection<SearchTextReq> input)
        {
            const string function = "IndexBasedCI:InsertTextTask";
            int insertDocsCnt = 0;
            Exception cancelException = null;
            long timeTaken = 0;
            try
            {
                ParallelOptions po = new ParallelOptions
                {
                    CancellationToken = _cts.Token,
                    MaxDegreeOfParallelism = ParallelDocInsertExtThread
                };

                Parallel.ForEach(input.GetConsumingPartitioner(), po, req =>
                {
                    po.CancellationToken.ThrowIfCancellationRequested();
                    try
                    {
                        var dStart = DateTime.Now.Ticks;
                        var resp = InsertText(req);
                        // Turns a reported insert error into an exception so it is logged in the
                        // general catch and not counted.
                        if (!string.IsNullOrEmpty(resp.errorMessage))
                        {
                            throw new Exception(resp.errorMessage);
                        }
                        // Elapsed ticks for this single insert.
                        dStart = (DateTime.Now.Ticks - dStart);
                        Interlocked.Add(ref timeTaken, dStart);
                        Interlocked.Increment(ref insertDocsCnt);
                    }
                    catch (ContentIndexingException cex)
                    {
                        this.FatalErrorOccured = true;
                        ClearBlock(input);
                        IndexLogger.Logger.logException(function, cex);
                        cancelException = cex;
                        this._cts.Cancel();
                    }
                    catch (Exception ex)
                    {
                        IndexLogger.Logger.DebugLvl(function, 1, indexRequest.jobId, $"Failed to insert text in batch:{CurrentBatchId} for item {req.ItemGuid} with error [{ex.Message}]");
                    }
                });
            }
            catch (OperationCanceledException)
            {
                IndexLogger.Logger.DebugLvl(function, 1, indexRequest.jobId, $"Operation Cancelled Exception raised for batch:{CurrentBatchId}");
                if (cancelException != null)
                {
                    throw cancelException;
                }
            }
            finally
            {
                // timeTaken adds up per-item time across parallel workers, so it is not wall-clock
                // time. Two parallel inserts of 50 ms each are reported as 100 ms.
                IndexLogger.Logger.DebugLvl(function, 2, indexRequest.jobId, $"Inserting {insertDocsCnt} documents for batch:{CurrentBatchId} took [{timeTaken / TimeSpan.TicksPerMillisecond}] milliseconds");
            }
        }

        #endregion

        /// <summary>
        /// Uses no operation type, so a subclient that takes the Exchange branch always maps to the
        /// Exchange type, not ExchangeOnline.
        /// </summary>
        public static ContentIndexingBase Create(int subclientId) => Create(subclientId, IndexOperationType.None);
        public static ContentIndexingBase Create(int subclientId, IndexOperationType opType)
        {
            const string functionName = "ContentIndexingBase:Create";
            ContentIndexingBase ciContent = null;

            IndexingClientType cliDataType;
            // For the application type matched here, the client type comes from opType and not
            // from GetIndexingClientType.
            if (new dmClient().GetAppTypeForSubClient(subclientId) == 137)
            {
                cliDataType = (opType == IndexOperationType.ExchangeOnline) ? IndexingClientType.ExchangeOnline : IndexingClientType.Exchange;
            }
            else
            {
                cliDataType = new dmClient().GetIndexingClientType(subclientId);
            }
            switch (cliDataType)
            {
                case DM2WebLib.IndexingClientType.EDGE_DRIVE:
                case DM2WebLib.IndexingClientType.EDGE_LAPTOP:
                case DM2WebLib.IndexingClientType.EDGE_FILE_SYSTEM:
                case DM2WebLib.IndexingClientType.EDGE_VIRTUAL_SERVER:
                    ciContent = new ContentIndexingEdge(subclientId);
                    break;

                case IndexingClientType.FileSystem:
                    ciContent = new ContentIndexingFileSystem(subclientId);
                    break;

                case IndexingClientType.Exchange:
                    ciContent = new ContentIndexingExchange(subclientId);
                    break;

                case IndexingClientType.ExchangeOnline:
                    ciContent = new ContentIndexingEmailDatasource(subclientId);
                    break;

                case DM2WebLib.IndexingClientType.OneDrive:
                    ciContent = new ContentIndexingOneDrive(subclientId);
                    break;

                case DM2WebLib.IndexingClientType.IndexingOnly:
                    ciContent = new ContentIndexingNoBackup(subclientId);
                    break;

                case DM2WebLib.IndexingClientType.VMWARE:
                    ciContent = new ContentIndexingVirtualMachine(subclientId);
                    break;

                default:
                    // No subclass matches this type, so Create returns null and callers must check
                    // for that.
                    IndexLogger.Logger.DebugLvl(functionName, 1, "ClientType not found for the subclientid {0}", subclientId);
                    break;
            }
            IndexLogger.Logger.DebugLvl(functionName, 4, "IndexingClientType is [{0}] for the subclientid {1}", cliDataType, subclientId);
            return ciContent;
        }

        /// <summary>
        /// Accepts every request by default. Subclasses can override this to prepare from the
        /// request.
        /// </summary>
        public virtual bool Initialize(CVCentralIndexItemReq request)
        {
            return true;
        }
    }

    /// <summary>
    /// One item as it moves through the pipeline. The text stage builds a new instance from
    /// CreateText's response and passes it to the insert stage.
    /// </summary>
    public class SearchTextReq
    {
        /// <summary>
        /// Holds the source path on input and the extracted text path after the text stage.
        /// </summary>
        public string ItemPath;
        public string PreviewPath;
        public string FaceDetectionResponse;
        public string ItemGuid;
        public string VersionGuid;
        public bool IsJournal;
        public NameValueMaps CustomProperties;
        /// <summary>
        /// Bit flags that choose the extraction. Zero makes the text stage skip CreateText.
        /// </summary>
        public CEOperationType ExtractionType;
        public string GeoLocationTags;
        /// <summary>
        /// Copied from the CreateText response by the text stage.
        /// </summary>
        public int ErrNo = 0;
        public int SpecialFlags = 0;
        /// <summary>
        /// This holds newly generated idx item xml from IndexingStudio.(Redact the content and adding that information to input item xml)
        /// </summary>
        public string IdxItemXML;
        public int DataType = 0;
    }
}
