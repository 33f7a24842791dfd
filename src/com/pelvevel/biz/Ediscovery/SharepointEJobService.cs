using com.pelvevel.biz.sea.DCubeDataContract;

namespace com.pelvevel.biz.Ediscovery
{
    /// <summary>
    /// Crawl jobs of SharePoint sites data sources.
    /// </summary>
    internal class SharepointEJobService : CloudAppsEDiscoveryJobService
    {
        public SharepointEJobService(DataSourceInfo datasource, CvEntitiesMsg.UserEntity currentUser, int localeId)
            : base(datasource, currentUser, localeId)
        {
        }
    }
}
