using com.pelvevel.biz.sea.DCubeDataContract;

namespace com.pelvevel.biz.Ediscovery
{
    /// <summary>
    /// Crawl jobs of application database analytics data sources.
    /// </summary>
    internal class DBAnalyticsEJobService : CloudAppsEDiscoveryJobService
    {
        public DBAnalyticsEJobService(DataSourceInfo datasource, CvEntitiesMsg.UserEntity currentUser, int localeId)
            : base(datasource, currentUser, localeId)
        {
        }
    }
}
