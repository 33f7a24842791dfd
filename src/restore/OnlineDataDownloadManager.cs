/*
 * Exports or deletes files that sit in datasource directories. Requested items are grouped by
 * datasource ID into DownloadInfo records. CheckFileAvailable reads each datasource's directory
 * list and credentials, opens UNC connections, sets every item's restoreStatus and builds a text
 * report. TriggerExportOnlineData then copies readable items into a per-download folder under the
 * export parent path, records each destination in the download tables, writes a summary report
 * file and registers it under a report ID made once in the static constructor.
 * TriggerDeleteOnlineData instead deletes readable files and posts soft-delete states per
 * datasource. Connections opened during the check stay in each DownloadInfo until the copy or
 * delete step disposes them, so the check must run first.
 */
using com.pelvevel.biz.common;
using static com.pelvevel.biz.common.utils;
using com.pelvevel.biz.container.type;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.sea.DCubeDataContract;
using com.pelvevel.biz.sea.ExportHandler;
using pelvevel.utils;
using CVGuiMsg;
using DM2ContentIndexingDataContract;
using DM2WebDB;
using DM2WebDB.sea;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebLib.UnManagedWrappers;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace com.pelvevel.biz.restore
{
    //Summary description for OnlineDataDownloadManager
    //
    public class OnlineDataDownloadManager : DownloadManager
    {
        private enum ConnectionStatus { None, Connected, Failed };

        /// <summary>
        /// One MD5 instance shared by every caller of GetMd5Hash. HashAlgorithm instances must not
        /// be used by several threads at once, which is why GetMd5Hash locks on this object around
        /// each ComputeHash call.
        /// </summary>
        private static System.Security.Cryptography.MD5 md5HashGenerator;
        /// <summary>
        /// Hex MD5 ID set once by the static constructor. It keys the placeholder item inserted
        /// there, the report row added by AddReportToDownloadResultSet and the destination update
        /// for that row, so all three must use this same value for the report to be found.
        /// </summary>
        private static string OnlineDataReportFileGuid;
        /// <summary>
        /// Composite format pattern whose {0} is filled with the download GUID, so a download with
        /// ID abc gets a report file named ExportSummary_abc.txt. The static constructor stores the
        /// unformatted pattern as the placeholder item's fileName.
        /// </summary>
        protected static string OnlineDataReportFileName;
        /// <summary>
        /// Separator for the datasource's directory property, which may list several roots, such as
        /// \\srv\a,\\srv\b; CreateConnection and IsInsideDirectories both split on it.
        /// </summary>
        protected const char COMMA = ',';
        /// <summary>
        /// Upper bound on the numbered-name probe in RestoreFilesToWebCache. Once the counter
        /// reaches it, that item is failed with an exception instead of being copied.
        /// </summary>
        protected const int MAX_FILE_SAME_NAME = 10000;
        /// <summary>
        /// Per-instance flag that lets AddReportToDownloadResultSet register the summary report
        /// only once for this manager. It is set only after both database calls succeed, so a
        /// failed attempt leaves it false and a later call tries again.
        /// </summary>
        protected bool isResultUpdatedInDB;

        // GSA-4634 - static constructors can be defined multiple time but will only be called once
        // Therefore all creation of report element in CI DB should be put here. 
        static OnlineDataDownloadManager()
        {
            // GSA-5590. Create a dummy entry in CI DB. This entry contains the real path of our dummy file that will be included in the dummy Online Data Export Report
            md5HashGenerator = System.Security.Cryptography.MD5.Create(); // Create an instance of MD5CryptoServiceProvider
            // md5HashGenerator must be assigned before GetMd5Hash is called further down, so the
            // field assignments come first.
            OnlineDataReportFileGuid = string.Empty;
            OnlineDataReportFileName = "ExportSummary_{0}.txt";

            // A plain GUID is the fallback seed, kept if building the longer seed below throws,
            // for example when GetExportParentPath fails.
            string pseudoGuid = Guid.NewGuid().ToString();
            try
            {
                // The seed joins the export path, the name pattern, a fresh GUID, the fixed value
                // 200 and the current tick count, so the hashed report ID differs on every process
                // start.
                pseudoGuid = string.Format("dummy{0}{1}{2}{3}{4}record", ExportStatusHandler._instance.GetExportParentPath(), OnlineDataReportFileName, Guid.NewGuid().ToString(), 200, DateTime.Now.Ticks);
            }
            catch { }

            // The 32-character hex hash becomes the report ID and is written into ResultItemID,
            // turboGuid and documentId of the placeholder item alike.
            OnlineDataReportFileGuid = GetMd5Hash(pseudoGuid);
            GResultItem item = new GResultItem();
            item.ResultItemID = OnlineDataReportFileGuid;
            // Fixed placeholder values; appType 200 matches the appType that PopulateProperties
            // later gives the report row.
            item.commcellNo = 0;
            item.aFileId = 1;
            item.aFileOffset = 0;
            item.aFileLength = 100;
            item.appType = 200;
            item.sizeKB = 100;
            item.modifiedTime = 0;
            item.jobId = 0;
            item.filePath = string.Format("dummyPath{0}", OnlineDataReportFileGuid);
            item.fileName = OnlineDataReportFileName;
            item.turboGuid = OnlineDataReportFileGuid;
            item.documentId = OnlineDataReportFileGuid;
            item.appId = 0;

            try
            {
                GResultItems resultItems = new GResultItems();
                resultItems.resultItem = new List<GResultItem>();
                resultItems.resultItem.Add(item);
                // Inserts the one-item list, passing the report ID for both identifying arguments.
                // A failure here is swallowed, so the type still initializes and the class stays
                // usable without the placeholder row.
                new ReviewSet().InsertItemsToDB(resultItems, OnlineDataReportFileGuid, OnlineDataReportFileGuid, false);
            }
            catch { }
        }

        public OnlineDataDownloadManager()
            : base()
        {
        }

        /// <summary>
        /// Entry point for a web-service download. It stores the caller's GUID in the inherited
        /// UserGuid before running the base PerformDownload flow in WS mode. Failures never escape
        /// this method: each is logged and turned into one error entry on the returned response.
        /// </summary>
        public override DownloadResp Download(DownloadRequest downloadReq, string userGuid)
        {
            string function = "OnlineDataExport:Download";
            DownloadResp ret = new DownloadResp();
            try
            {
                UserGuid = userGuid;
                ret = PerformDownload(downloadReq, SiteMode.WS, false);
            }
            catch (DownloadException ex)
            {
                GlobalInitializer.getLogger().logException(function, ex);
                // A DownloadException keeps its own error code and message; the branch below
                // reports any other exception under GENERIC_ERROR with the exception's message.
                Error tmpErr = utils.AddError((int)ex.ErrorCode, ex.ErrorMessage, function);

                // When PerformDownload throws, ret is still the empty response created above, so
                // its error list has to be created before adding.
                if (ret.errList == null)
                {
                    ret.errList = new List<Error>();
                }

                ret.errList.Add(tmpErr);
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(function, ex);
                Error tmpErr = utils.AddError((int)DownloadException.DownloadError.GENERIC_ERROR, ex.Message, function);

                if (ret.errList == null)
                {
                    ret.errList = new List<Error>();
                }

                ret.errList.Add(tmpErr);
            }

            return ret;
        }

        #region Md5Hash
        /// <summary> 
        /// Static Generic Md5 generator
        /// </summary> 
        public static string GetMd5Hash(string input)
        {
            // Convert the input string to a byte array and compute the hash.
            byte[] data;
            // The lock serializes access to the shared hash instance, so concurrent callers each
            // get the digest of their own input.
            lock (md5HashGenerator)
            {
                // The input is hashed as UTF-8 bytes, so the same text always yields the same ID
                // across calls and processes.
                data = md5HashGenerator.ComputeHash(Encoding.UTF8.GetBytes(input));
            }

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int counter = 0; counter < data.Length; counter++)
            {
                // The "x2" format writes each byte as two lowercase hex digits, so byte 0x0A
                // becomes "0a" and the 16-byte digest becomes a 32-character string.
                sBuilder.Append(data[counter].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }
        #endregion

        /// <summary>
        /// This override and GetRetryOptionXML add no retry data for online exports; the latter
        /// returns an empty string.
        /// </summary>
        protected override void FillDownloadRequest(DownloadRequest downloadReq, string retryOptionXML)
        {
            // Keep this empty
        }

        protected override string GetRetryOptionXML(DownloadRequest downloadReq)
        {
            // Keep this empty
            return string.Empty;
        }

        protected override void CreateDownloadType(DownloadRequest req)
        {
            // Uses a fixed type code for the factory, independent of the request. downloadType
            // must be set before ValidateUserAccess runs, because that method calls into it.
            this.downloadType = DownloadFactory.CreateDownloadType(6);
        }

        protected override DownloadResp AddDownloadItems(DownloadRequest downloadReq)
        {
            DownloadResp ret = new DownloadResp();
            try
            {
                // The base call creates the download record and supplies its ID. The response is
                // then replaced by the one from TriggerExportOnlineData, so only the downloadId
                // and errList set there reach the caller.
                ret = base.AddDownloadItems(downloadReq); // This will return the downloadID
                ret = TriggerExportOnlineData(ret.downloadId, containerDetails.resultSetContainer, downloadReq);
            }
            catch (DownloadException ex)
            {
                GlobalInitializer.getLogger().logException("OnlineDataDownloadManager:AddDownloadItems", ex);
                // Both branches log and rethrow unchanged, leaving conversion into error entries
                // to the caller, such as Download.
                throw;
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("OnlineDataDownloadManager:AddDownloadItems", ex);
                throw;
            }

            // With VERBOSE the whole encoded response is logged; otherwise only a short marker is
            // written.
            if (VERBOSE)
                GlobalInitializer.getLogger().DebugLvl("OnlineDataDownloadManager:AddDownloadItems", 5, "Response sent: [{0}]"
                    , utils.EncodeWrapper(ret));
            else
                GlobalInitializer.getLogger().DebugLvl("OnlineDataDownloadManager:AddDownloadItems", 5, "Response sent");

            return ret;
        }

        /// <summary>
        /// Variant for callers that already hold a download ID. The base registers the items under
        /// that ID, with 0 as its second argument, then the export runs and its errors are appended
        /// to the base response's list, which is created if the base returned none. Exceptions from
        /// either step are not caught here.
        /// </summary>
        public DownloadResp AddDownloadItems(DownloadRequest downloadReq, string downloadId)
        {
            DownloadResp ret = new DownloadResp();
            ret = base.AddDownloadItems(downloadReq, 0, downloadId);

            DownloadResp resp = TriggerExportOnlineData(ret.downloadId, containerDetails.resultSetContainer, downloadReq);

            if (resp != null && resp.errList != null && resp.errList.Count > 0)
            {
                ret.errList = ret.errList ?? new List<Error>();
                ret.errList.AddRange(resp.errList);
            }

            return ret;
        }

        protected override void ValidateUserAccess(string userGuid)
        {
            // The download type's own access check on containerDetails runs before the base check.
            // Either may throw, and containerDetails must already be filled when this is called.
            downloadType.ValidateUserAccess(containerDetails, userGuid);
            base.ValidateUserAccess(userGuid);
        }

        /// <summary>
        /// This is a function for Export Online Data. Currently this is called by Prepare Download for Live Data preview item(s)
        /// </summary>
        /// <param name="downloadGuid"></param>
        /// <param name="myContainer">The real list of files to be send over web</param>
        /// <param name="request"></param>
        /// <returns></returns>
        public DownloadResp ExportOnlineData(string downloadGuid, Container myContainer, DownloadRequest request)
        {
            string function = "OnlineDataDownloadManager:ExportOnlineData";
            DownloadResp ret = new DownloadResp();
            Error err = null;
            // An empty downloadGuid gets a fresh GUID, so the export folder and report name always
            // have an ID.
            string downloadId = string.IsNullOrEmpty(downloadGuid) ? Guid.NewGuid().ToString() : downloadGuid;
            try
            {
                // Step 1: Validation
                if (request == null)
                {
                    // Empty request received
                    err = utils.AddError((int)DownloadException.DownloadError.WEBAUTH_EMPTY_REQ, "Empty request received to download online data", function);
                }
                else if (string.IsNullOrEmpty(request.userguid))
                {
                    // Empty request received
                    err = utils.AddError((int)DownloadException.DownloadError.CS_ERROR_INVALID_INFO, "Input userinformation is invalid", function);
                }
                else if (request.listOfItems == null || request.listOfItems.resultItem == null || request.listOfItems.resultItem.Count == 0)
                {
                    // Empty request received
                    err = utils.AddError((int)DownloadException.DownloadError.WEBAUTH_EMPTY_REQ_PARAM, "Requested item list is empty", function);
                }
                else
                {
                    // Step 2 & 3: Group items with datasource Id and check file availablity
                    ret = TriggerExportOnlineData(downloadId, myContainer, request);
                }
            }
            catch (Exception ex)
            {
                // TriggerExportOnlineData rethrows every failure as a plain Exception, so any
                // failure from it lands here as GENERIC_ERROR with the original message.
                err = utils.AddError((int)DownloadException.DownloadError.GENERIC_ERROR, ex.Message, function);
                LogUtil.getLogger().logException(function, ex);
            }

            if (err != null)
            {
                // In both error paths ret is still the empty response, so the result carries
                // exactly this one error.
                ret.errList = new List<Error>();
                ret.errList.Add(err);
            }

            return ret;
        }

        /// <summary>
        /// This function will prepare the next downloadId and insert this item into DM2DownloadResult table.
        /// Returned downloadID is used by the client to actually initiate subsequent downloads.
        /// </summary>
        /// <param name="downloadId"></param>
        /// <param name="resultItemData"></param>
        /// <param name="userguid"></param>
        /// <returns></returns>
        protected override void BeforeSubmitRestore(ref string downloadId, ResultItemData resultItemData, string userguid)
        {
            // Every item needs an ID before the base call stores it. A missing or empty item list,
            // or a missing user GUID, throws instead.
            if (resultItemData == null || resultItemData.ResultItems == null || resultItemData.ResultItems.resultItem == null
                || resultItemData.ResultItems.resultItem.Count == 0 || string.IsNullOrEmpty(userguid))
            {
                throw new Exception("Insufficent input to add entries to DMResultSet table");
            }

            resultItemData.ResultItems.resultItem.ForEach(t =>
            {
                // Fields are joined with no separator: dataSourceId 12, documentId "ab", appType
                // 200 and filePath \\srv\x.txt give 12ab200\\srv\x.txt before hashing. Items equal
                // in all four fields get the same ResultItemID, which matters because
                // RestoreFilesToWebCache keys its destination map on that ID.
                string rawStr = string.Format("{0}{1}{2}{3}", t.dataSourceId, t.documentId, t.appType, t.filePath);
                t.ResultItemID = GetMd5Hash(rawStr);
            });

            // The base call runs only after the IDs are set. downloadId is passed by reference, so
            // the base can replace it for the caller.
            base.BeforeSubmitRestore(ref downloadId, resultItemData, userguid);
        }

        /// <summary>
        /// This function is used to download a list of items from client into the login session.
        /// It groups the items into their datasources, "pre-checks" file existence,
        /// if some files cannot be found within that datasource, those messages would be added into the DMDownloadResult with appropriate retcode and messages
        /// The list of items that are available would trigger copying back through network resource
        /// </summary>
        /// <param name="downloadGuid"></param>
        /// <param name="myContainer"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        public virtual DownloadResp TriggerExportOnlineData(string downloadGuid, Container myContainer, DownloadRequest request)
        {
            string function = "OnlineDataDownloadManager:TriggerExportOnlineData";

            DownloadResp ret = new DownloadResp();
            List<Error> errList = new List<Error>();
            
            try
            {
                DateTime start = DateTime.Now;
                // The response carries the given ID even when later steps only add warnings to it.
                ret.downloadId = downloadGuid;

                //Step 2: Group by DatasourceId
                Dictionary<int, DownloadInfo> reqItemList = (request.listOfItems.resultItem.GroupBy(t => t.dataSourceId)
                    .Select(g => new DownloadInfo(g.Key, g.ToList()))).ToDictionary(g => g.Key);

                //Step 3: Check file existence
                string formatReport = string.Empty;
                // Items were grouped by dataSourceId just above into one DownloadInfo each; for
                // example five items from datasources 3, 3, 7, 7, 7 give two entries, 3 with two
                // items and 7 with three. CheckFileAvailable fills each entry in place and appends
                // unavailable-file messages to this list.
                List<string> availablityInfoList = new List<string>();
                // CheckFileAvailable returns false only when the grouped dictionary is empty.
                // Per-file and per-datasource problems are carried inside each DownloadInfo
                // instead of in this result.
                if (CheckFileAvailable(reqItemList, availablityInfoList, out formatReport))
                {
                    // Step 4: Execute copy
                    Dictionary<int, DownloadInfo> availableList = reqItemList.Where(t => t.Value != null && t.Value.errorObject != null
                        && t.Value.errorObject.errorCode != 0).ToDictionary(g => g.Key, g => g.Value);

                    // availableList holds the datasources whose errorObject has a nonzero
                    // errorCode. When it is empty the export runs straight away; otherwise the
                    // branch below first requires at least one datasource with valid files.
                    if (availableList == null || availableList.Count == 0)
                    {
                        // No datasource reported an error.
                        int numOfValid = ExecuteExportOnlineData(request.userguid, downloadGuid, myContainer, reqItemList, start, formatReport, request.listOfItems.resultItem.Count);
                        // ExecuteExportOnlineData returns how many copied files were recorded in
                        // the download table, and also returns 0 when it fails, so both cases end
                        // in this exception.
                        if (numOfValid == 0)
                        {
                            // Not item could be download
                            string errMess = "There is no valid live items to download. Please check log for detail info";
                            LogUtil.getLogger().DebugLvl(function, 10, errMess);
                            throw new DownloadException((uint)DownloadException.DownloadError.CS_ERR_RECALL_FAILED_TO_RECALL_ANY_ITEMS,
                                errMess);
                        }
                        else
                        {
                            string msgSuccess = (numOfValid == request.listOfItems.resultItem.Count)
                                ? string.Format("Live data download request received with no error. UserGuid : [{0}], downloadId: [{1}]. Started download successfully.", request.userguid, downloadGuid)
                                : string.Format("Live data download request received with several errors .{0}/{1} live items are being downloaded", numOfValid, request.listOfItems.resultItem.Count);

                            // No entry is added when every requested item was recorded. For a
                            // shortfall, say 7 of 10, an entry coded SUCCESSFUL carries the 7/10
                            // message to the client as a warning.
                            if (numOfValid < request.listOfItems.resultItem.Count)
                            {
                                errList.Add(utils.AddError((int)DownloadException.DownloadError.SUCCESSFUL, msgSuccess, function));
                            }

                            LogUtil.getLogger().DebugLvl(function, 10, msgSuccess);
                        }
                    }
                    else
                    {
                        // Datasources that connected and kept at least one readable file inside
                        // their roots; if none exist, nothing can be copied.
                        Dictionary<int, DownloadInfo> validList = reqItemList.Where(t => t.Value != null && t.Value.validFileCount > 0)
                                               .ToDictionary(g => g.Key, g => g.Value);

                        int wholeItemCount = request.listOfItems.resultItem.Count;
                        if (validList == null || validList.Count == 0)
                        {
                            // There is no valid item to be download. All failed
                            LogUtil.getLogger().DebugLvl(function, 10,
                                string.Format("There is no valid items to download. Total items requested: [{0}]. Total failed items: [{1}]. Please check log for detail info",
                                wholeItemCount, wholeItemCount));

                            throw new DownloadException((uint)DownloadException.DownloadError.CS_ERR_RECALL_FAILED_TO_RECALL_ANY_ITEMS,
                                "There is no valid live items to download. Please check log for detail info");
                        }

                        // The whole grouped dictionary is passed on; RestoreFilesToWebCache itself
                        // skips datasources that are not connected or have no valid files.
                        int numOfValid = ExecuteExportOnlineData(request.userguid, downloadGuid, myContainer, reqItemList, start, formatReport, request.listOfItems.resultItem.Count);
                        if (numOfValid == 0)
                        {
                            //Not item could be download
                            LogUtil.getLogger().DebugLvl(function, 10, string.Format("There is no live valid items to download. Total live items requested: [{0}]. Total failed items: [{1}]. Please check log for detail info"
                                , request.listOfItems.resultItem.Count, request.listOfItems.resultItem.Count));

                            throw new DownloadException((uint)DownloadException.DownloadError.CS_ERR_RECALL_FAILED_TO_RECALL_ANY_ITEMS,
                                "There is no valid live items to download. Please check log for detail info");
                        }
                        else
                        {
                            // warning messages with useful corrections to be shown to client
                            string msgPartial = String.Format("Live data download request received with several errors ({0}/{1} live items are being downloaded", numOfValid, request.listOfItems.resultItem.Count);
                            // In this branch some datasource reported a problem, so the partial
                            // message is added even when numOfValid equals the request count.
                            errList.Add(utils.AddError((int)DownloadException.DownloadError.SUCCESSFUL, msgPartial, function));
                            LogUtil.getLogger().DebugLvl(function, 5, msgPartial);
                        }
                    }
                }
                else
                {
                    // There is no information with valid format. Return all failed.
                    LogUtil.getLogger().DebugLvl(function, 2, "Failed to group items with associated datasourceId. UserGuid : [{0}], downloadId: [{1}]", request.userguid, downloadGuid);
                    // Reached only when the grouped dictionary is empty.
                    throw new DownloadException(
                            (uint)DownloadException.DownloadError.CS_ERROR_INVALID_INPUT,
                            String.Format("Failed to group items with associated datasourceId. UserGuid : [{0}], downloadId: [{1}]",
                                request.userguid, downloadGuid));
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(function, ex);
                // Every exception, including the DownloadException codes thrown above, is logged
                // and rethrown as a plain Exception carrying only the message, so callers see
                // neither the error code nor the original stack.
                throw new Exception(ex.Message);
            }

            ret.errList = errList;
            return ret;
        }

        /// <summary>
        /// This function is used to delete a list of items from client directly from the real file location.
        /// </summary>
        /// <param name="listOfItems">List of items to be deleted</param>
        /// <param name="numOfFileDeleted">Return number of files successfully deleted</param>
        /// /// <returns></returns>
        public virtual List<string> TriggerDeleteOnlineData(GResultItems listOfItems, int userId, string userGUID, out int numOfFileDeleted)
        {
            string function = "OnlineDataDownloadManager:TriggerDeleteOnlineData";
            // Collects, in order, the unavailable-file messages from the check, then each deleted
            // file path and each delete failure message. This mixed list is the return value.
            List<string> infoList = new List<string>();
            numOfFileDeleted = 0;

            try
            {
                //Step 1: Group by DatasourceId
                Dictionary<int, DownloadInfo> reqItemList = (listOfItems.resultItem.GroupBy(t => t.dataSourceId)
                    .Select(g => new DownloadInfo(g.Key, g.ToList()))).ToDictionary(g => g.Key);

                //Step 2: Check file existence
                string formatReport = string.Empty;
                if (CheckFileAvailable(reqItemList, infoList, out formatReport))
                {
                    // Step 2: Execute delete
                    Dictionary<int, DownloadInfo> availableList = reqItemList.Where(t => t.Value != null && t.Value.validFileCount > 0)
                                                   .ToDictionary(g => g.Key, g => g.Value);

                    // Deletion runs only when some datasource has files that passed the check.
                    // Otherwise the list holds only check messages and numOfFileDeleted stays 0.
                    if (availableList != null && availableList.Count > 0) // Data available
                    {
                        // Proceed to delete
                        numOfFileDeleted = ExecuteDeleteOnlineData(userId, reqItemList, infoList);
                    }
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(function, 2, "Failed to group items with associated datasourceId. UserGuid : [{0}]", userGUID);
                    throw new DownloadException(
                            (uint)DownloadException.DownloadError.CS_ERROR_INVALID_INPUT,
                            String.Format(
                                "Failed to group items with associated datasourceId. UserGuid : [{0}]",
                                userGUID));
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(function, ex);
                // Unlike the export path, the original exception is rethrown as is, keeping its
                // type and stack.
                throw;
            }

            return infoList;
        }

        /// <summary>
        /// Last step check for connection and validation of items and collect important info
        /// </summary>
        /// <param name="dsItemList"></param>
        /// <param name="unavailFileList"></param>
        /// <param name="FileAvailabilityReport"></param>
        /// <returns></returns>
        protected virtual bool CheckFileAvailable(Dictionary<int, DownloadInfo> dsItemList, List<string> unavailFileList, out string FileAvailabilityReport)
        {
            string function = "OnlineDataDownloadManager::CheckFileAvailable";
            bool bSuccess = false;
            // The report starts with a section header, and CheckOneDataSource appends one block
            // per datasource below it.
            FileAvailabilityReport = "1) File Availability Check Report";
            FileAvailabilityReport = FileAvailabilityReport + System.Environment.NewLine;

            if (dsItemList != null && dsItemList.Count > 0)
            {
                // Success only means there was something to check. It stays true even if every
                // datasource fails, because those failures live in each DownloadInfo.
                bSuccess = true;
                foreach (KeyValuePair<int, DownloadInfo> item in dsItemList)
                {
                    // A null entry is replaced by an empty DownloadInfo that holds the error, so
                    // later steps can read its fields. Its validFileCount stays 0 and isConnected
                    // stays false, so copy and delete skip it.
                    if (item.Value == null)
                    {
                        // One item failed
                        dsItemList[item.Key] = new DownloadInfo();
                        dsItemList[item.Key].errorObject = utils.AddError((int)DownloadException.DownloadError.WEBAUTH_EMPTY_REQ_PARAM, string.Format("Empty request received to download online data for datasourceId:[{0}]", item.Key), function);

                        // GSA-5590
                        FileAvailabilityReport = FileAvailabilityReport + string.Format("Empty request received to download online data for datasourceId: [{0}]", item.Key);
                        FileAvailabilityReport = FileAvailabilityReport + System.Environment.NewLine;
                        unavailFileList.Add(string.Format("Empty request received to download online data for datasourceId: [{0}]", item.Key));

                        LogUtil.getLogger().DebugLvl(function, 2, "Empty request received to download online data for datasourceId: {[0]}", item.Key);
                        continue;
                    }

                    FileAvailabilityReport = FileAvailabilityReport + CheckOneDataSource(item.Value, unavailFileList);
                }
            }

            // A blank line closes the availability section before the copy report is appended
            // after it.
            FileAvailabilityReport = FileAvailabilityReport + System.Environment.NewLine;
            return bSuccess;
        }

        private string CheckOneDataSource(DownloadInfo dsInfo, List<string> unavailList)
        {
            string function = "OnlineDataDownloadManager::CheckOneDataSource";
            string rootDir = string.Empty;
            string uncUserName = string.Empty;
            // Each datasource's block opens with its ID. Every failure below adds a line here, a
            // message to unavailList and an errorObject on dsInfo.
            string reportRet = string.Format("Datasource: [{0}] {1}", dsInfo.dataSourceId, System.Environment.NewLine);
            try
            {
                // Step 1: Get datasource configuration
                string directory = "includedirectoriespath";
                string username = "username";
                string password = "password";
                // Property names requested from the datasource configuration; the directory value
                // may hold several comma-separated roots.
                List<string> propNameList = new List<string>() { directory, username, password };

                DatasourceHandler handler = new DatasourceHandler();
                Dictionary<string, string> dsPropMap = handler.GetDataSourceProperties(dsInfo.dataSourceId, propNameList);
                if (dsPropMap == null || dsPropMap.Count == 0)
                {
                    dsInfo.errorObject = utils.AddError((int)DownloadException.DownloadError.GET_SERVICE_SUBSTORE_INFO_FAIL, string.Format("Failed to retrieve datasource information from database. DatasourceId: [{0}]", dsInfo.dataSourceId), function);
                    reportRet += String.Format("Failed to retrieve datasource information from database. DatasourceId: [{0}]. {1}", dsInfo.dataSourceId, System.Environment.NewLine);
                    unavailList.Add(string.Format("Failed to retrieve datasource information from database. DatasourceId: [{0}]", dsInfo.dataSourceId));
                    return reportRet;
                }

                // Missing properties become empty strings. rootDir and uncUserName are also kept
                // in locals so the catch below can name them in its message.
                rootDir = dsInfo.directory = (dsPropMap.ContainsKey(directory) ? dsPropMap[directory] : string.Empty);
                uncUserName = dsInfo.uncUsername = (dsPropMap.ContainsKey(username) ? dsPropMap[username] : string.Empty);
                dsInfo.uncPassword = (dsPropMap.ContainsKey(password) ? dsPropMap[password] : string.Empty);

                if (string.IsNullOrEmpty(dsInfo.directory))
                {
                    // Without a directory no connection or containment check is possible, so this
                    // datasource stops here with an error and no valid files.
                    dsInfo.errorObject = utils.AddError(11205, string.Format("Blank directory path. DatasourceId: [{0}].", dsInfo.dataSourceId), function);
                    reportRet += string.Format("Blank directory path. DatasourceId: [{0}]. {1}", dsInfo.dataSourceId, System.Environment.NewLine);
                    unavailList.Add(string.Format("Blank directory path. DatasourceId: [{0}]", dsInfo.dataSourceId));
                    return reportRet;
                }

                // Step 2: Validate directory, connection and authentication
                dsInfo.isConnected = CreateConnection(dsInfo);
                // CreateConnection sets errorObject whenever it returns false, so errLogMessage
                // can be read here.
                if (!dsInfo.isConnected)
                {
                    reportRet += String.Format("DatasourceId: [{0}]: Failed to access directory with error: [{1}]{2}", dsInfo.dataSourceId, dsInfo.errorObject.errLogMessage, System.Environment.NewLine);
                    unavailList.Add(string.Format("DatasourceId: [{0}]: Failed to access directory with error: [{1}]", dsInfo.dataSourceId, dsInfo.errorObject.errLogMessage));
                    return reportRet;
                }

                // Step 3: Check each item
                dsInfo.validFileCount = CheckFileExist(dsInfo.itemList);
                // CheckFileExist has just set each status and counted readable files. Readable
                // files outside every configured root are then downgraded to FileNameBlank and the
                // count lowered; with root \\srv\share and file \\srv\share2\a.txt the file is not
                // inside, so three readable files become two.
                dsInfo.itemList.ForEach(t =>
                {
                    if (t.restoreStatus == (int)DownloadStatus.FileReadable && !IsInsideDirectories(t.filePath, dsInfo.directory))
                    {
                        t.restoreStatus = (int)DownloadStatus.FileNameBlank;
                        --dsInfo.validFileCount;
                    }
                });
                if (dsInfo.validFileCount < dsInfo.itemList.Count)
                {
                    // Items with any status other than FileReadable, which after the steps above
                    // means missing, blank or outside the roots.
                    List<GResultItem> itemFailedList = dsInfo.itemList.Where(t => t.restoreStatus != (int)DownloadStatus.FileReadable).ToList();
                    if (itemFailedList != null)
                    {
                        string errMess = string.Empty;
                        itemFailedList.ForEach(t =>
                        {
                            // Each status maps to one message text that goes into errMess, the
                            // report and unavailList; any status not listed falls to the default
                            // text.
                            switch (t.restoreStatus)
                            {
                                case (int)DownloadStatus.DoesNotExist:
                                    errMess += string.Format("File: [{0}] does not exist.", t.filePath);

                                    // GSA-5590
                                    reportRet += string.Format("File: [{0}] does not exist. {1}", t.filePath, System.Environment.NewLine);
                                    unavailList.Add(string.Format("File: [{0}] does not exist.", t.filePath));
                                    break;
                                case (int)DownloadStatus.FileNameBlank:
                                    errMess += string.Format("File: [{0}] is invalid.", t.filePath);

                                    // GSA-5590
                                    reportRet += string.Format("File: [{0}] is invalid. {1}", t.filePath, System.Environment.NewLine);
                                    unavailList.Add(string.Format("File: [{0}] is invalid.", t.filePath));
                                    break;
                                default:
                                    errMess += string.Format("File: [{0}] has unknown issue to check file availability.", t.filePath);

                                    // GSA-5590
                                    reportRet += string.Format("File: [{0}] has unknown issue to check file availability.{1}", t.filePath, System.Environment.NewLine);
                                    unavailList.Add(string.Format("File: [{0}] has unknown issue to check file availability", t.filePath));
                                    break;
                            }
                        });

                        // The datasource gets one error holding all messages joined, while its
                        // readable files remain eligible for copy or delete.
                        dsInfo.errorObject = utils.AddError((int)DownloadException.DownloadError.CS_ERROR_INVALID_IDATA_ITEM_CANNOT_RESTORE_SPECIFIC_ITEM, errMess, function);
                        LogUtil.getLogger().DebugLvl(function, 2, "DatasourceId [{0}] has file errors: [{1}]", dsInfo.dataSourceId, errMess);
                    }
                }
                else
                {
                    // When every item is readable and inside a root, the datasource still gets an
                    // error object, coded SUCCESSFUL, rather than none.
                    dsInfo.errorObject = new Error();
                    dsInfo.errorObject.errorCode = (int)DownloadException.DownloadError.SUCCESSFUL;
                }
            }
            catch (Exception ex)
            {
                // Any exception fails the whole datasource; its report line names the directory
                // and user read so far.
                dsInfo.errorObject = utils.AddError((int)DownloadException.DownloadError.GENERIC_ERROR, string.Format("Error: [{0}] when trying to access directory: [{1}], Unc Username: [{2}] ", ex.Message, rootDir, uncUserName), function);
                reportRet += string.Format("Error: [{0}] when trying to access directory: [{1}], Unc Username: [{2}]. {3}", ex.Message, rootDir, uncUserName, System.Environment.NewLine);
                unavailList.Add(string.Format("Error: [{0}] when trying to access directory: [{1}], Unc Username: [{2}]", ex.Message, rootDir, uncUserName));
                LogUtil.getLogger().logException(function, ex);
            }
            return reportRet;
        }

        /// <summary>
        /// Replaces a null record with an empty one through the ref parameter, then requires a
        /// positive datasource ID and a non-empty item list. The first rule that fails is recorded
        /// in errorObject and false is returned.
        /// </summary>
        private bool CheckValidInput(ref DownloadInfo inputDs)
        {
            bool success = false;
            string function = "OnlineDataDownloadManager::CheckValidInput";
            inputDs = inputDs ?? new DownloadInfo();

            if (inputDs.dataSourceId <= 0)
            {
                inputDs.errorObject = utils.AddError((int)DownloadException.DownloadError.CS_ERR_RECALL_INVALID_DATA_SRC, string.Format("Invalid input datasource id: [{0}]", inputDs.dataSourceId), function);
            }
            else if (inputDs.itemList == null || inputDs.itemList.Count == 0)
            {
                inputDs.errorObject = utils.AddError((int)DownloadException.DownloadError.WEBAUTH_EMPTY_REQ_PARAM, string.Format("Empty list was provided for datasource id: [{0}]", inputDs.dataSourceId), function);
            }
            else
            {
                success = true;
            }

            return success;
        }
        private bool CreateConnection(DownloadInfo dsInfo)
        {
            string function = "OnlineDataDownloadManager::CreateConnection";
            bool ret = true;

            try
            {
                // Each comma-separated root is handled in turn. UNC roots get a NetworkConnection
                // kept in connectObj until the copy or delete step disposes it; other roots only
                // produce a log line.
                string[] dsArray = dsInfo.directory.Split(COMMA);
                if (dsArray.Length > 0)
                {
                    // The loop stops at the first root whose connection fails, because ret becomes
                    // false.
                    for (int i = 0; i < dsArray.Length && ret; ++i)
                    {
                        try
                        {
                            if (WebUtilities.CheckUncPath(dsArray[i]))
                            {
                                LogUtil.getLogger().DebugLvl(function, 10, "Directory is UNC: [{0}]", dsArray[i]);

                                // The password is stored encrypted. nByte starts as its length and
                                // is passed by reference to DecryptInputString, which receives it
                                // along with the text.
                                int nByte = dsInfo.uncPassword.Length;
                                dsInfo.connectObj.Add(new NetworkConnection(dsArray[i],
                                      new System.Net.NetworkCredential(dsInfo.uncUsername, dmConf.DecryptInputString(dsInfo.uncPassword, ref nByte))));
                            }
                            else
                            {
                                LogUtil.getLogger().DebugLvl(function, 10, "Directory is not UNC: [{0}]", dsArray[i]);
                            }
                        }
                        catch (System.ComponentModel.Win32Exception ex)
                        {
                            // 85 is the code of local device name is already in use, which happened because depdudup has mapped the same path onto the local machine
                            ret = ex.NativeErrorCode == 85 || UpdateConnectionError(ex, dsInfo, dsArray[i], function);
                        }
                        catch (Exception e)
                        {
                            // Failures that are not Win32 errors abort the whole method through
                            // the outer catch, with the directory and user named in the message.
                            throw new Exception(string.Format("Failed to make connection to this directory: [{0}], username: [{1}], error: [{2}]", dsArray[i], dsInfo.uncUsername, e.Message));
                        }
                    }
                }
                else
                {
                    throw new Exception(string.Format("Failed to parse directory path: [{0}]", dsInfo.directory));
                }
            }
            catch (Exception ex)
            {
                // Every failure path returns false with errorObject set; connections opened for
                // earlier roots stay in connectObj.
                dsInfo.errorObject = utils.AddError((int)DownloadException.DownloadError.GENERIC_ERROR, string.Format("Error: [{0}] when trying to access directory: [{1}], Unc Username: [{2}] ", ex.Message, dsInfo.directory, dsInfo.uncUsername), function);
                LogUtil.getLogger().logException(function, ex);
                ret = false;
            }

            return ret;
        }

        private bool UpdateConnectionError(System.ComponentModel.Win32Exception ex, DownloadInfo dsInfo, string directory, string func = "")
        {
            // Turns the Win32 native error code of a failed connection into a readable message on
            // dsInfo.errorObject, mostly using the code itself as the error number. It always
            // returns false, which stops the loop in CreateConnection.
            int code = ex.NativeErrorCode;
            string function = string.IsNullOrEmpty(func) ? "OnlineDataDownloadManager::UpdateConnectionError" : func;

            switch (code)
            {
                case 5:
                    dsInfo.errorObject = utils.AddError(code, string.Format("Credential provided: username [{0}], password xxxx does not have access to the directory [{1}]", dsInfo.uncUsername, directory), function);
                    break;
                case 67:
                    dsInfo.errorObject = utils.AddError(code, string.Format("The directory [{0}] cannot be found", directory), function);
                    break;
                case 1206:
                    dsInfo.errorObject = utils.AddError(code, string.Format("Credential is in an incorrect format. Directory: [{0}], Unc Username: [{1}] ", directory, dsInfo.uncUsername), function);
                    break;
                case 2202:
                    dsInfo.errorObject = utils.AddError(code, string.Format("The specified user name is invalid. Directory: [{0}], Unc Username: [{1}]", directory, dsInfo.uncUsername), function);
                    break;
                case 86:
                    dsInfo.errorObject = utils.AddError(code, string.Format("The specified password is invalid. Directory: [{0}], Unc Username: [{1}] ", directory, dsInfo.uncUsername), function);
                    break;
                case 1326:
                    dsInfo.errorObject = utils.AddError(code, string.Format("Accessing directory failure because of an unknown user name or a bad password. Directory: [{0}], Unc Username: [{1}] ", directory, dsInfo.uncUsername), function);
                    break;
                case 1222:
                    dsInfo.errorObject = utils.AddError(1326, string.Format("The network is unavailable. Directory: [{0}], Unc Username: [{1}] ", directory, dsInfo.uncUsername), function);
                    break;
                default:
                    // Any other code is reported as GENERIC_ERROR.
                    dsInfo.errorObject = utils.AddError((int)DownloadException.DownloadError.GENERIC_ERROR, string.Format("The network is unavailable. Directory: [{0}], Unc Username: [{1}] ", directory, dsInfo.uncUsername), function);
                    break;
            }
            return false;
        }

        private static bool IsInsideDirectories(string filePath, string directories)
        {
            try
            {
                // GetFullPath resolves relative parts such as "..", so \\srv\share\..\other\a.txt
                // is judged by where it really points, outside \\srv\share.
                string fullPath = Path.GetFullPath(filePath);
                foreach (string dir in directories.Split(COMMA))
                {
                    if (string.IsNullOrWhiteSpace(dir))
                        continue;
                    string root = Path.GetFullPath(dir.Trim());
                    // Appending a separator keeps a root like C:\data from matching
                    // C:\database\x.txt. The prefix comparison ignores case.
                    if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                        root += Path.DirectorySeparatorChar;
                    if (fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            catch (Exception)
            {
            }
            // An exception from any path, such as one with invalid characters, counts as outside
            // every root.
            return false;
        }

        private int CheckFileExist(List<GResultItem> itemList)
        {
            int ret = 0;
            if (itemList != null && itemList.Count > 0)
            {
                itemList.ForEach(t =>
                {
                    // A blank path gives FileNameBlank, an existing file FileReadable, anything
                    // else DoesNotExist. The return value counts FileReadable items and is 0 for a
                    // null or empty list.
                    t.restoreStatus = string.IsNullOrEmpty(t.filePath) ? (int)DownloadStatus.FileNameBlank : (CVFile.Exists(t.filePath) ? (int)DownloadStatus.FileReadable : (int)DownloadStatus.DoesNotExist);
                    ret = t.restoreStatus == (int)DownloadStatus.FileReadable ? ret + 1 : ret;
                });
            }
            return ret;
        }

        private int ExecuteExportOnlineData(string userGuid, string downloadGuid, Container myContainer, Dictionary<int, DownloadInfo> requestedItemList, DateTime startMoment, string report, int totalRequest)
        {
            string function = "OnlineDataDownloadManager:downloadExportedData";
            int validRequest = 0;

            try
            {
                // Each download gets its own folder named after its GUID under the export parent
                // path; the copies and the summary report go there.
                string destination = Path.Combine(ExportStatusHandler._instance.GetExportParentPath(), downloadGuid);
                CVDirectory.CreateDirectory(destination);

                validRequest = RestoreFilesToWebCache(myContainer, requestedItemList, destination, userGuid, downloadGuid, startMoment, report, totalRequest);
            }
            catch (Exception ex)
            {
                // Errors are logged and 0 is returned, which TriggerExportOnlineData treats as
                // nothing exported and turns into an exception.
                LogUtil.getLogger().logException(function, ex);
            }

            return validRequest;
        }

        private int ExecuteDeleteOnlineData(int userId, Dictionary<int, DownloadInfo> requestedItemList, List<string> infoList)
        {
            string function = "OnlineDataDownloadManager:ExecuteDeleteOnlineData";
            int numOfDeleted = 0;
            foreach (KeyValuePair<int, DownloadInfo> item in requestedItemList)
            {
                DownloadInfo downloadInfo = item.Value;
                // Only datasources that connected and still have readable files inside their roots
                // are processed; items with any other status are left alone.
                if (downloadInfo.isConnected && downloadInfo.validFileCount > 0)
                {
                    List<UpdateDeleteRequest> deletedList = new List<UpdateDeleteRequest>();
                    downloadInfo.itemList.ForEach(x =>
                    {
                        if (x.restoreStatus == (int)DownloadStatus.FileReadable) // status for file that can be read
                        {
                            try
                            {
                                // Step 1: Delete file
                                CVFile.Delete(x.filePath);

                                // Step 2: Update infoList
                                infoList.Add(x.filePath);

                                // Step 3: Prepare to update MDB
                                UpdateDeleteRequest oneDeletedItem = BuildUpdateIndividualRequest(x.documentId, Constants.CI_STATE_SOFT_DELETED);
                                deletedList.Add(oneDeletedItem);

                                // Step 4: File count
                                ++numOfDeleted;
                            }
                            catch (Exception ex)
                            {
                                // A failed delete is logged, reported in infoList and not counted;
                                // no soft-delete request is built for it, and the loop goes on.
                                LogUtil.getLogger().DebugLvl(function, 2, "Failed to delete file [{0}]. Error: [{1}]. ErrorCode: [{2}]", x.filePath, ex.Message, ex.HResult);
                                infoList.Add(string.Format("Failed to delete file [{0}] with error: [{1}]", x.filePath, ex.Message));
                            }
                        }
                    });

                    // Soft-delete states are posted once per datasource, only for files actually
                    // removed.
                    if (deletedList.Count > 0)
                    {
                        UpdateDeletedItemsInfo(userId, downloadInfo.dataSourceId, deletedList);
                    }
                }

                // Connections are released for every datasource, including skipped ones, once its
                // files are handled.
                if (downloadInfo.connectObj != null && downloadInfo.connectObj.Count > 0)
                {
                    // Close all network connection
                    downloadInfo.connectObj.ForEach(t => t?.Dispose());
                    downloadInfo.connectObj.Clear();
                }
            }
            return numOfDeleted;
        }

        internal bool ObtainDownloadGuidOnlineData(string userGuid, string downloadGuid)
        {
            // Registers the user and download GUID pair through DownLoadSet.Insert with an empty
            // string and a fixed type value, returning its result. Blank input throws before
            // anything is written.
            if (string.IsNullOrEmpty(userGuid) || string.IsNullOrEmpty(downloadGuid))
            {
                throw new Exception(string.Format("Invalid input: Username [{0}], DownloadId: [{1}]", userGuid, downloadGuid));
            }

            DownLoadSet dls = new DownLoadSet(userGuid, downloadGuid);

            return dls.Insert(string.Empty, 12);
        }

        /// <summary>
        /// Update the downloaded filePath to the global DMDownload Table to be sent to the final client for collection.
        /// </summary>
        internal void UpdateDataExportEntry(string downloadGUID, string filePath)
        {
            string functionName = "UpdateDataExportEntry";

            try
            {
                dmDownload dmd = new dmDownload();
                // Records the file path and its length, read at this point, under the download
                // GUID with the DataCubeExport label, then marks the download Completed.
                dmd.Update(downloadGUID, 0, filePath, CVFile.GetFileLength(filePath), string.Format("DataCubeExport"), EDMDownload.DataCubeExport, 0);
                dmd.UpdateDownloadStatus(downloadGUID, (int)(DM2WebLib.Utils.Utilities.WebActionsStatus.Completed));
            }
            catch (Exception ex)
            {
                // Errors are only logged; the caller gets no signal that the entry was not
                // updated.
                LogUtil.getLogger().logException(functionName, ex);
            }
        }

        /// <summary>
        /// Copy all the files in this directory-tree dictionary to a specified destination
        /// For online data, get downloaded source file checking available
        /// Parses through the directory dictionary and scans for the arrived items in current ManagedSearchContainer.
        /// </summary>
        protected virtual int RestoreFilesToWebCache(Container myContainer, Dictionary<int, DownloadInfo> requestedItemList, string destination, string userGuid, string downloadGuid, DateTime start, string report, int totalRequested)
        {
            string function = "OnlineDataDownloadManager:CopyFilesToWebCache";
            // totalAvailable sums validFileCount over processed datasources. totalValid comes only
            // from the database update count, not from the number of copies made.
            int totalAvailable = 0, totalValid = 0;
            DownLoadSet ds = new DownLoadSet();

            // GSA-4768 - Populated into the DM2DownloadResult table in one bulk, instead of separate iteration into the subset table
            Dictionary<string, string> mapIdDestPath = new Dictionary<string, string>();
            // Collects copy failures into the second report section, which follows the
            // availability section passed in as report.
            string copyFileReport = "2) File Preparation Report";
            copyFileReport += System.Environment.NewLine;

            foreach (KeyValuePair<int, DownloadInfo> dsItem in requestedItemList)
            {
                DownloadInfo dsInfo = dsItem.Value;
                copyFileReport += string.Format("DataSource: [{0}]{1}", dsInfo.dataSourceId, System.Environment.NewLine);

                // Datasources that failed to connect or have no valid files contribute only their
                // header line to the copy report.
                if (dsInfo.isConnected && dsInfo.validFileCount > 0)
                {
                    totalAvailable += dsInfo.validFileCount;
                    dsInfo.itemList.ForEach(x =>
                    {
                        if (x.restoreStatus == (int)DownloadStatus.FileReadable) // status for file that can be read
                        {
                            // Step 1: Initialize
                            string source = x.filePath;
                            // Path.GetFileName keeps only the last segment of the item's fileName,
                            // so the copy lands directly in destination; a null name becomes
                            // empty.
                            string fileName = Path.GetFileName(x.fileName ?? string.Empty);
                            string destFilepath = string.Empty;
                            try
                            {
                                bool bSuccess = false;
                                destFilepath = Path.Combine(destination, fileName);

                                if (!CVFile.Exists(destFilepath)) // The operation may fail when another thread or process concurrently copies to that destinatio
                                {
                                    bSuccess = CVFile.CopyFile(source, destFilepath, false, true); // GSA-5951 - 5.2 R4 - Overwrite existing file fails, which allowed users having same file name in catalog to successfully export the first matching file.
                                }
                                else
                                {
                                    // A name clash leads to numbered names built from the source
                                    // path's base name and extension, not from the item's
                                    // fileName.
                                    LogUtil.getLogger().DebugLvl(function, 10, "Filename {0} already exists in {1}. Start building file name ", destFilepath, destination);
                                    int cnt = 1;
                                    string destFilepathWithoutExt = Path.GetFileNameWithoutExtension(x.filePath);
                                    string ext = CVFile.GetFileInfo(x.filePath, true, false).Extension;

                                    destFilepath = Path.Combine(destination, destFilepathWithoutExt + "(" + cnt + ")" + ext);
                                    // The first candidate uses 1, and the loop rebuilds with the
                                    // current counter before raising it. If a(1).txt and a(2).txt
                                    // exist, the tries are a(1), a(1), a(2), then a(2) is replaced
                                    // by nothing further once a(3)... more exactly, the loop
                                    // settles on the first name found free, here a(3).txt after
                                    // the counter passes 3.
                                    while (CVFile.Exists(destFilepath) && cnt < MAX_FILE_SAME_NAME)
                                    {
                                        destFilepath = Path.Combine(destination, destFilepathWithoutExt + "(" + cnt + ")" + ext);
                                        ++cnt;
                                    }

                                    // After MAX_FILE_SAME_NAME tries the item is failed through
                                    // the catch below and marked RestoreFailure.
                                    if (cnt >= MAX_FILE_SAME_NAME)
                                    {
                                        throw new System.Exception(string.Format("There are {0} files with same name: Filename {1}. Skip this file: {2}", cnt, x.fileName, x.filePath));
                                    }

                                    LogUtil.getLogger().DebugLvl(function, 10, "Copy {0} to {1}", destFilepath, destination);
                                    bSuccess = CVFile.CopyFile(source, destFilepath, false, true);
                                }

                                if (bSuccess)
                                {
                                    // The destination is recorded against ResultItemID for the
                                    // database update after the loop. Dictionary.Add throws on an
                                    // ID already present, sending that item to the catch below.
                                    mapIdDestPath.Add(x.ResultItemID, destFilepath);
                                }
                                else
                                {
                                    LogUtil.getLogger().DebugLvl(function, 5, "Failed to copy file [{0}]", source);
                                    // A false return from CopyFile marks CopyFailure; an exception
                                    // marks RestoreFailure instead.
                                    x.restoreStatus = (int)DownloadStatus.CopyFailure;

                                    // Step 2: Add to report
                                    copyFileReport += string.Format("Failed to copy file [{0}]{1}", source, System.Environment.NewLine);
                                }
                            }
                            catch (Exception ex)
                            {
                                LogUtil.getLogger().DebugLvl(function, 2, "Failed to restore file [{0}]. Error: [{1}]. ErrorCode: [{2}]", source, ex.Message, ex.HResult);
                                x.restoreStatus = (int)DownloadStatus.RestoreFailure;

                                // Step 2: Add to report
                                copyFileReport += string.Format("Failed to copy file [{0}] with error: [{1}], {2}", source, ex.Message, System.Environment.NewLine);
                            }
                        }
                    });
                }

                // Every datasource's connections are disposed and the list cleared after its items
                // are handled, whether or not any were copied.
                if (dsInfo.connectObj != null && dsInfo.connectObj.Count > 0)
                {
                    // Close all network connection
                    dsInfo.connectObj.ForEach(t => t?.Dispose());
                    dsInfo.connectObj.Clear();
                }
            }

            if (mapIdDestPath.Count > 0)
            {
                // Each recorded destination is written per item, and the number of successful
                // updates becomes totalValid.
                totalValid = UpdateDestinationPath(mapIdDestPath, downloadGuid);
            }

            // Step 3: Be Describe: Create a report containing necessary information (Date created, Result from step 1 and 2. Total successful, Total failed, Test title
            string reportTitle = string.Format(OnlineDataReportFileName, downloadGuid);
            string reportPath = Path.Combine(destination, reportTitle);
            string reportCreation = "Online Data Export Summary Report";
            reportCreation += System.Environment.NewLine;
            reportCreation += string.Format("Date created: {0}{1}", start.ToString("MM/dd/yyyy HH:mm:ss"), System.Environment.NewLine);
            reportCreation += string.Format("Total items requested: {0}{1}", totalRequested, System.Environment.NewLine);
            reportCreation += string.Format("Total available items: {0}{1}", totalAvailable, System.Environment.NewLine);
            reportCreation += string.Format("Total successfully prepared to be sent items: {0}{1}", totalValid, System.Environment.NewLine);
            // For example, 10 requested with 7 recorded gives 3 failed; items that were never
            // available count as failed too.
            reportCreation += string.Format("Total failed items: {0}{1}", totalRequested - totalValid, System.Environment.NewLine);

            // Elapsed time runs from the moment TriggerExportOnlineData started, so it covers the
            // check as well as the copies.
            double timeRequired = (DateTime.Now - start).TotalSeconds;
            reportCreation += string.Format("Total time required : {0} s.{1}", timeRequired.ToString("0.000"), System.Environment.NewLine);

            // The availability report comes first in the body, then the copy report.
            string wholeReportStr = GenerateFinalReport(reportCreation, new string[] { report, copyFileReport }, string.Empty);

            WriteToFile(reportPath, wholeReportStr);

            // The report is registered only if the file exists. Exceptions from WriteToFile are
            // not caught here and reach ExecuteExportOnlineData, which then returns 0.
            if (CVFile.Exists(reportPath))
            {
                AddReportToDownloadResultSet(downloadGuid, reportPath);
            }

            return totalValid;
        }

        public int UpdateDestinationPath(Dictionary<string, string> SourceDestMap, string downloadGuid)
        {
            int retCount = 0;
            string function = "OnlineDataDownloadManager:UpdateDestinationPath";

            try
            {
                if (SourceDestMap != null && SourceDestMap.Count > 0)
                {
                    foreach (var item in SourceDestMap)
                    {
                        // Each entry maps a ResultItemID to its copied path, and the count
                        // includes only updates that returned true. An exception stops the loop,
                        // and the count so far is returned.
                        retCount = new dmDownload().UpdateDestinationAndStatus(item.Key, item.Value, downloadGuid) ? retCount + 1 : retCount;
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(function, ex);
            }

            return retCount;
        }

        /// <summary>
        /// Convert a list of search result items into an XML string for resultSet field in dmDownloadResult table to call the downloadMgr procedure.
        /// </summary>
        private string ToResultSetXml(InsertPowerRstSearchPathReq rstSearchItemList)
        {
            // One self-closing ResultSet element per item, each followed by a newline.
            StringBuilder sb = new StringBuilder();
            foreach (PowerRstSearchItem item in rstSearchItemList.paths)
            {
                sb.Append(ToXmlBasicInfo(item));
                sb.Append("\n");
            }
            return sb.ToString();
        }

        private string ToXmlBasicInfo(PowerRstSearchItem item)
        {
            // Numeric fields are written as they are, and fileName and turboguid are escaped for
            // XML. A report item yields <ResultSet CommCellNumber="0" aFileID="0" aFileOffset="0"
            // AppType="200" fileName="..." Status=" " turboGUID="..." />.
            return "<ResultSet CommCellNumber=\"" + item.ccNumber.ToString() +
                "\" aFileID=\"" + item.archiveFileId.ToString() + "\" aFileOffset=\"" + item.archiveFileOffset.ToString() +
                "\" AppType=\"" + item.appType.ToString() + "\" fileName=\"" + DM2WebLib.Utilities.FormatXMLString(XmlManagedMsg.XMLEncoder.EncodeInvalidXMLChar(item.fileName)) +
                "\" Status=\" \" turboGUID=\"" + DM2WebLib.Utilities.FormatXMLString(XmlManagedMsg.XMLEncoder.EncodeInvalidXMLChar(item.turboguid)) + "\" />";
        }

        private PowerRstSearchItem PopulateProperties(string fileName)
        {
            // Report row values: zero archive fields, appType 200, the report path as fileName and
            // the shared report ID as turboguid, which AddReportToDownloadResultSet then uses to
            // update this row.
            return new PowerRstSearchItem
            {
                ccNumber = 0,
                archiveFileId = 0,
                archiveFileOffset = 0,
                appType = 200,
                fileName = fileName,
                turboguid = OnlineDataReportFileGuid // unique ID
            };
        }

        private bool IsValidOnlineData(int datasourceId)
        {
            // True only when the database reports the datasource's type as ONLINE_DATA.
            return new dbDatasourceHandler().GetDataSourceType(datasourceId) == (int)DatasourceDataType.ONLINE_DATA;
        }

        // For Export Online Data Report Feature - Consolidate all 
        protected string GenerateFinalReport(string head, string[] body, string tail)
        {
            // The header is followed by a "Failure Detail:" line and then each body section with a
            // newline after it. Any failure is logged and the text built so far is returned.
            string report = head;
            try
            {
                report += Environment.NewLine;
                report += "Failure Detail: ";
                report += Environment.NewLine;

                foreach (string it in body)
                {
                    report += it;
                    report += Environment.NewLine;
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().DebugLvl("OnlineDataDownloadManager:GenerateFinalReport", 2, "Failed to generate download summary report. {0}", ex.Message);
            }

            return report;
        }

        protected void AddReportToDownloadResultSet(string downloadGuid, string fullPath)
        {
            try
            {
                if (!isResultUpdatedInDB)
                {
                    PowerRstSearchItem item = PopulateProperties(fullPath);
                    InsertPowerRstSearchPathReq resultItemList = new InsertPowerRstSearchPathReq();
                    resultItemList.paths = new List<PowerRstSearchItem>();
                    resultItemList.paths.Add(item);

                    dmDownload dm2Download = new dmDownload();
                    // Adds the report row in bulk, then sets its destination and status through
                    // the shared report ID that PopulateProperties placed in the row.
                    dm2Download.AddDownloadResultBulk(downloadGuid, ToResultSetXml(resultItemList));
                    dm2Download.UpdateDestinationAndStatus(OnlineDataReportFileGuid, fullPath, downloadGuid);

                    isResultUpdatedInDB = true;
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().DebugLvl("OnlineDataDownloadManager:AddReportToDownloadResultSet", 2, "Failed to include download summary report. {0}", ex.Message);
            }
        }

        public void WriteToFile(string fullpath, string content)
        {
            // StreamWriter(string) creates or overwrites the file and writes UTF-8 text;
            // exceptions reach the caller.
            using (StreamWriter outputFile = new StreamWriter(fullpath))
            {
                outputFile.Write(content);
            }
        }

        private GResultItem GenerateValidGResultItemForReport(string fullPath, string fileName)
        {
            // Builds a result item for the report file at fullPath, reusing the shared report ID
            // as turboGuid, ResultItemID and documentId.
            return new GResultItem
            {
                appId = 0,
                turboGuid = OnlineDataReportFileGuid,
                jobId = 0,
                aFileId = 0,
                aFileLength = 1,
                aFileOffset = 0,
                ResultItemID = OnlineDataReportFileGuid,
                appType = 93,
                commcellNo = 0,
                filePath = fullPath,
                fileName = fileName,
                documentId = OnlineDataReportFileGuid
            };
        }

        /// <summary>
        /// Build the request that marks one item with the given CI state
        /// </summary>
        private UpdateDeleteRequest BuildUpdateIndividualRequest(string contentid, string ciState)
        {
            // Serializes as {"contentid":"<id>","cistate":{"set":"<state>"}} through the
            // JsonProperty names on the nested classes.
            UpdateDeleteRequest request = new UpdateDeleteRequest();
            request.ContentId = contentid;
            request.CIState = new SetValue();
            request.CIState.Value = ciState;

            LogUtil.getLogger().DebugLvl("OnlineDataDownloadManager:BuildUpdateIndividualRequest", 4, "Update item [{0}] with ciState to [{1}]", contentid, ciState);
            return request;
        }

        /// <summary>
        /// Post the state of the deleted items of one datasource
        /// </summary>
        private void UpdateDeletedItemsInfo(int userId, int datasourceId, List<UpdateDeleteRequest> requestList)
        {
            string function = "OnlineDataDownloadManager:UpdateDeletedItemsInfo";

            try
            {
                // Nothing is posted unless userId and datasourceId are positive and the list is
                // non-empty.
                if (userId > 0 && datasourceId > 0 && requestList != null && requestList.Count > 0)
                {
                    LogUtil.getLogger().DebugLvl("OnlineDataDownloadManager:BuildUpdateIndividualRequest", 4, "Received request to update datasource [{0}] with number of items [{1}], userId [{2}]", datasourceId, requestList.Count, userId);

                    // The whole list becomes one JSON array posted for the datasource. Any HTTP
                    // status other than 200 is turned into an exception carrying the response's
                    // error message.
                    string jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(requestList);
                    PostDataResp resp = new PostDataHandler().PostJSONData(userId, datasourceId, jsonData, null);
                    if (resp.httpStatus == 200)
                    {
                        LogUtil.getLogger().DebugLvl(function, 4, "Successfully updated datasourceId[{0}]", datasourceId);
                    }
                    else
                    {
                        throw new Exception(resp.error.errLogMessage);
                    }
                }
                else
                {
                    throw new Exception(string.Format("Invalid input received. No update executed. UserId [{0}], DatasourceId [{1}]", userId, datasourceId));
                }
            }
            catch (Exception ex)
            {
                // All failures are only logged, so deleted files stay deleted even when their
                // states were not posted.
                LogUtil.getLogger().logException(function, ex);
            }
        }

        /// <summary>
        /// Cache information to delete online data for each item
        /// </summary>
        private class UpdateDeleteRequest
        {
            /// <summary>
            /// JSON names sent to the state update: contentid for the document ID and cistate for
            /// the nested value.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("contentid")]
            public string ContentId { get; set; }

            [Newtonsoft.Json.JsonProperty("cistate")]
            public SetValue CIState { get; set; }
        }

        private class SetValue
        {
            /// <summary>
            /// Wraps the state under a "set" key, so a state is sent as {"set":"&lt;state&gt;"}.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("set")]
            public string Value { get; set; }
        }

        /// <summary>
        /// Cache file information for one datasourceId
        /// </summary>
        protected class DownloadInfo
        {
            public int dataSourceId;
            /// <summary>
            /// Key lets ToDictionary(g =&gt; g.Key) index records by datasource ID.
            /// </summary>
            public int Key => dataSourceId;
            /// <summary>
            /// Filled from the datasource properties in CheckOneDataSource; the password stays
            /// encrypted until CreateConnection decrypts it.
            /// </summary>
            public string directory = string.Empty;
            public string uncUsername = string.Empty;
            public string uncPassword = string.Empty;

            /// <summary>
            /// Items of this datasource. Each item's restoreStatus is set during the check and read
            /// later by the copy and delete steps.
            /// </summary>
            public List<GResultItem> itemList;
            /// <summary>
            /// isConnected holds the CreateConnection result, and connectObj holds opened UNC
            /// connections until copy or delete disposes them.
            /// </summary>
            public bool isConnected;
            public List<NetworkConnection> connectObj;

            /// <summary>
            /// errorObject is null until the check sets it; validFileCount counts items that are
            /// readable and inside a configured root.
            /// </summary>
            public Error errorObject;
            public int validFileCount;

            /// <summary>
            /// Both constructors create an empty connection list, so CreateConnection can add to it
            /// and later steps can dispose it without null checks.
            /// </summary>
            public DownloadInfo()
            {
                connectObj = new List<NetworkConnection>();
            }

            public DownloadInfo(int dsId, List<GResultItem> list)
            {
                dataSourceId = dsId;
                itemList = list;
                connectObj = new List<NetworkConnection>();
            }
        }

        /// <summary>
        /// Values stored in GResultItem.restoreStatus. Only FileReadable items are copied or
        /// deleted, and problems found while copying turn them into CopyFailure or RestoreFailure.
        /// </summary>
        public enum DownloadStatus
        {
            None = 0,
            CopiedToWebCache = 90,
            DoesNotExist = 1,
            CopyFailure = 2,
            FileNameBlank = 3,
            ZipFailure = 4,
            OtherFailure = 5,
            RestoreFailure = 6,
            FileReadable = 50,
            Successful = 100
        }
    }
}
