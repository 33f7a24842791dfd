/*
 * Serves file downloads in fixed-size chunks. getDownloadFile reads the request's parameters and
 * picks a branch by download type: EDRM XML export, an already registered path, offline restored
 * content, an online share URL, a restore-folder stream, a package, or a download-center package.
 * Each branch resolves a physical file and registers it under a new id in an application-level
 * Hashtable cached as ID_FILE_PATH_FOR_DOWNLOAD. getFileContent then reads one CHUNK_SIZE slice at
 * the requested offset. The client sends the returned requestId back for later slices until
 * endFile is true, when the entry is removed. Errors collect in the instance's errList and return
 * with the response.
 */
namespace com.pelvevel.biz.downloadFile
{
    using global::com.pelvevel.biz.common;
    using global::com.pelvevel.biz.DM2Audit;
    using global::com.pelvevel.biz.downloadCenter;
    using global::com.pelvevel.biz.export;
    using global::com.pelvevel.biz.legacy;
    using DM2ContentIndexingDataContract;
    using DM2WebDB;
    using DM2WebDB.DownloadCenter;
    using DM2WebLib;
    using DM2WebLib.DM2Cache;
    using DM2WebLib.UnManagedWrappers;
    using DM2WebLib.Utils;
    using Newtonsoft.Json;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.IO;
    using Utils = DM2WebLib.Utils;
    using System.Linq;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.Text;

    /// <summary>
    /// Per-request state (offset, channel, download type, document id, errors) lives on the
    /// instance, while CHUNK_SIZE and the id-to-path table are static and shared by every request
    /// in the process. errList is created once in the constructor and never cleared, so errors from
    /// an earlier call on the same instance are still present in a later response.
    /// </summary>
    public class GetCIFile
    {
        /// <summary>
        /// Evaluated once per instance when it is constructed, not per call, so a log level change
        /// takes effect only for new instances; it gates the full request dump at level 5.
        /// </summary>
        private bool VERBOSE = GlobalInitializer.getLogger().GetLogLevel() >= 5;

        /// <summary>
        /// Zero-based chunk index, not a byte position: getByteChunks seeks to offset * CHUNK_SIZE.
        /// Negative request values are clamped to 0, and offset 0 is the only case where
        /// getFileContent fills in fileName and fileSize.
        /// </summary>
        private int offset;

        /// <summary>
        /// Taken from the request's user information, or empty when that is absent, and passed to
        /// every downloadAudit call as the acting user.
        /// </summary>
        private string userGuid;

        /// <summary>
        /// Shared sink for every helper in the class; helpers add Error objects here instead of
        /// throwing, and getDownloadFile attaches the whole list to the response at the end.
        /// </summary>
        private List<Error> errList;

        /// <summary>
        /// Set from the DocumentId parameter and kept on the instance. getOfflineContent accepts it
        /// in place of an empty id and passes it to the result-set destination lookup.
        /// </summary>
        private string documentID;

        /// <summary>
        /// Reset to AppDownload at the start of every getDownloadFile call and possibly replaced by
        /// the DownloadType parameter; the cleanup after the try block reads it again to decide
        /// whether to delete the served file.
        /// </summary>
        private eDownloadType downloadType;

        /// <summary>
        /// HTTP unless the Channel parameter equals Stream ignoring case. With Stream,
        /// getFileContent returns name and size without reading any bytes and does not remove the
        /// table entry.
        /// </summary>
        private DownloadChannel channel;

        /// <summary>
        /// Becomes Viewonly only when the SiteMode parameter matches that name exactly,
        /// case-sensitively; any other value means Live. It chooses between the c_ and e_ file
        /// prefixes in getPathForArchiverAgent.
        /// </summary>
        private SiteMode reqSiteMode = SiteMode.Live;

        /// <summary>
        /// Defaults to true; read by every audit call site in getDownloadFile.
        /// </summary>
        private bool auditRequired = true;

        /// <summary>
        /// Largest number of bytes returned per chunk, shared by all instances and set in the
        /// static constructor. It is also the end-of-file test: a chunk shorter than this marks the
        /// download finished.
        /// </summary>
        public static int CHUNK_SIZE;

        /// <summary>
        /// Serializes the read-modify-store sequence on the shared id-to-path Hashtable in
        /// addEntryToDM2Session and removeEntryFromDM2Session.
        /// </summary>
        private static readonly object downloadTableLock = new object();

        /// <summary>
        /// Set by the caller before getDownloadFile; used for the download-center authorization
        /// check and for auditDownloadReq.
        /// </summary>
        public int userId
        {
            get;
            set;
        }

        /// <summary>
        /// Passed through to auditDownloadReq and to the download-center audit record; it plays no
        /// part in locating files.
        /// </summary>
        public string downloadDestination
        {
            get;
            set;
        }

        /// <summary>
        /// When non-empty, getByteChunks reads chunks through the native decryptFile with this key
        /// instead of opening the file directly.
        /// </summary>
        public string encKey
        {
            get;
            set;
        }

        /// <summary>
        /// When set to false, every per-branch downloadAudit call and the final auditDownloadReq in
        /// getDownloadFile are skipped.
        /// </summary>
        public bool needAudit
        {
            get
            {
                return this.auditRequired;
            }
            set
            {
                this.auditRequired = value;
            }
        }

        /// <summary>
        /// Runs once before the class is first used and fixes CHUNK_SIZE for the process. The cap
        /// is 5000000 - 1048576 = 3951424 bytes. A cached or configured value is used only if it
        /// lies in 1..3951424: a setting of 1048576 stays, while 0, a non-number or 8000000 becomes
        /// 3951424. The result is cached as CHUNK_SIZE_VAL so later lookups reuse it.
        /// </summary>
        static GetCIFile()
        {
            string func = "GetCIFile()";
            // CHUNK_SIZE has no initializer and is still 0 here, so the second test is true and
            // the block runs even when a value is already cached.
            if (CacheImpl.Get("CHUNK_SIZE_VAL", CacheImpl.CacheEntity.AppLevel) == null || GetCIFile.CHUNK_SIZE < 1)
            {
                int chunk_size_db = 0;
                int defaultSize = 524288;
                int maxReceivedSize = 0;
                int maxByteArrayChunkSize = 0;
                try
                {
                    BasicHttpBinding binding = new BasicHttpBinding();
                    binding.Name = "basicEndpointBinding";
                    // The binding's default limit is read only for this log line; the fixed
                    // 5000000 assigned next is what sets the cap.
                    maxReceivedSize = (int)binding.MaxReceivedMessageSize;
                    GlobalInitializer.getLogger().DebugLvl(func,1, string.Format("maxReceivedSize is [{0}], setting to 5000000 ", maxReceivedSize));
                    maxReceivedSize = 5000000;
                    // With the fixed limit this gives 5000000 - 1048576 = 3951424 bytes as the
                    // largest allowed chunk.
                    maxByteArrayChunkSize = maxReceivedSize - 1048576;
                    if (CacheImpl.Get("CHUNK_SIZE_VAL", CacheImpl.CacheEntity.AppLevel) != null)
                    {
                        // A cached value is parsed with int.Parse, so a non-numeric entry throws
                        // and lands in the catch, which falls back to the computed cap.
                        chunk_size_db = int.Parse(CacheImpl.Get("CHUNK_SIZE_VAL", CacheImpl.CacheEntity.AppLevel).ToString());
                    }
                    else
                    {
                        object chunkSizeResult = new dmSetting().GetSetting("CHUNK_SIZE");
                        if(chunkSizeResult != null)
                        {
                            // TryParse leaves chunk_size_db at 0 on failure, and 0 fails the range
                            // check below, so an unreadable setting also yields the cap.
                            GlobalInitializer.getLogger().DebugLvl(func, 3, "Conversion result : [{0}] ", int.TryParse(chunkSizeResult.ToString(), out chunk_size_db));
                        }                        
                    }
                    // Values below 1 or above the cap are replaced by the cap; only in-range
                    // values are honoured.
                    if ((chunk_size_db < 1 || chunk_size_db> maxByteArrayChunkSize))
                    {
                        GetCIFile.CHUNK_SIZE = maxByteArrayChunkSize;
                    }
                    else
                    {
                        GetCIFile.CHUNK_SIZE = chunk_size_db;
                    }
                    CacheImpl.Add("CHUNK_SIZE_VAL", GetCIFile.CHUNK_SIZE, CacheImpl.CacheEntity.AppLevel);
                }
                catch (Exception ex)
                {
                    GlobalInitializer.getLogger().logException(func,ex);
                    // The cap is already 3951424 once the subtraction has run, so the 524288
                    // default applies only when the exception came before it.
                    GetCIFile.CHUNK_SIZE = ((maxByteArrayChunkSize > 0) ? maxByteArrayChunkSize : defaultSize);
                    CacheImpl.Add("CHUNK_SIZE_VAL", GetCIFile.CHUNK_SIZE, CacheImpl.CacheEntity.AppLevel);
                }
            }
            GlobalInitializer.getLogger().DebugLvl(func,3, "CHUNK SIZE :[{0}]", GetCIFile.CHUNK_SIZE);
        }

        /// <summary>
        /// offset starts at 0 and the error list is created once here; getDownloadFile overwrites
        /// offset from each request but keeps appending to the same list.
        /// </summary>
        public GetCIFile()
        {
            this.offset = 0;
            this.errList = new List<Error>();
        }

        /// <summary>
        /// Handles one chunk request. A request with a known requestId continues an earlier
        /// download; otherwise the parameters are parsed and one branch resolves and registers the
        /// file. The response always carries errList, and for DBPath or exported files the physical
        /// file is deleted once the chunk with endFile has been read.
        /// </summary>
        public OpenFileResp getDownloadFile(OpenFileReq fileReq)
        {
            string func = "GetCIFile::getDownloadFile";
            bool isDownloadStarted = false;
            bool isMacClient = false;
            string destPath = "";
            string sourcePath = "";
            string linkOwners = "";
            string clientName = "";
            string downloadedItemName = "";
            string downloadName = "";
            string downloadPath = string.Empty;
            string downloadId = "";
            int filterCount = 0;
            string platformName = string.Empty;
            string requestId = string.Empty;
            // Both are reset on every call so a previous request on this instance cannot leak its
            // type or channel into this one.
            this.downloadType = eDownloadType.AppDownload;
            this.channel = DownloadChannel.HTTP;
            OpenFileResp fileResponse = null;
            Error objErr = null;
            NetworkConnection nwConnection = null;
            EDMDownloadFileType fileType = EDMDownloadFileType.Unknown;

            try
            {
                fileResponse = new OpenFileResp();

                // A null request is answered at once with error 1001; no audit is written and no
                // cleanup runs.
                if (fileReq == null)
                {
                    GlobalInitializer.getLogger().DebugLvl(func,1, "OpenFileReq is null");
                    objErr = new Error();
                    objErr.errorCode = 1001;
                    objErr.errLogMessage = "OpenFileReq is null";
                    this.errList.Add(objErr);
                    fileResponse.errList = this.errList;
                    GlobalInitializer.getLogger().DebugLvl(func,1, "Response Sent.. without processing");
                    return fileResponse;
                }
                if (VERBOSE)
                {
                    GlobalInitializer.getLogger().DebugLvl(func,5, "Request : [{0}]", utils.EncodeWrapper(fileReq));
                }
                // An offset of -3 becomes 0, which also makes getFileContent fill in the file name
                // and size on this request.
                this.offset = ((fileReq.offset < 0) ? 0 : fileReq.offset);
                this.userGuid = (((fileReq.userInformation != null) ? fileReq.userInformation.userGuid : string.Empty));
                requestId = (string.IsNullOrEmpty(fileReq.requestId) ? "" : fileReq.requestId);

                // Continuation path: if requestId maps to a path in the shared table, the next
                // chunk is served straight from it and no parameters are read. If the mapped file
                // has vanished, the stale entry is dropped and processing falls through to the
                // parameter branches as if this were a fresh request.
                if (!string.IsNullOrEmpty(requestId) && CacheImpl.Get("ID_FILE_PATH_FOR_DOWNLOAD", CacheImpl.CacheEntity.AppLevel) != null)
                {
                    Hashtable downloadIdHt = (Hashtable)CacheImpl.Get("ID_FILE_PATH_FOR_DOWNLOAD", CacheImpl.CacheEntity.AppLevel);
                    if (downloadIdHt.ContainsKey(requestId))
                    {
                        var filePath = downloadIdHt[requestId].ToString();
                        if (string.IsNullOrEmpty(filePath) || !CVFile.Exists(filePath))
                        {
                            GlobalInitializer.getLogger().DebugLvl(func, 3, "Invalid Path Or File not found. Path :[{0}] and requestId :[{1}]", filePath, requestId);
                            isDownloadStarted = false;
                            removeEntryFromDM2Session(requestId);
                        }
                        else
                        {
                            // The download type is still AppDownload here and fileType is Unknown,
                            // so the post-download cleanup never deletes files on this path.
                            fileResponse.fileContent = this.getFileContent(requestId);
                            isDownloadStarted = true;
                        }                        
                    }
                }

                if (!isDownloadStarted)
                {
                    if (fileReq.fileParams != null)
                    {
                        // Each item's numeric id is mapped to an eOpenFileParams name. Ids with no
                        // enum name are logged by number and ignored, and a parameter sent twice
                        // keeps the later value.
                        foreach (CommonDataItem cdItem in fileReq.fileParams)
                        {
                            string nameString = "";
                            nameString = System.Enum.GetName(typeof(eOpenFileParams), cdItem.id);
                            bool isValidEnumString = !string.IsNullOrEmpty(nameString);

                            GlobalInitializer.getLogger().DebugLvl(func,2, "param :[{0}], Value :[{1}]", (!isValidEnumString ? cdItem.id.ToString() : nameString),
                            cdItem.name);
                            if (isValidEnumString)
                            {
                                if (eOpenFileParams.SourcePath.ToString().Equals(nameString))
                                {
                                    sourcePath = cdItem.name;
                                }
                                else if (eOpenFileParams.DownloadName.ToString().Equals(nameString))
                                {
                                    downloadName = cdItem.name;
                                }
                                else if (eOpenFileParams.LinkOwners.ToString().Equals(nameString))
                                {
                                    linkOwners = cdItem.name;
                                }
                                else if (eOpenFileParams.DestPath.ToString().Equals(nameString))
                                {
                                    destPath = cdItem.name;
                                }
                                else if (eOpenFileParams.DownloadId.ToString().Equals(nameString))
                                {
                                    downloadId = cdItem.name;
                                }
                                else if (eOpenFileParams.DownloadType.ToString().Equals(nameString))
                                {
                                    try
                                    {
                                        // Assigns the field. Enum.Parse is case-sensitive here,
                                        // and any name that fails to parse falls back to
                                        // AppDownload after logging.
                                        downloadType = (eDownloadType)Enum.Parse(typeof(eDownloadType), cdItem.name);
                                    }
                                    catch (Exception ex)
                                    {
                                        GlobalInitializer.getLogger().DebugLvl(func,1, "\n\nException while converting string to a enum. Input String :[{0}]", cdItem.name);
                                        GlobalInitializer.getLogger().logException(func,ex);
                                        downloadType = eDownloadType.AppDownload;
                                    }
                                }
                                else if (eOpenFileParams.ClientOS.ToString().Equals(nameString, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // Any OS value other than Mac, compared ignoring case, leaves
                                    // isMacClient false; the flag is passed on as the
                                    // EML-conversion switch for app downloads.
                                    isMacClient = string.Equals(cdItem.name, "Mac", StringComparison.InvariantCultureIgnoreCase);
                                }
                                else if (eOpenFileParams.PlatformId.ToString().Equals(nameString, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // PlatformId goes into filterCount. A non-numeric value leaves
                                    // 0, which the DownloadCenter branch rejects with error 10033.
                                    int.TryParse(cdItem.name, out filterCount);
                                }
                                else if (eOpenFileParams.DocumentId.ToString().Equals(nameString, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    this.documentID = cdItem.name;
                                }
                                else if (eOpenFileParams.SiteMode.ToString().Equals(nameString, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // Exact, case-sensitive match on the Viewonly name; anything
                                    // else, including a differently cased value, selects Live.
                                    reqSiteMode = cdItem.name.Equals(SiteMode.Viewonly.ToString()) ? SiteMode.Viewonly : SiteMode.Live;
                                }
                                else if (eOpenFileParams.Channel.ToString().Equals(nameString, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // Only a Stream value switches the channel; any other value
                                    // leaves HTTP.
                                    if (string.Equals(cdItem.name, DownloadChannel.Stream.ToString(), StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        this.channel = DownloadChannel.Stream;
                                    }
                                }
                                else if (eOpenFileParams.PlatformName.ToString().Equals(nameString, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    platformName = cdItem.name;
                                }
                            }
                        }

                        // XML exports and DBPath share one path through getXMLDownloadFile. Here
                        // destPath carries the download id, and for DBPath it is the key of a file
                        // already registered in the shared table.
                        if (this.downloadType == eDownloadType.PlainXMLDownload || this.downloadType == eDownloadType.DefaultXMLDownload || this.downloadType == eDownloadType.DBPath)
                        {
                            if (this.downloadType == eDownloadType.DBPath)
                            {
                                // The physical path must be read before getXMLDownloadFile runs,
                                // because getFileContent removes the entry when it serves the last
                                // chunk; the cleanup after the try deletes this path.
                                downloadPath = GetCIFile.SetDownloadPathFromCache(destPath, downloadPath);
                            }
                            string exportedPath;
                            fileResponse.fileContent = this.getXMLDownloadFile(destPath, fileReq.userInformation, this.downloadType, out fileType, out exportedPath);

                            // An exported file reports its own location, which replaces
                            // downloadPath as the cleanup target.
                            if ((fileType == EDMDownloadFileType.ExportedFile) && !string.IsNullOrWhiteSpace(exportedPath))
                            {
                                downloadPath = exportedPath;
                            }

                            // The extension goes into the export audit record; it is empty when no
                            // content came back.
                            string fileExtension = (fileResponse.fileContent != null) ? System.IO.Path.GetExtension(fileResponse.fileContent.fileName) : string.Empty;
                            // The export audit is written only when content was produced, so a
                            // failed lookup leaves no downloadAudit entry.
                            if (this.auditRequired)
                            {
                                if (fileResponse.fileContent != null)
                                {
                                    global::com.pelvevel.biz.DM2Audit.Audit audit = new global::com.pelvevel.biz.DM2Audit.Audit();
                                    audit.downloadAudit(this.userGuid, (int)eDownLoadType.EXPORT_CONTAINER_DATA, fileResponse.fileContent.fileSize, destPath, fileExtension, "");
                                }
                            }
                            else
                            {
                                GlobalInitializer.getLogger().DebugLvl(func,5, "Audit skipped for download action on current request.");
                            }
                        }
                        else if ((this.downloadType == eDownloadType.DefaultAppDownload || this.downloadType == eDownloadType.AppDownload)
                            && fileReq.appTypeId > 0)
                        {
                            // App downloads need a positive appTypeId. Online file-system and
                            // Exchange types get a URL in filePath and no content; every other
                            // type falls to restored offline content below.
                            if (Utilities.isOnlineFileSystemTypeIDA(fileReq.appTypeId) || Utilities.isOnlineExchangeTypeIDA(fileReq.appTypeId))
                            {
                                // Builds the URL from the request's client; failures are added to
                                // errList and leave filePath empty.
                                fileResponse.filePath = getOnlineUrl(fileReq.appTypeId, sourcePath, linkOwners, fileReq.client);

                                if (this.auditRequired)
                                {
                                    if (fileResponse.filePath != null)
                                    {
                                        global::com.pelvevel.biz.DM2Audit.Audit audit = new global::com.pelvevel.biz.DM2Audit.Audit();
                                        audit.downloadAudit(
                                            this.userGuid,
                                            (int)eDownLoadType.ONLINE,
                                            0,
                                            "",
                                            "",
                                            fileResponse.filePath
                                        );
                                    }
                                }
                                else
                                {
                                    GlobalInitializer.getLogger().DebugLvl(func,5, "Audit skipped for download action on current request.");
                                }
                            }
                            else
                            {
                                // DefaultAppDownload finds the file through the download record
                                // (pdfRequested), while AppDownload uses the result-set
                                // destination path. In both, destPath is the id whose restore
                                // status is reset when the file cannot be served.
                                if (this.downloadType == eDownloadType.DefaultAppDownload)
                                {
                                    fileResponse.fileContent = getOfflineContent(
                                        destPath,
                                        false,
                                        isMacClient,
                                        fileReq.appTypeId,
                                        downloadId,
                                        true);
                                }
                                else
                                {
                                    fileResponse.fileContent = getOfflineContent(
                                    destPath,
                                    false,
                                    isMacClient,
                                    fileReq.appTypeId
                                    );
                                }
                                // Offline audits record the file size and destPath but no
                                // extension.
                                if (this.auditRequired)
                                {
                                    if (fileResponse.fileContent != null)
                                    {
                                        global::com.pelvevel.biz.DM2Audit.Audit audit = new global::com.pelvevel.biz.DM2Audit.Audit();
                                        audit.downloadAudit(
                                            this.userGuid,
                                            (int)eDownLoadType.OFFLINE,
                                            fileResponse.fileContent.fileSize,
                                            destPath,
                                            "",
                                            ""
                                        );
                                    }
                                }
                                else
                                {
                                    GlobalInitializer.getLogger().DebugLvl(func, 5, "Audit skipped for download action on current request.");
                                }

                                // The base name comes from the DownloadName parameter and the
                                // extension from the actual file. A requested name Case1.docx for
                                // a restored a.pdf becomes Case1.pdf, after invalid file-name
                                // characters are replaced.
                                if (!string.IsNullOrEmpty(downloadName)
                                    && fileResponse != null
                                    && fileResponse.fileContent != null
                                    && !string.IsNullOrEmpty(fileResponse.fileContent.fileName))
                                {
                                    downloadName = Utils.FileOperation.RemoveInvalidFileNameCharacter(downloadName, dmSetting.GetReplaceCharforInvalidFileNameChar());

                                    fileResponse.fileContent.fileName = System.IO.Path.GetFileNameWithoutExtension(downloadName) + System.IO.Path.GetExtension(fileResponse.fileContent.fileName);

                                    GlobalInitializer.getLogger().DebugLvl(func, 2, "File name returned is [{0}]", fileResponse.fileContent.fileName);
                                }
                            }
                        }
                        else if (this.downloadType == eDownloadType.StreamDownload && !string.IsNullOrEmpty(sourcePath))
                        {
                            // The requested path must stay within the restore folder, where downloads are prepared.
                            string restoreFolderPath = Path.GetFullPath(dmConf.getRestoreFolderPath());
                            // Combining with the restore folder and resolving with GetFullPath
                            // collapses any .. segments, and an absolute sourcePath replaces the
                            // folder entirely, so the prefix test below sees the real target.
                            string sanitizedSourcePath = Path.GetFullPath(Path.Combine(restoreFolderPath, sourcePath));
                            // The trailing separator stops a sibling such as Restore2 from passing
                            // the prefix test for Restore. A sourcePath of ..\x resolves outside
                            // the folder and gets error 1001.
                            string restoreRoot = restoreFolderPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

                            if (sanitizedSourcePath.StartsWith(restoreRoot))
                            {
                                // A fresh GUID keys the resolved path, and the response's
                                // requestId lets the client fetch later chunks through the
                                // continuation path.
                                string sSourcepathId = Guid.NewGuid().ToString();
                                addEntryToDM2Session(sSourcepathId, sanitizedSourcePath);
                                fileResponse.fileContent = this.getFileContent(sSourcepathId);
                            }
                            else
                            {
                                objErr = new Error() { errorCode = 1001, errLogMessage = string.Format("Invalid sourcePath [{0}]", sourcePath) };
                                errList.Add(objErr);
                            }
                        }
                        else if (this.downloadType == eDownloadType.Native)
                        {
                            // isContainerExport is true here, so destPath is read as a container
                            // export id, its file comes from the export record, and a missing file
                            // marks that export FAILED.
                            fileResponse.fileContent = getOfflineContent(
                                destPath,
                                //For Export request downID is not used
                                true,
                                false,
                                fileReq.appTypeId
                                );
                            if (this.auditRequired)
                            {
                                if (fileResponse.fileContent != null)
                                {
                                    global::com.pelvevel.biz.DM2Audit.Audit audit = new global::com.pelvevel.biz.DM2Audit.Audit();
                                    audit.downloadAudit(
                                        this.userGuid,
                                        (int)eDownLoadType.OFFLINE,
                                        fileResponse.fileContent.fileSize,
                                        destPath,
                                        "",
                                        ""
                                    );
                                }
                            }
                            else
                            {
                                GlobalInitializer.getLogger().DebugLvl(func, 5, "Audit skipped for download action on current request.");
                            }
                        }
                        // Package download code block
                        else if (this.downloadType == eDownloadType.Package && !string.IsNullOrEmpty(sourcePath))
                        {
                            // The requested path must stay within the packages folder.
                            string downloadIdFromXml = Guid.NewGuid().ToString();
                            // Packages live under the Packages folder of the home directory; the
                            // same resolve-then-prefix test as the stream branch keeps sourcePath
                            // inside it.
                            string cepackageDirectoryPath = Path.GetFullPath(Path.Combine(dmConf.getGalaxyHomeDir(), "Packages"));
                            string sanitizedDestPath = Path.GetFullPath(Path.Combine(cepackageDirectoryPath, sourcePath));
                            string packagesRoot = cepackageDirectoryPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

                            // The trailing separator in packagesRoot has the same role as in the
                            // restore check: a folder named PackagesOld does not pass.
                            if (sanitizedDestPath.StartsWith(packagesRoot))
                            {
                                // The GUID key plays the same role as in the stream branch; it is
                                // not read from any XML.
                                addEntryToDM2Session(downloadIdFromXml, sanitizedDestPath);
                                fileResponse.fileContent = this.getFileContent(downloadIdFromXml);
                            }
                            else
                            {
                                objErr = new Error() { errorCode = 1001, errLogMessage = string.Format("Invalid sourcePath [{0}]", sourcePath) };
                                errList.Add(objErr);
                                GlobalInitializer.getLogger().DebugLvl(func, 2, "sourcePath [{0}] is not at under Packages", sourcePath);
                            }
                        }
                        else if (this.downloadType == eDownloadType.DownloadCenter)
                        {
                            // destPath carries the numeric package id. The checks run in a fixed
                            // order: package id parse (10041), non-zero platform id (10033), then
                            // CanUserDownload for userId (5509). Only a request passing all three
                            // reaches the database for the package location.
                            dbPackage dbPackage = new dbPackage();
                            int packageId = 0;
                            bool isValidPackagePath = false;
                            DownloadValidator downloadValidator = new DownloadValidator();

                            GlobalInitializer.getLogger().DebugLvl(func, 3, "Going to fetch package information form download package request with id:[{0}]", destPath);
                            if (!int.TryParse(destPath, out packageId))
                            {
                                objErr = new Error { errorCode= 10041, errLogMessage= "Invalid packageId passed in download request" };
                                errList.Add(objErr);
                            }
                            else if(filterCount == 0)
                            {
                                objErr = new Error { errorCode =10033, errLogMessage= string.Format("Invalid platformId passed in download request for packageId:[{0}]", packageId) };
                                errList.Add(objErr);
                            }
                            else if (!downloadValidator.CanUserDownload(this.userId, packageId))
                            {
                                objErr = new Error { errorCode = 5509, errLogMessage = string.Format("Unauthorized attempt to download packageId:[{0}]", packageId) };
                                errList.Add(objErr);
                            }
                            else
                            {
                                // here pkglocation will be full or share path based on the repository type
                                AppMsg.DCPlatform dcPlatformInfo = dbPackage.GetPackagePlatformInfo(packageId, filterCount, platformName);
                                // A found record with an empty location leaves isValidPackagePath
                                // false and ends in error 10056.
                                if (dcPlatformInfo != null)
                                {
                                    if (!string.IsNullOrEmpty(dcPlatformInfo.location))
                                    {
                                        // A CS repository location is normalized with
                                        // CVFile.GetFullPath and checked directly. Other
                                        // repositories are checked as stored first; only on
                                        // failure is a NetworkConnection opened to the file's
                                        // directory with the repository account, and the check
                                        // repeated.
                                        if (dcPlatformInfo.pkgRepository.serverType == (int)DCServerType.CS)
                                        {
                                            dcPlatformInfo.location = CVFile.GetFullPath(dcPlatformInfo.location, true);

                                            GlobalInitializer.getLogger().DebugLvl(func, 3, "Found package path [{0}] for packageId:[{1}] platformId:[{2}] serverType:[{3}]", dcPlatformInfo.location, packageId, filterCount, DCServerType.CS.ToString());
                                            isValidPackagePath = CVFile.Exists(dcPlatformInfo.location);
                                        }
                                        else
                                        {

                                            isValidPackagePath = CVFile.Exists(dcPlatformInfo.location);
                                            if (!isValidPackagePath)
                                            {
                                                // here repostory is file server
                                                // network credentials can be empty if we are accessing this package with system account
                                                GlobalInitializer.getLogger().DebugLvl(func, 3, "Trying to find package path:[{0}] for packageId:[{1}] platformId:[{2}] with network credentials:[{3}]", dcPlatformInfo.location, packageId, filterCount, dcPlatformInfo.pkgRepository.domainAndUserName);
                                                var netCred = new NetworkCredential(dcPlatformInfo.pkgRepository.domainAndUserName, dmConf.GetDecryptedPassword(dcPlatformInfo.pkgRepository.encodedPassword));

                                                // permoform logon and open non-disk resource
                                                nwConnection = new NetworkConnection(Path.GetDirectoryName(dcPlatformInfo.location), netCred);

                                                // The connection stays open until the finally block,
                                                // so the chunk read below happens while it is still
                                                // connected.
                                                isValidPackagePath = CVFile.Exists(dcPlatformInfo.location);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    objErr = new Error { errorCode = 10087, errLogMessage = "Package location not found" };
                                    GlobalInitializer.getLogger().DebugLvl(func, 1, "Download package failed because server cannot find package with id :[{0}] platformId:[{1}] in database", packageId, filterCount);
                                }

                                // isValidPackagePath is false both when the file is missing and
                                // when no platform record was found, so both cases end in error
                                // 10056.
                                if (isValidPackagePath)
                                {
                                    string sTempID = Guid.NewGuid().ToString();

                                    addEntryToDM2Session(sTempID, dcPlatformInfo.location);
                                    fileResponse.fileContent = this.getFileContent(sTempID);

                                    // Only CS repositories add a download-center audit record
                                    // here; the general download audit below still runs for all.
                                    if (dcPlatformInfo.pkgRepository.serverType == (int)DCServerType.CS)
                                    {
                                        DownloadCenterDCAuditReportInfo.Add(dcPlatformInfo.pkgRepository.serverType.ToString(), downloadDestination, dcPlatformInfo.location, packageId, filterCount, platformName);
                                    }
                                }
                                else
                                {
                                    // destPath is logged as given, which is the package id text.
                                    objErr = new Error { errorCode = 10056, errLogMessage = string.Format("Unable to find physical file for requested packageId:[{0}] platformId:[{1}]", destPath, filterCount) };
                                    errList.Add(objErr);
                                }
                            }
                        }
                        else
                        {
                            // Reached for unrecognised types, app downloads with appTypeId 0 or
                            // less, and Stream or Package downloads without a SourcePath.
                            objErr = new Error();
                            objErr.errorCode = 1001;
                            objErr.errLogMessage = "Invalid Or Null Inputs";
                            errList.Add(objErr);
                        }

                        // The audit names the file when content was returned, otherwise the online
                        // URL; it stays empty when neither exists.
                        if (fileResponse.fileContent != null)
                        {
                            downloadedItemName = fileResponse.fileContent.fileName;
                        }
                        else if (fileResponse.filePath != null)
                        {
                            downloadedItemName = fileResponse.filePath;
                        }

                        // A request without client information is audited with an empty client
                        // name.
                        if (fileReq.client != null)
                        {
                            clientName = fileReq.client.name;
                        }

                        // Even if webservice failed to serve the requested files do download audit
                        GlobalInitializer.getLogger().DebugLvl(func, 5, "Audit download request.");
                        // This audit runs after every branch, successful or not, as long as
                        // auditing is on.
                        if (this.auditRequired)
                        {
                            var audit = new Audit();
                            audit.auditDownloadReq(
                                this.userId,
                                clientName,
                                this.downloadDestination,
                                downloadedItemName
                                );
                        }
                    }
                    else
                    {
                        objErr = new Error();
                        objErr.errorCode = 1001;
                        objErr.errLogMessage = "Invalid Or Null Inputs";
                        errList.Add(objErr);
                    }

                    // responseFileName replaces the base name and keeps the real extension: report
                    // with x.zip gives report.zip. It applies to both fresh and continued
                    // downloads, after any DownloadName renaming.
                    if (fileReq != null
                        && !string.IsNullOrEmpty(fileReq.responseFileName)
                        && fileResponse != null
                        && fileResponse.fileContent != null)
                    {
                        // When the content has no file name, as on chunks after the first, the
                        // name is used without an extension.
                        string renamedFileName = fileReq.responseFileName + (!string.IsNullOrEmpty(fileResponse.fileContent.fileName) ? System.IO.Path.GetExtension(fileResponse.fileContent.fileName) : "");
                        GlobalInitializer.getLogger().DebugLvl(func, 2, "File name renamed from [{0}] to [{1}]", fileResponse.fileContent.fileName, renamedFileName);
                        fileResponse.fileContent.fileName = renamedFileName;
                    }
                }
            }
            catch (Win32Exception we)
            {
                GlobalInitializer.getLogger().logException(func,we);
                // Any Win32Exception from the branches lands here; code 85 is reported separately
                // from every other code.
                objErr = new Error();
                //check whether NetworkConnection failed due to Multiple Connections
                if(we.ErrorCode == 85) // error code for multiple connections string - The local device name is already in use.
                {
                    objErr.errorCode = 10382;
                    objErr.errLogMessage = "The local device is already connected to a network resource.";
                }
                else
                {
                    // Every other Win32 failure gets the same generic download error as the
                    // general catch below.
                    objErr.errorCode = 1003;
                    objErr.errLogMessage = "Could not perform Download operation";
                }
                 
                this.errList.Add(objErr);
            }
            catch (System.Exception e)
            {
                GlobalInitializer.getLogger().logException(func,e);
                objErr = new Error();
                objErr.errorCode = 1003;
                objErr.errLogMessage = "Could not perform Download operation";
                this.errList.Add(objErr);
            }
            finally
            {
                // Closes the share connection opened for a file-server package whether or not
                // reading succeeded.
                if(nwConnection != null)
                {
                    nwConnection.Dispose();
                }
                // Logs every accumulated error, including ones from earlier calls on this
                // instance.
                if (errList != null && errList.Count > 0)
                {
                    foreach (Error errCode in errList)
                    {
                        GlobalInitializer.getLogger().DebugLvl(func,1, "ErrorCode:[{0}], ErrorMessage:[{1}]", errCode.errorCode, errCode.errLogMessage);
                    }
                }
            }

            // fileResponse is created first thing in the try, so this fallback only covers a
            // failure in that constructor; in every case the caller gets a response object.
            if (fileResponse == null)
            {
                fileResponse = new OpenFileResp();
            }
            else
            {
                //Delete the file from cache post download completion.
                if (this.downloadType == eDownloadType.DBPath
                     || fileType == EDMDownloadFileType.ExportedFile)
                {
                    // Deletion waits for the chunk with endFile true, which getFileContent sets
                    // when fewer than CHUNK_SIZE bytes come back. downloadPath must be set and
                    // still present on disk.
                    if (fileResponse.fileContent != null
                    && fileResponse.fileContent.endFile
                    && !string.IsNullOrEmpty(downloadPath)
                    && CVFile.Exists(downloadPath))
                    {
                        // An exported file takes its whole directory with it: the files are
                        // deleted first, then the folder recursively. A DBPath file is deleted on
                        // its own.
                        if (fileType == EDMDownloadFileType.ExportedFile)
                        {
                            string dirPath = Path.GetDirectoryName(downloadPath);
                            List<string> exportedFiles = CVDirectory.GetFiles(dirPath);
                            if (exportedFiles?.Count() > 0)
                            {
                                CVFile.DeleteFileList(exportedFiles);
                            }
                            CVDirectory.Delete(dirPath, true);
                            GlobalInitializer.getLogger().DebugLvl(func,5, "Deleted download path [{0}]", dirPath);
                        }
                        else
                        {
                            CVFile.Delete(downloadPath);
                            GlobalInitializer.getLogger().DebugLvl(func,5, "Deleted cached file [{0}]", downloadPath);
                        }
                    }
                }
            }
            // The instance's list is attached here, so every error from this call, and any left
            // from earlier calls, goes back to the client.
            fileResponse.errList = this.errList;
            //Log the response xml
            if (fileResponse != null)
            {
                this.printRespLog(fileResponse);
            }

            return fileResponse;
        }

        /// <summary>
        /// Returns the path registered under id, or the passed-in downloadPath unchanged when the
        /// id is absent.
        /// </summary>
        private static string SetDownloadPathFromCache(string id,string downloadPath)
        {
            Hashtable localIDHt = (Hashtable)CacheImpl.Get("ID_FILE_PATH_FOR_DOWNLOAD", CacheImpl.CacheEntity.AppLevel);
            if (localIDHt.ContainsKey(id))
            {
                downloadPath = localIDHt[id].ToString();
            }
            return downloadPath;
        }

        /// <summary>
        /// Builds a link to the file on an online share. It returns an empty string on any failure
        /// and records the reason in errList; the caller puts the result into filePath.
        /// </summary>
        private string getOnlineUrl(int appTypeId, string sourcePath, string linkOwners, ClientItem clientItem)
        {
            string func = "GetCIFile::getOnlineUrl";
            GlobalInitializer.getLogger().DebugLvl(func,3, "Request received.. ");
            Error objErr = null;
            int pClientId = 0;
            int pPort = 0;
            string clientHostname = "";
            string destURL = string.Empty;

            try
            {
                // A positive client id wins over a host name. GetClientInfo fills in the other
                // values by ref, including the port used for Exchange. When it fails, both are
                // cleared so the check below reports 1001.
                if (clientItem.id > 0 || !string.IsNullOrEmpty(clientItem.clientHostName))
                {
                    if (Convert.ToInt32(clientItem.id) > 0)
                    {
                        pClientId = Convert.ToInt32(clientItem.id);
                    }
                    else
                    {
                        clientHostname = clientItem.clientHostName;
                    }

                    dmClient dmClnt = new dmClient();
                    if (!dmClnt.GetClientInfo(ref clientHostname, ref pClientId, ref pPort))
                    {
                        pClientId = 0;
                        clientHostname = "";
                    }
                }

                // Both a client id and a host name are needed, because the id selects the share
                // pairs and the host name forms the URL.
                if (pClientId <= 0 || string.IsNullOrEmpty(clientHostname))
                {
                    objErr = new Error();
                    objErr.errorCode = 1001;
                    objErr.errLogMessage = "Invalid Or Null Inputs";
                    errList.Add(objErr);

                    GlobalInitializer.getLogger().DebugLvl(func,2, "Invalid Or Null Inputs");

                    return destURL;
                }

                // Each returned row pairs a data directory with the share name that exposes it.
                dmFastServer dmFastServer = new dmFastServer();
                DataTable shareNamePair = dmFastServer.GetShareNamePair(pClientId, appTypeId);
                if (shareNamePair != null && shareNamePair.Rows.Count > 0)
                {
                    // Every row is tried and a later match overwrites destURL, so the last
                    // matching share wins.
                    foreach (DataRow row in shareNamePair.Rows)
                    {
                        string dirName = row[dmFastServer.Columns_GetShareNamePair.DLEDIR.ToString()].ToString();
                        string shareName = row[dmFastServer.Columns_GetShareNamePair.FASTSERVERDIR.ToString()].ToString();
                        string newFilePath = string.Empty;

                        // Rows with an empty share name are skipped.
                        if (string.IsNullOrEmpty(shareName))
                            continue;

                        GlobalInitializer.getLogger().DebugLvl(func,5, "Got dirname [{0}], sharename [{1}]", dirName, shareName);

                        // The directory test applies only to file-system types; Exchange types use
                        // the share name as a prefix for the fetched message URL.
                        if (!string.IsNullOrEmpty(dirName) && Utilities.isOnlineFileSystemTypeIDA(appTypeId))
                        {
                            // File system iDA
                            dirName = dirName.TrimEnd('\\');
                            // The match ignores case and may occur anywhere, but the first
                            // dirName.Length characters are what get replaced, so the rewrite is
                            // exact when the directory starts sourcePath.
                            if (sourcePath.ToLower().IndexOf(dirName.ToLower()) > -1)
                            {
                                newFilePath = @"file:///\\" + clientHostname + @"\" + shareName + sourcePath.Remove(0, dirName.Length);
                                GlobalInitializer.getLogger().DebugLvl(func,5, "newFilePath : [{0}]", newFilePath);
                                // Replacing the whole string with newFilePath simply yields
                                // newFilePath.
                                destURL = sourcePath.Replace(sourcePath, newFilePath);
                                GlobalInitializer.getLogger().DebugLvl(func,5, "destPath : [{0}]", destURL);
                            }
                        }
                        else if (Utilities.isOnlineExchangeTypeIDA(appTypeId))
                        {
                            // Exchange iDA implement QsdkApiWrapper.fetchMsgUrl with appropriate input parameters and return url
                            string exchServerName = clientHostname;
                            int pIpFamilyPref = 0;
                            // Output buffer of 20480 characters that fetchMsgUrl writes the
                            // message URL into.
                            StringBuilder destPath = new StringBuilder(20*1024);
                            GlobalInitializer.getLogger().DebugLvl(func,5, "Parameters sent to FetchMgsURL: ");
                            GlobalInitializer.getLogger().DebugLvl(func,5, "exchServerName:[{0}]: ", exchServerName);
                            GlobalInitializer.getLogger().DebugLvl(func,5, "evmgrcPort:[{0}]: ", pPort);
                            GlobalInitializer.getLogger().DebugLvl(func,5, "ipFamilyPref:[{0}]: ", pIpFamilyPref);
                            GlobalInitializer.getLogger().DebugLvl(func,5, "lnkows:[{0}]: ", linkOwners);
                            // The instance name goes to fetchMsgUrl along with the server, port
                            // and link owners.
                            string instanceName = dmConf.getFocus();
                            GlobalInitializer.getLogger().DebugLvl(func,5, "instanceName:[{0}]: ", instanceName);
                            bool retValue = false;
                            using (QsdkWrapper qsdkWrapper = new QsdkWrapper())
                            {
                                // Runs while the QsdkWrapper instance is open; the wrapper is
                                // disposed right after the call returns.
                                retValue = QSDKApiCsWrapper.QSDKApi.QsdkApiWrapper.fetchMsgUrl(exchServerName, pPort, pIpFamilyPref, linkOwners, instanceName, destPath);
                            }

                            GlobalInitializer.getLogger().DebugLvl(func,5, "Parameters received from FetchMgsURL: ");
                            GlobalInitializer.getLogger().DebugLvl(func,5, "URLFetched:[{0}]: ", retValue);
                            GlobalInitializer.getLogger().DebugLvl(func,5, "msgUrl:[{0}]: ", destPath.ToString());
                            if (retValue)
                            {
                                if (!string.IsNullOrEmpty(destPath.ToString()))
                                {
                                    // The share name is prefixed to the returned URL.
                                    destURL = shareName + destPath;
                                    GlobalInitializer.getLogger().DebugLvl(func,5, "Online URL :[{0}]", destURL);
                                }
                                else
                                {
                                    GlobalInitializer.getLogger().DebugLvl(func,2, "Online URL is null");
                                    objErr = new Error();
                                    objErr.errorCode = 1002;
                                    objErr.errLogMessage = "URL is NULL";
                                    errList.Add(objErr);
                                }
                            }
                            else
                            {
                                GlobalInitializer.getLogger().DebugLvl(func,2, "QsdkApiWrapper::fetchMsgUrl failed to fetch the email URL");
                                objErr = new Error();
                                objErr.errorCode = 1003;
                                objErr.errLogMessage = "Failed To Execute";
                                errList.Add(objErr);
                            }
                        }
                    }
                }
                else
                {
                    objErr = new Error();
                    objErr.errorCode = 1002;
                    objErr.errLogMessage = "No ShareName Pair found";
                    errList.Add(objErr);

                    GlobalInitializer.getLogger().DebugLvl(func,2, "Share Name Pair not found for ClientId :[{0}],AppTypeId : [{1}]", pClientId, appTypeId);
                }
            }
            catch (System.Exception e)
            {
                // Unlike other paths, this error carries the exception message rather than a fixed
                // text.
                GlobalInitializer.getLogger().logException(func,e);
                objErr = new Error();
                objErr.errorCode = 1003;
                objErr.errLogMessage = e.Message;
                this.errList.Add(objErr);
            }

            GlobalInitializer.getLogger().DebugLvl(func,3, "Response Sent.. ");
            return destURL;
        }

        /// <summary>
        /// Resolves a restored or exported file for id, applies the archiver and EML adjustments,
        /// registers it under a new GUID and reads the first chunk. A missing or stub file resets
        /// the restore status or marks the export FAILED, and null is returned.
        /// </summary>
        private FileData getOfflineContent(string id, bool isContainerExport, bool isEMLConversionNeeded, int appTypeId, string downloadId = null, bool pdfRequested= false)
        {
            EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();
            string func = "GetCIFile::getOfflineContent";
            GlobalInitializer.getLogger().DebugLvl(func,2, "Request received.. with id : [{0}] and downloadId [{1}]", id, downloadId);
            Error objErr = null;
            string destPath = string.Empty;
            FileData fileData = null;
            try

            {
                bool isValidInputs = false;
                string invalidInputsErrorMessage = "ID input is NULL";
                bool isError = false;
                long resultId = 0;
                // A container export needs id itself; other requests accept either id or
                // documentID. The message records both gaps, so with neither set it reads ID input
                // is NULL.documentID input is NULL.
                if (isContainerExport)
                {
                    isValidInputs = !string.IsNullOrEmpty(id);
                }
                else
                {
                    // The message is built even when validation passes; it is only used when both
                    // values are empty.
                    isValidInputs = !string.IsNullOrEmpty(id) || !string.IsNullOrEmpty(this.documentID);
                    if (string.IsNullOrEmpty(id))
                    {
                        invalidInputsErrorMessage = "ID input is NULL.";
                    }
                    if(string.IsNullOrEmpty(this.documentID))
                    {
                        invalidInputsErrorMessage = invalidInputsErrorMessage + "documentID input is NULL.";
                    }
                }

                if (!isValidInputs)
                {
                    objErr = new Error();
                    objErr.errorCode = 1001;
                    objErr.errLogMessage = invalidInputsErrorMessage;
                    errList.Add(objErr);
                    logger.DebugLvl(func,1, invalidInputsErrorMessage);
                    fileData = null;
                }
                else
                {
                    // The path source depends on the request: the container export record, the
                    // download record when a PDF is requested, or the result-set destination,
                    // which also returns resultId.
                    if (isContainerExport)
                    {
                        object dest = new dmContainerExport().getDestinationPath(id);
                        destPath = (dest == null) ? "" : dest.ToString();
                    }
                    else
                    {
                        // pdfRequested is true only for DefaultAppDownload, which also passes
                        // downloadId.
                        if (pdfRequested)
                        {
                            dmDownload.GetDownloadedFile(id, downloadId, ref destPath);
                        }
                        else
                        {
                            dmResultSet.GetDestinationPath(id, ref destPath, ref resultId, this.documentID);
                        }
                    }

                    // The archiver and secondary-cue adjustment runs only when the database path
                    // already exists on disk.
                    if(CVFile.Exists(destPath))
                    {
                        if (Utilities.isComplianceArchiverApptype(appTypeId) || appTypeId == (int)eConstants.APP_TYPE_SECONDARY_CUE)
                        {
                            // this added for secondary cue and archiver agent , using same logic
                           getPathForArchiverAgent(ref destPath);
                        }
                    }

                    // A missing file and a stub both set isError, which triggers the status reset
                    // below.
                    if (string.IsNullOrEmpty(destPath) || !CVFile.Exists(destPath))
                    {
                        NotFound(destPath, func);
                        isError = true;
                        fileData = null;
                    }
                    else if (CVFile.IsReparsePointAttributeSet(destPath))
                    {
                        // A reparse point means only a stub was restored; the error carries
                        // resultId, which stays 0 for container exports and PDF lookups.
                        logger.DebugLvl(func,1, "Restore Status will be reset as the item restored is only a stub and not real data at path [{0}]", destPath);
                        Error objError = new Error();
                        objError.errorCode = 5508;
                        objError.errLogMessage = string.Format("Stub got restored instead of data and cannot be read from file system. Result Item ID: [{0}]", resultId);
                        this.errList.Add(objError);
                        isError = true;
                        fileData = null;
                    }else
                    {
                        // The path is registered under a new GUID so the client can fetch later
                        // chunks by the returned requestId.
                        string tempId = System.Guid.NewGuid().ToString();
                        // The extension test is exact, so a.msg is converted but a.MSG is not. A
                        // failed conversion keeps the .msg path and still serves it, with an error
                        // added.
                        if (isEMLConversionNeeded)
                        {
                            if (System.IO.Path.GetExtension(destPath).Equals(".msg"))
                            {
                                destPath = createEML(destPath);
                            }
                            else
                            {
                                logger.DebugLvl(func,2, "Depending upon application type check, EML conversion process not invoked for [{0}] and apptype [{1}]", destPath, appTypeId);
                            }
                        }
                        // The registered path may be the converted .eml file rather than the
                        // original.
                        addEntryToDM2Session(tempId, destPath);
                        fileData = this.getFileContent(tempId);
                    }
                    // Restore requests go back to NOT_STARTED with resultId; container exports are
                    // marked FAILED.
                    if(isError)
                    {
                        if(!isContainerExport)
                        {
                            if (new dmRestoreBinItem().UpdateRestoreStatus(id, dmResultSet.ERestoreStatus.NOT_STARTED,resultId))
                            {
                                logger.DebugLvl(func,1, "Restore Status updated successfully for restorebin [{0}]", id);
                            }
                            else
                            {
                                logger.DebugLvl(func,1, "Restore Status Could not be updated for restorebin [{0}]", id);
                            }
                        }
                        else
                        {
                            new dmContainerExport().updateExportStatus(id, eExportStatus.FAILED.ToString());
                        }
                    }
                    
                }
            }
            catch (System.Exception e)
            {
                // Exceptions are logged but add nothing to errList, so the caller only sees null
                // content.
                logger.logException(func,e);
                fileData = null;

            }
            logger.DebugLvl(func,3, "Response Sent.. ");
            return fileData;
        }

        /// <summary>
        /// Records error 1002 for a path that is empty or not on disk.
        /// </summary>
        private void NotFound(string destPath, string function)
        {
            GlobalInitializer.getLogger().DebugLvl(function, 3, "Invalid Path Or File not found. Path :{0}", destPath);
            Error objErr = new Error();
            objErr.errorCode = 1002;
            objErr.errLogMessage = "Invalid Path Or File not found";
            this.errList.Add(objErr);
        }

        /*
         * For Archiver DB could give the meta xml file path. But the same file may not be available in archive log
         * Hence we need to correct the path
         */
        private void getPathForArchiverAgent(ref string destPath)
        {
            // Looks for a prefixed sibling of the file. For D:\arch\123.xml in view-only mode it
            // checks D:\arch\c_123.xml, which becomes destPath if present. Otherwise the original
            // name in the same directory is used when it exists. Exceptions are logged and leave
            // destPath unchanged.
            EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();
            try
            {
                string fileName = Path.GetFileName(destPath);
                string fileFullPath = CVFile.GetFullPath(destPath, true);
                string directoryLocation = CVFile.GetParentDirectory(destPath, true, false);
                // View-only requests prefer the c_ file; live requests prefer the e_ file.
                bool deleteJournalEnvelope = (reqSiteMode == SiteMode.Viewonly);

                // The force-remove setting always selects the e_ file, even in view-only mode.
                if (dmSetting.HasForceRemoveJournalEnvelopeSetting)
                    deleteJournalEnvelope = false;

                string pathOfArchiverAgentFile = string.Empty;
                if (deleteJournalEnvelope)
                {
                    pathOfArchiverAgentFile = "c_" + fileName;
                }
                else
                {
                    pathOfArchiverAgentFile = "e_" + fileName;
                }
                fileFullPath = Path.Combine(directoryLocation, pathOfArchiverAgentFile);

                // The prefixed name is adopted only if that file exists; otherwise the original
                // file name is kept.
                if (CVFile.Exists(fileFullPath))
                {
                    fileName = pathOfArchiverAgentFile;
                    logger.DebugLvl("GetCIFile::getPathForArchiverAgent", 3, "Is archvier agent and found downloadable item with file name as [{0}]", fileName);
                }
                else
                {
                    logger.DebugLvl("GetCIFile::getPathForArchiverAgent", 3, "Is archvier agent, but could not find downloadable item at [{0}] and hence will use path fetched from DB [{1}]", fileFullPath, destPath);
                }
                // destPath is overwritten only when the final candidate exists on disk.
                fileFullPath = Path.Combine(directoryLocation, fileName);
                if (CVFile.Exists(fileFullPath))
                {
                    destPath = fileFullPath;
                }
            }
            catch (Exception e)
            {
                logger.logException("GetCIFile::getPathForArchiverAgent", e);
            }
        }

        /// <summary>
        /// Produces the file for an XML download record. DBPath serves an already registered id.
        /// Other types use the record's existing file or run an EDRM export, then register and read
        /// it. fileType and downloadPath report an exported file so the caller can delete it after
        /// the last chunk.
        /// </summary>
        private FileData getXMLDownloadFile(
            string downloadId, 
            UserInfo userInfo,
            eDownloadType downloadType,
            out EDMDownloadFileType fileType,
            out string downloadPath)
        {

            Error objErr = null;
            var downloadReqId = string.Empty;
            string downloadName = string.Empty;
            FileData fileData = null;
            fileType = EDMDownloadFileType.Unknown;
            downloadPath = string.Empty;

            try
            {
                // An empty id is reported as error 1001 and null is returned.
                if (String.IsNullOrEmpty(downloadId))
                {
                    objErr = new Error();
                    objErr.errorCode = 1001;
                    objErr.errLogMessage = "downloadId is null";
                    this.errList.Add(objErr);
                    GlobalInitializer.getLogger().DebugLvl("GetCIFile::getXMLDownloadFile", 3, "downloadId is null");
                    fileData = null;
                }
                else if (downloadType == eDownloadType.DBPath)
                {
                    // The true argument lets getFileContent answer with the shortcut form when the
                    // path is inside the restore folder.
                    fileData = this.getFileContent(downloadId, true);
                }
                else
                {
                    dmDownload dmDownload = new dmDownload();
                    // Only the first row of the record is used.
                    DataTable dt = dmDownload.Select("", downloadId, "", EDMAttribute.ALL);
                    if (dt != null && dt.Rows.Count > 0)
                    {

                        DataRow dr = dt.Rows[0];
                        bool isProcessingRequire = true;
                        // ProcessedPath is the default source; PlainXML without processing
                        // switches to Destpath below.
                        string destPath = dr[dmDownload.Columns.ProcessedPath.ToString()].ToString();
                        if (dt.Columns.Contains(dmDownload.Columns.DownloadName.ToString()))
                        {
                            downloadName = dr[dmDownload.Columns.DownloadName.ToString()].ToString();
                        }
                        if (dt.Columns.Contains(dmDownload.Columns.DownloadType.ToString()))
                        {
                            // A null DownloadType column gives 0 through GetValueOrDefault before
                            // the cast.
                            fileType = (EDMDownloadFileType)dr.Field<int?>(dmDownload.Columns.DownloadType.ToString()).GetValueOrDefault();
                        }
                        // An exported file is served from Destpath as is and reported back through
                        // downloadPath. When that file is missing nothing is registered, and
                        // unless processing is re-enabled below, the method ends with the 1002
                        // error.
                        if (fileType == EDMDownloadFileType.ExportedFile)
                        {
                            isProcessingRequire = false;
                            string filePath = dr.Field<string>(dmDownload.Columns.Destpath.ToString());
                            if (!string.IsNullOrEmpty(filePath) && CVFile.Exists(filePath))
                            {
                                downloadReqId = Guid.NewGuid().ToString();
                                addEntryToDM2Session(downloadReqId, filePath);
                                GlobalInitializer.getLogger().DebugLvl("GetCIFile::getXMLDownloadFile", 4, "File already exits. Reading it from [{0}]", filePath);
                                downloadPath = filePath;
                            }
                            else
                            {
                                GlobalInitializer.getLogger().DebugLvl("GetCIFile::getXMLDownloadFile", 1, "File doesnt exits. Cannot be downloaded");
                            }
                        }

                        // clean the name if it is empty.
                        if (string.IsNullOrWhiteSpace(downloadName))
                        {
                            // Using UtcNow ticks gives a unique placeholder name, such as
                            // DownloadName_UNAVAILABLE_ followed by the tick count.
                            downloadName = string.Format("DownloadName_UNAVAILABLE_{0}", System.DateTime.UtcNow.Ticks);
                            GlobalInitializer.getLogger().DebugLvl("GetCIFile::getXMLDownloadFile", 2, "DownloadName is empty, setting to temparary name [{0}]", downloadName);
                        }

                        // Review name needs some processing to make sure we dont have issue with various platforms accepting improper characters
                        downloadName = Utils.FileOperation.RemoveInvalidFileNameCharacter(downloadName, dmSetting.GetReplaceCharforInvalidFileNameChar());

                        // For every type except DefaultXMLDownload, AUTO_EDRM_UPON_DOWNLOAD
                        // decides whether the export runs. This overrides the value set above,
                        // including the false set for exported files.
                        if (downloadType != eDownloadType.DefaultXMLDownload)
                        {
                            object oIsProcessingRequireSetting = new dmSetting().GetSetting("AUTO_EDRM_UPON_DOWNLOAD");
                            if (oIsProcessingRequireSetting != null)
                            {
                                // Only the text True, in any case, turns processing on.
                                isProcessingRequire = string.Equals(Convert.ToString(oIsProcessingRequireSetting), "True", StringComparison.InvariantCultureIgnoreCase);
                            }
                            else
                            {
                                // With the setting absent, no export runs for these types.
                                isProcessingRequire = false;
                            }
                        }
                        GlobalInitializer.getLogger().DebugLvl("GetCIFile::getXMLDownloadFile", 2, "EDRM Processing required: [{0}]",Convert.ToString(isProcessingRequire));
                        
                        // PlainXML uses an existing file when one is on disk and runs the export
                        // only when processing is on and no file is found.
                        if (downloadType == eDownloadType.PlainXMLDownload)
                        {
                            // Without processing the file must already exist at Destpath.
                            if (!isProcessingRequire)
                            {
                                destPath = dr.Field<string>(dmDownload.Columns.Destpath.ToString());
                                GlobalInitializer.getLogger().DebugLvl("GetCIFile::getXMLDownloadFile", 2, "EDRM BY PASSED. WILL READ FROM DESTINATION PATH: [{0}]", destPath);
                            }

                            // A file found on disk is registered and processing is turned off, so
                            // the export below is skipped.
                            if (!string.IsNullOrEmpty(destPath) && CVFile.Exists(destPath))
                            {
                                downloadReqId = Guid.NewGuid().ToString();
                                addEntryToDM2Session(downloadReqId, destPath);
                                GlobalInitializer.getLogger().DebugLvl("GetCIFile::getXMLDownloadFile", 4, "File already exits. Reading it from [{0}]", destPath);
                                isProcessingRequire = false;
                            }
                            else if(isProcessingRequire == false)
                            {
                                // This error is added only when processing is off, since otherwise
                                // the export below can still create the file.
                                string errorMessage = string.Format("Download fails as file [{0}] does not exit.", destPath);
                                GlobalInitializer.getLogger().DebugLvl("GetCIFile::getXMLDownloadFile", 1, errorMessage);
                                objErr = new Error();
                                objErr.errorCode = 1002;
                                objErr.errLogMessage = errorMessage;
                                this.errList.Add(objErr);
                            }
                        }

                        // Builds an EDRM request from the download record and hands it to
                        // ExportHandler. The returned id is then read through getFileContent like
                        // any registered id.
                        if (isProcessingRequire)
                        {
                            string userGuid = string.Empty;
                            EDRMReq edrmReq = new EDRMReq();
                            int downloadTypeFromDB = 0;
                            edrmReq.containerId = dr[dmDownload.Columns.ContainerId.ToString()].ToString();
                            // A non-numeric DownloadType column leaves the request's default
                            // downloadType untouched.
                            if (!int.TryParse(dr[dmDownload.Columns.DownloadType.ToString()].ToString(), out downloadTypeFromDB))
                            {
                                GlobalInitializer.getLogger().DebugLvl("GetCIFile::getXMLDownloadFile", 3, "Could not convert downloadType to int");
                            }
                            else
                            {
                                // A value of 0 or below is replaced by AppDownload's value.
                                edrmReq.downloadType = (downloadTypeFromDB > 0) ? downloadTypeFromDB : (int)eDownloadType.AppDownload;
                            }
                            edrmReq.name = downloadName;
                            edrmReq.path = dr[dmDownload.Columns.Destpath.ToString()].ToString();
                            edrmReq.entity = DM2EntityType.OUTPUT_SET;
                            edrmReq.majorVer = EdrmMajorVer._1;
                            edrmReq.minorVer = EdrmMinorVer._1;
                            edrmReq.userInfo = new UserInfo();
                            // The caller's user information replaces the empty UserInfo created
                            // just before.
                            edrmReq.userInfo = userInfo;
                            if (dr[dmDownload.Columns.ReviewSetGuid.ToString()] != DBNull.Value)
                            {
                                userGuid = dr[dmDownload.Columns.ReviewSetGuid.ToString()].ToString().Trim();
                            }

                            // zipMode on the request depends on the type, while the call below
                            // always passes ZipMode.Zip and page size -1.
                            if (downloadType == eDownloadType.DefaultXMLDownload)
                            {
                                edrmReq.zipMode = ZipMode.Zip;
                            }
                            else if (downloadType == eDownloadType.PlainXMLDownload)
                            {
                                edrmReq.zipMode = ZipMode.PlainXML;
                            }

                            GlobalInitializer.getLogger().DebugLvl("GetCIFile::getXMLDownloadFile", 5, "Performin Cab operation...");
                            ExportHandler exporthandler = new ExportHandler();
                            exporthandler.ReviewSetGuid = userGuid.Trim();
                            GlobalInitializer.getLogger().DebugLvl("GetCIFile::getXMLDownloadFile", 5,"ReviewSetGuid : [{0}]", (string.IsNullOrEmpty(userGuid) ? "Null/Empty" : userGuid));

                            // An empty result means no file was produced and leads to the 1002
                            // error below.
                            downloadReqId = exporthandler.exportToEdrmXML(edrmReq, ZipMode.Zip, -1);
                        }


                        if (!string.IsNullOrEmpty(downloadReqId))
                        {
                            // The true argument enables the shortcut form for files inside the
                            // restore folder.
                            fileData= this.getFileContent(downloadReqId, true);
                            if(fileData != null && !string.IsNullOrEmpty(downloadName))
                            {
                                string fileName = downloadName + System.IO.Path.GetExtension(fileData.fileName);
                                // The record's name replaces the file's base name and keeps its
                                // extension. An offset of -100 marks the shortcut form.
                                if (fileData.offset != -100)
                                {
                                    fileData.fileName = fileName;
                                }
                                else //Stores the requestId
                                {
                                    // In the shortcut form fileName holds the path relative to the
                                    // restore folder, so the display name goes into requestId
                                    // instead.
                                    fileData.requestId = fileName;
                                    // The shortcut form reads no chunks, so nothing else would
                                    // remove the entry; it is dropped here.
                                    removeEntryFromDM2Session(downloadReqId);
                                }
                                GlobalInitializer.getLogger().DebugLvl("GetCIFile::getXMLDownloadFile", 2, "File name returned in response {0}", fileData.fileName);
                            }
                        }
                        else
                        {
                            objErr = new Error();
                            objErr.errorCode = 1002;
                            objErr.errLogMessage = "Xml File cant be created";
                            this.errList.Add(objErr);
                            GlobalInitializer.getLogger().DebugLvl("GetCIFile::getXMLDownloadFile", 3, "requestId from ExportHandler::exportToEdrmXML()  is null");
                        }
                    }
                    else
                    {
                        objErr = new Error();
                        objErr.errorCode = 1002;
                        objErr.errLogMessage = "Database has no values";
                        this.errList.Add(objErr);
                        GlobalInitializer.getLogger().DebugLvl("GetCIFile::getXMLDownloadFile", 3, "Datatable is null for the DownloadID : [{0}]", downloadId);
                    }
                }
            }
            catch (System.Exception e)
            {
                GlobalInitializer.getLogger().logException("GetCIFile::getXMLDownloadFile", e);
                objErr = new Error();
                objErr.errorCode = 1003;
                objErr.errLogMessage = e.Message;
                this.errList.Add(objErr);
            }
            return fileData;
        }

        /// <summary>
        /// Builds the same EDRM request as the download path but in ViewOnly mode, with the
        /// caller's page size and URL prefix. It returns the exporter's output, or an empty string
        /// when the download record is not found.
        /// </summary>
        public string viewEDRMXml(string downloadId, UserInfo userInfo, int pageSize, string prefix)
        {
            string xmlFile = string.Empty;
            dmDownload dmDownload = new dmDownload();
            DataTable dt = dmDownload.Select("", downloadId, "", EDMAttribute.ALL);

            // Only the first row of the record is used.
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                string userGuid = string.Empty;
                EDRMReq edrmReq = new EDRMReq();
                int downloadTypeFromDB = 0;
                edrmReq.containerId = dr[dmDownload.Columns.ContainerId.ToString()].ToString();
                if (!int.TryParse(dr[dmDownload.Columns.DownloadType.ToString()].ToString(), out downloadTypeFromDB))
                {
                    GlobalInitializer.getLogger().DebugLvl("GetCIFile::viewEDRMXml()", 3, "Could not convert downloadType to int");
                }
                else
                {
                    edrmReq.downloadType = (downloadTypeFromDB > 0) ? downloadTypeFromDB : (int)eDownloadType.AppDownload;
                }
                edrmReq.name = dr[dmDownload.Columns.DownloadName.ToString()].ToString();
                edrmReq.path = dr[dmDownload.Columns.Destpath.ToString()].ToString();
                edrmReq.entity = DM2EntityType.OUTPUT_SET;
                edrmReq.majorVer = EdrmMajorVer._1;
                edrmReq.minorVer = EdrmMinorVer._1;
                edrmReq.userInfo = new UserInfo();
                edrmReq.userInfo = userInfo;
                // ViewOnly is set on the request and also passed to the export call below.
                edrmReq.zipMode = ZipMode.ViewOnly;
                if (dr[dmDownload.Columns.ReviewSetGuid.ToString()] != DBNull.Value)
                {
                    userGuid = dr[dmDownload.Columns.ReviewSetGuid.ToString()].ToString().Trim();
                }
                ExportHandler exporthandler = new ExportHandler() { ReviewSetGuid = userGuid.Trim() };

                // The prefix must be set before exportToEdrmXML runs.
                exporthandler.setUrlPrefix(prefix);
                xmlFile = exporthandler.exportToEdrmXML(edrmReq, ZipMode.ViewOnly, pageSize);
            }

            return xmlFile;
        }

        /// <summary>
        /// Convenience overload that discards the resolved path.
        /// </summary>
        public Stream getFileStream(string id, bool deleteFileUponStreamClose = false)
        {
            string dummy;
            return getFileStream(id, out dummy, deleteFileUponStreamClose);
        }

        /// <summary>
        /// Returns a stream for a registered id and removes the id from the table, so each
        /// registration yields at most one stream. It returns null when the id is unknown, the file
        /// is missing or an exception occurs.
        /// </summary>
        public Stream getFileStream(string id, out string downloadFilePath, bool deleteFileUponStreamClose = false, bool isCVRoutedRequest = false)
        {
            Hashtable ht = null;
            downloadFilePath = string.Empty;
            EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();
            Stream fileStream = null;
            try
            {
                ht = (Hashtable)CacheImpl.Get("ID_FILE_PATH_FOR_DOWNLOAD", CacheImpl.CacheEntity.AppLevel);
                // The table is read without downloadTableLock; a missing table or key is logged
                // and returns null.
                if (ht != null && ht.ContainsKey(id) && ht[id] != null)
                {
                    string destPath = ht[id].ToString();
                    logger.DebugLvl("GetCIFile::getFileStream", 3, "Checking physical file [{0}] exist or not before returning stream.", destPath);
                    if (CVFile.Exists(destPath))
                    {
                        // A routed request gets a MemoryStream holding the UTF-8 bytes of the
                        // path, not the file's contents, and the path is also returned through
                        // downloadFilePath.
                        if (isCVRoutedRequest)
                        {
                            fileStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(destPath));
                            downloadFilePath = destPath;
                            logger.DebugLvl("GetCIFile::getFileStream", 3, "This is a routed request. Returning the cache path [{0}].", destPath);
                        }
                        else
                        {
                            // Opens the file with a 4096-byte buffer; deleteFileUponStreamClose is
                            // passed through to CVFileStream.
                            fileStream = new CVFileStream(destPath, 4096, deleteFileUponStreamClose);
                            logger.DebugLvl("GetCIFile::getFileStream", 3, "Obtained stream to the physcial file: [{0}]", destPath);
                        }
                        // Removed only once the file exists and the stream is made; a second call
                        // with the same id finds nothing and returns null.
                        removeEntryFromDM2Session(id);
                    }
                    else
                    {
                        logger.DebugLvl("GetCIFile::getFileStream", 1, "File does not exist or web service run time deos not have access to the path: [{0}]", destPath);
                    }
                }
                else
                {
                    logger.DebugLvl("GetCIFile::getFileStream", 1, "Item not found in cache for requestid: [{0}]", id);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged only; the caller gets null.
                logger.logException("GetCIFile::getFileStream", e);
            }
            return fileStream;
        }

        /// <summary>
        /// Reads the chunk at offset for the file registered under id and fills name, size,
        /// requestId, endFile and offset. A first extra argument equal to true enables the shortcut
        /// form, which returns a restore-folder relative path with offset -100 and no data.
        /// </summary>
        private FileData getFileContent(string id, params object[] extraArguments)
        {
            GlobalInitializer.getLogger().DebugLvl("GetCIFile::getFileContent", 3, "Request received.. with id : [{0}], Offset : [{1}], channel:[{2}]", id, this.offset, this.channel.ToString());
            FileData fileData = null;
            Error objErr = null;
            try
            {
                Hashtable ht = (Hashtable)CacheImpl.Get("ID_FILE_PATH_FOR_DOWNLOAD", CacheImpl.CacheEntity.AppLevel);
                // Hashtable's indexer returns null for a missing key, so an unknown id falls to
                // the Invalid Id found error.
                if (ht[id] != null)
                {
                    string destPath = ht[id].ToString();
                    // A registered path that no longer exists gives error 1002; the entry is not
                    // removed here.
                    if (string.IsNullOrEmpty(destPath) || !CVFile.Exists(destPath))
                    {
                        GlobalInitializer.getLogger().DebugLvl("GetCIFile::getFileContent", 3, "Invalid Path Or File not found. Path :{0}", destPath);
                        objErr = new Error();
                        objErr.errorCode = 1002;
                        objErr.errLogMessage = "Invalid Path Or File not found";
                        this.errList.Add(objErr);
                        fileData = null;
                    }
                    else
                    {
                        fileData = new FileData();

                        // Both paths are fully resolved so the prefix test compares like with
                        // like.
                        var restoreFolderPathFromSetting = dmConf.getRestoreFolderPath();
                        restoreFolderPathFromSetting = Path.GetFullPath(restoreFolderPathFromSetting);
                        var sourceFilePath = CVFile.GetFullPath(destPath, true);

                        // The SHORTCUT_DOWNLOAD setting defaults to false when it is absent.
                        var isShortCutDownloadEnabled = dmSetting.GetSettingBoolValue("SHORTCUT_DOWNLOAD", false);
                        var isShortCutDownloadForActiveCache = false;
                        GlobalInitializer.getLogger().DebugLvl("GetCIFile::getFileContent", 3, "SHORTCUT_DOWNLOAD setting value:[{0}]", isShortCutDownloadEnabled);
                        // Shortcut handling needs both the caller's true flag and the setting,
                        // plus a path under the restore folder compared ignoring case.
                        if (extraArguments != null && extraArguments.Length > 0 && object.Equals(extraArguments[0], true))
                        {
                            if(isShortCutDownloadEnabled && !string.IsNullOrWhiteSpace(sourceFilePath))
                            {
                                isShortCutDownloadForActiveCache = sourceFilePath.StartsWith(restoreFolderPathFromSetting, StringComparison.InvariantCultureIgnoreCase);

                                GlobalInitializer.getLogger().DebugLvl("GetCIFile::getFileContent", 4, "Shortcut method enabled status:[{0}] for path:[{1}] and current cache folder is:[{2}]", isShortCutDownloadForActiveCache, sourceFilePath, restoreFolderPathFromSetting);
                            }
                        }

                        if (isShortCutDownloadForActiveCache)
                        {
                            // The relative name is taken from upper-cased copies, so it comes back
                            // upper-cased. Restore folder C:\Restore and file C:\Restore\a\b.txt
                            // give \A\B.TXT, then A\B.TXT after the leading separator is removed.
                            fileData.fileName = sourceFilePath.ToUpper().Replace(restoreFolderPathFromSetting.ToUpper(), string.Empty);

                            if(fileData.fileName.StartsWith("\\") && fileData.fileName.Length > 1)
                            {
                                fileData.fileName=fileData.fileName.Substring(1);
                            }

                            GlobalInitializer.getLogger().DebugLvl("GetCIFile::getFileContent", 4, "Relative path or file name:[{0}]", fileData.fileName);

                            // The full file size is reported even though no bytes are read.
                            fileData.fileSize = CVFile.GetFileLength(destPath);

                            // This offset marks for Shortcut handling
                            fileData.offset = -100;

                            // Returns before endFile is set or the entry is removed.
                            return fileData;
                        }

                        // Only the HTTP channel reads bytes; the Stream channel leaves data null.
                        fileData.data = (this.channel == DownloadChannel.HTTP) ? this.getByteChunks(destPath) : null;

                        fileData.requestId = id;
                        // Only the first chunk carries the name and size; later chunks return them
                        // empty.
                        if (this.offset == 0)
                        {
                            fileData.fileName = System.IO.Path.GetFileName(destPath);
                            fileData.fileSize= CVFile.GetFileLength(destPath);
                            GlobalInitializer.getLogger().DebugLvl("GetCIFile::getFileContent", 3, "\nFie Path : [{0}],\nFile Size :[{1}]",destPath,fileData.fileSize);
                        }
                        // A null read on HTTP means the file could not be read and the whole
                        // result becomes null. On Stream, null data is expected and the metadata
                        // is kept.
                        if (fileData.data == null)
                        {
                            if (channel == DownloadChannel.Stream)
                            {
                                GlobalInitializer.getLogger().DebugLvl("GetCIFile::getFileContent", 3, "Skipped reading data from physical file because download channel is streamed.");
                            }
                            else
                            {
                                GlobalInitializer.getLogger().DebugLvl("GetCIFile::getFileContent", 1, "Could not read the file at [{0}]. NULL response will be returned.", destPath);
                                // Stream results skip the endFile and offset handling below and
                                // keep their table entry.
                                fileData = null;
                            }
                        }
                        else
                        {
                            // A short chunk ends the download. With a CHUNK_SIZE of 3951424, a
                            // 5000000-byte file returns 3951424 bytes at offset 0 and 1048576 at
                            // offset 1, and the second ends it.
                            if (fileData.data.Length < GetCIFile.CHUNK_SIZE)
                            {
                                // Removing the entry here means later requests with this id fail
                                // with Invalid Id found. A file that is an exact multiple of
                                // CHUNK_SIZE ends on an extra empty chunk.
                                fileData.endFile = true;
                                removeEntryFromDM2Session(id);
                            }
                            else
                            {
                                fileData.endFile = false;
                            }
                            // Echoes the chunk index the client asked for.
                            fileData.offset = this.offset;
                        }
                    }
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("GetCIFile::getFileContent", 3, "Cache doesn't contains the destination path");
                    objErr = new Error();
                    objErr.errorCode = 1002;
                    objErr.errLogMessage = "Invalid Id found";
                    this.errList.Add(objErr);
                    fileData = null;
                }
            }
            catch (System.Exception e)
            {
                GlobalInitializer.getLogger().logException("GetCIFile::getFileContent", e);
                objErr = new Error();
                objErr.errorCode = 1003;
                objErr.errLogMessage = e.Message;
                this.errList.Add(objErr);
                fileData = null;
            }
            return fileData;
        }

        /// <summary>
        /// Reads CHUNK_SIZE bytes starting at offset * CHUNK_SIZE, decrypting when encKey is set.
        /// It makes up to five attempts and returns null when the path is missing or every attempt
        /// throws.
        /// </summary>
        private byte[] getByteChunks(string path)
        {
            GlobalInitializer.getLogger().DebugLvl("GetCIFile::getByteChunks", 3, "Request received.. with Path : [{0}], offset :[{1}] ", path, this.offset);
            if (string.IsNullOrEmpty(path) || !CVFile.Exists(path))
            {
                GlobalInitializer.getLogger().DebugLvl("GetCIFile::getByteChunks", 3, "Invalid Path Or File not found. Path :{0}", path);
                return null;
            }
            byte[] fileData = null;

            FileStream devFileStream = null;
            BinaryReader blockReader = null;

            // Both values are widened to long so that offset * CHUNK_SIZE does not overflow int
            // for large files.
            long tempOffset = this.offset;
            long blockSize = GetCIFile.CHUNK_SIZE;

            // Five attempts; a successful read breaks out at once.
            int triesLeft = 5;
            while (triesLeft > 0)
            {
                // No retry message is logged before the first attempt, when triesLeft is still 5.
                if (triesLeft % 5 != 0)
                    GlobalInitializer.getLogger().DebugLvl("GetCIFile::getByteChunks", 1, "Retrying as file may be locked. Path :{0}", path);

                triesLeft--;

                try
                {
                    // Encrypted files go through the native decryptor into a pinned buffer of
                    // CHUNK_SIZE bytes.
                    if (this.encKey != null && this.encKey.Length > 0)
                    {
                        // Unmanaged call requires memory allocation - allocating buffer
                        var arr = new byte[CHUNK_SIZE];
                        // Pinning keeps the array at a fixed address while unmanaged code writes
                        // into it through ptr.
                        GCHandle gch = GCHandle.Alloc(arr, GCHandleType.Pinned);
                        IntPtr ptr = gch.AddrOfPinnedObject();

                        CVManaged.CVFileEncryptionManaged decrypt_obj = new CVManaged.CVFileEncryptionManaged();
                        // The start is a byte position, offset * CHUNK_SIZE, and bytesRead gives
                        // the actual length.
                        int bytesRead = decrypt_obj.decryptFile(path, this.encKey, ptr, tempOffset * blockSize, CHUNK_SIZE);

                        // The handle is freed before copying, since only the managed array is read
                        // afterwards.
                        gch.Free();

                        fileData = new byte[bytesRead];
                        Buffer.BlockCopy(arr, 0, fileData, 0, bytesRead);
                    }
                    else
                    {
                        // Opened with FileShare.Read so other readers can keep the file open at
                        // the same time.
                        devFileStream = CVFile.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                        blockReader = new BinaryReader(devFileStream);
                        // Chunk offset 2 with a 3951424-byte chunk seeks to byte 7902848.
                        blockReader.BaseStream.Position = tempOffset * blockSize;
                        // ReadBytes returns fewer bytes near the end and an empty array past it,
                        // which getFileContent treats as the last chunk.
                        fileData = blockReader.ReadBytes(GetCIFile.CHUNK_SIZE);
                    }

                    // Any completed read, including an empty one, ends the retry loop.
                    break;
                }
                catch (System.Exception e)
                {
                    // Each failed attempt is logged and the loop tries again until the attempts
                    // run out.
                    GlobalInitializer.getLogger().logException("GetCIFile::getByteChunks", e);
                    fileData = null;
                }
                finally
                {
                    // Closing in finally releases the file handle between attempts and after
                    // success.
                    if (blockReader != null)
                    {
                        blockReader.Close();
                    }
                    if (devFileStream != null)
                    {
                        devFileStream.Close();
                    }
                }
            }

            GlobalInitializer.getLogger().DebugLvl("GetCIFile::getByteChunks", 3, "Response sent with byte array of size :[{0}].. ",(fileData != null ? fileData.Length : 0));
            return fileData;
        }

        /// <summary>
        /// Registers id to destPath in the app-level table shared by all requests, creating the
        /// table on first use. An id that is already present keeps its existing path. Exceptions
        /// are logged and swallowed, so callers go on and later fail the lookup.
        /// </summary>
        public static void addEntryToDM2Session(String id, String destPath)
        {
            String func = "GetCIFile::addEntryToDM2Session";
            Hashtable localOpenFileHT = null;
            try
            {
                // The lock covers fetch, change and store, so two requests adding at once cannot
                // both build a new table and lose one entry.
                lock (downloadTableLock)
                {
                if (CacheImpl.Get("ID_FILE_PATH_FOR_DOWNLOAD", CacheImpl.CacheEntity.AppLevel) != null)
                {
                    localOpenFileHT = (Hashtable)CacheImpl.Get("ID_FILE_PATH_FOR_DOWNLOAD", CacheImpl.CacheEntity.AppLevel);
                    // A duplicate id is ignored without notice; the GUID keys used by the callers
                    // make duplicates unlikely.
                    if (!localOpenFileHT.ContainsKey(id))
                    {
                        localOpenFileHT.Add(id, destPath);
                        GlobalInitializer.getLogger().DebugLvl(func,3, "Added Entry into Cache For key Id: [{0}] and value: [{1}]", id, destPath);

                        // The same table is stored again under the cache key after being changed.
                        CacheImpl.Add("ID_FILE_PATH_FOR_DOWNLOAD", localOpenFileHT, CacheImpl.CacheEntity.AppLevel);
                    }
                }
                else
                {
                    // First registration: a new table is created and cached with its single entry.
                    localOpenFileHT = new Hashtable();
                    localOpenFileHT.Add(id, destPath);
                    GlobalInitializer.getLogger().DebugLvl(func,3, "Added Entry into Cache For key Id: [{0}] and value: [{1}]", id, destPath);
                    CacheImpl.Add("ID_FILE_PATH_FOR_DOWNLOAD", localOpenFileHT, CacheImpl.CacheEntity.AppLevel);
                }
                }
            }
            catch (System.Exception e)
            {
                GlobalInitializer.getLogger().DebugLvl(func, 3, "Exception Occurred While Adding ",id);
                GlobalInitializer.getLogger().logException(func, e);
            }
        }

        /// <summary>
        /// Removes id from the shared table under the same lock; an unknown id or missing table
        /// does nothing. It runs after the last chunk, after a stream is handed out and for stale
        /// continuation ids.
        /// </summary>
        public static void removeEntryFromDM2Session(String id)
        {
            String func = "GetCIFile::removeEntryFromDM2Session";
            Hashtable localOpenFileHT = null;
            try
            {
                lock (downloadTableLock)
                {
                if (CacheImpl.Get("ID_FILE_PATH_FOR_DOWNLOAD", CacheImpl.CacheEntity.AppLevel) != null)
                {
                    localOpenFileHT = (Hashtable)CacheImpl.Get("ID_FILE_PATH_FOR_DOWNLOAD", CacheImpl.CacheEntity.AppLevel);
                    // Only an existing key leads to a change and a re-store of the table.
                    if (localOpenFileHT.ContainsKey(id))
                    {
                        localOpenFileHT.Remove(id);
                        GlobalInitializer.getLogger().DebugLvl(func, 3, "Removed entry from cache, ID: [{0}]", id);

                        // The changed table is stored back under the same key.
                        CacheImpl.Add("ID_FILE_PATH_FOR_DOWNLOAD", localOpenFileHT, CacheImpl.CacheEntity.AppLevel);
                    }
                }
                }
            }
            catch (System.Exception e)
            {
                GlobalInitializer.getLogger().DebugLvl(func, 3, "Exception Occurred While Adding ", id);
                GlobalInitializer.getLogger().logException(func, e);
            }
        }

        /// <summary>
        /// Converts a .msg file to .eml with the external converter and returns the .eml path. On
        /// any failure it returns the original path and adds error 5505 or 5506.
        /// </summary>
        private String createEML(String destPath)
        {
            EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();

            logger.DebugLvl("GetCIFile::createEML", 3, "Going to invoke EML Creation procedure [{0}]", destPath);
            Error objErr=null;
            String directoryLocation = CVFile.GetParentDirectory(destPath, true, false);

            // The converter writes its output beside the source file.
            if (launchEMLCreationProcess(destPath, directoryLocation))
            {
                // Replace changes every .msg in the path, not just the extension, matching the
                // destination given to the converter.
                String emlPath = destPath.Replace(".msg", ".eml");
                if(CVFile.Exists(emlPath))
                {
                    destPath = emlPath;
                    logger.DebugLvl("GetCIFile::createEML", 2, "EML conversion succeeded and output is found at [{0}]", destPath);
                }
                else
                {
                    logger.DebugLvl("GetCIFile::createEML",1,"EML file not found at expected path [{0}]",emlPath);
                    objErr = new Error();
                    objErr.errorCode = 5505;
                    objErr.errLogMessage = "Message to EML Conversion did not get expected result.";
                    this.errList.Add(objErr);
                }
            }
            else
            {
                logger.DebugLvl("GetCIFile::createEML", 1, "EML conversion failed for [{0}]", destPath);
                objErr = new Error();
                objErr.errorCode = 5506;
                objErr.errLogMessage = "Message to EML Conversion failed.";
                this.errList.Add(objErr);
            }
            return destPath;
        }

        /// <summary>
        /// Runs CvMailConverter from the Base folder of the home directory and waits for it to
        /// exit. It returns true once the process has started and exited, whatever its exit code,
        /// so createEML checks for the output file itself.
        /// </summary>
        private bool launchEMLCreationProcess(String msgfilePath, String dstnPath)
        {
            String func = "GetCIFile:launchEMLCreationProcess";
            EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();

            try
            {
                // Empty or null paths skip everything and return false.
                if (msgfilePath != null && msgfilePath != String.Empty && dstnPath != null && dstnPath != String.Empty)
                {
                    String clientName = String.Empty;
                    object oClientINst = new dmSetting().GetSetting("CommClientName");
                    // The CommClientName setting is read here; its host name lookup is not used in
                    // the arguments.
                    String qsdkClientInst = oClientINst.ToString();
                    if (qsdkClientInst != null && qsdkClientInst != String.Empty)
                    {
                        clientName = dmConf.getWebServerHostName(qsdkClientInst);
                    }
                    String commservName = dmConf.getFocus();
                    String conversionAppName = "CvMailConverter.exe";
                    // The destination is the source path with .msg replaced by .eml, the same rule
                    // createEML uses to look for the output.
                    String emlDstnPath = msgfilePath.Replace(".msg", ".eml");
                    // Paths are quoted so spaces survive; the commserve name from getFocus is
                    // passed after -vm.
                    String args="-type 1 -src \"" + msgfilePath + "\" -dest \"" + emlDstnPath + "\" -vm " + commservName;
                    System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                    startInfo.Arguments = args;
                    startInfo.CreateNoWindow = false;
                    // The executable path is built from the home directory, so that directory must
                    // contain Base\CvMailConverter.exe.
                    startInfo.FileName = dmConf.getGalaxyHomeDir() + "\\Base\\" + conversionAppName;
                    startInfo.UseShellExecute = false;
                    startInfo.WorkingDirectory = dmConf.getGalaxyHomeDir() + "\\Base";
                    System.Diagnostics.Process processEML = new System.Diagnostics.Process();
                    processEML.EnableRaisingEvents = false;
                    processEML.StartInfo = startInfo;
                    processEML.Start();
                    // A positive process id counts as a successful start.
                    if(processEML.Id > 0)
                    {
                        logger.DebugLvl(func,1,"Started EML conversion Process successfully....process id:[{0}]",processEML.Id);
                        logger.DebugLvl(func, 1, "Waiting for EML conversion Process to exit");
                        logger.DebugLvl(func, 5, "ProcessStartInfo Arguments [{0}]",startInfo.Arguments);
                        logger.DebugLvl(func, 5, "FileName [{0}]",startInfo.FileName);
                        logger.DebugLvl(func, 5, "Working Directory [{0}]",startInfo.WorkingDirectory);

                        // Waits without a timeout, so the request is held until the converter
                        // exits.
                        processEML.WaitForExit();
                        return true;
                    }
                    else
                    {
                        logger.DebugLvl(func, 1, "ProcessStartInfo Arguments [{0}]",startInfo.Arguments);
                        logger.DebugLvl(func, 1, "FileName [{0}]",startInfo.FileName);
                        logger.DebugLvl(func, 1, "Working Directory [{0}]",startInfo.WorkingDirectory);
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                logger.DebugLvl(func, 1, e.Message);
                logger.DebugLvl(func, 1, e.StackTrace);
                return false;
            }
            // Reached only when a path argument was empty.
            return false;
        }

        /// <summary>
        /// Dumps errors, file metadata and filePath at log level 5 or above; any exception is
        /// logged and never affects the response.
        /// </summary>
        private void printRespLog(OpenFileResp resp)
        {
            string func = "GetCIFile::printRespLog";

            try
            {
                // The level is read on every call, unlike the VERBOSE field fixed at construction.
                if (GlobalInitializer.getLogger().GetLogLevel() >= 5)
                {
                    GlobalInitializer.getLogger().DebugLvl(func,5, "Response Details");

                    if (resp.errList != null && resp.errList.Count > 0)
                    {
                        foreach (Error err in resp.errList)
                        {
                            GlobalInitializer.getLogger().DebugLvl(func,5, "Error Code : [{0}] , Error: [{1}] ", err.errorCode, err.errLogMessage);
                        }
                    }
                    
                    if (resp.fileContent != null)
                    {
                        // Clears data on a deep clone, so the chunk bytes are left out of the log
                        // while the real response keeps them.
                        var fileDataClone = GenericUtils.DeepClone(resp.fileContent);
                        fileDataClone.data = null;
                        GlobalInitializer.getLogger().DebugLvl(func,5, "File Data: [{0}] ",utils.EncodeWrapper(fileDataClone));
                    }
                    if (!string.IsNullOrEmpty(resp.filePath))
                    {
                        GlobalInitializer.getLogger().DebugLvl(func, 5, "FilePath : [{0}] ", resp.filePath);
                    }
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(func, e);
            }
        }
    }
}
