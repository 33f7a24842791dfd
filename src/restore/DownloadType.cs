/*
 * Base class for the download and export variants of a restore. Subclasses change behaviour by
 * setting the protected fields in their constructors and by overriding the virtual hooks: access
 * checks, item filtering, and the database updates before and after the restore job is submitted.
 * fillPowerRestoreData builds the restore search request from the destination client id, the cache
 * folder, getExtendedOption and SupportUNCCache. Access failures surface as DownloadException,
 * while result set insert errors are only logged.
 */
using com.pelvevel.biz.legacy;
using CVGuiMsg;
using DM2ContentIndexingDataContract;
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.pelvevel.biz.restore
{
    public abstract class DownloadType
    {
        /// <summary>
        /// Subclasses use this as the start of a default download description.
        /// </summary>
        protected String descPrefix = "Download";
        /// <summary>
        /// Exposed through ForceRestore; the base leaves it false.
        /// </summary>
        protected bool bForceRestore = false;
        protected DM2WebDB.EDMDownloadFileType eDownloadFileType;
        /// <summary>
        /// When set, fillPowerRestoreData puts this text in front of the destination path.
        /// </summary>
        protected string destPathPrefix = string.Empty;
        /// <summary>
        /// Stays 0 unless a subclass assigns a value.
        /// </summary>
        protected int taskCreationRestoreType;

        public DownloadType()
        {
        }

        /// <summary>
        /// Passed through to the download entry that MultiItemDownload.UpdateDBBeforeSubmit
        /// creates.
        /// </summary>
        public Dictionary<int, string> DownloadOptions { get; set; }

        public int TaskCreationRestoreType
        {
            get { return taskCreationRestoreType; }
        }

        public DM2WebDB.EDMDownloadFileType DownloadFileType
        {
            get
            {
                return eDownloadFileType;
            }
        }

        public bool ForceRestore
        {
            get
            {
                return bForceRestore;
            }
        }

        public abstract string getExtendedOption(SiteMode mode);

        /// <summary>
        /// The default check only needs restore access on the result set container; several
        /// subclasses add the edit check on the download set.
        /// </summary>
        public virtual void ValidateUserAccess(ContainerDetails containerDetails, string userGuid)
        {
            CheckRestoreAccess(containerDetails, userGuid);
        }

        /// <summary>
        /// Checks the download container, while CheckRestoreAccess checks the result set container;
        /// failure throws code 4003.
        /// </summary>
        protected void CheckEditAccess(ContainerDetails containerDetails, string userGuid)
        {
            // Check if user has edit access to download Set
            global::com.pelvevel.biz.container.type.DownLoadSet setObj = new global::com.pelvevel.biz.container.type.DownLoadSet();
            if (!setObj.CheckForDownLoadAccess(userGuid, containerDetails.downloadContainer.containerId, DM2WebDB.dmContainer.Container_Access.DM_CONTAINER_ACCESS_EDIT))
            {
                throw new DownloadException(4003u, "User does not have Edit previllage on the download set");
            }
        }

        protected void CheckRestoreAccess(ContainerDetails containerDetails, string userGuid)
        {
            // Failure throws code 9500.
            if (!common.utils.CheckForContainerAccess(
                        userGuid,
                        containerDetails.resultSetContainer.containerId,
                        9501,
                        DM2WebDB.dmContainer.Container_Access.DM_CONTAINER_ACCESS_RESTORE,
                        containerDetails.resultSetContainer.containerOwnerType))
            {
                throw new DownloadException(9500u, "User doesn't have restore access." );
            }
        }

        /// <summary>
        /// Writes the selected items into the result set through ReviewSet; the base does not
        /// change downloadId.
        /// </summary>
        public virtual void UpdateDBBeforeSubmit(ref string downloadId, ResultItemData resultItems, string userGuid, ContainerDetails containerDetails)
        {
            string methodName = "DownloadType:UpdateDBBeforeSubmit";

            global::com.pelvevel.biz.container.type.ReviewSet reviewSet = new global::com.pelvevel.biz.container.type.ReviewSet();

            GlobalInitializer.getLogger().DebugLvl(methodName, 2, string.Format("Adding entries to DMResultSet with containerId {0}", containerDetails.resultSetContainer.containerId));
            DM2ContentIndexingDataContract.GenericResp response = reviewSet.InsertItemsToDB(resultItems.ResultItems, userGuid, containerDetails.resultSetContainer.containerGuid, false);

            // Errors are only logged, so the caller continues with a partly filled result set.
            if (response.errList != null && response.errList.Count > 0)
            {
                // We don't have break on any error, because we can't for now go
                // back and delete the data 
                GlobalInitializer.getLogger().DebugLvl(methodName, 1, "Failed to add entries to DmResultSet ");
            }
        }

        /// <summary>
        /// Records the job id against the result set items described by prsItem.
        /// </summary>
        protected void UpdateRestoreJobIDBulk(string userGuid, int jobId, InsertPowerRstSearchPathReq prsItem )
        {

            DM2WebDB.dmResultSet.BulkUpdateRestoreJobID(userGuid, jobId, prsItem);
        }
#region --------Task submission ---------
        public virtual void UpdateDBAfterSubmit(String downloadId, string userGuid,int jobId, InsertPowerRstSearchPathReq prsItem)
        {
            UpdateRestoreJobIDBulk(userGuid, jobId, prsItem);
        }

        /// <summary>
        /// Keeps every item by default; overriding types remove items in place from the list.
        /// </summary>
        public virtual void FilterItems(ref GResultItems resultItems)
        {
        }

        /// <summary>
        /// Every failure here, including a bad client id or a missing cache folder, is logged and
        /// passed on to the caller. The caller does not get a partly filled request.
        /// </summary>
        public virtual DM2WebDB.StartPowerRstSearchReq fillPowerRestoreData(DownloadRequest downloadReq, SiteMode siteMode, String userGuid)
        {
            // The request is only returned after every step below succeeds.
            DM2WebDB.StartPowerRstSearchReq searchReq = new DM2WebDB.StartPowerRstSearchReq();
            try
            {
                // The same client id becomes both source and destination of the search request.
                int destClientID = global::pelvevel.utils.WebUtilities.getDestinationClientID(false);
                if (destClientID <= 0)
                {
                    throw new Exception(string.Format("ERROR=============RESTORE CANNOT PROCEED. DESTINATION CLIENT ID:[{0}] ", destClientID));
                }

                //Populate searchRequest
                searchReq.appType = downloadReq.listOfItems.resultItem[0].appType;
                // getExtendedOption and SupportUNCCache are virtual, so a subclass's option string
                // and credentials land in the request here.
                searchReq.extendedOpts = this.getExtendedOption(siteMode);
                searchReq.srcClientId = (uint)destClientID;
                searchReq.destClientId = (uint)destClientID;
                // Incases where it is UNC path we need the username and password for search request
                SupportUNCCache (searchReq );

                // appType was taken from the first item only, and an empty item list throws there.
                // Any value other than 90 is then replaced with 33, so only 90 is kept.
                if (90 != searchReq.appType)
                {
                    searchReq.appType = 33;
                }

                //get the restore path from the registry
                string restorePath = DM2WebLib.dmConf.getRestoreFolderPath();
                if (restorePath == null || restorePath.Length == 0)
                {
                    throw new Exception("DM2Cache dir is null in the registry. Cannot continue restore");
                }

                //Check if userGuid contains invalid characters and take a decision on setting destPath accordingly
                if (userGuid != null)
                {
                    if (DM2WebLib.dmConf.containsInvalidCharacterForFolderCreation(userGuid))
                    {
                        string newGuid = Guid.NewGuid().ToString();
                        string desPath = restorePath + "\\CV_" + newGuid;

                        searchReq.destPath = desPath;
                        GlobalInitializer.getLogger().DebugLvl("DownloadType:fillPowerRestoreData", 1,"Replacing the destination path for User:[{0}] with {1} as it contains invalid characters", userGuid, newGuid);
                    }
                    else
                    {
                        string desPath = restorePath + "\\" + userGuid;

                        searchReq.destPath = desPath;
                    }
                }
                else
                {
                    searchReq.destPath = restorePath;
                }

                if (!string.IsNullOrEmpty(destPathPrefix))
                {
                    searchReq.destPath = destPathPrefix + searchReq.destPath;
                }

                GlobalInitializer.getLogger().DebugLvl("DownloadType:fillPowerRestoreData", 5, "The destination path set to:[{0}]", searchReq.destPath);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("DownloadType:fillPowerRestoreData", e);
                // Rethrows with the original stack after logging.
                throw;
            }
            return searchReq;
        }

        /// <summary>
        /// Virtual so custom-location types can supply their own credentials; protected internal
        /// lets PSTExportToCustomLocation call it on its helper instance.
        /// </summary>
        protected internal virtual void SupportUNCCache ( DM2WebDB.StartPowerRstSearchReq searchReq)
        {
            string methodName = "DownloadTypes:SupportUNCCache";
            string userName, password;
            // Assume that the destination path is not an UNC path
            // so just get the values from preferences.
            if (RestoreUtilities.GetRemoteFolderAccessInfo(out userName, out password))
            {
                searchReq.netUserName = userName;
                searchReq.netUserPswd = password;
            }
            else
            {
                // those cache might not be an UNC path
                // Just return without doing anything
                GlobalInitializer.getLogger().DebugLvl(methodName, 2, "Network username and password are not available.");
            }
        }
#endregion
    }
}
