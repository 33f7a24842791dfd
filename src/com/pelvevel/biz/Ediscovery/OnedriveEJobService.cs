using com.pelvevel.biz.sea.DCubeDataContract;

namespace com.pelvevel.biz.Ediscovery
{
    // Crawl jobs of OneDrive, user mailbox and archive mailbox data sources.
    internal class OnedriveEJobService : CloudAppsEDiscoveryJobService
    {
        public OnedriveEJobService(DataSourceInfo datasource, CvEntitiesMsg.UserEntity currentUser, int localeId)
            : base(datasource, currentUser, localeId)
        {
        }
    }
}
