/*
 * Concrete download types built on DownloadType. MultiItemDownload adds a download entry in the
 * DMDownload tables before submission and stores the restore job id there afterwards. Its
 * subclasses change the file type, require edit access on the download set, filter the items they
 * accept, force the restore, or send the output to a custom location with its own credentials.
 * PSTExportToCustomLocation combines the PST behaviour it inherits with a RestoreToCustomLocation
 * instance it delegates to for options and credentials.
 */
using System;
using System.Linq;
using System.Data.SqlClient;

using DM2ContentIndexingDataContract;

using com.pelvevel.biz.container;
using com.pelvevel.biz.container.type;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.task;
using com.pelvevel.biz.jobStatus;

using System.ServiceModel;
using DM2WebDB;
using CVGuiMsg;

namespace com.pelvevel.biz.restore
{
    public class MultiItemDownload : DownloadType
    {
        public MultiItemDownload() 
        {
            // Subclasses run this constructor first and then overwrite the file type with their
            // own.
            eDownloadFileType = EDMDownloadFileType.DM_DOWNLOAD_FILE_TYPE_ZIP;
            descPrefix = "Multi_File_Download";        
        }

        public override string getExtendedOption(SiteMode siteMode)
        {
            // Admin mode gets its own fixed option string; any other mode gets the default one.
            if (siteMode == SiteMode.DM_ADMIN)
            {
                return "0000000000000000000000000000000000000010010100100000";
            }
            return "0000000000000000000000000000000000000010010100000000";
        }

        /// <summary>
        /// Same check as the base; ZipDownload and several other subclasses add the edit check.
        /// </summary>
        public override void ValidateUserAccess(ContainerDetails containerDetails, string userGuid)
        {
            CheckRestoreAccess(containerDetails, userGuid);
        }

        public override void UpdateDBBeforeSubmit(ref String downloadId, ResultItemData resultItems, string userGuid, ContainerDetails containerDetails)
        {
            const string methodName = "MultiItemDownload:UpdateDBBeforeSubmit";

            // Result set rows are written first; if the download entry then fails, they stay in
            // place.
            base.UpdateDBBeforeSubmit(ref downloadId, resultItems, userGuid, containerDetails);

            // Create a download set
            RestoreUtilities restoreUtil = new RestoreUtilities();
            string descritpion = containerDetails.downloadDesc;
            // For example, with no description the entry is named Multi_File_Download_ followed by
            // the current Unix time.
            if (String.IsNullOrEmpty(descritpion))
            {
                // Add a default name
                descritpion = String.Format("{0}_{1}", descPrefix, global::pelvevel.utils.WebUtilities.getUnixTimeFromDateTime(System.DateTime.UtcNow));
            }
            // createDownloadEntry receives downloadId by ref, so any id it sets reaches the caller
            // through this method's ref parameter.
            if (!restoreUtil.createDownloadEntry(ref downloadId, resultItems.PowerResultItemPathRequest, resultItems.PowerRestoredItemPathRequest, containerDetails.resultSetContainer.containerGuid,
                descritpion, userGuid, containerDetails.downloadContainer.containerGuid, containerDetails.groupingField, eDownloadFileType, this.DownloadOptions))
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 1, "Failed to add entries to DMDownload table");
                // Unlike the result set step, a failed download entry stops the submission with
                // code 9503.
                throw new DownloadException(9503u, "Failed to update/add entries in DMDownload tables");
            }
        }

        /// <summary>
        /// Stores the job id on the DMDownload row of downloadId.
        /// </summary>
        protected void UpdateRestoreJobID(string downloadId, string userGuid, int jobId)
        {
            // Update the restore job id in DMDownload 
            global::com.pelvevel.biz.container.type.DownLoadSet dlObj = new global::com.pelvevel.biz.container.type.DownLoadSet(userGuid);

            dlObj.UpdateRestoreJobID(downloadId, jobId);
            GlobalInitializer.getLogger().DebugLvl("DownloadType:UpdateRestoreJobID", 2,  "Successfully updated DMDownload table for downloadId {0} with JobId {1}", downloadId, jobId);
        }

        public override void UpdateDBAfterSubmit(String downloadId, string userGuid, int jobId, InsertPowerRstSearchPathReq prsItem)
        {
            // Updates the result set first, then the DMDownload row.
            UpdateRestoreJobIDBulk(userGuid, jobId, prsItem);
            UpdateRestoreJobID(downloadId, userGuid, jobId);
        }
    }

    /// <summary>
    /// Keeps the descPrefix of MultiItemDownload and differs only in file type and in also
    /// requiring edit access.
    /// </summary>
    class ZipDownload : MultiItemDownload
    {
        public ZipDownload()
        {
            eDownloadFileType = EDMDownloadFileType.DM_DOWNLOAD_FILE_TYPE_STREAM;
        }
        public override void ValidateUserAccess(ContainerDetails containerDetails, String userGuid)
        {
            CheckEditAccess(containerDetails, userGuid);
            CheckRestoreAccess(containerDetails, userGuid);
        }
    }

    class PDFDownload : MultiItemDownload
    {
        public PDFDownload()
        {
            bForceRestore = true;
            eDownloadFileType = EDMDownloadFileType.DM_DOWNLOAD_FILE_TYPE_PDF;
        }
        public override void ValidateUserAccess(ContainerDetails containerDetails, String userGuid)
        {
            CheckEditAccess(containerDetails, userGuid);
            CheckRestoreAccess(containerDetails, userGuid);
        }
        public override StartPowerRstSearchReq fillPowerRestoreData(DownloadRequest downloadReq, SiteMode siteMode, String userGuid)
        {
            StartPowerRstSearchReq searchReq = base.fillPowerRestoreData(downloadReq, siteMode, userGuid);
            // Set after the base has filled every other field of the request.
            searchReq.ConvertToPDF = true;
            return searchReq;
        }
    }

    /// <summary>
    /// Gets the edit and restore checks through ZipDownload, then overrides type, options,
    /// credentials, filter and destination.
    /// </summary>
    class RestoreToCustomLocation : ZipDownload
    {
        public RestoreToCustomLocation()
        {
            bForceRestore = true;
            eDownloadFileType = EDMDownloadFileType.DM_DOWNLOAD_FILE_TYPE_CUSTOM_LOCATION;
            taskCreationRestoreType = 13;
        }

        public override StartPowerRstSearchReq fillPowerRestoreData(DownloadRequest downloadReq, SiteMode siteMode, String userGuid)
        {
            // The base path built from the cache folder and destPathPrefix is thrown away and
            // replaced below by the custom location.
            StartPowerRstSearchReq searchReq = base.fillPowerRestoreData(downloadReq, siteMode, userGuid);
            // Update the destination path with the complianceData received.
            string destinationPath = RestoreUtilities.EnsureAlternateRestoreLocation(downloadReq.complianceData.downLoadDesc, downloadReq.complianceData.destinationPath);
            searchReq.destPath = destinationPath;

            GlobalInitializer.getLogger().DebugLvl("RestoreToCustomLocation:fillPowerRestoreData", 2, "Destination path updated to: [{0}]", destinationPath);

            return searchReq;
        }

        protected internal override void SupportUNCCache(StartPowerRstSearchReq searchReq)
        {
            string methodName = "RestoreToCustomLocation:SupportUNCCache";
            var logger = GlobalInitializer.getLogger();
            var customPath = global::pelvevel.utils.AlternateRestoreLocationInfo.LocationInfo;
            // Credentials come from the alternate location settings rather than preferences; for a
            // local path the request keeps no network credentials.
            if (customPath.isUnc)
            {
                logger.DebugLvl(methodName, 2, "Credentials for UNC path set on start power restore request.");
                searchReq.netUserPswd = customPath.PasswordDecrypted;
                searchReq.netUserName = customPath.UserName;
            }
            else
            {
                logger.DebugLvl(methodName, 2, "Cache location for export to web server feature is set to local path.");
            }
            
        }

        /// <summary>
        /// Same strings as SingleItemDownload returns.
        /// </summary>
        public override string getExtendedOption( SiteMode siteMode)
        {
            if (siteMode == SiteMode.DM_ADMIN)
            {
                return "0000000000000000000000000000000000000010010000100000";
            }
            return "0000000000000000000000000000000000000010010000000000";
        }

        public override void FilterItems(ref GResultItems resultItems)
        {
            // Only file-system items are kept; an empty result throws 9535 instead of submitting
            // nothing.
            resultItems.resultItem.RemoveAll(item => !DM2WebLib.Utilities.isFileSystemTypeIDA(item.appType));
            if (resultItems.resultItem.Count == 0)
            {
                throw new DownloadException(9535u, "No items applicable for current operation");
            }
        }
    }

    /// <summary>
    /// Inherits the custom destination and credentials; only type, task type and filter differ.
    /// </summary>
    class SharepointExportToCustomLocation : RestoreToCustomLocation
    {
        public SharepointExportToCustomLocation()
        {
            bForceRestore = true;
            eDownloadFileType = EDMDownloadFileType.DM_DOWNLOAD_FILE_TYPE_SHAREPOINT_EXPORT;
            taskCreationRestoreType = 15;
        }

        public override void FilterItems(ref GResultItems resultItems)
        {
            // Keeps SharePoint items only, with the same empty-list error.
            resultItems.resultItem.RemoveAll(item => !DM2WebLib.Utilities.isSharePointTypeIDA(item.appType));
            if (resultItems.resultItem.Count == 0)
            {
                throw new DownloadException(9535u, "No items applicable for current operation");
            }
        }
    }

    class PSTDownload : MultiItemDownload
    {
        public PSTDownload()
        {
            bForceRestore = true;
            eDownloadFileType = EDMDownloadFileType.DM_DOWNLOAD_FILE_TYPE_PST;
            // Prepended to the cache destination by the base fillPowerRestoreData.
            destPathPrefix = "PST:";
        }

        public override void ValidateUserAccess(ContainerDetails containerDetails, String userGuid)
        {
            CheckEditAccess(containerDetails, userGuid);
            CheckRestoreAccess(containerDetails, userGuid);
        }

        public override void FilterItems(ref GResultItems resultItems)
        {
            // An item survives only if it is an email type and not a cloud type; for example, a
            // cloud email item is removed.
            resultItems.resultItem.RemoveAll(item => ( DM2WebLib.Utilities.isCloudTypeIDA(item.appType) || ! DM2WebLib.Utilities.isEmailTypeIDA(item.appType)));
            if (resultItems.resultItem.Count == 0)
            {
                throw new DownloadException(9511u, "no items applicable for PST");
            }
        }
        
        /// <summary>
        /// Only the DMDownload job id is stored; the result set bulk update done by
        /// MultiItemDownload is skipped.
        /// </summary>
        public override void UpdateDBAfterSubmit(String downloadId, string userGuid, int jobId, InsertPowerRstSearchPathReq prsItem)
        {
            // Don't update restoreJob id as LuceneService need to fetch the results from Lucene
            UpdateRestoreJobID(downloadId, userGuid, jobId);
        }
    }

    class PSTExportToCustomLocation : PSTDownload
    {
        /// <summary>
        /// Helper whose options and credentials are reused, since this class inherits from
        /// PSTDownload rather than RestoreToCustomLocation.
        /// </summary>
        private RestoreToCustomLocation customRestore = null;
        public PSTExportToCustomLocation()
        {
            eDownloadFileType = EDMDownloadFileType.DM_DOWNLOAD_FILE_TYPE_EXPORT_PST_TO_CUSTOM;
            taskCreationRestoreType = 14;
            customRestore = new RestoreToCustomLocation();
        }
        public override StartPowerRstSearchReq fillPowerRestoreData(DownloadRequest downloadReq, SiteMode siteMode, String userGuid)
        {
            // The base call already picks up the helper's options and credentials through the
            // overrides below; the path it builds is replaced here.
            StartPowerRstSearchReq searchReq = base.fillPowerRestoreData(downloadReq, siteMode, userGuid);
            // Update the destination path with the complianceData received.
            string destinationPath = RestoreUtilities.EnsureAlternateRestoreLocation(downloadReq.complianceData.downLoadDesc, downloadReq.complianceData.destinationPath);
            // For example, a custom location D:\out becomes PST:D:\out; the log line shows the
            // path without the prefix.
            searchReq.destPath = destPathPrefix+destinationPath;

            GlobalInitializer.getLogger().DebugLvl("PSTExportToCustomLocation:fillPowerRestoreData", 2, "Destination path changed to: [{0}]", destinationPath);

            return searchReq;
        }

        public override string getExtendedOption(SiteMode siteMode)
        {
            return customRestore.getExtendedOption(siteMode);
        }

        protected internal override void SupportUNCCache(StartPowerRstSearchReq searchReq)
        {
            customRestore.SupportUNCCache(searchReq);
        }
    }
    /// <summary>
    /// Counterpart of PSTDownload with prefix NSF: and a Lotus Notes filter, keeping the same
    /// access checks and DMDownload-only job id update.
    /// </summary>
    class NSFDownload : MultiItemDownload
    {
        public NSFDownload()
        {
            bForceRestore = true;
            eDownloadFileType = EDMDownloadFileType.DM_DOWNLOAD_FILE_TYPE_PST;
            destPathPrefix = "NSF:";
        }

        public override void ValidateUserAccess(ContainerDetails containerDetails, String userGuid)
        {
            CheckEditAccess(containerDetails, userGuid);
            CheckRestoreAccess(containerDetails, userGuid);
        }

        public override void FilterItems(ref GResultItems resultItems)
        {
            // Empty results throw 9512.
            resultItems.resultItem.RemoveAll(item => !DM2WebLib.Utilities.isLotusNotesTypeIDA(item.appType) );
            if (resultItems.resultItem.Count == 0)
            {
                throw new DownloadException(9512u, "no items applicable for NSF");
            }
        }

        public override void UpdateDBAfterSubmit(String downloadId, string userGuid, int jobId, InsertPowerRstSearchPathReq prsItem)
        {
            // Don't update restoreJob id as LuceneService need to fetch the results from Lucene
            UpdateRestoreJobID(downloadId, userGuid, jobId);
        }
    }
}
