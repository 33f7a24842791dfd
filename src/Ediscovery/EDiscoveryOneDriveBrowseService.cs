/*
 * Browse service for cloud-app clients that lists a client's backup sets with their subclients.
 * Each subclient carries the mailbox accounts found in its content. GetAllBackupSets asks
 * dbEdiscovery for the client's subclient properties as XML, parses them and groups the valid
 * subclients by backup set id. It then fills the inherited bkSetBrowse. Any failure is logged and
 * stored in the inherited err with code 15109 rather than thrown. The UNC, content-request and
 * response-building overrides all throw NotSupportedException, so listing backup sets is the only
 * browse this class serves.
 */
using com.pelvevel.biz.sea.DCubeDataContract;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using DM2WebDB.sea;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace com.pelvevel.biz.Ediscovery
{
    internal class EDiscoveryOneDriveBrowseService : EDiscoveryCAppsBrowseService
    {
        #region CONSTRUCTOR/DESTRUCTOR
        /// <summary>
        /// Both fields are inherited; the type list holds only the cloud apps application type.
        /// </summary>
        public EDiscoveryOneDriveBrowseService(UserEntity currentLoggedInUser, int localeId) : base(currentLoggedInUser, localeId)
        {
            applicationId = DM2WebLib.APPTYPECONSTANTS.CV_APPTYPE_CLOUD_APPS;
            applicationTypeIds = new List<int>() { applicationId };
        }
        #endregion

        protected override bool IsSubContentBrowse()
        {
            return false;
        }

        #region BrowseAllClient
        protected override void GetAllBackupSets()
        {
            string methodName = "EDiscoveryOneDriveBrowseService:GetAllBackupSets";
            // Reset at the start so an error from an earlier call does not survive a successful
            // one.
            err = new Error()
            {
                errorCode = 0
            };

            try
            {
                // Associates the request with the client as a CLIENT_ONEDRIVE entity. FS content
                // level is requested because GetUserMailBox reads each subclient's content list.
                // VM pseudo subclients are excluded.
                AppMsg.GetSubClientPropertiesRequest getallclientReq = new AppMsg.GetSubClientPropertiesRequest()
                {
                    association = dbEdiscovery.GetAssociationEntity(EntityType.CLIENT_ONEDRIVE, browseReq.browseItem.clientID, string.Empty, applicationId),
                    filterOptions = new AppMsg.ListOptions()
                    {
                        propertyLevel = AppMsg.ListPropertyLevels.LIST_SUBCLIENT_FS_CONTENT
                    },
                    extendedFilter = new AppMsg.ExtendedSubClientFilter()
                    {
                        includeVMPseudoSubclients = false
                    }
                };

                string getallclientRespStr = new dbEdiscovery().GetAllSubclientsForClient(getallclientReq, CurrentLoggedInUser.userId, LocaleId, (int)CVCommonPluginClientV1.PluginType.PLUGIN_CTSO);
                logger.DebugLvl(methodName, ComponentId.MAIN_COMPONENT_ID, $"Response to get all onedrive subclient for client: [{browseReq.browseItem.clientID}], " +
                    $"application: [{applicationId}]: [{getallclientRespStr}]");
                // An empty reply throws into the catch below and ends as error 15109.
                if (string.IsNullOrEmpty(getallclientRespStr))
                {
                    throw new Exception("No onedrive subclient found");
                }

                AppMsg.GetSubClientPropertiesResponse getSubclientRespDetail = new AppMsg.GetSubClientPropertiesResponse();
                DM2WebLib.XMLHelper.ReadXml(getallclientRespStr, getSubclientRespDetail);
                if (getSubclientRespDetail == null)
                {
                    throw new Exception("No onedrive subclient found");
                }

                // Requires at least one entry, with a non-null entity on the first. When the
                // response carries errors, the first error string is added to the message.
                if (getSubclientRespDetail.subClientProperties == null || getSubclientRespDetail.subClientProperties.Count == 0 || getSubclientRespDetail.subClientProperties[0].subClientEntity == null)
                {
                    throw new Exception("No onedrive subclient found [" + (getSubclientRespDetail?.errors?.Count > 0 ? getSubclientRespDetail.errors[0].errorString : string.Empty) + "]");
                }

                // Keeps only subclients whose id is positive; a null entity drops out because the
                // lifted comparison is false. For example, (id 5, set 2), (id 6, set 2) and (id 0,
                // set 3) give {2: [5, 6]}, and set 3 disappears. ToDictionary never returns null,
                // so the check below only catches the case where every id was filtered out.
                Dictionary<int, List<AppMsg.SubClientInfo>> backupsetSubclients = getSubclientRespDetail.subClientProperties
                    .Where(t => t.subClientEntity?.subclientId > 0)
                    .GroupBy(c => c.subClientEntity.backupsetId)
                    .ToDictionary(d => d.Key, d => d.ToList());
                if (backupsetSubclients == null || backupsetSubclients.Count == 0)
                {
                    throw new Exception("Failed to parse getting onedrive subclient response");
                }

                // Replaced only after parsing succeeds; an earlier failure leaves the previous
                // bkSetBrowse in place.
                bkSetBrowse = new EDiscoveryBrowseFSClientDetail()
                {
                    backupSets = new List<EDiscoveryBrowseBackupSetDetail>()
                }; 

                foreach (var kp in backupsetSubclients)
                {
                    List<EDiscoveryBrowseSubClientDetail> subclients = new List<EDiscoveryBrowseSubClientDetail>();
                    kp.Value.ForEach(c =>
                    {
                        subclients.Add(new EDiscoveryBrowseSubClientDetail()
                        {
                            subclientId = c.subClientEntity.subclientId,
                            subclientName = c.subClientEntity.subclientName,
                            userMailBoxInfo = GetUserMailBox(c.content)
                        });
                    });
                    // The backup set's name and instance id come from the first subclient in its
                    // group.
                    bkSetBrowse.backupSets.Add(new EDiscoveryBrowseBackupSetDetail()
                    {
                        backupsetId = kp.Key,
                        backupsetName = kp.Value[0].subClientEntity.backupsetName,
                        instanceId = kp.Value[0].subClientEntity.instanceId,
                        subClients = subclients
                    });
                }
            } 
            catch (Exception ex)
            {
                logger.logException(methodName, ex);
                // Every failure, including an EDiscoveryCreationException with its own code,
                // becomes 15109 with the original message wrapped.
                err.errorCode = 15109;
                err.errLogMessage = $"Unable to get all one drive client. Error: [{ex.Message}]";
            }
        }

        /// <summary>
        /// Maps cloud connector include-account content to mailboxes: contentName becomes the SMTP
        /// address and contentValue the display name. A null list is allowed, and entries without a
        /// contentName are skipped.
        /// </summary>
        internal static List<EUserMailbox> GetUserMailBox(List<AppMsg.SubClientContents> list)
        {
            List<EUserMailbox> ret = new List<EUserMailbox>();
            list?.ForEach(v =>
            {
                if (!string.IsNullOrEmpty(v.cloudconnectorContent?.includeAccounts?.contentName))
                {
                    ret.Add(new EUserMailbox()
                    {
                        smtpAdrress = v.cloudconnectorContent.includeAccounts.contentName,
                        displayName = v.cloudconnectorContent.includeAccounts.contentValue
                    });                   
                }               
            });

            // An empty result is returned as null, not as an empty list.
            return ret?.Count > 0 ? ret : null;
        }
        #endregion

        protected override EDiscoveryBrowseResp BrowseUNC() => throw new NotSupportedException("UNC browse is not supported for OneDrive");

        // Browsing stops at subclients, so backup set content is never browsed.
        protected override databrowseDataContract.BrowseRequest BuildBrowseRequest(bool isSubContentBrowse) => throw new NotSupportedException("Content browse is not supported for OneDrive");

        /// <summary>
        /// Response checking and building belong to the content browse that BuildBrowseRequest
        /// already refuses.
        /// </summary>
        protected override bool CheckValidResponse(databrowseDataContract.BrowseResponseList responseList) => throw new NotSupportedException();

        protected override void BuildBrowseResp(databrowseDataContract.BrowseResponseList responseList) => throw new NotSupportedException();
    }
}
