using com.pelvevel.biz.sea.DCubeDataContract;

namespace com.pelvevel.biz.Ediscovery
{
    // Crawl jobs of cloud storage data sources; BrowseCloudStorage is answered by whoever browses the storage.
    internal class CloudStorageEJobService : EDiscoveryJobService
    {
        public event MachineBrowseEventHandler BrowseCloudStorage;

        public CloudStorageEJobService(DataSourceInfo datasource, CvEntitiesMsg.UserEntity currentUser, int localeId)
            : base(datasource, currentUser, localeId)
        {
        }
    }
}
