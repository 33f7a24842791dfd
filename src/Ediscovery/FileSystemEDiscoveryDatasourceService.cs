/*
 * Creates file-system and data-analytics (database) eDiscovery datasources on top of the shared
 * datasource workflow. The file-system service builds its properties through eHelper and picks an
 * access node for Agent crawls. It configures the datasource as FILESYSTEM and starts the crawl
 * through eHelper. In post-processing it enables index log playback for Agent crawls, then shares
 * new datasources with the pseudo-client named in the properties. The data-analytics subclass
 * reuses that post-processing but builds database properties and points the crawl at the client's
 * job-results folder for this datasource. It launches a database analytics crawl job and
 * afterwards records the request's access nodes as member servers on the SQL instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.pelvevel.biz.ida;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.services.filesystem;
using com.pelvevel.biz.common;
using Newtonsoft.Json.Linq;
using System.IO;
using CVManaged;
using TMMsg = TMMsgMsg;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2ContentIndexingMsg;


namespace com.pelvevel.biz.Ediscovery
{
    using AppMsg = global::AppMsg;
    using DM2ContentIndexingMsg = global::DM2ContentIndexingMsg;
    class FileSystemEdiscoveryDatasourceService : EDiscoveryDatasourceService
    {
        /// <summary>
        /// Relays the events of the browse service created in GetBrowseAgent to this class's own
        /// subscribers.
        /// </summary>
        public event BrowseFSClientEventHandler BrowseFSClient;

        public FileSystemEdiscoveryDatasourceService(DM2ContentIndexingMsg.EDiscoveryAddDatasourceReq req, CvEntitiesMsg.UserEntity currentUser, int localeId, int index)
            : base(req, currentUser, localeId, index)
        {          
            entityType = CvEntitiesMsg.EntityType.ASESERVICE_ENTITY;

            DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("FileSystemEdiscoveryDatasourceService: Constructor", 10, string.Format("Datasource client Id [{0}] ", DatasourceEntityId));
            // Stores a list copy of the backed-up-files application types.
            appTypeIdList = DM2WebLib.Utilities.BackedupFilesAppTypeList.ToList();
        }

        protected override void BuildDatasourceProperties()
        {
            eHelper.datasourceName = actualDatasourceName;
            eHelper.datasourceType = dsType;

            // Every call adds another handler to eHelper's event, and each one forwards to
            // OnGetPlanDetail.
            eHelper.GetPlanDetail += delegate (object s, PlanEventArgs a) {
                this.OnGetPlanDetail(s, a);
            };

            currentDatasourceProperties = eHelper.GetFSValidProperties(InventoryDsId,
                RequestedDatasource, ISCloudId, ProjectId, true);           

            // The returned counter doubles as the access-node client id below, for example 0 falls
            // back to the index-server cloud's leader node, and 7 becomes client 7.
            var caUrlCounter = eHelper.AddCAUrlInProperties(ContentAnalyzerCloudId, ref currentDatasourceProperties);
            eHelper.AdjustFSProperties(InventoryDsId, currentDatasourceProperties, currentDatasourceProperties);
            StoreCrawlTypeProperties();

            if (crawlType == DM2ContentIndexingMsg.DCubeCrawlType.Agent)
            {
                var clientId = caUrlCounter == 0? AnalyticsEngineImpl.GetLeaderNode(ISCloudId).clientId : caUrlCounter;
                // Removing before adding leaves exactly one accessnodeclientid property.
                currentDatasourceProperties.RemoveAll(x => x.propertyName == "accessnodeclientid");
                currentDatasourceProperties.Add(new DM2ContentIndexingMsg.SEProperty() { propertyName = "accessnodeclientid", propertyValue = clientId.ToString() });
            }
        }

        protected override bool ConfigureDatasource()
        {
            // The last argument is true only for the LiveBrowse crawl type.
            return eHelper.ConfigEDiscoveryDatasource(createdDatasource.datasourceId,
                DM2ContentIndexingMsg.SEDSType.FILESYSTEM, crawlType == DM2ContentIndexingMsg.DCubeCrawlType.LiveBrowse);
        }

        protected override void LaunchLiveCrawl()
        {
            this.IsImported = false;
            // Any non-zero result is treated as an error code and becomes the exception code.
            var result = eHelper.StartCrawl(new List<int>(){ createdDatasource.datasourceId }, false);
            if (result != 0)
            {
                throw new EDiscoveryCreationException(result, "Failed to launch live crawl for this datasource [" + createdDatasource.givenName + "]"); 
            }
        }

        protected override IEDiscoveryBrowseService GetBrowseAgent()
        {
            var browseService = new EDiscoveryFileSystemBrowseService(currentLoggedInUser, LocaleId);
            // Forwards the browse service's events to subscribers of this class's BrowseFSClient.
            browseService.BrowseFSClient += delegate (object s, BrowseFSClientEventArgs a)
            {
                BrowseFSClient?.Invoke(s, a);
            };

            return browseService;
        }

        /// <summary>
        /// Does nothing for file-system datasources.
        /// </summary>
        protected override void AddClientInfo()
        {
            return;
        }

        #region Override

        protected override void SetSourceTypeAndSubSourceType()
        {
            var isSet = false;

            var crawlTypeProp = currentDatasourceProperties?.Find(prop => prop.propertyName.CompareTo("crawltype") == 0);
            if (crawlTypeProp != null)
            {
                // A value that does not parse falls back to LiveCrawl, which then takes the base
                // path below.
                if (!Enum.TryParse(crawlTypeProp.propertyValue, out DM2ContentIndexingMsg.DCubeCrawlType ctype))
                {
                    ctype = DM2ContentIndexingMsg.DCubeCrawlType.LiveCrawl;
                }

                // Only CloudAccount and Agent crawls get the data-analytics file-system source
                // type here.
                if (ctype == DM2ContentIndexingMsg.DCubeCrawlType.CloudAccount || ctype == DM2ContentIndexingMsg.DCubeCrawlType.Agent)
                {
                    sourceAndSubSourceType = new Tuple<DM2ContentIndexingMsg.CloudSourceType, DM2ContentIndexingMsg.CloudSubSourceType>(DM2ContentIndexingMsg.CloudSourceType.DATA_ANALYTICS_FILE_SYSTEM,
                        DM2ContentIndexingMsg.CloudSubSourceType.DATA_ANALYTICS_NONE);

                    isSet = true;
                }
            }

            // A missing crawltype property or any other crawl type leaves the choice to the base
            // class.
            if (!isSet)
            {
                base.SetSourceTypeAndSubSourceType();
            }
        }

        /// <summary>
        /// Returns a JSON array holding one object built from the listed computer-identity
        /// properties, or an empty string when dNSHostName is absent or an exception occurs.
        /// </summary>
        private string GetJsonFromDS(DM2ContentIndexingMsg.SEDataSource ds)
        {
            string data = string.Empty;
            try
            {
                JObject obj = null;
                bool fIdentityFieldsPresent = false;

                foreach (var property in ds.properties)
                {
                    if (string.Compare(property.propertyName, "name") == 0 ||
                        string.Compare(property.propertyName, "dNSHostName") == 0 ||
                        string.Compare(property.propertyName, "countryCode") == 0 ||
                        string.Compare(property.propertyName, "operatingSystem") == 0 ||
                        string.Compare(property.propertyName, "domainName") == 0 ||
                        string.Compare(property.propertyName, "ipAddresses") == 0)
                    {
                        // The object is created lazily, so it stays null when none of the listed
                        // properties appear.
                        if (obj == null)
                            obj = new JObject();

                        if (string.Compare(property.propertyName, "dNSHostName") == 0)
                        {
                            fIdentityFieldsPresent = true;
                            // dNSHostName is written twice, for example value h gives both
                            // "contentid": h and "dNSHostName": h.
                            obj.Add(new JProperty("contentid", property.propertyValue));
                        }

                        obj.Add(new JProperty(property.propertyName, property.propertyValue));

                    }
                }

                if (obj != null && fIdentityFieldsPresent == true)
                {
                    if (ds.datasourceType == DM2ContentIndexingMsg.SEDSType.FILESYSTEM)
                    {
                        // The record type is added only for FILESYSTEM datasources.
                        obj.Add(new JProperty("recordType", DM2ContentIndexingMsg.InventoryRecordType.COMPUTER));
                    }
                    JArray arr = new JArray();
                    arr.Add(obj);
                    data = arr.ToString();

                    logger.DebugLvl("CVWebSvc::GetJsonFromDS", 10, "json post data for inventory.Data[{0}]", data);
                }
                else
                {
                    logger.DebugLvl("CVWebSvc::GetJsonFromDS", 10, "json string is null or key is not present");
                }
            }
            catch (Exception ex)
            {
                logger.logException("CVWebSvc::GetJsonFromDS", ex);
            }

            return data;
        }

        protected override void PostProcess()
        {
            var methodName = "FileSystemEdiscoveryDatasourceService:PostProcess";
            // Base post-processing runs first, before the Agent-specific steps.
            base.PostProcess();

            if (crawlType == DM2ContentIndexingMsg.DCubeCrawlType.Agent)
            {
                // Asks to add the index server as a non-primary index server for the associated
                // subclients, skipped when a primary already exists for the engine.
                var reqEnableLogPlayback = new IndexingMsg.ModifyIndexServerForCIReq();
                reqEnableLogPlayback.modifyIndexServerReq = new IndexingMsg.ModifyIndexServerReq();
                reqEnableLogPlayback.modifyIndexServerReq.engineType = AppMsg.IdxDbEngineType.INDEXING_V2;
                reqEnableLogPlayback.modifyIndexServerReq.idxServerClientId = ISClientId;
                reqEnableLogPlayback.modifyIndexServerReq.isPrimary = false;
                reqEnableLogPlayback.modifyIndexServerReq.opType = IndexingMsg.ModifyIndexServerReqOpType.ADD;
                reqEnableLogPlayback.modifyIndexServerReq.skipIfPrimaryExistsForEngine = true;
                reqEnableLogPlayback.modifyIndexServerReq.entityType = CvEntitiesMsg.EntityType.SUBCLIENT;
                reqEnableLogPlayback.modifyIndexServerReq.entityIdList = this.associatedSubClientIdList;
                // A failure here is only logged, and playback is still triggered below.
                if (!(new dmClient().AppModifyIndexServerForCI(reqEnableLogPlayback)))
                {
                    this.logger.DebugLvl(methodName, 1, "Failed to enable log playback for the data source");
                }

                // The leader node's client name is the index server named in each playback
                // request.
                var leaderNode = AnalyticsEngineImpl.GetLeaderNode(this.ISCloudId);
                string isClientName = AnalyticsEngineImpl.GetClientNameByHostNamePort(leaderNode.hostName, leaderNode.basePort);

                var dmClient = new DM2WebDB.dmClient();
                // Both lookups are keyed by subclient id and are read per id in the loop below.
                var backupSetGuids = dmClient.GetBackupSetGUIDs(associatedSubClientIdList);
                var subclientGuids = dmClient.GetSubclientGUIDs(associatedSubClientIdList);
                foreach (var scId in associatedSubClientIdList)
                {
                    var appType = dmClient.GetAppTypeForSubClient(scId);
                    this.logger.DebugLvl(methodName, 2, string.Format("Sending req to trigger playback for backupsetguid [{0}] subclientguid [{1}] indexserver [{2}] apptype [{3}]",
                        backupSetGuids[scId], subclientGuids[scId], isClientName, appType));
                    CVClientIdManaged.SendReqToTriggerPlayback(scId, appType, backupSetGuids[scId], subclientGuids[scId], isClientName);
                }
            }

            // Permissions are applied only when this call created the datasource.
            if (!isDatasourceAlready)
            {
                try
                {
                    var pclientId = currentDatasourceProperties.Find(x => x.propertyName == "pseudoclientid");
                    // The pseudoclientid property must parse to a positive number; otherwise
                    // sharing is skipped.
                    if (pclientId != null && Int32.TryParse(pclientId.propertyValue, out int pseudoClientId) && pseudoClientId > 0)
                    {
                        eHelper.ApplyClientPermissionToDatasource(pseudoClientId, createdDatasource.datasourceId, false, true);
                    }
                    else
                    {
                        this.logger.DebugLvl(methodName, 2, "Found no client in the request. Sharing datasource is not necessary");
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and not rethrown, so datasource creation still succeeds.
                    logger.logException(methodName, ex);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Handles database datasources, reusing the file-system post-processing but with its own
    /// properties, crawl job and configuration type.
    /// </summary>
    class DataAnalyticsEdiscoveryDatasourceService : FileSystemEdiscoveryDatasourceService
    {
        /// <summary>
        /// Set from the dbinstanceid property in BuildDatasourceProperties; it stays 0 when that
        /// property is absent.
        /// </summary>
        int sqlInstanceId = 0;
        /// <summary>
        /// Name of the SQL instance property under which PostProcess stores the member servers.
        /// </summary>
        private const string GDPRProxyServers = "GDPR Proxy Servers";

        public DataAnalyticsEdiscoveryDatasourceService(DM2ContentIndexingMsg.EDiscoveryAddDatasourceReq req, CvEntitiesMsg.UserEntity currentUser, int localeId, int index)
            : base(req, currentUser, localeId, index)
        {
            entityType = CvEntitiesMsg.EntityType.ASESERVICE_ENTITY;
        }

        /// <summary>
        /// Skips creating datasource handlers for this datasource type.
        /// </summary>
        protected override void CreateDatasourceHandlers()
        {
            return;
        }

        #region Override

        /// <summary>
        /// No browse agent exists for this datasource type.
        /// </summary>
        protected override IEDiscoveryBrowseService GetBrowseAgent()
        {
            return null;
        }

        protected override void LaunchLiveCrawl()
        {
            string methodName = "DataAnalyticsEdiscoveryDatasourceService:LaunchLiveCrawl";
            var csResp = new DBAnalyticsDatasourceCrawlJobManager(currentLoggedInUser.userId, createdDatasource.datasourceId, LocaleId).LauchJob();
            logger.DebugLvl(methodName, 5, "Live Crawl Job Submit JobId: [" + (csResp?.jobIds?.Count > 0 ? csResp.jobIds[0] : string.Empty) + "]");
        }

        private string GetSQLClientJobResultsFolder()
        {
            var resultDir = string.Empty;

            var clientId = DatasourceEntityId;
            // The first access node's client takes precedence over the datasource entity.
            if (this.RequestedDatasource?.accessNodes?.Count > 0)
            {
                clientId = this.RequestedDatasource.accessNodes[0].clientId;
            }

            // The mask evaluates to 54.
            var appIdMask = 2 | 4 | 16 | 32;

            resultDir = new DM2WebDB.sea.dbEdiscovery().GetClientJobResultDir(clientId, appIdMask);
            if (String.IsNullOrWhiteSpace(resultDir))
            {
                throw new Exception(String.Format("JobResult directory for the sqlclientId[{0}] is empty.", clientId));
            }

            // Paths not starting with "/" are joined with Path.Combine; otherwise "/" is used, for
            // example "/res" and "DS1" give "/res/DS1".
            if (!resultDir.StartsWith("/"))
            {
                resultDir = Path.Combine(resultDir, this.RequestedDatasource.datasourceName);
            }
            else
            {
                resultDir = resultDir + "/" + this.RequestedDatasource.datasourceName;
            }
            return resultDir;
        }

        private int GetInstanceId(int appTypeId)
        {
            return 0;
        }

        protected override void BuildDatasourceProperties()
        {
            var methodName = "DataAnalyticsEdiscoveryDatasourceService::BuildDatasourceProperties";

            eHelper.datasourceName = actualDatasourceName;
            eHelper.datasourceType = dsType;

            eHelper.GetPlanDetail += delegate (object s, PlanEventArgs a) {
                this.OnGetPlanDetail(s, a);
            };

            // Uses the database property set instead of the file-system one used by the base
            // class.
            currentDatasourceProperties = eHelper.GetDBValidProperties(InventoryDsId, RequestedDatasource, ISCloudId);

            try
            {
                // Single throws InvalidOperationException both when no property matches and when
                // several match, so in either case nothing is removed.
                var excludeFilters = currentDatasourceProperties.Single(r => r.propertyName == "excludefilters");
                if (excludeFilters != null)
                {
                    currentDatasourceProperties.Remove(excludeFilters);
                }
            }
            catch (System.InvalidOperationException ioe)
            {
                logger.DebugLvl(methodName, 20, "Exclude filters is not set in DC plan.");
            }
            // The returned counter is not used here, unlike in the file-system version.
            eHelper.AddCAUrlInProperties(ContentAnalyzerCloudId, ref currentDatasourceProperties);
            eHelper.AdjustFSProperties(InventoryDsId, currentDatasourceProperties, currentDatasourceProperties);
            StoreCrawlTypeProperties();

            // Points the crawl at the client's job-results folder for this datasource; the folder
            // lookup can throw if the directory is not set.
            var includePathProperty = new DM2ContentIndexingMsg.SEProperty()
            {
                propertyName = "includedirectoriespath",
                propertyValue = this.GetSQLClientJobResultsFolder()
            };
            currentDatasourceProperties.Add(includePathProperty);

            // Only a non-empty dbinstanceid is kept, and a repeated name would make ToDictionary
            // throw.
            var dbInstanceIdDic = RequestedDatasource.properties.Where(x => x.propertyName == "dbinstanceid" && !string.IsNullOrEmpty(x.propertyValue))
            .ToDictionary(t => t.propertyName, t => t);

            DM2ContentIndexingMsg.SEProperty instanceProp = null;
            if (dbInstanceIdDic != null && dbInstanceIdDic.ContainsKey("dbinstanceid"))
            {
                instanceProp = dbInstanceIdDic["dbinstanceid"];

                // A non-numeric, zero or negative value throws with code 1001.
                if (!Int32.TryParse(instanceProp.propertyValue, out int inId) || inId <= 0)
                {
                    throw new EDiscoveryCreationException(1001, "Invalid crawl type recevied: [" + instanceProp.propertyValue + "]");
                }
                sqlInstanceId = inId;
            }

            // The request's own property object is appended unchanged to the datasource
            // properties.
            if (instanceProp != null)
            {
                currentDatasourceProperties.Add(instanceProp);
            }
        }

        protected override bool ConfigureDatasource()
        {
            return eHelper.ConfigEDiscoveryDatasource(createdDatasource.datasourceId,
                DM2ContentIndexingMsg.SEDSType.DATA_ANALYTICS, crawlType == DM2ContentIndexingMsg.DCubeCrawlType.LiveBrowse);
        }

        protected override void PostProcess()
        {
            string methodName = "DataAnalyticsEdiscoveryDatasourceService::PostProcess";
            // Runs the file-system post-processing first, which includes permission sharing for
            // new datasources.
            base.PostProcess();
           
            // Member servers are written only when the request lists access nodes.
            if (this.RequestedDatasource?.accessNodes?.Count > 0)
            {
                AppMsg.MemberServers memberServers = new AppMsg.MemberServers();
                var members = new List<AppMsg.MemberServer>();
                foreach (var accessNode in this.RequestedDatasource.accessNodes)
                {
                    var mServer = new AppMsg.MemberServer() { client = new CvEntitiesMsg.GenericEntity() { clientId = accessNode.clientId } };
                    members.Add(mServer);
                }
                memberServers.memberServers = members;
                // The XML-encoded list of access-node clients is stored on sqlInstanceId, which is
                // 0 when no dbinstanceid was supplied.
                var value = XmlManagedMsg.XMLEncoder.encode(memberServers);
                logger.DebugLvl(methodName, 10, string.Format("Setting property: [{0}] for  InstanceId: [{1}], value: [{2}]", GDPRProxyServers, this.sqlInstanceId, value));
                
                new dmClient().SetInstanceProperty(this.sqlInstanceId, GDPRProxyServers, value, 1, 1);
            }
        }
        #endregion
    }
}
