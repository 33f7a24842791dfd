/*
 * Adds nothing of its own: crawls of an e-mail data source run through the base class's
 * PerformCrawlOperation.
 */
using com.pelvevel.biz.sea.DCubeDataContract;

namespace com.pelvevel.biz.Ediscovery
{
    // Crawl jobs of e-mail data sources.
    internal class EmailEJobService : CloudAppsEDiscoveryJobService
    {
        public EmailEJobService(DataSourceInfo datasource, CvEntitiesMsg.UserEntity currentUser, int localeId)
            : base(datasource, currentUser, localeId)
        {
        }
    }
}
