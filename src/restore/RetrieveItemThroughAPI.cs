/*
 * Resolves an archived item described by an open-file request into a local recalled file, then
 * returns that file's content in chunks or just its name and size. The constructor turns the
 * request's file parameters and encoded URL into archive identifiers: commcell, archive file id
 * and offset, and item GUID. StartRetrieve then serialises work per item with a named mutex and
 * reads the item's result-set row through CheckDownloadStatus. TakeActionOnStatus then recalls the
 * item, waits for another request's recall, or reads the already restored file. Recall and polling
 * run on a worker thread that InitiateThread bounds by the configured timeout, and the worker
 * reports back only through the shared state, threadException, destinationPath and cachedItemPath
 * fields. A separate static Retrieve calls the native recall library directly for one archive file
 * location.
 */
using System;
using System.Text;
using System.IO;
using System.Globalization;
using System.Threading;
using System.Linq;
using System.Collections.Generic;
using Pelvevel.Messaging.RecallService;
using DM2ContentIndexingDataContract;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.Utils;
using System.Runtime.InteropServices;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.common;
using com.pelvevel.biz.downloadFile;
using com.pelvevel.biz.search;
using com.pelvevel.biz.mail.converterjobs;

namespace com.pelvevel.biz.restore
{
    /// <summary>
    /// Each instance serves one item: the constructor runs InitRetrieveItemThroughAPI before
    /// StartRetrieve can be used. The instance fields carry paths and status between the calling
    /// thread and the worker thread without any lock.
    /// </summary>
    public  class RetrieveItemThroughAPI : IDownloadStatusChecker
    {
        /// <summary>
        /// Set from the IGNORE_CACHE file parameter; when true, StartRetrieve skips the status
        /// lookup and submits a recall as if no row existed, which inserts a new row.
        /// </summary>
        private bool _ignoreCache = false;
        private string originalMessagePath;
        private string destinationPath;
        private string restoredMessagePath;
        private string cachedItemPath;
        private string itemURL;
        private string userGuid;
        private int fileOffset;
        private DownloadState state;
        private Exception threadException;
        private string downloadPath;
        public string turboGuid { get; set; }
        public string documentId { get; set; }

        public string CommCellNo { get; set; }
        public string AFileID { get; set; }
        public string AFileOffset { get; set; }
        public string AFileKey { get; set; }
        public string FileName { get; set; }

        /// <summary>
        /// True only when the URL carried an archive file number above zero; together with
        /// turboGuidAvailable it decides whether any result-set row is read or written.
        /// </summary>
        private bool archiveFileInfoAvailable { get; set; }

        public int appId { get; set; }

        /// <summary>
        /// Field initialisers read these settings once per instance; timeout bounds both the worker
        /// join and the polling loop, and Timeout.Infinite (-1) lifts both limits.
        /// </summary>
        int timeout = GetTimeoutInMSForRetrieveAPI();
        int pollInterval = GetRetrievePollIntervalInMS();
        /// <summary>
        /// A value of zero or less makes StartRetrieve fall back to timeout for its mutex wait.
        /// </summary>
        int mutexTimeout = DM2WebLib.dmConf.GetMutexTimeoutInMSForRetrieveAPI();
        private const int CURR_SRCPATH_FORMAT_VER = 1;
        private string containerGuid = string.Empty;
        /// <summary>
        /// Attribute sent with every status write after the first insert; CheckDownloadStatus
        /// replaces it with the stored attribute unless the stored one is one of the two upload
        /// states.
        /// </summary>
        private EDMContainerItemAttribute attribute = EDMContainerItemAttribute.eREVIEWSET_ATTR_ITEM_UPLOAD_TO_IDX_PENDING;
        private DM2WebLib.EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();
        public const string RECALL_FOLDER = "CVRecall";
        /// <summary>
        /// Chosen from the RESPONSE_TYPE file parameter; only ByteData makes GetFileContent return
        /// a data chunk, and any other value yields file name and size only.
        /// </summary>
        private RecallResponseType responseType = RecallResponseType.Default;
        /// <summary>
        /// When set, the URL gets the streaming flag, a restored root whose part is missing is
        /// reported as ready for concurrent read, and IsRecalledFileEmpty does nothing.
        /// </summary>
        private bool _supportConcurrentRead = false;

        public bool turboGuidAvailable
        {
            get
            {
                return !string.IsNullOrWhiteSpace(turboGuid);
            }
        }

        /// <summary>
        /// Path that content is read from; CheckDownloadStatus, PollForDownloadStatus and Process
        /// all overwrite it, so its value depends on which branch StartRetrieve took.
        /// </summary>
        public string DownloadPath
        {
            get
            {
                return destinationPath;
            }
        }
        /// <summary>
        /// Folder handed to the recall service; Process fills it when empty, and
        /// CheckDownloadStatus sets it to the folder of an already restored root item.
        /// </summary>
        public string RecallDirectory
        {
            get
            {
                return downloadPath;
            }
        }

        /// <summary>
        /// Outcome the worker leaves in state; InitiateThread presets Timedout, so a worker that
        /// never finishes in time, or never assigns state, counts as a timeout.
        /// </summary>
        private enum DownloadState
        {
            Failed,
            Succeeded,
            Timedout
        }

        /// <summary>
        /// When true, StartRetrieve still recalls or polls, but TakeActionOnStatus returns null
        /// instead of reading content.
        /// </summary>
        public bool SkipDataRead { get; set; }

        /// <summary>
        /// The non-short-circuit | evaluates both sides; neither has side effects, so the result is
        /// simply whether archive file info or an item GUID is known.
        /// </summary>
        public bool isMinInfoAvailableForDBForRecall()
        {
            return archiveFileInfoAvailable | turboGuidAvailable;
        }
        /// <summary>
        /// Keeps the name of the last parameter whose id maps to URL; ids with no enum name give
        /// null from Enum.GetName and are skipped. The streaming flag is appended only to a
        /// non-empty URL, so an empty URL stays empty.
        /// </summary>
        private string GetEncodedURL(OpenFileReq request, bool supportConcurrentRead = false)
        {
            string url = string.Empty;
            if (request != null)
            {
                if (request.fileParams != null)
                {
                    foreach (var param in request.fileParams)
                    {
                        string name = "";
                        name = Enum.GetName(typeof(eOpenFileParams), param.id);
                        if (!string.IsNullOrEmpty(name))
                        {
                            if (eOpenFileParams.URL.ToString().Equals(name))
                            {
                                url = param.name;
                            }
                        }
                    }
                }
                if (supportConcurrentRead && !string.IsNullOrEmpty(url))
                {
                    url += "&streaming=1";
                }
            }
            return url;
        }
        /// <summary>
        /// Copies the document id and GUID parameters into their properties; a repeated id
        /// overwrites the earlier value, and null entries or ids outside the enum are ignored.
        /// </summary>
        private void SetDocumentIdentifiers(OpenFileReq request)
        {
            if (request != null && request.fileParams != null && request.fileParams.Count > 0)
            {
                foreach (var param in request.fileParams)
                {
                    if (param != null && typeof(eOpenFileParams).IsEnumDefined(param.id))
                    {
                        eOpenFileParams id = (eOpenFileParams)param.id;
                        if (id == eOpenFileParams.DOCUMENT_ID) documentId = param.name;
                        else if (id == eOpenFileParams.PELVEVEL_GUID) turboGuid = param.name;
                    }
                }
            }
        }

        /// <summary>
        /// Order matters here: identifiers are set before InitializeComponent, which takes the GUID
        /// from the URL only when no GUID parameter was given. request and request.userInformation
        /// must not be null.
        /// </summary>
        public void InitRetrieveItemThroughAPI(OpenFileReq request, bool supportConcurrentRead = false)
        {
            _supportConcurrentRead = supportConcurrentRead;
            responseType = GetResponseType(request);
            ReadIgnoreCache(request);
            appTypeId = request.appTypeId;
            SetDocumentIdentifiers(request);
            InitializeComponent(GetEncodedURL(request, supportConcurrentRead), request.offset, request.userInformation.userGuid);
        }
        public RetrieveItemThroughAPI(OpenFileReq request, bool supportConcurrentRead = false)
        {
            InitRetrieveItemThroughAPI(request, supportConcurrentRead);

        }
        /// <summary>
        /// bool.TryParse accepts true or false in any letter case; unparsable text sets the flag to
        /// false, and with several IGNORE_CACHE entries the last one wins.
        /// </summary>
        private void ReadIgnoreCache(OpenFileReq request)
        {
            request.fileParams.ForEach(param =>
            {
                string name = Enum.GetName(typeof(eOpenFileParams), param.id);
                if (!string.IsNullOrEmpty(name))
                {
                    if (eOpenFileParams.IGNORE_CACHE.ToString().Equals(name))
                    {
                        bool.TryParse(param.name, out _ignoreCache);
                        WriteToLog("ReadIgnoreCache", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_2, string.Format("IgnoreCache set in OpenFileReq {0}", _ignoreCache));
                    }
                }
            });
        }
        /// <summary>
        /// Runs the whole retrieve while holding a mutex named after the item, so concurrent
        /// requests for the same item queue up instead of recalling it twice. Returns null when the
        /// mutex wait times out, when a queued request finds the first one failed, or when
        /// SkipDataRead is set.
        /// </summary>
        public FileData StartRetrieve()
        {
            FileData item = null;
            DownloadStatus status = DownloadStatus.eDS_NA;
            // Mutex name: the item GUID when known, otherwise commcell, archive file id and offset
            // joined by underscores; for example 2, 10 and 300 give 2_10_300.
            string turboGuidOrArchiveinfo = turboGuid;
            if (string.IsNullOrEmpty(turboGuidOrArchiveinfo))
            {
                turboGuidOrArchiveinfo = string.Format("{0}_{1}_{2}", this.CommCellNo, this.AFileID, this.AFileOffset);
            }
            // A named Mutex is visible to every thread and process on the machine, so the same
            // name serialises all retrieves of this item across them.
            Mutex mtx = new Mutex(false, turboGuidOrArchiveinfo);
            bool hasWaited = false;
            int waitTimeOut = mutexTimeout > 0 ? mutexTimeout : timeout;
            WriteToLog("RetrieveItemThroughAPI:StartRetrieve", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_3, string.Format("Mutex wait time out :{0}ms", waitTimeOut));
            // Zero-timeout probe: success means nobody holds the item; failure sets hasWaited, so
            // a failed status seen later is not retried by this request.
            if (!mtx.WaitOne(0))
            {
                WriteToLog("RetrieveItemThroughAPI:StartRetrieve", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_1, string.Format("There is another thread which is already running for the same job. Waiting for {0}ms to complete", waitTimeOut));
                hasWaited = true;
                if (!mtx.WaitOne(waitTimeOut))
                {
                    WriteToLog("RetrieveItemThroughAPI:StartRetrieve", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_1, "Mutex wait timeout . Bailing...");
                    return null;
                }
            }
            try
            {
                // Unless a lookup happens, status stays eDS_NA, which makes TakeActionOnStatus
                // insert a new row and recall.
                if (!_ignoreCache)
                {
                    //Get the download status based on the commcell id, file id and offset id
                    if (isMinInfoAvailableForDBForRecall())
                    {
                        status = CheckDownloadStatus();
                        WriteToLog("RetrieveItemThroughAPI:StartRetrieve", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_1, "Restore status:" + status.ToString());
                    }
                    else
                    {
                        WriteToLog("RetrieveItemThroughAPI:StartRetrieve", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_1, "Considering Restore status as:" + status.ToString() + " because archive file id info not available and turboguid also not available.");
                    }
                }
                else
                {
                    WriteToLog("RetrieveItemThroughAPI:StartRetrieve", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_1, "IgnoreCache is TRUE. So we are not checking the download status and forcefully submitting recall request to MA");
                }
                // A request that queued behind another and then sees FAILED returns null instead
                // of resubmitting, so the item is not recalled once per waiting caller.
                if (hasWaited && status == DownloadStatus.eDS_FAILED)
                {
                    WriteToLog("RetrieveItemThroughAPI:StartRetrieve", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_1, "There are multiple threads running at the same time, and the first thread failed.");
                }
                else
                {
                    item = TakeActionOnStatus(status);
                }
            }
            catch (Exception ex)
            {
                LogException("RetrieveItemThroughAPI:StartRetrieve", ex);
                throw ex;
            }
            finally
            {
                // Runs on every exit from the try, including exceptions; the early return on a
                // mutex timeout happens before the try and never reaches here.
                if (mtx != null)
                    mtx.ReleaseMutex();
            }
            // The returned name is the requested item name, replacing the name GetFileContent took
            // from destinationPath.
            if (item != null)
            {
                item.fileName = this.FileName;
            }
            return item;
        }

        /// <summary>
        /// Returns Default unless a RESPONSE_TYPE parameter is present. With several such
        /// parameters the last one decides, and a failed TryParse still overwrites the result with
        /// its out value.
        /// </summary>
        public RecallResponseType GetResponseType(OpenFileReq request)
        {
            RecallResponseType responseType = RecallResponseType.Default;
            if (request != null && request.fileParams != null)
            {
                foreach (var param in request.fileParams)
                {
                    string name = "";
                    name = Enum.GetName(typeof(eOpenFileParams), param.id);
                    if (!string.IsNullOrEmpty(name))
                    {
                        if (eOpenFileParams.RESPONSE_TYPE.ToString().Equals(name))
                        {
                            Enum.TryParse(param.name, out responseType);
                        }
                    }
                }
            }
            return responseType;
        }

        private int appTypeId { get; set; }

        /// <summary>
        /// Maps the stored status to an action, then reads content from destinationPath with file
        /// info always included. RetrieveFile(false) updates an existing row and RetrieveFile(true)
        /// inserts one. SCHEDULED waits for another request's recall, STARTED and RECALLED recall
        /// on a worker, and COMPLETED reads the existing file as is.
        /// </summary>
        private FileData TakeActionOnStatus(DownloadStatus status)
        {
            WriteToLog("RetrieveItemThroughAPI::TakeActionOnStatus", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_3, "Download status is: [" + status.ToString() + "]");
            FileData retVal = null;
            switch (status)
            {
                case DownloadStatus.eDS_FAILED:
                case DownloadStatus.eDS_RECALLED_READY_FOR_CONCURRENT_READ:
                    RetrieveFile(false);
                    break;
                case DownloadStatus.eDS_SCHEDULED:
                    InitiateThread(new ThreadStart(PollForDownloadStatus));
                    break;
                case DownloadStatus.eDS_NA:
                    RetrieveFile(true);
                    break;
                case DownloadStatus.eDS_STARTED:
                case DownloadStatus.eDS_RECALLED:
                    InitiateThread(new ThreadStart(Process));
                    break;
                case DownloadStatus.eDS_COMPLETED:
                    break;
                default:
                    break;
            }
            if (this.SkipDataRead)
            {
                WriteToLog("RetrieveItemThroughAPI::TakeActionOnStatus", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_3, "Recall only mode.. skipped reading file content.");
            }
            else
            {
                // Passing true for needFileInfoAlways means name and size are filled even for
                // chunk indexes above zero.
                retVal = GetFileContent(fileOffset, true);
            }
            return retVal;
        }

        /// <summary>
        /// Records the recall as scheduled, runs it on a bounded worker, then records it as
        /// restored with the cache path. insertNewRow chooses a new row with file name and original
        /// path, or an update stamped with the current time. Without archive info or a GUID, no row
        /// is written and the recall still runs.
        /// </summary>
        private void RetrieveFile(bool insertNewRow)
        {
            GResultItem item = new GResultItem();
            item.aFileId = Convert.ToInt64(AFileID);
            item.aFileOffset = Convert.ToInt64(AFileOffset);
            item.commcellNo = Convert.ToInt32(CommCellNo);
            // Initial status of the row; it is replaced below once Process succeeds.
            item.restoreStatus = (int)DM2WebDB.EDMResultSetItemStatus.eRESULTSET_ITEMSTATUS_RESTORE_SCHEDULED;
            item.appType = appTypeId;
            item.appId = appId;
            item.turboGuid = turboGuid;
            item.documentId = documentId;
            if (isMinInfoAvailableForDBForRecall())
            {
                if (insertNewRow)
                {
                    item.fileName = FileName;
                    item.filePath = originalMessagePath;
                    //Insert this information in to Database
                    if (string.IsNullOrEmpty(InsertRetrieveRequestInfo(item, (int)EDMContainerItemAttribute.eREVIEWSET_ATTR_ITEM_UPLOAD_TO_IDX_PENDING, containerGuid, userGuid)))
                    {
                        // An empty result-set id from the insert or update is treated as failure,
                        // and the method aborts before any recall starts.
                        WriteToLog("RetrieveItemThroughAPI::RetrieveFile", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_1, "ResultSetId is empty");
                        throw new Exception("Invalid argument");
                    }
                }
                else
                {
                    //Update the result  set
                    if (string.IsNullOrEmpty(InsertRetrieveRequestInfo(item, (int)attribute, containerGuid, userGuid, DateTime.Now.ToString(new System.Globalization.CultureInfo("en-US")))))
                    {
                        WriteToLog("RetrieveItemThroughAPI::RetrieveFile", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_1, "ResultSetId is empty");
                        throw new Exception("Invalid argument");
                    }
                }
            }
            else
            {
                WriteToLog("RetrieveItemThroughAPI::RetrieveFile", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_1, "Operation will fail because neither turboguid nor archive file information available.");
            }
            // With updateDatabase true, InitiateThread itself marks the row RESTORE_FAILED before
            // throwing on failure or timeout, so the lines below run only after success.
            InitiateThread(new ThreadStart(Process), true);
            // Reuses the same item with the new status and cachedItemPath, the primary item path
            // that Process got from the recall service.
            item.restoreStatus = (int)DM2WebDB.EDMResultSetItemStatus.eRESULTSET_ITEMSTATUS_RESTORED;
            item.metaData = new GResultItemMetaData();
            item.metaData.destinationPath = cachedItemPath;
            if (isMinInfoAvailableForDBForRecall())
            {
                // The en-US culture fixes the timestamp's text format regardless of the server's
                // regional settings.
                InsertRetrieveRequestInfo(item, (int)attribute, containerGuid, userGuid, DateTime.Now.ToString(new System.Globalization.CultureInfo("en-US")));
            }
            else
            {
                WriteToLog("RetrieveItemThroughAPI::RetrieveFile", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_2, "Skipped saving item information to DB as there is no archive file Id information or turboguid available.");
            }
        }

        /// <summary>
        /// Parses the encoded URL through the recall service chosen for it and copies the archive
        /// identifiers into the instance. With commcell number 0, both a non-zero archive file
        /// number and a file GUID are required. The item name, joined to the restore folder, is
        /// rejected when GetParentDirectory's result no longer starts with that folder. An archive
        /// file number of 0 or less is stored as "0". With an empty URL, only user, offset and
        /// container are set; the container GUID comes from the user's default review set.
        /// </summary>
        private void InitializeComponent(string encodedURL, int offset, string userId)
        {
            if (!string.IsNullOrEmpty(encodedURL))
            {
                IRecallService recallService = RecallServiceManager.GetService(encodedURL);
                if (recallService != null)
                {
                    RecallParameter recallParam = recallService.ParseParameter(encodedURL);
                    if (recallParam.CommCellNumber == 0)
                    {
                        if (recallParam.AFileNumber == 0)
                        {
                            WriteToLog("RetrieveItemThroughAPI::InitializeComponent", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_1, "Either of CommcellId or AFileId is invalid in url:[" + encodedURL + "]");
                            throw new Exception("Invalid input params");
                        }
                        else if (string.IsNullOrEmpty(recallParam.FileGuid))
                        {
                            WriteToLog("RetrieveItemThroughAPI::InitializeComponent", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_1, "FileGuid is not provided in url:[" + encodedURL + "]");
                            throw new Exception("Invalid input params");
                        }
                    }
                    //Perform a check on /fileName in restore. If its spl char vlaidated. Do not allow the thru-api request.
                    string restoreFolderPath = getRestoreFolderPath();                   
                    string pathToValidate = new DM2WebLib.Utils.PathImpl(Path.DirectorySeparatorChar.ToString()).CombinePath(new string[] { restoreFolderPath, recallParam.ItemName }); 
                    if(!GetParentDirectory(pathToValidate,true).StartsWith(restoreFolderPath))
                    {
                        WriteToLog("RetrieveItemThroughAPI::InitializeComponent", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_1, "Input FileName is invalid :[" + recallParam.ItemName +"]. Only fileName is allowed without any dir specification. ");
                        throw new Exception("Invalid input params");
                    }
                    if (!turboGuidAvailable)
                        turboGuid = recallParam.FileGuid;
                    AFileID = System.Convert.ToString(recallParam.AFileNumber);
                    archiveFileInfoAvailable = !(recallParam.AFileNumber <= 0);
                    if (!archiveFileInfoAvailable)
                    {
                        //revert back to "0" because the data collected here goes
                        //to DB and some query depends on empty string or 0(not -1) 
                        AFileID = "0";
                    }
                    AFileOffset = System.Convert.ToString(recallParam.AFileOffset);
                    CommCellNo = System.Convert.ToString(recallParam.CommCellNumber);
                    originalMessagePath = recallParam.OriginalPath;
                    FileName = recallParam.ItemName;
                    AFileKey = System.Convert.ToString(recallParam.ItemKey);
                    appId = recallParam.AppId;
                }
                WriteToLog("RetrieveItemThroughAPI::InitializeComponent", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_3, "Download file name is: [" + FileName + "]");
            }
            itemURL = encodedURL;
            userGuid = userId;
            fileOffset = offset;
            Container cnt = null;
            cnt = global::com.pelvevel.biz.common.utils.GetDefaultReviewSet(userGuid, -1, false);
            if (cnt != null) containerGuid = cnt.containerGuid;
        }

        /// <summary>
        /// Runs proc on a new thread and waits at most timeout ms for it; Join does not stop a
        /// worker that is still running when the wait ends.
        /// </summary>
        private void InitiateThread(ThreadStart proc, bool updateDatabase = false)
        {
            //Start a new thread and ensure it is not taking too much time
            Thread downloadThread = new Thread(proc);
            // Preset before Start, so a worker that finishes in time makes the last write to
            // state.
            this.state = DownloadState.Timedout;
            WriteToLog("RetrieveItemThroughAPI::InitiateThread", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_3, string.Format("Intiating new thread for the download with timeout [{0}]..", timeout));
            downloadThread.Start();
            downloadThread.Join(timeout);
            if (this.state != DownloadState.Succeeded)
            {
                // Only RetrieveFile passes true, so only its failures are written back to the row
                // here, as RESTORE_FAILED.
                if (updateDatabase)
                {
                    GResultItem item = new GResultItem();
                    item.aFileId = Convert.ToInt64(AFileID);
                    item.aFileOffset = Convert.ToInt64(AFileOffset);
                    item.commcellNo = Convert.ToInt32(CommCellNo);
                    item.restoreStatus = (int)DM2WebDB.EDMResultSetItemStatus.eRESULTSET_ITEMSTATUS_RESTORE_FAILED;
                    item.turboGuid = turboGuid;
                    if (isMinInfoAvailableForDBForRecall())
                    {
                        InsertRetrieveRequestInfo(item, (int)attribute, containerGuid, userGuid, DateTime.Now.ToString(new System.Globalization.CultureInfo("en-US")));
                    }
                }
                // Timedout throws a new exception, while Failed rethrows the worker's own
                // exception on the calling thread.
                if (this.state == DownloadState.Timedout)
                {
                    WriteToLog("RetrieveItemThroughAPI::InitiateThread", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_1, string.Format("Failed to download the file [{0}] within stipulated time:[{1}]", this.FileName, timeout));
                    throw new Exception("Timeout occurred");
                }
                else if (this.state == DownloadState.Failed)
                {
                    WriteToLog("RetrieveItemThroughAPI::InitiateThread", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_1, "Failed to download the file [" + FileName + "]");
                    // threadException is the exception object caught in Process or
                    // PollForDownloadStatus, so its message reaches the caller unchanged.
                    throw this.threadException;
                }
            }
            else
            {
                //Update the download path only when not recalled under cvrecall folder
                if (!string.IsNullOrEmpty(restoredMessagePath) && restoredMessagePath.IndexOf(RECALL_FOLDER) == -1)
                {
                    // Records the success with cachedItemPath, so later CheckDownloadStatus calls
                    // find the item restored.
                    GResultItem item = new GResultItem();
                    item.turboGuid = turboGuid;
                    item.aFileId = Convert.ToInt64(AFileID);
                    item.aFileOffset = Convert.ToInt64(AFileOffset);
                    item.commcellNo = Convert.ToInt32(CommCellNo);
                    item.restoreStatus = (int)DM2WebDB.EDMResultSetItemStatus.eRESULTSET_ITEMSTATUS_RESTORED;
                    item.metaData = new GResultItemMetaData();
                    item.metaData.destinationPath = cachedItemPath;
                    if (isMinInfoAvailableForDBForRecall())
                    {
                        InsertRetrieveRequestInfo(item, (int)attribute, containerGuid, userGuid, DateTime.Now.ToString(new System.Globalization.CultureInfo("en-US")));
                    }
                }
            }
            WriteToLog("RetrieveItemThroughAPI::InitiateThread", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_3, "Download succeeded for the file [" + destinationPath + "]");
        }

        /// <summary>
        /// Worker used when another request has scheduled the recall: it rereads the row every
        /// pollInterval ms until the row shows restored, failed, or the deadline passes. Any
        /// exception ends in state Failed with threadException set for InitiateThread.
        /// </summary>
        private void PollForDownloadStatus()
        {
            try
            {
                int status;
                // The deadline is taken once, so time spent across all iterations, including
                // database reads, counts against timeout.
                DateTime pollDeadline = DateTime.UtcNow.AddMilliseconds(timeout);
                while (true)
                {

                    status = 0;
                    //Get the status from resultset table
                    System.Collections.Generic.Dictionary<string, string> values = new System.Collections.Generic.Dictionary<string, string>();
                    GetInfoFromDMResultSet(CommCellNo, AFileID, AFileOffset, containerGuid, values, turboGuid);
                    // The dictionary indexer throws when the column is absent, and the catch turns
                    // that into Failed.
                    restoredMessagePath = values[DMResultSetColumns.DestinationPath.ToString()];
                    //Copy the path to final destination path imediately. Find the root path and append the current file name
                    // In case the download is still not finished, polling will check to see if the component file exists and works accordingly
                    destinationPath = restoredMessagePath;
                    status = Convert.ToInt32(values[DMResultSetColumns.RestoreStatus.ToString()]);
                    if (status == (int)DM2WebDB.EDMResultSetItemStatus.eRESULTSET_ITEMSTATUS_RESTORED)
                    {
                        if (string.IsNullOrEmpty(restoredMessagePath))
                        {
                            WriteToLog("RetrieveItemThroughAPI::PollForDownloadStatus", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_3, "Download path is empty");
                            throw new Exception("Download path is empty");
                        }
                        //Copy the path to final destination path imediately. Find the root path and append the current file name
                        // In case the download is still not finished, polling will check to see if the component file exists and works accordingly
                        destinationPath = System.IO.Path.Combine(GetParentDirectory(restoredMessagePath, false), FileName);
                        //As the file may not be copied for some reason in case of a transient error, if the file name is read in the second request, 
                        //the root item will be returned with no file and won't be recalled again
                        //Root cause could be that, whenever recall skipped, the file was not copied to the destination
                        if (IsFileExists(destinationPath))
                        {
                            // When the requested part already sits beside the restored root,
                            // polling ends in success without a recall.
                            state = DownloadState.Succeeded;
                            break;
                        }
                        else
                        {
                            WriteToLog("RetrieveItemThroughAPI::PollForDownloadStatus", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_1, "The root item was downloaded, but it does not have the following part:" + FileName);
                            // The root is restored but this part is missing, so a recall runs on
                            // this same worker; Process sets state itself, so the loop just stops.
                            Process();
                        }
                        break;
                    }
                    else if (status == (int)DM2WebDB.EDMResultSetItemStatus.eRESULTSET_ITEMSTATUS_RESTORE_SCHEDULED ||
                        status == (int)DM2WebDB.EDMResultSetItemStatus.eRESULTSET_ITEMSTATUS_RESTORE_STARTED
                        )
                    {
                        // Timeout.Infinite keeps polling with no deadline.
                        if (timeout != Timeout.Infinite && DateTime.UtcNow >= pollDeadline)
                        {
                            throw new Exception("Timeout occurred");
                        }
                        //Thread yields till another thread finishes
                        Thread.Sleep(pollInterval);
                        continue;
                    }
                    else
                    {
                        // Any other status, such as RESTORE_FAILED, ends polling as a failure.
                        throw new Exception("Downloading failed! status:" + status.ToString());
                    }

                }
            }
            catch (Exception ex)
            {
                LogException("RetrieveItemThroughAPI::PollForDownloadStatus", ex);
                state = DownloadState.Failed;
                this.threadException = ex;
            }
        }

        /// <summary>
        /// Worker body that recalls into downloadPath and takes destinationPath and cachedItemPath
        /// from the recall service's result. Errors are stored in state and threadException rather
        /// than thrown, because an exception escaping a worker thread would not reach
        /// InitiateThread.
        /// </summary>
        private void Process()
        {
            try
            {
                IRecallService recallService = RecallServiceManager.GetService(itemURL);
                if (string.IsNullOrEmpty(downloadPath))
                {
                    // For restore folder R this gives R, then RECALL_FOLDER, then a new GUID: a
                    // fresh folder per instance.
                    downloadPath = Path.Combine(getRestoreFolderPath(), RECALL_FOLDER, Guid.NewGuid().ToString());
                }
                if (!IsDirectoryExists(downloadPath))
                {
                    CreateDirectory(downloadPath);
                }
                //Recall into the parent folder of the source because the file has to be recalled as the root item : Format is [cache path*Orignalpath]
                //Copy the recalled file to the original path, because:
                //Webconsole restore options supports recalling the file to a path with file name beeing dir : [ex: clientPath\file.mbm] where file.mbm is dir into which the recall happends
                // For Download option it wont be given as it so that the file is shown as expected to the end user
                // In cache, the file will be in a folder which will have nothing but the file recalled : [ex: clientPath\file.mbm\file.mbm]
                // Actual full path in cache is actually "DMRestore(or the stub path)\file.mbm"
                // Here the restore path will be the "DMRestore(or the stub path)\file.mbm" to achieve some of the exchnage save as operations [ie., The root +files are just a single unit]
                // In case there is a change in the path of cache, we may end up with failures as Merged mbms wont show up if the cache path is not properly set
                // For the case of successful run as well, we copy here, because, we dont get the file name with path information to pass to recall 
                if (downloadPath.IndexOf(RECALL_FOLDER) == -1 && !string.IsNullOrEmpty(destinationPath))
                {
                    //Not in cvrecall - The download path cant be null when it comes here
                    {
                        // When downloadPath is the restored root's folder set by
                        // CheckDownloadStatus, it is replaced by a new cache folder joined to the
                        // restored root path with '*', the cache-path*original-path form described
                        // above.
                        string cacheFolder = Path.Combine(getRestoreFolderPath(), RECALL_FOLDER, Guid.NewGuid().ToString());
                        downloadPath = cacheFolder + "*" + restoredMessagePath;
                    }
                }
                WriteToLog("RetrieveItemThroughAPI::Process", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_3, "Download path is:[" + downloadPath + "]");
                // The service gets the same itemURL that InitializeComponent parsed, including any
                // streaming flag.
                IRetrieveResult retrieveResult = recallService.Retrieve(itemURL, downloadPath, userGuid);
                // destinationPath now names the recalled item itself, which GetFileContent reads
                // next.
                destinationPath = retrieveResult.CacheItemPath;
                cachedItemPath = retrieveResult.CachePrimaryItemPath;
                state = DownloadState.Succeeded;
                WriteToLog("RetrieveItemThroughAPI::Process", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_3, "Download completed successfully");
            }
            catch (Exception ex)
            {
                LogException("RetrieveItemThroughAPI::Process", ex);
                state = DownloadState.Failed;
                this.threadException = ex;
            }
        }

        /// <summary>
        /// Builds the response for one chunk index. With ByteData, endFile is set when fewer than
        /// CHUNK_SIZE bytes came back. For a file exactly two chunks long, indexes 0 and 1 are full
        /// with endFile false, and index 2 returns no bytes with endFile true. Exceptions propagate
        /// after logging.
        /// </summary>
        private FileData GetFileContent(int offset, bool needFileInfoAlways = false)
        {
            WriteToLog("RetrieveItemThroughAPI::GetFileContent", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_3, $"Request for file content.. with file : [{destinationPath}],Offset : [{offset}]");
            FileData retVal = null;
            try
            {
                retVal = new FileData();
                if (responseType == RecallResponseType.ByteData)
                {
                    retVal.data = GetByteChunks(offset);
                    if (retVal.data.Length < GetCIFile.CHUNK_SIZE)
                    {
                        retVal.endFile = true;
                    }
                    else
                    {
                        retVal.endFile = false;
                    }
                    retVal.offset = offset;
                }
                else
                {
                    //Adding to ensure response type as file info, If response type is indicated as some other response
                    needFileInfoAlways = true;
                }
                // | is a plain boolean OR here; name and size are filled on the first chunk, or
                // whenever file info is always wanted.
                if (offset == 0 | needFileInfoAlways)
                {
                    string sinFileName = System.IO.Path.GetFileName(destinationPath);
                    retVal.fileName = sinFileName;

                    // fileSize is the length CVFile reports for destinationPath, independent of
                    // the chunk just read.
                    retVal.fileSize = CVFile.GetFileLength(destinationPath);

                    WriteToLog("RetrieveItemThroughAPI::GetFileContent", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_3,
                        $"\nFie Path : [{destinationPath}],\nFile Size :[{retVal.fileSize}]");
                }
            }
            catch (Exception ex)
            {
                LogException("RetrieveItemThroughAPI::GetFileContent", ex);
                retVal = null;
                throw;
            }
            WriteToLog("RetrieveItemThroughAPI::GetFileContent", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_3, "Response Sent.. ");
            return retVal;
        }
        /// <summary>
        /// True only when the named value under the machine key parses as an integer above zero. A
        /// missing key, a missing value or non-numeric text all give false, and GetByteChunks then
        /// reads the file directly.
        /// </summary>
        protected bool IsEncryptionRegKeySet()
        {
            bool isEncryptRegKeySet = false;
            Microsoft.Win32.RegistryKey rKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\PelveVel Systems\Galaxy\Instance001\EventManager");
            if (rKey != null)
            {
                string defVal = "0";
                string iEncryptRegKeyValue = rKey.GetValue("bEncryptCache", defVal).ToString();
                rKey.Close();

                if (iEncryptRegKeyValue.Length > 0)
                {
                    Int32 iEncryptRegKeyInt = 0;
                    Int32.TryParse(iEncryptRegKeyValue, out iEncryptRegKeyInt);
                    if (iEncryptRegKeyInt > 0)
                    {
                        isEncryptRegKeySet = true;
                    }
                }
            }

            return isEncryptRegKeySet;
        }
        /// <summary>
        /// Reads the chunk at index offset: up to CHUNK_SIZE bytes starting at offset * CHUNK_SIZE,
        /// so index 3 starts at byte 3 * CHUNK_SIZE. Returns null when destinationPath is empty or
        /// missing, and fewer bytes, or none, at the end of the file.
        /// </summary>
        private byte[] GetByteChunks(int offset)
        {
            WriteToLog("RetrieveItemThroughAPI::GetByteChunks", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_3, string.Format("Request received.. with Path : [{0}], offset :[{1}] ", destinationPath, offset));
            if (string.IsNullOrEmpty(destinationPath) || !DM2WebLib.CVFile.Exists(destinationPath))
            {
                WriteToLog("RetrieveItemThroughAPI::GetByteChunks", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_3, "Invalid Path Or File not found. Path :" + destinationPath);
                return null;
            }
            byte[] retVal = null;
            FileStream fs = null;
            BinaryReader reader = null;
            // Widened to long before the multiplication, so large chunk indexes do not overflow
            // int.
            long intOffset = offset;
            long chunkSize = GetCIFile.CHUNK_SIZE;
            WriteToLog("RetrieveItemThroughAPI::GetByteChunks", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_3, string.Format("Chunk size is:[{0}]", chunkSize));

            try
            {
                if (!IsEncryptionRegKeySet())
                {
                    // FileShare.Read lets other readers keep the file open at the same time.
                    fs = CVFile.Open(destinationPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.Read);
                    reader = new BinaryReader(fs);
                    reader.BaseStream.Position = (intOffset * chunkSize);//offset coming from Clint will be multiple of CI chnunk size.
                    retVal = reader.ReadBytes(GetCIFile.CHUNK_SIZE);
                }
                else
                {
                    // Encrypted cache: the native decrypter writes into a buffer of one chunk,
                    // pinned so the garbage collector cannot move it while native code holds its
                    // address.
                    byte[] data = new byte[GetCIFile.CHUNK_SIZE];
                    GCHandle pinnedArray = GCHandle.Alloc(data, GCHandleType.Pinned);
                    IntPtr pointer = pinnedArray.AddrOfPinnedObject();

                    //decrypt cache file,
                    CVManaged.CVFileEncryptionManaged encryptedFileManagedObj = new CVManaged.CVFileEncryptionManaged();

                    // Returns the number of decrypted bytes, which can be less than a chunk at the
                    // end; only that many bytes are copied out.
                    int tMsgBodyLen = encryptedFileManagedObj.decryptFile(destinationPath, appId, pointer, intOffset * chunkSize, GetCIFile.CHUNK_SIZE);
                    pinnedArray.Free();

                    retVal = new byte[tMsgBodyLen];
                    Buffer.BlockCopy(data, 0, retVal, 0, tMsgBodyLen);
                }
            }
            catch (Exception ex)
            {
                LogException("RetrieveItemThroughAPI::GetByteChunks", ex);
                retVal = null;
                throw;
            }
            finally
            {
                // Reader and stream are only opened in the plain branch; both stay null after
                // decryption.
                if (reader != null) reader.Close();
                if (fs != null) fs.Close();
            }
            WriteToLog("RetrieveItemThroughAPI::GetByteChunks", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_3, string.Format("Response sent with byte array of size :[{0}].. ", retVal != null ? retVal.Length : 0));
            return retVal;
        }

        /// <summary>
        /// A recalled file of 0 or 1 byte counts as a failed recall: every file listed under its
        /// parent folder is deleted and true is returned. Errors are logged and give false. With
        /// concurrent read support the check is skipped and false is returned.
        /// </summary>
        private bool IsRecalledFileEmpty(string file, bool deleteIfEmpty = true)
        {
            bool retval = false;
            if (!_supportConcurrentRead)
            {
                try
                {
                    //If the file size is 1 byte, delete all the file from CVRecall->guid folder
                    if (GetFileSize(file) <= 1)
                    {
                        //Delete all the files
                        List<string> fileList = GetListofFiles(GetParentDirectory(file));
                        DeleteFiles(fileList.ToList());
                        retval = true;
                    }
                }
                catch (Exception ex)
                {
                    WriteToLog("RetrieveItemThroughAPI::IsRecalledFileEmpty", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_1, "Failed to check if recalled file is empty " + file + " :[" + ex.Message + "].  ");
                }
            }
            return retval;
        }


        /// <summary>
        /// Translates the item's result-set row into a DownloadStatus. As side effects it sets
        /// destinationPath, restoredMessagePath, downloadPath and attribute for the later steps. No
        /// row gives eDS_NA, and a missing status column is read as RESTORE_FAILED, which gives
        /// eDS_FAILED.
        /// </summary>
        public DownloadStatus CheckDownloadStatus()
        {
            DownloadStatus retVal = DownloadStatus.eDS_NA;
            int status = (int)DM2WebDB.EDMResultSetItemStatus.eRESULTSET_ITEMSTATUS_RESTORE_FAILED;
            System.Collections.Generic.Dictionary<string, string> values = new System.Collections.Generic.Dictionary<string, string>();
            if (DM2WebDB.dmResultSet.GetInfoFromDMResultSet(CommCellNo, AFileID, AFileOffset, containerGuid, values, turboGuid))
            {
                WriteToLog("RetrieveItemThroughAPI:CheckDownloadStatus", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_3, "Entry found in the database");
                int eAtrribValue = (int)EDMContainerItemAttribute.eREVIEWSET_ATTR_ITEM_UPLOAD_TO_IDX_PENDING;
                if (values.ContainsKey(DMResultSetColumns.DestinationPath.ToString()))
                {
                    string downloadPath = values[DMResultSetColumns.DestinationPath.ToString()];
                    if (!string.IsNullOrEmpty(downloadPath))
                    {
                        destinationPath = downloadPath;
                    }
                }
                if (values.ContainsKey(DMResultSetColumns.RestoreStatus.ToString()))
                {
                    status = Convert.ToInt32(values[DMResultSetColumns.RestoreStatus.ToString()]);
                }
                if (values.ContainsKey(DMContainerColumns.Attribute.ToString()))
                {
                    eAtrribValue = Convert.ToInt32(values[DMContainerColumns.Attribute.ToString()]);
                }
                // The stored attribute is kept for later writes unless it is UPLOAD_COMPLETE or
                // UPLOAD_PENDING; in that case the default set at construction stays.
                if (eAtrribValue != (int)DM2WebDB.EDMContainerItemAttribute.eREVIEWSET_ATTR_ITEM_UPLOAD_COMPLETE && eAtrribValue != (int)DM2WebDB.EDMContainerItemAttribute.eREVIEWSET_ATTR_ITEM_UPLOAD_PENDING)
                {
                    attribute = (EDMContainerItemAttribute)eAtrribValue;
                }
                // RESTORED with no stored path falls through to eDS_FAILED. Otherwise the root's
                // folder goes into the downloadPath field, because the local of the same name
                // above is out of scope here, so Process later recalls into that folder.
                if (status == (int)DM2WebDB.EDMResultSetItemStatus.eRESULTSET_ITEMSTATUS_RESTORED && !string.IsNullOrEmpty(destinationPath))
                {
                    //The destination path here is the root item's extarcted path, which is what we need as the original path
                    restoredMessagePath = destinationPath;
                    //Since we are recalling the root item, The dir of the root item will be the download path as
                    //items are retrieved to parent dir of the root path (to get the part)
                    downloadPath = GetParentDirectory(destinationPath, false);
                    //Copy the path to final destination path imediately. Find the root path and append the current file name
                    // In case the download is still not finished, polling will check to see if the component file exists and works accordingly
                    //As the file may not be copied for some reason in case of a transient error, if the file name is read in the second request, 
                    //the root item will be returned with no file and won't be recalled again
                    //Root cause could be that, whenever recall skipped, the file was not copied to the destination
                    string destinationFileName = System.IO.Path.GetFileName(destinationPath);

                    // If the stored file is not this part, the part is expected beside it: stored
                    // folder\root.msg with FileName part.txt gives folder\part.txt. The suffix
                    // test ignores case.
                    if (!string.IsNullOrEmpty(FileName) && !destinationFileName.EndsWith(FileName, true, null))
                    {
                        destinationPath = downloadPath + "\\" + FileName;
                    }

                    if (IsFileExists(destinationPath))
                    {
                        // An existing but empty file counts as failed, so the recall is
                        // resubmitted; IsRecalledFileEmpty has already deleted the folder's files
                        // by then.
                        if (IsRecalledFileEmpty(destinationPath))
                        {
                            WriteToLog("RetrieveItemThroughAPI:CheckDownloadStatus", WebServiceLogLevel.eWEBSVC_LOG_DEBUG_1, "Empty Recalled file [" + destinationPath + "] found. Considering the status as failed and resubmitting recall request");
                            retVal = DownloadStatus.eDS_FAILED;
                        }
                        else
                        {
                            retVal = DownloadStatus.eDS_COMPLETED;
                        }
                    }
                    else
                    {
                        // Root restored but part absent: with concurrent read TakeActionOnStatus
                        // calls RetrieveFile(false), otherwise it runs Process on a worker.
                        retVal = _supportConcurrentRead ? DownloadStatus.eDS_RECALLED_READY_FOR_CONCURRENT_READ : DownloadStatus.eDS_RECALLED;
                    }
                }
                else if (status == (int)DM2WebDB.EDMResultSetItemStatus.eRESULTSET_ITEMSTATUS_RESTORE_SCHEDULED)
                {
                    retVal = DownloadStatus.eDS_SCHEDULED;
                }
                else if (status == (int)DM2WebDB.EDMResultSetItemStatus.eRESULTSET_ITEMSTATUS_RESTORE_STARTED)
                {
                    retVal = DownloadStatus.eDS_STARTED;
                }
                else
                {
                    // Covers RESTORE_FAILED and any status value not handled above.
                    retVal = DownloadStatus.eDS_FAILED;
                }
            }
            return retVal;
        }

        private void WriteToLog(string function, WebServiceLogLevel logLevel, string data)
        {
            logger.DebugLvl(function, (int)logLevel, data);
        }
        /// <summary>
        /// Only the exception message is logged, at DEBUG_1; the stack trace is dropped.
        /// </summary>
        private void LogException(string function, Exception ex)
        {
            WriteToLog(function, WebServiceLogLevel.eWEBSVC_LOG_DEBUG_1, ex.Message);
        }

        /// <summary>
        /// Returns the result-set id; RetrieveFile treats an empty id as failure, and the other
        /// callers ignore it.
        /// </summary>
        private string InsertRetrieveRequestInfo(GResultItem item, int attribute, string containerGUID, string restoreUserGuid, string restoreTime = "")
        {
            return DM2WebDB.dmResultSet.InsertRetrieveRequestInfo(item, attribute, containerGUID, restoreUserGuid, restoreTime);
        }

        /// <summary>
        /// Fills values with the row's columns, keyed by column-name strings; CheckDownloadStatus
        /// treats a true result as a row found.
        /// </summary>
        private bool GetInfoFromDMResultSet(string commcellId, string aFileId, string aFileOffset, string containerId, System.Collections.Generic.Dictionary<string, string> values, string turboGuid = "")
        {
            return DM2WebDB.dmResultSet.GetInfoFromDMResultSet(commcellId, aFileId, aFileOffset, containerId, values, turboGuid);
        }

        private string getRestoreFolderPath()
        {
            return DM2WebLib.dmConf.getRestoreFolderPath();
        }
        private static int GetTimeoutInMSForRetrieveAPI()
        {
            return DM2WebDB.dmSetting.GetTimeoutInMSForRetrieveAPI();
        }

        private static int GetRetrievePollIntervalInMS()
        {
            return DM2WebDB.dmSetting.GetRetrievePollIntervalInMS();
        }
        /// <summary>
        /// Always passes true as CVFile.GetParentDirectory's second argument, and forwards
        /// checkInvalidChar as the third.
        /// </summary>
        private string GetParentDirectory(string path, bool checkInvalidChar = false)
        {
            return DM2WebLib.CVFile.GetParentDirectory(path, true, checkInvalidChar);
        }
        private bool IsDirectoryExists(string path)
        {
            return DM2WebLib.CVDirectory.Exists(path);
        }
        private void CreateDirectory(string path)
        {
            DM2WebLib.CVDirectory.CreateDirectory(downloadPath);
        }
        private bool IsFileExists(string path)
        {
            return DM2WebLib.CVFile.Exists(path);
        }
        /// <summary>
        /// Returns null when the directory listing is null.
        /// </summary>
        private List<string> GetListofFiles(string directoryPath)
        {
            IEnumerable<string> files = DM2WebLib.CVDirectory.GetAllFiles(directoryPath, true);
            return (files == null) ? null : files.ToList();
        }
        private void DeleteFiles(List<string> fileList)
        {
            DM2WebLib.CVFile.DeleteFileList(fileList.ToList());
        }
        private long GetFileSize(string file)
        {
            return DM2WebLib.CVFile.GetFileLength(file);
        }
        /// <summary>
        /// Native recall entry point. The destination path and the original-path-or-GUID strings
        /// are marshalled as UTF-8 through UTF8Marshaler, and the other strings use default
        /// marshalling. Retrieve treats a return of 1 as success and reads outFailureReason
        /// otherwise.
        /// </summary>
        [DllImport("RecallInterface.dll", EntryPoint = "RecallInterface_Retrieve")]
        private static extern int RecallInterface_Retrieve(
        string evMgrCClient,
        string userGUID,
        string inSourcePath,
        [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8Marshaler))] string inDestinationPath,
        int inCommCellID,
        int inAppType,
        [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8Marshaler))]string originalPathOrFileGuid,
        bool isGuid,
        string appGuid,
        int appId,
        string clientName_required_arg,
        StringBuilder outFailureReason,
        bool bSkipIndexLookup = false,
        int recallReqOptions = 0);

        // Thru API Request
        public static RetrieveResp Retrieve(RetrieveReq req)
        {
            // Static recall of one archive file location with no result-set bookkeeping: it
            // prepares the destination, builds the source path text, calls the native entry point
            // and returns the destination. It throws InvalidOperationException for a file name
            // that leaves its folder, or when the native call fails.
            string destinationPath = req.DestinationPath;

            if (string.IsNullOrEmpty(destinationPath))
            {
                destinationPath = System.IO.Path.Combine(DM2WebLib.dmConf.getRestoreFolderPath(), RECALL_FOLDER, Guid.NewGuid().ToString());
            }

            // The folder is created even when the request supplied DestinationPath.
            if (!DM2WebLib.CVDirectory.Exists(destinationPath))
            {
                DM2WebLib.CVDirectory.CreateDirectory(destinationPath);
            }

            if (!string.IsNullOrEmpty(req.FileName))
            {
                // As in InitializeComponent, the file name must not take the file out of its folder.
                string destinationFolder = System.IO.Path.GetFullPath(destinationPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                destinationPath = System.IO.Path.Combine(destinationPath, req.FileName);
                // GetFullPath resolves relative segments, so a name like ..\x fails. The trailing
                // separator on destinationFolder stops a sibling folder whose name merely begins
                // with the same text from passing as inside.
                if (!System.IO.Path.GetFullPath(destinationPath).StartsWith(destinationFolder))
                {
                    throw new InvalidOperationException("Invalid input params");
                }
            }

            // Client identifier made of machine name, '~', and the port number.
            string EvmgrCClient = Environment.MachineName + "~" + Pelvevel.Messaging.RecallService.Utils.GetEvmgrCPortNumber().ToString();
            string clientName = Pelvevel.Messaging.RecallService.Utils.GetEvmgrCClientName();

            StringBuilder tmpSourceSB = new StringBuilder(2048);
            // Source path text: commcell 2, archive file 10 and offset 300 give 1:2:0:10:300,
            // where the leading 1 is CURR_SRCPATH_FORMAT_VER.
            tmpSourceSB.Append(CURR_SRCPATH_FORMAT_VER).Append(':').Append(req.CommcellNumber).Append(':')
                .Append("0")//instanceId 
                .Append(':').Append(req.ArchiveFileID).Append(':').Append(req.ArchiveFileOffset);


            // 2048-character buffer passed as outFailureReason; its text becomes the exception
            // message when the call fails.
            StringBuilder failureReason = new StringBuilder(2048);
            // No original path or GUID is sent and isGuid is false, the subclient id goes in the
            // appId slot, and index lookup is skipped.
            int retVal = RecallInterface_Retrieve(
                EvmgrCClient, req.UserGuid,
                tmpSourceSB.ToString(),
                destinationPath,
                req.CommcellNumber,
                req.AppType, "", false, "", req.SubclientId, clientName, failureReason, true, 0);

            if (retVal != 1)
            {
                throw new InvalidOperationException(failureReason.ToString());
            }
            // On success, the returned path includes the file name when the request gave one.
            return new RetrieveResp { DownloadPath = destinationPath };
        }
    }
}
