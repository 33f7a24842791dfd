/*
 * Produces EDRM XML for a DownloadSet or ReviewSet, one file per page of items. The output is
 * either a browser URL to the first page or a session key for a zip of all pages. exportToEdrmXML
 * validates the request, counts the items and works out the page count. executeBatches then calls
 * dumpEdrmlXMLToDisk once per page. That call reads one page of rows in getResultItem, merges
 * index and database data in getMetaDataForItems, converts and serializes each item, and writes
 * the page through EDRMLExport. Instance fields set in exportToEdrmXML (request, entity, stores,
 * page counters, staging folder, collected file list, tag maps) are read by every later step, so
 * those steps only work after that call has filled them.
 */
using System;
using System.Linq;
using DM2WebLib;
using static DM2WebDB.dmInterface;
using DM2WebDB;
using DM2ContentIndexingMsg;
using System.Collections.Generic;
using com.pelvevel.biz.export.format.edrm11;
using System.Data;
using DM2ContentIndexingDataContract;
using com.pelvevel.biz.container.core;
using com.pelvevel.biz.helper.xml;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.com.pelvevel.biz.export;
using System.IO;
using System.Web;
using pelvevel.utils;
using com.pelvevel.biz.downloadFile;
using com.pelvevel.biz.helper.tag;
using com.pelvevel.biz.search;
using com.pelvevel.biz.common;
using ICSharpCode.SharpZipLib.Zip;
using CVSearchReq = DM2ContentIndexingDataContract.CVSearchReq;
using CVSearchResp = DM2ContentIndexingDataContract.CVSearchResp;
using Container = com.pelvevel.biz.container.core.Container;
using ContainerTags = DM2ContentIndexingMsg.ContainerTags;
using GResultItem = DM2ContentIndexingDataContract.GResultItem;
using GResultItems = DM2ContentIndexingDataContract.GResultItems;
using GetTagsResp = DM2ContentIndexingMsg.GetTagsResp;
using PagingData = com.pelvevel.biz.export.format.edrm11.PagingData;
using Tag = DM2ContentIndexingMsg.Tag;
using UserInformation = com.pelvevel.biz.export.format.edrm11.UserInformation;

namespace com.pelvevel.biz.export
{
	/// <summary>
	/// Each export keeps its request, paging position, staging folder and written file paths in
	/// instance fields, so one instance serves one exportToEdrmXML call at a time.
	/// </summary>
	public class ExportHandler
	{


        /// <summary>
        /// Starts from the configured EDRM page size; exportToEdrmXML overwrites it with the
        /// caller's size whenever that size is positive.
        /// </summary>
        int pageSize = dmConf.getEDRMPageSize();

        /// <summary>
        /// Physical paths gathered for packaging: every written page XML, then request.path in
        /// RX_EDRM_ZIP mode, then the resource files. WriteToTextFile writes them as the manifest
        /// that the zip step reads.
        /// </summary>
        List<string> listOfFiles = new List<string>();

        string reviewSetGuid = string.Empty;

        public string ReviewSetGuid
        {
            get
            {
                return reviewSetGuid;
            }
            // Setting the GUID also resolves the display name through a container lookup, and an
            // empty GUID gives the name "N\A". doConvert hands both values to the converter for
            // every item.
            set
            {
                reviewSetGuid = value;
                if (!String.IsNullOrEmpty(reviewSetGuid))
                {
                    reviewSetName = new dmContainer().GetContainerName(reviewSetGuid);
                }
                else
                {
                    reviewSetName = "N\\A";
                }
            }
        }

        /// <summary>
        /// Stays empty until ReviewSetGuid is assigned.
        /// </summary>
        string reviewSetName = string.Empty;
        
        private string containerOrDownloadId;
        private string userId;
        private DM2ContentIndexingDataContract.DM2EntityType entity;
        /// <summary>
        /// count is the total number of items in the set, numPage is count divided by pageSize and
        /// rounded up, and currentPage is the zero-based page that executeBatches is processing.
        /// </summary>
        private int count, numPage, currentPage;
        /// <summary>
        /// Rebuilt for each page only in VIEW_EDRM mode by generatePageInfo; in other modes it
        /// stays null, and generateEdrmData passes it on as is.
        /// </summary>
        private PagingData pagingData;
        /// <summary>
        /// Only one of these two stores is set, depending on the entity. getResultItem uses the
        /// same store later to fetch each page.
        /// </summary>
        private IdmContainerItem containerItem;
        private IdmDownLoad idmDownLoad;
        /// <summary>
        /// edrmlXMLFile holds the current page's file name. edrmlXMLPage1 holds the full path of
        /// page 0, from which the view URL is built.
        /// </summary>
        private string edrmlXMLFile, edrmlXMLPage1;
        /// <summary>
        /// In non-view modes it ends with a backslash because transmitFile appends the zip name
        /// directly. In VIEW_EDRM it is a timestamped Xmls subfolder that all pages share.
        /// </summary>
        private string filesStagingDir;
        private XMLSerializer serializer;
        private EDRMReq request;
        private ZipMode zipMode;
        private string urlPrefix;
        /// <summary>
        /// Keyed by tag id and filled once by populateTagList; tagGuidList holds the same ids in
        /// first-seen order, for the metadata request.
        /// </summary>
        private Dictionary<string, TagItemData> tagListMap;
        private List<string> tagGuidList;

        /// <summary>
        /// Must be set before exportToEdrmXML, because both the page-link URLs and item
        /// serialization read it.
        /// </summary>
        public void setUrlPrefix(String value) { urlPrefix = value; }

        /// <summary>
        /// Validates the request, then counts the items, pages through them writing XML files, and
        /// finally turns the result into a view URL or a download key. Missing name, user info,
        /// user name or container id raise ArgumentNullException. Any entity other than DownloadSet
        /// or ReviewSet raises ArgumentException.
        /// </summary>
        public string exportToEdrmXML(EDRMReq generationReq, ZipMode zipmode, int customPageSize)
        {
            const string functionName = "ExportHandler::exportToEdrmXML";
            GlobalInitializer.getLogger().DebugLvl(functionName, 3, "Request received.. ");
            if (null == generationReq)
                throw new ArgumentNullException("EDRM Request");
            // The zipmode argument decides the staging layout and the kind of return value.
            // request.zipMode separately decides how transmitFile builds the zip.
            zipMode = zipmode;
            if (string.IsNullOrEmpty(generationReq.name))
                throw new ArgumentNullException("name");
            if (null == generationReq.userInfo)
                throw new ArgumentNullException("userInfo");
            if (string.IsNullOrEmpty(generationReq.userInfo.userName))
                throw new ArgumentNullException("userName");
            if (string.IsNullOrEmpty(generationReq.containerId))
                throw new ArgumentNullException("containerId");
            if (generationReq.entity != DM2ContentIndexingDataContract.DM2EntityType.DownloadSet &&
                generationReq.entity != DM2ContentIndexingDataContract.DM2EntityType.ReviewSet)
                throw new ArgumentException("Invalid Argument.This is supported only for DownloadSet and ReviewSet");

            this.request = generationReq;

            this.containerOrDownloadId = generationReq.containerId;
            this.entity = generationReq.entity;

            this.userId = generationReq.userInfo.userGuid;

            // ReviewSet items come from the restore-bin item store and DownloadSet items from the
            // download store. The chosen store is kept in a field for the page queries that
            // follow.
            if (this.entity == DM2ContentIndexingDataContract.DM2EntityType.ReviewSet)
            {
                containerItem = dmRestoreBinItem.instance();
                this.count = containerItem.GetRestoreBinItemCount(containerOrDownloadId,
                    dmResultSet.ERestoreStatus.e_All_ItemStatus);
            }
            else if (this.entity == DM2ContentIndexingDataContract.DM2EntityType.DownloadSet)
            {
                idmDownLoad = dmDownload.instance();
                this.count = idmDownLoad.GetDownLoadItemsCount(containerOrDownloadId,
                    dmResultSet.ERestoreStatus.e_All_ItemStatus);
            }

            // if the page size is not provided as part of web services call, take the value from Web.config.
            if (customPageSize <= 0)
                customPageSize = dmConf.getEDRMPageSize();

            this.pageSize = customPageSize;

            // Rounds up so a partial last page still gets written. Example: count 250 with
            // pageSize 100 gives ceiling(2.5) = 3 pages (0, 1, 2). A count of 0 gives 0 pages, so
            // no XML is written.
            this.numPage = Convert.ToInt32(Math.Ceiling((count + 0.0) / pageSize));

            // Has to run after count, pageSize and numPage are set, because every page query and
            // paging-link decision reads them.
            executeBatches();
            GlobalInitializer.getLogger().DebugLvl(functionName, 5,
                String.Format("Number of pages for EDRM XML is: [{0}] with page size as [{1}] and total count of items: [{2}]",
                numPage, pageSize, count));
            GlobalInitializer.getLogger().DebugLvl(functionName, 3, "Response Sent...");
            String returnPath = "";
            // With zero pages edrmlXMLPage1 is still null, so new FileInfo(null) throws inside
            // buildViewEdrmVirtualPath and an empty string is returned. The non-view branch
            // returns an empty string whenever no zip file appears.
            if (zipmode == ZipMode.VIEW_EDRM)
            {
                returnPath = buildViewEdrmVirtualPath(edrmlXMLPage1);
            }
            else
            {
                returnPath = transmitFile();
            }
            GlobalInitializer.getLogger().DebugLvl(functionName, 3,
                String.Format("Response sent after building virtual path: [{0}]",
                returnPath));
            return returnPath;
        }

        private string buildViewEdrmVirtualPath(string fileFullName)
        {
            string returnVal = string.Empty;
            try
            {
                GlobalInitializer.getLogger().DebugLvl("ExportHandler::buildViewEdrmVirtualPath()",
                    3, "Request received for building virtual path for physical path: [{0}]",
                    new object[] { fileFullName });
                FileInfo fi = new FileInfo(fileFullName);
                if (fi != null)
                {
                    String[] pathSegment = new String[6];
                    pathSegment[0] = this.urlPrefix;
                    pathSegment[1] = "edrmXmlView";
                    // A missing ancestor gives an empty segment, so the joined URL then contains
                    // an empty part between two slashes rather than failing.
                    pathSegment[2] = fi.Directory != null && fi.Directory.Parent != null && fi.Directory.Parent.Parent != null ? fi.Directory.Parent.Parent.Name : string.Empty;
                    if (!String.IsNullOrEmpty(pathSegment[2]))
                    {
                        // UrlPathEncode escapes characters such as spaces (as %20) in each folder
                        // name separately, so the slash separators added by the Join below are not
                        // encoded.
                        pathSegment[2] = HttpUtility.UrlPathEncode(pathSegment[2]);
                    }

                    pathSegment[3] = fi.Directory != null && fi.Directory.Parent != null ? fi.Directory.Parent.Name : string.Empty;
                    if (!String.IsNullOrEmpty(pathSegment[3]))
                    {
                        pathSegment[3] = HttpUtility.UrlPathEncode(pathSegment[3]);
                    }

                    pathSegment[4] = fi.Directory != null ? fi.Directory.Name : string.Empty;
                    if (!String.IsNullOrEmpty(pathSegment[4]))
                    {
                        pathSegment[4] = HttpUtility.UrlPathEncode(pathSegment[4]);
                    }

                    pathSegment[5] = fi.Name;
                    if (!String.IsNullOrEmpty(pathSegment[5]))
                    {
                        pathSegment[5] = HttpUtility.UrlPathEncode(pathSegment[5]);
                    }

                    returnVal = string.Join("/", pathSegment);
                    GlobalInitializer.getLogger().DebugLvl("ExportHandler::buildViewEdrmVirtualPath()",
                        3, "Request processed for building virtual path for physical path: [{0}] and " +
                        "converted vitual path: [{1}]",
                        new object[] { fileFullName, returnVal });
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a null or invalid path, is logged and an empty string is
                // returned instead of a URL.
                GlobalInitializer.getLogger().logException("ExportHandler::buildViewEdrmVirtualPath()",
                    ex);
            }
            return returnVal;
        }
        /// <summary>
        /// Adds the images and edrm11.xsl only when at least one file is already listed, so an
        /// export that produced nothing gets no resource files packed.
        /// </summary>
        private void updateFileList()
        {
            if (listOfFiles != null && listOfFiles.Count > 0)
            {
                listOfFiles.AddRange(getResourceList(true));
            }
        }

        /// <summary>
        /// Uses the xmlview folder under the application base first, then the one under the restore
        /// folder. If neither exists, or the check throws, it still returns the application-base
        /// path, so later steps may see files that are not there.
        /// </summary>
        private String getBaseHomePath()
        {
            const string functionName = "ExportHandler:getBaseHomePath";

            //Adding support for view EDRM files zip download where xsltml is inside Xmls folder.
            string xmlviewFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xmlview");
            string defaultXmlViewPath = Path.Combine(dmConf.getRestoreFolderPath(), "xmlview");
            try
            {
                if (System.IO.Directory.Exists(xmlviewFolderPath))
                {
                    return xmlviewFolderPath;
                }

                if (System.IO.Directory.Exists(defaultXmlViewPath))
                {
                    return defaultXmlViewPath;
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(functionName, ex);
            }
            return xmlviewFolderPath;
        }

        /// <summary>
        /// Lists the eight viewer images under images, plus edrm11.xsl at the base when includXsl
        /// is true. The zip path asks for the stylesheet; copyAllImages does not.
        /// </summary>
        private List<string> getResourceList(bool includXsl)
        {
            List<string> filesList = new List<string>();
            string baseHomePath = getBaseHomePath();
            string baseImagesFolderPath = Path.Combine(baseHomePath, "images");
            filesList.Add(Path.Combine(baseImagesFolderPath, "divider.gif"));
            filesList.Add(Path.Combine(baseImagesFolderPath, "hdrBg.gif"));
            filesList.Add(Path.Combine(baseImagesFolderPath, "hdrLeft.gif"));
            filesList.Add(Path.Combine(baseImagesFolderPath, "hdrRight.gif"));
            filesList.Add(Path.Combine(baseImagesFolderPath, "minus.gif"));
            filesList.Add(Path.Combine(baseImagesFolderPath, "plus.gif"));
            filesList.Add(Path.Combine(baseImagesFolderPath, "btn_bg.png"));
            filesList.Add(Path.Combine(baseImagesFolderPath, "btn_bg_over.png"));
            if (includXsl)
            {
                filesList.Add(Path.Combine(baseHomePath, "edrm11.xsl"));
            }
            return filesList;
        }

        /// <summary>
        /// Writes the collected paths to a manifest text file and asks the restore-to-zip routine
        /// to build the archive from it. If the zip then exists, a new GUID is registered in the
        /// session as the key that maps to the zip path.
        /// </summary>
        private string transmitFile()
        {
            const string functionName = "ExportHandler:transmitFile";
            GlobalInitializer.getLogger().DebugLvl(functionName, 3, "Request received.. ");

            //- Create the zip file
            string zipFileName = DM2WebLib.Utilities.EscapeFileNameForIIS(request.name) + System.DateTime.Now.ToFileTime() + ".zip";
            string zipFileFullName = filesStagingDir + zipFileName;

            string sessionKeyForDownloadFile = string.Empty;

            if (this.listOfFiles != null && this.listOfFiles.Count > 0)
            {
                try
                {
                    ZipMode finalZipMode = request.zipMode;
                    // RX_EDRM_ZIP is packed as USER mode with request.path added to the file list
                    // and passed as the source path. The original mode is still checked afterwards
                    // to decide whether to update the download record.
                    if (request.zipMode == ZipMode.RX_EDRM_ZIP)
                    {

                        GlobalInitializer.getLogger().DebugLvl(functionName, 5,
                        String.Format("Input mode is ZipMode.ZipAll. \n\t Added Request path to listoffiles. Path :[{0}]",
                        request.path));
                        finalZipMode = ZipMode.USER;
                        this.listOfFiles.Add(request.path);
                    }
                    updateFileList();
                    string textFileName = zipFileName.Substring(0, zipFileName.Length - 4) + ".txt";
                    WriteToTextFile(textFileName);
                    string srcPath = null;
                    if (request.zipMode == ZipMode.RX_EDRM_ZIP)
                    {
                        srcPath = request.path;
                        GlobalInitializer.getLogger().DebugLvl(functionName, 3, srcPath);
                    }
                    if (pelvevel.biz.common.utils.StartRestoreToZIP(finalZipMode,
                        null, default(DM2ContentIndexingDataContract.SiteMode),
                        Path.Combine(filesStagingDir, textFileName), srcPath))
                    {
                        GlobalInitializer.getLogger().DebugLvl(functionName, 3, "creating zip completed successfully.");

                        // Records the finished archive on the download record: its size in whole
                        // kilobytes (integer division, so 2,500 bytes becomes 2) and its full
                        // path.
                        if (request.zipMode == ZipMode.RX_EDRM_ZIP)
                        {
                            dmDownload.instance();

                            if (File.Exists(zipFileFullName))
                            {
                                long fileSize = new FileInfo(zipFileFullName).Length;
                                fileSize /= 1024;
                                idmDownLoad.Update(this.containerOrDownloadId, 0,
                                    string.Empty, fileSize, string.Empty, EDMDownload.E_DM2_DOWNLOAD_TASK_EXPORT_PREPARE_COMLETE, 0);
                                idmDownLoad.UpdateCabFilePath(this.containerOrDownloadId, zipFileFullName);
                                GlobalInitializer.getLogger().DebugLvl(functionName, 5,
                                String.Format("Updated Cab filePath for downloadId :[{0}] with fileSize : [{1}] and filePath : [{2}] ",
                                this.containerOrDownloadId, fileSize, zipFileFullName));
                            }
                            else
                            {
                                GlobalInitializer.getLogger().DebugLvl(functionName, 4,
                                String.Format("File doesnt exists.. to update the db for the downloadId : [{0}]", this.containerOrDownloadId));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while building the zip ends the call with an empty key, skipping
                    // the session registration below.
                    GlobalInitializer.getLogger().DebugLvl(functionName, 3, "Response Sent with Exception ");
                    GlobalInitializer.getLogger().logException(functionName, ex);
                    return sessionKeyForDownloadFile;
                }
            }

            // The zip's existence is checked again even when the list was empty, so a key is
            // issued only for a file actually present at the expected path.
            if (File.Exists(zipFileFullName))
            {
                sessionKeyForDownloadFile = Guid.NewGuid().ToString();
                GetCIFile.addEntryToDM2Session(sessionKeyForDownloadFile, zipFileFullName);
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(functionName, 1,
                        String.Format("Unable to find the Zip file in the location:[{0}]", filesStagingDir));
            }

            GlobalInitializer.getLogger().DebugLvl(functionName, 3, "Response Sent.. ");
            return sessionKeyForDownloadFile;
        }

        /// <summary>
        /// Opens a text writer for this user and file name and writes every collected path in list
        /// order, then closes it. If the writer cannot be created, nothing is written.
        /// </summary>
        private bool WriteToTextFile(string textFileName)
        {
            bool bRet = false;
            TextFileWriter objTxtFileWriter = global::pelvevel.utils.WebUtilities.createTextWriter(userId, textFileName, true);
            if (null != objTxtFileWriter)
            {
                GlobalInitializer.getLogger().DebugLvl("ExportHandler::WriteToTextFile", 1,
                    "File Path: [{0}]", objTxtFileWriter.DataFilePath);

                foreach (string fileName in listOfFiles)
                {
                    objTxtFileWriter.write(fileName, false, true);
                }
                objTxtFileWriter.close(null);
            }

            return bRet;
        }

        /// <summary>
        /// Fetches page currentPage + 1, because the stores count pages from 1, sorted by
        /// modifiedTime ascending. For a ReviewSet, containerId and attr stay 0. For a DownloadSet,
        /// they come from the container the export was made from.
        /// </summary>
        public List<string> getResultItem()
        {
            List<string> itemList = new List<string>();
            DataTable dt = null;
            int containerId = 0;
            int attr = 0;
            string exportDetail = null;

            if (this.entity == DM2ContentIndexingDataContract.DM2EntityType.ReviewSet)
            {
                dt = containerItem.GetResultSet(containerOrDownloadId, (currentPage + 1), pageSize, 1, "modifiedTime asc", true, true);
            }
            else if (this.entity == DM2ContentIndexingDataContract.DM2EntityType.DownloadSet)
            {
                dt = idmDownLoad.GetDownLoadItems(containerOrDownloadId, (currentPage + 1), pageSize, 1, "modifiedTime asc");

                // get containerId for the downloadSet
                string containerGuid = dmContainerExport.GetContainerGuidForExport(containerOrDownloadId, ref attr, ref exportDetail);
                // containerId and attr are passed on to getMetaDataForItems, where attr decides
                // whether the search index is queried at all.
                containerId = new dmContainer().GetContainerId(containerGuid);
            }
            return getResultItemsFromResultSet(dt, containerId, attr);
        }

        /// <summary>
        /// Returns an empty list for a null or empty page. Otherwise it loads the tag maps on first
        /// use, builds full metadata for the rows, converts each item to ItemData and keeps every
        /// non-empty XML string. An exception is logged and the items serialized so far are
        /// returned.
        /// </summary>
        private List<string> getResultItemsFromResultSet(DataTable dt, int containerId, int attr)
        {
            const string functionName = "ExportHandler:getResultItemFromReviewSet";
            List<string> itemList = new List<string>();
            if (dt == null || dt.Rows.Count == 0)
                return itemList;
            try
            {
                if (tagListMap == null || tagGuidList == null)
                {
                    populateTagList();
                }
                GResultItems gResultItems = getMetaDataForItems(dt, containerId, attr);
                if (gResultItems != null && gResultItems.resultItem != null && gResultItems.resultItem.Count > 0)
                {
                    foreach (GResultItem rItem in gResultItems.resultItem)
                    {
                        ItemData item = (ItemData)doConvert(rItem, null);
                        string itemString = SerializeItemXML(item);
                        if (!String.IsNullOrEmpty(itemString))
                        {
                            itemList.Add(itemString);
                        }
                    }
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(functionName, 4, "getMetaDataForItems returned no items ...");
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(functionName, ex);
            }
            return itemList;
        }

        /// <summary>
        /// Joins both parts upper-cased with an underscore, e.g. "ab" and "c1" give "AB_C1", so the
        /// key does not depend on letter case.
        /// </summary>
        private String GetSearchResultItemKey(String containerGuid, String contentId)
        {
            return containerGuid.ToUpper() + "_" + contentId.ToUpper();
        }

        /// <summary>
        /// Builds one GResultItem per row of the page. Index data is used where the document was
        /// found, and database columns otherwise. Hashes and file names are then filled in, tags
        /// and other metadata are added through SearchUtils, and names and paths are adjusted for
        /// the download type.
        /// </summary>
        private GResultItems getMetaDataForItems(DataTable dt, int containerId, int attr)
        {
            const string functionName = "ExportHandler:getMetaDataForItems";
            GlobalInitializer.getLogger().DebugLvl(functionName, 5, "Request received");

            GResultItems output = new GResultItems();

            // (1) get search response
            ReviewSetIndexStore searchStore = new ReviewSetIndexStore();
            // The search request covers only the documentID values of this page's rows, scoped to
            // containerId.
            CVSearchReq searchReq = common.utils.ConvertSearchReq(ReviewSetSearchImpl.GetSearchRequest(dt.AsEnumerable().Select(r => r.Field<string>("documentID")).ToList(), containerId, false));
            CVSearchResp searchResp = null;

            // When attr says the data cannot be in the ReviewSet index, no search runs and every
            // row is built from the database. A failed search is logged and handled the same way.
            bool dataCouldBeInReviewSetIndex = Container.DataCouldBeInReviewSetIndex(attr);
            try
            {
                if (dataCouldBeInReviewSetIndex)
                {
                    searchResp = searchStore.GetItems(searchReq);
                }
            }
            catch (Exception searchStoreException)
            {
                GlobalInitializer.getLogger().Error(functionName, "Failed to get meta-data of the items from review set core. ReviewSet Id = [{0}]. Exception: [{1}]", containerId, searchStoreException.Message);
            }


            // (2) collect search response result items into a dictionary for later easy search
            Dictionary<string, GResultItem> dictSearchResultItems = new Dictionary<string, GResultItem>();
            // Indexes the search hits by documentId. On duplicates the first hit is kept and later
            // ones are only logged.
            if (searchResp != null && searchResp.searchResult != null && searchResp.searchResult.resultItem != null)
            {
                if (searchResp.searchResult.resultItem.Count > 0)
                {
                    foreach (var rItem in searchResp.searchResult.resultItem)
                    {
                        String documentId = rItem.documentId;
                        if (dictSearchResultItems.ContainsKey(documentId))
                        {
                            GlobalInitializer.getLogger().DebugLvl(functionName, 2, "Duplicate documentId [{0}] found in search result.", documentId);
                        }
                        else
                        {
                            dictSearchResultItems.Add(documentId, rItem);
                        }
                    }
                }
                else
                {
                    GlobalInitializer.getLogger().Error(functionName, "None of the items found in review set core. ReviewSet Id = [{0}]", containerId);
                }
            }

            // (3) construct the result from review set core response with other data / meta-data got from other source such as DM2 db
            try
            {
                // downloadType 2 enables optional hash computation and the name and path rewrite
                // below; downloadType 1 is handled as a single email further down.
                bool isDownloadSetForReviewSet = this.request.downloadType == 2;
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    GlobalInitializer.getLogger().DebugLvl(functionName, 4,
                                    "DataTable count : [{0}]", dt.Rows.Count);
                    output.resultItem = new List<GResultItem>();
                    // When the page's table has no hash column, every row takes the no-stored-hash
                    // path.
                    bool fileHashExists = dt.Columns.Contains(dmDownload.Columns.FILE_HASH_VALUE.ToString());
                    ViewManifestResultItemPopulateHelper resultItemPopulateHelper = new ViewManifestResultItemPopulateHelper();
                    foreach (DataRow row in dt.Rows)
                    {
                        string filePath = row[dmResultSet.Columns.OREG_FILE_PATH.ToString()].ToString();
                        string safeDocumentId = row["documentID"].ToString();

                        // (3.1) Prepare GResultItem
                        GResultItem rItem = null; // THE result item!

                        // If document exists in full text index, we could get full details from core. Otherwise, build the result item from data at DM2 database.
                        if (dictSearchResultItems.ContainsKey(safeDocumentId) == false)
                        {
                            GlobalInitializer.getLogger().DebugLvl(functionName, 10, "Document ID: [{0}] not found for Container ID: [{1}] in RSolr response. Data in DM2 DB will be used to construct the result item.", safeDocumentId, containerId);
                            rItem = ((ResultItemPopulateHelper)resultItemPopulateHelper).BuildResultItem(row);
                        }
                        else
                        {
                            rItem = dictSearchResultItems[safeDocumentId];
                        }

                        // (3.2) Prepare md5Hash
                        bool isHashExists = false;
                        Object md5Hash = fileHashExists ? row[dmDownload.Columns.FILE_HASH_VALUE.ToString()] : null;
                        if (md5Hash == System.DBNull.Value || md5Hash == null)
                        {
                            // A missing hash is computed from the file on disk only for
                            // downloadType 2, and only when the EnableWebServerEDRMHashComputation
                            // setting is on (off by default). A missing file leaves the item
                            // without a hash.
                            if (isDownloadSetForReviewSet == true && dmSetting.GetSettingBoolValue("EnableWebServerEDRMHashComputation", false))
                            {
                                md5Hash = (CVFile.Exists(filePath)) ? CVFile.GetMD5Hash(filePath) : null;
                                isHashExists = md5Hash != null;
                            }
                        }
                        else
                        {
                            isHashExists = true;
                        }

                        if (isHashExists)
                        {
                            // The hash is stored upper-cased, e.g. "ab12" becomes "AB12". Items
                            // taken from the search response are modified in place.
                            rItem.itemHash = md5Hash.ToString().ToUpper();
                        }

                        // (3.3) Prepare fileName
                        if (!String.IsNullOrEmpty(filePath))
                        {
                            // For now this is the full original path; the downloadType 2 branch
                            // below trims it to the leaf name.
                            rItem.fileName = filePath;
                        }

                        // (3.4) GResultItem is ready! Add it to output;
                        output.resultItem.Add(rItem);
                    }

                    //- if GresultItem is non-empty, get other metadata such as Tags
                    if (output.resultItem.Count > 0)
                    {
                        SearchUtils objSearchUtil = new SearchUtils();

                        // Sends all known tag ids, joined with the semicolon separator, so the
                        // metadata call can attach tags. Its return value replaces output, so the
                        // rewrites below apply to the returned items.
                        if (tagGuidList == null)
                        {
                            populateTagList();
                        }
                        string tagGuid = common.utils.GetStringFromList(this.tagGuidList, Constants.SEMICOLON_SEPARATOR);
                        GetResultItemsMetaDataReq getResultItemsMetaDataReq = new GetResultItemsMetaDataReq();
                        getResultItemsMetaDataReq.input = output;
                        getResultItemsMetaDataReq.sharedEntities = new GResultItemMetaData();
                        getResultItemsMetaDataReq.sharedEntities.tagIdList = tagGuid;
                        output = objSearchUtil.GetDataContractResultItemsMetaData(getResultItemsMetaDataReq, true);

                        // some manipulation in the result item before returning..
                        if (output != null && output.resultItem != null && output.resultItem.Count > 0)
                        {
                            // For a single-email download every item gets the file name of
                            // request.path and the relative path ".".
                            string fileName = Path.GetFileName(request.path);
                            string filePath = ".";

                            var isDownloadSetForSingleEmail = this.request.downloadType == 1;
                            foreach (var item in output.resultItem)
                            {
                                if (isDownloadSetForSingleEmail)
                                {
                                    item.fileName = fileName;
                                    item.filePath = filePath;
                                }
                                else if (isDownloadSetForReviewSet)
                                {
                                    // For downloadType 2, the name is cut to its last segment.
                                    // Email-type items use their folderPath as filePath, and other
                                    // items keep their filePath, with null turned into an empty
                                    // string.
                                    item.fileName = Path.GetFileName(item.fileName);
                                    if (DM2WebLib.Utilities.isEmailTypeIDA(item.appType, item.dataType))
                                    {
                                        item.filePath = item.folderPath;
                                    }
                                    else
                                    {
                                        item.filePath = item.filePath ?? string.Empty;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(functionName, 4, "GREsultItems is null or count is 0");
                    }
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(functionName, 4, "DataTable is null...");
                }
            }
            catch (Exception ex)
            {
                // An exception in this stage is logged and output is returned as it stands, which
                // may be partly built.
                GlobalInitializer.getLogger().logException(functionName, ex);
            }

            GlobalInitializer.getLogger().DebugLvl(functionName, 5, "Response Sent");

            return output;
        }

        /// <summary>
        /// Serializes one ItemData with the current urlPrefix and returns null on failure;
        /// getResultItemsFromResultSet drops such items.
        /// </summary>
        private String SerializeItemXML(ItemData data)
        {
            const string functionName = "EDRMLExport:SerializeItemXML";
            //This method serializes the passed object to XML and returns
            //it has a string.
            string strResult = null;
            XMLSerializer localSerializer = null;

            try
            {
                if (localSerializer == null)
                {
                    localSerializer = new XMLSerializer();
                }

                strResult = localSerializer.SerializeObject(data, typeof(ItemData), urlPrefix);
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().DebugLvl(functionName, 1, "The XML returned : [{0}]", strResult);
                GlobalInitializer.getLogger().logException(functionName, ex);
            }
            return strResult;
        }

        /// <summary>
        /// Makes a new converter for each item, carrying the request, the tag map and the ReviewSet
        /// guid and name, and converts the search item into ItemData. The caller passes null as the
        /// item argument.
        /// </summary>
        private Object doConvert(GResultItem rItem, ItemData item)
        {
            GResultItemtoItemDataConverter conv =
                new GResultItemtoItemDataConverter(request, tagListMap)
                {
                    ReviewSetGuid = this.reviewSetGuid,
                    ReviewSetName = this.reviewSetName
                };
            return conv.convert(rItem, item);
        }

        /// <summary>
        /// Assembles the header of one page and its item list. The version is fixed at 1.1,
        /// ResultItemList comes from the page at currentPage, and PagingInfo is null outside
        /// VIEW_EDRM.
        /// </summary>
        public EDRMData generateEdrmData()
        {
            EDRMData outData = new EDRMData();
            outData.CommClientName = global::pelvevel.utils.WebUtilities.getWebServerHostName();
            outData.ContainerName = request.name;
            outData.Description = request.description;
            outData.MajorVer = "1";
            outData.MinorVer = "1";
            outData.ResultItemList = getResultItem();
            outData.Username = request.userInfo.userName;
            outData.DownloadPath = request.path;
            outData.PagingInfo = pagingData;
            return outData;
        }

        public bool isEntityAccessible()
        {
            return false;
        }

        /// <summary>
        /// Runs the whole per-page item pipeline through generateEdrmData and renders it with
        /// EDRMLExport. Failures yield an empty string rather than null, so dumpEdrmlXMLToDisk
        /// still writes and lists the file.
        /// </summary>
        public string getEdrmXML()
        {
            const string functionName = "ExportHandler:getEdrmXML";

            try
            {
                if (serializer == null)
                {
                    serializer = new XMLSerializer();
                }
                EDRMLExport exEDRM = new EDRMLExport(generateEdrmData());
                exEDRM.setUrlPrefix(this.urlPrefix);
                return exEDRM.exportToXML();
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(functionName, ex);
            }

            return string.Empty;
        }

        private bool isFirstPage() { return currentPage == 0; }

        /// <summary>
        /// With numPage 3: page 0 shows only a next link, page 1 shows both links, and page 2 shows
        /// only a previous link. With numPage 1 no link is shown.
        /// </summary>
        private bool isLastPage() { return currentPage >= numPage - 1; }

        private bool isNextPageLinkNeeded() { return numPage > 0 && currentPage < numPage - 1; }

        private bool isPrevPageLinkNeeded() { return !isFirstPage(); }

        /// <summary>
        /// Link targets use the VIEW_EDRM naming, escaped name + "_" + page + ".xml" without a
        /// timestamp, in the same staging folder. Page 1 of "Exp" therefore links to Exp_0.xml and
        /// Exp_2.xml, whether or not those files have been written yet.
        /// </summary>
        private void generatePageInfo()
        {
            try
            {
                pagingData = new PagingData();
                if (isNextPageLinkNeeded())
                {
                    String nextPageXMLName = DM2WebLib.Utilities.EscapeFileNameForIIS(request.name) + "_" + (currentPage + 1).ToString() + ".xml";
                    FileInfo fi = new FileInfo(Path.Combine(filesStagingDir, nextPageXMLName));
                    pagingData.NextPageLink = buildViewEdrmVirtualPath(fi.FullName);
                }
                if (isPrevPageLinkNeeded())
                {
                    String prevPageXMLName = DM2WebLib.Utilities.EscapeFileNameForIIS(request.name) + "_" + (currentPage - 1).ToString() + ".xml";
                    FileInfo fi = new FileInfo(Path.Combine(filesStagingDir, prevPageXMLName));
                    pagingData.PreviousPageLink = buildViewEdrmVirtualPath(fi.FullName);
                }
            }
            catch (Exception exx)
            {
                GlobalInitializer.getLogger().logException("ExportHandler::generatePageInfo()", exx);
            }
        }

        /// <summary>
        /// This function copies all the needed images to the virtual directory created on
        /// the xml output location
        /// </summary>
        /// <param name="targetPath">The physical directory where the xml output will be saved</param>
        private void copyAllImages(String targetPath)
        {
            try
            {
                //1. Get the list of images
                //2. Copy them to the target path"
                foreach (var fle in getResourceList(false))
                {
                    try
                    {
                        if (File.Exists(fle))
                        {
                            String targetFleName = new FileInfo(fle).Name;
                            targetFleName = Path.Combine(targetPath, targetFleName);
                            if (!File.Exists(targetFleName))
                            {
                                File.Copy(fle, targetFleName);
                                GlobalInitializer.getLogger().DebugLvl("ExportHandler::copyAllImages()",
                                    5, "Finished copying file {0} from source location [{1}] to target location [{2}].",
                                    new object[] { targetFleName, fle, targetPath });
                            }
                        }
                        else
                        {
                            GlobalInitializer.getLogger().DebugLvl("ExportHandler::copyAllImages()",
                                2, "Source file does not exist.");
                        }
                    }
                    catch (Exception filesCopyException)
                    {
                        GlobalInitializer.getLogger().logException("ExportHandler::copyAllImages()",
                            filesCopyException);
                    }
                }
            }
            catch (Exception exx)
            {
                GlobalInitializer.getLogger().logException("copyAllImages", exx);
            }
        }

        /// <summary>
        /// Writes the XML for currentPage to the staging folder and records its path. Returns the
        /// writer's close result, or false after an exception.
        /// </summary>
        public Boolean dumpEdrmlXMLToDisk()
        {
            const string functionName = "ExportHandler:dumpEdrmlXMLToDisk";
            /*This function gets the edrml xml and writes to the disk for future packaging*/

            TextFileWriter textFileWriter = null;
            string edrmlXMLFull = string.Empty;
            if (zipMode != ZipMode.VIEW_EDRM)
            {
                // In non-view modes the folder is recomputed on every page and ends with a
                // separator, which transmitFile relies on when appending the zip name.
                filesStagingDir = global::pelvevel.utils.WebUtilities.getWebServerPathForFiles(userId) + "\\";
            }
            else
            {
                // The timestamped Xmls subfolder is created only on page 0 and kept in the field
                // for later pages. That keeps every page and its relative links in one folder.
                if (this.currentPage == 0)
                {
                    filesStagingDir = Path.Combine(global::pelvevel.utils.WebUtilities.getWebServerPathForFiles(userId),
                                                    "Xmls");
                    filesStagingDir = Path.Combine(filesStagingDir, System.DateTime.Now.ToFileTime().ToString());
                }
            }
            GlobalInitializer.getLogger().DebugLvl(functionName, 5,
                "File staging dir of EDRM XML Generation: [{0}]", filesStagingDir);
            try
            {
                if (zipMode != ZipMode.VIEW_EDRM)
                {
                    // Non-view names include the page and a file time so files do not clash. View
                    // names leave out the time so that generatePageInfo can predict them.
                    this.edrmlXMLFile = DM2WebLib.Utilities.EscapeFileNameForIIS(request.name) + "_" + currentPage.ToString() + "_" + System.DateTime.Now.ToFileTime().ToString() + ".xml";
                }
                else
                {
                    this.edrmlXMLFile = DM2WebLib.Utilities.EscapeFileNameForIIS(request.name) + "_" + currentPage.ToString() + ".xml";
                }
                if (zipMode == ZipMode.VIEW_EDRM)
                {
                    // Paging links are built before getEdrmXML, because generateEdrmData reads
                    // pagingData. The folder must exist before the images are copied into it.
                    generatePageInfo();
                    if (!System.IO.Directory.Exists(filesStagingDir))
                    {
                        System.IO.Directory.CreateDirectory(filesStagingDir);
                    }
                    copyAllImages(filesStagingDir);
                }
                textFileWriter = new TextFileWriter(filesStagingDir, this.edrmlXMLFile, System.Text.Encoding.UTF8);
                textFileWriter.openFile(false, false);
                GlobalInitializer.getLogger().DebugLvl(functionName, 2,
                            "Creating Edrml file @ [{0}]", textFileWriter.DataFilePath);

                edrmlXMLFull = getEdrmXML();

                if (edrmlXMLFull != null)
                {
                    textFileWriter.write(edrmlXMLFull, true, false);
                    // Only files written with content are listed for zipping, and the path of page
                    // 0 is kept for the view URL.
                    listOfFiles.Add(textFileWriter.DataFilePath);
                    if (isFirstPage())
                        edrmlXMLPage1 = textFileWriter.DataFilePath;
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(functionName, 1, "Edrml xml return null");
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().DebugLvl(functionName, 1, "Edrml xml @ [{0}]", edrmlXMLFull);
                GlobalInitializer.getLogger().logException(functionName, ex);
                // Closes the writer after an error so the file handle is released before returning
                // false.
                if (textFileWriter != null)
                {
                    textFileWriter.close(null);
                }
                return false;
            }
            if (textFileWriter != null)
            {
                return textFileWriter.close(null);
            }

            return (textFileWriter != null);
        }

        /// <summary>
        /// Processes pages 0 to numPage - 1 in order, setting currentPage first because every later
        /// step reads it. A failed page is only missing from listOfFiles.
        /// </summary>
        private void executeBatches()
        {
            for (int i = 0; i < numPage; i++)
            {
                this.currentPage = i;
                dumpEdrmlXMLToDisk();
            }
        }

        /// <summary>
        /// The storage path and file name are joined directly, so the path has to end with a
        /// separator. CommitUpdate writes all added files to the archive in one update.
        /// </summary>
        private void CreateZipFile(string zipFileStoragePath, string zipFileName, List<string> fileToCompress)
        {
            ICSharpCode.SharpZipLib.Zip.ZipFile zFile = ICSharpCode.SharpZipLib.Zip.ZipFile.Create(zipFileStoragePath + zipFileName);
            zFile.BeginUpdate();
            foreach (String files in fileToCompress)
            {
                zFile.Add(files);
            }
            zFile.CommitUpdate();
            zFile.Close();
        }

        /// <summary>
        /// Fills the tag id map and id list from the tags available to userId. The collections are
        /// replaced before the fetch, so a failure leaves them empty but not null, and callers do
        /// not load them again.
        /// </summary>
        private void populateTagList()
        {
            const string functionName = "ExportHandler::populateTagList";
            try
            {
                GlobalInitializer.getLogger().DebugLvl(functionName, 5, "populating tag list and tagGuidList..");
                this.tagListMap = new Dictionary<string, TagItemData>();
                this.tagGuidList = new List<string>();

                TagHelper tagH = new TagHelper();
                GetTagsResp resp = tagH.GetTagsFromUserInfo(userId);

                if (resp != null && resp.containerTags != null && resp.containerTags.Count > 0)
                {
                    GlobalInitializer.getLogger().DebugLvl(functionName, 5,
                                "Tag response returned total : [{0}]", resp.containerTags.Count);
                    TagItemData tagData = null;
                    foreach (ContainerTags ct in resp.containerTags)
                    {
                        if (ct != null)
                        {
                            if (ct.tags != null && ct.tags.Count > 0)
                            {
                                String containerName, ownerName = string.Empty, ownerGuid = string.Empty;
                                containerName = string.Empty;

                                if (ct.container != null)
                                {
                                    containerName = ct.container.containerName;
                                    if (ct.container.ownerInfo != null)
                                    {
                                        ownerName = ct.container.ownerInfo.userName;
                                        ownerGuid = ct.container.ownerInfo.userGuid;
                                    }
                                }
                                if (String.IsNullOrEmpty(ownerName))
                                {
                                    ownerName = "N/A";
                                }
                                if (String.IsNullOrEmpty(ownerGuid))
                                {
                                    ownerGuid = "N/A";
                                }
                                foreach (Tag t in ct.tags)
                                {
                                    tagData = new TagItemData();
                                    // Tags are named "container\tag" when the container has a
                                    // name, e.g. "Legal\Hot", and by the tag name alone otherwise.
                                    // An empty result becomes "N/A", and that display name is also
                                    // used as tagId.
                                    String tagNameToBeSent = (String.IsNullOrEmpty(containerName)) ? t.name :
                                                                    String.Format("{0}\\{1}", containerName, t.name);
                                    tagData.tagName = (String.IsNullOrEmpty(tagNameToBeSent)) ?
                                                "N/A" :
                                                tagNameToBeSent;
                                    tagData.tagId = tagData.tagName;
                                    tagData.user = new UserInformation();
                                    tagData.user.userName = ownerName;
                                    tagData.user.userGuid = ownerGuid;
                                    // Tags without an id are skipped. When the same id appears
                                    // under several containers, the first entry is kept for both
                                    // collections.
                                    if (!(String.IsNullOrEmpty(t.id)) && !(this.tagListMap.ContainsKey(t.id)))
                                    {
                                        this.tagListMap.Add(t.id, tagData);
                                        if (!this.tagGuidList.Contains(t.id))
                                        {
                                            this.tagGuidList.Add(t.id);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(functionName, 4, "Tag response is null or no items found");
                }

            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(functionName, ex);
            }
        }
	}
}
