/*
 * Adds nothing of its own: crawls of a SharePoint sites data source run through the base class's
 * PerformCrawlOperation.
 */
using com.pelvevel.biz.sea.DCubeDataContract;

namespace com.pelvevel.biz.Ediscovery
{
    // Crawl jobs of SharePoint sites data sources.
    internal class SharepointEJobService : CloudAppsEDiscoveryJobService
    {
        public SharepointEJobService(DataSourceInfo datasource, CvEntitiesMsg.UserEntity currentUser, int localeId)
            : base(datasource, currentUser, localeId)
        {
        }
    }
}
