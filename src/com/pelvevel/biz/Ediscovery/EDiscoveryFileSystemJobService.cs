using com.pelvevel.biz.sea.DCubeDataContract;

namespace com.pelvevel.biz.Ediscovery
{
    // Crawl jobs of file system data sources; BrowseFSClient is answered by whoever browses the client's file system.
    internal class EDiscoveryFileSystemJobService : EDiscoveryJobService
    {
        public event BrowseFSClientEventHandler BrowseFSClient;

        public EDiscoveryFileSystemJobService(DataSourceInfo datasource, CvEntitiesMsg.UserEntity currentUser, int localeId)
            : base(datasource, currentUser, localeId)
        {
        }
    }
}
