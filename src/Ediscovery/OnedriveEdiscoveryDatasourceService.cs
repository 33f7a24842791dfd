/*
 * Builds a cloud-apps eDiscovery datasource, either by live crawling or by importing an existing
 * index. For IMPORT_INDEX, BuildDatasourceProperties chooses and parses the subclient id from the
 * request. GetAllCAppConfigInfo then reads that subClientId, checks browse permission on it,
 * reuses any datasource already linked to it, and adds it to associatedSubClientIdList.
 * ConfigureDatasource does real work only for live crawls, and LaunchLiveCrawl submits a crawl job
 * over the associated subclients only when the datasource is new.
 */
using CvEntitiesMsg;
using System;
using System.Collections.Generic;
using System.Linq;
using DM2WebLib;
using DM2ContentIndexingMsg;
using DM2WebDB;
using com.pelvevel.biz.sea;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMMsgMsg;
using System.Net.Http;
using System.Net.Http.Headers;
using XmlMessages;
using CVWebService;
using System.Web;

namespace com.pelvevel.biz.Ediscovery
{
    class OnedriveEdiscoveryDatasourceService : CloudAppsEdiscoveryDatasourceService
    {

        public OnedriveEdiscoveryDatasourceService(EDiscoveryAddDatasourceReq req, CvEntitiesMsg.UserEntity currentUser, int localeId, int index) : base(req, currentUser, localeId, index)
        {
            applicationId = APPTYPECONSTANTS.CV_APPTYPE_CLOUD_APPS;
            entityType = CvEntitiesMsg.EntityType.ET_EDISCOVER;
            // The application list holds only the cloud-apps type set just above.
            appTypeIdList = new List<int> { applicationId };
        }

        protected override bool ConfigureDatasource()
        {
            // For any crawl type other than live crawl, configuration is skipped and reported as
            // successful.
            if (crawlType != DCubeCrawlType.LIVE_CRAWL)
            {
                return true;
            }
            return eHelper.ConfigEDiscoveryDatasource(createdDatasource.datasourceId, dsType, crawlType == DCubeCrawlType.LIVE_CRAWL);
        }

        protected override IEDiscoveryBrowseService GetBrowseAgent()
        {
            EDiscoveryOneDriveBrowseService browseService = new EDiscoveryOneDriveBrowseService(currentLoggedInUser, LocaleId);
            // Browse events from the OneDrive browse service are forwarded to OnDoBrowseEvent.
            browseService.DoBrowse += (s, a) => OnDoBrowseEvent(s, a);
            return browseService;
        }

        protected override void GetSubClientContent(string content)
        {
        }

        protected override string RemoveEscapeCharacters(string xmlReq)
        {
            return string.Empty;
        }

        protected override void GetAllCAppConfigInfo()
        {
            string function = "OnedriveEdiscoveryDatasourceService:GetAllCAppConfigInfo";
            // Only the import-index case does any work. Other crawl types leave the fields
            // unchanged.
            if (crawlType == DCubeCrawlType.IMPORT_INDEX)
            {
                // A single permission is checked on the subclient taken from the request.
                var checkPermission = new DM2WebDB.dmSecurity().CheckPermissionOnEntity(currentLoggedInUser.userId, (int)DM2Permission.Application_BrowseBackedupResource_Client, CvEntitiesMsg.EntityType.ET_SUBCLIENT, subClientId);
                logger.DebugLvl(function, 10, $"User [{currentLoggedInUser.userId} {(checkPermission ? "has" : "has no")}] " + " permission to browse the backed up resource", new string[] { });
                if (!checkPermission)
                {
                    throw new EDiscoveryCreationException(XmlEdiscoveryMsg.ResponseCode.INSUFFICIENT_PERMISSIONS_EDISCVOERY_JOB, "Current user does not have permission to browse provided subclient");
                }
                int datasourceId = 0;
                var indexingClientId = new DM2WebDB.dmClient().GetSubclientPropertyValue(subClientId, "Indexing datasource id");
                // A missing, non-numeric or non-positive "Indexing datasource id" skips reuse, and
                // a new datasource is created.
                if (!string.IsNullOrEmpty(indexingClientId) && int.TryParse(indexingClientId,
                    out datasourceId) && datasourceId > 0)
                {
                    logger.DebugLvl(function, 10, $"Found this associated datasource: [{datasourceId}] for this subclient: [{subClientId}] ", new string[] { });
                    DatasourceHandler dsHandler = new DatasourceHandler();
                    // The owner is looked up first because GetDataSources is queried per owner.
                    int ownerId = dsHandler.GetDSOwnerInfo(datasourceId, currentLoggedInUser.userId);
                    GetCollectionsResp resp = new DatasourceHandler().GetDataSources(ownerId, datasourceId, 0, 0, 0, false, false, false);
                    if (resp?.collections?.Count > 0)
                    {
                        if (resp.collections[0].datasources?.Count > 0)
                        {
                            // Only the first datasource of the first returned collection is
                            // reused.
                            SEDataSource ds = resp.collections[0].datasources[0];
                            string info = ProcessExistingDatasource(ownerId, ds);
                            // Marks the datasource as existing, so LaunchLiveCrawl skips
                            // submitting a crawl for it.
                            isDatasourceAlready = true;
                            createdDatasource = new EdiscoveryDatasource
                            {
                                datasourceId = datasourceId,
                                dsName = ds.datasourceName,
                                givenName = ds.displayName,
                                type = entityType,
                                InfoMsg = info
                            };
                        }
                    }
                }
                // The subclient is added whether or not an existing datasource was found.
                associatedSubClientIdList = associatedSubClientIdList ?? new List<int>();
                associatedSubClientIdList.Add(subClientId);
            }
        }
        protected override void BuildDatasourceProperties()
        {
            base.BuildDatasourceProperties();
            if (crawlType == DCubeCrawlType.IMPORT_INDEX)
            {
                var prop = RequestedDatasource.properties;
                // Keeps "subclientid" even when its value is empty, but "backedupsubclientids"
                // only when it has a value. A repeated "subclientid" property makes ToDictionary
                // throw.
                Dictionary<string, SEProperty> propDic = prop.AsEnumerable()
                    .Where(x => x.propertyName == "subclientid" || (x.propertyName=="backedupsubclientids" &&
                !string.IsNullOrEmpty(x.propertyValue)))
                    ?.ToDictionary(t => t.propertyName, t => t);
                if (!(propDic?.Count > 0))
                {
                    throw new EDiscoveryCreationException(XmlEdiscoveryMsg.ResponseCode.MALFORMED_LIVE_REQUEST_REREADING_CONFIGURE_DATASOURCE, "No subclient information provided");
                }
                foreach (var p in propDic)
                {
                    currentDatasourceProperties.Add(p.Value);
                }
                string sp = string.Empty;
                // When only the backed-up list is given, its first non-empty entry becomes the
                // subclient. For example, "12,7" gives "12" and ",5" gives "5", and the choice is
                // stored as a "subclientid" property.
                if(!propDic.ContainsKey("subclientid"))    //determined which should be considered as the subclientId
                {
                    sp = propDic["backedupsubclientids"].propertyValue.Contains(",") ? 
                        propDic["backedupsubclientids"].propertyValue.Split(new string[] { ",", }, StringSplitOptions.RemoveEmptyEntries)[0] : 
                        propDic["backedupsubclientids"].propertyValue;
                    currentDatasourceProperties.Add(new SEProperty { propertyName = "subclientid", 
                        propertyNameSEA = "subclientid", propertyValue = sp });
                }
                else
                {
                    sp = propDic["subclientid"].propertyValue;
                }
                // Values such as "abc" or "0" are rejected. On success the parsed value is stored
                // in subClientId for GetAllCAppConfigInfo.
                if(!int.TryParse(sp, out subClientId) || subClientId <=0 )
                {
                    throw new EDiscoveryCreationException(XmlEdiscoveryMsg.ResponseCode.MALFORMED_LIVE_REQUEST_REREADING_CONFIGURE_DATASOURCE, "Invalid subclient received");
                }
            }
        }

        protected override void PostProcess()
        {
            base.PostProcess();
        }

        protected override void LaunchLiveCrawl()
        {
            // A reused datasource is not crawled again.
            if (!isDatasourceAlready)
            {
                string function = "ExchangeEdiscoveryDatasourceService:LauchContentIndexingJob";
                CreateTaskResp resp = new CloudAppDatasourceCrawlJobManager(currentLoggedInUser.userId,
                    createdDatasource.datasourceId, LocaleId, associatedSubClientIdList).LauchJob();
                logger.DebugLvl(function, 5, $"Onedrive live crawl Submit JobId: [{(resp?.jobIds?.Count > 0 ? resp.jobIds[0] : string.Empty)}]");
            }
        }

    }
}
