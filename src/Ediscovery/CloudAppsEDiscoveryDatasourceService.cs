/*
 * After a cloud-app datasource has been created, reads the instance, backup set and content list
 * from the request properties. It builds a subclient-creation request from them, sends it out
 * through OnCreateSubclientEvent, and stores the returned subclient id on the datasource as the
 * "subclientid" external property. If any later step throws, the subclient it created is deleted
 * and the exception is rethrown. GetAllCAppConfigInfo must run before
 * GetPropListUpdatePostProcess, because it is what sets subClientId. Subclasses supply the content
 * parsing that fills cAppContentList and the cleanup of the encoded request XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.pelvevel.biz.common;
using TMMsg = TMMsgMsg;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.Ediscovery
{
    abstract class CloudAppsEdiscoveryDatasourceService : EDiscoveryDatasourceService
    {
        /// <summary>
        /// Not assigned in this class; whatever value it holds is copied unchanged into the
        /// subclient entity.
        /// </summary>
        protected int applicationId;
        protected int instanceId;
        protected int backupSetId;
        /// <summary>
        /// Filled by the subclass's GetSubClientContent, which CreateSubClientRequest calls just
        /// before reading this field into the request.
        /// </summary>
        protected List<AppMsg.SubClientContents> cAppContentList;
        protected int subClientId;
        protected string contentList;
        /// <summary>
        /// Set only once a positive subclient id has come back, so the rollback in PostProcess
        /// never targets a subclient that was not created.
        /// </summary>
        protected bool isSubClientCreated;

        /// <summary>
        /// Raised only through OnDoBrowseEvent.
        /// </summary>
        public event DoBrowseEventHandler DoBrowse;

        /// <summary>
        /// Must populate cAppContentList from the raw content string taken from the
        /// "CAppContentList" request property.
        /// </summary>
        protected abstract void GetSubClientContent(string content);
        /// <summary>
        /// Applied to the encoded request XML before it is logged and sent.
        /// </summary>
        protected abstract string RemoveEscapeCharacters(string xmlReq);

        public CloudAppsEdiscoveryDatasourceService(DM2ContentIndexingMsg.EDiscoveryAddDatasourceReq req, CvEntitiesMsg.UserEntity currentUser, int localeId, int index) : base(req, currentUser, localeId, index)
        {
        }

        protected override void PostProcess()
        {
            try
            {
                // Creates the subclient first, so that subClientId is known when the property list
                // is built on the next line.
                GetAllCAppConfigInfo();

                var err = dsHandler.UpdateDSExternalProperty(currentLoggedInUser.userId, createdDatasource.datasourceId, GetPropListUpdatePostProcess());
                // Any non-zero error code aborts, and the catch below removes the subclient that
                // was just created.
                if (err?.errorCode != 0)
                {
                    throw new EDiscoveryCreationException(err.errorCode, err.errLogMessage);
                }

                // The base post-processing runs only after the subclient id has been stored on the
                // datasource.
                base.PostProcess();
            }
            catch (Exception ex)
            {
                //Something failed. Delete the sub client just created if any.
                if (isSubClientCreated && subClientId > 0)
                {
                    // DeleteSubClient logs its own failures and returns false, so the original
                    // exception is still the one rethrown.
                    this.DeleteSubClient(subClientId);
                }
                logger.logException("CloudAppsEdiscoveryDatasourceService:PostProcess", ex);
                throw ex;
            }
        }

        /// <summary>
        /// The value is "0" when no subclient was created, because only the Backup crawl type
        /// assigns subClientId.
        /// </summary>
        protected virtual List<DM2ContentIndexingMsg.SEProperty> GetPropListUpdatePostProcess()
        {
            return new List<DM2ContentIndexingMsg.SEProperty>()
            {
                new DM2ContentIndexingMsg.SEProperty()
                {
                    propertyName = "subclientid",
                    propertyNameSEA = "subclientid",
                    propertyValue = subClientId.ToString()
                }
            };
        }

        protected virtual void GetAllCAppConfigInfo()
        {
            string methodName = "CloudAppsEdiscoveryDatasourceService:GetAllCAppConfigInfo";

            // Builds a dictionary keyed by property name, so a request that repeats one of these
            // names makes ToDictionary throw.
            var inputDic = RequestedDatasource.properties.Where(x => x.propertyName == "CAppInstanceId" || x.propertyName == "CAppBackupSetId" || x.propertyName == "CAppContentList"
           && !string.IsNullOrEmpty(x.propertyValue))
                .ToDictionary(g => g.propertyName, g => g.propertyValue);

            if (inputDic == null || inputDic.Count == 0)
            {
                throw new EDiscoveryCreationException(15102, "No configuration information provided");
            }

            // Only the Backup crawl type goes on to create a subclient; other crawl types stop
            // after the presence check above.
            if (this.crawlType == DM2ContentIndexingMsg.DCubeCrawlType.Backup)
            {
                if (this.DatasourceEntityId <= 0 || 
                    !inputDic.ContainsKey("CAppInstanceId") ||
                    !inputDic.ContainsKey("CAppBackupSetId") ||
                    !inputDic.ContainsKey("CAppContentList") )
                {
                    throw new EDiscoveryCreationException(15102, string.Format("No configuration information provided, client Id: [{0}]", this.DatasourceEntityId));
                }

                int intValue = 0;
                // A non-numeric, zero or negative value becomes 0 (for example "abc" or "-5" both
                // give 0), and the check below then rejects it.
                this.instanceId = Int32.TryParse(inputDic["CAppInstanceId"], out intValue) && intValue > 0 ? intValue : 0;
                this.backupSetId = Int32.TryParse(inputDic["CAppBackupSetId"], out intValue) && intValue > 0 ? intValue : 0;
                this.contentList = inputDic["CAppContentList"];

                if (instanceId == 0 || backupSetId == 0)
                {
                    throw new EDiscoveryCreationException(15102, "Invalid configuration information provided: " +
                        string.Format("ClientId: [{0}], InstanceId: [{1}], BackupSetId: [{2}]", this.DatasourceEntityId, this.instanceId, this.backupSetId));
                }

                logger.DebugLvl(methodName, 10, string.Format("ClientId: [{0}], InstanceId: [{1}], BackupSetId: [{2}]", this.DatasourceEntityId, this.instanceId, this.backupSetId));

                //Update backupset and create subclient
                UpdateBackupSet();
                // The subclass's UpdateBackupSet override has already run at this point, before
                // the request is built.
                var subClientReq = CreateSubClientRequest(contentList);
                var subClientReqXml = RemoveEscapeCharacters(DM2WebLib.XMLHelper.encode(subClientReq));

                logger.DebugLvl(methodName, 10, "SubClient request: [" + subClientReqXml + "]");

                // The event handler performs the creation and returns the XML response, which is
                // parsed below.
                var result = OnCreateSubclientEvent(subClientReqXml);
                logger.DebugLvl(methodName, 10, "SubClient response: [" + result + "]");

                AppMsg.CreateSubClientResponse subClientResp = new AppMsg.CreateSubClientResponse();
                DM2WebLib.XMLHelper.ReadXml(result, subClientResp);

                // A missing response, entity or id at any level yields 0, which is treated as
                // failure.
                this.subClientId = subClientResp?.response?.entity?.subclientId ?? 0;
                if (this.subClientId <= 0)
                {
                    throw new EDiscoveryCreationException(15107, subClientResp?.response != null && !string.IsNullOrEmpty(subClientResp.response.errorString) ?
                        subClientResp.response.errorString : "Failed to create subclient");
                }
                isSubClientCreated = true;

                // The list may already hold ids, so the new subclient id is appended to it rather
                // than replacing it.
                this.associatedSubClientIdList = this.associatedSubClientIdList ?? new List<int>();
                this.associatedSubClientIdList.Add(this.subClientId);
            }
        }

        protected override void LaunchLiveCrawl()
        {
            string methodName = "EDiscoveryDatasourceService:LauchContentIndexingJob";
            // The crawl job is launched for every subclient in associatedSubClientIdList,
            // including the one created in GetAllCAppConfigInfo.
            var csResp = new global::com.pelvevel.biz.sea.CloudAppDatasourceCrawlJobManager(currentLoggedInUser.userId, createdDatasource.datasourceId, LocaleId, associatedSubClientIdList).LauchJob();
            logger.DebugLvl(methodName, 5, "Live Crawl Job Submit JobId: [" + (csResp?.jobIds?.Count > 0 ? csResp.jobIds[0] : string.Empty) + "]");
        }

        protected virtual AppMsg.CreateSubClientRequest CreateSubClientRequest(string content)
        {
            GetSubClientContent(content);
            AppMsg.CreateSubClientRequest subClientReq = new AppMsg.CreateSubClientRequest();
            subClientReq.processinginstructioninfo = new CvEntitiesMsg.ProcessingInstructionInfo()
            {
                user = this.currentLoggedInUser
            };
            // The subclient is created with backups disabled, excluded from SLA, and two backup
            // streams.
            subClientReq.subClientProperties = new AppMsg.SubClientInfo()
            {
                contentOperationType = AppMsg.ListOperationType.ADD,
                subClientEntity = new CvEntitiesMsg.SubClientEntity()
                {
                    backupsetId = this.backupSetId,
                    instanceId = this.instanceId,
                    applicationId = this.applicationId,
                    clientId = this.DatasourceEntityId,
                    subclientName = this.BuildSubClientName()
                },
                content = this.cAppContentList,
                commonProperties = new AppMsg.SubClientCommonProp()
                {
                    enableBackup = false,
                    excludeFromSLA = true,
                    numberOfBackupStreams = 2
                }
            };
            return subClientReq;
        }

        protected virtual string BuildSubClientName()
        {
            // For example, dsName "Mail" with datasourceId 42 gives "Mail_42".
            return string.Format("{0}_{1}", createdDatasource.dsName, createdDatasource.datasourceId);
        }

        /// <summary>
        /// Returns true only when the first entry of the parsed response has errorCode 0; any
        /// exception is logged and returns false.
        /// </summary>
        protected virtual bool DeleteSubClient(int subclientId)
        {
            bool result = false;
            string methodName = "CloudAppsEdiscoveryDatasourceService:DeleteSubClient";
            try
            {
                logger.DebugLvl(methodName, 1, string.Format("Deleting this subclient: [{0}]", this.subClientId));

                var associations = new AppMsg.Associations()
                {
                    entity = new List<CvEntitiesMsg.GenericEntity>()
                {
                    new CvEntitiesMsg.GenericEntity(){ subclientId = subclientId }
                }
                };

                var deleteResp = this.OnDeleteSubclientEvent(associations);

                logger.DebugLvl(methodName, 1, "Delete result: [" + deleteResp + "]");

                AppMsg.DeleteSubClientResponse deleteSubclientResp = new AppMsg.DeleteSubClientResponse();
                XmlManagedMsg.XMLDecoder.ReadXml(deleteResp, deleteSubclientResp);
                // An absent or empty response list counts as failure.
                result = deleteSubclientResp?.response?.Count > 0 ? deleteSubclientResp.response[0].errorCode == 0 : false;
            }
            catch (Exception ex)
            {
                logger.logException(methodName, ex);
            }
            return result;
        }

        protected virtual void OnDoBrowseEvent(object sender, BrowseCloudAppsEventArgs args)
        {
            DoBrowse?.Invoke(sender, args);
        }

        /// <summary>
        /// Does nothing by default; it is called just before the subclient request is built.
        /// </summary>
        protected virtual void UpdateBackupSet()
        {
            return;
        }
    }
}
