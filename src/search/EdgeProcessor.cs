/*
 * Drives an indexing transaction for one client and subclient. It accepts a collect file, has a
 * parser turn it into request batches, sends each batch to the search index, and records progress
 * in a status XML file inside the transaction folder. The static Create picks the parallel
 * subclass for certain client types and this sequential class otherwise. AddRequest has to run
 * before InitiateProcess, because it stores the collect parameters that Parser, UpdateStatus and
 * Delete read. In the sequential path, ProcessRequests reads the batch XML files found in the
 * transaction folder, applies them one at a time, and deletes each one. A static lock guards every
 * status file read and write.
 */
using AppMsg;
using AppMsg.InfoRetrieval;
using CvDotNetCoreStub;
using DM2WebDB;
using DM2WebLib;
using System;
using System.Collections.Generic;
using System.IO;

namespace com.pelvevel.biz.search
{
    public class EdgeProcessor
    {
        private int clientId;

        /// <summary>
        /// Folder where this service will write the files
        /// </summary>
        private string destinationPath;

		private const string COLLECT_DUMP_FOLDER = "DumpCollect";

		private const string STATUS_FILE_NAME = "ProgressStatus.xml";

        /// <summary>
        /// Unique transaction ID
        /// </summary>
        private string transactionID;

        private DM2WebLib.Utils.PathImpl pathImpl;
		/// <summary>
		/// Output writer that WriteOutput opens lazily. It is closed at the end of ProcessRequests
		/// and in the parallel InitiateProcess.
		/// </summary>
		protected StreamWriter fs;

        /// <summary>
        /// Subclient ID of backup
        /// </summary>
        protected int subclientId;

        protected BaseCollectFileParser _parser;

        protected CollectParam collectParam;

		protected bool inMemoryParser;

		public bool AllowProcessingPendingBatch;

		public bool AllowParallelProcessing;

		/// <summary>
		/// True once parsing has reported blacklisted operations. From then on only those
		/// operations are sent, and only as blacklist marks.
		/// </summary>
		private bool BlacklistOperationDetected
		{
			get
			{
				return blacklistedOperations != null && blacklistedOperations.Count > 0;
			}
		}

		/// <summary>
		/// Built on first read from collectParam, so AddRequest must have run before this is read.
		/// Later changes to inMemoryParser do not affect a parser that already exists.
		/// </summary>
		protected BaseCollectFileParser Parser
		{
			get
			{
				if (_parser == null)
				{
					_parser = BaseCollectFileParser.Create(collectParam.CollectType, subclientId, clientId, collectParam.FilePath, TransactionPath, inMemoryParser, collectParam.IndexingOptions);
				}
				return _parser;
			}
		}

		/// <summary>
		/// EDGE_DRIVE clients get the parallel processor only for health-care object stores. The
		/// listed client types always get it, and every other type gets the sequential processor.
		/// </summary>
		public static EdgeProcessor Create(int clientId, int apid, string transactionID)
		{
			EdgeProcessor result = null;
			dmClient dmClient = new dmClient();
			IndexingClientType indexingClientType = dmClient.GetIndexingClientType(apid);
			if (indexingClientType == IndexingClientType.EDGE_DRIVE)
			{
				if (dmClient.IsHealthCareObjectStore(apid))
				{
					result = new EdgeParallelProcessor(clientId, apid, transactionID);
				}
				else
				{
					result = new EdgeProcessor(clientId, apid, transactionID);
				}
			}
			else
			{
				switch (indexingClientType)
				{
				case IndexingClientType.EXCHANGE_ONLINE:
				case IndexingClientType.SHAREPOINT_ONLINE:
				case IndexingClientType.OUTLOOK_EXCHANGE_SERVER:
				case IndexingClientType.SHAREPOINT_ON_PREMISE:
				case IndexingClientType.Regular_Exchange_Server:
				case IndexingClientType.Regular_SQL_DB:
				case IndexingClientType.Regular_NAS_fileserver:
				case IndexingClientType.NDMP_NAS_Server:
				case IndexingClientType.Regular_Azure_Blob:
				case IndexingClientType.NAS_Blob:
					result = new EdgeParallelProcessor(clientId, apid, transactionID);
					break;
				default:
					result = new EdgeProcessor(clientId, apid, transactionID);
					break;
				}
			}
			return result;
		}

		public string TransactionID
		{
			get
			{
				return transactionID;
			}
		}

		/// <summary>
		/// For transaction T1 this is &lt;TransactionPath&gt;/T1.txt. It receives FetchGUID results
		/// and becomes the status message once processing is done.
		/// </summary>
		public string OutputFilePath
		{
			get
			{
				string text = transactionID + ".txt";
				return Path.Combine(TransactionPath, text);
			}
		}

		/// <summary>
		/// Rejects the request when a different transaction folder already exists for this client
		/// and subclient, unless parallel processing is allowed. Otherwise it stores the parameters
		/// and writes a ProcessPending status.
		/// </summary>
		public void AddRequest(CollectParam collectParam)
		{
			string text = "EdgeProcessor:AddRequest";
			if (!string.IsNullOrEmpty(RunningTransactionID) && RunningTransactionID != TransactionID && !AllowParallelProcessing)
			{
				throw new Pelvevel.InfoRetrieval.ExistingFilePathException(string.Format("Another transaction already exists for this client:{0}, subclient:{1}", clientId, subclientId));
			}
			this.collectParam = collectParam;
			if (!Directory.Exists(TransactionPath))
			{
				Directory.CreateDirectory(TransactionPath);
			}
			UpdateStatus(ProcessingStatus.ProcessPending, 0L, 0L, null);
			IndexBatchLogger.Logger.DebugLvl(text, 1, "Received request for client:{0}, subclient:{1}, transaction ID:{2}", new object[]
			{
				clientId,
				subclientId,
				transactionID
			});
		}

		private DefaultXMLSerializer serializer = new DefaultXMLSerializer();

		private List<CollectOperation> blacklistedOperations = new List<CollectOperation>();

        /// <summary>
        /// The parallel subclass sets this to false, so only the sequential path removes the
        /// collect file after parsing.
        /// </summary>
        public bool DeleteCollectAfterProcessing = true;

		/// <summary>
		/// Protected so that instances come from Create. The destination root comes from the
		/// configured restore folder.
		/// </summary>
		protected EdgeProcessor(int clientId, int apid, string transactionID)
		{
			Initialize(clientId, apid, dmConf.getRestoreFolderPath(), transactionID);
		}

		/// <summary>
		/// Layout is
		/// &lt;destination&gt;/EdgeCollect/&lt;subclientId&gt;/&lt;clientId&gt;/&lt;transactionID&gt;.
		/// The folder is created whenever it is missing, so even a status read creates it.
		/// </summary>
		public string TransactionPath
		{
			get
			{
				string text = TransactionRoot;
				text = Path.Combine(text, transactionID);
				if (!Directory.Exists(text))
				{
					Directory.CreateDirectory(text);
				}
				return text;
			}
		}

		/// <summary>
		/// Layout is
		/// &lt;destination&gt;/EdgeCollect/DumpCollect/&lt;subclientId&gt;/&lt;transactionID&gt;_&lt;clientId&gt;,
		/// and the folder is created on read.
		/// </summary>
		public string CollectDumpPath
		{
			get
			{
				string processingRoot = GetProcessingRoot(destinationPath);
				string text = TransactionID + "_" + clientId;
				string text2 = Path.Combine(processingRoot, "DumpCollect", subclientId.ToString(), text);
				if (!Directory.Exists(text2))
				{
					Directory.CreateDirectory(text2);
				}
				return text2;
			}
		}

		/// <summary>
		/// Returns a ProcessFailed status when the transaction ID is empty or the status file does
		/// not exist, so having no record reads as a failure. Otherwise it reads the file under the
		/// shared lock.
		/// </summary>
		public ProgressStatus Status
		{
			get
			{
				ProgressStatus result = new ProgressStatus
				{
					status = ProcessingStatus.ProcessFailed
				};
				string text = "IndexBatchProcessor::Status";
				if (!string.IsNullOrEmpty(transactionID))
				{
					lock (sync)
					{
						string text2 = Path.Combine(TransactionPath, "ProgressStatus.xml");
						IndexBatchLogger.Logger.DebugLvl(text, 5, "Status file path: [" + text2 + "]", Array.Empty<object>());
						if (File.Exists(text2))
						{
							result = serializer.Deserialize<ProgressStatus>(text2);
						}
						else
						{
							IndexBatchLogger.Logger.DebugLvl(text, 2, "File [" + text2 + "] does not exist", Array.Empty<object>());
						}
					}
				}
				else
				{
					IndexBatchLogger.Logger.DebugLvl(text, 2, "Transaction Id is empty", Array.Empty<object>());
				}
				return result;
			}
		}

		private string TransactionRoot
		{
			get
			{
				return Path.Combine(Path.Combine(GetProcessingRoot(destinationPath), subclientId.ToString()), clientId.ToString());
			}
		}

		public static string GetProcessingRoot(string root)
		{
			return Path.Combine(root, "EdgeCollect");
		}

		/// <summary>
		/// Uses the name of the first subfolder under the client folder as the running transaction.
		/// It returns an empty string when there is none or when listing fails.
		/// </summary>
		public string RunningTransactionID
		{
			get
			{
				string text = "EdgeProcessor:GetRunningTransaction";
				string text2 = TransactionRoot;
				string result = string.Empty;
				try
				{
					if (Directory.Exists(text2))
					{
						DirectoryInfo directoryInfo = new DirectoryInfo(text2);
						DirectoryInfo[] directories = directoryInfo.GetDirectories();
						if (directories.Length != 0)
						{
							result = directories[0].Name;
						}
					}
				}
				catch (Exception ex)
				{
					IndexBatchLogger.Logger.logException(text, ex);
				}
				return result;
			}
		}

		/// <summary>
		/// An empty transaction ID is replaced with the running one. That lookup reads
		/// TransactionRoot, so clientId, subclientId and destinationPath must be assigned first, as
		/// they are above.
		/// </summary>
		private void Initialize(int clientId, int apid, string destination, string transactionID)
		{
			this.clientId = clientId;
			subclientId = apid;
			destinationPath = destination;
			if (string.IsNullOrEmpty(transactionID))
			{
				transactionID = RunningTransactionID;
			}
			this.transactionID = transactionID;
			// Splits item paths with the subclient's own delimiter; UpdateUnderNew and
			// ProcessRequests rely on this.
			pathImpl = new DM2WebLib.Utils.PathImpl(new dmClient().GetDelimiter(apid));
			AllowProcessingPendingBatch = true;
			inMemoryParser = false;
		}

		/// <summary>
		/// Throttling (3039) is rethrown without a status write, because
		/// ParseAndCreateRequestObjects has already recorded ProcessThrottled. Any other exception
		/// overwrites the status with ProcessFailed and zero counts, then rethrows. Process catches
		/// its own errors, so only parsing failures reach these handlers.
		/// </summary>
		public virtual void InitiateProcess()
		{
			try
			{
				string text = "EdgeProcessor:InitiateProcess";
				if (ParseAndCreateRequestObjects())
				{
					IndexBatchLogger.Logger.DebugLvl(text, 1, "Parsing complete for:{0}, transaction ID:{1}", new object[]
					{
						collectParam.FilePath,
						transactionID
					});
					Process();
				}
			}
			catch (CustomException ex) when (ex.ErrorCode == 3039)
			{
				throw;
			}
			catch
			{
				UpdateStatus(ProcessingStatus.ProcessFailed, 0L, 0L, null);
				throw;
			}
		}

		/// <summary>
		/// Maps an operation to one SearchImpl call and returns that call's error response, where
		/// null means success. An operation without a case returns null.
		/// </summary>
		protected virtual GenericResp ProcessEachRequest(CVCentralIndexItemReq req, CollectOperation op)
		{
			SearchImpl searchImpl = new SearchImpl();
			GenericResp result = null;
			switch (op)
			{
			case CollectOperation.FetchGUID:
			{
				// GUIDs are written to the output file only when the response has no error.
				CVCentralIndexItemResp cvcentralIndexItemResp = searchImpl.FetchGUID(req);
				result = cvcentralIndexItemResp.error;
				if (result == null)
				{
					WriteOutput(cvcentralIndexItemResp);
				}
				break;
			}
			case CollectOperation.UpdatePath:
			{
				result = searchImpl.UpdatePath(req);
				break;
			}
            // Parent GUIDs are resolved before the paths are updated. The distinct parent folders
            // of the items are looked up in one FetchGUID request, and each item's parentGuid is
            // set from the result. For example, items a/x and a/y cause a single lookup for a.
            case CollectOperation.UpdateUnderNew:
			{
				HashSet<string> hashSet = new HashSet<string>();
				foreach (CVCentralIndexItem cvcentralIndexItem in req.indexItems)
				{
					hashSet.Add(pathImpl.GetDirectoryName(cvcentralIndexItem.itemPath));
				}
				CVCentralIndexItemReq cvcentralIndexItemReq = new CVCentralIndexItemReq();
				cvcentralIndexItemReq.appId = req.appId;
				cvcentralIndexItemReq.indexItems = new List<CVCentralIndexItem>();
				using (HashSet<string>.Enumerator enumerator2 = hashSet.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						string path = enumerator2.Current;
						CVCentralIndexItem cvcentralIndexItem2 = new CVCentralIndexItem();
						cvcentralIndexItem2.itemPath = path;
						cvcentralIndexItem2.datatype = 4;
						cvcentralIndexItemReq.indexItems.Add(cvcentralIndexItem2);
					}
				}
                CVCentralIndexItemResp cvcentralIndexItemResp2 = searchImpl.FetchGUID(cvcentralIndexItemReq);
				// Matching ignores case. A parent missing from the response makes the indexer
				// throw KeyNotFoundException, which ends the operation.
				Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				foreach (CVCentralIndexItem cvcentralIndexItem3 in cvcentralIndexItemResp2.indexItems)
				{
					dictionary[cvcentralIndexItem3.itemPath] = cvcentralIndexItem3.guid;
				}
				foreach (CVCentralIndexItem cvcentralIndexItem4 in req.indexItems)
				{
					cvcentralIndexItem4.parentGuid = dictionary[pathImpl.GetDirectoryName(cvcentralIndexItem4.itemPath)];
				}
				result = searchImpl.UpdatePath(req);
				break;
			}
			case CollectOperation.DeleteItems:
			{
				result = searchImpl.DeleteItems(req);
				break;
			}
			case CollectOperation.InsertNewItems:
			{
				result = searchImpl.InsertNewItems(req, false);
				break;
			}
			case CollectOperation.UpdateMetadata:
			{
				result = searchImpl.UpdateMetadata(req);
				break;
			}
			case CollectOperation.InsertExtents:
			{
				result = searchImpl.InsertExtents(req);
				break;
			}
			// For the browse index the update is sent twice, once to the browse core and once to
			// the search core; a browse core failure is returned without the search core update.
			case CollectOperation.UpdateSpecificVersion:
			{
				if (req.indexingOptions.coreType == IndexCoreType.IC_BROWSE_INDEX)
				{
					req.indexingOptions.coreType = IndexCoreType.IC_BROWSE_INDEX;
					req.indexingOptions.versionFlag = VersionFlags.UPDATE_DEL_FLAGS;
					result = searchImpl.UpdateMetadata(req);
					if (result != null && result.errorCode > 0 && result.errorCode != 3020)
					{
						break;
					}
					// The request's indexing options are changed in place, so after this call they
					// keep the search-core setting.
					req.indexingOptions.coreType = IndexCoreType.IC_SEARCH_INDEX;
					req.indexingOptions.versionFlag = VersionFlags.UPDATE_DEL_FLAGS;
					result = searchImpl.UpdateMetadata(req);
				}
				else
				{
					req.indexingOptions.versionFlag = VersionFlags.UPDATE_DEL_FLAGS;
					result = searchImpl.UpdateMetadata(req);
				}
				break;
			}
			case CollectOperation.ReplaceItems:
			{
				result = searchImpl.UpdatePath(req);
				break;
			}
			}
			return result;
		}

		/// <summary>
		/// Takes total and processed from the saved status, so a partly processed transaction
		/// resumes its counts, then runs the batches inside a MethodDiag scope. Errors are logged
		/// and recorded as ProcessFailed instead of being thrown.
		/// </summary>
		public void Process()
		{
			long num = 0L;
			try
			{
				ProgressStatus status = Status;
				num = status.total;
				int num2 = 86400000;
				using (MethodDiag methodDiag = new MethodDiag("EdgeProcessor:Process", EdgeOperationType.Backup, subclientId, null, null, "Mutex_Bulk_Process_", num2))
				{
					methodDiag.EnableTransactionLog = false;
					ProcessRequests(num, status.processed);
				}
			}
			catch (Exception e)
			{
				IndexBatchLogger.Logger.logException("EdgeProcessor:Process", e);
				UpdateStatus(ProcessingStatus.ProcessFailed, num, 0L, null);
			}
		}

		/// <summary>
		/// When the saved status is Processing or ProcessPartial, parsing is skipped and the
		/// existing batches are reused. Otherwise the parser runs and its blacklisted operations
		/// are kept. Errors write a throttled or failed status and rethrow. The parser is closed
		/// either way, and the collect file is removed or dumped only when parsing did not throw.
		/// </summary>
		protected bool ParseAndCreateRequestObjects()
		{
			string text = "EdgeProcessor:ParseAndCreateRequestObjects";
			bool result = false;
			System.Diagnostics.Stopwatch stopwatch = null;
			try
			{
				ProgressStatus status = Status;
				ProcessingStatus status2 = status.status;
				if (status2 == ProcessingStatus.Processing || status2 == ProcessingStatus.ProcessPartial)
				{
					IndexBatchLogger.Logger.DebugLvl(text, 1, "Found pending collects which was partially processed :{0}, file path:{1}", new object[]
					{
						TransactionID,
						status.parameter
					});
					result = true;
				}
				else
				{
					stopwatch = System.Diagnostics.Stopwatch.StartNew();
                    Parser.Process();
					blacklistedOperations = Parser.BlacklistedOperations;
					result = true;
				}
			}
            catch (CustomException ex)
            {
                IndexBatchLogger.Logger.logException(text, ex);
				if (ex.ErrorCode == 3039)
				{
					UpdateStatus(ProcessingStatus.ProcessThrottled, 0L, 0L, ex.Message);
				}
				else
				{
					UpdateStatus(ProcessingStatus.ProcessFailed, 0L, 0L, ex.Message);
				}
				throw;
            }
			catch (Exception ex)
			{
                IndexBatchLogger.Logger.DebugLvl(text, 1, "Failed to parse the file:{0}, error:{1}", new object[]
                {
                    Status.parameter,
                    ex.Message
                });
				UpdateStatus(ProcessingStatus.ProcessFailed, 0L, 0L, null);
				throw;
			}
			finally
			{
				Parser.Close();
			}
			if (DeleteCollectAfterProcessing)
			{
				Delete(collectParam.FilePath, true);
			}
			if (stopwatch != null)
			{
				stopwatch.Stop();
				IndexBatchLogger.Logger.DebugLvl(text, 0, "Time taken {0}, to parse collect: {1}", new object[]
				{
					stopwatch.Elapsed,
					collectParam.FilePath
				});
			}
			return result;
		}

		private bool IsBlacklistOperation(CollectOperation op)
		{
			bool result = false;
			if (BlacklistOperationDetected)
			{
				result = blacklistedOperations.Contains(op);
			}
			return result;
		}

		/// <summary>
		/// Reports the blacklisting in two ways, to the server database and by email. Each outcome
		/// is only logged, and a failure in one does not stop the other.
		/// </summary>
		private void NotifySyncBlackList()
		{
			if (new dmWebServer().blackListEdgeDriveClients(subclientId, new List<int>
			{
				clientId
			}, BlackListOperation.ADD))
			{
				IndexBatchLogger.Logger.DebugLvl("IndexBatchProcessor:NotifySyncBlackList", 4, "Successfully updated CS DB to blacklist subclient {0} and client {1}", new object[]
				{
					subclientId,
					clientId
				});
			}
			else
			{
				IndexBatchLogger.Logger.DebugLvl("IndexBatchProcessor:NotifySyncBlackList", 1, "Failed to update CS DB to blacklist subclient {0} and client {1}", new object[]
				{
					subclientId,
					clientId
				});
			}
			if (new EmailUtil().NotifySyncBlackList(clientId, subclientId))
			{
				IndexBatchLogger.Logger.DebugLvl("IndexBatchProcessor:NotifySyncBlackList", 1, "Successfully notified user by email  about blacklisting subclient {0} and client {1}", new object[]
				{
					subclientId,
					clientId
				});
				return;
			}
			IndexBatchLogger.Logger.DebugLvl("IndexBatchProcessor:NotifySyncBlackList", 1, "Failed to notify user by email about blacklisting subclient {0} and client {1}", new object[]
			{
				subclientId,
				clientId
			});
		}

		/// <summary>
		/// Instead of applying the operation, tags every item with BLACKLISTED=true and this client
		/// ID, creating the property list if it is missing, and sends a metadata update.
		/// </summary>
		private GenericResp MarkBlacklist(CVCentralIndexItemReq req)
		{
			foreach (CVCentralIndexItem cvcentralIndexItem in req.indexItems)
			{
				if (cvcentralIndexItem.customProperties == null)
				{
					cvcentralIndexItem.customProperties = new NameValueMaps
					{
						nameValues = new List<NameValueMap>()
					};
				}
				cvcentralIndexItem.customProperties.nameValues.Add(new NameValueMap
				{
					name = "BLACKLISTED",
					value = "true"
				});
				cvcentralIndexItem.customProperties.nameValues.Add(new NameValueMap
				{
					name = "TRANS_CLIENT_ID",
					value = clientId.ToString()
				});
			}
			return new SearchImpl().UpdateMetadata(req);
		}

		/// <summary>
		/// Applies each .xml file in the transaction folder except the status file. File names take
		/// the form &lt;prefix&gt;_&lt;Operation&gt;.xml, for example B1_DeleteItems.xml, which
		/// yields DeleteItems.
		/// </summary>
		private void ProcessRequests(long totalItems, long processed)
		{
			string text = "EdgeProcessor:ProcessRequests";
			ProcessingStatus status = ProcessingStatus.Processing;
			System.Diagnostics.Stopwatch stopwatch = null;
			try
			{
				stopwatch = System.Diagnostics.Stopwatch.StartNew();
				IndexBatchLogger.Logger.DebugLvl(text, 2, "Index updation started for transaction ID:{0}", new object[]
				{
					transactionID
				});
				foreach (string filepath in Directory.GetFiles(TransactionPath))
				{
					string fileName = CVFile.GetFileInfo(filepath, true, false)?.FileName ?? string.Empty;
					if (filepath.ToLower().EndsWith(".xml") && !fileName.Equals("ProgressStatus.xml", StringComparison.CurrentCultureIgnoreCase))
					{
						IndexBatchLogger.Logger.DebugLvl(text, 10, "Filepath: [" + filepath + "]", Array.Empty<object>());
						string[] array2 = pathImpl.GetFileName(filepath).Split(new char[]
						{
							'_'
						});
						// A file whose name does not split into exactly two parts is not applied,
						// but it is still deleted below.
						if (array2.Length == 2)
						{
							CVCentralIndexItemReq req = serializer.Deserialize<CVCentralIndexItemReq>(filepath);
							string value = array2[1].Replace(".xml", string.Empty);
							// Enum.Parse throws for an unknown name, which ends the loop and marks
							// the job failed.
							CollectOperation collectOperation = (CollectOperation)Enum.Parse(typeof(CollectOperation), value);
							GenericResp genericResp = null;
							if (BlacklistOperationDetected)
							{
								if (IsBlacklistOperation(collectOperation))
								{
									IndexBatchLogger.Logger.DebugLvl(text, 2, "Blacklisting items for operation {0}", new object[]
									{
										collectOperation
									});
									genericResp = MarkBlacklist(req);
								}
								else
								{
									IndexBatchLogger.Logger.DebugLvl(text, 2, "Ignoring operation {0} since blacklist operation detected", new object[]
									{
										collectOperation
									});
								}
							}
							else
							{
								genericResp = ProcessEachRequest(req, collectOperation);
							}
							// A null response or error code 3020 counts as success. Any other
							// positive code throws, which leaves the remaining files in place.
							if (genericResp != null && genericResp.errorCode > 0 && genericResp.errorCode != 3020)
							{
								throw new CustomException(genericResp.errorCode, genericResp.errorMessage);
							}
							// Items of operations skipped in blacklist mode are counted here as
							// well.
							processed += req.indexItems.Count;
						}
						// Progress is written after each file, except in blacklist mode, where the
						// final status is forced to failed.
						if (!BlacklistOperationDetected)
						{
							UpdateStatus(status, totalItems, processed, null);
						}
						// Removing each handled file, or moving it to the dump folder, keeps a
						// resumed run from applying it again.
						Delete(filepath, true);
					}
				}
				status = ProcessingStatus.ProcessDone;
			}
			catch (Exception e)
			{
				IndexBatchLogger.Logger.logException(text, e);
				status = ProcessingStatus.ProcessFailed;
			}
			finally
			{
				if (fs != null)
				{
					fs.Close();
				}
			}
			if (stopwatch != null)
			{
				stopwatch.Stop();
				IndexBatchLogger.Logger.DebugLvl(text, 0, "Time taken to process collect {0}:{1}", new object[]
				{
					collectParam.FilePath,
					stopwatch.Elapsed
				});
			}
			// Blacklist mode reports the blacklisting and always ends as ProcessFailed with zero
			// processed, whatever the loop's result.
			if (BlacklistOperationDetected)
			{
				NotifySyncBlackList();
				IndexBatchLogger.Logger.DebugLvl(text, 1, "Marking job as failed since blacklist operation detected ", Array.Empty<object>());
				UpdateStatus(ProcessingStatus.ProcessFailed, totalItems, 0L, null);
			}
			else
			{
				UpdateStatus(status, totalItems, processed, null);
			}
		}

		/// <summary>
		/// Opens the output file on first use and keeps the writer in fs. AutoFlush pushes each
		/// line out as soon as it is written. Each returned item adds one line built from its GUID,
		/// parent GUID and processing info.
		/// </summary>
		protected void WriteOutput(CVCentralIndexItemResp resp)
		{
			if (fs == null)
			{
				string file = OutputFilePath;
				fs = CvStreamWriter.Create(file, true);
				fs.AutoFlush = true;
			}
			foreach (CVCentralIndexItem cvcentralIndexItem in resp.indexItems)
			{
				fs.WriteLine(CollectFileParser.CreateOutputString(cvcentralIndexItem.guid, cvcentralIndexItem.parentGuid, cvcentralIndexItem.processingInfo));
			}
		}

		/// <summary>
		/// When keeping collect data is enabled, the path is moved into the dump folder instead of
		/// being deleted. A file keeps its name there and replaces any earlier copy. Failures are
		/// logged and swallowed, so a leftover file does not stop processing.
		/// </summary>
		public void Delete(string path, bool isFile)
		{
			try
			{
				IndexBatchLogger.Logger.DebugLvl("IndexBatchProcessor::Delete", 4, string.Format("File to be deleted: [{0}], isFile: [{1}]", path, isFile), Array.Empty<object>());
				if (dmConf.IsKeepCollectDataEnabled())
				{
					string text = CollectDumpPath;
					if (isFile)
					{
						text = Path.Combine(text, Path.GetFileName(path));
					}
					if (File.Exists(text))
					{
						File.Delete(text);
					}
					Directory.Move(path, text);
				}
				else if (!isFile)
				{
					Directory.Delete(path);
				}
				else
				{
					File.Delete(path);
				}
			}
			catch (Exception e)
			{
				IndexBatchLogger.Logger.logException("EdgeProcessor:Delete", e);
			}
		}

		/// <summary>
		/// Fills in a default message when none is given. For Processing the percentage is
		/// truncated, so 37 of 120 gives 30.8, shown as 30%, and a total of 0 gives 0%. It reads
		/// collectParam, so it needs AddRequest to have run first.
		/// </summary>
		protected void UpdateStatus(ProcessingStatus status, long total, long processed, string statusMsg = null)
		{
			ProgressStatus progressStatus = new ProgressStatus();
			progressStatus.status = status;
			progressStatus.statusMsg = statusMsg;
			if (string.IsNullOrEmpty(progressStatus.statusMsg))
			{
				switch (status)
				{
				case ProcessingStatus.ProcessPending:
					progressStatus.statusMsg = string.Format("Request received for:{0}", collectParam.FilePath);
					break;
				case ProcessingStatus.Processing:
				{
					long num = 0L;
					if (total != 0L)
					{
						num = (long)((double)processed / total * 100.0);
					}
					progressStatus.statusMsg = string.Format("Processed:{0}%", num);
					break;
				}
				case ProcessingStatus.ProcessDone:
					progressStatus.statusMsg = OutputFilePath;
					break;
				case ProcessingStatus.ProcessFailed:
					progressStatus.statusMsg = "Failed to process";
					break;
				case ProcessingStatus.ProcessPartial:
					progressStatus.statusMsg = "Parsing done for collect file, waiting for other jobs to complete";
					break;
				case ProcessingStatus.ProcessThrottled:
					progressStatus.statusMsg = "Request got throttled";
					break;
				}
			}
			progressStatus.parameter = collectParam.FilePath;
			progressStatus.total = total;
			progressStatus.processed = processed;
			progressStatus.collectType = collectParam.CollectType;
			WriteStatus(progressStatus);
		}

		/// <summary>
		/// Replaces the whole status file under the same static lock that Status uses. Within this
		/// process, a read and a write never overlap.
		/// </summary>
		public void WriteStatus(ProgressStatus statusObj)
		{
			string text = Path.Combine(TransactionPath, "ProgressStatus.xml");
			string text2 = "IndexBatchProcessor::WriteStatus";
			lock (sync)
			{
				serializer.Serialize<ProgressStatus>(statusObj, text);
			}
			IndexBatchLogger.Logger.DebugLvl(text2, 2, string.Concat(new string[]
			{
				string.Format("Time: [{0}], Transaction: [{1}], Processed: {2}, Total: [{3}], CollectType: [{4}], ", new object[]
				{
					DateTime.Now.ToString(DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss:ffff")),
					TransactionID,
					statusObj.processed,
					statusObj.total,
					statusObj.collectType
				}),
				"File [",
				text,
				"] ",
				File.Exists(text) ? "exists" : "does not exists"
			}), Array.Empty<object>());
		}

		/// <summary>
		/// Static, so one lock is shared by every processor instance and covers the status files of
		/// all transactions.
		/// </summary>
		private static object sync = new object();
    }
}
