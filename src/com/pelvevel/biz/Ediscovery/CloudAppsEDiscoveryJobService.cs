using com.pelvevel.biz.sea.DCubeDataContract;

namespace com.pelvevel.biz.Ediscovery
{
    // Crawl jobs of the data sources of cloud applications; DoBrowse is answered by whoever browses their content.
    internal abstract class CloudAppsEDiscoveryJobService : EDiscoveryJobService
    {
        public event DoBrowseEventHandler DoBrowse;

        protected CloudAppsEDiscoveryJobService(DataSourceInfo datasource, CvEntitiesMsg.UserEntity currentUser, int localeId)
            : base(datasource, currentUser, localeId)
        {
        }
    }
}
