using com.pelvevel.biz.sea.DCubeDataContract;

namespace com.pelvevel.biz.Ediscovery
{
    // Crawl jobs of application database analytics data sources.
    internal class DBAnalyticsEJobService : CloudAppsEDiscoveryJobService
    {
        public DBAnalyticsEJobService(DataSourceInfo datasource, CvEntitiesMsg.UserEntity currentUser, int localeId)
            : base(datasource, currentUser, localeId)
        {
        }
    }
}
