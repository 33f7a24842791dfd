/*
 * Sets up a cloud storage e-discovery data source on the cloud apps data source base. The
 * constructor fixes the application type, entity type and app-type list, and the protected
 * overrides supply the configuration, the browse agent and the content parsing. Browses go through
 * a new browse service whose events are passed on to this class's BrowseCloudStorage subscribers
 * and to OnDoBrowseEvent.
 */
using System.Collections.Generic;
using System.Linq;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.Ediscovery
{
    // Cloud storage data source (an Azure blob, S3 or Google Cloud instance of a cloud apps client); its folders are browsed on the instance's proxy.
    internal class CloudStorageEdiscoveryDatasourceService : CloudAppsEdiscoveryDatasourceService
    {
        public event MachineBrowseEventHandler BrowseCloudStorage;

        public CloudStorageEdiscoveryDatasourceService(EDiscoveryAddDatasourceReq req, CvEntitiesMsg.UserEntity currentUser, int localeId, int index) : base(req, currentUser, localeId, index)
        {
            applicationId = DM2WebLib.APPTYPECONSTANTS.CV_APPTYPE_CLOUD_APPS;
            entityType = CvEntitiesMsg.EntityType.ET_EDISCOVER;
            appTypeIdList = new List<int> { applicationId };
        }

        protected override bool ConfigureDatasource()
        {
            return eHelper.ConfigEDiscoveryDatasource(createdDatasource.datasourceId, dsType, crawlType == DCubeCrawlType.LiveBrowse);
        }

        protected override IEDiscoveryBrowseService GetBrowseAgent()
        {
            EdiscoveryCloudStorageBrowseService browseService = new EdiscoveryCloudStorageBrowseService(currentLoggedInUser, LocaleId);
            // The event is read when the browse raises it, so handlers added after this call are
            // still reached; with none, the call does nothing.
            browseService.BrowseCloudStorageClient += (s, a) => BrowseCloudStorage?.Invoke(s, a);
            browseService.DoBrowse += (s, a) => OnDoBrowseEvent(s, a);
            return browseService;
        }

        // The content is a JSON array of the folder paths picked in the browse, e.g. ["/container/folder"].
        protected override void GetSubClientContent(string rawContent)
        {
            // An element may be a string or an object with "path", e.g. ["/a", {"path":"/b"}, ""]
            // gives /a and /b; content that is not a JSON array makes the parse throw.
            cAppContentList = JArray.Parse(rawContent)
                .Select(t => t.Type == JTokenType.Object ? (string)t["path"] : (string)t)
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .Select(p => new AppMsg.SubClientContents { path = p })
                .ToList();
            // Every path was blank or missing, so nothing can be crawled.
            if (cAppContentList.Count == 0)
            {
                throw new EDiscoveryCreationException(15103, "Invalid content provided");
            }
        }

        protected override string RemoveEscapeCharacters(string xmlReq)
        {
            // The request is returned unchanged for this data source.
            return xmlReq;
        }
    }
}
