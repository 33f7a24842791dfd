/*
 * Prepares the database records and file locations behind exports, downloads and shares of search
 * results, and launches the external zip process. Export validation checks the restore destination
 * through EnsureAlternateRestoreLocation, which can create folders while it checks, and then
 * checks whether the export name is already taken. The createDownloadEntry overloads,
 * createPSTDownloadEntry, RestoreToZip and CreateMultiFileEntry insert or reuse a download row in
 * a DownLoadSet and attach result-set XML built by ToResultSetXml. StartRestoreToZIP then passes a
 * download id to the zip executable. The instance field localeId is shared state that
 * createShareEntry reads, so it must be set before that call.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Data;

using com.pelvevel.biz.container.type;
using com.pelvevel.biz.common;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.security;
using CVGuiDataContract;
using com.pelvevel.biz.DMShare;
using System.Security.Cryptography;

using pelvevel.utils;
using CvEntitiesMsg;

namespace com.pelvevel.biz.restore
{
    /// <summary>
    /// contains helper methods for restore, export and download entries
    /// </summary>
    public class RestoreUtilities
    {
        #region Variables

        /// <summary>
        /// Locale number written into the prefix of every share message by createShareEntry; the
        /// default 0 is used if the caller never sets it.
        /// </summary>
        public UInt32 localeId;

        #endregion

        /// <summary>
        /// True only for the three restore-to-location types (directory, device, web server);
        /// callers use it to decide whether a destination path has to be checked.
        /// </summary>
        public static bool IsRestoreToCustomLocationCategory(int restoreType)
        {
            // Compares against the named constants only, so any new location-based restore type
            // must be added here to get path validation in ValidateExportInputs.
            return (restoreType == RestoreConstants.CONTENT_RESTORE_TYPE_RESTORE_TO_DIRECTORY
                    || restoreType == RestoreConstants.CONTENT_RESTORE_TYPE_RESTORE_TO_DEVICE
                    || restoreType == RestoreConstants.CONTENT_RESTORE_TYPE_RESTORE_TO_WS);
        }

        /// <summary>
        /// Returns one Error that holds the outcome of both checks: the destination check, for
        /// location-based types only, and then the duplicate-name check. Because the name check
        /// runs second, a used name overwrites any path error code. A path error comes back with no
        /// errLogMessage, while a used name comes back with a message.
        /// </summary>
        public static DM2ContentIndexingDataContract.Error ValidateExportInputs(string downloadSetID, string name, string destinationPath, int restoreType)
        {
            DM2WebLib.EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();

            DM2ContentIndexingDataContract.Error error = new DM2ContentIndexingDataContract.Error();
            string downloadName = string.Empty;
            DownLoad downLoad = new DownLoad();

            UserEntity userInfo = null;
            // The logged-in user's GUID scopes the duplicate-name lookup below, so the same name
            // can exist under different users.
            LogInInfo.GetLoggedInUserInfo(out userInfo);

            // Other restore types skip path validation entirely, and error keeps whatever default
            // the Error constructor gives it.
            if (RestoreUtilities.IsRestoreToCustomLocationCategory(restoreType))
            {
                // The export name doubles as the sub-folder name, so this check can create the
                // export folder on disk as a side effect.
                error = ValidateRestoreLocationForExport(name, destinationPath);
                if (error.errorCode == (int)GlobalConst.DataErrors.ERROR_NONE)
                {
                    logger.DebugLvl("RestoreUtilities:ValidateExportInputs", 3, "Destination path is valid.");
                }
            }
            
            // The downloadSetID is passed along with the name and user, so whether a name counts
            // as used depends on the set it is checked against.
            if (downLoad.isDownLoadNameUsed(name, userInfo.userGUID, downloadSetID))
            {
                error.errorCode = (int)GlobalConst.ErrorCode.REQ_USED_DOWNLOAD_NAME;
                error.errLogMessage = string.Format("Name already used: [{0}]", name);
            }

            // Logs at level 4 when no error is set and at level 1 otherwise, so failures show up
            // at lower trace levels.
            logger.DebugLvl("RestoreUtilities:ValidateExportInputs", error.errorCode == (int)GlobalConst.DataErrors.ERROR_NONE ? 4 : 1, "Return code: [{0}], return message: [{1}]", error.errorCode, error.errLogMessage);
            return error;
        }

        /// <summary>
        /// Turns the exceptions from EnsureAlternateRestoreLocation into numeric error codes so
        /// callers never see an exception. The catch blocks must stay ordered from specific to
        /// general, because C# rejects a catch clause that comes after one for a base type.
        /// </summary>
        public static DM2ContentIndexingDataContract.Error ValidateRestoreLocationForExport(string downloadName, string inputPath)
        {
            DM2ContentIndexingDataContract.Error error = new DM2ContentIndexingDataContract.Error();

            try
            {
                // The returned path is discarded; only whether the call throws matters here.
                EnsureAlternateRestoreLocation(downloadName, inputPath);
                error.errorCode = (int)GlobalConst.DataErrors.ERROR_NONE;
            }
            catch (IncorrectRestoreCredentialException)
            {
                // Bad credentials and a failed connection to the location both map to the same
                // INVALID_CREDENTIAL code.
                error.errorCode = (int)GlobalConst.ErrorCode.INVALID_CREDENTIAL;
            }
            catch (RestoreLocationConnectException)
            {
                error.errorCode = (int)GlobalConst.ErrorCode.INVALID_CREDENTIAL;
            }
            catch (InvalidDestinationPathException)
            {
                error.errorCode = (int)GlobalConst.ErrorCode.EMAIL_INVALID_PATH;
            }
            catch (MissingRestoreCredentialException)
            {
                // This literal code is kept exactly as it is; callers compare against the number
                // itself.
                error.errorCode = 9533;
            }
            catch (Exception)
            {
                // Any other failure, including the generic exceptions
                // EnsureAlternateRestoreLocation throws when the setting is missing or a folder
                // can't be created, is reported as an invalid path.
                error.errorCode = (int)GlobalConst.ErrorCode.EMAIL_INVALID_PATH;
            }

            return error;
        }
        /// <summary>
        /// Resolves, and creates if needed, the folder that a location-based restore writes into.
        /// The stored AlternateRestoreLocationInfo location must be configured even when the
        /// request supplies its own path, or the method throws. A request path is used as-is. With
        /// no request path, the stored location gets an optional timestamp folder plus a
        /// downloadName folder. Example with the stored location "D:\Restores", no request path,
        /// downloadName "Exp1" and timestamp folders skipped: the result is "D:\Restores\Exp1".
        /// </summary>
        public static string EnsureAlternateRestoreLocation(string downloadName, string alternatePath = "")
        {
            AlternateRestoreLocationInfo restoreLocationInfo = AlternateRestoreLocationInfo.LocationInfo;

            string locationPath = restoreLocationInfo.Location;

            bool success = false;
            // Both flags are captured before alternatePath is normalised, so an empty string and
            // null count the same for requestPathFound.
            bool storedPathFound = !string.IsNullOrEmpty(restoreLocationInfo.Location);
            bool requestPathFound = !string.IsNullOrEmpty(alternatePath);

            //Use either location path from the request or from settings
            if (alternatePath == "") alternatePath = null;

            //Check file path and locationPath for validity and create directories if they don't exist
            if (storedPathFound)
            {
                // When this connection check returns false, nothing is created and the stored
                // location is returned without an exception.
                if (AlternateRestoreLocationInfo.EnsureRestoreLocationConnection(restoreLocationInfo, alternatePath))
                {
                    locationPath = string.IsNullOrEmpty(alternatePath) ? restoreLocationInfo.Location : alternatePath;
                    success = DM2WebLib.CVDirectory.Exists(locationPath);

                    if (!success)
                    {
                        // Creation is followed by a second Exists check, so success reflects what
                        // is actually on disk rather than whether CreateDirectory returned
                        // normally.
                        DM2WebLib.CVDirectory.CreateDirectory(locationPath);
                        success = DM2WebLib.CVDirectory.Exists(locationPath);
                    }
                    // The extra folders are added only when the path came from settings, so
                    // requests that name their own path never get a timestamp or name sub-folder.
                    if (success && !requestPathFound)
                    {
                        // The setting defaults to true when absent, so timestamp folders are
                        // created only when it is explicitly set to false.
                        if (!DM2WebDB.dmSetting.GetSettingBoolValue("SkipRestoreToWSTimeStampFolderCreation", true))
                        {
                            // The format uses the 12-hour "hh" plus an AM/PM marker and dots in
                            // place of colons. Folder names like "T02.05.09 PM" therefore stay
                            // valid on Windows and still tell morning from afternoon.
                            locationPath = Path.Combine(locationPath, DateTime.Now.ToString("yyyy-MM-ddThh.mm.ss tt"));
                        }
                        locationPath = Path.Combine(locationPath, downloadName);
                        DM2WebLib.CVDirectory.CreateDirectory(locationPath);
                        success = DM2WebLib.CVDirectory.Exists(locationPath);
                    }
                    if (!success)
                    {
                        // A generic exception here reaches ValidateRestoreLocationForExport as an
                        // invalid-path error.
                        throw new Exception(String.Format("Unable to ensure directory path exists: {0}", locationPath));
                    }
                }
            }
            else
            {
                throw new Exception(String.Format("{0} setting is not configured", "AlternateWebServerRestoreLocation"));
            }

            return locationPath;
        }


        /// <summary>
        ///  This function is used by Integration to create an entry in dmshare table for later retrieval.
        /// </summary>
        /// <param name="downloadId"></param>
        /// <param name="resItemList"></param>
        /// <returns></returns>
        public bool createShareEntry(string downloadId, DM2ContentIndexingDataContract.AddRetrieveItemsReq resItemList)
        {
            // Builds one dmShare row with a fresh GUID, a semicolon-joined recipient list, the
            // download URL, the locale-prefixed message and the share type. It returns false only
            // when there are no recipients.
            string methodName = "RestoreUtilites:createShareEntry";

            GlobalInitializer.getLogger().DebugLvl(methodName, 5, "Request ==> downloadId :[{0}]", downloadId);

            // a new Guid is generated for the share
            string shareId = Guid.NewGuid().ToString();

            StringBuilder emailListCombined = new StringBuilder();
            // The first address is appended without a separator and each later one gets a leading
            // ";". For example, recipients x, y and z become "x;y;z" with no trailing separator.
            if (resItemList.emailList != null && resItemList.emailList.Count > 0)
            {
                emailListCombined.Append(resItemList.emailList[0].emailId);

                for (int i = 1; i < resItemList.emailList.Count; i++)
                {
                    emailListCombined.Append(";");
                    emailListCombined.Append(resItemList.emailList[i].emailId);
                }
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 1, "ERROR===== Email list empty. Email Share insert fails. ");
                return false;
            }
            DM2WebDB.dmShare dm = new DM2WebDB.dmShare();
            // The message is cut to its first 1000 characters before the locale prefix is added.
            // The stored text can therefore run past 1000 by the prefix length, for example 1005
            // characters for locale 0.
            if (resItemList.emailShareMessage != null && resItemList.emailShareMessage.Length > 1000)
                resItemList.emailShareMessage = resItemList.emailShareMessage.Substring(0, 1000);

            //prefix email message with localeId
            GlobalInitializer.getLogger().DebugLvl(methodName, 5, "Using localeId [{0}]", localeId.ToString());
            // With localeId 1033 and message "hi" the stored text is "{@1033@}hi". A null message
            // becomes just the prefix, because concatenating null yields an empty string. This
            // also overwrites the caller's request object.
            resItemList.emailShareMessage = "{@" + localeId.ToString() + "@}" + resItemList.emailShareMessage;

            dm.Insert(downloadId, emailListCombined.ToString(), resItemList.downloadURL, shareId, resItemList.emailShareMessage, resItemList.type);
            return true;
        }

        /// <summary>
        /// This function is used to create entry in the PST download table.
        /// The downloadId is expected by the webserver.exe for zipping and downloading.
        /// Returns downloadId for the respective pst download
        /// </summary>
        /// <param name="downloadId"></param>
        /// <param name="rstSearchItemList"></param>
        /// <returns></returns>
        public bool createPSTDownloadEntry(ref string downloadId, CVGuiMsg.InsertPowerRstSearchPathReq rstSearchItemList, string containerGuid, string downloadDescription, string userGuid, string downLoadSetId)
        {
            // An empty downloadId creates a new PST download row and hands its id back through the
            // ref parameter. A given downloadId reuses the existing row and fills in its
            // containerGuid only if that is still blank. Either way, every path in
            // rstSearchItemList is then added as result-set rows.
            string methodName = "RestoreUtilites:createPSTDownloadEntry";
            GlobalInitializer.getLogger().DebugLvl(methodName, 5, "Request ==> downloadDescription : [{0}]  downLoadSetId : [{1}]  userGuid : [{2}]  downloadId :[{3}] containerGuid : [{4}]", downloadDescription, downLoadSetId, userGuid, downloadId, containerGuid);

            DownLoadSet downLoadSet = new DownLoadSet(userGuid);
            if (string.IsNullOrEmpty(downloadId))
            {
                // The new row is typed PST regardless of the request; the id assigned by the
                // insert is then read from the same DownLoadSet instance.
                if (!downLoadSet.Insert(downLoadSetId, (int)DM2WebDB.EDMDownloadFileType.PST))
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 1, "ERROR===== Download insert fails. ");
                    return false;
                }
                downloadId = downLoadSet.getDownLoadID();
                GlobalInitializer.getLogger().DebugLvl(methodName, 5, "Insertted new item for Download set [{0}] with downloadId : [{1}]", downLoadSetId, downloadId);
                // Each failure returns at once, so an inserted row can be left without a
                // description or container.
                if (!downLoadSet.UpdateDownloadDescription(downloadId, downloadDescription))
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 1, "ERROR===== Update download description fails. ");
                    return false;
                }
                if (string.IsNullOrWhiteSpace(containerGuid) == false && !downLoadSet.UpdateContainerId(downloadId, containerGuid))
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 1, "ERROR===== Update containerGuid description fails. ");
                    return false;
                }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(containerGuid) == false)
                {
                    // Exactly one row must match the id. Zero rows, or more than one, are treated
                    // as a missing entry and the call fails.
                    DataTable downloadTable = downLoadSet.Select(downloadId, string.Empty, string.Empty);
                    if (downloadTable != null && downloadTable.Rows != null && downloadTable.Rows.Count == 1)
                    {
                        // An existing containerGuid is never overwritten; only an empty or
                        // whitespace value is replaced.
                        if (string.IsNullOrWhiteSpace(downloadTable.Rows[0].Field<string>(DM2WebDB.dmDownload.Columns.containerGuid.ToString())))
                        {
                            GlobalInitializer.getLogger().DebugLvl(methodName, 2, "Updating the containerGuid for the dowloadId[{0}] with value [{1}]", downloadId, containerGuid);
                            if (!downLoadSet.UpdateContainerId(downloadId, containerGuid))
                            {
                                GlobalInitializer.getLogger().DebugLvl(methodName, 1, "ERROR===== Update containerGuid fails. ");
                                return false;
                            }
                        }
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(methodName, 1, "***ERROR*** There exists No entry in DMDownload table for the downloadId [{0}]", downloadId);
                        return false;
                    }
                }
                GlobalInitializer.getLogger().DebugLvl(methodName, 5, "Download Id : [{0}]", downloadId);
            }


            // create entries in the result set table according to the response sent by the Middllwre
            downLoadSet.AddDownloadResultBulk(downloadId, ToResultSetXml(rstSearchItemList));

            return true;
        }

        /// <summary>
        /// This function is used to create entry in the restore download table(s) for zipping.
        /// Returns dowloadId for the respective restore download
        /// </summary>
        /// <param name="downloadId"></param>
        /// <param name="rstSearchItemList"></param>
        /// <param name="restoredList"></param>
        /// <param name="downloadDescription"></param>
        /// <param name="userGuid"></param>
        /// <param name="downLoadSetId"></param>
        /// <returns></returns>
        public bool RestoreToZip(ref string downloadID, CVGuiMsg.InsertPowerRstSearchPathReq rstSearchItemList, CVGuiMsg.InsertPowerRstSearchPathReq restoredList, string containerGuid, string downloadDescription, string userGuid, string downLoadSetId, DM2ContentIndexingDataContract.eGroupingField groupingField, DM2WebDB.EDMDownloadFileType fileType)
        {
            // Chooses which result lists go to createDownloadEntry. When both lists have paths,
            // both are added under one download id. When only one has paths, that list is passed
            // as the first list with null as the second. When neither has paths, nothing is
            // created, true is returned and downloadID is left unchanged.
            string methodName = "RestoreUtilities:RestoreToZip";
            if (rstSearchItemList != null && rstSearchItemList.paths.Count > 0 && restoredList != null && restoredList.paths.Count > 0)
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 5, "Mix of Restored and non restored item path");
                if (!createDownloadEntry(ref downloadID, rstSearchItemList, restoredList, containerGuid, downloadDescription, userGuid, downLoadSetId, groupingField, fileType))
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 2, "Failed to create download entry");
                    return false;
                }

                GlobalInitializer.getLogger().DebugLvl(methodName, 5, "Download entry created successfully.. downloadId :  [{0}]", downloadID);
            }
            else if (rstSearchItemList != null && rstSearchItemList.paths.Count > 0)
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 5, "All items are non restored ");
                if (!createDownloadEntry(ref downloadID, rstSearchItemList, null, containerGuid, downloadDescription, userGuid, downLoadSetId, groupingField, fileType))
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 2, "Failed to create download entry");
                    return false;
                }
                GlobalInitializer.getLogger().DebugLvl(methodName, 5, "Download entry created successfully.. downloadId :  [{0}]", downloadID);
            }
            else if (restoredList != null && restoredList.paths.Count > 0)
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 5, "All items are restored ");
                if (!createDownloadEntry(ref downloadID, restoredList, null, containerGuid, downloadDescription, userGuid, downLoadSetId, groupingField, fileType))
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 2, "Failed to create download entry");
                    return false;
                }
                GlobalInitializer.getLogger().DebugLvl(methodName, 5, "Download entry created successfully.. downloadId :  [{0}]", downloadID);
            }
            return true;
        }

        /// <summary>
        /// This function is used to start ZIP process from web servce
        /// </summary>
        /// <param name="downloadID"></param>
        /// <param name="siteMode"></param>
        /// <param name="customFolder"></param>
        /// <returns></returns>
        public bool StartRestoreToZIP(string downloadID, DM2ContentIndexingDataContract.SiteMode siteMode, string customFolder, DM2ContentIndexingDataContract.DownloadOptions downloadOptions = null, bool onCompleteCallback = false)
        {
            string methodName = "RestoreUtilities:StartRestoreToZip";
            // Builds a command line for Dm2ZipFiles.exe under the Base folder of the home
            // directory and starts it without waiting for it to finish. A true result only means a
            // process with a positive id was started.
            string dm2Zip = "Dm2ZipFiles.exe";
            string restoreFolderPath = DM2WebLib.dmConf.getRestoreFolderPath();
            string cn = string.Empty;
            DM2WebDB.dmSetting dm = new DM2WebDB.dmSetting();
            // Without a CommClientName setting there is no host name for the -cn argument, so the
            // zip process is never started and false is returned.
            string commClientName = dm.GetSetting("CommClientName").ToString();

            if (commClientName != null && commClientName != string.Empty)
            {
                cn = DM2WebLib.dmConf.getWebServerHostName(commClientName);
            }
            else
                return false;

            if (false == string.IsNullOrWhiteSpace(customFolder))
            {
                // Invalid file-name characters are swapped for the configured replacement
                // character before the folder is appended with a backslash.
                customFolder = DM2WebLib.Utils.FileOperation.RemoveInvalidFileNameCharacter(customFolder, DM2WebDB.dmSetting.GetReplaceCharforInvalidFileNameChar());
                restoreFolderPath = string.Format(@"{0}\{1}", restoreFolderPath, customFolder);
            }

            string vm = DM2WebLib.dmConf.getFocus();

            string arguments = string.Empty;
            if (DM2ContentIndexingDataContract.SiteMode.COMPLIANCE == siteMode)
                arguments = downloadID + " \"" + restoreFolderPath + "\"" + " -webJob -compliance -cn " + cn + " -vm " + vm;
            else if (DM2ContentIndexingDataContract.SiteMode.INDEXER == siteMode)
                arguments = downloadID + " \"" + restoreFolderPath + "\"" + " -webJob -cn " + cn + " -vm " + vm;

            // Convert.ToInt32 on a null nullable bool gives 0, so a missing downloadOptions sends
            // "-eml 0 -hierarchy 0". For example, compliance mode, id 12, options with zipEML
            // true, and no callback yields: 12 "<restore folder>" -webJob -compliance -cn <host>
            // -vm <focus> -eml 1 -hierarchy 0 -oncompletecallback 0.
            arguments += " -eml " + Convert.ToInt32(downloadOptions?.zipEML).ToString()
                + " -hierarchy " + Convert.ToInt32(downloadOptions?.folderHierarchy).ToString()
                + " -oncompletecallback " + Convert.ToInt32(onCompleteCallback).ToString();

            ProcessStartInfo info = new ProcessStartInfo();
            info.Arguments = arguments;
            info.CreateNoWindow = false;
            info.FileName = DM2WebLib.dmConf.getGalaxyHomeDir() + @"\Base\" + dm2Zip;
            // UseShellExecute must be false for the WorkingDirectory and argument settings to
            // apply to the started executable.
            info.UseShellExecute = false;
            info.WorkingDirectory = DM2WebLib.dmConf.getGalaxyHomeDir() + @"\Base";

            GlobalInitializer.getLogger().DebugLvl(methodName, 5, String.Format("====ProcessStartInfo====\n \tArgument : [{0}]\n\tFileName : [{1}]\n\tWorking directory : [{2}]", info.Arguments, info.FileName, info.WorkingDirectory));
            Process process = Process.Start(info);
            if (process.Id > 0)
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 2, "Started Zip Process successfully....with pid :[{0}]", process.Id.ToString());
                return true;
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 1, "Unable to start ZIP process from web....");
                GlobalInitializer.getLogger().DebugLvl(methodName, 1, "ProcessStartInfo Arguments [{0}]", info.Arguments);
                GlobalInitializer.getLogger().DebugLvl(methodName, 1, "FileName [{0}]", info.FileName);
                GlobalInitializer.getLogger().DebugLvl(methodName, 1, "Working Directory [{0}]", info.WorkingDirectory);
            }

            return false;
        }

        /// <summary>
        /// Create download options entry in DB
        /// </summary>
        /// <param name="downloadId"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        private bool createDownloadOptionsEntry(string downloadId, Dictionary<int, string> options)
        {
            // Writes the option pairs for the download; any exception is logged and reported as
            // false rather than thrown.
            string methodName = "RestoreUtilities:createDownloadOptionsEntry";
            bool result = false;

            DM2WebDB.dmDownload downloadObj = new DM2WebDB.dmDownload();
            try
            {
                downloadObj.InsertDownloadOptions(downloadId, options);
                result = true;
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(methodName, ex);
            }
            return result;
        }

        /// <summary>
        /// This function is used to create entry in the restore download table(s) for zipping.
        /// Returns dowloadId for the respective restore download
        /// </summary>
        /// <param name="downloadId"></param>
        /// <param name="rstSearchItemList"></param>
        /// <param name="restoredList"></param>
        /// <param name="downloadDescription"></param>
        /// <param name="userGuid"></param>
        /// <param name="downLoadSetId"></param>
        /// <returns></returns>
        public bool createDownloadEntry(ref string downloadId, CVGuiMsg.InsertPowerRstSearchPathReq rstSearchItemList, CVGuiMsg.InsertPowerRstSearchPathReq restoredList, string containerGuid, string downloadDescription, string userGuid, string downLoadSetId, DM2ContentIndexingDataContract.eGroupingField groupingField, DM2WebDB.EDMDownloadFileType fileType, Dictionary<int, string> options = null)
        {
            // Unlike createPSTDownloadEntry, failures do not return early. Each failed step clears
            // retVal and the remaining steps still run, so a partly written download can come back
            // with false. The id, new or reused, is returned through the ref parameter.
            string methodName = "RestoreUtilities:createDownloadEntry";
            bool retVal = true;
            GlobalInitializer.getLogger().DebugLvl(methodName, 4, "Request received");
            try
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 5, "Request ==> downloadDescription : [{0}]  downLoadSetId : [{1}]  userGuid : [{2}]  \r\n                                   downloadId :[{3}] containerGuid : [{4}] groupingField: [{5}],FileType : [{6}]",
                    downloadDescription, downLoadSetId, userGuid, downloadId, containerGuid, groupingField.ToString(), fileType.ToString());

                DownLoadSet downLoadSet = new DownLoadSet(userGuid);

                // Without a set id, the set is looked up by the fixed container name "My
                // ExportSet" for this user and the export-save type.
                if (string.IsNullOrWhiteSpace(downLoadSetId))
                {
                    DM2WebDB.dmContainer cm = new DM2WebDB.dmContainer();
                    downLoadSetId = cm.getContainerGuid("My ExportSet", (int)DM2ContentIndexingDataContract.eExportOperationSave.type, userGuid);
                }

                if (string.IsNullOrEmpty(downloadId))
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 5, "Download Id is null");

                    // UNKNOWN is stored as FILE, so every new row gets a concrete file type.
                    int downlodFileType = (fileType == DM2WebDB.EDMDownloadFileType.UNKNOWN) ? (int)DM2WebDB.EDMDownloadFileType.FILE : (int)fileType;
                    if (!downLoadSet.Insert(downLoadSetId, downlodFileType))
                    {
                        GlobalInitializer.getLogger().DebugLvl(methodName, 1, "ERROR===== Insert download description fails. ");
                        retVal = false;
                    }

                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(methodName, 5, "Inserted new item for Download set [{0}] with downloadId : [{1}]", downLoadSetId, downloadId);
                    }

                    // The id is read from the DownLoadSet after the insert attempt and is needed
                    // by every update below.
                    downloadId = downLoadSet.getDownLoadID();
                    DM2WebDB.EDMDownload downloadAttribute = DM2WebDB.EDMDownload.DOWNLOAD_TYPE_UNKNOWN;

                    // Only thread and message grouping set a grouping attribute; any other
                    // grouping value leaves DOWNLOAD_TYPE_UNKNOWN.
                    if (groupingField == DM2ContentIndexingDataContract.eGroupingField.thread)
                    {
                        downloadAttribute = DM2WebDB.EDMDownload.METADATA_GROUPING_BY_THREAD;
                    }
                    else if (groupingField == DM2ContentIndexingDataContract.eGroupingField.message)
                    {
                        downloadAttribute = DM2WebDB.EDMDownload.METADATA_GROUPING_BY_MESSAGE;
                    }

                    if (!downLoadSet.Update(downloadId, 0, string.Empty, 0, downloadDescription, downloadAttribute))
                    {
                        GlobalInitializer.getLogger().DebugLvl(methodName, 1, "ERROR===== Update of download description and download Attribute failed. ");
                        retVal = false;
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(methodName, 5, "Download description [{0}] updated successfully for downloadId [{1}]", downloadDescription, downloadId);
                    }

                    if (string.IsNullOrWhiteSpace(containerGuid) == false && !downLoadSet.UpdateContainerId(downloadId, containerGuid))
                    {
                        GlobalInitializer.getLogger().DebugLvl(methodName, 1, "ERROR===== Update containerGuid fails. ");
                        retVal = false;
                    }

                    // The null-conditional comparison is false when options is null, so the
                    // options table is touched only for a non-empty dictionary.
                    if ((options?.Count > 0) && !createDownloadOptionsEntry(downloadId, options))
                    {
                        GlobalInitializer.getLogger().DebugLvl(methodName, 1, "ERROR===== Creating DMDownloadOptions fails. ");
                        retVal = false;
                    }
                }
                else
                {
                    // The reuse path follows the same rule as createPSTDownloadEntry: fill a blank
                    // containerGuid, never replace a set one, and fail unless exactly one row
                    // matches.
                    if (false == string.IsNullOrWhiteSpace(containerGuid))
                    {
                        DataTable downloadTable = downLoadSet.Select(downloadId, string.Empty, string.Empty);
                        if (downloadTable != null && downloadTable.Rows != null && downloadTable.Rows.Count == 1)
                        {
                            if (string.IsNullOrWhiteSpace(downloadTable.Rows[0].Field<string>(DM2WebDB.dmDownload.Columns.containerGuid.ToString())))
                            {
                                GlobalInitializer.getLogger().DebugLvl(methodName, 2, "Updating the containerGuid for the dowloadId[{0}] with value [{1}]", downloadId, containerGuid);
                                if (!downLoadSet.UpdateContainerId(downloadId, containerGuid))
                                {
                                    GlobalInitializer.getLogger().DebugLvl(methodName, 1, "ERROR===== Update containerGuid fails. ");
                                    retVal = false;
                                }
                            }
                        }
                        else
                        {
                            GlobalInitializer.getLogger().DebugLvl(methodName, 1, "***ERROR*** There exists No entry in DMDownload table for the downloadId [{0}]", downloadId);
                            retVal = false;
                        }
                    }

                    GlobalInitializer.getLogger().DebugLvl(methodName, 5, "Download Id : [{0}]", downloadId);
                }

                // create entries in the result set table according to the response sent by the Middllwre
                if (rstSearchItemList != null && rstSearchItemList.paths.Count > 0)
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 4, "Total Items in rstSearchItemList :[{0}]", rstSearchItemList.paths != null ? rstSearchItemList.paths.Count : 0);
                    // The &= keeps retVal false once any earlier step failed, even when both bulk
                    // inserts succeed.
                    retVal &= downLoadSet.AddDownloadResultBulk(downloadId, ToResultSetXml(rstSearchItemList));
                }

                if (restoredList != null && restoredList.paths.Count > 0)
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 4, "Total Items in restoredList :[{0}]", restoredList.paths != null ? restoredList.paths.Count : 0);
                    retVal &= downLoadSet.AddDownloadResultBulk(downloadId, ToResultSetXml(restoredList));
                }
                retVal = (retVal);
            }
            catch (Exception ex)
            {
                retVal = false;
                GlobalInitializer.getLogger().logException(methodName, ex);
            }

            GlobalInitializer.getLogger().DebugLvl(methodName, 4, "Response sent");
            return retVal;
        }

        /// <summary>
        /// this function is used to return the entry as we need to insert in the result set table
        /// </summary>
        /// <param name="rstSearchItemList"></param>
        /// <returns></returns>
        private string ToResultSetXml(CVGuiMsg.InsertPowerRstSearchPathReq rstSearchItemList)
        {
            // Produces one ResultSet element per path, each followed by "\n"; an empty path list
            // gives an empty string.
            StringBuilder itemListResultSet = new StringBuilder();

            foreach (CVGuiMsg.PowerRstSearchItem item in rstSearchItemList.paths)
            {
                itemListResultSet.Append(ToXmlBasicInfo(item));
                itemListResultSet.Append("\n");
            }

            return itemListResultSet.ToString();
        }

        /// <summary>
        /// This fucntion is used to return eesult set info for export.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private string ToXmlBasicInfo(CVGuiMsg.PowerRstSearchItem item)
        {
            // Only the file name and GUID go through escaping, because the numeric fields cannot
            // contain XML-special characters. For example, ccNumber 2, archiveFileId 10, offset 0
            // and appType 33 start the element as <ResultSet CommCellNumber="2" aFileID="10"
            // aFileOffset="0" AppType="33". The Status attribute always holds a single space.
            return "<ResultSet CommCellNumber=\"" + item.ccNumber.ToString() + "\"" +
                " aFileID=\"" + item.archiveFileId.ToString() + "\"" +
                " aFileOffset=\"" + item.archiveFileOffset.ToString() + "\"" +
                " AppType=\"" + item.appType.ToString() + "\"" +
                " fileName=\"" + DM2WebLib.Utilities.FormatXMLString(XmlManagedMsg.XMLEncoder.EncodeInvalidXMLChar(item.fileName)) + "\"" +
                " Status=\" \"" +
                " turboGUID=\"" + DM2WebLib.Utilities.FormatXMLString(XmlManagedMsg.XMLEncoder.EncodeInvalidXMLChar(item.turboguid)) + "\"" +
                " />";
        }

        /// <summary>
        /// This function is used to create a download entry for a restore job.
        /// It uses user guid and restoreJoBid to create an entry.
        /// </summary>
        /// <param name="userGuid"></param>
        /// <param name="restoreJobId"></param>
        /// <returns></returns>
        public bool createDownloadEntry(string userGuid, int restoreJobId, DM2WebDB.EDMDownloadFileType fileType)
        {
            // Creates a new download row in the user's default export set for a restore job and
            // records the job id with a generated description. The goto jumps skip the remaining
            // steps but still reach the shared logging and return.
            string methodName = "RestoreUtilites:CreateDownloadEntry";
            bool retVal = true;
            try
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 5, "Request ==> userGuid : [{0}],  restoreJobId : [{1}], fileType : [{2}]", userGuid, restoreJobId, fileType.ToString());
                string downLoadSetId = string.Empty;
                string downloadId = string.Empty;
                string description = string.Empty;


                // Both a user and a positive job id are required here; the ref overload below
                // accepts job ids of zero or less.
                if (string.IsNullOrEmpty(userGuid) || restoreJobId <= 0)
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 2, "userGuid is null or invalid restoreJobId, cant create download entry");
                    retVal = false;
                    goto returnStatement;
                }

                // get export table information, if there is none, we will create export set with default name
                DM2ContentIndexingDataContract.Container exportSetInfo = global::com.pelvevel.biz.common.utils.GetDefaultExportSet(userGuid, -1);

                if (exportSetInfo != null && !string.IsNullOrEmpty(exportSetInfo.containerGuid))
                {
                    downLoadSetId = exportSetInfo.containerGuid;
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 2, "Could not get the default export Set for teh userGuid : [{0}]", userGuid);
                    retVal = false;
                    goto returnStatement;
                }

                DownLoadSet downLoadSet = new DownLoadSet(userGuid);
                if (!downLoadSet.Insert(downLoadSetId, (int)fileType))
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 2, "ERROR===== Download insert fails. ");
                    retVal = false;
                    goto returnStatement;
                }
                else
                {
                    downloadId = downLoadSet.getDownLoadID();
                }

                // assmign description and update the database
                if (fileType == DM2WebDB.EDMDownloadFileType.RESTORE_INBOX)
                {
                    description = "RestoreInbox";
                }
                else if (fileType == DM2WebDB.EDMDownloadFileType.RESTORE)
                {
                    description = "Restore";
                }
                else
                {
                    description = "Download";
                }

                // The format puts the kind first, then the job id, then the UTC Unix time. For
                // example, RESTORE with job 42 at Unix time 1000 gives "Restore_42_1000".
                description = string.Format("{2}_{0}_{1}", restoreJobId, WebUtilities.getUnixTimeFromDateTime(DateTime.UtcNow), description);
                GlobalInitializer.getLogger().DebugLvl(methodName, 5, @"downloadId : [{1}] for Download set [{0}] will be updated with
                            restoreJobId : [{2}], description : [{3}]", downLoadSetId, downloadId, restoreJobId, description);


                if (!downLoadSet.Update(downloadId, restoreJobId, string.Empty, 0, description, DM2WebDB.EDMDownload.DOWNLOAD_TYPE_UNKNOWN))
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 2, "ERROR===== Update download description fails. ");
                    retVal = false;
                }

            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(methodName, ex);
                retVal = false;
            }

        returnStatement:
            GlobalInitializer.getLogger().DebugLvl(methodName, 2, "Returned value : [{0}]", retVal);
            return retVal;
        }

        /// <summary>
        /// Same as the overload above, except that a caller-supplied downloadId is reused instead
        /// of inserting a new row, and a job id of zero or less is allowed. In both cases the row's
        /// description and job id are rewritten.
        /// </summary>
        public bool createDownloadEntry(ref string downloadId, string userGuid, int restoreJobId, DM2WebDB.EDMDownloadFileType fileType)
        {
            string methodName = "RestoreUtilites:CreateDownloadEntry";
            bool retVal = true;
            try
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 5, "Request ==> userGuid : [{0}],  restoreJobId : [{1}], fileType : [{2}]", userGuid, restoreJobId, fileType.ToString());
                string downLoadSetId = string.Empty;
                string description = string.Empty;


                if (string.IsNullOrEmpty(userGuid))
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 2, "userGuid is null , cant create download entry");
                    retVal = false;
                    goto returnStatement;
                }

                // get export table information, if there is none, we will create export set with default name
                DM2ContentIndexingDataContract.Container exportSetInfo = global::com.pelvevel.biz.common.utils.GetDefaultExportSet(userGuid, -1);

                if (exportSetInfo != null && !string.IsNullOrEmpty(exportSetInfo.containerGuid))
                {
                    downLoadSetId = exportSetInfo.containerGuid;
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 2, "Could not get the default export Set for teh userGuid : [{0}]", userGuid);
                    retVal = false;
                    goto returnStatement;
                }

                DownLoadSet downLoadSet = new DownLoadSet(userGuid);

                // create a downlaodEntry only if the downloadId is Empty
                if (string.IsNullOrEmpty(downloadId))
                {
                    if (!downLoadSet.Insert(downLoadSetId, (int)fileType))
                    {
                        GlobalInitializer.getLogger().DebugLvl(methodName, 2, "ERROR===== Download insert fails. ");
                        retVal = false;
                        goto returnStatement;
                    }
                    else
                    {
                        downloadId = downLoadSet.getDownLoadID();
                    }
                }

                // assmign description and update the database
                if (fileType == DM2WebDB.EDMDownloadFileType.RESTORE_INBOX)
                {
                    description = "RestoreInbox";
                }
                else if (fileType == DM2WebDB.EDMDownloadFileType.RESTORE)
                {
                    description = "Restore";
                }
                else
                {
                    description = "Download";
                }

                // Without a job id the middle part is dropped, so DOWNLOAD at Unix time 1000 gives
                // "Download_1000".
                if (restoreJobId <= 0)
                {

                    description = string.Format("{0}_{1}", description, WebUtilities.getUnixTimeFromDateTime(DateTime.UtcNow));
                }
                else
                {
                    description = string.Format("{2}_{0}_{1}", restoreJobId, WebUtilities.getUnixTimeFromDateTime(DateTime.UtcNow), description);
                }

                GlobalInitializer.getLogger().DebugLvl(methodName, 5, @"downloadId : [{1}] for Download set [{0}] will be updated with
                            restoreJobId : [{2}], description : [{3}]", downLoadSetId, downloadId, restoreJobId, description);


                if (!downLoadSet.Update(downloadId, restoreJobId, string.Empty, 0, description, DM2WebDB.EDMDownload.DOWNLOAD_TYPE_UNKNOWN))
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 2, "ERROR===== Update download description fails. ");
                    retVal = false;
                }

            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(methodName, ex);
                retVal = false;
            }

        returnStatement:
            GlobalInitializer.getLogger().DebugLvl(methodName, 2, "Returned value : [{0}]", retVal);
            return retVal;
        }

        public bool CreateMultiFileEntry(ref string downLoadId, CVGuiMsg.InsertPowerRstSearchPathReq prsItem, CVGuiMsg.InsertPowerRstSearchPathReq insertPowerRstSearchPathReq, string containerGuid, string userGuid, DM2ContentIndexingDataContract.eGroupingField groupingField)
        {
            // Resolves the user's default export set and names the download "Multi_File_Download_"
            // plus the UTC Unix time. It then hands both lists to RestoreToZip with the
            // MULTI_FILE_DOWNLOAD type, so the id comes back through downLoadId.
            bool retVal = true;
            string methodName = "RestoreUtilities:CreateMultiFileEntry";
            try
            {
                string downLoadSetId = string.Empty;
                string description = string.Empty;


                if (string.IsNullOrEmpty(userGuid))
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 2, "userGuid is null or invalid restoreJobId, cant create download entry");
                    retVal = false;
                    goto returnStatement;
                }

                // get export table information, if there is none, we will create export set with default name
                DM2ContentIndexingDataContract.Container exportSetInfo = global::com.pelvevel.biz.common.utils.GetDefaultExportSet(userGuid, -1);

                if (exportSetInfo != null && !string.IsNullOrEmpty(exportSetInfo.containerGuid))
                {
                    downLoadSetId = exportSetInfo.containerGuid;
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 2, "Could not get the default export Set for teh userGuid : [{0}]", userGuid);
                    retVal = false;
                    goto returnStatement;
                }
                // assmign description
                description = string.Format("Multi_File_Download_{0}", WebUtilities.getUnixTimeFromDateTime(DateTime.UtcNow));


                // retVal takes RestoreToZip's result, which is also true when neither list has any
                // paths.
                retVal = RestoreToZip(ref downLoadId, prsItem, insertPowerRstSearchPathReq, containerGuid, description, userGuid, downLoadSetId, groupingField, DM2WebDB.EDMDownloadFileType.MULTI_FILE_DOWNLOAD);

            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(methodName, ex);
            }

        returnStatement:
            GlobalInitializer.getLogger().DebugLvl(methodName, 2, "Returned value : [{0}]", retVal);
            return retVal;
        }

        /// <summary>
        /// Maps a numeric restore type to the stored download file type, and any value without a
        /// case maps to UNKNOWN. The RestoreConstants cases must differ from the literal cases 0,
        /// 1, 2, 3, 4, 6 and 17, because duplicate case labels do not compile.
        /// </summary>
        public static DM2WebDB.EDMDownloadFileType GetDownloadTypeFromRestoreType(int restoreType)
        {
            DM2WebDB.EDMDownloadFileType fileType = DM2WebDB.EDMDownloadFileType.UNKNOWN;
            switch (restoreType)
            {
                case 2:
                    fileType = DM2WebDB.EDMDownloadFileType.FILE;
                    break;
                // Types 1 and 3 share the PST file type.
                case 1:
                case 3:
                    fileType = DM2WebDB.EDMDownloadFileType.PST;
                    break;
                case 6:
                    fileType = DM2WebDB.EDMDownloadFileType.MULTI_FILE_DOWNLOAD;
                    break;
                case 4:
                    fileType = DM2WebDB.EDMDownloadFileType.RESTORE_INBOX;
                    break;
                case 0:
                    fileType = DM2WebDB.EDMDownloadFileType.RESTORE;
                    break;
                case RestoreConstants.CONTENT_RESTORE_TYPE_RESTORE_TO_DIRECTORY:
                    fileType = DM2WebDB.EDMDownloadFileType.RESTORE_TO_DIRECTORY;
                    break;
                case RestoreConstants.CONTENT_RESTORE_TYPE_RESTORE_TO_DEVICE:
                    fileType = DM2WebDB.EDMDownloadFileType.RESTORE_TO_DEVICE;
                    break;
                case RestoreConstants.CONTENT_RESTORE_TYPE_RESTORE_TO_WS:
                    fileType = DM2WebDB.EDMDownloadFileType.RESTORE_TO_WS;
                    break;
                case 17:
                    // The result is cast from a number because no named member is used for it
                    // here; the value is kept exactly as written.
                    fileType = (DM2WebDB.EDMDownloadFileType)18;
                    break;
                default:
                    fileType = DM2WebDB.EDMDownloadFileType.UNKNOWN;
                    break;
            }
            return fileType;
        }

        /// <summary>
        /// Initializes StartPowerRstSearchReq object that will be passed to StartPowerRstSearch function of middleware
        /// </summary>
        /// <param name="username"></param>
        /// <param name="searchId"></param>
        /// <returns></returns>
        public static StartPowerRstSearchReq InitializePowerRstSearchReq(string username, int searchId)
        {
            // Backup set 0 and the "-1" expiration are fixed for every request; only the user
            // name, search id and optional network credentials vary.
            StartPowerRstSearchReq req = new StartPowerRstSearchReq();
            req.backupSetId = 0;
            req.JobExpirationDate = "-1"; // No expiration time
            req.userName = username;
            req.searchId = searchId;


            string netUserName, netUserPswd;
            // Network credentials are filled in only when the cache lookup succeeds; otherwise
            // both fields keep their defaults and the request is still returned.
            if (RestoreUtilities.GetRemoteFolderAccessInfo(out netUserName, out netUserPswd))
            {
                req.netUserName = netUserName;
                req.netUserPswd = netUserPswd;
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl("Restore::InitializePowerRstSearchReq", 5, "Network username and password are not available");
            }

            return req;
        }

        /// <summary>
        /// Gets the restore path username and password
        /// </summary>
        /// <param name="netUsername"></param>
        /// <param name="netPassword"></param>
        /// <returns></returns>
        public static bool GetRemoteFolderAccessInfo(out string netUsername, out string netPassword)
        {

            DM2WebDB.dmClient dmClientObj = new DM2WebDB.dmClient();

            string folderName;
            // The destination client comes from the web utilities with false as its argument, and
            // that client's cache information supplies the credentials.
            int clientId = global::pelvevel.utils.WebUtilities.getDestinationClientID(false);
            string netPswd = string.Empty;
            // The folder name is read but discarded; only the user name and the stored password
            // are used.
            bool result = dmClientObj.GetDm2CacheInfo(clientId, out folderName, out netUsername, out netPswd);

            // Decryption runs whatever the lookup returned, and the length is passed by reference
            // as the decrypt call requires. The returned flag is what tells callers whether the
            // credentials are usable.
            int ss = netPswd.Length;
            netPassword = DM2WebLib.dmConf.DecryptInputString(netPswd, ref ss);
            return result;
        }

    }
}
