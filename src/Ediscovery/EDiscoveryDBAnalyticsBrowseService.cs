/*
 * Lists a client's database instances as backup sets for the database analytics report, and turns
 * off the content browse steps. The constructor limits applicationTypeIds to three database
 * application types, which both the backed-up browse and GetAllBackupSets use. Each application
 * type is queried separately, and a failure is logged per type without stopping the rest.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Collections.Concurrent;
using System.ServiceModel.Channels;

using DM2WebLib;
using Utils = DM2WebLib.Utils;
using DM2WebLib.HttpService;
using DM2WebDB;
using DM2WebDB.sea;
using AppMsg;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using databrowseDataContract;

namespace com.pelvevel.biz.Ediscovery
{
    internal class EDiscoveryDBAnalyticsBrowseService: EDiscoveryCAppsBrowseService
    {
        public EDiscoveryDBAnalyticsBrowseService(UserEntity currentLoggedInUser, int localeId)
            : base(currentLoggedInUser, localeId)
        {
            // DB Applications are: SQL Server(104), Sybase(81), DB2(22)
            applicationTypeIds = new List<int>() { 104, 81, 22 };
        }

        #region DERIVE METHODS: File-System BackupSet BROWSE.
        protected override void GetAllBackupSets()
        {
            string METHOD_NAME = "EDiscoveryDBAnalyticsBrowseService:GetAllBackupSets";

            // err and bkSetBrowse are reset on each call. err stays at code 0 here even when every
            // application type fails, because failures are only logged.
            err = new Error() { errorCode = 0 };
            bkSetBrowse = new EDiscoveryBrowseFSClientDetail() { backupSets = new List<EDiscoveryBrowseBackupSetDetail>() };
            foreach (int appId in applicationTypeIds)
            {
                try
                {
                    // Makes one instance lookup per application type for the request's client,
                    // using the current user and locale.
                    var input = dbEdiscovery.GetAssociationEntity(EntityType.CLIENT, browseReq.browseItem.clientID, String.Empty, appId);
                    var responseStr = new dbEdiscovery().GetAllInstances(input, CurrentLoggedInUser.userId, LocaleId, 1);

                    logger.DebugLvl(METHOD_NAME, Utils.LogUtil.DM2LogLevel.DEBUG, "Response to get backupset for client: " +
                        string.Format("[{0}], ", browseReq.browseItem.clientID) + 
                        string.Format("application: [{0}]: [{1}]", appId, responseStr));

                    // An empty reply, or one with no instanceProperties, is raised as an exception
                    // so the catch below logs it. The first error string, if any, goes into the
                    // message.
                    if (string.IsNullOrEmpty(responseStr))
                    {
                        throw new Exception("No backup set found");
                    }

                    GetInstancePropertiesResponse response = new GetInstancePropertiesResponse();
                    XMLHelper.ReadXml(responseStr, response);
                    if (response == null)
                    {
                        throw new Exception("No backup set found");
                    }
                    if (response.instanceProperties == null || response.instanceProperties.Count == 0)
                    {
                        throw new Exception("No backup set found [" + (response?.errors?.Count > 0 ? response.errors[0].errorString : string.Empty) + "]");
                    }

                    // Each instance becomes one backup set entry holding its instance id and name.
                    // Entries from all application types accumulate in one list, so two SQL Server
                    // instances and one DB2 instance give three entries.
                    response.instanceProperties.ForEach(bk =>
                        bkSetBrowse.backupSets.Add(new EDiscoveryBrowseBackupSetDetail() { instanceId = bk.instance.instanceId, backupsetName = bk.instance.instanceName }));
                }
                catch (Exception ex)
                {
                    // Catching inside the loop lets the remaining application types still be
                    // queried.
                    logger.logException(METHOD_NAME, ex);
                }
            }
        }
        #endregion

        #region DERIVE METHODS: File-System BROWSE Contents.
        protected override bool CheckValidResponse(BrowseResponseList responseList)
        {
            //DB Analytics Report(Insights) used this API, always return true here.
            return true;
        }

        protected override bool IsSubContentBrowse()
        {
            //DB Analytics Report(Insights) used this API, always return false here.
            return false;
        }
        #endregion

        /// <summary>
        /// When this is reached through the base Browse, the NotSupportedException is not an
        /// EDiscoveryCreationException, so the response gets error 1003 with this message.
        /// </summary>
        protected override EDiscoveryBrowseResp BrowseUNC() => throw new NotSupportedException("UNC browse is not supported for database analytics");

        // Instances are listed as backup sets; their content is not browsed.
        protected override BrowseRequest BuildBrowseRequest(bool isSubContentBrowse) => throw new NotSupportedException("Content browse is not supported for database analytics");

        protected override void BuildBrowseResp(BrowseResponseList responseList) => throw new NotSupportedException();
    }
}
