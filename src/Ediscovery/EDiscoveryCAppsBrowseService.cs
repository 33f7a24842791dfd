/*
 * Browses cloud-app clients for eDiscovery at two levels. With no backup set id in the request it
 * lists the client's backup sets; with one, it browses that set's content through subclass hooks
 * and the DoBrowse event. BrowseLocalDetail picks the level and leaves its outcome in the shared
 * fields bkSetBrowse and err. BrowseLocal turns a stored failure into an exception. BrowseALL
 * merges the stored error with the backup browse error. UNC browse is refused.
 */
using CVManagedLoggerStandard;
using com.pelvevel.biz.downloadCenter;
using AppMsg;
using DM2ContentIndexingMsg;
using DM2WebDB.sea;
using DM2WebLib;
using System;
using System.Collections.Generic;
using databrowseDataContract;
using System.Linq;

namespace com.pelvevel.biz.Ediscovery
{
    internal abstract class EDiscoveryCAppsBrowseService : EDiscoveryBaseBrowseService
    {
        /// <summary>
        /// Application id passed to the client association lookup before the client's backup sets
        /// are listed.
        /// </summary>
        protected int applicationId;
        /// <summary>
        /// Error from the latest BrowseLocalDetail run; each level resets it to no-error before
        /// working and fills in 15109 or 15110 when it catches a failure.
        /// </summary>
        protected Error err;
        /// <summary>
        /// Result handed to the caller. Listing backup sets replaces it, but only after a non-empty
        /// list was parsed, so on earlier failures it keeps whatever was there before, possibly
        /// null.
        /// </summary>
        protected EDiscoveryBrowseFSClientDetail bkSetBrowse;

        /// <summary>
        /// Its answer is handed to BuildBrowseRequest whenever a backup set id is present in the
        /// request.
        /// </summary>
        protected abstract bool IsSubContentBrowse();
        protected abstract BrowseRequest BuildBrowseRequest(bool isSubContentBrowse);
        /// <summary>
        /// A false result skips BuildBrowseResp; the first message of the first response then
        /// decides whether the browse counts as failed.
        /// </summary>
        protected abstract bool CheckValidResponse(BrowseResponseList responseList);
        /// <summary>
        /// The content branch sets bkSetBrowse nowhere else, so whatever this leaves there is what
        /// BrowseLocal and VerifyLocalBrowseResp return.
        /// </summary>
        protected abstract void BuildBrowseResp(BrowseResponseList responseList);

        /// <summary>
        /// Raised by OnDoBrowseEvent; a handler must put the browse result into the event args,
        /// since that is the only way content reaches this class.
        /// </summary>
        public event DoBrowseEventHandler DoBrowse;

        public EDiscoveryCAppsBrowseService(CvEntitiesMsg.UserEntity currentLoggedInUser, int localeId)
            : base(currentLoggedInUser, localeId)
        {
        }

        protected override EDiscoveryBrowseResp BrowseALL()
        {
            var resp = new EDiscoveryBrowseResp { itemDetail = new EDiscoveryBrowseDetaiInfo() };
            // A client id of zero or below is rejected with code 1001 before any browsing starts.
            if (browseReq.browseItem.clientID <= 0)
            {
                throw new EDiscoveryCreationException(1001, string.Format("Invalid clientId received: [{0}]", browseReq.browseItem.clientID));
            }

            // After ProcessParallelBrowse returns, the local result is read under lockLocalBrowse,
            // the same lock BrowseLocalDetail holds while it writes bkSetBrowse and err.
            ProcessParallelBrowse(resp);
            lock (lockLocalBrowse)
            {
                VerifyLocalBrowseResp(resp);
            }

            // The local error wins when non-zero, otherwise the backup error is used. Example: err
            // 15109 with backup 0 gives 15109; err 0 with backup 7 gives 7.
            var errorCode = (err != null && err.errorCode != 0) ? err.errorCode : (browseBackup.Item2.errorCode != 0 ? browseBackup.Item2.errorCode : 0);
            // When either side failed, the message joins both parts with a comma, so one part may
            // be blank.
            resp.error = new Error { errorCode = errorCode, errLogMessage = errorCode != 0 ? (err?.errLogMessage + ", " + browseBackup.Item2.errLogMessage) : string.Empty };

            return resp;
        }

        protected override EDiscoveryBrowseResp BrowseUNC()
        {
            // Cloud-app clients have no share to browse, so this always throws.
            throw new NotSupportedException("UNC browse is not supported for cloud apps");
        }

        protected override EDiscoveryBrowseResp BrowseLocal()
        {
            if (browseReq.browseItem.clientID <= 0)
            {
                throw new EDiscoveryCreationException(1001, string.Format("Invalid clientId received: [{0}]", browseReq.browseItem.clientID));
            }

            BrowseLocalDetail();
            // BrowseLocalDetail records failures in err instead of throwing; this turns a recorded
            // failure into an exception with the same code and message.
            if (err != null && err.errorCode != 0)
            {
                throw new EDiscoveryCreationException(err.errorCode, err.errLogMessage);
            }

            return new EDiscoveryBrowseResp { itemDetail = new EDiscoveryBrowseDetaiInfo { appsSet = bkSetBrowse } };
        }

        //[1] get all backupset if no backupsetId provided
        //[2] get all object/sharepoint backupset, remove all auto generated backupset (mots=28)
        //[5] invoke function for next run, if no provided backupsetId, only browse subclient
        //[6] invoke function for next run, if provided backupsetId, browse content
        protected override void BrowseLocalDetail()
        {
            // Held for the whole run so readers holding lockLocalBrowse, as BrowseALL does, see
            // bkSetBrowse and err from a finished run.
            lock (lockLocalBrowse)
            {
                if (!IsSubLevelBrowse())
                {
                    //[2, 3, 4] get all backupset and remove auto generated backupset (mots=28)
                    GetAllBackupSets();
                }
                else
                {
                    //[6] run func for next level, browse content of backupset
                    this.BrowseBackupSetContent(IsSubContentBrowse());
                }
            }
        }

        //[2] get all backupset and remove auto generated backupset (mots=28)
        protected virtual void GetAllBackupSets()
        {
            string thisMethodName = "EDiscoveryCAppsBrowseService:GetAllBackupSets";
            // Reset first so a failure from an earlier run does not leak into this one.
            err = new Error { errorCode = (int)eDiscoverCreationErrorCode.E_EDISCOVERY_NO_ERROR };
            try
            {
                var association = dbEdiscovery.GetAssociationEntity(CvEntitiesMsg.EntityType.Client, browseReq.browseItem.clientID, string.Empty, applicationId, "", 0, "", 0, "", 0, "", 0, "");
                var respXml = new dbEdiscovery().GetAllBackupsets(association, CurrentLoggedInUser.userId, LocaleId, -1, 1);
                logger.DebugLvl(thisMethodName, 10, string.Format("Response to get backupset for client: [{0}], ", browseReq.browseItem.clientID) +
                    string.Format("application: [{0}]: [{1}]", applicationId, respXml));
                // Each empty-result case throws so the catch below records it, leaving bkSetBrowse
                // as it was.
                if (string.IsNullOrEmpty(respXml))
                {
                    throw new Exception("No backup set found");
                }
                GetBackupsetPropertiesResponse respObj = new GetBackupsetPropertiesResponse();
                XMLHelper.ReadXml(respXml, respObj);
                if (respObj == null)
                {
                    throw new Exception("No backup set found");
                }
                if (respObj.backupsetProperties == null || respObj.backupsetProperties.Count == 0)
                {
                    // The first reported error string, if any, is appended to the message.
                    throw new Exception("No backup set found [" + (respObj?.errors?.Count > 0 ? respObj.errors[0].errorString : string.Empty) + "]");
                }

                //[2.3] only show SHAREPOINT_BACKUPSET_EXCHANGEMESSAGES + GAllApps_AutoGenerated backupset if Org level backupset is to be browsed
                bkSetBrowse = new EDiscoveryBrowseFSClientDetail { backupSets = new List<EDiscoveryBrowseBackupSetDetail>() };
                // [2.2] remove auto generated backupset
                // clientId is required, even for BackupSetCopy and Exchange-based backupset
                string autoGeneratedPrefix = "GApps_AutoGenerated_" + $"{browseReq.browseItem.clientID}_" + "28";
                bool enableFilterBS = EnableFilterBackupSet();
                respObj.backupsetProperties.Where(b => dmConf.ShowAllSharepointBackupsets()
                                                  || (b.sharepointBackupSet != null && b.sharepointBackupSet.sharepointBackupSetType
                                                      == SharepointBackupSetType.SHAREPOINT_BACKUPSET_EXCHANGEMESSAGES)).ToList()
                                               ?.ForEach(bk =>
                {
                    // Example: client 12 with instance 3 gives the prefix
                    // GApps_AutoGenerated_12_28_3_; names starting with
                    // GApps_AutoGenerated_12_28_0_ are matched as well.
                    string prefix = string.Format("{0}_{1}_", autoGeneratedPrefix, bk.backupSetEntity.instanceId);
                    if (!(enableFilterBS && (bk.backupSetEntity.backupsetName.StartsWith(prefix) ||
                                             bk.backupSetEntity.backupsetName.StartsWith(autoGeneratedPrefix + "_0_"))))
                    {
                        bkSetBrowse.backupSets.Add(new EDiscoveryBrowseBackupSetDetail { backupsetId = bk.backupSetEntity.backupsetId, backupsetName = bk.backupSetEntity.backupsetName, instanceId = bk.backupSetEntity.instanceId });
                    }
                });
            }
            catch (Exception e)
            {
                logger.logException(thisMethodName, e);
                // Failures are stored, not rethrown; BrowseLocal and BrowseALL decide how to
                // surface them.
                err.errorCode = 15109;
                err.errLogMessage = "Unable to get all backupsets. Error: [" + e.Message + "]";
            }
        }

        //[5] check if only provide clientId, if yes, get all backupsets
        protected virtual bool IsSubLevelBrowse()
        {
            // A missing apps part makes the comparison false, so the request is treated as a
            // client-level listing.
            bool hasNextLevel = browseReq.browseItem.apps?.backupSetId > 0;
            logger.DebugLvl("EBrowseService:IsSubLevelBrowse", 10, "Doing sublevel browse: [" + hasNextLevel.ToString() + "]", new object[0]);
            return hasNextLevel;
        }

        //[6] browse backupset content, with browse path
        protected virtual void BrowseBackupSetContent(bool isSubContentBrowse)
        {
            string thisMethodName = "EDiscoveryCAppsBrowseService:Browse1stBkSetContent";
            err = new Error { errorCode = (int)eDiscoverCreationErrorCode.E_EDISCOVERY_NO_ERROR };
            try
            {
                BrowseRequest browseRequest = BuildBrowseRequest(isSubContentBrowse);
                BrowseResponseList browseResponse = OnDoBrowseEvent(browseRequest); // diagnose logs are logged inside, if failed will return NULL
                if (!CheckValidResponse(browseResponse))
                {
                    // Takes the first message of the first response when present; otherwise the
                    // message stays empty.
                    string errorMessage = browseResponse?.browseResponses?.Count > 0 && browseResponse.browseResponses[0].messages?.Count > 0 ? browseResponse.browseResponses[0].messages[0].errorMessage : string.Empty;
                    logger.DebugLvl(thisMethodName, 10, string.Format("No content found for this backupSet: [{0}], ", browseReq.browseItem.apps.backupSetId) +
                        string.Format("clientId: [{0}]. Error: {1}", browseReq.browseItem.clientID, errorMessage));
                    // An invalid response without a message is not treated as an error: err stays
                    // at no-error and bkSetBrowse is left unchanged.
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        throw new Exception(errorMessage);
                    }
                }
                else
                {
                    BuildBrowseResp(browseResponse);
                }
            }
            catch (Exception e)
            {
                logger.logException(thisMethodName, e);
                // Exceptions thrown here, by the hooks or by event handlers, all end up as code
                // 15110.
                err.errorCode = 15110;
                err.errLogMessage = "Unable to browse content. Error: [" + e.Message + "]";
            }
        }

        protected BrowseResponseList OnDoBrowseEvent(BrowseRequest browseRequest)
        {
            // The args start with only the request; handlers fill in BrowseResponse, and with no
            // subscriber the args' own value is returned.
            BrowseCloudAppsEventArgs BrowseEvent = new BrowseCloudAppsEventArgs(browseRequest, false);
            this.DoBrowse?.Invoke((object)this, BrowseEvent);
            return BrowseEvent.BrowseResponse;
        }

        protected virtual bool EnableFilterBackupSet()
        {
            return true;
        }

        protected virtual void VerifyLocalBrowseResp(EDiscoveryBrowseResp resp)
        {
            // A null bkSetBrowse, for example when the listing failed before building one, fails
            // the whole browse with code 1013.
            if (bkSetBrowse == null)
            {
                throw new EDiscoveryCreationException(1013, "Unable to browse apps content");
            }

            resp.itemDetail.appsSet = bkSetBrowse;
        }
    }
}
