/*
 * Reuses the OneDrive cloud-apps datasource flow, but fixes the crawl type to content extraction
 * and rejects live data collection with an exception.
 */
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using DM2WebDB;
using Newtonsoft.Json.Linq;
using com.pelvevel.biz.sea;
using DM2WebLib;
using XmlMessages;
using CVWebService;
using XmlManagedMsg;
using Newtonsoft.Json;

namespace com.pelvevel.biz.Ediscovery
{
    class GmailEdiscoveryDatasourceService : OnedriveEdiscoveryDatasourceService
    {
        public GmailEdiscoveryDatasourceService(EDiscoveryAddDatasourceReq req, CvEntitiesMsg.UserEntity currentUser, int localeId, int index) : base(req, currentUser, localeId, index) {
            // Because this is not LIVE_CRAWL, the inherited ConfigureDatasource returns true
            // without configuring anything.
            crawlType = DCubeCrawlType.CONTENT_EXTRACTION;
        }

        protected override void LaunchLiveCrawl()
        {
            throw new EDiscoveryCreationException(1001, "This datasource type does not support live data collection");
        }

    }
}
